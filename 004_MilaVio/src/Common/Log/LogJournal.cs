using System;

namespace MilaVio.Common.Log
{
    /// <summary>
    /// Delegate of the new entry added event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate void LogEventHandler(object sender, LogEventArgs args);

    /// <summary>
    /// Delegate of multiple new entries added event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate void LogListEventHandler(object sender, LogListEventArgs args);
}
