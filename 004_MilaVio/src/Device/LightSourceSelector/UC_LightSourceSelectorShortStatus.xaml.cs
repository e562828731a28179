/*
 * Shows a compact status of the light-source device held by the shared device context. It displays
 * the device's model and current source, or a red background with a no-device text. The
 * constructor subscribes to new-device and device-updated events and draws once. A new device
 * reruns UpdateDevice, and an update reruns UpdateInfo on the UI thread. The device is fetched
 * from the context on every access rather than cached.
 */
using System.Windows.Controls;
using MilaVio.Common.Context;
using MilaVio.Resources.Localization;

namespace MilaVio.Device.LightSourceSelector
{
    /// <summary>
    /// Logique d'interaction pour UC_LightSourceSelectorShortStatus.xaml
    /// </summary>
    public partial class UC_LightSourceSelectorShortStatus : UserControl
    {
        public RallazoDevice_LightSourceSelector LightSourceDevice
        {
            get
            {
                return RallazoDeviceContext.Instance.LightSourceSelector;
            }
        }

        public UC_LightSourceSelectorShortStatus()
        {
            InitializeComponent();
            LoadStrings();

            RallazoDeviceContext.Instance.OnNewDevice += new System.EventHandler<DeviceIdentifier>(OnDeviceChanged);
            RallazoDeviceContext.Instance.OnDeviceUpdated += new System.EventHandler<DeviceIdentifier>(OnDeviceUpdated);
            UpdateDevice();
        }

        private void LoadStrings()
        {
            label_deviceName.Content = RallazoStrings.DeviceEshelCalibrator_Overview_Nodevice;
            label_lightSourceLabel.Content = RallazoStrings.DeviceEshelCalibration_LightSource;
            label_lightSource.Content = "-";
        }

        void OnDeviceUpdated(object sender, DeviceIdentifier e)
        {
            if (e.DeviceType != ERallazoDeviceType.LightSource) { return; }
            if (!this.Dispatcher.CheckAccess())
            {
                // Updates from other threads are re-queued on the dispatcher, since the labels
                // belong to the UI thread.
                this.Dispatcher.InvokeAsync(() => OnDeviceUpdated(sender, e));
                return;
            }

            UpdateInfo();
        }

        void OnDeviceChanged(object sender, DeviceIdentifier e)
        {
            if (e.DeviceType != ERallazoDeviceType.LightSource) { return; }
            UpdateDevice();
        }


        void UpdateInfo()
        {
            // Clears any highlight before showing the localized name of the current source.
            this.label_lightSourceLabel.Background = System.Windows.Media.Brushes.Transparent;
            this.label_lightSource.Background = System.Windows.Media.Brushes.Transparent;
            label_lightSource.Content = new LightSource(LightSourceDevice.LightSource).Name();
        }

        private void button_changeLinkedDevice_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RallazoRunningContext.NotifySelectDevice(DeviceIdentifier.LightSource1);
        }

        public void UpdateDevice()
        {
            // IsAssignableFrom is true when the runtime type is exactly
            // RallazoDevice_LightSourceSelector. The base class, whose SelectLightSource always
            // fails, is therefore shown as no device, and only subclasses count as real devices.
            if(LightSourceDevice == null || LightSourceDevice.GetType().IsAssignableFrom(typeof(RallazoDevice_LightSourceSelector)))
            {
                this.Background = System.Windows.Media.Brushes.Red;
                label_deviceName.Content = RallazoStrings.DeviceEshelCalibrator_Overview_Nodevice;
                label_lightSource.Content = "-";
                return;
            }
            
            this.Background = System.Windows.Media.Brushes.Transparent;
            label_deviceName.Content = LightSourceDevice.Model;
            UpdateInfo();
        }
    }
}
