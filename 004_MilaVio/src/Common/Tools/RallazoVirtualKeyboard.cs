/*
 * Starts the system's on-screen keyboard program through the shell and returns without waiting for
 * it.
 */
using System;
using System.Diagnostics;
using MilaVio.Common.Log;

namespace MilaVio.Common.Tools
{
    /// <summary>
    /// Shows the system's on-screen keyboard (osk.exe).
    /// </summary>
    public static class RallazoVirtualKeyboard
    {
        public static void Display()
        {
            try
            {
                Process.Start(new ProcessStartInfo("osk.exe") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Any exception from starting the program is caught here and logged instead of
                // being passed to the caller.
                RallazoLogger.LogError("Virtual keyboard: " + ex.Message, LogLevel.Basic, false);
            }
        }
    }
}
