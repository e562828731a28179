/*
 * Asks for the name of a new lines list and reports it through LIST_NAME, refusing names already
 * in use. SetContext prefills the box with the process type, which runs the TextChanged check.
 * Every edit copies the text to LIST_NAME and disables Create when any set in
 * AutoCalibrationParams already has that Name. Create or Return close with true, Escape with
 * false, and the caller then reads LIST_NAME.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MilaVio.Common.Tools;
using MilaVio.Observation.Process;
using MilaVio.Resources.Localization;

namespace MilaVio.Spectrum
{
    /// <summary>
    /// Logique d'interaction pour Window_CreateLinesList.xaml
    /// </summary>
    public partial class Window_CreateLinesList : Window
    {
        /// <summary>
        /// Updated on each edit even when the name is a duplicate, so its value is meaningful only
        /// after a true dialog result.
        /// </summary>
        public string LIST_NAME = "";

        public Window_CreateLinesList()
        {
            InitializeComponent();
            Title = RallazoStrings.Windows_AssignLinesList_Title;
            this.label_list_name.Content = RallazoStrings.WinNewObserver_name;
            this.button_create.Content = RallazoStrings.WinNewObserver_create;
        }

        public void SetContext(RallazoProcessId process_id, LinesSet source_lines_set)
        {
            this.textbox_create_name.Text = process_id.Type.ToString();
        }

        private void button_create_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void textbox_create_name_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsInitialized) return;

            LIST_NAME = this.textbox_create_name.Text;

            // Compares against each set's Name, not its dictionary key, with an exact
            // case-sensitive match, so "Main" and "main" count as different.
            foreach (string key in AutoCalibrationParams.INSTANCE.Keys)
            {
                LinesSet linesSet = AutoCalibrationParams.INSTANCE[key];
                if (LIST_NAME == linesSet.Name)
                {
                    this.button_create.IsEnabled = false;
                    return;
                }
            }

            this.button_create.IsEnabled = true;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    // Return accepts only while Create is enabled.
                    if (this.button_create.IsEnabled)
                        button_create_Click(sender, e);
                    break;
                case Key.Escape:
                    DialogResult = false;
                    break;
            }
        }
    }
}
