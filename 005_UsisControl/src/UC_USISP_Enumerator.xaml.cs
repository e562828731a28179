/*
 * Shows one enumerated property as a drop-down of its entries and a label with the entry the
 * source currently holds, and turns the user's pick into set or calibrate orders. SetSource binds
 * a property: it moves the update subscription to the new source, fills the drop-down in the
 * source's entry order, and hides the choosing controls unless the property is writable or the
 * control runs in server mode. Source updates refresh only the label, on the UI thread. Choosing a
 * different entry enables the buttons, and each click raises events carrying a clone set to the
 * chosen index.
 */
using System;
using System.Windows.Controls;
using USIS.Message;
using USIS.Property;
using USIS.Property.Base;

namespace UsisControl
{
    /// <summary>
    /// Logique d'interaction pour UC_USISP_Enumerator.xaml
    /// </summary>
    public partial class UC_USISP_Enumerator : UserControl, IUC_USISP
    {
        public event EventHandler<USIS_OrderMessage> OrderRequest;
        public event EventHandler<USIS_Property> TargetParameterChanged;
        /// <summary>
        /// Starts as an empty enumerator, so SetSource has an object to unsubscribe from the first
        /// time; SetSource sets it to null when given a property of another kind.
        /// </summary>
        private USIS_Enumerator Data { get; set; } = new USIS_Enumerator();
        public USIS_Property Property { get { return Data; } }

        /// <summary>
        /// When true, the drop-down and Set button stay visible even for a read-only property.
        /// </summary>
        private bool ServerMode = false;

        public UC_USISP_Enumerator(bool server_mode = false)
        {
            ServerMode = server_mode;
            InitializeComponent();
            button_set.Content = UsisControl.Resources.UsisControlResource.Set;
            button_calibrate.Content = UsisControl.Resources.UsisControlResource.Calibrate;
        }

        public void SetSource(USIS_Property data)
        {
            // Without this, a replaced property would keep refreshing this control's label.
            if(Data != null)
            {
                Data.DataUpdated -= OnSourceDataUpdated;
            }

            // A property that is not an enumerator leaves the control unbound and the old
            // drop-down items in place.
            Data = data as USIS_Enumerator;
            if(Data == null)
            {
                return;
            }

            Data.DataUpdated += OnSourceDataUpdated;

            combobox_selected.Items.Clear();
            foreach (var d in Data.Values)
            {
                // Items are added in the order of Values, so the drop-down's SelectedIndex is also
                // the entry's index in the source.
                combobox_selected.Items.Add(new ComboBoxItem() { Content = d.Name, ToolTip = d.Description, DataContext = d });
            }
            combobox_selected.SelectedIndex = Data.SelectedIndex;
            FillUi();
            // The buttons wait until the user picks an index that differs from the source's.
            EnableButtons(false);
            // E.g. a read-only property in a client control: the drop-down and Set button
            // collapse, while the Calibrate button keeps its layout visibility.
            combobox_selected.Visibility = button_set.Visibility = Data.Writable || ServerMode ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        private void FillUi()
        {
            if (Data == null)
            {
                return;
            }
            // The label follows the source's selection, not the drop-down's.
            label_value.Content = Data?.SelectedItem?.Name;
        }

        private void OnSourceDataUpdated(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // DataUpdated may be raised off the UI thread, so the call is queued to the
                // dispatcher and re-entered there.
                Dispatcher.InvokeAsync(() => { OnSourceDataUpdated(sender, e); });
                return;
            }
            FillUi();
        }

        private void combobox_selected_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking the source's own index again does not disable the buttons once enabled.
            if(Data.SelectedIndex != combobox_selected.SelectedIndex)
            {
                EnableButtons(true);
            }
        }

        private void EnableButtons(bool enable)
        {
            button_set.IsEnabled = button_calibrate.IsEnabled = enable;
        }

        private void button_set_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The chosen index is set on the clone, not on Data, and the order carries the clone's
            // Value attribute.
            var value = Data.Clone() as USIS_Enumerator;
            value.SelectedIndex = combobox_selected.SelectedIndex;
            // Listeners get the changed copy before the order itself is raised.
            TargetParameterChanged?.Invoke(this, value);
            // The Value attribute carries the selected entry; the same attribute is used for
            // calibration.
            OrderRequest?.Invoke(this, USIS_OrderMessage.Create(EUSIS_Command.Set, Data.UsisName, EUSIS_Attribute.Value, value.GetAttributeValue(EUSIS_Attribute.Value)));
        }

        private void button_calibrate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var value = Data.Clone() as USIS_Enumerator;
            value.SelectedIndex = combobox_selected.SelectedIndex;
            // Same order as Set but with the Calib command, and without a TargetParameterChanged
            // notification.
            OrderRequest?.Invoke(this, USIS_OrderMessage.Create(EUSIS_Command.Calib, Data.UsisName, EUSIS_Attribute.Value, value.GetAttributeValue(EUSIS_Attribute.Value)));
        }

        private void textbox_calibration_value_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        public void UpdateTargetParameters(USIS_Property target_data)
        {
            var target = target_data as USIS_Enumerator;
            if (target == null)
            {
                return;
            }

            // The index is assigned only when it differs, so SelectionChanged is raised only for a
            // real change, which then enables the buttons if it differs from the source.
            if (combobox_selected.SelectedIndex != target.SelectedIndex)
            {
                combobox_selected.SelectedIndex = target.SelectedIndex;
            }
        }

    }
}
