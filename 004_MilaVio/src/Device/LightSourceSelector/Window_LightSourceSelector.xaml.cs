/*
 * Hosts the light-source selector that is shared through RallazoDeviceContext, showing its details
 * and controls and letting the user connect or disconnect it. Connecting goes through the
 * selection dialog, stores the chosen device in the context and saves its configuration, while
 * disconnecting clears the context entry. UpdateAcquisitionDevice refreshes the embedded controls
 * from whatever the context currently holds. The connect button is enabled only while the
 * acquisition status is Available, and closing only hides the window unless CanClose is set.
 */
using MilaVio.Acquisition;
using MilaVio.Common.Context;
using MilaVio.Resources.Localization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MilaVio.Device.LightSourceSelector
{
    public partial class Window_LightSourceSelector : Window, IWindow_Device
    {
        ImageSource IWindow_Device.Icon
        {
            get { return this.Icon; }
            set { this.Icon = value; }
        }

        public bool CanClose { get; set; }

        public DeviceIdentifier DEVICE_IDENTIFIER { get; set; } = DeviceIdentifier.LightSource1;

        /// <summary>
        /// The value is read through on every access, so each method sees the device last stored in
        /// the shared singleton.
        /// </summary>
        private RallazoDeviceContext DeviceContext { get { return RallazoDeviceContext.Instance; } }

        public Window_LightSourceSelector()
        {
            CanClose = false;

            InitializeComponent();

            LoadStrings();

            // Update GUI with selected device
            ConnectDevice(DeviceContext.LightSourceSelector);

            // The window is hidden rather than closed, so this subscription stays active for as
            // long as the instance lives.
            AcquisitionEvent.Instance.StatusChanged += OnAcquisitionStatusChanged;
            UpdateAcquisitionDevice();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateAcquisitionDevice();
        }

        private void LoadStrings()
        {
            Title = RallazoStrings.UC_LightSourceSelector_Title;
            groupbox_device.Header = RallazoStrings.UC_eShelCalib_Device;
            label_current.Content = RallazoStrings.WinCamConf_labelCurrent;
            button_connexion.Content = RallazoStrings.WinCamConf_buttonChooseDevice_choose;
            groupbox_control.Header = RallazoStrings.UC_eShelCalib_Control;
            groupbox_details.Header = RallazoStrings.UCSessionContext_deviceDetails;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding the window keeps the instance and its state, so it
            // can be shown again. Set CanClose to let the window really close.
            if (!CanClose)
            {
                e.Cancel = true;
                Visibility = Visibility.Hidden;
            }
        }

        private void ConnectDevice(RallazoDevice_LightSourceSelector light_source_device)
        {
            // The context is written even when the device is null or not connected. Only a
            // connected device swaps the button to its disconnect label and fills the details
            // panel.
            DeviceContext.LightSourceSelector = light_source_device;
            if (light_source_device != null && light_source_device.Connected)
            {
                button_connexion.Content = RallazoStrings.WinCamConf_buttonChooseDevice_disconnect;
                uc_details.Content = light_source_device.GetUserControl();

                UpdateAcquisitionDevice();
            }
        }

        public void OnAcquisitionStatusChanged(object source, AcqStatusEventArgs e)
        {
            // Status events may arrive off the UI thread, so the call is queued to the dispatcher
            // and re-entered there before any control is touched.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => OnAcquisitionStatusChanged(source, e));
                return;
            }
            button_connexion.IsEnabled = (e.m_status == AcquisitionStatus.Available);
        }

        public void UpdateAcquisitionDevice()
        {
            RallazoDevice_LightSourceSelector device = DeviceContext.LightSourceSelector;
            if (device != null)
            {
                uc_controls.IsEnabled = true;
                uc_controls.SetSource(device);
                ucDetectedDevice.SetDevice(device.DetectedInfo);
            }
            else
            {
                uc_controls.IsEnabled = false;
                uc_controls.SetSource(null);
                // With no device, a fresh base selector provides the DetectedInfo shown in the
                // device panel.
                ucDetectedDevice.SetDevice(new RallazoDevice_LightSourceSelector().DetectedInfo);
            }
        }

        private void Button_connexion_Click(object sender, RoutedEventArgs e)
        {
            if ((DeviceContext.LightSourceSelector == null) || (!DeviceContext.LightSourceSelector.Connected))
            {
                Window_LightSourceSelectorSelection winCamCon = new Window_LightSourceSelectorSelection();
                // The dialog sets DialogResult to true only after Connect returned true, so the
                // device reached here has connected.
                if (winCamCon.ShowDialog().Value)
                {
                    RallazoDevice_LightSourceSelector device = winCamCon.Device;
                    ConnectDevice(device);
                    // Save config
                    DeviceContext.LightSourceSelector.SaveXml(1);
                }
            }
            else
            {
                // Disconnect runs before the context is cleared, while the device is still
                // reachable through it.
                DeviceContext.LightSourceSelector.Disconnect();

                DeviceContext.LightSourceSelector = null;

                uc_details.Content = null;

                button_connexion.Content = RallazoStrings.WinCamConf_buttonChooseDevice_choose;

                UpdateAcquisitionDevice();
            }
        }
    }
}
