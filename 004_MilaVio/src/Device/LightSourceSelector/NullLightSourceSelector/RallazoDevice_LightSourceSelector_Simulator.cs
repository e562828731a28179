/*
 * Stands in for a real light-source selector so the application can run without hardware.
 * GetDetectedItem supplies the entry that the selection window lists. When that entry is chosen,
 * the window builds this class by reflection and calls Connect, which copies the item's fields
 * into the device and reports success. SelectLightSource only records the requested source and
 * pauses.
 */
using MilaVio.Common.Com;
using MilaVio.Common.Log;
using MilaVio.Device.LightSourceSelector;
using MilaVio.Resources.Localization;
using System.Windows.Controls;

namespace MilaVio.Device.LightSourceSelector.NullLightSourceSelector
{
    public class RallazoDevice_LightSourceSelector_Simulator : RallazoDevice_LightSourceSelector
    {
        public RallazoDevice_LightSourceSelector_Simulator() { }

        public static DetectedDeviceItem GetDetectedItem()
        {
            return new DetectedDeviceItem()
            {
                Class = typeof(RallazoDevice_LightSourceSelector_Simulator),
                DeviceType = ERallazoDeviceType.LightSource,
                ImageName = "void.png",
                ConnexionParameters = new ConnexionParameters_TextIdentifier(""),
                Name = RallazoStrings.UC_eShelCalib_Simulator
            };
        }

        public override bool Connect(DetectedDeviceItem p_inDeviceId, bool show_connexion_dialog = false)
        {
            base.Connect(p_inDeviceId, show_connexion_dialog);

            // Set here because the simulator has no hardware to confirm the link, and Connect then
            // returns true unconditionally.
            Connected = true;

            Vendor = p_inDeviceId.VendorName;
            Model = p_inDeviceId.Name;
            SerialNumber = (p_inDeviceId.ConnexionParameters as ConnexionParameters_TextIdentifier).Identifier;
            DeviceImageSourceName = p_inDeviceId.ImageName;

            RallazoLogger.LogInfo(string.Format(RallazoStrings.eShelCalibration_ConnexionSuccess, Model, SerialNumber));

            return true;
        }

        public override bool SelectLightSource(LightSourceSelectorParams parameters)
        {
            LightSource = parameters.LightSource;
            // Joining the current thread with a timeout blocks that calling thread for 1000 ms
            // before success is reported.
            System.Threading.Thread.CurrentThread.Join(1000);
            return true;
        }

        public override UserControl GetUserControl()
        {
            return null;
        }
    }
}
