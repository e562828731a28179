/*
 * Shows the image file names of one basket in a list box and keeps that list matched to a
 * RallazoBasket data source. Files come in through a file dialog, drag-and-drop or the clipboard.
 * Each file is imported into the session folder, and the name it gets there is added to both the
 * list and the basket; removals take the same two steps. Double-click, Return or a plain arrow key
 * loads the selected image into the shared image workshop shown in the free desk, and the acquire
 * button hands a sequence item built for this basket to the acquisition window. A process-running
 * flag fed by UcCommons, together with the acquisition busy status, decides which buttons are
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Acquisition;
using MilaVio.Device;
using MilaVio.Sequence;
using MilaVio.Img;
using MilaVio.Device.Rotator;

namespace MilaVio.Observation.Basket
{
    /// <summary>
    /// Logique d'interaction pour UC_Basket.xaml
    /// </summary>
    public partial class UC_Basket : UserControl
    {
        /// <summary>
        /// Created in the constructor with OnAccessChanged as its access callback, so every other
        /// property that goes through Commons depends on it existing first.
        /// </summary>
        private UcCommons m_commons;
        /// <summary>
        /// Provide the used UI context.
        /// </summary>
        public UcCommons Commons
        {
            get { return m_commons; }
            // The setter copies only the Viewer into the existing instance and keeps the original
            // callback wiring; the UiContext is set separately through SetSource.
            set { m_commons.Viewer = value.Viewer; }
        }
        /// <summary>
        /// Provide the current data source
        /// </summary>
        public RallazoBasket DataSource { get; set; }
        /// <summary>
        /// Provide the set of observation context
        /// </summary>
        RallazoObservation Observation { get { return Commons.UiContext.Observation; } }
        /// <summary>
        /// Provide the FreeDesk windows
        /// </summary>
        public UserControl_FreeDesk FreeDesk { get { return Commons.Viewer; } }
        /// <summary>
        /// Provide the image workshop
        /// </summary>
        UserControl_WorkshopImage ImageWorkshop { get; set; }

        /// <summary>
        /// Have the program run ?
        /// </summary>
        bool m_is_process_running = false;

        /// <summary>
        /// Raised when a GUI status changed (running / stopped observation)
        /// </summary>
        public event EventHandler<RoutedEventArgs> OnStatusChanged;

        /// <summary>
        /// Raised when data changed.
        /// </summary>
        public event EventHandler DataChanged;


        /// <summary>
        /// Order matters here: m_commons must exist before anything reads Commons, and the controls
        /// that LoadStrings and the button updates touch exist only after InitializeComponent. The
        /// handler is added to the AcquisitionEvent singleton, so acquisition status changes reach
        /// this control from then on.
        /// </summary>
        public UC_Basket()
        {
            m_commons = new UcCommons(new AccessEventHandler(this.OnAccessChanged));
            // Init the image controls
            ImageWorkshop = RallazoRunningContext.Instance.IMAGE_WS_2D;
            // List of info
            DataSource = new RallazoBasket();
            // init GUI components
            this.InitializeComponent();
            LoadStrings();
            // register to
            AcquisitionEvent.Instance.StatusChanged += this.OnAcquisitionStatusChanged;
        }

        private void LoadStrings()
        {
            this.button_acquire.Content = MilaVio.Resources.Localization.RallazoStrings.UCimageBasket_acquire;
            this.button_addImage.Content = MilaVio.Resources.Localization.RallazoStrings.UCimageBasket_add;
            this.button_remove.Content = MilaVio.Resources.Localization.RallazoStrings.UCimageBasket_remove;
            this.menu_copy.Header = MilaVio.Resources.Localization.RallazoStrings.Menu_Copy;
            this.menu_paste.Header = MilaVio.Resources.Localization.RallazoStrings.Menu_Paste;
            this.menu_remove.Header = MilaVio.Resources.Localization.RallazoStrings.Menu_Remove;
            this.menu_viewHeader.Header = MilaVio.Resources.Localization.RallazoStrings.Menu_viewHeader;
        }

        /// <summary>
        /// The UiContext is assigned before the list is rebuilt because the Observation property
        /// reads it through Commons.UiContext.
        /// </summary>
        public void SetSource(UiContext_Observation context, RallazoBasket p_inSource)
        {
            Commons.UiContext = context;
            DataSource = p_inSource;
            Refresh();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Rebuilds the list box from scratch by index, so the list shows the basket's own entries
        /// in basket order. Calls from a non-UI thread are queued with InvokeAsync and return at
        /// once, so the list is updated later rather than during the call.
        /// </summary>
        public void Refresh()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => Refresh());
                return;
            }
            if (IsInitialized && DataSource != null)
            {
                // Clear all
                lstBox_imageFiles.Items.Clear();
                if (DataSource != null)
                {
                    for (int i = 0; i < DataSource.Count; i++)
                    {
                        lstBox_imageFiles.Items.Add(DataSource[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread by re-queuing itself. An inaccessible context is treated as a
        /// running process, and that disables the edit and acquire buttons.
        /// </summary>
        private void OnAccessChanged(object sender, AccessEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => OnAccessChanged(sender, e));
                return;
            }
            if (!IsInitialized)
                return;
            m_is_process_running = !e.Accessible;
            // Update buttons
            UpdateButtonEnability();
        }

        public void NotifyStatusChanged()
        {
            if (OnStatusChanged != null) OnStatusChanged(this, new RoutedEventArgs());
        }

        private void NotifyDataChanged()
        {
            NotifyDataChanged(this, new EventArgs());
        }

        private void NotifyDataChanged(object sender, EventArgs e)
        {
            if(DataChanged != null)
                DataChanged(sender, e);
        }


        /// <summary>
        /// Acquire needs both an idle acquisition and no running process, while add and remove
        /// depend only on the process flag. For example, with acquisition Busy and no process
        /// running, acquire is disabled and add and remove stay enabled.
        /// </summary>
        private void UpdateButtonEnability()
        {
            if (!IsInitialized) return;
            // Update the 'acquisition' enabled-ness
            bool acq_busy = AcquisitionEvent.Instance.AcqStatus == AcquisitionStatus.Busy;

            this.button_acquire.IsEnabled = !acq_busy && !m_is_process_running;

            this.button_addImage.IsEnabled = this.button_remove.IsEnabled 
                = !m_is_process_running;
        }


        private void button_remove_Click(object sender, RoutedEventArgs e)
        {
            RemoveImages();
        }

        /// <summary>
        /// The selection is copied into a separate list first, because removing entries from Items
        /// changes SelectedItems while it is being enumerated. An entry leaves the list box only if
        /// the basket removed its name, so the list and the basket stay matched; a failure is
        /// logged instead. DataChanged is raised even when nothing was removed.
        /// </summary>
        private void RemoveImages()
        {
            if (m_is_process_running)
                return;
            // The previous cursor is saved so it can be restored after the wait cursor.
            Cursor bck = this.Cursor;
            this.Cursor = Cursors.Wait;
            List<object> object2remove = new List<object>();
            foreach (object obj in this.lstBox_imageFiles.SelectedItems)
            {
                object2remove.Add(obj);
            }

            foreach (object obj in object2remove)
            {
                if (this.DataSource.Remove(obj.ToString()))
                {
                    this.lstBox_imageFiles.Items.Remove(obj);
                }
                else
                {
                    // Error, can't remove file
                    RallazoLogger.LogError(MilaVio.Resources.Localization.RallazoStrings.UCimageBasket_removeError + " \"" + obj.ToString() + "\"", LogLevel.Basic, true);
                }
            }
            this.NotifyDataChanged();
            this.Cursor = bck;
        }

        /// <summary>
        /// Status events can arrive from acquisition threads, so the call is re-queued onto the UI
        /// thread before the buttons are touched.
        /// </summary>
        public void OnAcquisitionStatusChanged(object source, AcqStatusEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => OnAcquisitionStatusChanged(source, e));
                return;
            }
            UpdateButtonEnability();
        }


        /// <summary>
        /// Nothing happens if ShowAcquisition returns null. Otherwise a sequence item is tagged
        /// with this basket's id. It gets device run parameters built from the disk acquisition
        /// item's device list, the observation's process type and the basket's type.
        /// </summary>
        private void button_acquire_Click(object sender, RoutedEventArgs e)
        {
            Window_Acquisition dlg = WindowMain.ShowAcquisition(this);
            if (dlg != null)
            {
                // Create Acq_source
                Sequence.Observation.SequenceItem_Observation seq_item = new Sequence.Observation.SequenceItem_Observation();
                seq_item.NAME = "ObservationBasket";
                // Provide BasketID
                seq_item.SetBasket(DataSource.Header.Id);
                // Set each params
                foreach (IDeviceParams param in DeviceParametersFactory.CreateDeviceRunParameters(
                    RallazoRunningContext.Instance.SOURCE_ACQ_ITEM_DISK.SEQUENCE_ITEM.DicDeviceParams.GetDeviceList(),
                    Observation.Process.ProcessIdentifier.Type,
                    DataSource.Header.Id.RallazoType.Value))
                {
                    seq_item.SetDeviceParam(param);
                }
                // A polarimetry basket also sets the rotator to half the header angle: for
                // example, ANGLE 90 gives Angle_deg 45. The as-cast check skips this when the
                // header object has a different class.
                if (DataSource.Header.ClassType.Value == EnumBasketType.Polarimetry)
                {
                    BasketHeaderPolarimetry pola_head = DataSource.Header as BasketHeaderPolarimetry;
                    if (pola_head != null)
                    {
                        seq_item.SetDeviceParam(new RotatorParams() { Angle_deg = (pola_head.ANGLE/2.0d)});
                    }
                }
                Sequence.Observation.AcqSource_ItemObsBasket acq_src = new Sequence.Observation.AcqSource_ItemObsBasket(seq_item, Observation, new PreviewMode());
                // Device selection is locked because the device parameters were already fixed
                // above for this basket.
                acq_src.CanSelectDevice = false;
                // When acquisition updates the observation, this control raises DataChanged and
                // OnStatusChanged through OnObservationUpdated.
                acq_src.OnObservationUpdated += this.OnObservationUpdated;
                dlg.SetAcqSource(acq_src);
            }
        }

        public void OnObservationUpdated(object source, EventArgs e)
        {

            this.NotifyDataChanged();
            this.NotifyStatusChanged();
        }



        /// <summary>
        /// The basket key is the name of the imported copy, not the original path. The method
        /// returns false while a process runs or when the import fails. A name already in the
        /// basket counts as success without being added, so a duplicate does not mark a batch as
        /// failed.
        /// </summary>
        private bool AddImage(string p_strFileName)
        {
            if (this.m_is_process_running)
                return false;
            System.IO.FileInfo fi = new System.IO.FileInfo(p_strFileName);
            System.IO.FileInfo fiDest;
            if (!RallazoRunningContext.Instance.Session.ImportFileInSession(fi, out fiDest))
            {
                return false;
            }
            if (this.DataSource.Contains(fiDest.Name))
            {
                RallazoLogger.LogInfo(MilaVio.Resources.Localization.RallazoStrings.UCimageBasket_AddingImageAlreadyPresent + p_strFileName, LogLevel.Basic, false);
                return true; // Already present
            }
            this.lstBox_imageFiles.Items.Add(fiDest.Name);
            this.DataSource.Add(fiDest.Name);
            return true;
        }

        private void button_addImage_Click(object sender, RoutedEventArgs e)
        {
            if(!RallazoFileDlg.SelectMultipleFile(RallazoRunningContext.Instance.Session.Folder, out string[] files))
            {
                return; // Operation cancelled
            }
            if (!this.AddImages(files))
            {
                RallazoLogger.LogError(MilaVio.Resources.Localization.RallazoStrings.UCimageBasket_AddImageError + " " + MilaVio.Resources.Localization.RallazoStrings.CheckLog, LogLevel.Basic, true);
            }
        }

        /// <summary>
        /// The method keeps going after a failed file and returns false if any file failed.
        /// DataChanged is raised once for the batch. For example, with three files of which one
        /// fails to import, two are counted, DataChanged fires once and false is returned, so the
        /// caller logs an error.
        /// </summary>
        private bool AddImages(string[] files)
        {
            bool all_ok = true;
            int nb_valid_inserted = 0;
            if (this.m_is_process_running)
                return false;
            foreach (string file in files)
            {
                if (!this.AddImage(file))
                {
                    all_ok = false;
                }
                else
                {
                    nb_valid_inserted++;
                }
            }
            if (nb_valid_inserted > 0)
            {
                this.NotifyDataChanged();
            }
            return all_ok;
        }

        private void lstBox_imageFiles_Drop(object sender, DragEventArgs e)
        {
            // Only file-drop data is handled; any other dragged format is ignored.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] arr = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (!this.AddImages(arr))
                {
                    RallazoLogger.LogError(MilaVio.Resources.Localization.RallazoStrings.UCimageBasket_AddImageError + " " + MilaVio.Resources.Localization.RallazoStrings.CheckLog, LogLevel.Basic, true);
                }
            }
        }

        /// <summary>
        /// KeyUp fires after the list box has moved its selection, so Up or Down with no Shift or
        /// Ctrl loads the newly selected image. Holding Shift or Ctrl extends the selection without
        /// loading anything.
        /// </summary>
        private void lstBox_imageFiles_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                this.RemoveImages();
            }
            else if (e.Key == Key.Return)
            {
                this.lstBox_imageFiles_MouseDoubleClick(this, null);
            }
            else if(e.KeyboardDevice.GetKeyStates(Key.LeftShift) != KeyStates.Down && e.KeyboardDevice.GetKeyStates(Key.RightShift) != KeyStates.Down
                && e.KeyboardDevice.GetKeyStates(Key.LeftCtrl) != KeyStates.Down && e.KeyboardDevice.GetKeyStates(Key.RightCtrl) != KeyStates.Down)
            {
                if(e.Key == Key.Up || e.Key == Key.Down)
                {
                    // Switch selection
                    this.lstBox_imageFiles_MouseDoubleClick(this, null);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Only SelectedItem is loaded, even when several items are selected. If Load fails, the
        /// workshop is left as it was, and the wait cursor is restored either way.
        /// </summary>
        private void lstBox_imageFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Cursor bck = this.Cursor;
            this.Cursor = Cursors.Wait;
            // Only load first one
            if (this.lstBox_imageFiles.SelectedItems.Count > 0)
            {
                string strFileName = this.lstBox_imageFiles.SelectedItem.ToString();
                // A name without a backslash is a bare basket entry and is resolved against the
                // session folder; a name with one is used as a full path.
                if (!strFileName.Contains("\\"))
                {
                    strFileName = RallazoRunningContext.Instance.Session.Folder?.ToString() + "\\" + this.lstBox_imageFiles.SelectedItem.ToString();
                }
                System.IO.FileInfo file = new System.IO.FileInfo(strFileName);
                // Load image
                RallazoImageAcq img = new RallazoImageAcq();
                if (img.Load(file.FullName, true))
                {
                    FreeDesk.SetContent(this.ImageWorkshop, file.Name);
                    this.ImageWorkshop.SetCurrentImage(img);
                    // The DataChanged delegate is passed as it stands at this call, so handlers
                    // added afterwards are not part of what the workshop receives.
                    this.ImageWorkshop.SetContext(Observation, true, this.DataChanged);
                    this.ImageWorkshop.UpdateScreen();
                }
            }
            this.Cursor = bck;
        }

        /// <summary>
        /// Full session-folder paths go onto the clipboard as a file drop list, which Paste and
        /// other applications can read.
        /// </summary>
        private void lstBox_imageFiles_Copy(object sender, EventArgs e)
        {
            StringCollection col_files = new StringCollection();
            foreach (string file in this.lstBox_imageFiles.SelectedItems)
            {
                col_files.Add(RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + file);
            }
            Clipboard.SetFileDropList(col_files);
        }

        /// <summary>
        /// Pasted files go through AddImages, so they are imported into the session folder like
        /// files picked in the dialog.
        /// </summary>
        private void lstBox_imageFiles_Paste(object sender, EventArgs e)
        {
            // Get file path from clipboard
            StringCollection col_files = Clipboard.GetFileDropList();
            string[] files = new string[col_files.Count];
            col_files.CopyTo(files, 0);
            // Copy each file to current directory.
            if (!this.AddImages(files))
            {
                RallazoLogger.LogError(MilaVio.Resources.Localization.RallazoStrings.UCimageBasket_AddImageError + " " + MilaVio.Resources.Localization.RallazoStrings.CheckLog, LogLevel.Basic, true);
            }
        }

        private void lstBox_imageFiles_Remove(object sender, EventArgs e)
        {
            this.RemoveImages();
        }

        /// <summary>
        /// The viewer is loaded and shown only when there is a single string selection, the file
        /// exists in the session folder and LoadFile succeeds.
        /// </summary>
        private void lstBox_imageFiles_ViewHeader(object sender, EventArgs e)
        {
            string file = this.lstBox_imageFiles.SelectedItem as string;
            if (file == null)
                return;
            System.IO.FileInfo fi = new System.IO.FileInfo(RallazoRunningContext.Instance.Session.Folder?.ToString() + "\\" + file);
            if (!fi.Exists)
                return;
            
            if (!RallazoRunningContext.Instance.WinFitViewer.LoadFile(fi.FullName))
                return;
            RallazoRunningContext.Instance.WinFitViewer.Show();
        }

        /// <summary>
        /// Paste is always allowed here; only the context menu checks the clipboard contents.
        /// </summary>
        private void CommandBinding_CanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
        {
            // Contains file, clipboard contains something to copy.
            e.CanExecute = true;
            e.Handled = true;
        }

        private void CommandBinding_Copy(object sender, ExecutedRoutedEventArgs e)
        {
            this.lstBox_imageFiles_Copy(null, null);
        }

        /// <summary>
        /// Cut copies the paths before removing them from the basket, so the clipboard still points
        /// at the files in the session folder.
        /// </summary>
        private void CommandBinding_Cut(object sender, ExecutedRoutedEventArgs e)
        {
            this.lstBox_imageFiles_Copy(null, null);
            this.lstBox_imageFiles_Remove(null, null);
        }

        private void CommandBinding_Paste(object sender, ExecutedRoutedEventArgs e)
        {
            this.lstBox_imageFiles_Paste(null, null);
        }

        /// <summary>
        /// Focus is moved to the list so keyboard input and the command bindings reach it after a
        /// click.
        /// </summary>
        private void lstBox_imageFiles_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(this.lstBox_imageFiles.IsMouseOver)
            {
                this.lstBox_imageFiles.Focus();
                e.Handled = true;
            }
        }

        private void menu_copy_Click(object sender, RoutedEventArgs e)
        {
            this.lstBox_imageFiles_Copy(sender, e);
        }

        private void menu_paste_Click(object sender, RoutedEventArgs e)
        {
            this.lstBox_imageFiles_Paste(sender, e);
        }
        
        private void menu_remove_Click(object sender, RoutedEventArgs e)
        {
            this.lstBox_imageFiles_Remove(sender, e);
        }

        private void menu_viewHeader_Click(object sender, RoutedEventArgs e)
        {
            this.lstBox_imageFiles_ViewHeader(sender, e);
        }

        /// <summary>
        /// Menu states are worked out each time the menu opens, from the clipboard and the
        /// selection at that moment.
        /// </summary>
        private void lstBox_imageFiles_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            this.menu_paste.IsEnabled = Clipboard.GetFileDropList().Count > 0;
            this.menu_remove.IsEnabled = this.lstBox_imageFiles.SelectedItems.Count > 0;
            this.menu_copy.IsEnabled = this.lstBox_imageFiles.SelectedItems.Count > 0;
            this.menu_viewHeader.IsEnabled = this.lstBox_imageFiles.SelectedItem != null;
        }
    }
}
