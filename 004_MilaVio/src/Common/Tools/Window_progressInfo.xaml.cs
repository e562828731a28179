/*
 * Shows a progress window that a worker thread drives by writing the public fields
 * PROGRESS_STATUS, PROGRESS_MAX, TEXT and FINISHED; a 500 ms timer copies them to the controls on
 * the dispatcher thread and closes the window once FINISHED is set. ArchivateWindow and Delete
 * each create the shared window in s_winProgress, set PROGRESS_MAX, show it, call StartUpdate and
 * then run their file loop as a delegate on a pool thread, advancing PROGRESS_STATUS per file. A
 * cancel click reaches that loop through the static flag s_winProgressCancel, checked after each
 * file. ArchivateLogger builds the same zip synchronously and reports through a logger instead of
 * the window, and GetRelativeFileList turns files into archive entry names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Timers;

using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

using MilaVio;
using MilaVio.Resources.Localization;
using MilaVio.Common.Log;

namespace MilaVio.Common.Tools
{
    /// <summary>
    /// Logique d'interaction pour Window_progressInfo.xaml
    /// </summary>
    public partial class Window_progressInfo : Window
    {
        /// <summary>
        /// Written by the worker thread and read on the dispatcher thread without any lock;
        /// PROGRESS_MAX must be set before StartUpdate copies it into the progress bar's Maximum.
        /// </summary>
        public double PROGRESS_STATUS;
        public double PROGRESS_MAX;

        /// <summary>
        /// Setting TEXT forces a refresh at once instead of waiting for the next tick; from a
        /// worker thread that refresh is queued on the dispatcher.
        /// </summary>
        public string TEXT
        {
            get { return m_txt; }
            set
            {
                m_txt = value;
                TimerUpdateElapsed(this, null);
            }
        }

        /// <summary>
        /// The worker sets this on success, cancel or error, and the next refresh closes the
        /// window.
        /// </summary>
        public bool FINISHED;

        /// <summary>
        /// Each call to ArchivateWindow or Delete replaces this window, and their workers read this
        /// field rather than a local copy.
        /// </summary>
        private static Window_progressInfo s_winProgress;

        private System.Timers.Timer m_timerUpdate = new System.Timers.Timer();
        private string m_txt="";

        public Window_progressInfo()
        {
            InitializeComponent();

            // AutoReset keeps the timer firing every 500 ms until StopUpdate; Elapsed runs on a
            // pool thread, which is why the handler checks dispatcher access.
            m_timerUpdate.AutoReset = true;
            m_timerUpdate.Interval = 500;
            m_timerUpdate.Elapsed += new System.Timers.ElapsedEventHandler(TimerUpdateElapsed);
        }

        void TimerUpdateElapsed(object sender, ElapsedEventArgs e)
        {
            // Off the UI thread the handler re-queues itself through InvokeAsync and returns
            // without waiting, so a tick or the TEXT setter never blocks on the dispatcher.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    TimerUpdateElapsed(sender, e);

                });
                return;
            }

            progressbar_main.Value = PROGRESS_STATUS;
            // 3 of 8 files shows 37.5%; with PROGRESS_MAX 0, as for an empty list, the ratio is
            // NaN and the label shows the culture's NaN text.
            label_progress.Content = ((PROGRESS_STATUS * 100.0 / PROGRESS_MAX).ToString("0.0") + "%");
            label_main.Content = RallazoUiTools.TxtToLabel(TEXT);
            // Closing happens here on the dispatcher thread, so a worker only needs to set
            // FINISHED.
            if (FINISHED)
            {
                Close();
            }

        }

        /// <summary>
        /// Resets PROGRESS_STATUS to 0, so PROGRESS_MAX has to be set before this call and the
        /// status advanced only after it.
        /// </summary>
        public void StartUpdate()
        {
            progressbar_main.Maximum = PROGRESS_MAX;
            PROGRESS_STATUS = 0;
            m_timerUpdate.Start();
        }

        public void StopUpdate()
        {
            m_timerUpdate.Stop();
        }

        public event EventHandler CANCEL;

        /// <summary>
        /// The button disables itself, so CANCEL is raised at most once per window.
        /// </summary>
        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            button_cancel.IsEnabled = false;
            if (CANCEL != null)
                CANCEL(this, e);
        }

        /// <summary>
        /// Static so the worker closures see a click on whichever window raised CANCEL; the worker
        /// clears it when it stops on it.
        /// </summary>
        static bool s_winProgressCancel = false;
        static void OnCancelProgress(object sender, EventArgs e)
        {
            s_winProgressCancel = true;
        }

        #region archive file

        /// <summary>
        /// Duplicate marks a file to be copied to a ".ForArchive" file before zipping, for a file
        /// that may still be open; the copy is deleted once its entry is written.
        /// </summary>
        public class Duplicate_FileInfo
        {
            public Duplicate_FileInfo() { }

            public Duplicate_FileInfo(FileInfo file, bool duplicate = false)
            {
                File = file;
                Duplicate = duplicate;
            }

            public Duplicate_FileInfo(string filename, bool duplicate = false)
            {
                File = new FileInfo(filename);
                Duplicate = duplicate;
            }

            public FileInfo File;
            public bool Duplicate;

            public override string ToString()
            {
                return File.FullName;
            }
           
        }

        /// <summary>
        /// Entry names follow where each file sits relative to relative_folder: directly inside
        /// gives the bare name, one subfolder down gives "Subfolder\name", anywhere else gives
        /// "Configuration\name". With relative_folder D:\Run, D:\Run\a.txt maps to "a.txt",
        /// D:\Run\Img\b.png to "Img\b.png" and D:\Other\c.xml to "Configuration\c.xml".
        /// </summary>
        public static List<ToArchiveItem> GetRelativeFileList(List<Duplicate_FileInfo> files, DirectoryInfo relative_folder)
        {
            List<ToArchiveItem> items = new List<ToArchiveItem>(files.Count);
            foreach (Duplicate_FileInfo dfi in files)
            {
                string target_filename =dfi.File.Name;
                string filename = dfi.File.Directory.FullName.Trim('\\');
                // Trimming backslashes from both paths makes a trailing separator irrelevant; the
                // comparison stays an exact, case-sensitive string match.
                string folder = relative_folder.FullName.Trim('\\');
                if (filename != folder)
                {
                    if (dfi.File.Directory.Parent.FullName.Trim('\\')!=folder)
                    {
                        target_filename = @"Configuration\" + dfi.File.Name;
                    }
                    else
                    {
                        target_filename = dfi.File.Directory.Name + @"\" + dfi.File.Name;
                    }
                    
                }
                items.Add(new ToArchiveItem(dfi,target_filename));
            }

            return items;
        }

        /// <summary>
        /// Pairs a source file with its entry name in the zip; the FileInfo and path constructors
        /// wrap the source in a Duplicate_FileInfo, passing CopySource as its Duplicate flag.
        /// </summary>
        public class ToArchiveItem
        {
            public ToArchiveItem() { }
            public ToArchiveItem(Duplicate_FileInfo source_file, string target_file)
            {
                Source = source_file;
                Target = target_file;
            }

            public ToArchiveItem(FileInfo file,string target_file, bool CopySource = false)
            {
                Source = new Duplicate_FileInfo(file, CopySource);
                Target = target_file;
            }

            public ToArchiveItem(string source_file, string target_file, bool CopySource = false)
            {
                Source = new Duplicate_FileInfo(source_file, CopySource);
                Target = target_file;
            }

            public Duplicate_FileInfo Source;
            public string Target="";
        }

        /// <summary>
        /// Returns as soon as the worker is started, unless wait_for_end is true, in which case it
        /// polls FINISHED before returning.
        /// </summary>
        public static void ArchivateWindow(FileInfo fiArchive, List<ToArchiveItem> files_to_archive,bool wait_for_end=false)
        {
            s_winProgress = new Window_progressInfo();
            s_winProgress.CANCEL += OnCancelProgress;
            s_winProgress.SizeToContent = System.Windows.SizeToContent.Height;
            s_winProgress.Width = 500;
            s_winProgress.Title = string.Format(RallazoStrings.CreateArchive, fiArchive.FullName);
            s_winProgress.PROGRESS_MAX = files_to_archive.Count;
            s_winProgress.PROGRESS_STATUS = 0;

            // Runs on a pool thread with the archive FileInfo as argument; any exception ends the
            // run, is logged with a message box and sets FINISHED so the window closes.
            Action<FileInfo> action = delegate (FileInfo fi)
            {
                //run in thread
                try
                {
                    System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                    watch.Start();
                    
                    RallazoLogger.LogInfo(string.Format(RallazoStrings.CreateArchive, fi.FullName));
                    // Create mode refuses an existing file, which is why the archive is deleted
                    // before this delegate starts.
                    using (ZipArchive zip = ZipFile.Open(fi.FullName, ZipArchiveMode.Create))
                    {
                        foreach (ToArchiveItem item in files_to_archive)
                        {
                            //pour chaques objets 
                            FileInfo fiAdd = item.Source.File;
                            if (File.Exists(fiAdd.FullName))
                            {
                                s_winProgress.TEXT = string.Format(RallazoStrings.CompressingFile, fiAdd.Name);
                                RallazoLogger.LogInfo(string.Format(RallazoStrings.AddingFileToArchive, fiAdd.Name));
                                string source_path = fiAdd.FullName;
                                bool delete_source = false;
                                // If the copy fails, for instance because a ".ForArchive" file
                                // already exists, the original path is zipped instead and the
                                // error is only logged.
                                if (item.Source.Duplicate)
                                {
                                    try
                                    {
                                        source_path = fiAdd.FullName + ".ForArchive";
                                        fiAdd.CopyTo(source_path);//this file cannot be achived because it is open yet
                                        delete_source = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        source_path = fiAdd.FullName;
                                        RallazoLogger.LogError("Archiving error: " + ex.Message);
                                    }
                                }

                                zip.CreateEntryFromFile(source_path, item.Target, CompressionLevel.Optimal);
                                if (delete_source)
                                    File.Delete(source_path);

                            }
                            // Status also advances for missing files, so the bar still reaches
                            // PROGRESS_MAX. A cancel is seen only between files, and returning
                            // inside the using disposes the zip with the entries written so far.
                            s_winProgress.PROGRESS_STATUS++;
                            if (s_winProgressCancel)
                            {
                                s_winProgress.FINISHED = true;
                                s_winProgressCancel = false;
                                return;
                            }
                        }
                    }
                    watch.Stop();
                    RallazoLogger.LogInfo(string.Format(RallazoStrings.ArchiveCreated, fi.FullName, watch.Elapsed.Seconds));
                    s_winProgress.FINISHED = true;                        
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogError(string.Format(RallazoStrings.Archiving_Error, ex.Message), showMessageBox: true);
                    s_winProgress.FINISHED = true;
                }
            };

            // Deleted on the calling thread, before the window is shown or the worker starts.
            if (fiArchive.Exists)
            {
                fiArchive.Delete();//delete the archive before all to prevent any concat
            }
            //lancement thread update progress
            s_winProgress.Show();
            // StartUpdate runs before the worker begins, so the status reset cannot overwrite
            // progress; the BeginInvoke that follows passes EndInvoke as its completion callback.
            s_winProgress.StartUpdate();
            //appel thread
            action.BeginInvoke(fiArchive, action.EndInvoke, null);
            if (wait_for_end)
            {
                // Waits in 100 ms steps until the worker sets FINISHED, which its success, cancel
                // and error paths all do.
                while (!s_winProgress.FINISHED)
                {
                    Thread.CurrentThread.Join(100);
                }
            }
        }

        /// <summary>
        /// Same archiving loop as ArchivateWindow, run synchronously on the caller's thread with no
        /// window and no cancel. Each file is announced through tracer.Info with a message box, and
        /// any exception, including one from deleting the old archive, goes to tracer.Error instead
        /// of being rethrown.
        /// </summary>
        public static void ArchivateLogger(FileInfo fileinfo, List<ToArchiveItem> files_to_archive, RallazoLogger tracer)
        {
            try
            {
                System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                watch.Start();

                if (fileinfo.Exists)
                {
                    fileinfo.Delete();//delete the archive before all to prevent any concat
                }

                RallazoLogger.LogInfo(string.Format(RallazoStrings.CreateArchive, fileinfo.FullName));
                using (ZipArchive zip = ZipFile.Open(fileinfo.FullName, ZipArchiveMode.Create))
                {
                    foreach (ToArchiveItem item in files_to_archive)
                    {
                        //pour chaques objets 
                        FileInfo fiAdd = item.Source.File;
                        if (File.Exists(fiAdd.FullName))
                        {
                            tracer.Info(MilaVio.Observation.Process.Common.ERallazoProcessStep.Final, string.Format(RallazoStrings.CompressingFile, fiAdd.Name),showMessageBox: true);
                            RallazoLogger.LogInfo(string.Format(RallazoStrings.AddingFileToArchive, fiAdd.Name));
                            string source_path = fiAdd.FullName;
                            bool delete_source = false;
                            if (item.Source.Duplicate)
                            {
                                try
                                {
                                    source_path = fiAdd.FullName + ".ForArchive";
                                    fiAdd.CopyTo(source_path);//this file cannot be achived because it is open yet
                                    delete_source = true;
                                }
                                catch (Exception ex)
                                {
                                    source_path = fiAdd.FullName;
                                    RallazoLogger.LogError("Archiving error: " + ex.Message);
                                }
                            }

                            zip.CreateEntryFromFile(source_path, item.Target, CompressionLevel.Optimal);
                            if (delete_source)
                                File.Delete(source_path);

                        }
                    }
                }
                watch.Stop();
                tracer.Info(string.Format(RallazoStrings.ArchiveCreated, fileinfo.FullName, watch.Elapsed.Seconds));
                
            }
            catch (Exception ex)
            {
                tracer.Error(string.Format(RallazoStrings.Archiving_Error, ex.Message), showMessageBox: true);
            }
        }

        #endregion

        #region delete files

        /// <summary>
        /// Only each entry's File is kept, since the Duplicate flag plays no part in deletion.
        /// </summary>
        public static void Delete(List<Duplicate_FileInfo> lstFile, EventHandler eventOnFinished)
        {
            //transform duplicat file info to file list
            List<FileInfo> lstFileNoDup = new List<FileInfo>(lstFile.Count);
            foreach (Duplicate_FileInfo dfi in lstFile)
            {
                lstFileNoDup.Add(dfi.File);
            }
            Delete(lstFileNoDup, eventOnFinished);

        }


        /// <summary>
        /// Returns once the worker is started. When set, eventOnFinished is raised once per run on
        /// the worker thread, with null sender and arguments, after a normal end, a cancel or an
        /// exception, so a handler touching the UI has to marshal to the dispatcher.
        /// </summary>
        public static void Delete(List<FileInfo> lstFile, EventHandler eventOnFinished)
        {
            s_winProgress = new Window_progressInfo();
            s_winProgress.CANCEL += OnCancelProgress;
            s_winProgress.SizeToContent = System.Windows.SizeToContent.Height;
            s_winProgress.Width = 500;
            s_winProgress.Title = RallazoStrings.DeletingFiles;
            s_winProgress.PROGRESS_MAX = lstFile.Count;
            s_winProgress.PROGRESS_STATUS = 0;

            Action action = delegate ()
            {
                //run in thread
                try
                {
                    System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                    watch.Start();

                    RallazoLogger.LogInfo(RallazoStrings.DeletingFiles);
                    foreach (FileInfo fi in lstFile)
                    {
                        if (fi.Exists)
                        {
                            s_winProgress.TEXT = string.Format(RallazoStrings.DeletingFile, fi.Name);
                            RallazoLogger.LogInfo(string.Format(RallazoStrings.AddingFileToArchive, fi.Name));
                            fi.Delete();
                        }
                        // Files already gone are counted too. A cancel stops after the current
                        // file, leaving later files in place, and raises eventOnFinished itself
                        // before returning, which skips the call at the end.
                        s_winProgress.PROGRESS_STATUS++;
                        if (s_winProgressCancel)
                        {
                            s_winProgress.FINISHED = true;
                            s_winProgressCancel = false;
                            if (eventOnFinished != null)
                            {
                                eventOnFinished(null, null);
                            }
                            return;
                        }
                    }
                    watch.Stop();
                    RallazoLogger.LogInfo(string.Format(RallazoStrings.FileDeleted, watch.Elapsed.Seconds));
                    s_winProgress.FINISHED = true;
                }
                catch (Exception ex)
                {
                    // An exception stops the loop at the failing file; files before it are already
                    // deleted.
                    RallazoLogger.LogError(ex.Message);
                    s_winProgress.FINISHED = true;
                }
                
                if (eventOnFinished!=null)
                {
                    eventOnFinished(null, null);
                }
            };

            //display window
            s_winProgress.Show();
            s_winProgress.StartUpdate();
            //process
            action.BeginInvoke(action.EndInvoke, null);
        }

        #endregion
    }
}
