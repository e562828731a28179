/*
 * Edits application settings in a dialog window, with each control writing straight into the
 * shared RallazoConfig.INSTANCE object as soon as it changes, so there is no apply or cancel step.
 * The constructor fills the fixed combo box lists. Window_Loaded then sets the localized captions
 * through LoadStrings and copies the stored settings into the controls. The folder buttons open a
 * picker that starts from the current path and put the chosen path into the matching text box,
 * whose TextChanged handler stores it. The log level is the one setting written to
 * RallazoLogger.INSTANCE rather than to the config.
 */
using System;
using System.Globalization;
using System.Windows;
using MilaVio.Resources.Localization;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System.Windows.Controls;
using MilaVio.Img;
using MilaVio.Observation.Process.Step.CalibX;
using System.IO;

namespace MilaVio.Config
{
    /// <summary>
    /// Interaction logic for Window_configSoftware.xaml
    /// </summary>
    public partial class Window_configSoftware : Window
    {
        public Window_configSoftware()
        {
            // Must run first, because the named controls used below only exist after the XAML is
            // loaded.
            InitializeComponent();

            // here is window icon
            Icon = RallazoRunningContext.IconApp;

            // Item order is the mapping used by combo_logLevel_SelectionChanged: index 0 is cast
            // to LogLevel 0 (Basic) and index 1 to LogLevel 1 (Expert).
            combo_logLevel.Items.Add(new ComboBoxItem() { Content = RallazoStrings.Config_Win_logLevel_Basic });
            combo_logLevel.Items.Add(new ComboBoxItem() { Content = RallazoStrings.Config_Win_logLevel_Expert });

            // Each item carries its FitsSource in DataContext for combo_fitLib_SelectionChanged.
            // Only the third item is enabled, so the user can pick only that library.
            combo_fitLib.Items.Add(new ComboBoxItem() { Content = "ISIS", DataContext = FitsSource.ISIS, IsEnabled = false });
            combo_fitLib.Items.Add(new ComboBoxItem() { Content = "CSharpFitsIO", DataContext = FitsSource.CSharpFitsIO, IsEnabled = false });
            combo_fitLib.Items.Add(new ComboBoxItem() { Content = "Privito", DataContext = FitsSource.Rallazo });
        }

        /// <summary>
        /// Fills the captions first and then copies each stored setting into its control, so the
        /// controls open showing the current configuration.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // set strings
            LoadStrings();

            // camera autoconnxion
            checkbox_CameraAutoConnexion.IsChecked = RallazoConfig.INSTANCE.CameraAutoConnectAtStartup;

            // ATIK
            checkbox_CameraAtik.IsChecked = RallazoConfig.INSTANCE.CameraAtikEnabled;

            // SBIG
            checkbox_CameraSBig.IsChecked = RallazoConfig.INSTANCE.CameraSBigEnabled;

            // ASCOM
            checkbox_CameraASCOM.IsChecked = RallazoConfig.INSTANCE.CameraAscomEnabled;

            // INDI
            checkbox_CameraINDI.IsChecked = RallazoConfig.INSTANCE.CameraIndiEnabled;
            // The stored INDI trace level is used directly as a list index, and
            // combobox_indi_trace_level_SelectionChanged stores the index back the same way.
            combobox_indi_trace_level.SelectedIndex = RallazoConfig.INSTANCE.CameraIndiTraceLevel;

            // TIS
            checkbox_CameraTIS.IsChecked = RallazoConfig.INSTANCE.CameraTisEnabled;

            // log level
            combo_logLevel.SelectedIndex = Math.Min((Int32)RallazoConfig.INSTANCE.LogLevel, combo_logLevel.Items.Count - 1);

            // fit lib
            combo_fitLib.SelectedIndex = (Int32)RallazoConfig.INSTANCE.FitsLib;

            // calibx method
            CalibrationMethodType lastType = RallazoConfig.INSTANCE.CalibX_Method_Threshold;
            // Items are added in Enum.GetValues order. The stored method is selected by comparing
            // values, while Combo_calibx_method_SelectionChanged converts the index back to a
            // value, so the two agree only for values that run 0, 1, 2 and so on.
            foreach (CalibrationMethodType type in Enum.GetValues(typeof(CalibrationMethodType)))
            {
                int index = combo_calibx_method.Items.Add(new ComboBoxItem() { Content = type, DataContext = type });
                if (type == lastType) combo_calibx_method.SelectedIndex = index;
            }

            // language
            CultureInfo lastLanguage = RallazoConfig.INSTANCE.Language;
            // The list items are CultureInfo objects themselves, so
            // combobox_language_SelectionChanged can cast the selection straight back.
            combobox_language.Items.Add(new CultureInfo("fr-FR"));
            combobox_language.Items.Add(new CultureInfo("en-US"));
            // Restores the language captured before the list was filled, so the name match below
            // uses the value that was stored when the window opened.
            RallazoConfig.INSTANCE.Language = lastLanguage;

