/*
 * Display contract that ErrorLogger forwards its display and message calls to when one is set; its
 * DisplayError methods are called only from the thread that first initialised ErrorLogger.
 */
using System;
using System.Collections.Generic;

namespace Thorlabs.MotionControl.Tools.Common
{
    public interface IErrorLoggerDisplay
    {
        void DisplayErrorLog(string title);

        void DisplayErrorLog();

        void DisplayMessage(string title, string detail = null, bool includeErrors = true, bool flagErrors = true);

        void DisplayError(string functionName, Exception ex, Dictionary<string, object> pars = null, string details = null);

        void DisplayError(string functionName, string error = null, Dictionary<string, object> pars = null, string details = null);
    }
}
