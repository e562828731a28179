/*
 * Shows the lamp states, alarm thresholds and current reading of one SPOX device and sends
 * threshold commands to it. SetSource binds the device and fills the labels; after that any light
 * source update notified through RallazoDeviceContext refreshes them. This is how answers to the
 * commands sent by the buttons reach the screen.
 */
using MilaVio.Common;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Device.LightSourceSelector.SPOX
{
    /// <summary>
    /// Interaction logic for UC_SPOX.xaml
    /// </summary>
    public partial class UC_SPOX : UserControl
    {

        RallazoDevice_SPOX Device { get; set; }

        public UC_SPOX()
        {
            InitializeComponent();

            // Each panel subscribes to the shared context itself, so updates reach it without the
            // device holding a reference to the panel.
            RallazoDeviceContext.Instance.OnNewDevice += OnNewDevice;
            RallazoDeviceContext.Instance.OnDeviceUpdated += OnDeviceUpdated;
        }

        public void SetSource(RallazoDevice_SPOX spox)
        {
            this.Device = spox;
            Refresh();

        }
        private void OnNewDevice(object source, DeviceIdentifier device_id)
        {


        }

        /// <summary>
        /// Filters on device type only, so any light source update refreshes this panel.
        /// </summary>
        private void OnDeviceUpdated(object source, DeviceIdentifier device_id)
        {
            if (device_id.DeviceType != ERallazoDeviceType.LightSource)
                return;

            Refresh();
        }

        /// <summary>
        /// Does nothing before SetSource. Device updates arrive from the serial receive thread, so
        /// a call off the UI thread is queued to the dispatcher and returns at once.
        /// </summary>
        public void Refresh()
        {
            if (Device == null)
            {
                return;
            }

            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    Refresh();
                });
                return;
            }

            label_calibration_status.Content = Device.SpoxLamp_Calibration.State.ToString();
            label_calibration_threshold.Content = Device.SpoxLamp_Calibration.AlarmThreshold.ToString();

            label_flat_status.Content = Device.SpoxLamp_Flat.State.ToString();
            label_flat_threshold.Content = Device.SpoxLamp_Flat.AlarmThreshold.ToString();

            label_alarm_status.Content = Device.SpoxLamp_Alarm.State.ToString();
            label_current_value.Content = Device.SpoxLamp_Current.ToString();
        }

        /// <summary>
        /// Text that is not an integer sends nothing.
        /// </summary>
        private void button_calibration_set_threshold_Click(object sender, RoutedEventArgs e)
        {
            int calibration_threshold;
            if (int.TryParse(textbox_calibration_threshold.Text, out calibration_threshold))
                Device.SendSerialPort(ESpoxLamp.Calib, ESpoxCommand.Threshold, calibration_threshold);

        }

        private void button_flat_set_threshold_Click(object sender, RoutedEventArgs e)
        {
            int flat_threshold;

            if (int.TryParse(textbox_flat_threshold.Text, out flat_threshold))
                Device.SendSerialPort(ESpoxLamp.Flat, ESpoxCommand.Threshold, flat_threshold);

        }

        /// <summary>
        /// Asks both lamps for a threshold reading; the reply updates the device's current value
        /// and, through the update notification, this panel.
        /// </summary>
        private void button_refresh_Click(object sender, RoutedEventArgs e)
        {
            Device.SendSerialPort(ESpoxLamp.Both, ESpoxCommand.Threshold, 0);
        }
    }
}
