/*
 * Drives a session panel that shows the session folder, its notes and its observations, and lets
 * the user create, copy, rename, remove, export, clean and re-parameter observations. The session
 * lives in RallazoRunningContext.Instance, so every handler reads and writes that shared state.
 * SetWorkingFolder is the central reload: it fills the note box and rebuilds the list in
 * creation-date order. Each list item wraps one RallazoObservation in its ContentUI, and a
 * selection sets the context's ActiveObservation and raises OnObservationChanged. Note text is
 * mirrored between the inline box and the context's WinNote window, saved when focus is lost, and
 * reloaded from disk by a one-second timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using System.IO;

using MilaVio.Observation.Process;
using MilaVio.Common.Log;
using System.Timers;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Observation;

namespace MilaVio.Session
{
    /// <summary>
    /// Logique d'interaction pour UserControl_session.xaml
    /// </summary>
    public partial class UserControl_session : UserControl
    {
        /// <summary>
        /// Raised after the active observation is set or cleared; the flag it carries is true only
        /// right after CreateObservation adds a new observation.
        /// </summary>
        public event SelectedObservationEventHandler OnObservationChanged;

        /// <summary>
        /// Raised by the context button so the hosting view can react; this control does nothing
        /// else on that click.
        /// </summary>
        public event EventHandler OnButtonContextClick;

        /// <summary>
        /// The session is not stored here: it is read from and written to the shared running
        /// context, so assigning it replaces the session for every other user of that context.
        /// </summary>
        public RallazoSession SessionData
        {
            get { return RallazoRunningContext.Instance.Session; }
            set { RallazoRunningContext.Instance.Session = value; }
        }

        /// <summary>
        /// A System.Timers.Timer, so Elapsed runs on a thread-pool thread and not on the UI thread;
        /// OnTimer_CheckNotesFile has to marshal its UI write.
        /// </summary>
        private Timer m_timerCheckNotesFile = new Timer();
        /// <summary>
        /// Placeholder until initialization captures the context button's real background, which
        /// RefreshSessionContextStatus restores for a Complete status.
        /// </summary>
        private Brush m_brushBackgrdDefault = Brushes.Transparent;

        public UserControl_session()
        {
            InitializeComponent();
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // Strings are set before anything else so every label and menu header is filled in
            // even if loading the folder fails below.
            LoadStrings();

            // Must be captured before SetWorkingFolder, because that call runs
            // RefreshSessionContextStatus, which may already paint the button red or orange.
            m_brushBackgrdDefault = button_context.Background;

            if (SessionData != null)
            {
                // With no session yet, the folder box, note and list stay empty until a folder is
                // set later through the subscription below or the folder box.
                SetWorkingFolder(SessionData.Folder);
            }

            // Both WinNote handlers keep the inline note box and the external note window in step:
            // text changes are mirrored, and focus loss saves the note.
            RallazoRunningContext.Instance.WinNote.OnTextChanged += OnExternalNoteChanged;
            RallazoRunningContext.Instance.WinNote.OnFocusLost += OnExternalNoteLosedFocus;
            RallazoRunningContext.Instance.OnSessionFolderChanged += OnSessionFolderChanged;

            // The notes file is checked every second, so edits made outside reach the note box.
            m_timerCheckNotesFile.AutoReset = true;
            m_timerCheckNotesFile.Elapsed += OnTimer_CheckNotesFile;
            m_timerCheckNotesFile.Interval = 1000;
            m_timerCheckNotesFile.Start();
        }

        /// <summary>
        /// The folder arrives as a string, so it is wrapped in a DirectoryInfo; SetWorkingFolder
        /// then marks it red and logs it if it does not exist.
        /// </summary>
        void OnSessionFolderChanged(object source, string folder)
        {
            SetWorkingFolder(new DirectoryInfo(folder));
        }

        /// <summary>
        /// Fills every visible caption from the localized resources. The copy menu item reuses the
        /// copy button text with "..." appended.
        /// </summary>
        private void LoadStrings()
        {
            label_title.Content = MilaVio.Resources.Localization.RallazoStrings.UCSession_title;
            button_ChangeFolder.Content = MilaVio.Resources.Localization.RallazoStrings.UCSession_changeFolder;
            button_OpenFolder.Content = MilaVio.Resources.Localization.RallazoStrings.UCSession_exploreFolder;
            button_context.Content = MilaVio.Resources.Localization.RallazoStrings.UCSession_defaultParameters;
            groupbox_note.Header = MilaVio.Resources.Localization.RallazoStrings.UCSession_groupbox_note;
            button_note.Content = MilaVio.Resources.Localization.RallazoStrings.UCSession_externalEditor;
            button_noteTimeStamp.Content = MilaVio.Resources.Localization.RallazoStrings.UCSession_addTimeStamp;
            groupbox_observation.Header = MilaVio.Resources.Localization.RallazoStrings.UCSession_groupbox_observationList;
            button_ObservationNew.Content = MilaVio.Resources.Localization.RallazoStrings.UCSession_observationNew;
            button_ObservationCopy.Content = MilaVio.Resources.Localization.RallazoStrings.UCSession_observationCopy;
            button_ObservationRemove.Content = MilaVio.Resources.Localization.RallazoStrings.UCSession_observationRemove;
            button_ArchiveSession.Content = MilaVio.Resources.Localization.RallazoStrings.Archivate;

            obsMenuItem_export.Header = MilaVio.Resources.Localization.RallazoStrings.UCObservation_export;
            obsMenuItem_Rename.Header = MilaVio.Resources.Localization.RallazoStrings.UCObservation_rename;
            obsMenuItem_copy.Header = MilaVio.Resources.Localization.RallazoStrings.UCSession_observationCopy + "...";
            obsMenuItem_Clean.Header = MilaVio.Resources.Localization.RallazoStrings.CleanUpIntermediateFiles;
            obsMenuItem_SetDefault.Header = MilaVio.Resources.Localization.RallazoStrings.UC_Session_UseAsDefaultProcess;
            obsMenuItem_GetParametersFrom.Header = MilaVio.Resources.Localization.RallazoStrings.ApplyParametersFrom;
        }

        /// <summary>
        /// LostFocus is a routed event, so this also runs when a child such as the note box loses
        /// focus; the note is saved only if its text differs from the session's.
        /// </summary>
        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            textbox_Note_LostFocus(sender, e);
        }

        /// <summary>
        /// Polls whether the notes file changed on disk. Because the timer runs on a worker thread,
        /// the text assignment is queued to the control's dispatcher.
        /// </summary>
        private void OnTimer_CheckNotesFile(Object sender, ElapsedEventArgs args)
        {
            if (SessionData.NotesFileHasBeenModifyed())
            {
                // Ecriture à partir du thread propriètaire de l'objet graphique
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                    {
                        textbox_Note.Text = SessionData.NoteText;
                    }));
            }
        }

        /// <summary>
        /// Checks the event for subscribers first, so raising it with no listener does nothing.
        /// </summary>
        private void NotifyObservationChanged(bool p_inNewObservation)
        {
            if (OnObservationChanged != null)
                OnObservationChanged(this, new SelectedObservationEventArgs(p_inNewObservation));
        }

        // Un item (observation) a été sélectionné
        private void listBox_observation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The wait cursor covers the time spent switching the context's active observation,
            // and the old cursor is put back at the end in both branches.
            Cursor oldcursor = this.Cursor;
            this.Cursor = Cursors.Wait;
            if (listBox_observation.SelectedItem != null)
            {
                // Every item was added by AddObservationToList, so each one is a list item whose
                // ContentUI holds a RallazoObservation, and this double cast relies on that.
                RallazoObservation o = (RallazoObservation)((Resources.Style.IPrivitoListBoxItem)listBox_observation.SelectedItem).ContentUI;
                RallazoRunningContext.Instance.ActiveObservation = o;

                // Copying needs a source observation, so the copy button and menu item follow
                // whether there is a selection.
                obsMenuItem_copy.IsEnabled = button_ObservationCopy.IsEnabled = true;
                NotifyObservationChanged(false);
            }
            else
            {
                // An empty selection clears the active observation and still notifies listeners,
                // with the new-observation flag false.
                obsMenuItem_copy.IsEnabled = button_ObservationCopy.IsEnabled = false;
                RallazoRunningContext.Instance.ActiveObservation = null;
                NotifyObservationChanged(false);
            }
            this.Cursor = oldcursor;
        }

        /// <summary>
        /// Forwards the click with the original routed args; with no subscriber the click has no
        /// effect.
        /// </summary>
        private void button_context_Click(object sender, RoutedEventArgs e)
        {
            if (OnButtonContextClick != null)
                OnButtonContextClick(this, e);
        }

        /// <summary>
        /// The flag is handed to Window_CreateObservation unchanged: the New button passes true and
        /// the Copy button passes false. The observation is saved to disk before it is added to the
        /// session. If saving fails, nothing is added. If AddNewObservation returns false, the file
        /// stays written but no list item appears.
        /// </summary>
        private void CreateObservation(bool p_inFromSession)
        { 
            // Without an existing session folder there is nowhere to save the observation, so the
            // dialog is not even shown.
            if( ! SessionData.Folder.Exists )
            {
                RallazoLogger.LogError(MilaVio.Resources.Localization.RallazoStrings.UCSession_createObservaton_FolderError, LogLevel.Basic, false);
                return;
            }

            Window_CreateObservation w = new Window_CreateObservation(p_inFromSession);
            Nullable<bool> dialogresult = w.ShowDialog();
            // ShowDialog returns a nullable bool; anything other than true, such as Cancel, leaves
            // the session unchanged.
            if (dialogresult.Value == true)
            {
                RallazoObservation obs = w.GetNewObservation();
                if (!obs.Save())
                {
                    RallazoLogger.LogError(MilaVio.Resources.Localization.RallazoStrings.UCSession_createObservaton_CannotSaveFile, LogLevel.Basic, false);
                    return;
                }

                if(SessionData.AddNewObservation(obs))
                {
                    // Ajoute le nouveau processus à la liste
                    listBox_observation.SelectedIndex = AddObservationToList(obs);
                    // Setting SelectedIndex above raises the selection handler, which sets the
                    // active observation and notifies with false. This second notification then
                    // marks it as a new observation.
                    NotifyObservationChanged(true);
                }
            }
        }

        private void button_ObservationNew_Click(object sender, RoutedEventArgs e)
        {
            CreateObservation(true);
        }

        private void button_ObservationCopy_Click(object sender, RoutedEventArgs e)
        {
            CreateObservation(false);
        }

        /// <summary>
        /// Builds one list item for an observation and returns its index from Items.Add, so callers
        /// can select it at once. The background shows the source-data status. The text colour
        /// shows the process-data status.
        /// </summary>
        private int AddObservationToList(RallazoObservation newObs)
        {
            Resources.Style.UserControl_ListBoxItem listboxitem = new Resources.Style.UserControl_ListBoxItem();
            listboxitem.ContentUI = newObs;
            listboxitem.SetBackgroundBrush(Observation.Common.RallazoStatus.GetBrush(newObs.GetStatus_SourceData(), true));
            Observation.Common.ERallazoStatus status = newObs.GetStatus_ProcessData();
            // Text is bold only when the process status is Complete or Incomplete; any other
            // status keeps normal weight.
            bool inBold = status == Observation.Common.ERallazoStatus.Complete || status == Observation.Common.ERallazoStatus.Incomplete;
            listboxitem.SetForegroungBrush(Observation.Common.RallazoStatus.GetColorText(status), inBold);
            // Left mouse up is hooked as well because clicking the item that is already selected
            // raises no SelectionChanged; OnObservationSelected re-runs the handler for that case.
            listboxitem.MouseLeftButtonUp += OnObservationSelected;
            return listBox_observation.Items.Add(listboxitem);
        }

        /// <summary>
        /// Calls the selection handler with null event args, which it never reads, so re-clicking
        /// the current item re-sets the active observation and notifies again.
        /// </summary>
        private void OnObservationSelected(object sender, MouseButtonEventArgs e)
        {
            if (listBox_observation.SelectedItem != null)
                listBox_observation_SelectionChanged(this, null);
        }

        /// <summary>
        /// Can be called from any thread: off the UI thread it re-queues itself on the dispatcher
        /// and returns at once, so the brushes are only changed on the UI thread. It recolours
        /// items in place with the same rules as AddObservationToList, without rebuilding the list.
        /// </summary>
        public void RefreshObservationStatus()
        {
            if (!this.Dispatcher.CheckAccess())                // if the calling thread is different from the dispatcher thread
            {
                this.Dispatcher.InvokeAsync(new Action(delegate()
                    {
                        RefreshObservationStatus();
                    }));
                return;
            }

            foreach (Resources.Style.IPrivitoListBoxItem item in listBox_observation.Items)
            {
                RallazoObservation obs = (RallazoObservation)item.ContentUI;
                item.SetBackgroundBrush(Observation.Common.RallazoStatus.GetBrush(obs.GetStatus_SourceData(), true));
                Observation.Common.ERallazoStatus status = obs.GetStatus_ProcessData();
                bool inBold = status == Observation.Common.ERallazoStatus.Complete || status == Observation.Common.ERallazoStatus.Incomplete;
                item.SetForegroungBrush(Observation.Common.RallazoStatus.GetColorText(obs.GetStatus_ProcessData()), inBold);
            }
        }

        /// <summary>
        /// Asks for confirmation once for the whole selection; anything but OK cancels.
        /// </summary>
        private void button_ObservationRemove_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(MilaVio.Resources.Localization.RallazoStrings.UCSession_observationRemoveWarning, "", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;

            // The selection is copied first because removing items from Items changes
            // SelectedItems, and enumerating it while removing would fail.
            List<object> ToRemove = new List<object>(this.listBox_observation.SelectedItems.Count);
            foreach (object item in this.listBox_observation.SelectedItems)
            {
                ToRemove.Add(item);
            }

            foreach(object item in ToRemove)
            {
                RallazoObservation obs = (RallazoObservation)((Resources.Style.IPrivitoListBoxItem)item).ContentUI;
                // The path is built from the folder, the name made valid as a file name, a dot and
                // the observation extension. If no file exists at that path, the observation stays
                // in the list and in the session.
                FileInfo file = new FileInfo(SessionData.Folder?.ToString() + "\\" + RallazoFileDlg.GetValidFileName(obs.Name) + "." +
                                             RallazoObservation.FileExtension);
                if (file.Exists)
                {
                    // The file delete comes first, so if it throws, the list item and session
                    // entry are kept and only the error is logged.
                    try
                    {
                        // Supprime le fichier de l'observation
                        file.Delete();

                        // Retire l'item de la liste
                        listBox_observation.Items.Remove(item);

                        // Retire l'obseration des données session
                        SessionData.OBSERVATIONS.Remove(obs.Name);

                        // Déselectionne l'observation
                        RallazoRunningContext.Instance.ActiveObservation = null;
                        // Each removal clears the active observation and notifies, so listeners
                        // see one change per removed observation.
                        NotifyObservationChanged(false);

                    }
                    catch (Exception exp)
                    {
                        RallazoLogger.LogError(MilaVio.Resources.Localization.RallazoStrings.UCSession_removeObservaton_error + exp.Message, LogLevel.Basic, false);
                    }
                }
            }
        }

        /// <summary>
        /// Compares by name over every item; if several share the name the last one ends up
        /// selected, and with no match the selection is unchanged. Setting SelectedItem raises the
        /// normal selection handler.
        /// </summary>
        public void SelectObservation(string observation_name)
        {
            foreach (Resources.Style.IPrivitoListBoxItem item in listBox_observation.Items)
            {
                if (((RallazoObservation)(item.ContentUI)).Name == observation_name)
                {
                    listBox_observation.SelectedItem = item;
                }
            }
        }

        private void listBox_observation_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Finds a start folder for the picker. It climbs from the session folder to its nearest
        /// existing ancestor and falls back to the user document folder. Then it steps one level up
        /// so siblings are visible. For a missing a\b\c where a\b exists, the picker opens at a.
        /// </summary>
        private void button_ChangeFolder_Click(object sender, RoutedEventArgs e)
        {
            DirectoryInfo root = SessionData.Folder;
            while (root != null)
            {
                if (root.Exists)
                    break;
                root = root.Parent;
            }

            if (root == null)
                root = new DirectoryInfo(RallazoConfig.UserDocumentFolder);

            if(root.Parent != null)
                root = root.Parent;

            DirectoryInfo selected;
            if (RallazoSelectFolderDlg.Show(out selected, root.FullName))
            {
                // No reload happens here; the control's reload path is the OnSessionFolderChanged
                // handler subscribed at initialization.
                RallazoRunningContext.NotifySessionFolderChanged(selected.FullName);
            }
        }

        /// <summary>
        /// Central reload of the panel. The path box is updated first, even for a missing folder,
        /// so the user sees what was asked. A missing folder turns the box red, is logged, and
        /// leaves the note and list as they were. If the session cannot switch folder, the error is
        /// logged and loading goes on. Any exception is logged as a warning, and whatever was
        /// already updated stays.
        /// </summary>
        public void SetWorkingFolder(DirectoryInfo p_inWorkingFolder)
        {
            try
            {
                this.textbox_sessionFolder.Text = p_inWorkingFolder.FullName;
                textbox_sessionFolder.Background = p_inWorkingFolder.Exists ? Brushes.Transparent : Brushes.Red;
                textbox_sessionFolder.ToolTip = p_inWorkingFolder.FullName;
                FolderTextToEnd();

                if (!p_inWorkingFolder.Exists)
                {
                    RallazoLogger.LogError(string.Format(MilaVio.Resources.Localization.RallazoStrings.UCSession_SetWorkingFolder_FolderDoesNotExist, p_inWorkingFolder.FullName), LogLevel.Basic, true);
                    return;
                }

                // The session switch happens only after the existence check, so the note and list
                // below are read from the newly set folder.
                if (!SessionData.SetWorkingFolder(p_inWorkingFolder))
                {
                    RallazoLogger.LogError(string.Format(MilaVio.Resources.Localization.RallazoStrings.UCSession_SetWorkingFolder_Error, p_inWorkingFolder.FullName), LogLevel.Basic, true);
                }

                textbox_Note.Text = SessionData.NoteText;
                // The list is rebuilt from scratch, which drops the current selection.
                listBox_observation.Items.Clear();

                // Classe les observations par ordre de date
                List<RallazoObservation> observations = new List<RallazoObservation>(SessionData.OBSERVATIONS.Count); 
                // Insertion sort by CreationDate. Each observation goes before the first one with
                // a later date, so equal dates keep their dictionary order. With dates 3, 1, 2 the
                // list grows [3], then [1,3], then [1,2,3].
                foreach (RallazoObservation o in SessionData.OBSERVATIONS.Values)
                {
                    bool added = false;
                    for (int i = 0; i < observations.Count; i++)
                    {
                        if (observations[i].CreationDate.CompareTo(o.CreationDate) > 0)
                        {
                            observations.Insert(i, o);
                            added = true;
                            break;
                        }
                    }
                    if (!added)
                        observations.Add(o);
                }
                foreach (RallazoObservation o in observations)
                {
                    AddObservationToList(o);
                }

                // Runs last so the context button colour and the New button state match the
                // session that has just been loaded.
                RefreshSessionContextStatus();
            }
            catch (Exception exept)
            {
                RallazoLogger.LogWarning(MilaVio.Resources.Localization.RallazoStrings.UCSession_removeObservaton_setWorkingFolderFailure + exept.Message, LogLevel.Basic, false);
            }
        }

        /// <summary>
        /// Colours the context button from the session context status: Complete restores the
        /// default background, Missing gives red, and any other status gives orange.
        /// </summary>
        public void RefreshSessionContextStatus()
        {
            switch (SessionData.Context.Status)
            {
                case Observation.Common.ERallazoStatus.Complete:
                    button_context.Background = m_brushBackgrdDefault;
                    break;
                case Observation.Common.ERallazoStatus.Missing:
                    button_context.Background = Brushes.Red;
                    break;
                default:
                    button_context.Background = Brushes.Orange;
                    break;
            }

            // New observation is enabled only when the session has a known process type whose
            // inventory definition has a non-empty name.
            button_ObservationNew.IsEnabled = SessionData.ProcessId.Type != ERallazoProcessType.Unknown && RallazoRunningContext.Instance.ProcessInventory[SessionData.ProcessId].Definition.Name.Length > 0 ? true : false;
        }

        /// <summary>
        /// Copies text only when it differs, so the text change this causes in textbox_Note does
        /// not echo back to the external window endlessly.
        /// </summary>
        void OnExternalNoteChanged(object source, EventArgs e)
        {
            if (textbox_Note != null && textbox_Note.Text != RallazoRunningContext.Instance.WinNote.Text)
                textbox_Note.Text = RallazoRunningContext.Instance.WinNote.Text;
        }

        /// <summary>
        /// Leaving the external window saves through the same path as the inline box; the inline
        /// text already mirrors the window through OnExternalNoteChanged.
        /// </summary>
        void  OnExternalNoteLosedFocus(object source, EventArgs e)
        {
            textbox_Note_LostFocus(source, new RoutedEventArgs());
        }

        /// <summary>
        /// The external editor is filled from the session's stored NoteText, not from the inline
        /// box, and is only shown once its window reports that it is initialized.
        /// </summary>
        private void button_note_Click(object sender, RoutedEventArgs e)
        {
            if (RallazoRunningContext.Instance.WinNote.IsInitialized)
            {
                RallazoRunningContext.Instance.WinNote.Show();
                RallazoRunningContext.Instance.WinNote.Text = SessionData.NoteText;
                RallazoRunningContext.Instance.WinNote.Activate();
            }
        }

        /// <summary>
        /// Pushes inline edits to the external window, skipping the push when its inner text box
        /// does not exist yet or already holds the same text; this inequality stops a change loop
        /// with OnExternalNoteChanged.
        /// </summary>
        private void textbox_Note_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (RallazoRunningContext.Instance.WinNote.textbox_text != null &&
                RallazoRunningContext.Instance.WinNote.textbox_text.Text != textbox_Note.Text)
                RallazoRunningContext.Instance.WinNote.Text = textbox_Note.Text;
        }

        /// <summary>
        /// Writes the note only when it differs from the session's copy, so repeated focus changes
        /// without edits do not rewrite the file.
        /// </summary>
        private void textbox_Note_LostFocus(object sender, RoutedEventArgs e)
        {
            if (SessionData != null && textbox_Note != null && SessionData.NoteText != textbox_Note.Text)
            {
                SessionData.NoteText = textbox_Note.Text;
                SessionData.SaveNote();
            }
        }

        /// <summary>
        /// Inserts a culture-formatted date and time followed by a space at the caret. Focus then
        /// returns with the caret after the stamp. With the caret at 5 and a 17-character stamp, it
        /// ends at 22.
        /// </summary>
        private void button_noteTimeStamp_Click(object sender, RoutedEventArgs e)
        {
            int caretindex = textbox_Note.CaretIndex;

            string timestamp = DateTime.Now.ToShortDateString() + "-" + DateTime.Now.ToShortTimeString() + " ";
            textbox_Note.Text = textbox_Note.Text.Insert(caretindex, timestamp);

            this.textbox_Note.Focus();
            this.textbox_Note.CaretIndex = caretindex + timestamp.Length;
        }

        private void textbox_sessionFolder_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Renames the selected observation by saving it under a new file. This runs only when the
        /// session still has the old name, the dialog returns a path different from the old one,
        /// and no file exists there. The old file is deleted only after the new save succeeds.
        /// </summary>
        public void ChangeCurrentObsevationName()
        {
            if (listBox_observation.SelectedItem != null)
            {
                RallazoObservation obs = (RallazoObservation)((Resources.Style.IPrivitoListBoxItem)listBox_observation.SelectedItem).ContentUI;
                string oldname = obs.Name;
                FileInfo oldfile = obs.GetFilename();
                if (SessionData.OBSERVATIONS.ContainsKey(oldname))
                {
                    FileInfo newfile;
                    string currentFileName = oldfile.FullName;
                    // Strips the extension and the dot before it, repeating as long as the name
                    // still ends with the extension, so "x.ext.ext" becomes "x" for the dialog's
                    // suggested name.
                    while (currentFileName.EndsWith(RallazoObservation.FileExtension))
                        currentFileName = currentFileName.Substring(0, currentFileName.Length - RallazoObservation.FileExtension.Length - 1);

                    if (RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_Observation, true, currentFileName, out newfile)
                       && oldfile.FullName != newfile.FullName
                       && !newfile.Exists)
                    {
                        // l'observation ne peut plus contenir de process puisque son nom a changé
                        obs.ResetProcess();
                        // The new name is the chosen file name without its extension and dot, so
                        // the key in OBSERVATIONS and the name used for the file stay the same.
                        obs.Name = newfile.Name.Substring(0, newfile.Name.Length - RallazoObservation.FileExtension.Length - 1);

                        if (obs.Save())
                        {
                            // delete old file
                            oldfile.Delete();
                            // change obs indexer into session
                            SessionData.OBSERVATIONS.Remove(oldname);
                            // The dictionary entry is re-keyed by removing the old name and adding
                            // the new one; adding throws if another observation already uses the
                            // new name.
                            SessionData.OBSERVATIONS.Add(obs.Name, obs);

                            // change UI
                            listBox_observation.Items.Remove(listBox_observation.SelectedItem);
                            // The item is removed and re-added instead of edited, so the renamed
                            // observation moves to the end of the list and is selected again
                            // there.
                            this.listBox_observation.SelectedIndex = AddObservationToList(obs);
                        }
                        else
                        {
                            // rename failed
                            obs.Name = oldname;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens Windows Explorer on the session folder; a null folder is only logged.
        /// </summary>
        private void button_OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            // Ouvre l'explorateur au dossier du projet
            if (SessionData.Folder != null)
                System.Diagnostics.Process.Start("explorer", SessionData.Folder.FullName);
            else
                RallazoLogger.LogError("Cannot explore null folder : the session data does not contain a valid folder.", LogLevel.Basic, true);
        }

        /// <summary>
        /// Pressing Enter in the folder box applies the typed path. An invalid path that makes
        /// DirectoryInfo throw is ignored, and the box keeps the text.
        /// </summary>
        private void textbox_sessionFolder_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    DirectoryInfo folder = new DirectoryInfo(this.textbox_sessionFolder.Text);
                    SetWorkingFolder(folder);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// A triple click selects the whole path, since a double click only selects one word.
        /// </summary>
        void textbox_sessionFolder_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 3)
            {
                textbox_sessionFolder.SelectAll();
            }
        }

        private void textbox_Note_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 3)
            {
                textbox_Note.SelectAll();
            }
        }

        /// <summary>
        /// Moving the caret to the end scrolls a long path so its last folder names are visible;
        /// this also gives the box keyboard focus.
        /// </summary>
        private void FolderTextToEnd()
        {
            textbox_sessionFolder.Focus();
            textbox_sessionFolder.CaretIndex = textbox_sessionFolder.Text.Length;
        }

        /// <summary>
        /// On first load, if nothing is selected, the first item is selected. Because
        /// SetWorkingFolder sorts by date, that is the earliest-created observation.
        /// </summary>
        private void scrollviewer_session_Loaded(object sender, RoutedEventArgs e)
        {
            FolderTextToEnd();

            if (listBox_observation.SelectedItem == null && listBox_observation.Items.Count > 0)
            {
                RallazoObservation obs = (RallazoObservation)((Resources.Style.IPrivitoListBoxItem)listBox_observation.Items[0]).ContentUI;
                SelectObservation(obs.Name);
            }
        }

        /// <summary>
        /// Exports the selected observation; the menu runs on a selected item, and the cast assumes
        /// SelectedItem is set.
        /// </summary>
        private void obsMenuItem_export_Click_1(object sender, RoutedEventArgs e)
        {
            RallazoObservation obs = (RallazoObservation)((Resources.Style.IPrivitoListBoxItem)listBox_observation.SelectedItem).ContentUI;
            obs.Export();
        }

        private void obsMenuItem_Rename_Click_1(object sender, RoutedEventArgs e)
        {
            ChangeCurrentObsevationName();
        }

        /// <summary>
        /// Shows the archive window as a modal dialog over the current session.
        /// </summary>
        private void button_ArchiveSession_Click(object sender, RoutedEventArgs e)
        {
            Window_SessionArchivate w = new Window_SessionArchivate(SessionData);
            w.ShowDialog();
        }

        /// <summary>
        /// Makes the selected observation's step parameters and results the defaults for its
        /// process. An unknown process is logged and stops here. Otherwise, after confirmation, the
        /// stored defaults are replaced with copies of each ordered step's parameters and the
        /// process file is rewritten. A copy of the results is also stored in the inventory and
        /// saved; only a failed save is logged.
        /// </summary>
        private void ObsMenuItem_SetDefault_Click(object sender, RoutedEventArgs e)
        {
            RallazoObservation obs = (RallazoObservation)((Resources.Style.IPrivitoListBoxItem)listBox_observation.SelectedItem).ContentUI;
            Observation.Process.ObsProcessDefinition prdefintion = RallazoRunningContext.Instance.ProcessInventory.GetProcess(obs.Process.ProcessIdentifier);
            if (prdefintion == null)
            {
                RallazoLogger.LogWarning(string.Format(MilaVio.Resources.Localization.RallazoStrings.SetDefaultProcessParametersError_wrongProcess, obs.Name) , LogLevel.Basic, true);
                return;
            }

            if (MessageBox.Show(string.Format(MilaVio.Resources.Localization.RallazoStrings.SetDefaultProcessParameters, obs.Name, prdefintion.Name),
               "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Cleared first so defaults for orders the observation no longer has do not
                // remain.
                prdefintion.ProcessStepDefaultParams.Clear();
                foreach (int order in obs.Process.Params.StepParamsMgr.OrdersStepParams.Keys)
                {
                    prdefintion.ProcessStepDefaultParams.Add(order, obs.Process.Params.StepParamsMgr.OrdersStepParams[order].Duplicate());
                }
                RallazoRunningContext.Instance.ProcessInventory.WriteProcessFile();

                RallazoRunningContext.Instance.ProcessInventory[obs.Process.ProcessIdentifier].Results = obs.Process.Results.Duplicate();
                if(!obs.Process.Results.SaveDefault())
                    RallazoLogger.LogError(string.Format(MilaVio.Resources.Localization.RallazoStrings.SetDefaultProcessParametersError_failedToSaveResults ,obs.Process.Results.DefaultFileName), LogLevel.Basic, true);
            }
        }

        /// <summary>
        /// The context menu copy reuses the Copy button path, creating an observation through the
        /// dialog with the flag false.
        /// </summary>
        private void ObsMenuItem_copy_Click(object sender, RoutedEventArgs e)
        {
            button_ObservationCopy_Click(sender, e);
        }

        /// <summary>
        /// With no selection, cleans the whole session: files in the session folder and its direct
        /// subfolders, one level deep, are checked against the files every observation lists. With
        /// a selection, only the files returned by the observation's process GetAllFiles(true,
        /// false) are deleted. Each failed delete is logged, and the loop goes on.
        /// </summary>
        private void ObsMenuItem_Clean_Click(object sender, RoutedEventArgs e)
        {
            if (listBox_observation.SelectedItem == null)
            {
                List<Common.Tools.Window_progressInfo.Duplicate_FileInfo> importantfiles = new List<Common.Tools.Window_progressInfo.Duplicate_FileInfo>();
                foreach (RallazoObservation obs in RallazoRunningContext.Instance.Session.OBSERVATIONS.Values)
                {
                    importantfiles.AddRange(obs.GetAllFiles(true, true, false, true));
                }

                // recense les fichiers qui peuvent être supprimés
                List<System.IO.DirectoryInfo> directories = new List<System.IO.DirectoryInfo>();
                directories.Add(RallazoRunningContext.Instance.Session.Folder);
                foreach (System.IO.DirectoryInfo dir in RallazoRunningContext.Instance.Session.Folder.GetDirectories())
                {
                    directories.Add(dir);
                }

                // Files are matched by name only, not by full path. A file is deleted only when
                // its name matches none of the collected observation files.
                foreach (System.IO.DirectoryInfo dir in directories)
                {
                    foreach (System.IO.FileInfo file in dir.GetFiles())
                    {
                        bool isImportant = true;
                        foreach (Common.Tools.Window_progressInfo.Duplicate_FileInfo infile in importantfiles)
                        {
                            if (infile.File.Name == file.Name)
                            {
                                isImportant = false;
                                break;
                            }
                        }

                        if (isImportant)
                        {
                            try
                            {
                                file.Delete();
                            }
                            catch (Exception exp)
                            {
                                RallazoLogger.LogError(file.FullName + " : " + exp.Message, LogLevel.Basic, false);
                            }
                        }
                    }
                }
            }
            else
            {
                RallazoObservation obs = (RallazoObservation)((Resources.Style.IPrivitoListBoxItem)listBox_observation.SelectedItem).ContentUI;

                List<Common.Tools.Window_progressInfo.Duplicate_FileInfo> deletablefiles = obs.Process.GetAllFiles(true, false);

                foreach (Common.Tools.Window_progressInfo.Duplicate_FileInfo file in deletablefiles)
                {
                    try
                    {
                        file.File.Delete();
                    }
                    catch (Exception exp)
                    {
                        RallazoLogger.LogError(file.File.FullName + " : " + exp.Message, LogLevel.Basic, false);
                    }
                }
            }
        }

        /// <summary>
        /// Selects params for step managements
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void obsMenuItem_GetParametersFrom_Click(object sender, RoutedEventArgs e)
        {
            // Copies chosen step parameters into the selected observation. A menu item with a null
            // DataContext takes the process defaults from the inventory. Any other item takes the
            // parameters of the observation it holds. The copies come from and go to the entries
            // keyed -1.
            MenuItem Selecteditem = sender as MenuItem;
            if (Selecteditem == null)
                return;
            RallazoObservation TargetedObs = (RallazoObservation)((Resources.Style.IPrivitoListBoxItem)listBox_observation.SelectedItem).ContentUI;
            RallazoObservation SelectedObs = Selecteditem.DataContext as RallazoObservation;

            Observation.Process.Params.ProcessStepParamsOrderDictionary dic = null;
            string ProcessName = "";

            // default params
            if (SelectedObs == null)
            {
                // retrieve default params for process
                if (!RallazoRunningContext.Instance.ProcessInventory.ContainsKey(TargetedObs.Process.ProcessIdentifier))
                    return;

                ProcessName = TargetedObs.Process.ProcessIdentifier.IdString;
                dic = RallazoRunningContext.Instance.ProcessInventory[TargetedObs.Process.ProcessIdentifier].Definition.ProcessStepDefaultParams;
            }
            else
            {
                ProcessName = SelectedObs.Name;
                dic = SelectedObs.Process.Params.StepParamsMgr.OrdersStepParams;
            }


            Observation.Process.Params.Win_StepParametersSelection w = new Observation.Process.Params.Win_StepParametersSelection();
            w.SetSource(ProcessName, dic);
            // A cancelled or closed dialog copies nothing; the chosen steps are then read from the
            // window's static Selected dictionary.
            if (w.ShowDialog().Value == false)
                return;

            foreach (Observation.Process.Common.ERallazoProcessStep type in Observation.Process.Params.Win_StepParametersSelection.Selected.Keys)
            {
                // unknown is not a real step, so it is skipped.
                if (type == Observation.Process.Common.ERallazoProcessStep.unknown)
                    continue;
                // Each copied value is duplicated before it is set, so the target observation does
                // not share parameter objects with the source.
                TargetedObs.Process.Params.StepParamsMgr[-1].Set(type, dic[-1][type].Duplicate());
            }
        }

        /// <summary>
        /// Rebuilds the "apply parameters from" submenu on every right click. The first entry is
        /// Default, with a null DataContext. After it comes one entry for each other observation in
        /// the list with the same process type. With no selection the submenu is left empty.
        /// </summary>
        private void listBox_observation_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            obsMenuItem_GetParametersFrom.Items.Clear();
            if (listBox_observation.SelectedItem == null)
                return;
            RallazoObservation obs = (RallazoObservation)((Resources.Style.IPrivitoListBoxItem)listBox_observation.SelectedItem).ContentUI;

            MenuItem mnuSingleSelection = new MenuItem() { Header = MilaVio.Resources.Localization.RallazoStrings.Default, DataContext = null };
            mnuSingleSelection.Click += obsMenuItem_GetParametersFrom_Click;
            obsMenuItem_GetParametersFrom.Items.Add(mnuSingleSelection);
            foreach (Resources.Style.UserControl_ListBoxItem selectedItemUI in listBox_observation.Items)
            {
                Observation.RallazoObservation itemObservation = selectedItemUI.ContentUI as Observation.RallazoObservation;
                if (itemObservation != null && itemObservation.Name != obs.Name && itemObservation.Process.ProcessIdentifier.Type == obs.Process.ProcessIdentifier.Type)
                {
                    mnuSingleSelection = new MenuItem() { Header = itemObservation.Name, DataContext = itemObservation };
                    mnuSingleSelection.Click += obsMenuItem_GetParametersFrom_Click;
                    obsMenuItem_GetParametersFrom.Items.Add(mnuSingleSelection);
                }
            }
        }

    }

}
