using System;

namespace MilaVio.Common.Tools
{
    #region UserControlEvent
    /// <summary>
    /// Delegate for a user control event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate void UserControlEventHandler(object sender, UserControlEventArgs args);
    #endregion // UserControlEvent
}
