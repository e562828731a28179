/*
 * Keeps one observing session: a working folder, its context and process id, the observations
 * loaded from that folder, and a free-text notes file. The session settings live in one XML file
 * in the user application data folder. SaveXml writes the current folder, context and process id
 * there. LoadXml resets the session, reads those values back, then loads the observation files and
 * notes from the folder it read. Notes are read and written under a lock on a static field, so
 * every instance shares that lock, and SetWorkingFolder chains save and load to switch folders.
 */
#region using...

using MilaVio.Common;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Device;
using MilaVio.Observation;
using MilaVio.Observation.Definition;
using MilaVio.Observation.Definition.Context;
using MilaVio.Observation.Process;
using MilaVio.Resources.Localization;
using MilaVio.Sequence.Disk;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

#endregion using...

namespace MilaVio.Session
{
	public class RallazoSession
	{
		#region properties

		/// <summary>
		/// Also used as the lock object for all notes access, shared by every session in the
		/// process.
		/// </summary>
		public static readonly String s_FileExtention = "session.rallazo";
		private static String s_notesFileExt = "notes.rallazo";

		/// <summary>
		/// Path of the settings file that SaveXml writes and LoadXml reads: the user data folder
		/// plus "default.session.rallazo".
		/// </summary>
		public static FileInfo SessionConfigFilename { get; } = new FileInfo(MilaVio.Config.RallazoConfig.UserApplicationDataFolder + "default." + s_FileExtention);

		public static FileInfo SessionConfigFile_old { get; } = new FileInfo(MilaVio.Config.RallazoConfig.CommonApplicationDataFolder + "default." + s_FileExtention);

		private DirectoryInfo m_folder;
		/// <summary>
		/// Write time of the notes file when NotesFileHasBeenModifyed last reloaded it; it starts
		/// at DateTime.MinValue, so the first check of an existing notes file reloads it.
		/// </summary>
		private DateTime lastNoteFileWriteTime;

		public DirectoryInfo Folder { get { return m_folder; } }
		public MilaVio.Observation.Definition.Context.RallazoContext Context { get; set; }
		public MilaVio.Observation.Process.RallazoProcessId ProcessId { get; set; }

		/// <summary>
		/// Observations keyed by name; LoadXmlObservation replaces an entry with the same name,
		/// while AddNewObservation refuses one.
		/// </summary>
		private Dictionary<String,RallazoObservation> m_dicObservation = new Dictionary<string, RallazoObservation>();
		public Dictionary<String, RallazoObservation> OBSERVATIONS { get { return m_dicObservation; } }

		public String NoteText = "";
		#endregion properties

		#region constructor

		public RallazoSession()
		{
			Raz();
		}

		#endregion constructor

		#region public methods

		/// <summary>
		/// Resets the session to blank notes, a new context and process id, no observations and the
		/// configured default folder. LoadXml calls it first, so anything not found in the XML
		/// keeps these defaults.
		/// </summary>
		public void Raz()
		{
			NoteText = "";
			Context = new MilaVio.Observation.Definition.Context.RallazoContext();

			ProcessId = new RallazoProcessId();


			m_dicObservation = new Dictionary<string, RallazoObservation>();
			m_folder = MilaVio.Config.RallazoConfig.INSTANCE.SessionDefaultFolder;
		}

		/// <summary>
		/// Saves the settings with the new folder, then reloads them so the observations and notes
		/// of that folder are read. The process id is copied before the reload and put back after,
		/// because LoadXml replaces it with the one from the file. Returns false if the folder is
		/// missing, if saving fails (no reload then), or if the reload reports a failure.
		/// </summary>
		public bool SetWorkingFolder( DirectoryInfo p_folder)
		{
			if (!p_folder.Exists)
				return false;

			this.m_folder = p_folder;
			if (!this.SaveXml())
				return false;

			bool success = true;
			RallazoProcessId currentProcessId = ProcessId.Duplicate();

			// it will also load the process id... erasing the current one
			if (!LoadXml(true))
				success = false;

			ProcessId = currentProcessId;

			return success;
		}

