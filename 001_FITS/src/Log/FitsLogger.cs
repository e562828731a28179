/*
 * Passes library messages to the subscribers of the static Log event, tagging each with a severity
 * and a flag that asks for a dialog. When there is no subscriber, the message is dropped; the
 * singleton instance is the sender.
 */
using System;


namespace FITS.Log
{
    public class FitsLogEventArgs : EventArgs
    {
        public string          Text;
        public FitsLogType LogType;
        public bool        ShowDialog;

        /// <summary>
        /// The one-argument form means an Information message without a dialog.
        /// </summary>
        public FitsLogEventArgs(string text)
            : this(text, FitsLogType.Information, false)
        {
        }
        public FitsLogEventArgs(string text, FitsLogType type, bool showDialog)
        {
            Text       = text;
            LogType    = type;
            ShowDialog = showDialog;
        }
    }

    public class FitsLogger
    {
        public static event FitsLogEventHandler Log;

        public static void LogWarning(string text, bool showDlg)
        {
            if (Log != null)
                Log(m_instance, new FitsLogEventArgs(text, FitsLogType.Warning, showDlg));
        }
        public static void LogInformation(string text)
        {
            LogInformation(text, false);
        }
        public static void LogInformation(string text, bool showDlg)
        {
            Log?.Invoke(m_instance, new FitsLogEventArgs(text, FitsLogType.Information, showDlg));
        }
        public static void LogError(string text, bool showDlg)
        {
            Log?.Invoke(m_instance, new FitsLogEventArgs(text, FitsLogType.Error, showDlg));
        }

        /// <summary>
        /// Created once with the class and passed as the sender of every event.
        /// </summary>
        static FitsLogger m_instance = new FitsLogger();
        public static FitsLogger Instance
        {
            get
            {
                return m_instance;
            }
        }
    }
}
