using System.Collections.Generic;
using System.Linq;
using System.Drawing.Printing;

namespace Thorlabs.MotionControl.Tools.Common
{
    public static class PrinterManager
    {
        /// <summary>
        /// Get a list of known printers
        /// </summary>
        /// <returns></returns>
        public static List<string> GetKnownPrinters()
        {
            return PrinterSettings.InstalledPrinters.Cast<string>().ToList();
        }

        /// <summary>
        /// Get the default printer
        /// </summary>
        /// <returns>Name of default printer else string.empty</returns>
        public static string GetDefaultPrinter()
        {
            // Each installed printer is tried in turn until IsDefaultPrinter reports true. If none
            // does, an empty string is returned.
            var settings = new PrinterSettings();
            foreach (string str in PrinterSettings.InstalledPrinters)
            {
                settings.PrinterName = str;
                if (settings.IsDefaultPrinter)
                {
                    return str;
                }
            }
            return string.Empty;
        }
    }
}
