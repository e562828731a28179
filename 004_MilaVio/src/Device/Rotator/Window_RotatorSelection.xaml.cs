/*
 * Runs the dialog where a rotator is chosen and connected. Init builds the list from the null
 * device followed by the detected Thorlabs devices, each wrapped in a detected-device control.
 * Choosing an entry creates the device by reflection from the item's Class and connects it. The
 * dialog closes with a true result only when that connection succeeds, and the caller then reads
 * Device. Cancel disconnects a device this dialog left connected and closes with false.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Device.Rotator.NullDevice;
using MilaVio.Resources.Localization;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Device.Rotator
{
    /// <summary>
    /// Selection d'un rotator
    /// </summary>
    public partial class Window_RotatorSelection : Window
    {

        /// <summary>
        /// Set when the user picks an entry. It stays set even if Connect fails, and that is what
        /// Cancel checks.
        /// </summary>
        public RallazoDevice_Rotator Device { get; set; }
        protected object m_pageDevice = new Page();

        public Window_RotatorSelection()
        {
            InitializeComponent();
            this.Icon = RallazoRunningContext.IconApp;
            LoadStrings();
            this.Init();
        }

        //__________________________________________________________________________________________
        private void Init()
        {
            try
            {
                // Select stays disabled until a list entry is picked.
                button_SelectDevice.IsEnabled = false;

                // null device and thorlabs
                System.Collections.Generic.List<DetectedDeviceItem> devices = new System.Collections.Generic.List<DetectedDeviceItem>();

                DetectedDeviceItem nullDeviceDetection = Rotator_NullDevice.GetDetectedItem();
                devices.Add(nullDeviceDetection);

                // If this enumeration throws, the catch runs before any entry reaches the list
                // box. The dialog then opens empty, null device included.
                System.Collections.Generic.List<DetectedDeviceItem> thorlabDevices = R_Thorlabs.Rotator_Thorlabs.GetDetectedItem();
                foreach (DetectedDeviceItem device in thorlabDevices) 
                    devices.Add(device);

                foreach (DetectedDeviceItem device in devices)
                {
                    UserControl_Device_Detected ucDetected = new UserControl_Device_Detected();
                    ucDetected.SetDevice(device);
                    listbox_detectedDevice.Items.Add(ucDetected);
                }
            }
            catch (System.Exception e)
            {
                RallazoLogger.LogError("Error initializing thorlabs API: " + e.Message, LogLevel.Basic, true);
            }
        }

        //__________________________________________________________________________________________
        private void LoadStrings()
        {
            Title = RallazoStrings.WinDevSel_RotatorTitle;
            label_detectedDevice.Content = RallazoStrings.WinCamSel_DetectedDevice;

            button_cancel.Content = RallazoStrings.WinCamSel_buttonCancel;
            button_SelectDevice.Content = RallazoStrings.WinCamSel_buttonConnect;
        }
        //__________________________________________________________________________________________
        private void listbox_detectedDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so the button is off.
            button_SelectDevice.IsEnabled = (listbox_detectedDevice.SelectedIndex > -1);
        }

        //______________________________________________________________________________________________
        private void button_SelectDevice_Click(object sender, RoutedEventArgs e)
        {
            if (listbox_detectedDevice.SelectedIndex >= 0)
            {
                // Each list item is the detected-device control, and its device item is read back
                // from it.
                DetectedDeviceItem deviceInfo = (listbox_detectedDevice.SelectedItem as UserControl_Device_Detected).GetDevice();
                // The rotator type comes from the detected item's Class, which must be a
                // RallazoDevice_Rotator subtype with a public parameterless constructor.
                Device = (RallazoDevice_Rotator)System.Activator.CreateInstance(deviceInfo.Class);
                // On failure the dialog stays open with DialogResult unset, so the user can pick
                // another entry or cancel.
                if (Device.Connect(deviceInfo))
                    DialogResult = true;
            }
        }

        //__________________________________________________________________________________________
        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Disconnects a device that was created and connected in this dialog before it is
            // closed.
            if (Device != null && Device.Connected)
                Device.Disconnect();

            DialogResult = false;
        }

        //______________________________________________________________________________________________
        void listbox_detectedDevice_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = 0;

            foreach (UserControl_Device_Detected item in listbox_detectedDevice.Items)
            {
                if (width < item.ActualWidth)
                    width = item.ActualWidth;
            }

            foreach (object obj in listbox_detectedDevice.Items)
            {
                UserControl_Device_Detected item = obj as UserControl_Device_Detected;
            }
        }

        //_________________________________________________________________________________________
        private void listbox_detectedDevice_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click acts like the Select button. The handler ignores its event arguments,
            // so null is passed.
            this.button_SelectDevice_Click(sender, null);
        }
    }

}
