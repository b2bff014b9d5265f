// Stand-in for the host's .NET API (the CAD system MicroStation), which can't be had here: only the
// members that IMBO calls. It keeps what it is given in memory, so that an import's result can be
// read: configuration variables are environment variables, messages go to the console, and the active
// design file holds text styles and one model with its levels and elements. It throws nowhere.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace Bentley.GeometryNET
{
    public struct DPoint3d
    {
        public double X, Y, Z;

        public DPoint3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
    }

    public struct DSegment3d
    {
        public DPoint3d StartPoint, EndPoint;

        public DSegment3d(DPoint3d start, DPoint3d end)
        {
            StartPoint = start;
            EndPoint = end;
        }
    }
}

namespace Bentley.MstnPlatformNET
{
    public abstract class AddIn
    {
        protected AddIn(IntPtr mdlDesc) { }

        protected abstract int Run(string[] commandLine);

        internal int Start(string[] commandLine) => Run(commandLine);
    }

    /// <summary>Names the add-in's task id and the embedded resource that holds its key-in table.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
        public string KeyinTree { get; set; }
    }

    public class Session
    {
        public static Session Instance { get; set; }

        private readonly DgnFile file;

        /// <summary>An empty design file of that name with one model.</summary>
        public Session(string fileName)
        {
            file = new DgnFile(fileName);
        }

        public DgnFile GetActiveDgnFile() => file;

        public DgnModel GetActiveDgnModel() => file.Model;
    }

    public static class Settings
    {
        /// <summary>
        /// Always the Default level here, whereas MicroStation returns whichever level the user has
        /// made active.
        /// </summary>
        public static LevelId ActiveLevelId => FileLevelCache.DefaultLevelId;
    }

    public enum DgnLibSelector { FontTextStyles }

    /// <summary>There are no DGN libraries here, so it yields none.</summary>
    public class DgnLibIterator : List<DgnFile>
    {
        public DgnLibIterator(DgnLibSelector selector) { }
    }
}

namespace Bentley.DgnPlatformNET
{
    public static class ConfigurationManager
    {
        public static string GetVariable(string name) => Environment.GetEnvironmentVariable(name);
    }

    public enum OutputMessagePriority { Info, Error }

    public enum OutputMessageAlert { None, Dialog }

    public class NotifyMessageDetails
    {
        public readonly string Brief;
        public readonly OutputMessageAlert Alert;

        /// <summary>
        /// Only the brief text and the alert are kept here; priority, detailed text and type are
        /// dropped, whereas MicroStation's message center also records the priority and shows the
        /// detailed text.
        /// </summary>
        public NotifyMessageDetails(OutputMessagePriority priority, string brief, string detailed = "", int type = 0, OutputMessageAlert alert = OutputMessageAlert.None)
        {
            Brief = brief;
            Alert = alert;
        }
    }

    public static class NotificationManager
    {
        public static void OutputMessage(NotifyMessageDetails message)
        {
            // A Dialog alert is only marked with "[dialog]" on the console here, whereas
            // MicroStation opens a message box that the user must close.
            Console.WriteLine(message.Alert == OutputMessageAlert.Dialog ? "[dialog] " + message.Brief : message.Brief);
        }

        public static void OutputPrompt(string prompt)
        {
            if (prompt.Length > 0)
                Console.WriteLine("[prompt] " + prompt);
        }
    }

    public class DgnFile
    {
        private readonly string fileName;
        private readonly List<DgnTextStyle> textStyles = new List<DgnTextStyle>();
        internal readonly DgnModel Model;
        internal DgnTextStyle ActiveTextSettings;

        internal DgnFile(string fileName)
        {
            this.fileName = fileName;
            Model = new DgnModel(this);
            ActiveTextSettings = new DgnTextStyle("", this);
        }

        public string GetFileName() => fileName;

        /// <summary>Copies, as the file's styles change only through Add.</summary>
        public TextStyleCollection GetTextStyles()
        {
            TextStyleCollection styles = new TextStyleCollection();
            styles.AddRange(textStyles.Select(s => s.Copy()));
            return styles;
        }

