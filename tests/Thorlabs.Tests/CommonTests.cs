/*
 * Tests for a shared motion-control tools library: the error logger, user and config-file
 * settings, argument parsing, enum-indexed arrays, background progress reporting, access levels,
 * unit and collection helpers, and zip bundling. Most targets keep static state, so several tests
 * put it back in finally blocks, and two run their work in a fresh AppDomain that is unloaded
 * afterwards. TempDir gives each test its own new folder for the files it writes. RecordingDisplay
 * stands in for the logger display and records only the function names it is asked to show.
 */
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO.Compression;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Ralritras.MotionControl.GenericMotorUI;
using Ralritras.MotionControl.Tools.Common;
using Thorlabs.MotionControl.Tools.Common;
using Thorlabs.MotionControl.Tools.Logging;
using Xunit;

namespace Thorlabs.Tests;

public class CommonTests
{
    static string TempDir()
    {
        // The GUID in "N" format is 32 hex digits with no hyphens, so no two calls share a folder
        // name.
        var dir = Path.Combine(Path.GetTempPath(), "thor_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void ErrorLogger_KeepsListRaisesEventsAndForwardsToLog()
    {
        // Logger output goes to an in-memory writer so the forwarded trace text can be checked
        // after the calls.
        var output = new StringWriter();
        var listener = new TextWriterTraceListener(output);
        Logger.Source.Listeners.Add(listener);
        // The list is cleared before the handler subscribes, so EventList and the recorded changes
        // hold only this test's entries.
        ErrorLogger.ClearList();
        var changes = new List<ErrorLogger.ErrorListChangeEventArgs>();
        EventHandler<ErrorLogger.ErrorListChangeEventArgs> handler = (s, e) => changes.Add(e);
        ErrorLogger.EventListChanged += handler;
        try
        {
            // With a limit of 1, tracing the calls gives Move (error), Home (warning), then Jog,
            // which pushes Home out; errors are not dropped.
            ErrorLogger.Settings.LogBufferLimit = 1;
            ErrorLogger.RecordError(1, "Move", "timeout", detail: "axis 2");
            ErrorLogger.RecordWarning(2, "Home", "slow");
            ErrorLogger.RecordWarning(3, "Jog", "slow");     // over the limit: the older warning goes, errors stay
            // With insert set, the entry goes to the front of EventList, which is why Stop comes
            // first below and the last change has Insert true.
            ErrorLogger.RecordError(4, "Stop", new InvalidOperationException("jammed"), insert: true);

            Assert.Equal(new[] { "Stop: jammed", "Move - axis 2: timeout", "Jog: slow" }, ErrorLogger.EventList.Select(e => e.Description));
            Assert.True(changes.Last().Insert);
            // Each record call raises one change carrying only its own new entry, in call order,
            // so Home still appears here although the list later dropped it.
            Assert.Equal(new[] { "Move - axis 2: timeout", "Home: slow", "Jog: slow", "Stop: jammed" }, changes.SelectMany(c => c.ErrorEventList).Select(e => e.Description));
            // The trace line reads as type, id, [General], then function, " - " detail, ": "
            // message.
            Assert.Contains("Error 1 [General] Move - axis 2: timeout", output.ToString());

            var file = Path.Combine(TempDir(), "errors.log");
            ErrorLogger.SaveLog(file);
            // Saved lines are tab-separated and end with type, id and description.
            Assert.Contains(File.ReadAllLines(file), l => l.EndsWith("Error \t1 \tMove - axis 2: timeout"));
            // The path treats errors.log as a folder, so the save fails and the failure is added
            // to ErrorList with the event id of group 9.
            ErrorLogger.SaveLog(Path.Combine(file, "no", "such.log"));  // a failed save is itself recorded
            Assert.Equal(Logging.EventGroupId(9), ErrorLogger.ErrorList.Last().EventID);

            ErrorLogger.ClearList();
            Assert.Empty(ErrorLogger.EventList);
            // Clearing raises EventListChanged with null arguments, so the last recorded change is
            // null.
            Assert.Null(changes.Last());
        }
        finally
        {
            ErrorLogger.EventListChanged -= handler;
            // The limit is static, so it is set back here so that later tests do not run with a
            // one-warning limit.
            ErrorLogger.Settings.LogBufferLimit = 0;
            Logger.Source.Listeners.Remove(listener);
        }
    }

    /// <summary>Runs the job in a domain of its own, which is unloaded afterwards.</summary>
    static void RunInFreshDomain(string name, CrossAppDomainDelegate job)
    {
        // The new domain reuses this domain's setup information, so it probes the same base folder
        // and config file while its statics start uninitialised.
        var domain = AppDomain.CreateDomain(name, null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            domain.DoCallBack(job);
        }
        finally
        {
            // Unloading in finally discards the domain and its static state even when the job
            // throws.
            AppDomain.Unload(domain);
        }
    }

    [Fact]
    public void ErrorLogger_DisplaysErrorsOnlyOnTheThreadThatInitialisedIt()
    {
        // ErrorLogger is static: a fresh domain, so that a thread of this test initialises it
        RunInFreshDomain("display", ErrorLoggerDisplayJob);
    }

    /// <summary>
    /// Runs inside the fresh domain. The thread that sets ErrorLoggerDisplay is the only one whose
    /// DisplayError reaches the display: the worker's "Jog" goes into ErrorList as "Jog: blocked"
    /// but is not shown, while "Home" is shown and not listed.
    /// </summary>
    static void ErrorLoggerDisplayJob()
    {
        var display = new RecordingDisplay();
        Exception failure = null;
        var main = new Thread(() =>     // unnamed, as is the worker
        {
            try
            {
                ErrorLogger.ErrorLoggerDisplay = display;
                var worker = new Thread(() => ErrorLogger.DisplayError("Jog", "blocked"));
                worker.Start();
                worker.Join();
                ErrorLogger.DisplayError("Home", "limit switch not found");
                Assert.Equal(new[] { "Home" }, display.Shown);
                Assert.Equal(new[] { "Jog: blocked" }, ErrorLogger.ErrorList.Select(e => e.Description));
            }
            catch (Exception e)
            {
                failure = e;
            }
        });
        main.Start();
        main.Join();
        // A failure on the inner thread is captured and rethrown here, so the test fails on the
        // thread that called DoCallBack.
        if (failure != null)
            throw new Exception(failure.Message);  // xunit's own exceptions do not cross domains
    }

    [Fact]
    public void UserSettings_PersistAndPreInitEntriesReachTheDefaultLogger()
    {
        // The user data location is pointed at a new temporary folder, so the saved settings file
        // starts empty and lands there.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", TempDir());
        var map = new Dictionary<string, object> { { "Speed", 5 }, { "Name", "stage" } };
        // The map supplies the defaults under "App", so Speed first reads 5 from it.
        CommonUserSettings.InitializeCommonSettings(map, "App");
        Assert.Equal(5, CommonUserSettings.ReadUserSetting("Speed", 0));
        CommonUserSettings.WriteUserSetting("Speed", 7);
        CommonUserSettings.InitializeCommonSettings(map, "App");     // reloads the saved file
        // After writing 7 and reloading, the saved value wins over the map's 5.
        Assert.Equal(7, CommonUserSettings.ReadUserSetting("Speed", 0, map));
        Assert.Equal("stage", CommonUserSettings.ReadUserSetting("Name", ""));
        // Name holds a string, so asking for an int returns the given default 1.
        Assert.Equal(1, CommonUserSettings.ReadUserSetting("Name", 1, map));  // wrong type: default
        CommonUserSettings.WriteUserSetting(CommonSettingsNames.EventLogSettings, new EventLogSettings { LogDiagnostics = true, LogBufferLimit = 50 });
        var logSettings = CommonUserSettings.ReadUserSetting(CommonSettingsNames.EventLogSettings, new EventLogSettings());
        // LogInfo was never set, so its value comes from EventLogSettings' own default and
        // survives the write and read.
        Assert.True(logSettings.LogDiagnostics && logSettings.LogInfo);
        Assert.Equal(50, logSettings.LogBufferLimit);
        // After the reset no saved value remains, and with no map given Speed reads the default 0.
        CommonUserSettings.ResetConfig();
        Assert.Equal(0, CommonUserSettings.ReadUserSetting("Speed", 0));

        // The default logger has to exist before LogPreInitializationEntries, which writes the
        // buffered entries into its EventList; ShutDown in finally releases it.
        EventLogManager.InitializeDefaultLogger(Path.Combine(TempDir(), "default.log"), 2, 100, 100);
        try
        {
            CommonUserSettings.LogPreInitializationEntries();
            Assert.Contains(EventLogManager.DefaultLogger.EventList, e => e.Description.Contains("Settings successfully loaded"));
        }
        finally
        {
            EventLogManager.ShutDown();
        }
    }

    [Fact]
    public void ConfigDocumentSettings_WritesReadsAndRemovesAppSettings()
    {
        // Mono loads the config file once per domain (its RefreshSection does nothing): a fresh domain
        RunInFreshDomain("config", ConfigDocumentSettingsJob);
    }

    static void ConfigDocumentSettingsJob()
    {
        // The config file of the running executable is overwritten with a single non-numeric entry
        // and deleted in finally.
        var path = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
        File.WriteAllText(path, "<configuration><appSettings><add key=\"Bad\" value=\"abc\" /></appSettings></configuration>");
        try
        {
            // The section is refreshed after each change to the file, so the reads that follow see
            // its current content.
            ConfigurationManager.RefreshSection("appSettings");
            ConfigDocumentSettings.WriteSetting("Speed", 5);
            ConfigDocumentSettings.WriteSetting("Day", DayOfWeek.Friday);
            ConfigurationManager.RefreshSection("appSettings");
            Assert.Equal(5, ConfigDocumentSettings.ReadSetting("Speed", 0));
            Assert.Equal(DayOfWeek.Friday, ConfigDocumentSettings.ReadSetting("Day", DayOfWeek.Monday));
            // "abc" does not parse as an int, so the default 3 comes back.
            Assert.Equal(3, ConfigDocumentSettings.ReadSetting("Bad", 3));
            Assert.Equal(DayOfWeek.Monday, ConfigDocumentSettings.ReadSetting("Bad", DayOfWeek.Monday));  // no such member: default
            Assert.Equal("x", ConfigDocumentSettings.ReadSetting("Missing", "x"));

            ConfigDocumentSettings.RemoveSetting("Speed");
            Assert.DoesNotContain("Speed", File.ReadAllText(path));
            // Removing a key that is no longer there throws, and Assert.Throws requires exactly
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => ConfigDocumentSettings.RemoveSetting("Speed"));
        }
        catch (Exception e)
        {
            throw new Exception(e.Message);  // xunit's own exceptions do not cross domains
        }
        finally
        {
            File.Delete(path);
        }
    }

    enum Axis { X, Y, Z, W = 7 }

    [Fact]
    public void Arguments_And_ArrayByEnum()
    {
        // Names are matched lowercased and values are lowercased, a flag with no value reads
        // "true", and the quoted value keeps its inner "-:" with the quotes stripped.
        var args = new Arguments(new[] { "-Port", "COM3", "--verbose", "/mode:\"Fast-:-run\"", "/level=2", "-last" });
        Assert.Equal("com3", args["port"]);
        Assert.Equal("true", args["verbose"]);
        Assert.Equal("fast-:-run", args["mode"]);
        Assert.Equal("true", args["last"]);
        // ReadArguement returns the value of the first listed name found, and null when none is
        // present.
        Assert.Equal("2", args.ReadArguement("lvl", "level"));
        Assert.Null(args.ReadArguement("a", "b"));

        // Size 3 covers Axis values 0 to 2, so W (7) is out of range: writing it is ignored,
        // reading it gives 0, and ToString lists the three slots.
        var array = new ArrayByEnum<int, Axis>(3);
        array[Axis.Y] = 5;
        array[Axis.W] = 9;       // out of range: dropped
        Assert.Equal(0, array[Axis.W]);
        Assert.False(array.Has(Axis.W));
        Assert.Equal("{0,5,0}", array.ToString());
    }

    class ProgressUI : IBackgroundProcessingUIEx
    {
        public string Title { get; set; }
        public string Data { get; set; }
        public int ProgressUpdate { get; set; }
        public BackgroundProcessStates ProgressDisplay { get; set; }
        public int ProgressUpdate1 { get; set; }
        public int ProgressUpdate2 { get; set; }
    }

    [Fact]
    public void BackgroundProcessing_ReportsStagesProgressAndCancel()
    {
        var ui = new ProgressUI();
        BackgroundProcessing.CallbackTarget = ui;
        // Traced: after one of 3 stages the overall progress is 33 (integer percent), and 25 of 50
        // steps gives 50.
        BackgroundProcessing.InitializeProgress(3, 50);
        Assert.Equal(BackgroundProcessStates.DoubleProgress, ui.ProgressDisplay);
        BackgroundProcessing.IncrementStage();
        BackgroundProcessing.UpdateProgress(25);
        Assert.Equal((33, 50), (ui.ProgressUpdate2, ui.ProgressUpdate1));

        var worker = new BackgroundWorker { WorkerSupportsCancellation = true };
        BackgroundProcessing.InitializeCancel(worker, new DoWorkEventArgs(null));
        BackgroundProcessing.UpdateTitle("Homing", "axis 1");
        Assert.Equal(("Homing", "axis 1"), (ui.Title, ui.Data));
        // Cancel set before the worker requests cancellation shows "Cancellation Pending..."; once
        // CancelAsync has run, the next UpdateData shows "Cancelling..." instead of "axis 2".
        BackgroundProcessing.Cancel = true;
        Assert.Equal("Cancellation Pending...", ui.Data);
        worker.CancelAsync();
        BackgroundProcessing.UpdateData("axis 2");
        Assert.Equal("Cancelling...", ui.Data);
        // CallbackTarget is static, so it is cleared to stop later tests reporting into this ui.
        BackgroundProcessing.CallbackTarget = null;
    }

    [Fact]
    public void AccessLevels_AndEnumStringValues()
    {
        var file = Path.Combine(TempDir(), "user.txt");
        // The file sets level LA and turns on NoSplash.
        File.WriteAllText(file, "userlevel=/LA\nNoSplash=1");
        AccessLevels.ReadUserLevel(file);
        AccessLevels.SetLevel("/LS");             // never drops back
        Assert.Equal(AccessLevels.AccessLevelType.LA, AccessLevels.AccessLevel);
        Assert.True(AccessLevels.NoSplashScreen && AccessLevels.EnableRestrictedSettings);
        // The level's description is appended in parentheses.
        Assert.Equal("Setup (Advanced User)", AccessLevels.AccessLevelString("Setup"));

        Assert.Equal("Superuser", AccessLevels.AccessLevelType.LX.GetStringValue());
        Assert.Equal("Diagnostic Ext", EventCatagory.DiagnosticExt.GetStringValue());
        // An enum member with no string value attribute gives its own name.
        Assert.Equal("X", ((Enum)Axis.X).GetStringValue());
        Assert.True(EnumAttribute.ParseFromDescription("Information", out LoggingCatagory info));
        Assert.Equal(LoggingCatagory.Info, info);
        Assert.Equal(LoggingCatagory.Timing, EnumAttribute.ParseFromDescription(typeof(LoggingCatagory), "Timing"));
        Assert.Equal("Advanced User", EnumAttribute.EnumDescriptions<AccessLevels.AccessLevelType>()[AccessLevels.AccessLevelType.LA]);
        // 5 is not a defined Axis member, so the fallback X is returned.
        Assert.Equal(Axis.X, ((Axis)5).ValidateValue(Axis.X));
    }

    [Fact]
    public void UnitsAndValueHelpers()
    {
        // Invariant culture fixes "." as the decimal separator for the expected strings below.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Number and metre symbol are joined by a narrow no-break space (U+202F); the degree sign
        // follows with no space.
        Assert.Equal("12.5\u202Fm", SIUnitHelper.GetDigitalReadout(12.5m, "0.0", SIUnitHelper.SIUnitQuantity.Metre, true));
        Assert.Equal("90\u00B0", SIUnitHelper.GetDigitalReadout(90m, "0", SIUnitHelper.SIUnitQuantity.PlaneAngleDegree, true));
        Assert.Equal("\u00B5m", SIUnitHelper.GetSIUnitSymbol(SIUnitHelper.SIUnitPrefix.Micro, SIUnitHelper.SIUnitQuantity.Metre));
        SIUnitHelper.ConvertDegreesToRadians(180m, out var radians);
        SIUnitHelper.ConvertRadiansToDegrees(radians, out var degrees);
        // 180 degrees goes to pi radians and back; rounding absorbs the decimal error of the two
        // conversions.
        Assert.Equal(3.14159265358979m, Math.Round(radians, 14));
        Assert.Equal(180m, Math.Round(degrees, 10));
        Assert.Equal("2.5", 2.500m.Normalize().ToString());
    }

    [Fact]
    public void CollectionHelpers()
    {
        var words = new[] { "alpha", "beta", "apple", "bravo" };
        // Distinct by key keeps the first word for each first letter: apple and bravo repeat "a"
        // and "b".
        Assert.Equal(new[] { "alpha", "beta" }, words.Distinct(w => w[0]));
        Assert.True(words.IsFirst("alpha") && words.IsLast("bravo") && !words.IsFirstOrLast("beta"));

        var a = new Dictionary<string, string> { { "n", "5" }, { "d", "1,5" }, { "s", "x" } };
        // Values on the right replace those on the left in the result, while a itself still holds
        // "x", as the check further down shows.
        var merged = a.MergeLeft(new Dictionary<string, string> { { "s", "y" } });
        Assert.Equal("y", merged["s"]);
        Assert.Equal(5, a.GetValue("n", 0));
        // "x" is not an int, so the default 0 is returned.
        Assert.Equal(0, a.GetValue("s", 0));
        // Under German culture "1,5" parses as 1.5.
        Assert.Equal(1.5, a.GetValue("d", 0.0, CultureInfo.GetCultureInfo("de-DE")));
        Assert.Equal("z", a.GetValue("missing", "z"));
        Assert.False(a.DictionaryEqual(merged, null));
        merged.AddOrReplace("s", "x");
        Assert.True(a.DictionaryEqual(merged, null));

        // The comparer ignores case and hashes the upper-cased string, so Axis and AXIS collapse
        // into one entry and two remain.
        var set = new HashSet<string>(new[] { "Axis", "AXIS", "Stage" },
            new GenericEqualityComparer<string>((x, y) => string.Equals(x, y, StringComparison.OrdinalIgnoreCase), s => s.ToUpperInvariant().GetHashCode()));
        Assert.Equal(2, set.Count);

        var pair = new Pair<int, string>(3, "mm");
        var serializer = new XmlSerializer(typeof(Pair<int, string>));
        var xml = new StringWriter();
        serializer.Serialize(xml, pair);
        // The first value is written as the attribute V1, and equality compares values, so the
        // deserialised pair equals the original.
        Assert.Contains("V1=\"3\"", xml.ToString());
        Assert.Equal(pair, serializer.Deserialize(new StringReader(xml.ToString())));
        Assert.NotEqual(pair, new Pair<int, string>(3, "cm"));
    }

    [Fact]
    public void ZipFileCreator_BundlesSettingsAndProductLogs()
    {
        // A settings tree with a root settings file, the App folder's config, a product log and
        // one other log.
        var settings = TempDir();
        Directory.CreateDirectory(Path.Combine(settings, "App"));
        Directory.CreateDirectory(Path.Combine(settings, "logs"));
        foreach (var f in new[] { "RalritrasDefaultSettings.xml", "App/App.config", "logs/Ralritras.MotionControl.Main.log", "logs/other.log" })
        {
            File.WriteAllText(Path.Combine(settings, f), f);
        }
        var zip = Path.Combine(settings, "out.zip");
        ZipFileCreator.CreateZipFile(zip, settings, "App");
        // A second call replaces the archive rather than adding the entries again, and returns the
        // zip path.
        Assert.Equal(zip, ZipFileCreator.CreateZipFile(zip, settings, "App"));   // replaces, does not add twice

        using var archive = ZipFile.OpenRead(zip);
        // Only these three file names go in; other.log and out.zip itself are left out.
        Assert.Equal(new[] { "App.config", "Ralritras.MotionControl.Main.log", "RalritrasDefaultSettings.xml" },
            archive.Entries.Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
    }
}

/// <summary>A display for both loggers that records the function name of each error it is asked to show.</summary>
class RecordingDisplay : IErrorLoggerDisplay, IEventLoggerDisplay
{
    /// <summary>
    /// Each DisplayError overload adds its function name; the other display methods do nothing.
    /// </summary>
    public readonly List<string> Shown = new List<string>();
    public void DisplayErrorLog(string title) { }
    public void DisplayErrorLog() { }
    public void DisplayEventLog(string title) { }
    public void DisplayEventLog() { }
    public void DisplayMessage(string title, string detail = null, bool includeErrors = true, bool flagErrors = true) { }
    public void DisplayError(string functionName, Exception ex, Dictionary<string, object> pars = null, string details = null) => Shown.Add(functionName);
    public void DisplayError(string functionName, string error = null, Dictionary<string, object> pars = null, string details = null) => Shown.Add(functionName);
}
