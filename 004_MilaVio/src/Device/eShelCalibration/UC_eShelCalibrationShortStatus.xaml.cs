/*
 * Shows a compact status panel for the eShel calibration device held by RallazoDeviceContext: its
 * model, serial number, picture and active light source. The constructor subscribes to the
 * context's new-device and device-updated events. A new device rebuilds the whole panel through
 * UpdateDevice, while an update refreshes only the light source label through UpdateInfo. Both
 * handlers ignore events for other device types. The change button calls
 * RallazoRunningContext.NotifySelecteShelCalibration.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MilaVio.Common.Context;
using MilaVio.Resources;
using MilaVio.Resources.Localization;
using MilaVio.Device.Cameras;
using MilaVio.Device.Cameras.Behaviors;

namespace MilaVio.Device.eShelCalibration
{
    /// <summary>
    /// eShel Calibration device status quick view.
    /// 
    /// Show device picture, user reference  and main settings where user can modify them.
    /// </summary>
    public partial class UC_eShelCalibrationShortStatus : UserControl
    {
        /// <summary>
        /// The device is read from the context on every access, so two reads can return different
        /// devices, or null.
        /// </summary>
        public RallazoDevice_eShelCalibration eShelCalibration
        {
            get
            {
                return RallazoDeviceContext.Instance.eShelCalibration;
            }
        }

        public UC_eShelCalibrationShortStatus()
        {
            InitializeComponent();
            LoadStrings();
            RallazoDeviceContext.Instance.OnNewDevice += OnDeviceChanged;
            RallazoDeviceContext.Instance.OnDeviceUpdated += OnDeviceUpdated;
            // This runs after the subscriptions, so the panel starts in the state of whatever
            // device is already linked.
            UpdateDevice();
        }

        private void LoadStrings()
        {
            label_deviceName.Content = RallazoStrings.DeviceEshelCalibrator_Overview_Nodevice;
            label_deviceRef.Content = RallazoStrings.DeviceCamera_Overview_NoRef;
            label_lightSourceLabel.Content = RallazoStrings.DeviceEshelCalibration_LightSource;
            label_lightSource.Content = "-";
        }

        private void OnDeviceUpdated(object sender, DeviceEventArgs e)
        {
            if (e.DEVICE_TYPE != ERallazoDeviceType.eShelCalibration)
                return;

            // Updates can arrive on another thread. The handler queues itself on the UI dispatcher
            // and returns, so the labels are only touched on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => OnDeviceUpdated(sender, e));
                return;
            }

            UpdateInfo();
        }

        private void OnDeviceChanged(object sender, DeviceEventArgs e)
        {
            if (e.DEVICE_TYPE != ERallazoDeviceType.eShelCalibration)
                return;

            UpdateDevice();
        }


        /// <summary>
        /// This clears any highlight on both light source labels before writing the name of the
        /// device's current source.
        /// </summary>
        private void UpdateInfo()
        {
            label_lightSourceLabel.Background = Brushes.Transparent;
            label_lightSource.Background = Brushes.Transparent;
            label_lightSource.Content = new Device.eShelCalibration.RallazoEshelCalibration_LightSource(eShelCalibration.LightSource).Name();
        }

        private void button_changeLinkedDevice_Click(object sender, RoutedEventArgs e)
        {
            RallazoRunningContext.NotifySelecteShelCalibration();
        }

        public void UpdateDevice()
        {
            // Null means no device is linked. The IsAssignableFrom test is true for the plain base
            // type, so an instance of RallazoDevice_eShelCalibration itself is also shown as no
            // device.
            if (eShelCalibration == null || eShelCalibration.GetType().IsAssignableFrom(typeof(RallazoDevice_eShelCalibration)))
            {
                Background = Brushes.Red;
                label_deviceName.Content = RallazoStrings.DeviceEshelCalibrator_Overview_Nodevice;
                label_deviceRef.Content = "";
                // A zero height hides the empty reference row, and the NaN set further down
                // restores automatic height when a device is shown.
                label_deviceRef.Height = 0D;
                label_lightSource.Content = "-";
                image_device.Source = null;
                return;
            }

            Background = Brushes.Transparent;
            label_deviceName.Content = eShelCalibration.Model;
            label_deviceRef.Content = eShelCalibration.SerialNumber;
            label_deviceRef.Height = Double.NaN;


            // An empty image name clears the picture instead of looking up a resource.
            if (eShelCalibration.DeviceImageSourceName.Length > 0)
            {
                image_device.Source = RallazoResourcesAccess.GetBitmapImage(ERallazoDeviceType.eShelCalibration, eShelCalibration.DeviceImageSourceName);
            }
            else
            {
                image_device.Source = null;
            }
            // This is reached only with a real device, after the early return above.
            UpdateInfo();
        }
    }
}
