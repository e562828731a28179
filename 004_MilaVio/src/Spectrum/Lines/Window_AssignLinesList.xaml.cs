/*
 * Lets the user store a lines set under a named entry of the shared AutoCalibrationParams.INSTANCE
 * dictionary, limited to one process type. SetContext fills the list box and must run before the
 * window is shown. Choosing a row sets UiLinesSet through the selection handler. Create copies the
 * source set under a new name, Update overwrites the selected entry with a copy of the source set
 * and closes the dialog, and Delete removes the selected entry. Each of these changes saves the
 * dictionary.
 */
using System.Windows.Controls;
using System.Windows.Input;

using MilaVio.Observation.Process;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Spectrum.Lines
{
    /// <summary>
    /// Interaction logic for Window_AssignLinesList.xaml
    /// </summary>
    public partial class Window_AssignLinesList : System.Windows.Window
    {
        private ERallazoProcessType SourceProcessType;
        /// <summary>
        /// Set whose wavelengths are copied into stored entries; it is only duplicated and never
        /// stored itself.
        /// </summary>
        private LinesSet SourceLinesSet = new LinesSet();

        /// <summary>
        /// Stored entry chosen in the list box; its Name is the key that Update and Delete use.
        /// </summary>
        private LinesSet UiLinesSet = new LinesSet();

        public Window_AssignLinesList()
        {
            InitializeComponent();
            this.Title = RallazoStrings.Windows_AssignLinesList_Title;
            this.button_create.Content = RallazoStrings.Windows_AssignLinesList_CreateNewList;
            this.button_update.Content = RallazoStrings.Windows_AssignLinesList_Update;
            this.button_delete.Content = RallazoStrings.WndSeqsEditor_Delete;
        }

        public void SetContext(ERallazoProcessType process_type, LinesSet source_lines_set)
        {
            this.SourceLinesSet = source_lines_set;
            this.SourceProcessType = process_type;
            this.listbox_lines_set.Items.Clear();
            foreach (string _list_name in AutoCalibrationParams.INSTANCE.Keys)
            {
                LinesSet _lines_set = AutoCalibrationParams.INSTANCE[_list_name];
                // Only entries whose instrument matches the process type are listed.
                if (_lines_set.Instrument != (RallazoEnum<ERallazoProcessType>)process_type) continue;

                int _row = this.listbox_lines_set.Items.Add(
                    new ListBoxItem() { DataContext = _lines_set, Content = _list_name }
                );

                // Preselect the row whose name matches the source set, so Update targets that
                // entry by default.
                if (this.SourceLinesSet.Name == _lines_set.Name)
                    this.listbox_lines_set.SelectedIndex = _row;
            }
        }

        private void button_create_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Window_CreateLinesList _window = new Window_CreateLinesList();
            _window.SetContext(this.SourceProcessType, this.SourceLinesSet);
            // Places the child dialog's top-left corner at the centre of this window.
            _window.Top = this.Top + this.Height / 2;
            _window.Left = this.Left + this.Width / 2;
            if (_window.ShowDialog().Value != true) return;

            string _list_name = _window.LIST_NAME;

            // A name that is already in the dictionary is silently ignored, so an existing entry
            // is never overwritten here.
            if (AutoCalibrationParams.INSTANCE.ContainsKey(_list_name)) return;

            // Stores a copy, so later edits to the source set do not change the new entry.
            LinesSet _new_lines_set = this.SourceLinesSet.Duplicate();

            _new_lines_set.Name = _list_name;

            AutoCalibrationParams.INSTANCE.Add(_list_name, _new_lines_set);

            // Rebuilding the list shows the new entry; it is selected only if its name equals the
            // source set's name.
            SetContext(this.SourceProcessType, this.SourceLinesSet);

            AutoCalibrationParams.INSTANCE.Save();
        }

        private void button_update_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.listbox_lines_set.SelectedItem == null) return;
            string _list_name = this.UiLinesSet.Name; // fixed list name: cannot be changed here

            // The copy carries the source set's name, so the selected entry's name is set back
            // right after. For example, choosing entry "A" while editing set "B" stores B's lines
            // under key "A".
            this.UiLinesSet = SourceLinesSet.Duplicate();

            this.UiLinesSet.Name = _list_name; // set name again

            // Add covers a key that was removed after the list was filled; otherwise the entry is
            // replaced.
            if (!AutoCalibrationParams.INSTANCE.ContainsKey(this.UiLinesSet.Name))
                AutoCalibrationParams.INSTANCE.Add(this.UiLinesSet.Name, this.UiLinesSet);
            else
                AutoCalibrationParams.INSTANCE[this.UiLinesSet.Name] = this.UiLinesSet;

            AutoCalibrationParams.INSTANCE.Save();

            // Setting DialogResult closes the window.
            this.DialogResult = true;
        }

        private void listbox_lines_set_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips selection events raised while the window is still being initialized.
            if (!this.IsInitialized) return;

            if (listbox_lines_set.SelectedItem != null)
                this.UiLinesSet = (listbox_lines_set.SelectedItem as ListBoxItem).DataContext as LinesSet;
        }

        private void button_delete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // If the name is not a key, nothing is removed, but the list is still rebuilt.
            if (AutoCalibrationParams.INSTANCE.ContainsKey(this.UiLinesSet.Name))
            {
                AutoCalibrationParams.INSTANCE.Remove(this.UiLinesSet.Name);
                AutoCalibrationParams.INSTANCE.Save();
            }

            SetContext(this.SourceProcessType, this.SourceLinesSet);
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Enter acts as Update, and Escape closes without a result.
                case Key.Return: button_update_Click(sender, e); break;
                case Key.Escape: DialogResult = false; break;
            }
        }
    }
}
