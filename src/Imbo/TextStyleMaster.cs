using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;

namespace Imbo
{
    public class TextStyleMaster
    {

        /// <summary>
        /// kontrola, ci sa styl nachadza v modeli
        /// </summary>
        /// <param name="textStyleName"></param>
        /// <returns></returns>
        public static DgnTextStyle GetTextStyle(string textStyleName)
        {
            DgnFile df = Session.Instance.GetActiveDgnFile();
            TextStyleCollection tsc = df.GetTextStyles();

            foreach (DgnTextStyle ts in tsc)
            {
                if (ts.Name == textStyleName)
                {
                    return ts;
                }
            }

            //styl sa nenasiel v aktivnom modeli, prehladame vsetky dgnlib subory
            DgnLibIterator dgnLibs = new Bentley.MstnPlatformNET.DgnLibIterator(Bentley.MstnPlatformNET.DgnLibSelector.FontTextStyles);
            foreach (DgnFile dgnLibFile in dgnLibs)
            {
                tsc = dgnLibFile.GetTextStyles();
                foreach (DgnTextStyle ts in tsc)
                {
                    if (ts.Name == textStyleName)
                    {
                        // A style found in a library is copied into the active file before it is
                        // returned.
                        ts.Add(df);
                        // Also makes the style the active file's current text settings.
                        DgnTextStyle.ReplaceSettings(ts, Session.Instance.GetActiveDgnModel().GetDgnFile());
                        return ts;
                    }
                }
            }

            //styl sa nenasiel v ziadnom zo suborov
            return null;
        }

    }
}
