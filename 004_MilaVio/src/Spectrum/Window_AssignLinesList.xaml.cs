/*
 * Lets the user pick, create or overwrite a named lines set for the current instrument in the
 * shared AutoCalibrationParams store, calling Save after each change. SetContext fills the list
 * with the sets whose Instrument matches the process type and selects the one named like the
 * source set; selecting an item makes it the SourceLinesSet. Create asks Window_CreateLinesList
 * for a name, stores a renamed Duplicate of the current set and rebuilds the list. Update writes
 * the current set back under its Name and closes with a true result; Return triggers Update and
 * Escape closes with false.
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
    /// Logique d'interaction pour Window_AssignLineslist.xaml
    /// </summary>
    public partial class Window_AssignLinesList : Window
    {
        /// <summary>
        /// Starts as the set passed to SetContext and is replaced by whichever list entry the user
        /// selects.
        /// </summary>
        private LinesSet SourceLinesSet = new LinesSet();
        RallazoProcessId SourceProcessId = new RallazoProcessId();

        public Window_AssignLinesList()
        {
            InitializeComponent();
            Title = RallazoStrings.Windows_AssignLinesList_Title;
            button_create.Content = RallazoStrings.Windows_AssignLinesList_CreateNewList;
            button_update.Content = RallazoStrings.Windows_AssignLinesList_Update;
            button_delete.Content = RallazoStrings.WndSeqsEditor_Delete;
        }

        public void SetContext(RallazoProcessId process_id, LinesSet source_lines_set)
        {
            SourceLinesSet = source_lines_set;
            SourceProcessId = process_id;

            listbox_lines_set.Items.Clear();

            foreach (string key in AutoCalibrationParams.INSTANCE.Keys)
            {
                LinesSet linesSet = AutoCalibrationParams.INSTANCE[key];
                if (linesSet.Instrument != process_id.Type) continue;

                // The key is what the list displays, while the LinesSet travels in DataContext for
                // the selection handler to read back.
                int idx = listbox_lines_set.Items.Add(
                    new ListBoxItem
                    {
                        DataContext = linesSet,
                        Content = key,
                    }
                );

                // Every entry whose Name matches sets the selection, so with duplicate names the
                // last match wins; the resulting SelectionChanged makes SourceLinesSet point at
                // the stored entry.
                if (SourceLinesSet.Name == linesSet.Name)
                {
                    listbox_lines_set.SelectedIndex = idx;
                }
            }
        }

        private void button_create_Click(object sender, RoutedEventArgs e)
        {
            Window_CreateLinesList wnd_create = new Window_CreateLinesList();
            wnd_create.SetContext(SourceProcessId, SourceLinesSet);
            // Puts the dialog's top-left corner at the centre of this window.
            wnd_create.Top = Top + Height / 2.0;
            wnd_create.Left = Left + Width / 2.0;

            // ShowDialog returns a nullable bool; Escape in the dialog gives false, and then
            // nothing is created.
            if (!(bool)wnd_create.ShowDialog())
            {
                return;
            }

            string key = wnd_create.LIST_NAME;

            // A name already used as a key leaves the store untouched and shows no message.
            if (AutoCalibrationParams.INSTANCE.ContainsKey(key))
            {
                return;
            }
            LinesSet linesSet = SourceLinesSet.Duplicate();
            linesSet.Name = key;

            AutoCalibrationParams.INSTANCE.Add(key, linesSet);
            // The list is rebuilt before saving, and the rebuild reselects the entry named like
            // SourceLinesSet rather than the new one.
            SetContext(SourceProcessId, SourceLinesSet);
            AutoCalibrationParams.INSTANCE.Save();
        }

        private void button_update_Click(object sender, RoutedEventArgs e)
        {
            LinesSet linesSet = SourceLinesSet;

            // The set's Name serves as the key, so an existing entry with that name is overwritten
            // in place.
            if (!AutoCalibrationParams.INSTANCE.ContainsKey(linesSet.Name))
            {
                AutoCalibrationParams.INSTANCE.Add(linesSet.Name, linesSet);
            }
            else
            {
                AutoCalibrationParams.INSTANCE[linesSet.Name] = linesSet;
            }

            AutoCalibrationParams.INSTANCE.Save();

            DialogResult = true;
        }

        private void listbox_lines_set_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsInitialized) return;

            if (listbox_lines_set.SelectedItem != null)
            {
                SourceLinesSet = (listbox_lines_set.SelectedItem as ListBoxItem).DataContext as LinesSet;
            }
        }

        private void button_delete_Click(object sender, RoutedEventArgs e)
        {
            if (listbox_lines_set.SelectedItem != null)
            {
                SourceLinesSet = (listbox_lines_set.SelectedItem as ListBoxItem).DataContext as LinesSet;
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    button_update_Click(sender, e);
                    break;
                case Key.Escape:
                    DialogResult = false;
                    break;
            }
        }
    }
}
