using MilaVio.Observation.Process;
using System;

namespace MilaVio.Common.Context
{
    /// <summary>
    /// Delegate of the session context changed event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate void SessionContextChangedEventHandler(object sender, SessionContextChangedEventArgs args);
}