        internal void AddTextStyle(DgnTextStyle style)
        {
            textStyles.RemoveAll(s => s.Name == style.Name);
            textStyles.Add(style.Copy());
        }
    }

    public class DgnModel
    {
        private readonly DgnFile file;
        private readonly ModelInfo info = new ModelInfo();
        private readonly FileLevelCache levels = new FileLevelCache();
        public readonly List<Element> Elements = new List<Element>();

        internal DgnModel(DgnFile file)
        {
            this.file = file;
        }

        public DgnFile GetDgnFile() => file;

        public ModelInfo GetModelInfo() => info;

        public FileLevelCache GetFileLevelCache() => levels;
    }

    public class ModelInfo
    {
        /// <summary>
        /// Fixed at 1000 units of resolution per master unit here, whereas MicroStation derives
        /// this value from the model's working units.
        /// </summary>
        public double UorPerMaster = 1000;
    }

    public struct LevelId
    {
        public readonly int Id;

        public LevelId(int id)
        {
            Id = id;
        }
    }

    public class LevelHandle
    {
        public bool IsValid;
        public LevelId LevelId;
    }

    public class EditLevelHandle : LevelHandle
    {
        public int Status;
    }

    /// <summary>Level names; a level's id is its place in the list plus one. It starts with "Default".</summary>
    public class FileLevelCache
    {
        internal static readonly LevelId DefaultLevelId = new LevelId(1);
        private readonly List<string> names = new List<string> { "Default" };

        public LevelHandle GetLevelByName(string name, bool load)
        {
            int index = names.IndexOf(name);
            return new LevelHandle { IsValid = index >= 0, LevelId = new LevelId(index + 1) };
        }

        public EditLevelHandle CreateLevel(string name)
        {
            names.Add(name);
            return new EditLevelHandle { IsValid = true, LevelId = new LevelId(names.Count) };
        }

        /// <summary>Levels are kept as soon as they are created.</summary>
        public void Write() { }

        public string GetLevelName(LevelId id) => names[id.Id - 1];
    }

    public enum TextStyleProperty { FontID, Height, Width }

    public class DgnFont { }

    public static class DgnFontManager
    {
        public static DgnFont GetDefaultRscFont() => new DgnFont();
    }

    public class DgnTextStyle
    {
        public string Name { get; }
        private Dictionary<TextStyleProperty, object> properties = new Dictionary<TextStyleProperty, object>();

        public DgnTextStyle(string name, DgnFile file)
        {
            Name = name;
        }

        internal DgnTextStyle Copy()
        {
            DgnTextStyle copy = (DgnTextStyle)MemberwiseClone();
            copy.properties = new Dictionary<TextStyleProperty, object>(properties);
            return copy;
        }

        public void SetFontProperty(TextStyleProperty property, DgnFont font) => properties[property] = font;

        public void SetProperty(TextStyleProperty property, double value) => properties[property] = value;

        public void GetProperty(TextStyleProperty property, out double value)
        {
            properties.TryGetValue(property, out object stored);
            value = stored is double d ? d : 0;
        }

        public void Add(DgnFile file) => file.AddTextStyle(this);

        public static void ReplaceSettings(DgnTextStyle style, DgnFile file) => file.ActiveTextSettings = style.Copy();

        public static DgnTextStyle GetSettings(DgnFile file) => file.ActiveTextSettings.Copy();
    }

    public class TextStyleCollection : List<DgnTextStyle> { }

    /// <summary>Sets on an element only what it was given.</summary>
    public class ElementPropertiesSetter
    {
        private uint? color, weight;
        private int? lineStyle;
        private LevelId? level;

        public void SetColor(uint value) => color = value;

        public void SetWeight(uint value) => weight = value;

        /// <summary>
        /// The parameters argument is ignored here, whereas MicroStation applies the line style
        /// parameters it is given, such as scale.
        /// </summary>
        public void SetLinestyle(int style, object parameters) => lineStyle = style;

        public void SetLevel(LevelId value) => level = value;

