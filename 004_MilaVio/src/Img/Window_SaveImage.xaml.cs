/*
 * Dialog that lets the user pick a file name, an encoding format and whether to apply a threshold
 * before an image is saved. The caller reads File, EncodingFormat, ApplyThreshold and
 * AllowOverwrite once DialogResult is set. The last file and format are kept in static fields, so
 * a new window starts from the values held at the previous save click, first the session folder
 * and FIT. The text box, the file-chooser button and the format combo box all rewrite File, and a
 * format change or a file-dialog choice forces the extension to match the format.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Resources.Localization;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Img
{
    /// <summary>
    /// The window to save an image.
    /// </summary>
    public partial class Window_SaveImage : Window
    {
        /// <summary>
        /// Permission to overwrite an existing file is given.
        /// </summary>
        public bool AllowOverwrite { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Window_SaveImage()
        {
            InitializeComponent ();
            // LoadString sets the named controls, which exist only after InitializeComponent.
            LoadString();
        }

        /// <summary>
        /// Load all strings.
        /// </summary>
        private void LoadString()
        {
            Title                             = RallazoStrings.WinSaveImage_title;
            label_filename         .Content   = RallazoStrings.WinSaveImage_buttonFilename;
            button_select_filename .Content   = RallazoStrings.UC_ProcessCalibRI_buttonSelect;
            button_cancel          .Content   = RallazoStrings.WinSaveImage_cancel;
            button_save            .Content   = RallazoStrings.WinSaveImage_save;
            label_format           .Content   = RallazoStrings.WinSaveImage_format;
            label_apply_threshold  .Content   = RallazoStrings.WinSaveImage_applyThreshold;
        }

        /// <summary>
        /// Starts as true in each new window; unlike the file and the format, it is not carried
        /// over.
        /// </summary>
        public bool ApplyThreshold { get; set; } = true;

        // must persist
        private static FileInfo s_file = new FileInfo(RallazoRunningContext.Instance.Session.Folder.FullName + "\\");
        /// <summary>
        /// Each window copies the static values when it is created; they are written back only in
        /// button_save_Click.
        /// </summary>
        public  FileInfo File          = s_file;

        private static RallazoEncodingFormat s_encoding_format { get; set; } = EnumFileEncodingFormat.FIT;
        public  RallazoEncodingFormat EncodingFormat = s_encoding_format;

        /// <summary>
        /// Window loaded event.
        /// </summary>
        /// <param name="sender">The object.</param>
        /// <param name="e">The event.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Icon = RallazoRunningContext.IconApp;

            // Adds every format value to the combo box and selects the entry equal to the current
            // format.
            foreach (EnumFileEncodingFormat l in RallazoEnum<EnumFileEncodingFormat>.Values())
            {
                int l_b = this.combobox_saveFileFormat.Items.Add(l);
                if (l == this.EncodingFormat.Value) this.combobox_saveFileFormat.SelectedIndex = l_b;
            }

            checkbox_applyThreshold. IsChecked = ApplyThreshold;
            this.textbox_filename.Text = File.Name;
        }

        #region controls events

        private void button_chooseFilename_Click(object sender, RoutedEventArgs e)
        {
            // The dialog filter follows the current format, and RallazoFileDlg writes the chosen
            // file into File through the out parameter.
            string l_filter = EncodingFormat.GetDlgFilter();

            if(RallazoFileDlg.ShowDialog(false, l_filter, false, File.FullName, out File))
            {
                string l_file = File.FullName;
                // Strips whatever extension the chosen name has and appends the one of the
                // selected format, e.g. "m31.png" becomes "m31." followed by the format text.
                l_file = l_file.Substring(0, l_file.Length - File.Extension.Length);
                l_file = l_file + "." + EncodingFormat.ToString();
                File = new FileInfo(l_file);

                this.textbox_filename.Text = File.Name;
            }
        }

        private void combobox_saveFileFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A negative index means nothing is selected, so there is no format to apply.
            if (this.combobox_saveFileFormat.SelectedIndex < 0) return;

            EncodingFormat = (EnumFileEncodingFormat)this.combobox_saveFileFormat.SelectedItem;
            // The threshold option is enabled only for formats other than FIT.
            label_apply_threshold.IsEnabled = checkbox_applyThreshold.IsEnabled = EncodingFormat.Value != EnumFileEncodingFormat.FIT;

            if(this.textbox_filename.Text.Length > 0)
            {
                FileInfo l_file;
                bool     l_isFullFile = false;

                // A backslash marks a full path; a bare name is resolved against the current
                // file's folder instead.
                if(this.textbox_filename.Text.Contains("\\"))
                {
                    l_isFullFile = true;
                    l_file = new FileInfo(this.textbox_filename.Text);
                }
                else
                {
                    l_isFullFile = false;
                    l_file = new FileInfo(File.Directory.FullName +"\\"+ this.textbox_filename.Text);
                }

                // Replaces the extension with the format's; a name with no extension simply gets
                // one appended.
                File = new FileInfo( l_file.FullName.Substring(0, l_file.FullName.Length - l_file.Extension.Length) + "." + EncodingFormat.ToString() );
                // Writes the name back in the same form the user typed, full path or bare name.
                this.textbox_filename.Text = l_isFullFile ? File.FullName : File.Name;
            }
        }

        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            // The statics are saved before the overwrite question, so a declined overwrite still
            // becomes the default for the next window.
            s_file            = File;
            s_encoding_format = EncodingFormat;

            // Only an existing file asks the question; otherwise AllowOverwrite keeps its previous
            // value.
            if (System.IO.File.Exists(File.FullName))
            {
                MessageBoxResult l_result = MessageBox.Show(RallazoStrings.OverwriteExistingFileQuestion, RallazoStrings.Warning, MessageBoxButton.YesNo);

                // Answering No leaves DialogResult unset, so the window stays open for another
                // name.
                if (l_result == MessageBoxResult.No)
                {
                    this.AllowOverwrite = false;
                    return;
                }
                else this.AllowOverwrite = true;
            }

            // Setting DialogResult on a modal window closes it and makes ShowDialog return true.
            this.DialogResult = true;
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void textbox_filename_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(this.textbox_filename.Text.Length > 0)
            {
                // File follows the text on each change, but its extension is not corrected here,
                // only on a format change or a file-dialog choice.
                if(!this.textbox_filename.Text.Contains("\\"))
                {
                    File = new FileInfo(File.Directory.FullName +"\\"+ this.textbox_filename.Text);
                }
                else File = new FileInfo(this.textbox_filename.Text);
            }
        }

        #endregion

        private void checkbox_applyThreshold_Checked(object sender, RoutedEventArgs e)
        {
            this.ApplyThreshold = true;
        }

        private void checkbox_applyThreshold_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ApplyThreshold = false;
        }
    }
}
