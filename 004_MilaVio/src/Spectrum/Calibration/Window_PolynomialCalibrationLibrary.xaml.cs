/*
 * Edits a working copy of the shared polynomial library. The constructor's Reset deep-copies every
 * entry of PolynomialDictionary.INSTANCE into Library, and Init rebuilds the list view from that
 * copy. Selecting a row loads a cloned coefficient array into the coefficient editor. Set, Remove
 * and Import change only the copy; OK replaces the shared instance's entries with clones of the
 * copy and saves it, while Cancel leaves the shared instance untouched. The Set button turns light
 * coral after SetNewPolynomial or a key release in the name box, and returns to the OK button's
 * background once Set stores the entry.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Resources.Localization;
using MilaVio.Observation.Process.Step.CalibX;

namespace MilaVio.Spectrum.Calibration
{
    /// <summary>
    /// Interaction logic for Window_PolynomialCalibrationLibrary.xaml
    /// </summary>
    public partial class Window_PolynomialCalibrationLibrary : Window
    {
        /// <summary>
        /// Row model for the list view, where A0 to A4 expose the formatted coefficients of degrees
        /// 0 to 4.
        /// </summary>
        class ui_list_item
        {
            public string Name { get; set; }
            public double[] PolynomialCoefficient { get; set; }

            public string PolynomialString { get { return RallazoConvert.PolynomialCoefficientsToString(PolynomialCoefficient, 4, PolynomialCoefficient.Length); } }
            public string A0 { get { return A(0); } }
            public string A1 { get { return A(1); } }
            public string A2 { get { return A(2); } }
            public string A3 { get { return A(3); } }
            public string A4 { get { return A(4); } }

            /// <summary>
            /// Returns an empty string when the polynomial has no term of that degree. Above 100000
            /// the format is scientific with four decimals, e.g. 250000 gives "2.5000E+005".
            /// Strictly between -1 and 1 it uses three significant digits, e.g. 0.0012345 gives
            /// "0.00123". Otherwise it shows up to two decimals, e.g. 12.5 gives "12.5" and -200000
            /// gives "-200000".
            /// </summary>
            public string A(int degree)
            {
                if (degree >= PolynomialCoefficient.Length)
                {
                    return "";
                }

                string result;
                if (PolynomialCoefficient[degree] > 100000)
                {
                    result = PolynomialCoefficient[degree].ToString("E4");
                }
                else if (PolynomialCoefficient[degree] < 1 && PolynomialCoefficient[degree] > -1)
                {
                    result = PolynomialCoefficient[degree].ToString("g3");
                }
                else
                {
                    result = PolynomialCoefficient[degree].ToString(".##");
                }

                return result;
            }
        }
        /// <summary>
        /// Working copy edited by this window; its contents reach PolynomialDictionary.INSTANCE
        /// only in Button_ok_Click.
        /// </summary>
        private PolynomialDictionary Library = new PolynomialDictionary();

        /// <summary>
        /// Constructor.
        /// </summary>
        public Window_PolynomialCalibrationLibrary()
        {
            InitializeComponent();

            LoadStrings();
            Reset();
        }


        /// <summary>
        /// Loads the strings.
        /// </summary>
        private void LoadStrings()
        {
            this.Title = RallazoStrings.PolynomialLibrary_Title; // "Polynomial Library";
            this.listview_name.Header = RallazoStrings.UCSpectro_name; // "Name";
            this.label_name.Content = RallazoStrings.UCSpectro_name; // "Name";
            this.label_polynomial.Content = RallazoStrings.Polynomial; // "Polynomial";
            this.button_remove.Content = RallazoStrings.UCSession_observationRemove; // "Remove";
            this.button_set.Content = RallazoStrings.Set_Affect; // "Set";

            this.button_ok.Content = RallazoStrings.WndSeqEditor_Ok; // "OK";
            this.button_cancel.Content = RallazoStrings.Win_Wavelength_buttonCancel; // "Cancel";
            this.button_export.Content = RallazoStrings.LinesEditor_Export; // "Export...";
            this.button_import.Content = RallazoStrings.LinesEditor_Import; // "Import...";
        }


        /// <summary>
        /// Sets the new polynomial.
        /// </summary>
        /// <param name="coefficients">The coefficients.</param>
        /// <param name="name">The name.</param>
        public void SetNewPolynomial(double[] coefficients, double rms, string name = "")
        {
            // An empty name falls back to the localized default name for a new polynomial.
            if (name.Length == 0)
            {
                name = RallazoStrings.NewPolynomial;
            }

            this.uc_coefs.SetSource(coefficients, rms);
            this.textbox_name.Text = name;
            // Coral marks the shown polynomial as not yet stored in the library; Set clears the
            // mark.
            this.button_set.Background = Brushes.LightCoral;
        }


        /// <summary>
        /// Resets this instance.
        /// </summary>
        private void Reset()
        {
            // Each array is cloned so that edits made here cannot alter the shared instance's
            // arrays before OK.
            this.Library.Clear();
            foreach (string key in PolynomialDictionary.INSTANCE.Keys)
            {
                this.Library.Add(key, PolynomialDictionary.INSTANCE[key].Clone() as double[]);
            }

            this.Init();
        }


        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Init()
        {
            // Rebuilds all rows from Library, so any selection is lost; button_set_Click restores
            // it through Select.
            this.listview_library.Items.Clear();
            foreach (string name in Library.Keys)
            {
                ui_list_item newItem = new ui_list_item() { Name = name, PolynomialCoefficient = Library[name] };
                this.listview_library.Items.Add(newItem);
            }
        }


        /// <summary>
        /// Sets the selected item to specific name.
        /// </summary>
        /// <param name="name">The name.</param>
        public void Select(string name)
        {
            // Selects the row whose name matches exactly; with no match the current selection is
            // kept.
            foreach (ui_list_item item in this.listview_library.Items)
            {
                if (item.Name == name)
                {
                    this.listview_library.SelectedItem = item;
                }
            }
        }


        #region *** Control Events ***


        /// <summary>
        /// Handles the SelectionChanged event of the listview_library control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void listview_library_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ui_list_item item = this.listview_library.SelectedItem as ui_list_item;
            if (item == null)
            {
                return;
            }

            this.textbox_name.Text = item.Name;
            // A clone is handed to the editor so that changing coefficients does not touch the
            // stored array until Set is clicked.
            this.uc_coefs.SetSource(item.PolynomialCoefficient.Clone() as double[], -1);
        }


        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            // Stores the editor's coefficients under the typed name. The list is then rebuilt and
            // that entry reselected so the user sees the stored result.
            Library.Set(this.textbox_name.Text, this.uc_coefs.Coefs);
            this.Init();
            this.Select(this.textbox_name.Text);

            this.button_set.Background = this.button_ok.Background;
            this.button_ok.IsEnabled = true;
        }


        private void button_remove_Click(object sender, RoutedEventArgs e)
        {
            if (this.listview_library.SelectedItems.Count == 0)
            {
                return;
            }

            // Only an explicit No cancels the removal.
            MessageBoxResult result = MessageBox.Show(RallazoStrings.UCSessionContext_confirmation, // "Confirm the removal of the selected item(s)?"
                RallazoStrings.Warning, // "Warning"
                MessageBoxButton.YesNo);
            if (result == MessageBoxResult.No)
            {
                return;
            }

            // Removing from Library while iterating SelectedItems works because the rows
            // themselves are only rebuilt afterwards by Init.
            foreach (ui_list_item selected in this.listview_library.SelectedItems)
            {
                Library.Remove(selected.Name);
            }
            this.Init();
        }


        private void Button_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;

            // The shared instance is cleared and refilled, so entries removed in this window
            // disappear there too. Arrays are cloned again so the shared instance does not share
            // arrays with this window's copy.
            PolynomialDictionary.INSTANCE.Clear();
            foreach (string key in this.Library.Keys)
            {
                PolynomialDictionary.INSTANCE.Add(key, Library[key].Clone() as double[]);
            }

            PolynomialDictionary.INSTANCE.Save();
        }


        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }


        private void button_export_Click(object sender, RoutedEventArgs e)
        {
            FileInfo targetFile;
            // Exports the working copy, including changes not yet confirmed with OK.
            if (!RallazoFileDlg.ShowDialog(false, // isRead
                RallazoFileDlg.Filter_CSV, // "CSV|*.csv"
                true, // checkFileExists
                RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + "Polynomial library.csv", // targetFileName
                out targetFile)) // targetFile
            {
                return;
            }

            this.Library.RecordCsv(targetFile.FullName);
        }


        private void button_import_Click(object sender, RoutedEventArgs e)
        {
            FileInfo sourceFile;
            if (!RallazoFileDlg.ShowDialog(true, // isRead
                RallazoFileDlg.Filter_CSV, // "CSV|*.csv"
                true, // checkFileExists
                RallazoRunningContext.Instance.Session.Folder.FullName, // targetFileName
                out sourceFile)) // targetFile
            {
                return;
            }

            // The CSV is loaded into a separate dictionary and merged into the working copy only.
            // The shared library changes only if OK is clicked later.
            PolynomialDictionary polyBox = new PolynomialDictionary();
            polyBox.LoadCsv(sourceFile.FullName);
            this.Library.Merge(polyBox);
            this.Init();
        }


        /// <summary>
        /// Any key release in the name box marks the entry as unsaved.
        /// </summary>
        private void textbox_name_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            this.button_set.Background = Brushes.LightCoral;
        }


        #endregion
    }
}
