/*
 * Dialog that asks for the name of a new lines list and returns it in LIST_NAME. The Create button
 * stays disabled while the name equals the Name of any set in AutoCalibrationParams.INSTANCE.
 */
using MilaVio.Resources.Localization;
using MilaVio.Observation.Process;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace MilaVio.Spectrum.Lines
{
    public partial class Window_CreateLinesList : Window
    {
        public string LIST_NAME = "";

        public Window_CreateLinesList()
        {
            InitializeComponent();

            this.Title = RallazoStrings.Windows_AssignLinesList_Title;
            label_list_name.Content = RallazoStrings.WinNewObserver_name;
            button_create.Content = RallazoStrings.WinNewObserver_create;
        }

        public void SetContext(ERallazoProcessType process_type, LinesSet source_lines_set)
        {
            // The name of the process type is offered as the starting name.
            textbox_create_name.Text = process_type.ToString();
        }

        private void button_create_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void textbox_create_name_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!this.IsInitialized)
                return;

            // LIST_NAME is updated before the check, so it holds the current text even when Create
            // is disabled. The comparison is exact and case-sensitive, and an empty name is
            // accepted unless some set has an empty Name.
            LIST_NAME = textbox_create_name.Text;
            foreach (string file in AutoCalibrationParams.INSTANCE.Keys)
            {
                var line_set = AutoCalibrationParams.INSTANCE[file];
                if (LIST_NAME == line_set.Name)
                {
                    button_create.IsEnabled = false;
                    return;
                }
            }

            button_create.IsEnabled = true;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return: if (button_create.IsEnabled) button_create_Click(sender, e); break;
                // Escape closes the dialog with false without going through a button handler.
                case Key.Escape: this.DialogResult = false; break;
            }
        }
    }
}
