/*
 * Displays one detected serial-port device and lets the user choose its COM port. The port list
 * comes from SerialPort.GetPortNames when the control is built. The chosen port is written into
 * the item's serial connection parameters whenever the selection changes, and once more when
 * SetDevice is called.
 */
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using MilaVio.Common.Tools;
using MilaVio.Resources;

namespace MilaVio.Device
{
    /// <summary>
    /// Logique d'interaction pour UserControl_Device_Detected_Serial.xaml
    /// </summary>
    public partial class UserControl_Device_Detected_Serial : UserControl
    {
        public UserControl_Device_Detected_Serial()
        {
            InitializeComponent();

            // Ports are listed only once, so ports that appear later are missing until a new
            // control is created.
            RefreshComPort();

        }

        private void RefreshComPort()
        {
            combobox_comport.Items.Clear();
            string[] port_names = SerialPort.GetPortNames();
            foreach (string port in port_names)
            {
                ComboBoxItem item = new ComboBoxItem() { Content = port, DataContext = port };
                // Each Add sets SelectedIndex to the new item, so the last listed port ends up
                // selected. For example, COM1 then COM3 leaves COM3 selected, and with no ports
                // nothing is selected.
                combobox_comport.SelectedIndex = combobox_comport.Items.Add(item);
            }
        }


        public void SetDevice(DetectedDeviceItem detected_device)
        {
            DataContext = detected_device;

            if (detected_device != null)
            {
                // The string fields must be non-null, because their Length is read. A null item
                // clears the DataContext and leaves the display as it was.
                if (detected_device.ImageName.Length > 0)
                {
                    BitmapImage imageDevice = RallazoResourcesAccess.GetBitmapImage(detected_device.DeviceType, detected_device.ImageName);
                    image_device.Source = imageDevice;
                }
                else
                    image_device.Source = null;

                // The model label shows the vendor name, or the plain name if that is empty, or
                // nothing, as raw text.
                if (detected_device.VendorName.Length > 0)
                    label_model.Content = detected_device.VendorName;
                else if (detected_device.Name.Length > 0)
                    label_model.Content = detected_device.Name;
                else
                    label_model.Content = "";


                // Without a serial number the label shows the port held in the connection
                // parameters. That port is read before the call below can overwrite it.
                if (detected_device.SerialNumber.Length > 0)
                    label_serial.Content = "Serial: " + detected_device.SerialNumber;
                else
                    label_serial.Content = (detected_device.ConnexionParameters as MilaVio.Common.Com.ConnexionParameters_SerialPort).Port;

                // Calling the handler directly copies the combo box's current choice into the
                // device's connection parameters. The device's port therefore becomes the selected
                // port, or empty when no port is listed.
                Combobox_comport_SelectionChanged(null, null);
            }
        }
        private void Combobox_comport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing happens when there is no item, the item is not a DetectedDeviceItem, or its
            // parameters are not serial-port parameters. This also covers selection changes during
            // construction, before any device is set.
            if (DataContext == null)
                return;

            DetectedDeviceItem detected_device = DataContext as DetectedDeviceItem;
            if (detected_device == null)
                return;

            MilaVio.Common.Com.ConnexionParameters_SerialPort conparams = detected_device.ConnexionParameters as MilaVio.Common.Com.ConnexionParameters_SerialPort;
            if (conparams == null)
                return;

            if (combobox_comport.SelectedItem != null)
            {
                ComboBoxItem comparams = combobox_comport.SelectedItem as ComboBoxItem;
                // The port name comes from the item's DataContext, which holds the same string as
                // its Content.
                conparams.Port = comparams.DataContext.ToString();
            }
            else
                conparams.Port = "";
        }

        public DetectedDeviceItem GetDevice()
        {
            return (DetectedDeviceItem)DataContext;
        }
    }
}