		/// <summary>
		/// Fails when the folder is missing, or when Dictionary.Add throws, e.g. on a name already
		/// present or a null name; nothing is written to disk here.
		/// </summary>
		public bool AddNewObservation( RallazoObservation p_inObs)
		{
			if (!Folder.Exists)
			{
				RallazoLogger.LogError(
					String.Format(RallazoStrings.RallazoSession_AddNewObservation_InexistingFolder, Folder),
					LogLevel.Basic, false);
				return false;
			}

			try
			{
				m_dicObservation.Add(p_inObs.Name, p_inObs);
			}
			catch (Exception e)
			{
				RallazoLogger.LogError( 
					String.Format(RallazoStrings.RallazoSession_AddNewObservation_failure, e.Message ), 
					LogLevel.Basic, true);
					return false;
			}

			return true;
		}

		/// <summary>
		/// A file already in the session folder is returned as is; otherwise it is copied in under
		/// its own name. If a file of that name already exists there, it is reused only when
		/// RallazoFile.IsIdentical reports both identical; else the import fails and the existing
		/// file is left in place.
		/// </summary>
		public bool ImportFileInSession( FileInfo file, out FileInfo out_file )
		{
			out_file = null;

			if ( !file.Exists )
			{
				RallazoLogger.LogError(RallazoStrings.UCimageBasket_cantAddInexistingImage + file.FullName,
													LogLevel.Basic, false);
				return false;
			}

			if ( !RallazoFile.IsFolderIdentical(file.Directory, Folder) )
			{
				string filename = Folder.FullName + "\\" + file.Name;

				if (File.Exists(filename))
				{
					if (RallazoFile.IsIdentical(file.FullName, filename))
						out_file = new FileInfo(filename);
					else
					{
						RallazoLogger.LogError(RallazoStrings.UCimageBasket_cantAddSameNameImage + " \"" + filename + "\"",
													LogLevel.Basic, false);
						return false;
					}
				}
				else
				{
					try
					{
						RallazoLogger.LogInfo(RallazoStrings.UCimageBasket_copyingImage + filename, LogLevel.Basic, false);
						// Overwrite is false, so a file that appears between the Exists check and
						// this copy raises an exception, which is logged and returns false.
						out_file = file.CopyTo(filename, false);
					}
					catch (Exception error)
					{
						RallazoLogger.LogError(RallazoStrings.UCimageBasket_AddImageError + error.Message,
						LogLevel.Basic, false);
						return false;
					}
				}
			}
			else // No need to import
			{
				out_file = file;
			}

			return true;
		}

		/// <summary>
		/// Reloads NoteText only when the notes file is newer than the last reload, and returns
		/// true in that case. LoadNotes takes the same lock again, which the reentrant Monitor
		/// allows.
		/// </summary>
		public bool NotesFileHasBeenModifyed()
		{
			lock (RallazoSession.s_FileExtention)
			{
				FileInfo file = GetNotesFileInfo();

				if (file.LastWriteTime > lastNoteFileWriteTime)
				{
					LoadNotes();

					lastNoteFileWriteTime = file.LastWriteTime;

					return true;
				}
				else // nothing to do
					return false;
			}
		}

		/// <summary>
		/// Replaces the content of the file GetNotesFileInfo picks with NoteText; with no notes
		/// file yet, this creates one named after today's date. lastNoteFileWriteTime is not
		/// updated, so the next NotesFileHasBeenModifyed call sees the new write time and reloads
		/// the text just saved.
		/// </summary>
		public bool SaveNote()
		{
			lock (RallazoSession.s_FileExtention)
			{
				try
				{
					if (!Folder.Exists)
						return false;

					// Overwrite the file
					using (StreamWriter outputFile = new StreamWriter(GetNotesFileInfo().FullName, false))
					{
						outputFile.Write(NoteText);
					}

					return true;
				}
				catch (Exception e)
				{
					RallazoLogger.LogError(
						String.Format(RallazoStrings.RallazoSession_SaveNote_error, e.Message ),
						LogLevel.Basic, false);
					return false;
				}
			}
		}

