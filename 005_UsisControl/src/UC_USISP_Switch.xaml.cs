using System;
using System.Windows;
using System.Windows.Controls;
using USIS.Message;
using USIS.Property;
using USIS.Property.Base;

namespace UsisControl
{
    /// <summary>
    /// Logique d'interaction pour UC_USISP_Switch.xaml
    /// </summary>
    public partial class UC_USISP_Switch : UserControl, IUC_USISP
    {
        /// <summary>
        /// Starts as an empty switch so handlers can be detached and the checkbox read before any
        /// source is set; SetSource with a non-switch property leaves this null.
        /// </summary>
        private USIS_Switch Data { get; set; } = new USIS_Switch();
        private bool ServerMode;

        public event EventHandler<USIS_OrderMessage>  OrderRequest;
        public event EventHandler<USIS_Property> TargetParameterChanged;

        #region IUC_USISP Interface Implementation

        /// <summary>
        /// This public member, which is a member of the IUC_USISP interface,
        /// provides a way to access the Data member in read only mode.
        /// Data is the wrapper attached to this user control
        /// </summary>
        public USIS_Property Property
        {
            get
            {
                return Data;
            }
        }
        #endregion

        /// <summary>
        /// With server_mode true, controls are shown whatever the property flags say, and set and
        /// calibrate stay enabled whatever is typed.
        /// </summary>
        public UC_USISP_Switch(bool server_mode = false)
        {
            ServerMode = server_mode;

            InitializeComponent();

            button_set.Content = UsisControl.Resources.UsisControlResource.Set;
            button_stop.Content = UsisControl.Resources.UsisControlResource.Stop;
            button_calibrate.Content = UsisControl.Resources.UsisControlResource.Calibrate;
        }

        /// <summary>
        /// Detaches the handler from the old property before attaching to the new one, so a
        /// replaced property no longer drives this control. A property of another type leaves Data
        /// null and the controls unchanged.
        /// </summary>
        public void SetSource(USIS_Property data)
        {
            if (this.Data != null)
            {
                this.Data.DataUpdated -= OnPropertyUpdated;
            }

            this.Data = data as USIS_Switch;

            if (this.Data == null)
            {
                return;
            }

            this.Data.DataUpdated += OnPropertyUpdated;

            label_name.Content = this.Data.UiName;
            label_name.ToolTip = this.Data.Description;
            checkbox_switch.ToolTip = this.Data.Description;
            FillUi();

            // Buttons start disabled until the operator picks a state that differs from the
            // current one; in server mode they stay enabled.
            EnableButtons(false);

            // Stop needs both Writable and Stoppable, and server mode does not force it visible,
            // unlike set and calibrate.
            checkbox_switch_target.Visibility = button_set.Visibility = this.Data.Writable || ServerMode ? Visibility.Visible : Visibility.Collapsed;
            button_stop.Visibility = (this.Data.Writable && this.Data.Stoppable) ? Visibility.Visible : Visibility.Collapsed;
            textbox_calibration_value.Visibility = button_calibrate.Visibility = this.Data.Calibratable || ServerMode ? Visibility.Visible : Visibility.Collapsed;
        }

        private void FillUi()
        {
            if (this.Data == null)
            {
                return;
            }

            checkbox_switch.IsChecked = this.Data.State;
        }

        /// <summary>
        /// Event triggered when the property is updated, updating the UI but only from the UI thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPropertyUpdated(object sender, EventArgs e)
        {
            // DataUpdated may be raised from a non-UI thread; the call is re-queued on the
            // dispatcher because WPF controls can only be touched from their owning thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(() => OnPropertyUpdated(sender, e));
                return;
            }

            FillUi();
        }

        /// <summary>
        /// Buttons are only ever enabled here, never disabled again when the state matches once
        /// more.
        /// </summary>
        private void checkbox_switch_target_Click(object sender, RoutedEventArgs e)
        {
            if (this.Data.State != checkbox_switch_target.IsChecked.Value)
            {
                EnableButtons(true);
            }
        }

        /// <summary>
        /// Enable/disable set and calibrate buttons
        /// </summary>
        /// <param name="enable"></param>
        private void EnableButtons(bool enable)
        {
            if (ServerMode)
            {
                enable = true;
            }

            button_set.IsEnabled = button_calibrate.IsEnabled = enable;
        }

        /// <summary>
        /// Manages the "set" click by sending the adequate command
        /// </summary>
        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            // The chosen state goes through a clone so that GetAttributeValue formats the order
            // value while the live property keeps the device-reported state until an update
            // arrives.
            USIS_Switch clone = this.Data.Clone() as USIS_Switch;
            clone.State = checkbox_switch_target.IsChecked.Value;

            TargetParameterChanged?.Invoke(this, clone);

            OrderRequest?.Invoke(this, USIS_OrderMessage.Create(EUSIS_Command.Set
                                                                , this.Data.UsisName
                                                                , EUSIS_Attribute.Value
                                                                , clone.GetAttributeValue(EUSIS_Attribute.Value)));
        }

        /// <summary>
        /// Request command for calibration, shall hopefully be refused by the IP because it cannot be calibrated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_calibrate_Click(object sender, RoutedEventArgs e)
        {
            USIS_Switch clone = this.Data.Clone() as USIS_Switch;
            clone.State = checkbox_switch_target.IsChecked.Value;

            OrderRequest?.Invoke(this, USIS_OrderMessage.Create(EUSIS_Command.Calib
                                                                , this.Data.UsisName
                                                                , EUSIS_Attribute.Value
                                                                , clone.GetAttributeValue(EUSIS_Attribute.Value)));
            
        }

        /// <summary>
        /// Not in use
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textbox_calibration_value_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Manages the "stop" click by sending the adequate command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_stop_Click(object sender, RoutedEventArgs e)
        {
            // Stop carries no value; an empty string is sent as the attribute value.
            OrderRequest?.Invoke(this, USIS_OrderMessage.Create(EUSIS_Command.Stop
                                                                , this.Data.UsisName
                                                                , EUSIS_Attribute.Value
                                                                , string.Empty));
        }

        /// <summary>
        /// Update the target parameters of this UC
        /// </summary>
        /// <param name="target_data"></param>
        public void UpdateTargetParameters(USIS_Property target_data)
        {
            // Properties of another type are ignored; the target checkbox is written only on
            // change so an equal state does not reassign it.
            USIS_Switch data = target_data as USIS_Switch;
            if (data == null)
            {
                return;
            }
            if (checkbox_switch_target.IsChecked.Value != data.State)
            {
                checkbox_switch_target.IsChecked = data.State;
            }
        }
    }
}
