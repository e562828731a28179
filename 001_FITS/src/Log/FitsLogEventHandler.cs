/*
 * Declares the log event callback signature and three log severity levels.
 */
namespace FITS.Log
{
    public delegate void FitsLogEventHandler(object sender, FitsLogEventArgs args);

    public enum FitsLogType
    {
        Information = 0,
        Warning = 1,
        Error = 2
    }
}
