/*
 * Device window for the filter wheel slot of the shared context. It shows the current wheel's
 * details panel, and one button either opens the selection dialog to choose a wheel or disconnects
 * the current one. Whatever wheel it connects is written into the context, and a newly selected
 * wheel is saved with SaveXml. Closing only hides the window unless CanClose is set, and the
 * choose button is enabled only while acquisition reports Available.
 */
#region using directives
using System.Windows;
using System.ComponentModel;
using System.Windows.Forms;
using MilaVio.Common;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Acquisition;
using MilaVio.Resources.Localization;
using MilaVio.Device.Camera;
using System.Windows.Controls;
#endregion

namespace MilaVio.Device.FilterWheel
{
    /// <summary>
    /// Interaction logic for Window_FilterWheel.xaml
    /// </summary>
    public partial class Window_FilterWheel : Window, IWindow_Device
    {
        private RallazoDeviceContext Device { get { return RallazoDeviceContext.Instance; } }

        /// <summary>
        /// Stays false unless the owner sets it; while it is false, Window_Closing cancels the
        /// close and hides the window, so the same instance is reused.
        /// </summary>
        public bool CanClose { get; set; }

        public Window_FilterWheel()
        {
            this.CanClose = false;

            this.InitializeComponent();

            LoadStrings();

            // Reattaches whatever wheel the shared context already holds, so the window opens
            // showing it. A null argument is accepted and leaves the window showing no device.
            ConnectDevice(this.Device.Filterwheel);

            AcquisitionEvent.Instance.StatusChanged += OnAcquisitionStatusChanged;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ConnectDevice updates the detected-device display only for a connected wheel, so
            // this call covers the no-device case on first load.
            UpdateAcquisitionDevice();
        }

        void LoadStrings()
        {
            this.Title = MilaVio.Resources.Localization.RallazoStrings.WinDevSel_FilterWheelTitle;
            this.groupbox_device.Header = MilaVio.Resources.Localization.RallazoStrings.WinCamConf_groupBoxAcqDevice;
            this.label_current.Content = MilaVio.Resources.Localization.RallazoStrings.WinCamConf_labelCurrent;
            this.button_chooseAcqDev.Content = MilaVio.Resources.Localization.RallazoStrings.WinCamConf_buttonChooseDevice_choose;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!this.CanClose)
            {
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
            }
        }

        private void ConnectDevice(RallazoDevice_FilterWheel filterwheel)
        {
            // The context is assigned even when the wheel is null or disconnected, but the button
            // text, details panel and display change only for a connected wheel.
            this.Device.Filterwheel = filterwheel;
            if (filterwheel != null && filterwheel.Connected)
            {
                this.button_chooseAcqDev.Content = MilaVio.Resources.Localization.RallazoStrings.WinCamConf_buttonChooseDevice_disconnect;
                this.uc_details.Content = filterwheel.GetUserControl();
                UpdateAcquisitionDevice();
            }
        }

        private void button_chooseAcqDev_Click(object sender, RoutedEventArgs e)
        {
            // The same button means connect when there is no connected wheel and disconnect
            // otherwise, matching the text set by ConnectDevice and by the else branch.
            if (this.Device.Filterwheel == null || !this.Device.Filterwheel.Connected)
            {
                Window_FilterwheelSelection dlg = new Window_FilterwheelSelection();
                if (dlg.ShowDialog().Value == true)
                {
                    this.ConnectDevice(dlg.Device);

                    // The dialog returns true only after a successful Connect, so Filterwheel is
                    // non-null when SaveXml runs.
                    this.Device.Filterwheel.SaveXml(1);
                }
            }
            else
            {
                this.Device.Filterwheel.Disconnect();
                this.Device.Filterwheel = null;
                this.uc_details.Content = null;
                this.button_chooseAcqDev.Content = MilaVio.Resources.Localization.RallazoStrings.WinCamConf_buttonChooseDevice_choose;
                UpdateAcquisitionDevice();
            }
        }

        public void OnAcquisitionStatusChanged(object source, AcqStatusEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(() => { OnAcquisitionStatusChanged(source, e); });
                return;
            }

            // Device changes are locked out while acquisition is in any state other than
            // Available.
            this.button_chooseAcqDev.IsEnabled = (e.m_status == AcquisitionStatus.Available);
        }

        public void UpdateAcquisitionDevice()
        {
            if (this.Device.Filterwheel == null)
            {
                // An empty item makes the detected-device control show blank information instead
                // of the last wheel.
                this.ucDetectedDevice.SetDevice(new MilaVio.Device.DetectedDeviceItem());
                return;
            }

            this.ucDetectedDevice.SetDevice(this.Device.Filterwheel.DetectedInfo);
        }

        /// <summary>
        /// Identifies this window as the first filter wheel slot by default.
        /// </summary>
        public DeviceIdentifier DEVICE_IDENTIFIER { get; set; } = DeviceIdentifier.FilterWheel1;

        /// <summary>
        /// Explicit interface member that forwards to the window's own Icon.
        /// </summary>
        System.Windows.Media.ImageSource IWindow_Device.Icon { get => this.Icon; set => this.Icon = value; }
    }
}
