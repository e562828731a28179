using System;

namespace MilaVio.Common.Tools
{
    #region IndexChangedEvent
    /// <summary>
    /// Delegate for an event wich modify an index.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate void IndexChangedEventHandler(object sender, IndexChangedEventArgs args);
    #endregion // IndexChangedEvent
}
