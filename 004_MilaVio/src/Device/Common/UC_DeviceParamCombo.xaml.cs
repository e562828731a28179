/*
 * Shows one device parameter as a labelled combo box with an optional check box, and reports user
 * changes through two events whose sender is the Source object. A caller fills it with SetSource,
 * either from a USIS_Enumerator, whose entry names become the items, or from any object with a
 * ready list of strings. SetTarget later moves the selection without rebuilding the items.
 * Selection changes are forwarded as SelectionChanged with the new index, and check box clicks as
 * SequenceDefineChanged with the checked state.
 */
using MilaVio.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using USIS.Property;

namespace MilaVio.Device.Common
{
    /// <summary>
    /// Interaction logic for UC_DeviceParamCombo.xaml
    /// </summary>
    public partial class UC_DeviceParamCombo : UserControl
    {

        public event EventHandler<int> SelectionChanged;
        public event EventHandler<bool> SequenceDefineChanged;


        /// <summary>
        /// Object handed back as the sender of both events; each call to SetSource replaces it.
        /// </summary>
        public object Source { get; set; }

        public int SelectedIndex
        {
            get
            {
                return combobox_value.SelectedIndex;
            }
        }
        public UC_DeviceParamCombo()
        {
            InitializeComponent();
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        public void SetStrings(string header, string unit)
        {
            label_header.Content = header;
            label_value_unit.Content = unit;
        }
        public bool DisplayDefineCheckBox
        {
            get
            {
                return checkbox_defined.Visibility != Visibility.Collapsed;
            }
            set
            {
                checkbox_defined.Visibility = checkbox_defined.Visibility = value ? Visibility.Visible : Visibility.Collapsed;

            }
        }
        /// <summary>
        /// Uses the enumerator's UiName as the header with an empty unit, and copies each entry's
        /// Name in order, so item i matches data.Values[i] and the enumerator's SelectedIndex can
        /// be used directly as the combo index.
        /// </summary>
        public void SetSource(USIS_Enumerator data)
        {
            SetStrings(data.UiName, "");

            List<String> lstValues = new List<string>(data.Values.Count);
            foreach (var enumItem in data.Values)
            {
                lstValues.Add(enumItem.Name);
            }
            SetSource(data, lstValues, data.SelectedIndex, data.IsDefinedInAcqusitionSequence);
        }


        public void SetTarget(USIS_Property data)
        {
            USIS_Enumerator dataEnum = data as USIS_Enumerator;
            combobox_value.SelectedIndex = dataEnum.SelectedIndex;
        }

        /// <summary>
        /// Clearing the items drops any selection, and an index below 0 or at or past the list
        /// count is ignored, which leaves nothing selected; e.g. three strings with selected_index
        /// 3 give no selection.
        /// </summary>
        public void SetSource(Object source, List<String> lst_data, int selected_index, bool is_defined)
        {
            Source = source;
            combobox_value.Items.Clear();
            foreach (string combostring in lst_data)
            {
                combobox_value.Items.Add(new ComboBoxItem() { Content = combostring, DataContext = combostring });
            }
            if (selected_index > -1 && selected_index < lst_data.Count)
                combobox_value.SelectedIndex = selected_index;

            checkbox_defined.IsChecked = is_defined;
        }

        /// <summary>
        /// Also runs when SetSource or SetTarget change the selection, so subscribers hear about
        /// loaded indexes as well as user picks.
        /// </summary>
        private void combobox_value_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(Source, combobox_value.SelectedIndex);

        }

        private void combobox_value_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private void checkbox_defined_Click(object sender, RoutedEventArgs e)
        {
            bool isDefined = checkbox_defined.IsChecked.Value;

            SequenceDefineChanged?.Invoke(Source, isDefined);
        }
    }
}
