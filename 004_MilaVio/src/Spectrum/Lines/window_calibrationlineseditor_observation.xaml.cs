/*
 * Dialog that edits the calibration reference lines of one observation. SetContext must be called
 * before the dialog is shown: it stores the observation and takes a duplicate of the lines set
 * found in the process parameters. Every add, remove, reset, import or list selection then works
 * on that copy only. OK writes the copy back into the parameters that match the process type and
 * saves the observation; Cancel leaves the observation as it was. Add and remove rebuild the set
 * from its sorted wavelength list and keep the set's name and instrument.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MilaVio.Observation;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;

namespace MilaVio.Spectrum.Lines
{
    public partial class Window_CalibrationLinesEditor_Observation : Window
    {
        private LinesSet LineSetObservation = new LinesSet();
        private RallazoObservation Observation = null;
        private Brush m_default_brush_button_background = null;

        public Window_CalibrationLinesEditor_Observation()
        {
            InitializeComponent();

            m_default_brush_button_background = button_add.Background;

            LoadStrings();
        }

        private void LoadStrings()
        {
            this.Title = RallazoStrings.LinesEditor_Title;
            button_reset.Content = RallazoStrings.LinesEditor_Reset;
            menu_import.Header = RallazoStrings.LinesEditor_Import;
            menu_export.Header = RallazoStrings.LinesEditor_Export;
            menu_set_save.Header = RallazoStrings.LinesEditor_Save;
            button_add.Content = RallazoStrings.LinesEditor_Add;
            button_remove.Content = RallazoStrings.LinesEditor_Remove;
            button_ok.Content = RallazoStrings.LinesEditor_Ok;
            button_cancel.Content = RallazoStrings.Win_Wavelength_buttonCancel;
            menuitem_file.Header = RallazoStrings.LinesEditor_File;
        }

        public void SetContext(RallazoObservation observation)
        {
            Observation = observation;

            label_observation_name.Content = Observation.Name;

            LineSetObservation = GetObservationLinesSet().Duplicate();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// The list box holds the raw wavelength doubles, which Button_remove_Click relies on when
        /// it reads the selection back.
        /// </summary>
        private void Refresh()
        {
            if (Observation == null)
                return;

            listbox_lines.Items.Clear();
            foreach (var line in LineSetObservation.Lines)
                listbox_lines.Items.Add(line.Wavelength);
        }

        /// <summary>
        /// Alpy600, Lisa and Uvex take the reference lines of the automatic single-order X
        /// calibration; Whoppshel and eShel take those of the echelle calibration detection. Any
        /// other process type, or parameters of another class, gives null.
        /// </summary>
        private LinesSet GetObservationLinesSet()
        {
            LinesSet lines = null;
            switch (Observation.Process.ProcessIdentifier.Type)
            {
                case ERallazoProcessType.Alpy600:
                case ERallazoProcessType.Lisa:
                    lines = ((Observation.Process.Params as ProcessParams_Alpy)?.CalibrationX.MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto)?.ReferenceLines;
                    break;
                case ERallazoProcessType.Uvex:
                    lines = ((Observation.Process.Params as ProcessParams_Uvex)?.CalibrationX.MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto)?.ReferenceLines;
                    break;
                case ERallazoProcessType.Whoppshel:
                case ERallazoProcessType.eShel:
                    lines = (Observation.Process.Params as ProcessParams_Echelle)?.CalibrationDetection.ReferencesLines;
                    break;
            }

            return lines;
        }

        private void Button_add_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Window_CreateLine();
            // Places the dialog's top-left corner at the middle of this window.
            dlg.Top = Top + Height / 2;
            dlg.Left = Left + Width / 2;
            if (dlg.ShowDialog().Value == false)
                return;

            double line = dlg.LINE;

            // A wavelength already in the set changes nothing; the comparison uses exact double
            // equality. Otherwise the list is re-sorted, so adding 5000 to {4000, 6000} gives
            // {4000, 5000, 6000}.
            var lines = LineSetObservation.GetWavelengths().ToList();
            if (!lines.Contains(line))
            {
                lines.Add(line);
                lines.Sort();

                LineSetObservation = new LinesSet(LineSetObservation.Name, LineSetObservation.Instrument, lines);
                Refresh();
            }
        }

        private void Button_remove_Click(object sender, RoutedEventArgs e)
        {
            var lines = LineSetObservation.GetWavelengths().ToList();

            // Each selected item is unboxed back to a double, and its first match is removed.
            foreach (double line in listbox_lines.SelectedItems)
                lines.Remove(line);

            // Sorting again keeps the rebuilt set in ascending order whatever order the source set
            // had.
            lines.Sort();
            LineSetObservation = new LinesSet(LineSetObservation.Name, LineSetObservation.Instrument, lines);

            Refresh();
        }

        private void Button_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Button_ok_Click(object sender, RoutedEventArgs e)
        {
            if (Observation == null)
                return;

            // Uses the same mapping as GetObservationLinesSet. For a process type not listed,
            // nothing is assigned, but the observation is still saved and the dialog closes with
            // true.
            switch (Observation.Process.ProcessIdentifier.Type)
            {
                case ERallazoProcessType.Alpy600:
                case ERallazoProcessType.Lisa:
                    (((Observation.Process.Params as ProcessParams_Alpy).CalibrationX.MethodParams) as ProcessStepParams_CalibrationX_SingleOrder_Auto).ReferenceLines = LineSetObservation;
                    break;
                case ERallazoProcessType.Uvex:
                    (((Observation.Process.Params as ProcessParams_Uvex).CalibrationX.MethodParams) as ProcessStepParams_CalibrationX_SingleOrder_Auto).ReferenceLines = LineSetObservation;
                    break;
                case ERallazoProcessType.Whoppshel:
                case ERallazoProcessType.eShel:
                    (Observation.Process.Params as ProcessParams_Echelle).CalibrationDetection.ReferencesLines = LineSetObservation;
                    break;
            }

            Observation.Save();

            // Setting DialogResult also closes the window.
            this.DialogResult = true;
        }

        private void Button_reset_Click(object sender, RoutedEventArgs e)
        {
            // Takes a fresh duplicate from the observation and discards all unsaved edits.
            SetContext(Observation);
            Refresh();
        }

        private void Button_load_Click(object sender, RoutedEventArgs e)
        {
            if (RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_TXT, true, RallazoRunningContext.Instance.Session.Folder.FullName, out FileInfo file_name) == false)
                return;

            // Loads into a copy, so the observation changes only on OK.
            LineSetObservation = LineSetObservation.Duplicate();
            LineSetObservation.LoadTxt(file_name.FullName);

            Refresh();
        }

        private void Button_save_Click(object sender, RoutedEventArgs e)
        {
            // Proposes "<observation name> calibration lines.txt" in the session folder.
            if (RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_TXT, true, RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + string.Format(Observation.Name + " calibration lines.txt"), out FileInfo file_name) == false)
                return;

            LineSetObservation.RecordTxt(file_name.FullName, true);
        }

        private void menu_set_load_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Window_SelectLinesList();
            dlg.Top = Top + Height / 2;
            dlg.Left = Left + Width / 2;
            dlg.SetContext(Observation.Process.ProcessIdentifier.Type);
            if (dlg.ShowDialog().Value == false)
                return;

            // A copy of the selected set replaces the working copy, so the stored set stays apart
            // from the observation.
            LineSetObservation = dlg.LinesSet.Duplicate();
            Refresh();
        }

        private void menuitem_save_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Window_AssignLinesList();
            dlg.Top = Top + Height / 2;
            dlg.Left = Left + Width / 2;
            // Hands over the working copy as it stands; the dialog's result is not read, and the
            // working copy is not changed here.
            dlg.SetContext(Observation.Process.ProcessIdentifier.Type, LineSetObservation);
            dlg.ShowDialog();
        }
    }
}