		/// <summary>
		/// Uses the first "*.notes.rallazo" file found. When there is none, it builds a name with
		/// today's date, e.g. "Notes 20240131.notes.rallazo", so a new file is created on the next
		/// save.
		/// </summary>
		public FileInfo GetNotesFileInfo()
		{
			FileInfo inFile;

			FileInfo[] files = Folder.GetFiles("*."+s_notesFileExt );
			if (files.Length > 0)
			{
				// get the first notes file containing all the notes
				inFile = files[0];
			}
			else
			{
				inFile = new FileInfo( this.Folder?.ToString() + "\\Notes " + DateTime.Now.ToString("yyyyMMdd") + "." + s_notesFileExt );
			}

			return inFile;
		}

		/// <summary>
		/// Reads the first notes file the folder lists, the same choice GetNotesFileInfo makes.
		/// With no notes file the text is cleared and the call still succeeds; false comes only
		/// from a missing folder or an exception.
		/// </summary>
		public bool LoadNotes()
		{
			lock (RallazoSession.s_FileExtention)
			{
				try
				{
					if (!Folder.Exists)
						return false;

					FileInfo inFile;

					FileInfo[] files = Folder.GetFiles("*." + s_notesFileExt);
					if (files.Length > 0)
					{
						// get the first notes file containing all the notes
						inFile = files[0];
					}
					else
					{
						this.NoteText = "";
						return true;
					}

					// Read the content of the text file
					using (var sr = new StreamReader(inFile.OpenRead()))
					{
						this.NoteText = sr.ReadToEnd();
					}

					return true;

				}
				catch (Exception e)
				{
					RallazoLogger.LogError(
						String.Format( RallazoStrings.RallazoSession_LoadNotes_error , e.Message),
						LogLevel.Basic, false);
					return false;
				}
			}

		}

		/// <summary>
		/// Writes to a temporary file next to the target, then deletes the old file and moves the
		/// new one in, so a failure while writing leaves the previous settings file untouched.
		/// </summary>
		public bool SaveXml()
		{
			try
			{
				XmlDocument xmlDoc = RallazoXmlTools.CreateXmlDoc();
				XmlNode node = xmlDoc.CreateElement("Session");
				xmlDoc.AppendChild(node);

				// LoadXml reads the process id element only when this value is at least 2; older
				// files keep the process id that Context.ReadXml gives.
				int version = 2;

				//-----------
				//Attributes

				RallazoXmlTools.SetAttribute(node, "Version", version.ToString(), true);
				RallazoXmlTools.SetAttribute(node, "Folder", Folder.FullName, true);

				Context.WriteXml(node);
				this.ProcessId.WriteXml(node);

				if (!Directory.Exists(SessionConfigFilename.Directory.FullName))
					SessionConfigFilename.Directory.Create();

				string tmpFilename = SessionConfigFilename.FullName + ".tmp";
				xmlDoc.Save(tmpFilename);

				// delete existing config file
				if (File.Exists(SessionConfigFilename.FullName))
				{
					SessionConfigFilename.Delete();
				}

				File.Move(tmpFilename, SessionConfigFilename.FullName);

				RallazoLogger.LogInfo(RallazoStrings.RallazoSession_saveXml_success,LogLevel.Expert, false);
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(
					String.Format(RallazoStrings.RallazoSession_saveXml_error, e.Message), 
					LogLevel.Basic, false);
				return false;
			}

			return true;
		}