        public void Apply(Element element)
        {
            element.Color = color ?? element.Color;
            element.Weight = weight ?? element.Weight;
            element.LineStyle = lineStyle ?? element.LineStyle;
            element.Level = level ?? element.Level;
        }
    }

    public enum TextElementJustification { CenterTop, CenterBaseline }

    public class ParagraphProperties
    {
        public TextElementJustification Justification { get; set; }

        public ParagraphProperties(DgnModel model) { }
    }

    public class TextBlockProperties
    {
        public TextBlockProperties(DgnModel model) { }
    }

    public class Caret
    {
        internal readonly int Position;

        internal Caret(int position)
        {
            Position = position;
        }
    }

    /// <summary>Its text, the justification in force when text was added, its origin and its style's size.</summary>
    public class TextBlock
    {
        internal readonly DgnModel Model;
        internal string Text = "";
        internal TextElementJustification Justification;
        internal DPoint3d Origin;
        internal double Height, Width;
        private ParagraphProperties paragraphForAdd;

        public TextBlock(DgnModel model)
        {
            Model = model;
        }

        /// <summary>
        /// Only the style's height and width are copied here, whereas MicroStation's text block
        /// also takes the style's other properties, such as its font.
        /// </summary>
        public TextBlock(DgnTextStyle style, DgnModel model) : this(model)
        {
            style.GetProperty(TextStyleProperty.Height, out Height);
            style.GetProperty(TextStyleProperty.Width, out Width);
        }

        /// <summary>
        /// Ignored here, whereas MicroStation applies the given text block properties to the block.
        /// </summary>
        public void SetProperties(TextBlockProperties properties) { }

        public void SetUserOrigin(DPoint3d origin) => Origin = origin;

        public void SetParagraphPropertiesForAdd(ParagraphProperties properties) => paragraphForAdd = properties;

        public void AppendText(string text)
        {
            Text += text;
            if (paragraphForAdd != null)
                Justification = paragraphForAdd.Justification;
        }

        public Caret CreateStartCaret() => new Caret(0);

        public Caret CreateEndCaret() => new Caret(Text.Length);

        public void Remove(Caret start, Caret end) => Text = Text.Remove(start.Position, end.Position - start.Position);
    }
}

namespace Bentley.DgnPlatformNET.Elements
{
    public abstract class Element
    {
        public readonly DgnModel Model;
        public uint Color, Weight;
        public int LineStyle;
        public LevelId Level = FileLevelCache.DefaultLevelId;

        protected Element(DgnModel model, Element template)
        {
            Model = model;
            if (template != null)
            {
                Color = template.Color;
                Weight = template.Weight;
                LineStyle = template.LineStyle;
                Level = template.Level;
            }
        }

        public void AddToModel() => Model.Elements.Add(this);

        public override string ToString() => string.Format("{0} level {1} colour {2} weight {3}", GetType().Name, Model.GetFileLevelCache().GetLevelName(Level), Color, Weight);
    }

    /// <summary>A line; the zero-length one is IMBO's point marker.</summary>
    public class LineElement : Element
    {
        public readonly DSegment3d Segment;

        public LineElement(DgnModel model, Element template, DSegment3d segment) : base(model, template)
        {
            Segment = segment;
        }

        public override string ToString() => base.ToString() + " from " + Segment.StartPoint + " to " + Segment.EndPoint;
    }

    /// <summary>A text element: what its text block held when it was made.</summary>
    public class TextHandlerBase : Element
    {
        public readonly string Text;
        public readonly TextElementJustification Justification;
        public readonly DPoint3d Origin;
        public readonly double Height, Width;

        private TextHandlerBase(TextHandlerBase template, TextBlock block) : base(block.Model, template)
        {
            Text = block.Text;
            Justification = block.Justification;
            Origin = block.Origin;
            Height = block.Height;
            Width = block.Width;
        }

        public static TextHandlerBase CreateElement(TextHandlerBase template, TextBlock block) => new TextHandlerBase(template, block);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} at {1} \"{2}\" {3} height {4} width {5}", base.ToString(), Origin, Text, Justification, Height, Width);
    }
}
