// Stand-in for Thorlabs.MotionControl.DeviceManagerCLI (Thorlabs Kinesis, not served here).
// The device list holds the serial numbers of the motion controllers attached: no USB controller
// can be attached here, so it lists one simulated cube of each kind MilaVio's rotator asks for
// (a K-Cube DC servo 27000001, a T-Cube DC servo 83000001); a cube not listed fails to connect as
// it does when unplugged.
using System.Collections.Generic;
using System.Linq;

namespace Thorlabs.MotionControl.DeviceManagerCLI
{
    public static class DeviceManagerCLI
    {
        static List<string> s_list = new List<string>();

        public static void BuildDeviceList()
        {
            s_list = new List<string> { "27000001", "83000001" };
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
