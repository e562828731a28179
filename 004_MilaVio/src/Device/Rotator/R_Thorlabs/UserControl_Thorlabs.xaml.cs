/*
 * Displays and edits a Rotator_Thorlabs. SetSource binds the device and fills the labels, and the
 * control refreshes them whenever RallazoDeviceContext announces a rotator update. The Home button
 * homes the drive when needed. Apply parses velocity and acceleration, passes them to SetVelocity,
 * saves the device and announces the update.
 */
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MilaVio.Device.Rotator.R_Thorlabs
{
    /// <summary>
    /// Logique d'interaction pour UserControl_Thorlabs.xaml
    /// </summary>
    public partial class UserControl_Thorlabs : UserControl
    {
        Brush m_background;

        private Rotator_Thorlabs Device { get; set; }

        public UserControl_Thorlabs()
        {
            this.InitializeComponent();
            this.LoadStrings();
        }

        #region Manage Thorlabs device

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // Keeps the acceleration box's starting brush and subscribes to device updates; the
            // handler reads Device, so SetSource must have run before an update arrives.
            m_background = textbox_acc.Background;

            RallazoDeviceContext.Instance.OnDeviceUpdated += this.OnDeviceUpdated;
        }

        private void LoadStrings()
        {
            this.label_lblCanHome.Content = RallazoStrings.UC_Thorlabs_CanHome;
            this.label_velocity.Content = RallazoStrings.UC_Thorlabs_Velocity;
            this.label_accel.Content = RallazoStrings.UC_Thorlabs_Acceleration;
            this.label_lblCurrentAngle.Content = RallazoStrings.UC_Thorlabs_CurrentAngle;
            this.label_lblDescription.Content = RallazoStrings.UC_Thorlabs_Description;
            this.label_lblIsHomed.Content = RallazoStrings.UC_Thorlabs_IsHomed;
            // Both "current" labels share one string, and so do the two maximum-value labels.
            this.label_velocityCurLbl.Content = this.label_accCurLbl.Content = RallazoStrings.UC_Thorlabs_Current;
            this.label_maxval2.Content = this.label_maxValLbl1.Content = RallazoStrings.UC_Thorlabs_MaxValue;
            this.button_home.Content = RallazoStrings.UC_Thorlabs_Home;
            this.button_apply.Content = RallazoStrings.UC_Thorlabs_Apply;




        }

        public void SetSource(Rotator_Thorlabs source)
        {
            // Device must be set before UpdateDeviceValues runs, because that method dereferences
            // it.
            this.Device = source;
            this.UpdateDeviceValues();
            this.label_description.Content = this.Device.Model;
        }

        private void OnDeviceUpdated(object sender, DeviceIdentifier e)
        {
            // Updates for devices other than rotators are ignored.
            if (e.DeviceType != ERallazoDeviceType.Rotator) return;

            UpdateDeviceValues();
        }

        public void UpdateDeviceValues()
        {
            // A disconnected device shows "-" in every field instead of the 0 its properties would
            // return; a connected one shows the angle to two places, so 12.3 appears as 12.30.
            if (this.Device.Connected)
            {
                this.label_accMax.Content = this.Device.CAP_ACCELERATION;
                this.label_velocityMax.Content = this.Device.CAP_VELOCITY;

                this.label_velocityCur.Content = this.Device.VELOCITY;
                this.label_accCur.Content = this.Device.ACCELERATION;

                this.label_currentAngle.Content = this.Device.POSITION.ToString("0.00");
                this.label_IsHomed.Content = this.Device.IsHomed;
            }
            else
            {
                this.label_accMax.Content = "-";
                this.label_velocityMax.Content = "-";

                this.label_velocityCur.Content = "-";
                this.label_accCur.Content = "-";

                this.label_currentAngle.Content = "-";
                this.label_IsHomed.Content = "-";
            }
        }

        private void button_home_Click(object sender, RoutedEventArgs e)
        {
            // Checks m_device directly through DEVICE; homing is skipped when the drive is already
            // homed, and the display is refreshed in either case.
            if (!this.Device.DEVICE.IsConnected) return;

            if (!this.Device.DEVICE.IsHomed)
            {
                try
                {
                    // Waits up to 60000 ms on the UI thread; an error is logged but not shown to
                    // the user.
                    this.Device.DEVICE.Home(60000);
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogError(ex.Message);
                }

            }

            UpdateDeviceValues();
        }

        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            if (this.Device.DEVICE == null || !this.Device.DEVICE.IsConnected) return;

            int velocity;
            bool has_error = false;
            // Both boxes are checked before returning, so one click resets each box that fails to
            // parse to the device maximum (for example, "abc" becomes the CAP_VELOCITY value) and
            // applies nothing.
            if (!int.TryParse(this.textbox_velocity.Text, out velocity))
            {
                this.textbox_velocity.Text = this.Device.CAP_VELOCITY.ToString();
                has_error = true;
            }

            int acceleration;
            if (!int.TryParse(this.textbox_acc.Text, out acceleration))
            {
                this.textbox_acc.Text = this.Device.CAP_ACCELERATION.ToString();
                has_error = true;
            }

            if (has_error) return;

            // The labels show the entered values, so 5 appears as 5.00, before SetVelocity runs
            // and whatever it returns.
            this.label_accCur.Content = acceleration.ToString("0.00");
            this.label_velocityCur.Content = velocity.ToString("0.00");

            this.Device.SetVelocity(velocity, acceleration);
            // Apply stays disabled until the text in either box changes again.
            this.button_apply.IsEnabled = false;

            // Saves the parameters, then announces the Rotator1 update with p_save set.
            this.Device.SaveXml(1);

            RallazoDeviceContext.Instance.NotifyDeviceUpdated(DeviceIdentifier.Rotator1, p_save: true);
        }

        private void textbox_velocity_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit in either box enables Apply again.
            this.button_apply.IsEnabled = true;
        }

        private void textbox_acc_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.button_apply.IsEnabled = true;
        }
        #endregion Manage Thorlabs device
    }
}
