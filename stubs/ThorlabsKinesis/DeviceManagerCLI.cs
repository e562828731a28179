// Stand-in for Thorlabs.MotionControl.DeviceManagerCLI (Thorlabs Kinesis, not served here).
// The device list holds the serial numbers of the USB motion controllers attached; none can be
// attached on this machine, so the list built is empty and connecting to a cube fails as it does
// when the cube is unplugged.
using System.Collections.Generic;
using System.Linq;

namespace Thorlabs.MotionControl.DeviceManagerCLI
{
    public static class DeviceManagerCLI
    {
        static List<string> s_list = new List<string>();

        public static void BuildDeviceList()
        {
            s_list = new List<string>();
        }

        /// <summary>Serial numbers of the listed devices that start with the prefix (27 K-Cube DC servo, 83 T-Cube DC servo).</summary>
        public static List<string> GetDeviceList(int prefix)
        {
            return s_list.Where(sn => sn.StartsWith(prefix.ToString())).ToList();
        }

        internal static bool IsListed(string serialNumber)
        {
            return s_list.Contains(serialNumber);
        }
    }

    /// <summary>Settings a device can be given with SetSettings.</summary>
    public class DeviceSettings
    {
    }
}
