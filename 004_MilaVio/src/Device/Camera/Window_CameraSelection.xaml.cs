/*
 * Shows a dialog that lists the cameras found by each driver family enabled in the configuration,
 * lets the user pick one and tries to connect to it. Init gathers the detected items and fills the
 * list box with one UserControl_Device_Detected per item. Selecting an entry enables the connect
 * button. Connecting creates an instance of the item's driver class and stores it in Device. A
 * successful connection closes the dialog with DialogResult true; Cancel disconnects any connected
 * Device and returns false.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using System;
using System.Windows;
using System.Windows.Input;
using FlowDirection = System.Windows.FlowDirection;

namespace MilaVio.Device.Camera
{
    /// <summary>
    /// Logique d'interaction pour Window_CameraSelection.xaml
    /// </summary>
    public partial class Window_CameraSelection
    {
        #region Attributes

        #endregion

        #region Properties

        /// <summary>
        /// Set only by the connect handler. It stays null until an entry has been selected and
        /// instantiated, and it keeps an unconnected driver if Connect returned false.
        /// </summary>
        public RallazoDevice_Camera Device
        {
            get; set;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        public Window_CameraSelection()
        {
            // Must run first, because LoadStrings and Init use the named XAML controls, which are
            // null before it.
            InitializeComponent();
            Icon = RallazoRunningContext.IconApp;
            LoadStrings();
            // initialize
            Init();
        }

        #endregion

        #region Private methods 
        /// <summary>
        /// initialize 
        /// </summary>
        private void Init()
        {
            // Nothing is selected yet; the SelectionChanged handler enables the button once an
            // entry is picked.
            button_SelectDevice.IsEnabled = false;

            var cameraItems = new System.Collections.Generic.List<DetectedDeviceItem>(); ;

            // Artemis
            if (Config.RallazoConfig.INSTANCE.CameraAtikEnabled)
            {
                // Each family is queried only when its configuration flag is set, and its results
                // are appended in the order Artemis, SBig, ASCOM, INDI, which becomes the display
                // order.
                foreach (DetectedDeviceItem item in Camera.Atik.ArtemisEnumCam.DetectDevice())
                {
                    cameraItems.Add(item);
                }
            }

              // SBig
            if (Config.RallazoConfig.INSTANCE.CameraSBigEnabled)
            {
                foreach (DetectedDeviceItem item in Camera.SBig.SBigEnum.DetectDevice())
                {
                    cameraItems.Add(item);
                }
            }

            // Ascom
            if (Config.RallazoConfig.INSTANCE.CameraAscomEnabled)
            {
                foreach (DetectedDeviceItem item in Camera.Ascom.AscomCamera.DetectDevice())
                {
                    cameraItems.Add(item);
                }
            }

            // Indi
            if (Config.RallazoConfig.INSTANCE.CameraIndiEnabled)
            {
                foreach (DetectedDeviceItem item in Camera.INDI.IndiCamera.DetectDevice())
                {
                    cameraItems.Add(item);
                }
            }


            // If no family is enabled or nothing is detected, the list stays empty and the connect
            // button stays disabled.
            foreach (DetectedDeviceItem item in cameraItems)
            {
                UserControl_Device_Detected uc = new UserControl_Device_Detected();
                uc.SetDevice(item);
                listbox_detectedDevice.Items.Add(uc);
            }

        }

        /// <summary>
        /// load localized strings
        /// </summary>
        private void LoadStrings()
        {
            Title = MilaVio.Resources.Localization.RallazoStrings.WinCamSel_Title;
            label_detectedDevice.Content = MilaVio.Resources.Localization.RallazoStrings.WinCamSel_DetectedDevice;
            button_cancel.Content = MilaVio.Resources.Localization.RallazoStrings.WinCamSel_buttonCancel;
            button_SelectDevice.Content = MilaVio.Resources.Localization.RallazoStrings.WinCamSel_buttonConnect;
        }
        #endregion

        #region event management

        /// <summary>
        /// Item selected in the listbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listbox_detectedDevice_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when no entry is selected, so the button is enabled exactly
            // while a selection exists.
            this.button_SelectDevice.IsEnabled = this.listbox_detectedDevice.SelectedIndex > -1;
        }

        /// <summary>
        /// Device selection and connection request
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_SelectDevice_Click(object sender, RoutedEventArgs e)
        {

            // device selected
            if (listbox_detectedDevice.SelectedIndex >= 0)
            {
                // new device instance
                DetectedDeviceItem item = ((UserControl_Device_Detected)listbox_detectedDevice.SelectedItem).GetDevice();
                // The driver type comes from the selected item's Class, and it must derive from
                // RallazoDevice_Camera, otherwise this cast throws. Device is set before connecting,
                // so Cancel can still see and disconnect it.
                Device = (RallazoDevice_Camera)Activator.CreateInstance(item.Class);

                // connection
                Window_Message win = new Window_Message("Connecting device", "Connecting device....");
                // Show is non-modal, so the message stays visible while the connection attempt
                // below runs and is closed afterwards.
                win.Show();

                // On failure DialogResult is left unset, so the dialog stays open and the user can
                // choose another entry or cancel.
                if (Device.Connect(item, true))
                {
                    win.Close();
                    // Ok
                    DialogResult = true;
                }
                win.Close();
            }
        }

        /// <summary>
        /// cancel button pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {

            // device selected
            if (this.Device != null && this.Device.Connected)
            {
                // Only a connected driver is disconnected; a null Device, or one whose Connect
                // failed, is left untouched.
                Device.Disconnect();
            }
            // Setting DialogResult on a dialog opened with ShowDialog closes it, and ShowDialog
            // returns false.
            DialogResult = false;

        }

        #endregion


        private void listbox_detectedDevice_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Starts at zero, so after the loop it holds the largest ActualWidth among the items,
            // or zero for an empty list.
            double temp = 0;

            // compute the max width for all item
            foreach (UserControl_Device_Detected item in listbox_detectedDevice.Items)
            {
                if (temp < item.ActualWidth)
                {
                    temp = item.ActualWidth;
                }
            }

            foreach (UserControl_Device_Detected item in listbox_detectedDevice.Items)
            {
            }
        }

        private void listbox_detectedDevice_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reuses the connect handler, which ignores its event arguments and checks
            // SelectedIndex itself, so a double-click with nothing selected does nothing.
            button_SelectDevice_Click(sender, null);
        }
    }
}
