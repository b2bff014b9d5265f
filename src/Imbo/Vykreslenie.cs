/*
 * Draws the parsed points into the active model. Each point becomes a zero-length line plus text
 * labels: a shortened number, the full number, Z and, when present, H. Colours and level names
 * come from configuration variables. VykresliBody first calls PripravVzory, which fills the static
 * state that VykresliBod, InsertText and GetLevelId rely on: the model, the unit factor, the
 * templates, the colours and the levels. VykresliBod must therefore not run before PripravVzory. A
 * point that fails to draw is reported and skipped, and the loop goes on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;

using Bentley.MstnPlatformNET;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace Imbo
{
    public class Vykreslenie
    {
        /// <summary>
        /// Units of resolution per master unit. Every coordinate from the file is multiplied by it.
        /// </summary>
        static double UOR_koef;

        /// <summary>
        /// Template line. Its colour, weight, line style and level are copied to each point's line.
        /// </summary>
        static LineElement pointPatern;

        /// <summary>
        /// Template text element passed to every TextHandlerBase.CreateElement call.
        /// </summary>
        static TextHandlerBase C_thb_patern;

        /// <summary>
        /// Reused text block. InsertText replaces its content before each label is created.
        /// </summary>
        static TextBlock textBlock_patern;

        static DgnModel model;

        /// <summary>
        /// uint.MaxValue is the default when a variable is unset or set to "-1".
        /// </summary>
        static uint imbo_color_x;
        static uint imbo_color_c;
        static uint imbo_color_p;
        static uint imbo_color_v;
        static uint imbo_color_h;
        static bool imbo_level_skupiny;
        static string imbo_level_skupinou_prepis;

        /// <summary>
        /// Level names, one per label kind. GetLevelId creates a level that doesn't exist yet.
        /// </summary>
        static string imbo_level_x;
        static string imbo_level_c;
        static string imbo_level_p;
        static string imbo_level_v;
        static string imbo_level_h;

        //---------------------------------------------------------------------------------------
        // Vykreslenie bodov
        //---------------------------------------------------------------------------------------
        public static bool VykresliBody(List<Bod> body, double sf, bool trialMode)
        {
            // Counts attempted points, including ones whose drawing failed inside VykresliBod.
            int pocet_bodov = 0; 

            PripravVzory(sf);
            foreach (Bod bod in body)
            {
                VykresliBod(bod);
                pocet_bodov++;
                // The limit check uses the static Imbo.TrialMode. With 30 points in trial mode, 25
                // are drawn and the message reads "25 ... z 30". With exactly 25 points, the
                // message still appears.
                if (Imbo.TrialMode && (pocet_bodov == Imbo.TrialModeMaxPointsCount))
                {
                    MessageBox.Show(string.Format("IMBO pracuje v trial móde, spracoval {0} bodov z {1}.", Imbo.TrialModeMaxPointsCount, body.Count), "Trial mód", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                }
            }
            NotificationManager.OutputMessage(new NotifyMessageDetails(OutputMessagePriority.Info, string.Format("IMBO: počet naimportovaných bodov je {0}", pocet_bodov)));

            return true;
        }

        static private void PripravVzory(double sf)
        {

            model = Session.Instance.GetActiveDgnModel();

            UOR_koef = model.GetModelInfo().UorPerMaster;



            #region body

            ElementPropertiesSetter patternPropertiesSetter = new ElementPropertiesSetter();

            imbo_color_x = Gadgets.GetUintVariable("IMBO_COLOR_X", uint.MaxValue);
            imbo_color_c = Gadgets.GetUintVariable("IMBO_COLOR_C", uint.MaxValue);
            imbo_color_p = Gadgets.GetUintVariable("IMBO_COLOR_P", uint.MaxValue);
            imbo_color_v = Gadgets.GetUintVariable("IMBO_COLOR_V", uint.MaxValue);
            imbo_color_h = Gadgets.GetUintVariable("IMBO_COLOR_H", uint.MaxValue);

            imbo_level_skupiny = Gadgets.GetBoolVariable("IMBO_LEVEL_SKUPINY", false);
            imbo_level_skupinou_prepis = Gadgets.GetStringVariable("IMBO_LEVEL_SKUPINOU_PREPIS", "");

            imbo_level_x = Gadgets.GetStringVariable("IMBO_LEVEL_X", "Body_x");
            imbo_level_c = Gadgets.GetStringVariable("IMBO_LEVEL_C", "Body_c");
            imbo_level_p = Gadgets.GetStringVariable("IMBO_LEVEL_P", "Body_p");
            imbo_level_v = Gadgets.GetStringVariable("IMBO_LEVEL_V", "Body_v");
            imbo_level_h = Gadgets.GetStringVariable("IMBO_LEVEL_H", "Body_h");

            // A zero-length segment at the origin. Only its properties matter, since each point
            // passes its own segment.
            pointPatern = new LineElement(model, null, new DSegment3d(new DPoint3d(), new DPoint3d()));

            patternPropertiesSetter.SetColor(imbo_color_x);
            patternPropertiesSetter.SetWeight(2);
            // Line style 0 with weight 2 applies to every point line.
            patternPropertiesSetter.SetLinestyle(0, null);
            patternPropertiesSetter.SetLevel(GetLevelId(imbo_level_x));

            patternPropertiesSetter.Apply(pointPatern);

            #endregion

            #region text pattern

            string textStyleName = Gadgets.GetStringVariable("IMBO_TEXT_STYLE", "Imbo");
            // When the named style is found neither in the file nor in a library, a fallback style
            // named "None" is built. It uses the default font, a height of 1.0 and a width of 0.8
            // master units.
            DgnTextStyle dgnTextStyle = TextStyleMaster.GetTextStyle(textStyleName);
            if (dgnTextStyle == null)
            {
                dgnTextStyle = new DgnTextStyle("None", Session.Instance.GetActiveDgnFile());
                DgnFont dgnFont = DgnFontManager.GetDefaultRscFont();
                dgnTextStyle.SetFontProperty(TextStyleProperty.FontID, dgnFont);
                dgnTextStyle.SetProperty(TextStyleProperty.Height, 1.0 * UOR_koef);
                dgnTextStyle.SetProperty(TextStyleProperty.Width, 0.8 * UOR_koef);
            }

            double textStyleHeight;
            double textStyleWidth;

            // Height and width are scaled by sf. For the fallback style with sf=2, they become 2.0
            // and 1.6 times UOR_koef. A missing or unparsable key-in argument leaves sf at 1.0.
            dgnTextStyle.GetProperty(TextStyleProperty.Height, out textStyleHeight);
            dgnTextStyle.SetProperty(TextStyleProperty.Height, textStyleHeight * sf);
            dgnTextStyle.GetProperty(TextStyleProperty.Width, out textStyleWidth);
            dgnTextStyle.SetProperty(TextStyleProperty.Width, textStyleWidth * sf);

            textBlock_patern = new TextBlock(dgnTextStyle, model);

            // This block gets the model's default properties and placeholder text. Only the
            // element made from it is kept as a template; the labels take their style and text
            // from textBlock_patern.
            TextBlock tb_forPatern = new TextBlock(model);
            tb_forPatern.SetProperties(new TextBlockProperties(model));
            
            tb_forPatern.AppendText("Patern");
            C_thb_patern = TextHandlerBase.CreateElement(null, tb_forPatern);

            #endregion
        }

        static private void VykresliBod(Bod bod)
        {
            try
            {
                // Y and X are swapped and both negated, while Z is kept. With Y=100.5, X=200.25,
                // Z=3.1 and UOR_koef=10000, the point is (-1005000, -2002500, 31000).
                DPoint3d point = new DPoint3d(-bod.Y * UOR_koef, -bod.X * UOR_koef, bod.Z * UOR_koef);

                #region body
                LineElement bodLE = new LineElement(model, pointPatern, new DSegment3d(point, point));
                bodLE.AddToModel();
                #endregion

                #region text pattern

                // All labels of a point share this origin. Only the justification and content
                // change between labels.
                textBlock_patern.SetUserOrigin(point);

                ParagraphProperties paragraphProperties = new ParagraphProperties(model);
                // With CenterTop, the top of the text sits at the point, so the two number labels
                // hang below it.
                paragraphProperties.Justification = TextElementJustification.CenterTop;
                textBlock_patern.SetParagraphPropertiesForAdd(paragraphProperties);

                // Keeps the last four digits: 1234567 gives "4567". A negative number keeps its
                // sign: -12345 gives "-2345".
                string text = (bod.Cislo % 10000).ToString();
                InsertText(text);
                // One setter serves all labels. SetColor and SetLevel overwrite the previous
                // values before each Apply.
                ElementPropertiesSetter patternPropertiesSetter = new ElementPropertiesSetter();
                patternPropertiesSetter.SetColor(imbo_color_c);
                patternPropertiesSetter.SetLevel(GetLevelId(imbo_level_c));
                TextHandlerBase textHandler = TextHandlerBase.CreateElement(C_thb_patern, textBlock_patern);
                patternPropertiesSetter.Apply(textHandler);
                textHandler.AddToModel();

                // The full number uses the same origin and justification as the shortened one. It
                // differs only in colour and level.
                text = bod.Cislo.ToString();
                InsertText(text);
                patternPropertiesSetter.SetColor(imbo_color_p);
                patternPropertiesSetter.SetLevel(GetLevelId(imbo_level_p));
                textHandler = TextHandlerBase.CreateElement(C_thb_patern, textBlock_patern);
                patternPropertiesSetter.Apply(textHandler);
                textHandler.AddToModel();

                // With CenterBaseline, the baseline sits at the point, so the height text lies
                // above it.
                paragraphProperties.Justification = TextElementJustification.CenterBaseline;
                textBlock_patern.SetParagraphPropertiesForAdd(paragraphProperties);
                // "N2" gives two decimals with a comma as group separator: 1234.5 becomes
                // "1,234.50".
                text = bod.Z.ToString("N2", CultureInfo.InvariantCulture);
                InsertText(text);
                patternPropertiesSetter.SetColor(imbo_color_v);
                patternPropertiesSetter.SetLevel(GetLevelId(imbo_level_v));
                textHandler = TextHandlerBase.CreateElement(C_thb_patern, textBlock_patern);
                patternPropertiesSetter.Apply(textHandler);
                textHandler.AddToModel();


                if (bod.H_valid)
                {
                    // The H label uses the same origin and justification as the Z label.
                    paragraphProperties.Justification = TextElementJustification.CenterBaseline;
                    textBlock_patern.SetParagraphPropertiesForAdd(paragraphProperties);
                    text = bod.H.ToString("N2", CultureInfo.InvariantCulture);
                    InsertText(text);
                    patternPropertiesSetter.SetColor(imbo_color_h);
                    patternPropertiesSetter.SetLevel(GetLevelId(imbo_level_h));
                    textHandler = TextHandlerBase.CreateElement(C_thb_patern, textBlock_patern);
                    patternPropertiesSetter.Apply(textHandler);
                    textHandler.AddToModel();
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Elements already added for this point stay in the model. Its remaining labels
                // are skipped.
                NotificationManager.OutputMessage(new NotifyMessageDetails(OutputMessagePriority.Error, string.Format("IMBO: bod {0} sa nevykreslil: {1}", bod.Cislo, ex.Message)));
                return;
            }
        }

        private static void InsertText(string text)
        {
            // Removing everything from the start caret to the end caret leaves only the new text.
            // The origin and paragraph settings stay in the block.
            Caret startCaret = textBlock_patern.CreateStartCaret();
            Caret endCaret = textBlock_patern.CreateEndCaret();
            textBlock_patern.Remove(startCaret, endCaret);
            textBlock_patern.AppendText(text);
        }

        private static LevelId GetLevelId(string levelName)
        {
            FileLevelCache flc = model.GetFileLevelCache();
            // This runs for every label of every point. The first call for a missing name creates
            // the level, and later calls find it.
            LevelHandle level = flc.GetLevelByName(levelName, true);
            if (level.IsValid)
                return level.LevelId;

            EditLevelHandle createdLevel = flc.CreateLevel(levelName);
            if (createdLevel.Status != 0)
            {
                // If the level can't be created, the active level is used instead.
                return Settings.ActiveLevelId;
            }
            // The level cache is written so that the new level is saved in the file.
            flc.Write();
            return createdLevel.LevelId;
        }
        
        private static DgnTextStyle GetTextStyle(string textStyleName)
        {
            DgnTextStyle ts = TextStyleMaster.GetTextStyle(textStyleName);
            if (ts == null)
            {
                ts = DgnTextStyle.GetSettings(Session.Instance.GetActiveDgnModel().GetDgnFile());
            }
            return ts;
        }
    }
}