		public bool LoadXml( bool loadObservation = true)
		{
			bool success = true;
		
			FileInfo fileInfo = new FileInfo(RallazoSession.SessionConfigFilename.FullName);

			try
			{
				// Raz also sets the folder back to the default; only the Folder attribute read
				// below points the session at its saved folder.
				this.Raz();

				// Open the XML file
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(fileInfo.FullName);

				System.Xml.XmlNode node = RallazoXmlTools.FindNode(xmlDoc, "Session", false);

				// A file without a Session node is logged but not counted as a failure, and
				// loading goes on in the default folder set by Raz.
				if (node == null)
				{
					RallazoLogger.LogError(
						String.Format(RallazoStrings.RallazoSession_loadXml_invalidFile, fileInfo.FullName),
						LogLevel.Basic, false);
				}
				else
				{
					//-----------
					//Attributes
					double version = 1.0;
					RallazoXmlTools.ReadAttribute(node, "Version", out version);

					string folder = "";
					if ( RallazoXmlTools.ReadAttribute(node, "Folder", out folder) )
						this.m_folder = new DirectoryInfo(folder);

					RallazoProcessId inPid;
					// Context.ReadXml supplies the process id; for version 2 and later, inPid then
					// reads its own element from the same node.
					if (!Context.ReadXml(node,out inPid))
						success = false;

					if (version >= 2.0 )
					{
						if (!inPid.ReadXml(node))
							success = false;
					}

					this.ProcessId = inPid;
				}

				// charger les observations
				if (loadObservation)
				{
					IEnumerable<FileInfo> files = this.Folder.EnumerateFiles("*." + RallazoObservation.FileExtension, SearchOption.TopDirectoryOnly);

					// these are listed randomly, do a basic sort by filename
					List<FileInfo> fileInfos = new List<FileInfo>();
					foreach (var file in files)
					{
						fileInfos.Add(file);
					}

					// Adjacent swaps order the files by String.Compare on the name. For "b", "a",
					// "c", the first pass swaps the first two, giving "a", "b", "c". The outer
					// loop runs Count passes, so any starting order ends sorted.
					for (int i = 0; i < fileInfos.Count; i++)
					{
						for (int j = 1; j < fileInfos.Count; j++)
						{
							if (String.Compare(fileInfos[j].Name,fileInfos[j-1].Name) < 0)
							{
								FileInfo f = fileInfos[j];
								fileInfos[j] = fileInfos[j - 1];
								fileInfos[j - 1] = f;
							}
						}
					}

					foreach (FileInfo fileInfo_observation in fileInfos)
					{
						RallazoObservation obs;
						// A failed observation is logged and marks the whole load as failed, but
						// the remaining files are still loaded.
						if ( !LoadXmlObservation( fileInfo_observation.FullName, out obs )  )
						{
							RallazoLogger.LogError(
								String.Format( RallazoStrings.RallazoSession_loadXml_error, "Observation not loaded: " + fileInfo_observation.Name),
								LogLevel.Basic, false);
							success = false;
						}
					}
				}

				LoadNotes();
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.RallazoSession_loadXml_error, e.Message) ,LogLevel.Basic, false);
				return false;
			}

			return success;
		}

		/// <summary>
		/// When the name is already present, the new observation replaces the old one with a
		/// warning, so among same-named files the last in sorted order is kept.
		/// </summary>
		public bool LoadXmlObservation ( String p_filename, out RallazoObservation p_outObservation )
		{
			p_outObservation = new RallazoObservation();

			if (!p_outObservation.Load(p_filename))
				return false;

			if (m_dicObservation.ContainsKey(p_outObservation.Name))
			{
				RallazoLogger.LogWarning(
					String.Format(RallazoStrings.RallazoSessionWarningSameObservationName, p_outObservation.Name),
					LogLevel.Basic, true);
				m_dicObservation[p_outObservation.Name] = p_outObservation;
			}
			else
				m_dicObservation.Add(p_outObservation.Name, p_outObservation);

			return true;
		}

		#endregion public methods
	}

}
