// Stand-in for Enterprise Library's LogEntry: the fields ThorlabsLogger sets and reads.
namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    public class LogEntry
    {
        public ICollection<string> Categories { get; set; } = new List<string>();
        public int EventId { get; set; }
        public IDictionary<string, object> ExtendedProperties { get; set; } = new Dictionary<string, object>();
        public int Priority { get; set; } = -1;
        public TraceEventType Severity { get; set; } = TraceEventType.Information;
        public string Message { get; set; } = string.Empty;
        public DateTime TimeStamp { get; set; } = DateTime.Now;

        /// <summary>A copy whose categories and properties can be changed without touching this entry.</summary>
        public object Clone()
        {
            var copy = (LogEntry)MemberwiseClone();
            if (Categories != null) copy.Categories = new List<string>(Categories);
            if (ExtendedProperties != null) copy.ExtendedProperties = new Dictionary<string, object>(ExtendedProperties);
            return copy;
        }
    }
}
