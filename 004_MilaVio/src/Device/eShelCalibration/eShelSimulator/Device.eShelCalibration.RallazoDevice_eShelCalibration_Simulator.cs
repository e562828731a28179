/*
 * Stands in for a calibration unit without hardware. Connecting always succeeds and only fills in
 * the identity fields. Selecting a light source records it and waits one second, like the PF0012
 * device. It saves under its own file name and offers no detail panel.
 */
using MilaVio.Common.Log;
using MilaVio.Data;
using MilaVio.Resources.Localization;
using System.Threading;
using System.Windows.Controls;

namespace MilaVio.Device.eShelCalibration.eShelSimulator
{
    public class RallazoDevice_eShelCalibration_Simulator : RallazoDevice_eShelCalibration
    {
        public override string GetFilename()
        {
            return "eShelCalibration.xml";
        }

        public static DetectedDeviceItem GetDetectedItem()
        {
            DetectedDeviceItem detectedDeviceItem = new DetectedDeviceItem();
            detectedDeviceItem.Class = typeof(RallazoDevice_eShelCalibration_Simulator);
            detectedDeviceItem.DeviceType = ERallazoDeviceType.eShelCalibration;
            detectedDeviceItem.ImageName = "void.png";
            detectedDeviceItem.IntId = 0;
            detectedDeviceItem.TextId = "";
            detectedDeviceItem.Name = RallazoStrings.UC_eShelCalib_Simulator;
            return detectedDeviceItem;
        }

        /// <summary>
        /// Connected is set directly rather than depending on a port, and the detected item's empty
        /// TextId becomes the serial number.
        /// </summary>
        public override bool Connect(DetectedDeviceItem p_inDeviceId)
        {
            base.Connect(p_inDeviceId);

            Connected = true;

            Vendor = p_inDeviceId.VendorName;
            Model = p_inDeviceId.Name;
            SerialNumber = p_inDeviceId.TextId;
            DeviceImageSourceName = p_inDeviceId.ImageName;

            RallazoLogger.LogInfo(string.Format(RallazoStrings.eShelCalibration_ConnexionSuccess, Model, SerialNumber), LogLevel.Basic, false);
            return true;

        }

        public override bool SelectLightSource(eShelCalibrationParams eShel_calibration_parameters)
        {
            LightSource = eShel_calibration_parameters.LightSource;
            Thread.CurrentThread.Join(1000);
            return true;
        }

        public override UserControl GetUserControl()
        {
            // Returning null leaves the settings window's details area empty.
            return null;
        }
    }
}
