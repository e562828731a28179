using System;

namespace MilaVio.Acquisition
{
    #region StatusEvent
    /// <summary>
    /// Delegate for the status event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate void StatusHandler(object sender, AcqStatusEventArgs args);
    #endregion // StatusEvent

    #region AcqResultEvent
    /// <summary>
    /// Delegate for the result event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate void AcqResultEventHandler(object sender, AcqResultEventArgs args);
    #endregion // AcqResultEvent

    // -----------------------------------------------------------------
    #region AcqProgressStatusEvent
    /// <summary>
    /// Delegate for the progress status event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate void AcqProgressStatusEventHandler(object sender, AcqProgressStatusEventArgs args);
    #endregion // AcqProgressStatusEvent

    // -----------------------------------------------------------------
    #region AcquiredImageEvent
    /// <summary>
    /// Delegate for the acquired image event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate void AcquiredImageEventHandler(object sender, AcquiredImageEventArgs args);
    #endregion // AcquiredImageEvent

    // -----------------------------------------------------------------
    #region NewImageFileEvent
    /// <summary>
    /// Delegate for the new image file event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void NewImageFileEventHandler(object sender, NewImageFileEventArgs e);
    #endregion  // NewImageFileEvent
}
