/*
 * Formats a log entry with the base text formatter's template, after first swapping a copy's
 * extended properties for a single "dump" entry that holds the ObjectDumper output of all of them.
 */
namespace Thorlabs.MotionControl.Tools.Logging
{
    using System.Collections.Generic;

    using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
    using Microsoft.Practices.EnterpriseLibrary.Logging;
    using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
    using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;

    [ConfigurationElementType(typeof(CustomFormatterData))]
    public class I2SVerboseTextFormatter : TextFormatter
    {
        public override string Format(LogEntry log)
        {
            var od = new ObjectDumper();

            // clone the log and dump the properties dictionary into one string entry in properties
            var logCopy = (LogEntry)log.Clone();
            // Assigning a new dictionary to the clone leaves the caller's entry still referencing
            // its original properties.
            logCopy.ExtendedProperties = new Dictionary<string, object> {
                { "dump", od.Dump(logCopy.ExtendedProperties) }
            };

            return base.Format(logCopy);
        }
    }
}
