/*
 * Edits the root filename and starting index used when acquired images are written to disk, and
 * opens the session folder in Explorer. Both values live in properties. The text boxes write into
 * them on each change and raise OnInfoChanged so the owner can read the new values. Refresh pushes
 * the properties back into the boxes when the control loads. The folder is read from the running
 * session on each access rather than stored here.
 */
using MilaVio.Common.Com;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Resources.Localization;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Acquisition.Context
{
    /// <summary>
    /// Logique d'interaction pour UserControl_AcquisitionToDisk.xaml
    /// </summary>
    public partial class UserControl_AcquisitionToDisk : UserControl
    {
        /// <summary>
        /// Read from the shared session on every access, so it can be null when the session has no
        /// folder; menuitem_open_folder_Click checks for that before launching Explorer.
        /// </summary>
        public DirectoryInfo Folder { get { return RallazoRunningContext.Instance.Session.Folder; } }

        public int StartingIndex { get; set; }

        public string RootFilename { get; set; }

        public event EventHandler OnInfoChanged;

        public UserControl_AcquisitionToDisk()
        {
            RootFilename = "";
            // Defaults that Refresh shows on load: an empty root name and index 1.
            StartingIndex = 1;

            InitializeComponent();
            // Keeps RootFilename in step with every edit of ucFilename and notifies the owner each
            // time.
            ucFilename.TextChanged += ucFilename_TextChanged;

            AcquisitionEvent.Instance.NewImageAvailable += OnNewImageAcquired;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loadstrings();
            Refresh();
        }

        private void Loadstrings()
        {
            label_filename.Content = RallazoStrings.Acquisition_Context_Filename;
            label_index.Content = RallazoStrings.Acquisition_Context_Index;
            button_resetStartingIndex.Content = RallazoStrings.Acquisition_Context_ResetIndex;
            button_resetStartingIndex.ToolTip = "";
            menuitem_open_folder.Header = RallazoStrings.UCSession_exploreFolder;
        }

        private void OnNewImageAcquired(object sender, AcquiredImageEventArgs e)
        {
            if (!this.IsVisible) return;
        }

        private void Refresh()
        {
            ucFilename.Text = RootFilename;
            textbox_startingIndex.Text = StartingIndex.ToString();
        }

        private void textbox_startingIndex_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty box is left as it is with no notification, so the user can clear it before
            // typing. A non-numeric entry such as "12a" is replaced by the last valid index, and
            // that assignment re-enters this handler with parseable text.
            if (textbox_startingIndex.Text.Length > 0)
            {
                int val;
                if (Int32.TryParse(textbox_startingIndex.Text, out val))
                {
                    StartingIndex = val;
                }
                else
                {
                    textbox_startingIndex.Text = StartingIndex.ToString();
                }

                NotifyInfoChanged();
            }
        }

        private void NotifyInfoChanged()
        {
            if (OnInfoChanged != null)
                OnInfoChanged(this, new EventArgs());
        }

        private void ucFilename_TextChanged(object sender, EventArgs e)
        {
            this.RootFilename = ucFilename.Text;

            NotifyInfoChanged();
        }

        private void button_resetStartingIndex_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the text box rather than StartingIndex, so
            // textbox_startingIndex_TextChanged parses the value and raises OnInfoChanged.
            textbox_startingIndex.Text = "1";
        }

        private void menuitem_open_folder_Click(object sender, RoutedEventArgs e)
        {
            if (this.Folder != null)
            {
                // Quotes inside the path are stripped and the whole path is wrapped in quotes, so
                // a folder name with spaces reaches explorer as one argument.
                System.Diagnostics.Process.Start("explorer", "\"" + this.Folder.FullName.Replace("\"", "") + "\"");
            }
            else
            {
                RallazoLogger.LogError("Cannot explore null folder : the session data does not contain a valid folder.", LogLevel.Basic, true);
            }
        }
    }
}
