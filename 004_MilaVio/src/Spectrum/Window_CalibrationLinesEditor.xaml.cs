/*
 * Dialog that edits a working copy of the reference lines set used by an observation's calibration
 * process. SetContext must be called before the window loads: it stores the observation,
 * duplicates its current set and fills the combobox. Item 0 of the combobox stands for the working
 * copy, and the later items stand for the sets stored in AutoCalibrationParams.INSTANCE. Add,
 * Remove, Load, Reload and Change only alter or replace the working copy, and Refresh redraws the
 * list from it. OK writes the copy into the process parameters that match the process type and
 * saves the observation; Cancel discards it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Observation;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;

namespace MilaVio.Spectrum
{
    /// <summary>
    /// Editor of the calibration lines of an observation
    /// </summary>
    public partial class Window_CalibrationLinesEditor : Window
    {
        private RallazoObservation Observation;
        private Brush m_default_brush_button_background;
        /// <summary>
        /// The set being edited; it starts empty and SetContext replaces it with a copy of the
        /// observation's set.
        /// </summary>
        private LinesSet LineSetObservation = new LinesSet();

        public Window_CalibrationLinesEditor()
        {
            InitializeComponent();
            // Saved so that ManageButtonChangeActivation can restore the button's look after
            // highlighting it.
            m_default_brush_button_background = button_change.Background;
            LoadStrings();
        }
        private void LoadStrings()
        {
            Title = RallazoStrings.LinesEditor_Title;
            button_reload.Content = RallazoStrings.LinesEditor_Reload;
            button_load.Content = RallazoStrings.LinesEditor_Load;
            button_save.Content = RallazoStrings.LinesEditor_Save;
            button_set_default.Content = RallazoStrings.LinesEditor_Default;
            button_add.Content = RallazoStrings.LinesEditor_Add;
            button_remove.Content = RallazoStrings.LinesEditor_Remove;
        }
        /// <summary>
        /// Builds the label of combobox item 0 from the stored observation and the working set, for
        /// example "Obs1:Balmer" before TxtToLabel is applied.
        /// </summary>
        private string GetLineSetObservationName(RallazoObservation observation)
        {
            return RallazoUiTools.TxtToLabel(this.Observation.Name + ":" + LineSetObservation.Name);
        }
        public void SetContext(RallazoObservation observation)
        {
            this.Observation = observation;
            label_observation_name.Content = this.Observation.Name;
            // A duplicate is edited so that the process parameters change only when OK assigns the
            // copy back.
            LineSetObservation = GetObservationLinesSet().Duplicate();
            button_set_default.Content = RallazoStrings.LinesEditor_Default + " (" + this.Observation.Process.ProcessIdentifier.ToString() + ")";

            combobox_change_lines.Items.Clear();
            // Item 0 must be the working copy, because Refresh rewrites it and
            // ManageButtonChangeActivation treats any index above 0 as a different stored set.
            int index = combobox_change_lines.Items.Add(new ComboBoxItem()
            {
                DataContext = LineSetObservation,
                Content = GetLineSetObservationName(this.Observation)
            });
            combobox_change_lines.SelectedIndex = index;
            foreach (string name in AutoCalibrationParams.INSTANCE.Keys)
            {
                LinesSet lines_set = AutoCalibrationParams.INSTANCE[name];
                combobox_change_lines.Items.Add(new ComboBoxItem()
                {
                    DataContext = lines_set,
                    Content = name
                });
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }
        private void Radiobutton_click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }
        private void Refresh()
        {
            // Nothing is shown until SetContext has supplied an observation.
            if (this.Observation == null)
            {
                return;
            }
            // Item 0 is rebound on every refresh because Reload, Load and Change replace
            // LineSetObservation with a new object.
            ComboBoxItem item = combobox_change_lines.Items[0] as ComboBoxItem;
            item.DataContext = LineSetObservation;
            item.Content = GetLineSetObservationName(this.Observation);

            listbox_lines.Items.Clear();
            foreach (double line in LineSetObservation.Lines)
            {
                listbox_lines.Items.Add(line);
            }
        }
        private LinesSet GetObservationLinesSet()
        {
            LinesSet lines_set = null;
            // Alpy types read the lines from the automatic X calibration parameters, and echelle
            // types read them from the calibration detection step. Any other type, or parameters
            // of an unexpected class, yields null.
            switch (this.Observation.Process.ProcessIdentifier.Type)
            {
                case ERallazoProcessType.alpy:
                case ERallazoProcessType.alpyAuto:
                    lines_set = ((this.Observation.Process.Params as ProcessParams_Alpy)?.CalibrationX.MethodParams as ProcessStepParams_CalibX_Alpy_Auto)?.ReferencesLines;
                    break;
                case ERallazoProcessType.echelle:
                case ERallazoProcessType.echelleAuto:
                    lines_set = (this.Observation.Process.Params as ProcessParams_Echelle)?.CalibrationDetection.ReferencesLines;
                    break;
            }
            return lines_set;
        }
        private void Textbox_new_line_TextChanged(object sender, TextChangedEventArgs e)
        {
            double value;
            // Add is enabled only while the text parses as a number.
            if (RallazoConvert.TryParse(textbox_new_line.Text, out value))
            {
                button_add.IsEnabled = true;
                return;
            }
            button_add.IsEnabled = false;
        }
        private void Button_add_Click(object sender, RoutedEventArgs e)
        {
            double value;
            if (!RallazoConvert.TryParse(textbox_new_line.Text, out value))
            {
                return;
            }
            List<double> lines = LineSetObservation.Lines.ToList();
            // An exact duplicate is ignored; otherwise the list is kept sorted, so adding 5000 to
            // {4000, 6000} gives {4000, 5000, 6000}.
            if (!lines.Contains(value))
            {
                lines.Add(value);
                lines.Sort();
                LineSetObservation.Lines = lines.ToArray();
                Refresh();
            }
        }
        private void Button_remove_Click(object sender, RoutedEventArgs e)
        {
            List<double> lines = LineSetObservation.Lines.ToList();
            // Each selected value removes one matching entry from a copy of the array; the result
            // is sorted and stored back as a new array.
            foreach (double line in listbox_lines.SelectedItems)
            {
                lines.Remove(line);
            }
            lines.Sort();
            LineSetObservation.Lines = lines.ToArray();
            Refresh();
        }
        private void Button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        private void Button_ok_Click(object sender, RoutedEventArgs e)
        {
            if (this.Observation == null)
            {
                return;
            }
            // The working copy itself, not a duplicate, becomes the process's reference lines
            // before the observation is saved; setting DialogResult closes the dialog.
            switch (this.Observation.Process.ProcessIdentifier.Type)
            {
                case ERallazoProcessType.alpy:
                case ERallazoProcessType.alpyAuto:
                    ((ProcessStepParams_CalibX_Alpy_Auto)((ProcessParams_Alpy)this.Observation.Process.Params).CalibrationX.MethodParams).ReferencesLines = LineSetObservation;
                    break;
                case ERallazoProcessType.echelle:
                case ERallazoProcessType.echelleAuto:
                    ((ProcessParams_Echelle)this.Observation.Process.Params).CalibrationDetection.ReferencesLines = LineSetObservation;
                    break;
            }
            this.Observation.Save();
            DialogResult = true;
        }
        private void Button_reload_Click(object sender, RoutedEventArgs e)
        {
            // Discards all edits by taking a fresh copy of the lines currently held in the process
            // parameters.
            LineSetObservation = GetObservationLinesSet().Duplicate();
            Refresh();
        }
        private void Button_load_Click(object sender, RoutedEventArgs e)
        {
            FileInfo file;
            if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_TXT, true, RallazoRunningContext.Instance.Session.Folder.FullName, out file))
            {
                return;
            }
            // The file is read into a new copy. If the file yields no lines, the copy keeps the
            // previous lines, although its name may already have been taken from the file.
            LineSetObservation = LineSetObservation.Duplicate();
            LineSetObservation.LoadTxt(file.FullName);
            Refresh();
        }
        private void Button_save_Click(object sender, RoutedEventArgs e)
        {
            FileInfo file;
            // Proposes "<observation name> calibration lines.txt" in the session folder, and the
            // save overwrites any existing file.
            if (!RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_TXT, true, RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + string.Format(this.Observation.Name + " calibration lines.txt"), out file))
            {
                return;
            }
            LineSetObservation.RecordTxt(file.FullName, true);
        }
        private void Button_set_default_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(RallazoStrings.LinesEditor_ConfirmationDefault, RallazoStrings.UCSessionContext_confirmation, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }
            // The set stored as the default is the one currently in the process parameters, not
            // the edited copy. It replaces any stored set of the same name, and the store is then
            // saved.
            LinesSet lines_set = GetObservationLinesSet();
            if (!AutoCalibrationParams.INSTANCE.ContainsKey(lines_set.Name))
            {
                AutoCalibrationParams.INSTANCE.Add(lines_set.Name, lines_set);
            }
            else
            {
                AutoCalibrationParams.INSTANCE[lines_set.Name] = lines_set;
            }
            AutoCalibrationParams.INSTANCE.Save();

            // The edited copy also becomes the echelle calibration detection default, but only
            // when the process inventory holds this process and its default parameters have key -1
            // with an eShel calibration detection entry. If any of these is missing, the method
            // ends silently.
            if (!RallazoRunningContext.Instance.ProcessInventory.ContainsKey(this.Observation.Process.ProcessIdentifier))
            {
                return;
            }
            ProcessStepParamsOrderDictionary default_params = RallazoRunningContext.Instance.ProcessInventory[this.Observation.Process.ProcessIdentifier].Definition.ProcessStepDefaultParams;
            if (!default_params.ContainsKey(-1))
            {
                return;
            }
            if (!default_params[-1].ContainsKey(ERallazoProcessStep.echelleCalibDetection))
            {
                return;
            }
            ProcessStepParams_CalibrationDetection_eShel calib_params = default_params[-1][ERallazoProcessStep.echelleCalibDetection] as ProcessStepParams_CalibrationDetection_eShel;
            if (calib_params == null)
            {
                return;
            }
            calib_params.ReferencesLines = LineSetObservation.Duplicate();
            RallazoRunningContext.Instance.ProcessInventory.WriteProcessFile();
        }
        private void Combobox_change_lines_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ManageButtonChangeActivation();
        }
        private void ManageButtonChangeActivation()
        {
            // When a stored set other than the working copy is selected, the Change button is
            // highlighted; the button stays enabled in both cases.
            if (combobox_change_lines.SelectedIndex > 0)
            {
                button_change.Background = Brushes.LightCoral;
                button_change.IsEnabled = true;
                return;
            }
            button_change.Background = m_default_brush_button_background;
            button_change.IsEnabled = true;
        }
        private void Button_change_Click(object sender, RoutedEventArgs e)
        {
            ComboBoxItem item = combobox_change_lines.SelectedItem as ComboBoxItem;
            if (item == null)
            {
                return;
            }
            // Takes a copy of the stored set, so later add or remove leaves the stored set unchanged.
            LineSetObservation = (item.DataContext as LinesSet).Duplicate();
            // Selecting item 0 again and refreshing rebinds that item to the new copy and removes
            // the highlight.
            combobox_change_lines.SelectedIndex = 0;
            ManageButtonChangeActivation();
            Refresh();
        }
    }
}
