using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.MstnPlatformNET;
using Imbo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The key-ins, through the add-in as the host loads it, with the stand-ins in stubs/ as the host.</summary>
public class AddInTests
{
    /// <summary>
    /// Created once, when the class is first used; pointsFile is overwritten by every test that
    /// writes input.
    /// </summary>
    static readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "imbo-tests")).FullName;
    static readonly string pointsFile = Path.Combine(folder, "body.txt");
    readonly DgnModel model;

    public AddInTests()
    {
        // Session.Instance is static, so replacing it here is what empties the model that the
        // add-in draws into.
        Session.Instance = new Session(Path.Combine(folder, "design.dgn"));
        model = Session.Instance.GetActiveDgnModel();
    }

    /// <summary>
    /// Runs the action and clicks the named button in the first window it opens; returns what it printed
    /// and that window's caption and text.
    /// </summary>
    public static string Run(Action action, string button = "OK")
    {
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        // This is a Windows Forms timer, so it only ticks while the thread pumps messages; a modal
        // dialog that the action opens runs its own message loop, so the ticks fire while the
        // action is blocked.
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            Form window = Application.OpenForms.Cast<Form>().FirstOrDefault();
            if (window == null)
                return;
            // Stopped before the click so that a later tick cannot handle a second window.
            timer.Stop();
            // Mono's message box draws its text itself and keeps it in this field.
            output.WriteLine(window.Text + ": " + window.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(window));
            Find(window, button).PerformClick();
        };
        Console.SetOut(output);
        timer.Start();
        try
        {
            action();
        }
        finally
        {
            // Runs even when the action throws, so later tests print to the real console again.
            timer.Stop();
            Console.SetOut(console);
        }
        return output.ToString();
    }

    static Button Find(Control parent, string text)
    {
        // Searches depth first: each child is either the wanted button or is searched in turn, and
        // the first match wins; the result is null when no button has that text.
        return parent.Controls.Cast<Control>().Select(c => c is Button b && b.Text == text ? b : Find(c, text)).FirstOrDefault(b => b != null);
    }

    /// <summary>What Imbo.Import does once the file is chosen.</summary>
    public List<Element> Import(string lines, double factor = 1.0)
    {
        // Setting vstupny_subor skips the file dialog. The returned list is the model's live list,
        // so it holds everything drawn during the test.
        File.WriteAllText(pointsFile, lines);
        Nacitanie.vstupny_subor = pointsFile;
        Assert.True(Nacitanie.NacitajBody());
        Vykreslenie.VykresliBody(Nacitanie.body, factor, Imbo.Imbo.TrialMode);
        return model.Elements;
    }

    public string LevelName(Element element) => model.GetFileLevelCache().GetLevelName(element.Level);

    [Fact]
    public void LoadStartsTheAddInInTrialMode()
    {
        // Read by reflection because the property is not public; a new value after Load shows that
        // the add-in was created again.
        PropertyInfo instance = typeof(Imbo.Imbo).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static);
        object before = instance.GetValue(null);

        string output = Run(() => Host.Load(typeof(Imbo.Imbo).Assembly));

        // With MSET_DIR unset, only the start line is printed, although trial mode is still on.
        Assert.Equal("IMBO 1.03 spustený" + Environment.NewLine, output);
        Assert.NotNull(instance.GetValue(null));
        Assert.NotSame(before, instance.GetValue(null));
        Assert.True(Imbo.Imbo.TrialMode);
    }

    [Fact]
    public void LoadWithALicenceFolderIsRefusedAndStaysInTrialMode()
    {
        Environment.SetEnvironmentVariable("MSET_DIR", folder + "/");
        try
        {
            Assert.Contains("IMBO pracuje v trial móde", Run(() => Host.Load(typeof(Imbo.Imbo).Assembly)));
            Assert.Equal(folder + "/mset.lic", Nacitanie.licencny_subor);
            Assert.True(Imbo.Imbo.TrialMode);
        }
        finally
        {
            // Cleared even on failure, so that other tests run without a licence folder.
            Environment.SetEnvironmentVariable("MSET_DIR", null);
        }
    }

    [Fact]
    public void VerziaKeyinShowsTheVersionAsADialogAlert()
    {
        Host.Load(typeof(Imbo.Imbo).Assembly);
        // The host matches key-ins without regard to case, so the lower-case key-in reaches the
        // handler.
        Assert.Equal("[dialog] IMBO verzia 1.03" + Environment.NewLine, Run(() => Host.Keyin("imbo verzia")));
    }

    [Fact]
    public void ImportKeyinCancelledInTheFileDialogImportsNothing()
    {
        Host.Load(typeof(Imbo.Imbo).Assembly);
        string output = Run(() => Host.Keyin("IMBO IMPORT 0.5"), "Cancel");

        // The dialog's caption, which the test saw before it clicked Cancel.
        Assert.Contains("IMBO: Vyber vstupný súbor: " + Environment.NewLine, output);
        Assert.DoesNotContain("počet naimportovaných bodov", output);
        Assert.Empty(model.Elements);
    }

    [Fact]
    public void ImportDrawsMarkersAndLabelsScaledByTheFactor()
    {
        // "500,5" has a decimal comma and reads as 500.5. For the first point, the fields after
        // the number are Y 500.5, X 1200.25 and Z 250.75. At 1000 units per master unit, they give
        // (-Y·1000, -X·1000, Z·1000) = (-500500, -1200250, 250750). Body_c gets the last four
        // digits "4567". Body_v shows the elevation with two decimals, so 30 appears as "30.00".
        // Only the second point has a fifth field, 29.5, and so only it gets a Body_h label.
        // Colour 4294967295 is uint.MaxValue.
        string output = Run(() => Import("1234567  500,5\t1200.25 250.75\n20 10 20 30 29.5\n", 0.5));

        Assert.Equal(new[]
        {
            "LineElement level Body_x colour 4294967295 weight 2 from (-500500, -1200250, 250750) to (-500500, -1200250, 250750)",
            "TextHandlerBase level Body_c colour 4294967295 weight 0 at (-500500, -1200250, 250750) \"4567\" CenterTop height 500 width 400",
            "TextHandlerBase level Body_p colour 4294967295 weight 0 at (-500500, -1200250, 250750) \"1234567\" CenterTop height 500 width 400",
            "TextHandlerBase level Body_v colour 4294967295 weight 0 at (-500500, -1200250, 250750) \"250.75\" CenterBaseline height 500 width 400",
            "LineElement level Body_x colour 4294967295 weight 2 from (-10000, -20000, 30000) to (-10000, -20000, 30000)",
            "TextHandlerBase level Body_c colour 4294967295 weight 0 at (-10000, -20000, 30000) \"20\" CenterTop height 500 width 400",
            "TextHandlerBase level Body_p colour 4294967295 weight 0 at (-10000, -20000, 30000) \"20\" CenterTop height 500 width 400",
            "TextHandlerBase level Body_v colour 4294967295 weight 0 at (-10000, -20000, 30000) \"30.00\" CenterBaseline height 500 width 400",
            "TextHandlerBase level Body_h colour 4294967295 weight 0 at (-10000, -20000, 30000) \"29.50\" CenterBaseline height 500 width 400",
        }, model.Elements.Select(e => e.ToString()));
        Assert.Equal("IMBO: počet naimportovaných bodov je 2" + Environment.NewLine, output);
    }

    [Fact]
    public void BadLineOffersTheProtocolWhereNoGoesOnAndYesStops()
    {
        File.WriteAllText(pointsFile, "1 10 20 30\nbad line\n3 11 21 31\n\n");
        Nacitanie.vstupny_subor = pointsFile;
        string protocolFile = Path.Combine(Path.GetTempPath(), "Imbo.txt");
        File.Delete(protocolFile);
        bool goesOn = false;

        // Answering No keeps going with the valid points 1 and 3 and writes no protocol; answering
        // Yes at 668 stops and writes Imbo.txt in the temp folder.
        Assert.Contains("Import prerušený: Pri načítaní bodov boli zaznamenané chyby.", Run(() => goesOn = Nacitanie.NacitajBody(), "No"));
        Assert.True(goesOn);
        Assert.Equal(new long[] { 1, 3 }, Nacitanie.body.Select(bod => bod.Cislo));
        Assert.False(File.Exists(protocolFile));

        Run(() => goesOn = Nacitanie.NacitajBody(), "Yes");
        Assert.False(goesOn);
        string protocol = File.ReadAllText(protocolFile);
        Assert.Contains("Chyba zaznamenaná v riadku č. 2: bad line", protocol);
        Assert.Contains("Vstupný súbor: '" + pointsFile + "'", protocol);
    }

    [Fact]
    public void TrialModeStopsAfter25Points()
    {
        // Thirty valid points, five more than the trial limit.
        string lines = string.Concat(Enumerable.Range(1, 30).Select(i => i + " 1 2 3\n"));

        string output = Run(() => Import(lines));

        Assert.Contains("Trial mód: IMBO pracuje v trial móde, spracoval 25 bodov z 30.", output);
        Assert.Contains("IMBO: počet naimportovaných bodov je 25", output);
        Assert.Equal(25, model.Elements.OfType<LineElement>().Count());
    }

    [Fact]
    public void VariablesSetColoursAndLevelsAndAMissingLevelIsCreatedOnce()
    {
        // Only the number labels are changed: colour 3 and level Cisla, which does not exist yet.
        Environment.SetEnvironmentVariable("IMBO_COLOR_C", "3");
        Environment.SetEnvironmentVariable("IMBO_LEVEL_C", "Cisla");
        try
        {
            Import("1 10 20 30\n2 11 21 31\n");
        }
        finally
        {
            Environment.SetEnvironmentVariable("IMBO_COLOR_C", null);
            Environment.SetEnvironmentVariable("IMBO_LEVEL_C", null);
        }

        // GetLevelByName returns the first level with that name. If the import created Cisla
        // twice, the second label would get a different id and the assertion would fail.
        LevelId cisla = model.GetFileLevelCache().GetLevelByName("Cisla", true).LevelId;
        Assert.Equal(new[] { cisla, cisla }, model.Elements.Where(e => e.Color == 3).Select(e => e.Level));
    }

    [Fact]
    public void TextStyleOfTheActiveFileIsUsedInsteadOfTheFallback()
    {
        // The only style in the active file, named Imbo.
        DgnTextStyle style = new DgnTextStyle("Imbo", Session.Instance.GetActiveDgnFile());
        style.SetProperty(TextStyleProperty.Height, 3000);
        style.SetProperty(TextStyleProperty.Width, 2000);
        style.Add(Session.Instance.GetActiveDgnFile());

        Import("1 10 20 30\n", 0.5);

        // The factor 0.5 halves the style's size: 3000 × 0.5 = 1500 and 2000 × 0.5 = 1000.
        Assert.All(model.Elements.OfType<TextHandlerBase>(), text => Assert.Equal((1500.0, 1000.0), (text.Height, text.Width)));
    }
}

