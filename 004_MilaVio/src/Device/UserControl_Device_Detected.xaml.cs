/*
 * Displays one detected device. SetDevice stores the item as the DataContext, which GetDevice
 * returns, and fills the image, the model label and the serial label from it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using MilaVio.Common.Tools;
using MilaVio.Resources;
using MilaVio.Resources.Localization;


namespace MilaVio.Device
{
    /// <summary>
    /// Logique d'interaction pour UserControl_Device_Detected.xaml
    /// </summary>
    public partial class UserControl_Device_Detected : UserControl
    {
        public UserControl_Device_Detected()
        {
            InitializeComponent();

        }

        public void SetDevice(DetectedDeviceItem p_inDetectedDevice)
        {
            DataContext = p_inDetectedDevice;

            // A null item clears the DataContext but leaves the image and labels as they were.
            if (p_inDetectedDevice != null)
            {
                // The string fields must be non-null, because their Length is read. An empty image
                // name clears the image.
                if (p_inDetectedDevice.ImageName.Length > 0)
                {
                    BitmapImage imageDevice = RallazoResourcesAccess.GetBitmapImage(p_inDetectedDevice.DeviceType, p_inDetectedDevice.ImageName);
                    image_device.Source = imageDevice;
                }
                else
                    image_device.Source = null;

                // The model label shows the vendor name, or the plain name if that is empty, or
                // nothing.
                if (p_inDetectedDevice.VendorName.Length > 0)
                    label_model.Content = RallazoUiTools.TxtToLabel(p_inDetectedDevice.VendorName);
                else if (p_inDetectedDevice.Name.Length > 0)
                    label_model.Content = RallazoUiTools.TxtToLabel(p_inDetectedDevice.Name);
                else
                    label_model.Content = "";


                // The serial label is empty when the item has no serial number.
                if (p_inDetectedDevice.SerialNumber.Length > 0)
                    label_serial.Content = RallazoStrings.Serial + ":" + RallazoUiTools.TxtToLabel(p_inDetectedDevice.SerialNumber);
                else
                    label_serial.Content = "";
            }
        }

        public DetectedDeviceItem GetDevice()
        {
            // A direct cast. It returns null after SetDevice(null).
            return (DetectedDeviceItem)DataContext;
        }
    }
}