            for (Int32 i = 0; i < combobox_language.Items.Count; ++i)
            {
                // Cultures are matched by Name, such as "en-US", because a new CultureInfo is a
                // different object from the stored one. If no name matches, nothing is selected.
                if (((CultureInfo)combobox_language.Items[i]).Name == RallazoConfig.INSTANCE.Language.Name)
                {
                    combobox_language.SelectedIndex = i;
                    break;
                }
            }
            // usis settings
            textbox_UsisFolder.Text = RallazoConfig.INSTANCE.USIS_TemplateFolder;
            checkBox_UsisSaveCom.IsChecked = RallazoConfig.INSTANCE.USIS_LogCommunication;
        }

        /// <summary>
        /// Sets every caption from the localized resources and fills the folder text boxes from the
        /// config.
        /// </summary>
        private void LoadStrings()
        {
            // set title
            this.Title = RallazoStrings.Config_Win_Title;

            groupbox_general.Header = RallazoStrings.Config_Win_groupGeneral;
            label_language.Content = RallazoStrings.Config_Win_label_Language;
            label_folderContext.Content = RallazoStrings.Config_Win_button_context_folder;
            label_folderSession.Content = RallazoStrings.Config_Win_button_SessionDefaultFolder;
            label_folderLibrary.Content = RallazoStrings.Config_Win_button_library_folder;
            label_FolderTemplate.Content = RallazoStrings.Config_Win_label_template_folder;

            // All four folder buttons reuse the log viewer's open-button caption.
            button_folderSession.Content = RallazoStrings.Tools_UCLogViewer_button_openLog;
            button_folderContext.Content = RallazoStrings.Tools_UCLogViewer_button_openLog;
            button_folderLibrary.Content = RallazoStrings.Tools_UCLogViewer_button_openLog;
            button_folderTemplate.Content = RallazoStrings.Tools_UCLogViewer_button_openLog;
            
            label_logLevel.Content = RallazoStrings.Config_Win_label_loglevel;

            groupbox_camera.Header = RallazoStrings.Config_Win_groupCamera;

            button_close.Content = RallazoStrings.Config_Win_close;

            groupbox_usis.Header = RallazoStrings.USIS_Device;
            label_UsisFolder.Content = RallazoStrings.Config_Win_label_template_folder;
            label_UsisLogCom.Content = RallazoStrings.LogCommunications;

            // informations
            textbox_folderSession.Text = RallazoConfig.INSTANCE.SessionDefaultFolder.FullName;
            textbox_folderLibrary.Text = RallazoConfig.INSTANCE.LibraryDefaultFolder.FullName;
            textbox_folderContext.Text = RallazoConfig.INSTANCE.UserContextFolder.FullName;
            // The template folder is a plain string, while the three folders above are
            // DirectoryInfo values shown by their full paths.
            textbox_folderTemplate.Text = RallazoConfig.INSTANCE.TemplateFolder;

            // camera checkboxes
            checkbox_CameraAutoConnexion.Content = RallazoStrings.StartupCameraConnexion;
            checkbox_CameraAutoConnexion.ToolTip = RallazoStrings.StartupCameraConnexionTooltip;
        }



