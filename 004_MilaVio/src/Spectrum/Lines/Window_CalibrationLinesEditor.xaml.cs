/*
 * Edits a working copy of a lines set, a named list of wavelengths tied to one process type, and
 * keeps the set it was given for Reset. SetContext must be called before the window loads;
 * Window_Loaded then shows the copy. Add and Remove rebuild the set from a sorted wavelength list.
 * The File menu items read or write text files or swap in a stored list, and the save item hands
 * the current set to Window_AssignLinesList. The caller reads the public LinesSet field after an
 * OK result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using MilaVio.Common.Context;
using MilaVio.Observation.Process;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;

namespace MilaVio.Spectrum.Lines
{
    /// <summary>
    /// Interaction logic for Window_CalibrationLinesEditor.xaml
    /// </summary>
    public partial class Window_CalibrationLinesEditor : Window
    {
        private Brush m_default_brush_button_background;

        /// <summary>
        /// Working set that the window shows and the caller reads after OK.
        /// </summary>
        public LinesSet LinesSet = new LinesSet();
        /// <summary>
        /// Set given by the caller, kept so Reset can start over from it.
        /// </summary>
        private LinesSet SourceLinesSet = new LinesSet();

        public Window_CalibrationLinesEditor()
        {
            InitializeComponent();
            m_default_brush_button_background = button_add.Background;
            LoadStrings();
        }

        private void LoadStrings()
        {
            this.Title = RallazoStrings.LinesEditor_Title;
            this.button_reset.Content = RallazoStrings.LinesEditor_Reset;
            this.menu_import.Header = RallazoStrings.LinesEditor_Import;
            this.menu_export.Header = RallazoStrings.LinesEditor_Export;
            this.menu_set_save.Header = RallazoStrings.LinesEditor_Save;
            this.button_add.Content = RallazoStrings.LinesEditor_Add;
            this.button_remove.Content = RallazoStrings.LinesEditor_Remove;
            this.button_ok.Content = RallazoStrings.LinesEditor_Ok;
            this.button_cancel.Content = RallazoStrings.Win_Wavelength_buttonCancel;
            this.menuitem_file.Header = RallazoStrings.LinesEditor_File;
        }

        public void SetContext(LinesSet lines_set)
        {
            this.SourceLinesSet = lines_set;
            // Editing a duplicate leaves the caller's set unchanged if the dialog is cancelled.
            this.LinesSet = lines_set.Duplicate();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        private void Refresh()
        {
            this.label_list_name.Content = LinesSet.Name;
            this.listbox_lines.Items.Clear();
            // The list box items are the wavelength values themselves, which Button_remove_Click
            // relies on.
            foreach (var _wavelength in LinesSet.Lines)
                this.listbox_lines.Items.Add(_wavelength.Wavelength);
        }

        private void Button_add_Click(object sender, RoutedEventArgs e)
        {
            Window_CreateLine _window = new Window_CreateLine();
            _window.Top = this.Top + this.Height / 2;
            _window.Left = this.Left + this.Width / 2;
            if (_window.ShowDialog().Value != true) return;

            double _line = _window.LINE;

            var _list = this.LinesSet.GetWavelengths().ToList();

            // A wavelength that is already present is ignored, so the list holds no duplicates;
            // the comparison is exact on double values.
            if (_list.Contains(_line)) return;

            _list.Add(_line);
            // Kept ascending: adding 500.5 to [400.1, 600.2] gives [400.1, 500.5, 600.2].
            _list.Sort();

            // A new set with the same name and instrument replaces the working one, so a stored
            // set taken through menu_set_load is not modified.
            this.LinesSet = new LinesSet(this.LinesSet.Name, (ERallazoProcessType)this.LinesSet.Instrument, _list);

            Refresh();
        }

        private void Button_remove_Click(object sender, RoutedEventArgs e)
        {
            var _lines = this.LinesSet.GetWavelengths().ToList();

            // The selected items are the double values that Refresh put in the list; each one
            // removes its first match.
            foreach (double _double in this.listbox_lines.SelectedItems)
                _lines.Remove(_double);

            _lines.Sort();

            this.LinesSet = new LinesSet(this.LinesSet.Name, (ERallazoProcessType)this.LinesSet.Instrument, _lines);

            Refresh();
        }

        private void Button_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Button_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Button_reset_Click(object sender, RoutedEventArgs e)
        {
            // Duplicating the source again discards every edit made since the window opened.
            this.SetContext(SourceLinesSet);
            Refresh();
        }

        private void Button_load_Click(object sender, RoutedEventArgs e)
        {
            FileInfo _file;

            if (!RallazoFileDlg.ShowDialog(p_loadDlg: true
                    , p_filter: RallazoFileDlg.Filter_TXT
                    , p_showFileExistWarning: true
                    , p_defaultFileName: RallazoRunningContext.Instance.Session.Folder.FullName
                    , fileName: out _file))
                return;

            // Load into a fresh copy so that LoadTxt does not change an instance that may be
            // shared, such as a stored set taken through menu_set_load.
            this.LinesSet = this.LinesSet.Duplicate();
            this.LinesSet.LoadTxt(_file.FullName);

            Refresh();
        }

        private void Button_save_Click(object sender, RoutedEventArgs e)
        {
            FileInfo _file;

            // The default path is the session folder plus the set name; for example, set "Neon"
            // gives "...\Neon calibration lines.txt".
            if (!RallazoFileDlg.ShowDialog(p_loadDlg: false
                    , p_filter: RallazoFileDlg.Filter_TXT
                    , p_showFileExistWarning: true
                    , p_defaultFileName: RallazoRunningContext.Instance.Session.Folder.FullName
                    + @"\" + string.Format(this.LinesSet.Name + " calibration lines.txt")
                    , fileName: out _file))
                return;

            this.LinesSet.RecordTxt(_file.FullName, true);
        }

        private void menu_set_load_Click(object sender, RoutedEventArgs e)
        {
            Window_SelectLinesList _window = new Window_SelectLinesList();
            _window.Top = this.Top + this.Height / 2;
            _window.Left = this.Left + this.Width / 2;
            // Only lists for the current set's instrument are offered.
            _window.SetContext((ERallazoProcessType)this.LinesSet.Instrument);
            if (_window.ShowDialog().Value != true) return;

            // The stored instance itself becomes the working set; Add, Remove and Load replace it
            // with a new object before they change any lines.
            this.LinesSet = _window.LinesSet; // do not duplicate for set lines without wavelength modification
            Refresh();
        }

        private void menuitem_save_Click(object sender, RoutedEventArgs e)
        {
            Window_AssignLinesList _window = new Window_AssignLinesList();
            _window.Top = this.Top + this.Height / 2;
            _window.Left = this.Left + this.Width / 2;
            // The current working set is what gets stored; the dialog's result is ignored and this
            // editor's set is left unchanged.
            _window.SetContext((ERallazoProcessType)this.LinesSet.Instrument, this.LinesSet);
            _window.ShowDialog();
        }
    }
}
