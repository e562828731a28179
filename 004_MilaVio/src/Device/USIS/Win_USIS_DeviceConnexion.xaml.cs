/*
 * Lists detected devices and connects the one the user picks. Init gathers items from each camera
 * family enabled in the configuration and shows one item control per device. The select button
 * creates the device class named by the chosen item, connects it and closes with DialogResult true
 * on success. Cancel disconnects a connected device before closing with false.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Device.USIS
{
    public partial class Win_USIS_DeviceConnexion : Window
    {
        public RallazoDevice_USIS Device { get; set; }

        public Win_USIS_DeviceConnexion()
        {
            InitializeComponent();

            Icon = RallazoRunningContext.IconApp;

            LoadStrings();

            // LoadStrings and Init run after InitializeComponent because both use controls
            // declared in the XAML.
            Init();
        }

        #region Methods & CTOR

        /// <summary>
        /// Initialize
        /// </summary>
        private void Init()
        {
            // Stays disabled until a list entry is selected.
            button_SelectDevice.IsEnabled = false;

            // Each family is detected only when its flag is set in the configuration, and results
            // are listed in the order Atik, SBig, ASCOM, INDI.
            var devices_list = new List<DetectedDeviceItem>();
            if (RallazoConfig.INSTANCE.CameraAtikEnabled)
                foreach (var device in Camera.Atik.ArtemisEnumCam.DetectDevice())
                    devices_list.Add(device);
            if (RallazoConfig.INSTANCE.CameraSBigEnabled)
                foreach (var device in Camera.SBig.SBigEnum.DetectDevice())
                    devices_list.Add(device);
            if (RallazoConfig.INSTANCE.CameraAscomEnabled)
                foreach (var device in Camera.Ascom.AscomCamera.DetectDevice())
                    devices_list.Add(device);
            if (RallazoConfig.INSTANCE.CameraIndiEnabled)
                foreach (var device in Camera.INDI.IndiCamera.DetectDevice())
                    devices_list.Add(device);

            foreach (var device in devices_list)
            {
                var ucDevDetected = new UserControl_Device_Detected();
                ucDevDetected.SetDevice(device);
                listbox_detectedDevice.Items.Add(ucDevDetected);
            }
        }

        /// <summary>
        /// Load strings
        /// </summary>
        private void LoadStrings()
        {
            this.Title = RallazoStrings.WinCamSel_Title;
            label_detectedDevice.Content = RallazoStrings.WinCamSel_DetectedDevice;

            button_cancel.Content = RallazoStrings.WinCamSel_buttonCancel;
            button_SelectDevice.Content = RallazoStrings.WinCamSel_buttonConnect;
        }

        #endregion Methods & CTOR

        #region Events

        private void listbox_detectedDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Enabled exactly when something is selected; SelectedIndex is -1 when nothing is.
            button_SelectDevice.IsEnabled = listbox_detectedDevice.SelectedIndex > -1;
        }

        private void button_SelectDevice_Click(object sender, RoutedEventArgs e)
        {
            if (listbox_detectedDevice.SelectedIndex >= 0)
            {
                // The detected item gives the device class, which is created by reflection and
                // must derive from RallazoDevice_USIS or the cast throws.
                var id = ((UserControl_Device_Detected)listbox_detectedDevice.SelectedItem).GetDevice();

                this.Device = (RallazoDevice_USIS)Activator.CreateInstance(id.Class);
                // The message window is shown before Connect is called and closed afterwards,
                // whatever the result.
                Window_Message window_msg = new Window_Message("Connecting device", "Connecting device....");
                window_msg.Show();

                // On success, setting DialogResult closes the dialog with true. On failure the
                // window stays open, and Device still holds the created instance.
                if (this.Device.Connect(id, false))
                {
                    window_msg.Close();
                    DialogResult = true;
                }

                window_msg.Close();
            }
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Disconnect applies only when an earlier selection left a connected device.
            if (Device != null && Device.Connected)
                Device.Disconnect();

            DialogResult = false;
        }

        private void listbox_detectedDevice_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double maxWidth = 0;

            foreach (UserControl_Device_Detected ucDevisdetected in listbox_detectedDevice.Items)
            {
                if (maxWidth < ucDevisdetected.ActualWidth)
                    maxWidth = ucDevisdetected.ActualWidth;
            }

            foreach (var item in listbox_detectedDevice.Items)
            {
                UserControl_Device_Detected ucDevisdetected = item as UserControl_Device_Detected;
            }
        }

        private void listbox_detectedDevice_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click acts like the select button; the handler does not read its arguments,
            // so null is passed.
            button_SelectDevice_Click(sender, null);
        }

        #endregion Events
    }
}
