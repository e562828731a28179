/*
 * Carries a device type as event data, so handlers can tell which kind of device raised an event.
 */
using System;

namespace MilaVio.Device
{
    /// <summary>
    /// Device Events
    /// </summary>
    public class DeviceEventArgs : EventArgs
    {
        public ERallazoDeviceType DEVICE_TYPE { get; set; }
        public DeviceEventArgs(ERallazoDeviceType device)
        {
            this.DEVICE_TYPE = device;
        }
    }
}
