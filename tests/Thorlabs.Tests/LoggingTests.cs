/*
 * Checks the motion-control logging layer through xUnit facts that share static state.
 * EventLogManager loggers are created and stopped by name, and each fact stops its logger so that
 * a later fact using the same name starts fresh. The ThorlabsLogger facts attach a
 * TextWriterTraceListener to the shared Logger.Source and undo their changes in finally blocks,
 * which is why the assembly turns off parallel test runs. The last fact round-trips
 * EventLogSettings through XmlSerializer.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Thorlabs.MotionControl.Tools.Logging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Thorlabs.Tests;

public class LoggingTests
{
    /// <summary>
    /// Each call gives a path inside a new GUID-named folder under the temp directory, so no two
    /// runs share a file; this helper does not create that folder.
    /// </summary>
    static string TempFile(string name) => Path.Combine(Path.GetTempPath(), "thor_" + Guid.NewGuid().ToString("N"), name);

    [Fact]
    public void EventLogger_RecordsByCategory_RaisesChanges_AndWritesFile()
    {
        var file = TempFile("events.log");
        var logger = EventLogManager.CreateLogger("t1", file, false);
        var changes = new List<EventListChangeEventArgs>();
        logger.EventListChanged += (s, e) => changes.Add(e);

        // The expected descriptions show the joining rule: source, detail and message become "Move
        // - axis 2: timeout", a warning with no detail becomes "Home: slow", and a diagnostic
        // keeps its text as is.
        logger.RecordError(1, "Move", "timeout", detail: "axis 2");
        logger.RecordWarning("W7", "Home", "slow");
        logger.RecordDiagnostic(2, "hidden");            // diagnostics are off by default
        logger.Settings.LogDiagnostics = true;
        logger.RecordDiagnostic(3, "shown", new Dictionary<string, object> { { "a", 1 }, { "b", 2 } });

        Assert.Equal(new[] { "Move - axis 2: timeout", "Home: slow", "shown" }, logger.EventList.Select(e => e.Description));
        // The integer ID 1 is expected as "$1", and only the error, not the "W7" warning, is in
        // the error list.
        Assert.Equal("$1", logger.ErrorList.Single().EventID);
        Assert.Equal(1, logger.TotalErrorCount);
        Assert.Equal(1, logger.CurrentWarningCount);
        // Every listed event must also have arrived through EventListChanged, in the same order.
        Assert.Equal(new[] { "Move - axis 2: timeout", "Home: slow", "shown" }, changes.SelectMany(c => c.EventList).Select(e => e.Description));

        logger.ClearList();
        Assert.Empty(logger.EventList);
        // After ClearList, the last event argument raised is null itself, not an args object
        // holding an empty list.
        Assert.Null(changes.Last());

        EventLogManager.StopLogger("t1", true);
        Assert.False(EventLogManager.IsLoggerAvailable("t1"));
        var lines = File.ReadAllLines(file);
        Assert.Contains(lines, l => l.Contains("Error \t$1 \tMove - axis 2: timeout"));
        Assert.Contains(lines, l => l.Contains("Diagnostic \t$3 \tshown"));
        // Each entry of the diagnostic's dictionary is expected on its own tab-indented line as
        // "key = value".
        Assert.Contains(" \tb = 2", lines);
    }

    [Fact]
    public void EventLogger_DisplaysErrorsOnlyOnTheThreadThatCreatedIt()
    {
        var display = new RecordingDisplay();
        EventLogger logger = null;
        // The logger is created inside this thread, which makes it the creating thread; the
        // worker's DisplayError call comes from a different thread.
        var main = new Thread(() =>     // unnamed, as is the worker
        {
            logger = EventLogManager.CreateLogger("t0", TempFile("threads.log"), false);
            logger.EventLoggerDisplay = display;
            var worker = new Thread(() => logger.DisplayError("Jog", "blocked"));
            worker.Start();
            worker.Join();
            logger.DisplayError("Home", "limit switch not found");
        });
        main.Start();
        main.Join();
        EventLogManager.StopLogger("t0", true);
        // Only "Home", called on the creating thread, reaches the display, while the worker's
        // "Jog" call is only recorded in the error list.
        Assert.Equal(new[] { "Home" }, display.Shown);
        Assert.Equal(new[] { "Jog: blocked" }, logger.ErrorList.Select(e => e.Description));
    }

    [Fact]
    public void CreateLogger_OverwritesOrAppends_AndBufferKeepsNewest()
    {
        var file = TempFile("over.log");
        var logger = EventLogManager.CreateLogger("t2", file, false);
        logger.RecordWarning(1, "first", "x");
        logger = EventLogManager.CreateLogger("t2", file, true);   // append: the same logger keeps recording
        Assert.True(logger.IsEnabled);
        logger.Settings.LogBufferLimit = 2;
        logger.RecordWarning(2, "second", "x");
        logger.RecordWarning(3, "third", "x");
        // With a limit of 2, the oldest entry, "first", drops out of the in-memory list.
        Assert.Equal(new[] { "second: x", "third: x" }, logger.EventList.Select(e => e.Description));
        logger.Settings.LogDiagnosticsExt = true;
        logger.RecordDiagnosticExt("C1", ExtendedLoggingCatagory.CommsTx1, "Tx: 01 02");
        var comms = Assert.IsType<ExtendedEventLogEntry>(logger.EventList.Last());
        Assert.Equal((EventCatagory.DiagnosticExt, ExtendedLoggingCatagory.CommsTx1, 1), (comms.Type, comms.ExtendedType, logger.CurrentCommsTxCount));
        EventLogManager.StopLogger("t2", false);
        // The file still holds four lines (first, second, third and the comms entry), because the
        // buffer limit trims only the list.
        Assert.Equal(4, File.ReadAllLines(file).Length);

        logger = EventLogManager.CreateLogger("t2", file, false);  // overwrite: the file starts again
        logger.RecordWarning(4, "fourth", "x");
        EventLogManager.StopLogger("t2", true);
        // In overwrite mode only the new entry is left, and its description is the last
        // tab-separated field.
        Assert.Equal(new[] { "fourth: x" }, File.ReadAllLines(file).Select(l => l.Split('\t').Last()));

        var folder = Path.GetDirectoryName(TempFile("bare.log"));                        // a bare file name goes in the current folder
        Directory.CreateDirectory(folder);
        var current = Environment.CurrentDirectory;
        Environment.CurrentDirectory = folder;
        try
        {
            EventLogManager.CreateLogger("t2", "bare.log", false).RecordWarning(5, "fifth", "x");
            EventLogManager.StopLogger("t2", true);
        }
        finally { Environment.CurrentDirectory = current; }
        Assert.Single(File.ReadAllLines(Path.Combine(folder, "bare.log")));
    }

    [Fact]
    public void ThorlabsLogger_WritesThroughEnterpriseLibrary_WithVerboseFormatter()
    {
        var output = new StringWriter();
        var listener = new TextWriterTraceListener(output);
        Logger.Source.Listeners.Add(listener);
        Logger.Formatter = new I2SVerboseTextFormatter();
        // The Warning level lets WriteError through and drops WriteVerbose.
        Logger.Source.Switch.Level = SourceLevels.Warning;
        try
        {
            var log = new ThorlabsLogger("Motion");
            var ex = new InvalidOperationException("outer", new TimeoutException("inner"));
            log.WriteError(5, "Move failed", ex, new Dictionary<string, object> { { "axis", 2 } });
            log.WriteVerbose(6, "not written");

            var text = output.ToString();
            Assert.Contains("Error 5 [Motion] Move failed", text);
            // The outer and inner exception messages are each expected under their own key.
            Assert.Contains("oExMessage = outer", text);
            Assert.Contains("bExMessage = inner", text);
            Assert.Contains("axis = 2", text);
            Assert.Contains("invoking assembly = Thorlabs.Tests", text);
            Assert.DoesNotContain("not written", text);
            // Information is below the Warning switch level, so no entry is built and null is
            // expected.
            Assert.Null(log.ConditionalCreateBaseLogEntry(7, TraceEventType.Information));
        }
        finally
        {
            Logger.Source.Listeners.Remove(listener);
            // Resetting the level to All keeps this fact's switch setting from reaching later
            // facts.
            Logger.Source.Switch.Level = SourceLevels.All;
        }
    }

    [Fact]
    public void ThorlabsLogger_SimpleEntryKeepsSharedLogProperties()
    {
        var output = new StringWriter();
        var listener = new TextWriterTraceListener(output);
        Logger.Source.Listeners.Add(listener);
        Logger.Formatter = new I2SVerboseTextFormatter();
        try
        {
            // Properties set on the logger are expected in the output even though this write call
            // passes no dictionary of its own.
            var log = new ThorlabsLogger("Motion") { LogProperties = new Dictionary<string, object> { { "stage", "X1" } } };
            log.WriteError(8, "Home failed");
            Assert.Contains("stage = X1", output.ToString());
        }
        finally
        {
            Logger.Source.Listeners.Remove(listener);
        }
    }

    [Fact]
    public void EventLogSettings_SavedChoicesReloadUnchanged()
    {
        var serializer = new XmlSerializer(typeof(EventLogSettings));
        var xml = new StringWriter();
        // Both flags are set so that the test can check each one loads back exactly as written.
        serializer.Serialize(xml, new EventLogSettings { ShowOutputWindow = false, KeepErrorsOnTop = true });
        var loaded = (EventLogSettings)serializer.Deserialize(new StringReader(xml.ToString()));
        Assert.Equal((false, true), (loaded.ShowOutputWindow, loaded.KeepErrorsOnTop));
    }
}
