namespace MilaVio.Device
{
    /// <summary>
    /// Delegate for the device run event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate void DeviceRunEventHandler(object sender, DeviceRunEventArgs args);
}
