using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using MilaVio.Session;

namespace MilaVio.Observation
{
    /// <summary>
    /// Interaction logic for Window_ArchivateObservation.xaml
    /// </summary>
    public partial class Window_ArchivateObservation : Window
    {
        MilaVio.Session.RallazoSession m_session;
        RallazoObservation m_observation;


        /// <summary>
        /// Constructor.
        /// </summary>
        public Window_ArchivateObservation(RallazoObservation observation)
        {
            this.m_observation = observation;
            this.InitializeComponent();
            this.Icon = RallazoRunningContext.IconApp;
            this.LoadStrings();
            this.Init();
        }


        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Init()
        { 
            this.m_session = RallazoRunningContext.Instance.Session;
            // Default archive path sits next to the session folder and is named
            // session_observation_date.zip; "hh" is the 12-hour clock, so morning and evening runs
            // in the same hour get the same name.
            this.label_filename.DataContext = this.m_session.Folder.Parent.FullName + "\\" + 
                this.m_session.Folder.Name + "_" + 
                this.m_observation.Name + DateTime.Now.ToString("_yyyyMMdd_hhmm") + ".zip";

            // DataContext keeps the raw path while Content holds the label-safe text from
            // TxtToLabel.
            this.label_filename.Content = RallazoUiTools.TxtToLabel(this.label_filename.DataContext as string);
            this.label_filename.ToolTip = label_filename.Content;
        }


        /// <summary>
        /// Loads the strings.
        /// </summary>
        private void LoadStrings()
        {
            this.Title = RallazoStrings.WinArchivateObs_Title; // "Observation Archivation"
            this.checkbox_includeConfigFiles.Content = RallazoStrings.Common_IncludeConfigFiles; // "Include configuration file(s)"
            this.checkbox_includeIntermFiles.Content = RallazoStrings.Common_IncludeIntermediateFiles; // "Include intermediate file(s)"
            this.button_selectFile.Content = RallazoStrings.Common_SelectFile; // "Select file";
            this.button_export.Content = RallazoStrings.UCObservation_export; // "Export";
        }


        /// <summary>
        /// Handles the Click event of the button_selectFile control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void button_selectFile_Click(object sender, RoutedEventArgs e)
        {
            FileInfo targetFile;
            if (RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_Archives, // "RALLAZO archives|*.zip" 
                true, this.label_filename.Content.ToString(),
                out targetFile))
            {
                // The raw chosen path goes into DataContext, which export reads back.
                this.label_filename.DataContext = targetFile.FullName;
                this.label_filename.Content = label_filename.ToolTip = RallazoUiTools.TxtToLabel(targetFile.FullName);
            }
        }


        /// <summary>
        /// Handles the Click event of the button_export control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void button_export_Click(object sender, RoutedEventArgs e)
        {
            // Path is read from DataContext, which already holds the raw path, to build the
            // target file.
            FileInfo targetFile = new FileInfo(this.label_filename.DataContext.ToString());
            if (targetFile.Exists)
            {
                if (MessageBox.Show(RallazoStrings.ArchiveOverwriteWarn, // "The target file will be overwritten."
                    RallazoStrings.ArchiveOverwriteWarnTitle, // "All data previously stored on this file archive will be lost"
                    MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    return;
                }
            }

            // The window is closed before archiving; its checkbox values are still read afterwards
            // from the closed instance.
            this.Close();

            RallazoSession session = RallazoRunningContext.Instance.Session;
            List<Window_progressInfo.Duplicate_FileInfo> relativeFiles = this.m_observation.GetAllFiles(true, true,
                this.checkbox_includeIntermFiles.IsChecked.Value, true);
            if (this.checkbox_includeConfigFiles.IsChecked.Value)
            {
                // Configuration files are added to the same list so they are stored relative to
                // the session folder too.
                relativeFiles.AddRange(RallazoRunningContext.Instance.GetConfigurationFiles());
            }

            List<Window_progressInfo.ToArchiveItem> relatives = Window_progressInfo.GetRelativeFileList(relativeFiles, session.Folder);
            // The tracer is unlinked around archiving and relinked to the results tracer
            // afterwards; an exception in ArchivateWindow would leave it unlinked.
            this.m_observation.Process.ProcessTracer.Unlink();
            Window_progressInfo.ArchivateWindow(targetFile, relatives, false);
            this.m_observation.Process.ProcessTracer.Link(this.m_observation.Process.Results.TRACER);
        }
    }
}
