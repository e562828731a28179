using System;
using System.Globalization;
using System.Xml.Serialization;
using MilaVio.Observation.Process.Common;

namespace MilaVio.Common.Log
{
    /// <summary>
    /// Logitem class
    /// generic log type
    /// </summary>
    public class LogItem
    {
        /// <summary>
        /// Field separator for the CSV form. A ';' inside LOG is written as ',' so it adds no
        /// extra fields when the line is split.
        /// </summary>
        protected static char s_separator = ';';
        /// <summary>
        /// Numeric tags for the two item kinds.
        /// </summary>
        protected enum LogItemClass
        {
            LogItem = 1,
            LogItemProcess = 2
        }

        /// <summary>
        /// log creation time
        /// </summary>
        public DateTime TIMESTAMP { get; set; }

        /// <summary>
        /// log writer type (error/warning/information)
        /// </summary>
        public ELogType TYPE { get; set; }

        /// <summary>
        /// Log level
        /// </summary>
        public LogLevel LEVEL { get; set; }

        /// <summary>
        /// log text content
        /// </summary>
        public string LOG { get; set; }

        /// <summary>
        /// Flag to indicate log is only for status display
        /// </summary>
        public bool STATUS_LOG_ONLY { get; set; }

        /// <summary>
        /// ctor
        /// </summary>
        public LogItem()
        {
            // Defaults: current time, Basic level, Information type, not status-only. LOG stays
            // null until it is set.
            TIMESTAMP = DateTime.Now;
            LEVEL = LogLevel.Basic;
            TYPE = ELogType.Information;
            STATUS_LOG_ONLY = false;
        }

        /// <summary>
        /// ctor with text
        /// </summary>
        /// <param name="text">log text</param>
        public LogItem(string text) : this()
        {
            LOG = text;
        }

        public LogItem(string text, ELogType type) : this(text)
        {
            TYPE = type;
        }

        /// <summary>
        /// Copies field by field. A derived type overrides this to copy its extra fields too.
        /// </summary>
        public virtual void Copy(LogItem source)
        {
            TIMESTAMP = source.TIMESTAMP;
            TYPE = source.TYPE;
            LEVEL = source.LEVEL;
            LOG = source.LOG;
            STATUS_LOG_ONLY = source.STATUS_LOG_ONLY;
        }

        /// <summary>
        /// Controlled ReadOnly Time string
        /// </summary>
        public string TIME
        {
            // Uses the short time pattern of the current culture, so the text differs between
            // machines.
            get { return TIMESTAMP.ToShortTimeString(); }
        }

        /// <summary>
        /// Textify the log item
        /// </summary>
        /// <returns>string to display</returns>
        public override string ToString()
        {
            // Display form, for example "2024/01/31 14:05:09 - Error : text". The fixed format
            // does not depend on culture.
            return string.Format("{0} - {1} : {2}",
                                 TIMESTAMP.ToString("yyyy/MM/dd HH:mm:ss"),
                                 Common.Tools.RallazoEnum<ELogType>.GetEnumName(TYPE),
                                 LOG);
        }

        /// <summary>
        /// Writes "timestamp;type;text", with the timestamp in the invariant culture so
        /// FromCsvString can parse it back on any machine. The level and status flag are not
        /// written, so they come back with their constructor defaults.
        /// </summary>
        public virtual string ToCsvString()
        {
            return string.Format("{1}{0}{2}{0}{3}",
                                s_separator,
                                TIMESTAMP.ToString(CultureInfo.InvariantCulture),
                                Common.Tools.RallazoEnum<ELogType>.GetEnumName(TYPE),
                                LOG == null ? null : LOG.Replace(s_separator, ','));
        }

        /// <summary>
        /// A split of 4 or 6 fields is read as a LogItemProcess, and any other count as a plain
        /// LogItem. An empty line gives one field, fails to parse and returns false. p_outItem is
        /// always non-null, even when the result is false.
        /// </summary>
        public static bool FromCsvString(string p_line, out LogItem p_outItem)
        {
            string[] arString = p_line.Split(s_separator);

            p_outItem = new LogItem();

            // The field count alone decides the type, so the layout of a process line must keep
            // this count.
            if (arString.Length == 4 || arString.Length == 6)
            {
                p_outItem = new LogItemProcess();
            }

            return (p_outItem.FromCsvArray(arString) > 0);
        }

        /// <summary>
        /// Reads fields 0 to 2 in order and returns the index of the next unread field (3), or -1
        /// when any field fails. Derived types can continue reading from the returned index. A
        /// failed field leaves the property at its default, but the later fields are still read.
        /// </summary>
        protected virtual int FromCsvArray(string[] arElem)
        {
            bool bRes = true;
            int index = 0;
            DateTime date;
            if (!ReadCsvString(arElem, index++, out date))
            {
                bRes = false;
            }
            else
            {
                TIMESTAMP = date;
            }

            ELogType type;
            if(!ReadCsvString(arElem, index++, out type))
            {
                bRes = false;
            }
            else
            {
                TYPE = type;
            }

            string text;
            if (!ReadCsvString(arElem, index++, out text))
            {
                bRes = false;
            }
            else
            {
                LOG = text;
            }
            
            // For example, a valid 3-field line returns 3, and a line with a bad date returns -1.
            return bRes ? index : -1;
        }

        /// <summary>
        /// Returns false when the array is too short or the date does not parse, leaving date_time
        /// as DateTime.MinValue or the parser's output.
        /// </summary>
        protected bool ReadCsvString(string[] ar_string, int index, out DateTime date_time)
        {
            date_time = new DateTime();
            if (ar_string.Length <= index)
                return false;

            // Parsed with the invariant culture to match ToCsvString. AssumeLocal treats a stamp
            // without a zone as local time.
            if (!DateTime.TryParse(ar_string[index], CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out date_time))
                return false;

            return true;
        }

        protected bool ReadCsvString(string[] ar_string, int index, out ELogType log_type)
        {
            log_type = ELogType.Information;
            if (ar_string.Length <= index)
                return false;

            // The name is matched case-sensitively. A number string is also accepted by
            // Enum.TryParse, even if it is not a defined value.
            if (!Enum.TryParse<ELogType>(ar_string[index++], out log_type))
                return false;

            return true;
        }

        /// <summary>
        /// Fails only when the field is absent. An empty field gives an empty text.
        /// </summary>
        protected bool ReadCsvString(string[] ar_string, int index, out string text)
        {
            text = "";
            if (ar_string.Length <= index)
                return false;

            text = ar_string[index];
            return true;
        }
    }
}
