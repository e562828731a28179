/*
 * Lets the user choose one stored lines set for the process's instrument and exposes it in the
 * public LinesSet field. SetContext lists only the AutoCalibrationParams entries whose Instrument
 * equals the process type, shown by key. It preselects the first entry, so LinesSet is filled
 * before any click. Select or Return close with true, Cancel or Escape with false.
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
    public partial class Window_SelectLinesList : Window
    {
        /// <summary>
        /// Stays this new empty LinesSet when no entry matches the instrument, and Return or Select
        /// still close with true in that case.
        /// </summary>
        public LinesSet LinesSet = new LinesSet();
        RallazoProcessId SourceProcessId = new RallazoProcessId();

        public Window_SelectLinesList()
        {
            InitializeComponent();
            Title = RallazoStrings.Windows_SelectLinesList_Title;
            button_select.Content = RallazoStrings.WndSeqSelector_buttonSelect;
            button_cancel.Content = RallazoStrings.WndSeqSelector_buttonCancel;
        }

        public void SetContext(RallazoProcessId process_id)
        {
            SourceProcessId = process_id;

            // Cleared first so that calling SetContext again does not append the same entries
            // twice.
            listbox_lines_set.Items.Clear();

            foreach (string key in AutoCalibrationParams.INSTANCE.Keys)
            {
                LinesSet linesSet = AutoCalibrationParams.INSTANCE[key];
                if (linesSet.Instrument != process_id.Type) continue;

                listbox_lines_set.Items.Add(
                    new ListBoxItem
                    {
                        DataContext = linesSet,
                        Content = key,
                    }
                );
            }

            if (listbox_lines_set.Items.Count > 0)
            {
                // Setting the index raises SelectionChanged, which copies the entry's DataContext
                // into LinesSet.
                listbox_lines_set.SelectedIndex = 0;
            }
        }

        private void listbox_lines_set_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsInitialized) return;

            if (listbox_lines_set.SelectedItem != null)
            {
                // Takes the object found in AutoCalibrationParams, since each item's DataContext
                // was set to the dictionary entry.
                LinesSet = (listbox_lines_set.SelectedItem as ListBoxItem).DataContext as LinesSet;
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    button_select_Click(sender, e);
                    break;
                case Key.Escape:
                    DialogResult = false;
                    break;
            }
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void button_select_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
