/*
 * Dialog that exports a session into a zip archive. It proposes a file path beside the session
 * folder and lists every observation as a checked box. On export it gathers the optional
 * configuration files, the session notes and the files of the checked observations. It then drops
 * repeated paths, makes the paths relative to the session folder and passes them to
 * Window_progressInfo.ArchivateWindow. The chosen path is stored in the label through TxtToLabel
 * and read back with LabelToTxt.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Observation;

namespace MilaVio.Session
{
	/// <summary>
	/// Logique d'interaction pour Window_archivate.xaml
	/// </summary>
	public partial class Window_SessionArchivate : Window
	{
		private RallazoSession m_session;

		public Window_SessionArchivate( RallazoSession session )
		{
			m_session = session;
			InitializeComponent();

			LoadStrings();
			Init();
		}

		#region Init
		private void Init()
		{
			// The default path puts the archive in the session folder's parent: a session folder
			// named Sess1 gives Sess1_ followed by the eight-digit date and .zip.
			label_filename.Content = RallazoUiTools.TxtToLabel( m_session.Folder.Parent.FullName + "\\" + m_session.Folder.Name + DateTime.Now.ToString( "_yyyyMMdd" ) + ".zip" );
			label_filename.ToolTip = label_filename.Content;

			listbox_obs.Items.Clear();
			// Each checkbox keeps its observation in DataContext so that export can find it again.
			foreach( RallazoObservation obs in m_session.OBSERVATIONS.Values )
				listbox_obs.Items.Add( new CheckBox()
				{
					Content = obs.Name,
					DataContext = obs,
					IsChecked = true
				} );
		}

		private void LoadStrings()
		{
			this.Title = RallazoStrings.WinArchivateSession_Title;
			checkbox_includeConfigFiles.Content = RallazoStrings.Common_IncludeConfigFiles;
			checkbox_includeIntermFiles.Content = RallazoStrings.Common_IncludeIntermediateFiles;
			button_selectFile.Content = RallazoStrings.Common_SelectFile;
			button_export.Content = RallazoStrings.UCObservation_export;
		}
		#endregion


		// entries
		private void button_selectFile_Click( object sender, RoutedEventArgs e )
		{
			FileInfo selectedFile;
			if( RallazoFileDlg.ShowDialog( false, RallazoFileDlg.Filter_Archives, true, RallazoUiTools.LabelToTxt( label_filename.Content.ToString() ), out selectedFile ) )
			{
				label_filename.Content = RallazoUiTools.TxtToLabel( selectedFile.FullName );
				label_filename.ToolTip = selectedFile.FullName;
			}
		}

		private void button_export_Click( object sender, RoutedEventArgs e )
		{
			FileInfo archiveFile = new FileInfo( RallazoUiTools.LabelToTxt( label_filename.Content.ToString() ) );
			if( archiveFile.Exists )
			{
				// Choosing Cancel returns before Close, so the dialog stays open to pick another
				// file.
				if( MessageBox.Show( RallazoStrings.ArchiveOverwriteWarn, RallazoStrings.ArchiveOverwriteWarnTitle, MessageBoxButton.OKCancel ) != MessageBoxResult.OK )
					return;
			}
			// The window closes before the file list is built, but the code below still reads its
			// checkboxes and label.
			Close();

			// 50 is only the initial capacity; the list grows as needed.
			List<Window_progressInfo.Duplicate_FileInfo> all_files = new List<Window_progressInfo.Duplicate_FileInfo>( 50 );

			// add configuration files:
			if( checkbox_includeConfigFiles.IsChecked.Value )
				all_files.AddRange( RallazoRunningContext.Instance.GetConfigurationFiles() );

			// add session notes
			all_files.Add( new Window_progressInfo.Duplicate_FileInfo( m_session.GetNotesFileInfo(), false ) );

			//add other files
			foreach( CheckBox item in listbox_obs.Items )
				if( item.IsChecked.Value )
					all_files.AddRange( (item.DataContext as RallazoObservation).GetAllFiles( true, true, checkbox_includeIntermFiles.IsChecked.Value, true ) );

			// remove duplicate entries:
			var final_file_list = new List<Window_progressInfo.Duplicate_FileInfo>();
			// Keeps the first entry for each exact FullName string. For example, a configuration
			// file that an observation also lists is kept once, with the flags of the
			// configuration entry, because that entry was added earlier.
			foreach( var file in all_files )
			{
				bool bAlreadyExists = false;
				foreach( var previousFile in final_file_list )
				{
					if( file.File.FullName == previousFile.File.FullName )
					{
						bAlreadyExists = true;
						break;
					}
				}
				if( !bAlreadyExists )
					final_file_list.Add( file );
			}

			// convert file list
			List<Window_progressInfo.ToArchiveItem> relative_paths = Window_progressInfo.GetRelativeFileList( final_file_list, m_session.Folder );

			Window_progressInfo.ArchivateWindow( archiveFile, relative_paths, false );
		}
	}
}
