// Stand-in for Microsoft Enterprise Library logging (Microsoft.Practices.EnterpriseLibrary.Logging),
// which is not served. Only the members ThorlabsLogger calls: entries are formatted with Formatter
// and handed to a System.Diagnostics TraceSource, whose switch does the filtering and whose
// listeners do the writing.
namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    using System.Diagnostics;
    using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;

    public static class Logger
    {
        /// <summary>Filters by severity and receives the written entries.</summary>
        public static TraceSource Source { get; } = new TraceSource("EnterpriseLibraryLogging", SourceLevels.All);

        /// <summary>Turns each entry into the text given to the listeners.</summary>
        public static TextFormatter Formatter { get; set; } = new TextFormatter();

        public static bool IsLoggingEnabled()
        {
            return Source.Switch.Level != SourceLevels.Off && Source.Listeners.Count > 0;
        }

        public static bool ShouldLog(LogEntry log)
        {
            return Source.Switch.ShouldTrace(log.Severity);
        }

        public static void Write(LogEntry log)
        {
            Source.TraceEvent(log.Severity, log.EventId, Formatter.Format(log));
            Source.Flush();
        }
    }
}
