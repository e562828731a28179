/*
 * A single shared instance forwards each text to any Log subscribers and then to
 * System.Diagnostics.Trace as information. ClearLog raises Clear with null arguments. LogInfo is a
 * static shortcut to that instance.
 */
using System;
using System.Diagnostics;

namespace DradaBex
{
    public class IndiLogger
    {
        private static IndiLogger m_instance = new IndiLogger();
        public static IndiLogger INSTANCE => m_instance;

        public event EventHandler<string> Log;
        public event EventHandler Clear;

        public void ClearLog()
        {
            if (Clear != null)
                Clear.Invoke(this, null);
        }

        public void LogText(string text)
        {
            if (Log != null)
                Log.Invoke(this, text);
            Trace.TraceInformation(text);
        }

        public static void LogInfo(string p_txt)
        {
            IndiLogger.INSTANCE.LogText(p_txt);
        }

    }
}
