using System;
using System.Windows;
using System.Windows.Controls;
using USIS.Message;
using USIS.Property;
using USIS.Property.Base;

namespace UsisControl
{
    /// <summary>
    /// Logique d'interaction pour UC_USISP_Text.xaml
    /// </summary>
    public partial class UC_USISP_Text : UserControl, IUC_USISP
    {
        /// <summary>
        /// Starts as an empty text property so FillUi and the text-change handlers have something
        /// to compare against before SetSource.
        /// </summary>
        private USIS_Text Data { get; set; } = new USIS_Text();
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

        public UC_USISP_Text(bool server_mode = false)
        {
            ServerMode = server_mode;

            InitializeComponent();

            button_set.Content = UsisControl.Resources.UsisControlResource.Set;
            button_stop.Content = UsisControl.Resources.UsisControlResource.Stop;
            button_calibrate.Content = UsisControl.Resources.UsisControlResource.Calibrate;
        }

        /// <summary>
        /// Detaches from the previous property first so only the current one updates this control;
        /// a non-text property leaves Data null.
        /// </summary>
        public void SetSource(USIS_Property data)
        {
            if (this.Data != null)
            {
                this.Data.DataUpdated -= OnPropertyUpdated;
            }

            this.Data = data as USIS_Text;

            if (this.Data == null)
            {
                return;
            }

            this.Data.DataUpdated += OnPropertyUpdated;

            // FillUi runs right after and re-evaluates the buttons from the current textbox
            // content, so this initial disable only holds when the textbox matches the property
            // text.
            EnableButtons(false);
            FillUi();
            
            // Stop needs both Writable and Stoppable and is not forced visible in server mode.
            textbox_text.Visibility = button_set.Visibility = this.Data.Writable || ServerMode ? Visibility.Visible : Visibility.Collapsed;
            button_stop.Visibility = (this.Data.Writable && this.Data.Stoppable) ? Visibility.Visible : Visibility.Collapsed;
            textbox_calibration_value.Visibility = button_calibrate.Visibility = this.Data.Calibratable || ServerMode ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Each device update re-evaluates set/calibrate against the new text, so a typed value
        /// that now equals the device text disables them again.
        /// </summary>
        private void FillUi()
        {
            if (this.Data == null)
            {
                return;
            }

            label_value.Content = this.Data.Text;
            EnableButtons(this.textbox_text.Text != this.Data.Text);
        }

        /// <summary>
        /// Event triggered when the property is updated, updating the UI but only from the UI thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPropertyUpdated(object sender, EventArgs e)
        {
            // Updates may arrive off the UI thread; the call is marshalled to the dispatcher
            // before touching controls.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(() => OnPropertyUpdated(sender, e));
                return;
            }

            FillUi();
        }

        /// <summary>
        /// Manages the "set" click by sending the adequate command
        /// </summary>
        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            // The typed text is applied to a clone so the live property keeps showing the device
            // value; the clone only serves to format the order value.
            USIS_Text clone = this.Data.Clone() as USIS_Text;
            clone.Text = this.textbox_text.Text;

            TargetParameterChanged?.Invoke(this, clone);

            OrderRequest?.Invoke(this, USIS_OrderMessage.Create(EUSIS_Command.Set
                                                                , this.Data.UsisName
                                                                , EUSIS_Attribute.Value
                                                                , clone.GetAttributeValue(EUSIS_Attribute.Value)));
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
        /// Manages the "calibration" click by sending the adequate command
        /// </summary>
        private void button_calibrate_Click(object sender, RoutedEventArgs e)
        {
            // Calibration sends the calibration textbox content, not the target textbox.
            USIS_Text clone = this.Data.Clone() as USIS_Text;
            clone.Text = this.textbox_calibration_value.Text;
            OrderRequest?.Invoke(this, USIS_OrderMessage.Create(EUSIS_Command.Calib
                                                                , this.Data.UsisName
                                                                , EUSIS_Attribute.Value
                                                                , clone.GetAttributeValue(EUSIS_Attribute.Value)));
        }

        /// <summary>
        /// Manages the text change on text-box 0 which is the UI value of the device target
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textbox_text_TextChanged(object sender, TextChangedEventArgs e)
        {
            EnableButtons(this.textbox_text.Text != this.Data.Text);
        }

        /// <summary>
        /// Manages the text change on text-box calibration value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textbox_calibration_value_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Enabled only for a non-empty calibration text that differs from the displayed device
            // text. This and the target textbox share the same buttons, so the last edited box
            // decides their state.
            EnableButtons(this.textbox_calibration_value.Text.Length > 0 && this.textbox_calibration_value.Text.CompareTo(this.label_value.Content as string) != 0);
        }

        /// <summary>
        /// Manages the "stop" click by sending the adequate command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_stop_Click(object sender, RoutedEventArgs e)
        {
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
            // A non-text property is ignored; the textbox is only written when different, which
            // avoids a redundant TextChanged re-evaluation.
            USIS_Text data = target_data as USIS_Text;
            if (data == null)
            {
                return;
            }
            if (this.textbox_text.Text != data.Text)
            {
                this.textbox_text.Text = data.Text;
            }
        }
    }
}
