using System;

namespace MilaVio.Common.Log
{
    /// <summary>
    /// Base arguments of LogEvent to PRIVITO listeners
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        /// <summary>
        /// Logged element
        /// </summary>
        public LogItem Item;
        /// <summary>
        /// Show log reporting in user dialog
        /// </summary>
        public bool ShowDialog;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="item">Logged element</param>
        public LogEventArgs(LogItem item)
        {
            Item = item;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="item">Logged element</param>
        /// <param name="showDialog">Show logging in dialog window</param>
        public LogEventArgs(LogItem item, bool showDialog)
            : this(item)
        {
            ShowDialog = showDialog;
        }
    }

    /// <summary>
    /// Carries a batch of items raised at once by the logger.
    /// </summary>
    public class LogListEventArgs : EventArgs
    {
        /// <summary>
        /// Logged elements list
        /// </summary>
        public System.Collections.Generic.List<LogItem> Logs;

        /// <summary>
        /// Constructor
        /// </summary>
        public LogListEventArgs(System.Collections.Generic.List<LogItem> item)
        {
            Logs = item;
        }
    }
}