        /// <summary>
        /// Every keystroke replaces the stored folder, so partial paths are stored while typing;
        /// an empty box leaves the stored folder as it was.
        /// </summary>
        private void textbox_folderSession_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The length check also avoids building a DirectoryInfo from an empty string, which
            // throws ArgumentException. The DirectoryInfo is built without checking that the
            // folder exists.
            if (textbox_folderSession.Text.Length > 0)
                RallazoConfig.INSTANCE.SessionDefaultFolder = new DirectoryInfo(textbox_folderSession.Text);
        }

        /// <summary>
        /// Non-empty text replaces the stored library folder on every change; an empty box keeps
        /// the previous folder.
        /// </summary>
        private void textbox_folderLibrary_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (textbox_folderLibrary.Text.Length > 0)
                RallazoConfig.INSTANCE.LibraryDefaultFolder = new DirectoryInfo(textbox_folderLibrary.Text);
        }

        /// <summary>
        /// Non-empty text replaces the stored user context folder on every change; an empty box
        /// keeps the previous folder.
        /// </summary>
        private void textbox_folderContext_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (textbox_folderContext.Text.Length > 0)
                RallazoConfig.INSTANCE.UserContextFolder = new DirectoryInfo(textbox_folderContext.Text);
        }


        private void button_folderSession_Click(object sender, RoutedEventArgs e)
        {
            // Show returns true only when a folder was chosen. Only the text box is set here, and
            // the text box's change handler updates the config.
            if (RallazoSelectFolderDlg.Show(out DirectoryInfo folder, textbox_folderSession.Text))
                this.textbox_folderSession.Text = folder.FullName;
        }

        private void button_folderContext_Click(object sender, RoutedEventArgs e)
        {
            if (RallazoSelectFolderDlg.Show(out DirectoryInfo folder, textbox_folderContext.Text))
                this.textbox_folderContext.Text = folder.FullName;
        }

        private void button_folderLibrary_Click(object sender, RoutedEventArgs e)
        {
            if (RallazoSelectFolderDlg.Show(out DirectoryInfo folder, textbox_folderLibrary.Text))
                this.textbox_folderLibrary.Text = folder.FullName;
        }

        private void checkbox_CameraAutoConnexion_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked.Value expects a two-state box, where IsChecked is never null.
            RallazoConfig.INSTANCE.CameraAutoConnectAtStartup = this.checkbox_CameraAutoConnexion.IsChecked.Value;
        }

        private void checkbox_CameraAtik_Click(object sender, RoutedEventArgs e)
        {
            RallazoConfig.INSTANCE.CameraAtikEnabled = this.checkbox_CameraAtik.IsChecked.Value;
        }

        private void checkbox_CameraSBig_Click(object sender, RoutedEventArgs e)
        {
            RallazoConfig.INSTANCE.CameraSBigEnabled = this.checkbox_CameraSBig.IsChecked.Value;
        }

        private void checkbox_CameraASCOM_Click(object sender, RoutedEventArgs e)
        {
            RallazoConfig.INSTANCE.CameraAscomEnabled = this.checkbox_CameraASCOM.IsChecked.Value;
        }

        private void checkbox_CameraINDI_Click(object sender, RoutedEventArgs e)
        {
            RallazoConfig.INSTANCE.CameraIndiEnabled = this.checkbox_CameraINDI.IsChecked.Value;
        }

        private void checkbox_CameraTIS_Click(object sender, RoutedEventArgs e)
        {
            RallazoConfig.INSTANCE.CameraTisEnabled = this.checkbox_CameraTIS.IsChecked.Value;
        }

        private void checkbox_CameraQHY_Click(object sender, RoutedEventArgs e)
        {
        }

        private void checkbox_CameraTISC_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Applies the level to the running logger, not to RallazoConfig.LogLevel, which
        /// Window_Loaded reads. The index is cast straight to LogLevel, as in the list built in the
        /// constructor.
        /// </summary>
        private void combo_logLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // change log level
            RallazoLogger.INSTANCE.Level = (LogLevel)combo_logLevel.SelectedIndex;

            // trace new level
            RallazoLogger.LogInfo(string.Format(RallazoStrings.Trace_LogLevel, 
                RallazoEnum<LogLevel>.GetEnumName(RallazoLogger.INSTANCE.Level)),
                LogLevel.Basic, false);
        }

        private void combobox_language_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no SelectedValuePath set, SelectedValue is the selected CultureInfo item
            // itself.
            RallazoConfig.INSTANCE.Language = (CultureInfo)combobox_language.SelectedValue;
        }

        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog. Nothing is saved here,
            // because every setting was already written when its control changed.
            DialogResult = true;
        }

        private void combo_fitLib_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = (combo_fitLib.SelectedItem as ComboBoxItem);
            // Reads the enum from DataContext rather than the index, so only Privito can be chosen
            // by the user while the others stay disabled.
            RallazoConfig.INSTANCE.FitsLib = (FitsSource)item.DataContext;
        }

        private void Combo_calibx_method_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The position in the list is cast to the enum, relying on the value order described
            // in Window_Loaded.
            RallazoConfig.INSTANCE.CalibX_Method_Threshold = (CalibrationMethodType)this.combo_calibx_method.SelectedIndex;
        }

        private void button_folderTemplate_Click(object sender, RoutedEventArgs e)
        {
            if (RallazoSelectFolderDlg.Show(out DirectoryInfo folder, textbox_folderTemplate.Text))
                textbox_folderTemplate.Text = folder.FullName;
        }

        /// <summary>
        /// Example: typing C:\data\\ stores C:\data\, and picking C:\data also stores C:\data\. An
        /// empty box stores a lone backslash.
        /// </summary>
        private void textbox_folderTemplate_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The stored template folder always ends with one backslash, for both typed and picked
            // paths.
            RallazoConfig.INSTANCE.TemplateFolder = textbox_folderTemplate.Text.TrimEnd('\\') + "\\";
        }

        private void textbox_UsisFolder_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Unlike the template folder, the USIS folder is stored exactly as typed, with no
            // trailing backslash added, and an empty box is stored too.
            RallazoConfig.INSTANCE.USIS_TemplateFolder = textbox_UsisFolder.Text;
        }

        private void combobox_indi_trace_level_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RallazoConfig.INSTANCE.CameraIndiTraceLevel = combobox_indi_trace_level.SelectedIndex;
        }

        private void button_UsisFolder_Click(object sender, RoutedEventArgs e)
        {
            if (RallazoSelectFolderDlg.Show(out DirectoryInfo folder, textbox_UsisFolder.Text))
                textbox_UsisFolder.Text = folder.FullName;
            // Runs whether or not a folder was picked, so a cancelled dialog stores the current
            // text again unchanged.
            RallazoConfig.INSTANCE.USIS_TemplateFolder = textbox_UsisFolder.Text;


        }

        private void checkBox_UsisSaveCom_Click(object sender, RoutedEventArgs e)
        {
            // Same two-state expectation as the camera checkboxes: IsChecked.Value assumes
            // IsChecked is never null.
            RallazoConfig.INSTANCE.USIS_LogCommunication = checkBox_UsisSaveCom.IsChecked.Value;
        }
    }
}
