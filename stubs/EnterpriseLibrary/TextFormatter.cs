// Stand-in for Enterprise Library's TextFormatter: fills a fixed template from a LogEntry.
namespace Microsoft.Practices.EnterpriseLibrary.Logging.Formatters
{
    using System.Text;

    public class TextFormatter
    {
        /// <summary>
        /// The template is fixed in this stub, whereas Enterprise Library's TextFormatter takes its
        /// template from its constructor or configuration.
        /// </summary>
        public const string Template = "{timestamp} {severity} {eventid} [{category}] {message}\n{properties}";

        public virtual string Format(LogEntry log)
        {
            var properties = new StringBuilder();
            if (log.ExtendedProperties != null)
            {
                foreach (var item in log.ExtendedProperties)
                {
                    properties.Append(item.Key).Append(" - ").Append(item.Value).Append('\n');
                }
            }
            return Template
                .Replace("{timestamp}", log.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Replace("{severity}", log.Severity.ToString())
                .Replace("{eventid}", log.EventId.ToString())
                .Replace("{category}", log.Categories == null ? "" : string.Join(", ", log.Categories))
                .Replace("{message}", log.Message)
                .Replace("{properties}", properties.ToString());
        }
    }
}