/// <summary>The parsing and configuration rules that the import rests on.</summary>
public class ParsingAndConfigurationTests
{
    /// <summary>
    /// Runs of blanks and tabs count as one separator. Three fields are too few. A non-numeric X
    /// fails, but Y is still set to 1 first. A fifth field sets H and H_valid.
    /// </summary>
    [Theory]
    [InlineData("12  100,5\t \t200 300", true, 100.5, false, 0)]
    [InlineData("12 1 2 3 4,5 6", true, 1, true, 4.5)]
    [InlineData("12 1 2", false, 1, false, 0)]
    [InlineData("12 1 x 3", false, 1, false, 0)]
    public void NacitajRiadokSplitsOnBlanksAndTabsWithADecimalComma(string line, bool parsed, double y, bool hValid, double h)
    {
        Bod bod = new Bod();
        Assert.Equal(parsed, bod.NacitajRiadok(line));
        Assert.Equal((y, hValid, h), (bod.Y, bod.H_valid, bod.H));
    }

    [Fact]
    public void ConfigurationReadersTakeOnly1AsTrueAndMinus1AsUintMaxValue()
    {
        try
        {
            // Only "1" counts as true. " -1", with a leading blank, is false as a bool and
            // uint.MaxValue as a uint. Text that is not a number falls back to the uint default
            // but is returned as it is by the string reader. An unset variable gives each reader's
            // default.
            Environment.SetEnvironmentVariable("IMBO_TEST", "1");
            Assert.True(Gadgets.GetBoolVariable("IMBO_TEST", false));
            Assert.Equal(1u, Gadgets.GetUintVariable("IMBO_TEST", 5));
            Environment.SetEnvironmentVariable("IMBO_TEST", " -1");
            Assert.False(Gadgets.GetBoolVariable("IMBO_TEST", true));
            Assert.Equal(uint.MaxValue, Gadgets.GetUintVariable("IMBO_TEST", 5));
            Environment.SetEnvironmentVariable("IMBO_TEST", "x");
            Assert.Equal(5u, Gadgets.GetUintVariable("IMBO_TEST", 5));
            Assert.Equal("x", Gadgets.GetStringVariable("IMBO_TEST", "d"));
            Environment.SetEnvironmentVariable("IMBO_TEST", null);
            Assert.True(Gadgets.GetBoolVariable("IMBO_TEST", true));
            Assert.Equal(5u, Gadgets.GetUintVariable("IMBO_TEST", 5));
            Assert.Equal("d", Gadgets.GetStringVariable("IMBO_TEST", "d"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("IMBO_TEST", null);
        }
    }
}
