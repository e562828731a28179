using System;

namespace MilaVio.Common.Units
{
    #region Events
    /// <summary>
    /// Delegate for the horizontal area event raised.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate void HorizontalAreaChangedEventHandler<T>(object sender, HorizontalAreaChangedEventArgs<T> args);
    #endregion // Events
}
