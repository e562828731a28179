namespace MilaVio.Common.Tools
{
    #region Eventhandler
    /// <summary>
    /// Represent the method that including an object and params that
    /// will be called when an event is raised.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void AccessEventHandler(object sender, AccessEventArgs e);
    #endregion // Eventhandler
}
