/*
 * Shows a compact status panel for the rotator that the running context currently holds. The
 * constructor sets the label texts, subscribes to the shared device-context events, and draws
 * once. Both event handlers ignore events for other device types and redraw through UpdateDevice.
 * UpdateDevice reads the Rotator property on every call, so each redraw reflects whatever device
 * the context holds at that moment. It chooses between a red "no device" look and a connected look
 * showing model, serial number, image and angle. The change button asks the running context to
 * open device selection for Rotator1.
 */
using MilaVio.Common.Context;
using MilaVio.Resources;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Device.Rotator
{
    /// <summary>
    /// Logique d'interaction pour UserControl_RotatorShortStatus.xaml
    /// </summary>
    public partial class UserControl_RotatorShortStatus : UserControl
    {
        public UserControl_RotatorShortStatus()
        {
            InitializeComponent();
            this.LoadStrings();
            // Handlers are attached before the first UpdateDevice call, so the initial draw shows
            // the state from before any event, and later changes redraw through the handlers.
            RallazoDeviceContext.Instance.OnNewDevice += OnDeviceChanged;
            RallazoDeviceContext.Instance.OnDeviceUpdated += OnDeviceUpdated;
            this.UpdateDevice();
        }
        private void LoadStrings()
        {
            label_rotatorName.Content = RallazoStrings.DeviceCamera_Overview_Nodevice;
            label_rotatorRef.Content = RallazoStrings.DeviceCamera_Overview_NoRef;
            label_currentAngleLabel.Content = RallazoStrings.DeviceCamera_Overview_CurrentAngle;
        }

        private void OnDeviceUpdated(object sender, DeviceIdentifier e)
        {
            if (e.DeviceType != ERallazoDeviceType.Rotator)
                return;
            this.UpdateDevice();
        }
        private void OnDeviceChanged(object sender, DeviceIdentifier e)
        {
            if (e.DeviceType != ERallazoDeviceType.Rotator)
                return;
            this.UpdateDevice();
        }

        private void button_changeRotator_Click(object sender, RoutedEventArgs e)
        {
            RallazoRunningContext.NotifySelectDevice(DeviceIdentifier.Rotator1);
        }

        /// <summary>
        /// Not cached: every read goes back to the running context, so a replaced device is picked
        /// up on the next redraw.
        /// </summary>
        public RallazoDevice_Rotator Rotator
        {
            get 
            {
                return RallazoRunningContext.Instance.CONTEXT_DEVICES.Rotator;
            }
        }

        public void UpdateDevice()
        {
            // A null rotator, or an instance of exactly the base type RallazoDevice_Rotator, is
            // drawn as no device. Only a derived type counts as a connected rotator.
            if (this.Rotator == null || this.Rotator.GetType() == typeof(RallazoDevice_Rotator))
            {
                this.Background = System.Windows.Media.Brushes.Red;
                this.label_rotatorName.Content = RallazoStrings.DeviceRotator_Overview_Nodevice;
                this.label_rotatorRef.Content = "";
                // A height of 0 collapses the empty reference label. The connected branch sets
                // NaN, which restores automatic sizing.
                this.label_rotatorRef.Height = 0;
                this.label_currentAngle.Visibility = this.label_currentAngleLabel.Visibility = Visibility.Hidden;
                this.image_rotator.Source = null;
                this.label_status.Content = RallazoStrings.DeviceRotator_Overview_NotConnected;
                this.label_status.Visibility = Visibility.Hidden;
                this.label_status.Background = System.Windows.Media.Brushes.Coral;
            }
            else
            {
                this.Background = System.Windows.Media.Brushes.Transparent;
                this.label_rotatorName.Content = this.Rotator.Model;
                this.label_rotatorRef.Content = Rotator.SerialNumber;
                this.label_rotatorRef.Height = Double.NaN;
                this.label_currentAngle.Visibility = this.label_currentAngleLabel.Visibility = Visibility.Visible;
                // An empty image name clears the image instead of asking the resource loader for a
                // bitmap.
                if (Rotator.DeviceImageSourceName.Length > 0)
                {
                    this.image_rotator.Source = RallazoResourcesAccess.GetBitmapImage(ERallazoDeviceType.Rotator, Rotator.DeviceImageSourceName);
                }
                else
                {
                    this.image_rotator.Source = null;
                }
                this.label_status.Background = System.Windows.Media.Brushes.LightGreen;
                this.label_status.Content = RallazoStrings.DeviceRotator_Overview_Connected;
                this.label_status.Visibility = Visibility.Visible;
                // The "not homed" text appears only when the rotator can neither home nor reports
                // being homed. A rotator that can home shows its position even before it is homed.
                if (!this.Rotator.CanHome && !this.Rotator.IsHomed)
                {
                    this.label_currentAngle.Content = RallazoStrings.DeviceRotator_Overview_NotHomed;
                }
                else
                {
                    // Two decimals with a degree sign. For example, a POSITION of 12.3456 is shown
                    // as "12.35°".
                    label_currentAngle.Content = Rotator.POSITION.ToString("0.00") + "°";
                }
            }
        }
    }
}
