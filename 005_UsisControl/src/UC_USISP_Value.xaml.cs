using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using USIS.Message;
using USIS.Property;
using USIS.Property.Base;
using USIS.Tools;

namespace UsisControl
{
    /// <summary>
    /// Logique d'interaction pour UC_USISP_Value.xaml
    /// </summary>
    public partial class UC_USISP_Value : UserControl, IUC_USISP
    {
        /// <summary>
        /// Default calibration textbox background, captured after InitializeComponent, used to
        /// clear the invalid/out-of-range highlight on either textbox.
        /// </summary>
        private Brush _backgroundBrush;
        private USIS_Value Data { get; set; } = new USIS_Value();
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

        public UC_USISP_Value(bool server_mode = false)
        {
            ServerMode = server_mode;
            // Subscribes to the placeholder property so SetSource can detach it symmetrically like
            // any later source.
            Data.DataUpdated += OnPropertyUpdated;

            InitializeComponent();
            _backgroundBrush = textbox_calibration_value.Background;
            LoadStrings();
        }

        private void LoadStrings()
        {
            button_set.Content = UsisControl.Resources.UsisControlResource.Set;
            button_stop.Content = UsisControl.Resources.UsisControlResource.Stop;
            button_calibrate.Content = UsisControl.Resources.UsisControlResource.Calibrate;
        }

        /// <summary>
        /// Shows at most three decimals with no trailing zeros, e.g. 12.34567 as "12.346" and 5.0
        /// as "5"; set/calibrate compare typed text against this string.
        /// </summary>
        private void FillUi()
        {
            if (this.Data == null)
            {
                return;
            }

            label_value.Content = this.Data.Value.ToString("0.###");
        }

        public void SetSource(USIS_Property data)
        {
            if (this.Data != null)
            {
                this.Data.DataUpdated -= OnPropertyUpdated;
            }

            this.Data = data as USIS_Value;

            if (this.Data == null)
            {
                return;
            }

            this.label_value.ToolTip = this.Data.Description;
            this.Data.DataUpdated += OnPropertyUpdated;

            FillUi();
            
            // Set and calibrate are enabled separately here, each driven by its own textbox.
            EnableButtons(false, button_set);
            EnableButtons(false, button_calibrate);

            textbox_value.Visibility = button_set.Visibility = this.Data.Writable || ServerMode ? Visibility.Visible : Visibility.Collapsed;
            button_stop.Visibility = (this.Data.Writable && this.Data.Stoppable) ? Visibility.Visible : Visibility.Collapsed;
            // Stop requires both Writable and Stoppable and is not forced visible in server mode.
            textbox_calibration_value.Visibility = button_calibrate.Visibility = this.Data.Calibratable || ServerMode ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Event triggered when the property is updated, updating the UI but only from the UI thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPropertyUpdated(object sender, EventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(() => OnPropertyUpdated(sender, e));
                return;
            }

            FillUi();
        }

        /// <summary>
        /// Enable/disable the specified button
        /// </summary>
        /// <param name="enable"></param>
        private void EnableButtons(bool enable, Button button)
        {
            if (ServerMode)
            {
                enable = true;
            }

            button.IsEnabled = enable;
        }

        /// <summary>
        /// Defines if the string can be converted into a valid value
        /// </summary>
        /// <param name="text"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsValidValue(string text, out double value)
        {
            // StringToDouble signals unparsable text with NaN, which is the only invalid case
            // checked here.
            value = UsisConvert.StringToDouble(text);
            if (double.IsNaN(value))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Defines if the specified value is out of range compared to the value specification
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsOutOfRange(double value)
        {
            // Both bounds are inclusive: a value equal to Min or Max is in range.
            return value > Data.Max || value < Data.Min ? true : false;
        }

        /// <summary>
        /// Check the validity of the text value and enable/disable set/calibration buttons depending on value specification
        /// </summary>
        /// <param name="textbox"></param>
        /// <param name="label"></param>
        /// <param name="button"></param>
        private void ManageTextboxChangedValue(TextBox textbox, Label label, Button button)
        {
            double value;
            if (!IsValidValue(textbox.Text, out value))
            {
                // Empty text, a lone "-" or a single space are treated as input in progress: the
                // button is disabled but the box is not highlighted.
                bool text_not_empty = (textbox.Text.Length > 0 && textbox.Text != "-" && textbox.Text != " ");
                textbox.Background = text_not_empty ? Brushes.LightCoral : _backgroundBrush;
                EnableButtons(false, button);
                return;
            }

            // Text comparison, not numeric: "5.0" differs from the label "5" and enables the
            // button even though the value is equal.
            bool is_same_value = (textbox.Text.CompareTo(label.Content as string) == 0);
            EnableButtons(!is_same_value, button);

            // An out-of-range value is highlighted but still leaves the button enabled, so it can
            // still be sent.
            bool out_of_range = IsOutOfRange(value);
            textbox.Background = out_of_range ? Brushes.LightCoral : _backgroundBrush;
        }

        /// <summary>
        /// Manages the text change on text-box 0 which is the UI value of the device target
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textbox_value_TextChanged(object sender, TextChangedEventArgs e)
        {
            ManageTextboxChangedValue(textbox_value, label_value, button_set);
        }

        /// <summary>
        /// Manages the "set" click by sending the adequate command
        /// </summary>
        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            // The order value is formatted with the invariant culture so the decimal separator is
            // always "." whatever the operator locale.
            double value = UsisConvert.StringToDouble(textbox_value.Text);
            USIS_Value data = this.Data.Clone() as USIS_Value;
            data.Value = value;

            TargetParameterChanged?.Invoke(this, data);

            OrderRequest?.Invoke(this, USIS_OrderMessage.Create(EUSIS_Command.Set
                                                                , this.Data.UsisName
                                                                , EUSIS_Attribute.Value
                                                                , value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Manages the "calibration" click by sending the adequate command
        /// </summary>
        private void button_calibrate_Click(object sender, RoutedEventArgs e)
        {
            // The calibration text is reparsed and formatted with the invariant culture, as for
            // "set".
            string val = UsisConvert.StringToDouble(this.textbox_calibration_value.Text).ToString(System.Globalization.CultureInfo.InvariantCulture);
            OrderRequest?.Invoke(this, USIS_OrderMessage.Create(EUSIS_Command.Calib
                                                                , this.Data.UsisName
                                                                , EUSIS_Attribute.Value
                                                                , val));
        }

        /// <summary>
        /// Manages the text change on text-box calibration value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textbox_calibration_value_TextChanged(object sender, TextChangedEventArgs e)
        {
            ManageTextboxChangedValue(textbox_calibration_value, label_value, button_calibrate);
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
            USIS_Value data = target_data as USIS_Value;
            if (data == null)
            {
                return;
            }
            // Uses the same "0.###" format as the label so that the set-button comparison against
            // the label matches when the target equals the device value.
            if (this.textbox_value.Text != data.Value.ToString("0.###"))
            {
                this.textbox_value.Text = data.Value.ToString("0.###");
            }
        }
    }
}
