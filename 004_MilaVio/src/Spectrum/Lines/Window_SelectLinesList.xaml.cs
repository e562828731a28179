/*
 * Lets the user pick one stored lines set of a given process type from
 * AutoCalibrationParams.INSTANCE. SetContext fills the list and selects the first entry. The
 * selection handler puts the chosen entry into the public LinesSet field, which the caller reads
 * after a true DialogResult. Enter confirms and Escape cancels.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MilaVio.Observation.Process;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Spectrum.Lines
{
    /// <summary>
    /// Interaction logic for Window_SelectLinesList.xaml
    /// </summary>
    public partial class Window_SelectLinesList : Window
    {
        /// <summary>
        /// Holds the stored instance itself, not a copy.
        /// </summary>
        public LinesSet LinesSet = new LinesSet();

        private ERallazoProcessType ProcessType = (ERallazoProcessType)new RallazoProcessType();

        public Window_SelectLinesList()
        {
            InitializeComponent();
            this.Title = RallazoStrings.Windows_SelectLinesList_Title;
            this.button_select.Content = RallazoStrings.WndSeqSelector_buttonSelect;
            this.button_cancel.Content = RallazoStrings.WndSeqSelector_buttonCancel;
        }

        public void SetContext(ERallazoProcessType process_type)
        {
            this.ProcessType = process_type;
            this.listbox_lines_set.Items.Clear();
            foreach (string _list_name in AutoCalibrationParams.INSTANCE.Keys)
            {
                LinesSet _lines_set = AutoCalibrationParams.INSTANCE[_list_name];

                if (_lines_set.Instrument != (RallazoEnum<ERallazoProcessType>)process_type) continue;

                this.listbox_lines_set.Items.Add(
                        new ListBoxItem() { DataContext = _lines_set, Content = _list_name }
                    );
            }

            // Selecting the first row by default sets LinesSet without a click; with no matching
            // entries nothing is selected and LinesSet keeps its previous value.
            if (this.listbox_lines_set.Items.Count > 0)
                this.listbox_lines_set.SelectedIndex = 0;
        }

        private void listbox_lines_set_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips selection events raised while the window is still being initialized.
            if (!this.IsInitialized) return;

            if (listbox_lines_set.SelectedItem != null)
                this.LinesSet = (listbox_lines_set.SelectedItem as ListBoxItem).DataContext as LinesSet;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return: button_select_Click(sender, e); break;
                case Key.Escape: DialogResult = false; break;
            }
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void button_select_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window; the caller then reads LinesSet.
            DialogResult = true;
        }
    }
}
