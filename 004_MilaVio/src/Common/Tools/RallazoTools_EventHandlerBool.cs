namespace MilaVio.Common.Tools
{
    /// <summary>
    /// Eventhandler who passes an argument.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void EventHandlerBool(object sender, EventArgsBool e);
}
