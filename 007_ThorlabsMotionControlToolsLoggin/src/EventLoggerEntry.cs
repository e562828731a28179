/*
 * Holds one log record with read-only properties: its time, kind, id, text, optional exception and
 * optional name-value details, plus the matching System.Diagnostics TraceEventType. EventLogger
 * creates these entries, stores them, filters them by Type, and calls BuildOutputString to write
 * tab-separated text for saved logs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Thorlabs.MotionControl.Tools.Logging
{
    public class EventLoggerEntry
    {
        /// <summary>
        /// Maps each kind to a trace level. The constructor looks up type here, so a kind missing
        /// from this table makes construction throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<EventCatagory, TraceEventType> _traceEventTypes = new Dictionary<EventCatagory, TraceEventType>
        {
            { EventCatagory.Error, TraceEventType.Error},
            { EventCatagory.Warning, TraceEventType.Warning },
            { EventCatagory.Info, TraceEventType.Information },
            { EventCatagory.Diagnostic, TraceEventType.Verbose },
            { EventCatagory.DiagnosticExt, TraceEventType.Verbose },
            { EventCatagory.Timing, TraceEventType.Verbose },
            { EventCatagory.Header, TraceEventType.Information },
            { EventCatagory.Fatal, TraceEventType.Critical },
        };

        /// <summary>
        /// Recorded defaults to DateTime.Now when no time is given.
        /// </summary>
        public EventLoggerEntry(string eventId, string description, EventCatagory type = EventCatagory.Error, Exception ex = null, Dictionary<string, object> details = null, DateTime? recorded = null)
        {
            Recorded = recorded ?? DateTime.Now;
            Description = description;
            Type = type;
            LogEventType = _traceEventTypes[type];
            EventID = eventId;
            ExceptionDetails = ex;
            ExtendedDetails = details;
        }

        public DateTime Recorded { get; private set; }
        public string Description { get; private set; }
        public EventCatagory Type { get; private set; }
        public string EventID { get; private set; }
        public TraceEventType LogEventType { get; private set; }
        public Exception ExceptionDetails { get; private set; }
        public Dictionary<string, object> ExtendedDetails { get; private set; }

        /// <summary>
        /// Appends the entry only when its Type compares at or above eventCatagory. The line holds
        /// the time to the millisecond, Type, EventID and Description, separated by space-tab. With
        /// one detail, its " \t key = value" pair ends that same line; with more, the line breaks
        /// first and each pair gets its own line. Details take precedence, so an exception is
        /// written only when there are none.
        /// </summary>
        public void BuildOutputString(StringBuilder stringBuilder, EventCatagory eventCatagory)
        {
            if (Type >= eventCatagory)
            {
                stringBuilder.Append(Recorded.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                stringBuilder.Append(" \t");
                stringBuilder.Append(Type);
                stringBuilder.Append(" \t");
                stringBuilder.Append(EventID);
                stringBuilder.Append(" \t");
                stringBuilder.Append(Description);
                if (ExtendedDetails != null && ExtendedDetails.Any())
                {
                    if (ExtendedDetails.Count > 1)
                    {
                        stringBuilder.AppendLine();
                    }

                    foreach (var keyvalue in ExtendedDetails)
                    {
                        stringBuilder.AppendLine(" \t" + keyvalue.Key + " = " + keyvalue.Value?.ToString());
                    }
                    
                }
                else if (ExceptionDetails != null)
                {
                    stringBuilder.AppendLine();
                    // The exception's full ToString text, stack trace included, is split into
                    // lines with blank ones dropped, and each line is indented by a tab.
                    foreach (
                        string exceptionDetail in ExceptionDetails.ToString().Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries))
                    {
                        stringBuilder.AppendLine("\t" + exceptionDetail);
                    }
                }
                else
                {
                    // Ends the line when there is nothing more to write.
                    stringBuilder.AppendLine();
                }
            }
        }

        /// <summary>
        /// Returns only the Description, which GetErrors uses as each error line.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }
    }
}
