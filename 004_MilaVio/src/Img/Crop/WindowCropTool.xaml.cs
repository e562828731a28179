/*
 * Crops images either from an observation of the current session or from a list of dropped files,
 * and writes the results into the session folder. The current crop lives in the Crop field and is
 * kept in step between three views: the selector (ucCropSelector), the numeric values
 * (ucCropValues) and the free selection drawn on uc_image. The crop button reads all its inputs on
 * the UI thread, runs the work on a pool thread with the window disabled, and then restores the
 * window through the Dispatcher. Closing only hides the window unless CanCloseWindow is true, so
 * one instance keeps its crop, lists and subscriptions between uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Management ;
using System.Net.NetworkInformation ;
using System.IO ;

using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using Microsoft.Win32;


using MilaVio.Resources.Localization;
using MilaVio.Device;
using MilaVio.Device.USIS;


using MilaVio.Common.Log;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;

using MilaVio.Spectrum ;
using MilaVio.Observation.Basket;
using MilaVio.Observation;

namespace MilaVio.Img.Crop
{
    /// <summary>
    /// Logique d'interaction pour WindowCropTool.xaml
    /// </summary>
    public partial class WindowCropTool : Window
    {
        #region properties

        // The crop should be free to be copied ou shared by other tabs
        public ImageCroppingParameters Crop = new ImageCroppingParameters();

        // Logger
        public RallazoLogger Logger { get; set; } = new RallazoLogger();

        #endregion

        #region attributes

        // Observation
        RallazoObservation Observation = new RallazoObservation();

        #endregion

        #region constructor / destructor

        /// <summary>
        /// Wires the views' change events, links the log view, fills the observation list and
        /// restores the last used crop, in that order, so the restored crop reaches views that are
        /// already set up.
        /// </summary>
        public WindowCropTool()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the named controls it sets exist only after
            // that call.
            LoadStrings();

            ucCropSelector.CroppingValuesChanged += ucCropSelector_CroppingChanged ;
            // Subscribes to the shared running context so the observation list is rebuilt whenever
            // the session folder changes.
            RallazoRunningContext.Instance.OnSessionFolderChanged += OnSessionFolderChanged ;
            ucCropValues.CroppingValuesChanged += OnCropValuesChanged ;

            // Add the menu to the tool free 
            MenuItem menu_crop_selection = new MenuItem() { Header = RallazoStrings.WndCrop_SetArea } ;
            // Adds an entry to the free selection tool's context menu; clicking it runs menu_crop,
            // which turns the current free selection into the crop.
            uc_image.m_toolFree.AddContextMenuItem(menu_crop_selection, menu_crop, null);

            // Logger
            uc_log.SHOW_DATE = false;
            // The log view shows only the time of each message.
            uc_log.SHOW_TIME = true;
            uc_log.SHOW_TYPE = false;
            uc_log.SHOW_PLVL = false;
            // After linking, the Info and Error calls made by the crop methods appear in this
            // view.
            uc_log.Link(Logger);

            // Initial update
            UpdateSourceObservation() ;

            // The crop is restored only if the last used name is a key of the library; otherwise
            // the default ImageCroppingParameters stays.
            string last_used = RallazoRunningContext.Instance.CroppingInventory.LastUsed ;
            Dictionary<string, ImageCroppingParameters> crops = RallazoRunningContext.Instance.CroppingInventory.CroppingLibrary ;
            if (crops.ContainsKey(last_used))
            {
                SetCrop(crops[last_used]) ;
            }
        }

        /// <summary>
        /// Sets the localized texts; several labels reuse string keys that belong to other windows.
        /// </summary>
        private void LoadStrings()
        {
            Title = RallazoStrings.CropTool_Title ;
            groupbox_crop_values.Header = RallazoStrings.CropTool_Values ;

            tabitem_files.Header = RallazoStrings.WndMain_menuitem_files ;
            groupbox_files_source.Header = RallazoStrings.CropTool_Source ;
            groupbox_files_target.Header = RallazoStrings.UcCalibXeShelTool_Target ;

            label_observation_source.Content = RallazoStrings.WndRIB_Source ;
            label_new_name.Content = RallazoStrings.Tools_WinRenameFiles_column_NewNames ;
            label_observation_afficher.Content = RallazoStrings.UC_Result_buttonDisplay ;

            button_refresh_observation.Content = RallazoStrings.ChartSpectrumParams_Refresh ;
            button_show_basket.Content = RallazoStrings.UcCalibXeShelTool_Show ;
        }

        /// <summary>
        /// update the crop for all componenets
        /// </summary>
        /// <param name="crop"></param>
        private void SetCrop(ImageCroppingParameters crop)
        {
            // Set the crop
            Crop = crop;
            // Default Crop view
            ucCropValues.SetCrop(Crop.Duplicate()) ;
            // Crop Selector
            ucCropSelector.SetCrop(crop) ;
        }

        /// <summary>
        /// Raised on the UI thread with the new observation's name after an observation crop that
        /// did not fault.
        /// </summary>
        public event EventHandler<string> ObservationCreated;

        #endregion

        #region events

        /// <summary>
        /// Crop takes the selector's own object, while the values view gets a Duplicate. The
        /// selector is not pushed back, which avoids feeding the change straight back to its
        /// source.
        /// </summary>
        private void ucCropSelector_CroppingChanged(object sender, ImageCroppingParameters e)
        {
            Crop = e;
            ucCropValues.SetCrop(Crop.Duplicate());

            SetFreeAreaFromCrop();
        }

        /// <summary>
        /// Crop takes the values view's object; only the free area is refreshed, and the selector
        /// is not updated here.
        /// </summary>
        private void OnCropValuesChanged(object source, ImageCroppingParameters crop)
        {
            Crop = crop ;

            SetFreeAreaFromCrop();
        }

        /// <summary>
        /// Uses exclusive right and top edges: StartX 10 and Width 100 give Left 10 and Right 110.
        /// GetCropArea instead uses inclusive bounds and would give Right 109.
        /// </summary>
        private void SetFreeAreaFromCrop()
        {
            RallazoAreaInt area = new RallazoAreaInt()
            {
                Left = Crop.StartX,
                Bottom = Crop.StartY,
                Right = Crop.StartX + Crop.Width,
                Top = Crop.StartY + Crop.Height
            };
            // Draws the crop as the free selection on the image so both show the same rectangle.
            uc_image.SetFreeArea(area) ;
        }

        #endregion

        #region tab observation

        /// <summary>
        /// Observations belong to the session, so a new folder means a new list.
        /// </summary>
        private void OnSessionFolderChanged(object source, string folder)
        {
            UpdateSourceObservation();
        }

        /// <summary>
        /// Rebuilds the combobox with one item per key of Session.OBSERVATIONS; each item's
        /// DataContext holds the observation object, which the selection handler reads back.
        /// </summary>
        private void UpdateSourceObservation()
        {
            // Clear the combobox observation
            combobox_observation.Items.Clear();
            // for each observation of the current session
            foreach (string observation_name in RallazoRunningContext.Instance.Session.OBSERVATIONS.Keys)
            {
                // add it to the combobox
                ComboBoxItem obs = new ComboBoxItem()
                {
                    Content = RallazoUiTools.TxtToLabel(observation_name),
                    DataContext = RallazoRunningContext.Instance.Session.OBSERVATIONS[observation_name]
                };
                // The label comes from TxtToLabel, while the observation itself is kept in
                // DataContext.
                combobox_observation.Items.Add(obs);
            }
        }

        /// <summary>
        /// Makes the chosen observation the source, proposes "&lt;name&gt;_crop" as the new name,
        /// and rebuilds the basket list. The previously chosen basket stays selected when the new
        /// observation has an equal BasketId; otherwise no basket is selected and the show button
        /// is disabled.
        /// </summary>
        private void combobox_observation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem combo_item = (combobox_observation.SelectedItem as ComboBoxItem);
            // No item is selected, for example after the list is cleared; the previous Observation
            // is kept.
            if (combo_item == null)
            {
                return;
            }

            Observation = combo_item.DataContext as RallazoObservation;
            // The "as" cast gives null for a DataContext that is not an RallazoObservation, and the
            // access to Name then throws.
            textbox_new_observation_name.Text = Observation.Name + "_crop";

            // update the basket list
            BasketId current_basket_id = (combobox_basket.SelectedItem as ComboBoxItem)?.DataContext as BasketId ;
            // The current basket id was read above, before this Clear drops the selection.
            combobox_basket.Items.Clear();
            foreach (BasketId id in Observation.Baskets.Keys)
            {
                // Add returns the index of the new item, which is used to reselect it.
                int i = combobox_basket.Items.Add(new ComboBoxItem()
                                                        {
                                                            Content = RallazoUiTools.TxtToLabel(id.ToString()),
                                                            DataContext = id
                                                        }
                                                    ) ;
                // keep the same basket selected
                if (id.IsEqual(current_basket_id))
                {
                    combobox_basket.SelectedIndex = i ;
                }
            }
        }

        #endregion

        #region event claculate

        /// <summary>
        /// Turns the free selection into the crop with both axes enabled. StartY is taken as Top
        /// minus Height: Left 20, Top 300, Width 50 and Height 100 give StartX 20, StartY 200,
        /// Width 50 and Height 100.
        /// </summary>
        private void menu_crop(object sender, RoutedEventArgs e)
        {
            // get free surface
            RallazoAreaInt area = uc_image.m_toolFree.GetReversedSelectionArea();

            Crop.StartX = (ushort)area.Left ;
            Crop.StartY = (ushort)(area.Top - area.Height) ;
            Crop.Width = (ushort)area.Width ;
            Crop.Height = (ushort)area.Height ;
            Crop.HorizontalCropEnabled = true ;
            Crop.VerticalCropEnabled = true ;

            // SetCrop pushes the crop to both the values view and the selector; the free area
            // already matches, so it is not redrawn.
            SetCrop(Crop) ;
        }

        /// <summary>
        /// The window is disabled and the wait cursor shown for the whole run, so the source
        /// observation, the lists and the crop can't change while the worker reads them.
        /// </summary>
        private void button_crop_Click(object sender, RoutedEventArgs e)
        {
            // corrigate the curor
            Cursor previous_cursor = Cursor;
            Cursor = Cursors.Wait;
            IsEnabled = false;

            // The selected tab decides the mode: the observation tab crops a whole observation,
            // and any other tab crops the file list.
            if (tabitem_observation.IsSelected == true)
            {
                string new_observation_name = textbox_new_observation_name.Text;
                // The name and area are read here on the UI thread, because the worker thread
                // can't access the controls.
                RallazoAreaInt crop_area = GetCropArea() ;
                Task.Run(() =>
                {
                    CropObservation(new_observation_name, crop_area);
                }
                ).ContinueWith((t) =>
                {
                    // The continuation runs on a pool thread, so cursor, IsEnabled and the event
                    // handlers must be marshalled back to the UI thread. A failed crop is logged and
                    // no observation is announced.
                    Dispatcher.Invoke(() =>
                    {
                        // The task wraps the exception in an AggregateException, so InnerException
                        // carries the error thrown by CropObservation.
                        if (t.IsFaulted)
                            Logger.Error(t.Exception.InnerException.Message);
                        else
                            ObservationCreated?.Invoke(this, new_observation_name);
                        // The cursor and enabled state are restored whether or not the crop
                        // failed.
                        Cursor = previous_cursor;
                        IsEnabled = true;
                    }
                    );
                }
                ) ;
            }
            else
            {
                // get sources and target
                FileInfo[] fi_sources = new FileInfo[listbox_files.Items.Count] ;
                // The two list boxes are parallel: item i of listbox_new_files is the target for
                // item i of listbox_files, because a drop adds to both and Delete removes the same
                // index from both.
                string[] targets = new string[listbox_files.Items.Count] ;
                for (int i=0; i<listbox_files.Items.Count; i++)
                {
                    fi_sources[i] = (listbox_files.Items[i] as ListBoxItem).DataContext as FileInfo ;
                    // A target is a base name without extension; the source's extension is added
                    // when the path is built.
                    targets[i] = (listbox_new_files.Items[i] as ListBoxItem).Content as string ;
                }

                // CropFiles logs its errors file by file, so this continuation does not check for
                // a fault.
                Task.Run(() =>
                {
                    CropFiles(fi_sources, targets);
                }
                ).ContinueWith((t) =>
                {
                    Dispatcher.Invoke(() =>
                                        {
                                            // corrigate the curor
                                            Cursor = previous_cursor;
                                            IsEnabled = true;
                                            // update the existing new files
                                            foreach (ListBoxItem item in listbox_new_files.Items)
                                            {
                                                // Each target item's DataContext is the source
                                                // FileInfo, whose extension completes the target
                                                // path.
                                                FileInfo fi = item.DataContext as FileInfo ;
                                                string target = item.Content as string ;
                                                // Availability is checked in the session folder, where CropFiles writes.
                                                string filename = RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + target + fi.Extension ;
                                                // A target item turns enabled once its output file
                                                // exists, so the list shows which crops have been
                                                // written.
                                                item.IsEnabled = File.Exists(filename) ;
                                            }
                                        }
                        );
                }
                ) ;
            }
        }

        /// <summary>
        /// Runs on a pool thread. It copies the source observation under the new name, clears each
        /// basket of the copy and refills it with the cropped files, then saves the copy and adds
        /// it to the session. A file that fails to load or save is logged and left out, so a basket
        /// of the copy can hold fewer files than the source basket.
        /// </summary>
        private void CropObservation(string new_observation_name, RallazoAreaInt crop_area)
        {
            RallazoObservation new_observation = Observation.Duplicate(new_observation_name, true, true, false);

            // copy all files
            foreach (BasketId id in Observation.Baskets.Keys)
            {
                // The basket is looked up by the same id in the copy, so the copy is expected to
                // have every basket key of the source.
                RallazoBasket new_basket = new_observation.Baskets[id] ;
                RallazoBasket old_basket = Observation.Baskets[id] ;

                // clear new basket
                new_basket.Clear();

                // A basket lists file names relative to the session folder.
                foreach (string filename in old_basket)
                {
                    // fi source filename to fi target
                    string full_source_filename = RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + filename ;
                    FileInfo fi_source = new FileInfo(full_source_filename);
                    RallazoImageAcq image_acq = new RallazoImageAcq();

                    // The target name is the source base name plus "_crop", in the session folder.
                    // For "m42-001.fit" it gives "m42-001_crop.fit"; an existing file with that
                    // name is not overwritten, and the file is then left out.
                    FileInfo fi_target = new FileInfo(RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + fi_source.Name.Substring(0, fi_source.Name.Length - fi_source.Extension.Length) + "_crop" + fi_source.Extension);

                    // A file that fails to load is logged, and the loop goes on to the next one.
                    if (!image_acq.Load(full_source_filename, true))
                    {
                        Logger.Error(string.Format(RallazoStrings.WndCrop_ErrorLoadingFile, filename));
                    }
                    else
                    {
                        // crope it
                        image_acq.Crop(crop_area);
                        // The continue skips the Add, so a file that fails to save is not listed
                        // in the new basket.
                        if (!image_acq.Save(fi_target, false, false))
                        {
                            Logger.Error(string.Format(RallazoStrings.WndCrop_FileCroppedSaveError, fi_target.Name));
                            continue;
                        }
                        // Only the name is stored, relative to the session folder, like the source
                        // entries.
                        new_basket.Add(fi_target.Name);

                        Logger.Info(string.Format(RallazoStrings.WndCrop_FileAddedToObservation, fi_target.Name));
                    }
                }
            }

            // The observation is saved before it is added to the session.
            new_observation.Save();
            RallazoRunningContext.Instance.Session.AddNewObservation(new_observation);
        }

        /// <summary>
        /// Return crop area
        /// </summary>
        /// <returns></returns>
        private RallazoAreaInt GetCropArea()
        {
            // The enable flags are read from this copy, while the coordinates below are read from
            // Crop.
            ImageCroppingParameters crop = Crop.Duplicate();
            // Gives inclusive bounds: StartX 10 and Width 100 give Left 10 and Right 109. A
            // disabled axis gets -1 for both of its bounds.
            return new RallazoAreaInt()
            {
                Top = (crop.VerticalCropEnabled) ? Crop.StartY + Crop.Height - 1 : -1,
                Bottom = (crop.VerticalCropEnabled) ? Crop.StartY : -1,
                Left = (crop.HorizontalCropEnabled) ? Crop.StartX : -1,
                Right = (crop.HorizontalCropEnabled) ? Crop.StartX + Crop.Width - 1 : -1,
            };
        }

        /// <summary>
        /// Runs on a pool thread and computes the area once for all files. Each output goes to the
        /// session folder as target plus the source extension; a dropped "m42-001.fit" becomes
        /// "m42_crop-001.fit". An existing output is skipped, not overwritten, so recropping with
        /// new values needs the old file removed first.
        /// </summary>
        private void CropFiles(FileInfo[]fi_sources, string[] targets)
        {
            RallazoAreaInt area = GetCropArea() ;

            // for each item in the list box
            for (int i = 0; i < fi_sources.Length; i++)
            {
                FileInfo fi = fi_sources[i] ;
                // A null entry comes from a list item whose DataContext is not a FileInfo; it is
                // passed over.
                if (fi != null)
                {
                    RallazoImageAcq image_acq = new RallazoImageAcq() ;
                    string filename = RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + targets[i] + fi.Extension ;

                    // The source is loaded before the existence check, so a file whose output
                    // already exists is still loaded before it is skipped.
                    if (!image_acq.Load(fi.FullName, true))                    {
                        Logger.Error(string.Format(RallazoStrings.WndCrop_ErrorLoadingFile, fi.Name));
                    }
                    else if (File.Exists(filename))
                    {
                        Logger.Info(string.Format(RallazoStrings.WndCrop_SkippingFile, targets[i]));
                    }
                    else
                    {
                        image_acq.Crop(area) ;

                        if (image_acq.Save(filename, false, false))
                            Logger.Info(string.Format(RallazoStrings.WndCrop_FileCropped, fi.Name)) ;
                        else
                            Logger.Error(string.Format(RallazoStrings.WndCrop_FileCroppedSaveError, targets[i])) ;

                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the observation list on demand, in the same way as a session folder change.
        /// </summary>
        private void button_refresh_observation_Click(object sender, RoutedEventArgs e)
        {
            UpdateSourceObservation();
        }


        #endregion

        #region events superclass

        public bool CanCloseWindow = false;
        /// <summary>
        /// Cancels the close and hides the window unless CanCloseWindow is set, so it can be shown
        /// again with its state.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (CanCloseWindow == false)
            {
                e.Cancel = true;
                Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #region tab files

        /// <summary>
        /// Adds each dropped file to the source list and adds its target to the parallel list.
        /// "_crop" is inserted before the last '-' of the base name: "m42-001.fit" gives
        /// "m42_crop-001", and "flat.fit" gives "flat_crop". A file whose Name matches an entry
        /// already listed is ignored, even when it comes from another folder.
        /// </summary>
        private void listbox_files_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Note that you can have more than one file.
                string[] existingFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
                // An empty drop adds nothing.
                if (existingFiles.Length == 0)
                    return;

                foreach (string existingFile in existingFiles)
                {
                    FileInfo fi = new FileInfo(existingFile);

                    // Compute the new filename
                    string source_name = fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length);
                    int index = source_name.LastIndexOf('-');
                    if (index < 0)
                        index = source_name.Length;
                    string target_name = source_name.Substring(0, index) + "_crop" + source_name.Substring(index);

                    // If the item is not present
                    bool is_present = false;
                    foreach (ListBoxItem item in listbox_files.Items)
                    {
                        if ((item.DataContext as FileInfo).Name == fi.Name)
                        {
                            is_present = true;
                            break;
                        }
                    }

                    if (is_present == false)
                    {
                        // Add it to the list of files
                        FileInfo new_fi = new FileInfo(existingFile);
                        // The source item shows the file name, with the full path as its tooltip;
                        // its context menu opens the file in the viewer.
                        ListBoxItem li = new ListBoxItem()
                        {
                            Content = new_fi.Name,
                            DataContext = new_fi,
                            ToolTip = new_fi.FullName,
                        };
                        li.MouseDoubleClick += OnFileSelected;
                        listbox_files.Items.Add(li);
                        MenuItem menu_li = new MenuItem() { Header = RallazoStrings.Menu_AddCurveToViewer, DataContext = new_fi.FullName };
                        menu_li.Click += menu_addResultToViewer_Click;
                        li.ContextMenu = new ContextMenu();
                        li.ContextMenu.Items.Add(menu_li);

                        // add the new associated file
                        ListBoxItem newfi_li = new ListBoxItem()
                        {
                            Content = target_name,
                            DataContext = new_fi
                        };
                        // The target lives in the session folder. Its item is enabled only if that
                        // file already exists, and it is refreshed after each CropFiles run.
                        string full_target_filename = RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + target_name + new_fi.Extension;
                        newfi_li.ToolTip = full_target_filename;
                        newfi_li.IsEnabled = File.Exists(full_target_filename);
                        newfi_li.MouseDoubleClick += OnFileSelected;
                        listbox_new_files.Items.Add(newfi_li);
                        // The full target path is stored in DataContext, where
                        // menu_addResultToViewer_Click reads it.
                        MenuItem menu_newfi_li = new MenuItem(){Header = RallazoStrings.Menu_AddCurveToViewer, DataContext = full_target_filename} ;
                        menu_newfi_li.Click += menu_addResultToViewer_Click;
                        newfi_li.ContextMenu = new ContextMenu();
                        newfi_li.ContextMenu.Items.Add(menu_newfi_li);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the path held by the menu item in the shared viewer; a menu item without a string
        /// DataContext does nothing.
        /// </summary>
        private void menu_addResultToViewer_Click(object sender, RoutedEventArgs e)
        {
            string filename = (sender as MenuItem)?.DataContext as string;
            if (filename == null)
                return;

            RallazoRunningContext.Instance.WinFitViewer.Show(filename);
        }

        /// <summary>
        /// Loads the file selected in listbox_files into the image view; nothing happens when
        /// nothing is selected or the load fails.
        /// </summary>
        private void OnFileSelected(object sender, MouseButtonEventArgs e)
        {
            FileInfo fi = (listbox_files.SelectedItem as ListBoxItem)?.DataContext as FileInfo ;
            if (fi == null)
                return ;

            RallazoImageAcq savedImage = new RallazoImageAcq();
            if (savedImage.Load(fi.FullName, true))
            {
                uc_image.SetCurrentImage(savedImage);
            }
        }

        /// <summary>
        /// remove the selected file from the list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listbox_files_KeyUp(object sender, KeyEventArgs e)
        {
            // The selection is copied first because removing items changes SelectedItems while it
            // is being walked.
            ListBoxItem[] selected = new ListBoxItem[listbox_files.SelectedItems.Count];
            listbox_files.SelectedItems.CopyTo(selected, 0);

            foreach (ListBoxItem li in selected)
            {
                if (e.Key == Key.Delete)
                {
                    // The same index is removed from both lists so they stay parallel.
                    int index = listbox_files.Items.IndexOf(li);
                    if (index != -1)
                    {
                        listbox_files.Items.RemoveAt(index);
                        listbox_new_files.Items.RemoveAt(index);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Shows a sample image of the selected basket of the source observation.
        /// </summary>
        private void button_show_basket_Click(object sender, RoutedEventArgs e)
        {
            // import the observation in case of not loaded, verify that the observation exist ;
            BasketId basket_id = (combobox_basket.SelectedItem as ComboBoxItem)?.DataContext as BasketId ;
            // The basket id comes from the combobox, which was built from the keys of the current
            // Observation.
            if (basket_id == null || Observation.Baskets[basket_id].Count == 0)
                return ;

            // Only the first file of the basket is shown; an empty basket shows nothing.
            string filename = RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + Observation.Baskets[basket_id][0] ;

            ShowFile(filename);
        }

        /// <summary>
        /// Displays the image only if it loads; a failed load leaves the view unchanged and is not
        /// logged.
        /// </summary>
        private void ShowFile(string filename)
        {
            RallazoImageAcq savedImage = new RallazoImageAcq();
            if (savedImage.Load(filename, true))
            {
                uc_image.SetCurrentImage(savedImage);
            }

        }

        /// <summary>
        /// The show button is usable only while a basket item is selected.
        /// </summary>
        private void combobox_basket_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BasketId basket_id = (combobox_basket.SelectedItem as ComboBoxItem)?.DataContext as BasketId ;
            button_show_basket.IsEnabled = (basket_id != null) ;
        }

        /// <summary>
        /// Shows the selected source file.
        /// </summary>
        private void listbox_files_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (listbox_files.SelectedItem == null)
                return;

            FileInfo fi = (listbox_files.SelectedItem as ListBoxItem).DataContext as FileInfo ;
            ShowFile(fi.FullName);
        }

        /// <summary>
        /// Builds the target path in the same way as CropFiles; before the crop has been run the
        /// file is missing, the load fails and nothing is shown.
        /// </summary>
        private void listbox_new_files_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (listbox_new_files.SelectedItem == null)
                return;

            string target = (listbox_new_files.SelectedItem as ListBoxItem).Content as string ;
            FileInfo fi = (listbox_new_files.SelectedItem as ListBoxItem).DataContext as FileInfo ;

            string fullname_target = RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + target + fi.Extension ;

            ShowFile(fullname_target) ;
        }
    }

}
