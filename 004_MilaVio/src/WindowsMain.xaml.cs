/*
 * Acts as the application's main window. It links the log viewer to the shared logger and config,
 * and builds one Devices menu entry and one type-specific device window for each device known to
 * RallazoDeviceContext. It restores its own position and size from config and routes menu clicks
 * either to modal dialogs or to long-lived tool windows that are created once, shown and activated
 * on demand, and reused. Window_Initialized must run first, because it fills m_dicDeviceWindows
 * and subscribes the selection, observation and process handlers that later clicks rely on.
 * Window_Closed then sets each owned window's closing flag and closes them together. Log viewer
 * checkbox changes, window moves and resizes are written straight into RallazoConfig.INSTANCE.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.IO;

using MilaVio.Common.Log;
using MilaVio.Common.Context;
using MilaVio.Session;
using MilaVio.Acquisition;
using MilaVio.Config;
using MilaVio.Device;
using MilaVio.Img.Crop;
using MilaVio.Spectrum.Calibration;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;
using MilaVio.Algorithms.CMOS;
using MilaVio.Img;
using System.Threading.Tasks;
using MilaVio.Observation;

namespace MilaVio
{
	public partial class WindowMain : Window
    {
        /// <summary>
        /// Set to false in the constructor and to true at the start of Window_Closed; in this class
        /// it is only written, never read.
        /// </summary>
        private Boolean IsClosing { get; set; }


        /// <summary>
        /// Created with the main window and kept for the whole run; the static ShowAcquisition
        /// reaches it through GetWindow so other code can open it.
        /// </summary>
        public Window_Acquisition m_winAcquisition = new Window_Acquisition();
        /// <summary>
        /// Reused session manager; its ProcessChanged event drives the process labels, and its
        /// uc_session is used to switch folders and select observations.
        /// </summary>
        public Window_SessionMgr m_winSession      = new Window_SessionMgr();

        //---------------------------------------------------------------------------
        Dictionary<DeviceIdentifier, IWindow_Device> m_dicDeviceWindows = new Dictionary<DeviceIdentifier, IWindow_Device>();
        //---------------------------------------------------------------------------


        #region initialization

        Sequence.Window_SequencesEditor m_winSequenceEditor;
        /// <summary>
        /// Created eagerly and only hidden or shown afterwards; Window_Closed sets CanCloseWindow
        /// before closing it.
        /// </summary>
        Window_AutomaticCalibration m_winWavelengthCalibration = new Window_AutomaticCalibration();
        /// <summary>
        /// Reused crop tool; its ObservationCreated event is routed to OnObservationAdded in
        /// Window_Initialized.
        /// </summary>
        WindowCropTool m_winCrop = new WindowCropTool();

        /// <summary>
        /// Only loads the XAML; menus, device windows, logging and geometry are set up later in
        /// Window_Initialized.
        /// </summary>
        public WindowMain( )
        {
            IsClosing = false;
            InitializeComponent();
        }

        /// <summary>
        /// Each of these four handlers copies one log viewer checkbox into config, so
        /// Window_Initialized restores the same choice on the next start.
        /// </summary>
        private void OnShowDate(object sender, EventArgsBool e)
        {
            RallazoConfig.INSTANCE.WindowsLogViewer_ShowDate = e.VALUE;
        }

        private void OnShowTime(object sender, EventArgsBool e)
        {
            RallazoConfig.INSTANCE.WindowsLogViewer_ShowTime = e.VALUE;
        }

        private void OnShowType(object sender, EventArgsBool e)
        {
            RallazoConfig.INSTANCE.WindowsLogViewer_ShowType = e.VALUE;
        }

        private void OnShowPlvl(object sender, EventArgsBool e)
        {
            RallazoConfig.INSTANCE.WindowsLogViewer_ShowPlvl = e.VALUE;
        }

		/// <summary>
		/// Order matters here: file logging and the viewer are linked before the startup messages
		/// are logged, device windows exist before OnSelectDevice is subscribed, and the labels are
		/// filled last.
		/// </summary>
		private void Window_Initialized( object sender, EventArgs e )
		{
            // A file tracer is built only when LogToFile is set; it is linked to the logger and
            // given its file settings before it is handed to the viewer.
            if (RallazoConfig.INSTANCE.LogToFile)
            {
                LogFileTracer l_lft = new LogFileTracer();
                l_lft.Link(RallazoLogger.INSTANCE);
                l_lft.SetFileInfos(RallazoConfig.INSTANCE.LogFileName, RallazoConfig.INSTANCE.LogFileLength, RallazoConfig.INSTANCE.LogFileCount, "");
                ucLog.SetFileTracer(l_lft);
            }

            // The checkbox states are restored before the handlers below are attached, so nothing
            // these setters raise reaches the config writers.
            ucLog.SetShowDateCheckState(RallazoConfig.INSTANCE.WindowsLogViewer_ShowDate);
            ucLog.SetShowTimeCheckState(RallazoConfig.INSTANCE.WindowsLogViewer_ShowTime);
            ucLog.SetShowTypeCheckState(RallazoConfig.INSTANCE.WindowsLogViewer_ShowType);
            ucLog.SetShowPlvlCheckState(RallazoConfig.INSTANCE.WindowsLogViewer_ShowPlvl);

            ucLog.ShowDate += new EventHandlerBool(this.OnShowDate);
            ucLog.ShowTime += new EventHandlerBool(this.OnShowTime);
            ucLog.ShowType += new EventHandlerBool(this.OnShowType);
            ucLog.ShowPlvl += new EventHandlerBool(this.OnShowPlvl);

            // The display flags are also set directly, so the viewer formats lines from config
            // even before any checkbox event fires.
            ucLog.SHOW_DATE = RallazoConfig.INSTANCE.WindowsLogViewer_ShowDate;
            ucLog.SHOW_TIME = RallazoConfig.INSTANCE.WindowsLogViewer_ShowTime;
            ucLog.SHOW_TYPE = RallazoConfig.INSTANCE.WindowsLogViewer_ShowType;
            ucLog.SHOW_PLVL = RallazoConfig.INSTANCE.WindowsLogViewer_ShowPlvl;

            // The viewer is linked and the level applied before the version, level and ready
            // messages are logged below, so those messages can reach it.
            ucLog.Link(RallazoLogger.INSTANCE);
            RallazoLogger.INSTANCE.Level = RallazoConfig.INSTANCE.LogLevel;

            RallazoLogger.LogInfo(string.Format(RallazoStrings.Tools_UCLogViewer_MilaVioVersion,System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()),LogLevel.Basic);
            RallazoLogger.LogInfo(String.Format(RallazoStrings.Trace_LogLevel,RallazoEnum<LogLevel>.GetEnumName(RallazoLogger.INSTANCE.Level)),LogLevel.Basic);
            RallazoLogger.LogInfo(RallazoStrings.Tools_UCLogViewer_ready,LogLevel.Basic);

            m_winSession.ProcessChanged += OnProcessChanged;

            //---------- Devices
            List<DeviceIdentifier> li_ids_list = new List<DeviceIdentifier>(RallazoDeviceContext.Instance.DEVICES.Count);
            // The device identifiers are first copied into a list, and the menu and windows are
            // then built from that list rather than from the live dictionary.
            foreach(DeviceIdentifier l_dev in RallazoDeviceContext.Instance.DEVICES.Keys)
            {
                li_ids_list.Add(l_dev);
            }
            foreach (DeviceIdentifier l_dev in li_ids_list)
            {
                String txt_dev = l_dev.Name();
                MenuItem sub_menu_item = new MenuItem();
                sub_menu_item.Header = RallazoUiTools.TxtToLabel(txt_dev);
                // menuitem_device_Click reads this identifier back from DataContext to find the
                // device window.
                sub_menu_item.DataContext = l_dev; // Id stored in context
                sub_menu_item.Click += new RoutedEventHandler(menuitem_device_Click);
                menuitem_Devices.Items.Add(sub_menu_item);

                IWindow_Device l_w = null;

                // Device types with no case here still get a menu entry but no window, so clicking
                // them does nothing because OnSelectDevice returns when the id is not in
                // m_dicDeviceWindows.
                switch (l_dev.DeviceType)
                {
                    case ERallazoDeviceType.Camera:
                        l_w = new Device.Camera.Window_Camera();
                        break;
                    case ERallazoDeviceType.Rotator:
                        l_w = new Device.Rotator.Window_Rotator();
                        break;
                    case ERallazoDeviceType.FilterWheel:
                        l_w = new Device.FilterWheel.Window_FilterWheel();
                        break;
                    case ERallazoDeviceType.LightSource:
                        l_w = new Device.LightSourceSelector.Window_LightSourceSelector();
                        break;
                    case ERallazoDeviceType.Usis:
                        l_w = new Device.USIS.Win_Usis();
                        break;
                }

                if (l_w != null)
                {
                    l_w.DEVICE_IDENTIFIER = l_dev;
                    // The ids come from dictionary keys, so each one is unique and Add does not
                    // meet a duplicate.
                    m_dicDeviceWindows.Add(l_dev, l_w);
                }
            }

            Icon = RallazoRunningContext.IconApp;

            //icon for devices windows
            foreach (IWindow_Device l_w in m_dicDeviceWindows.Values)
            {
                // Every device window gets the application icon; the crop window follows below.
                l_w.Icon = RallazoRunningContext.IconApp;
            }

            m_winCrop.Icon = RallazoRunningContext.IconApp;

            // main window position
            this.Left = RallazoConfig.INSTANCE.WindowsMain_Left;
            this.Top = RallazoConfig.INSTANCE.WindowsMain_Top;
            // A stored position below -2000 is reset to 200; for example, Left -3000 becomes 200
            // while Left -1500 is kept. Width and height are applied only when positive, so a zero
            // in config keeps the XAML size.
            if (this.Left < -2000)
                this.Left = 200;
            if (this.Top < -2000)
                this.Top = 200;
            if (RallazoConfig.INSTANCE.WindowsMain_Width > 0)
                this.Width = RallazoConfig.INSTANCE.WindowsMain_Width;
            if (RallazoConfig.INSTANCE.WindowsMain_Height > 0)
                this.Height = RallazoConfig.INSTANCE.WindowsMain_Height;

            // The running context can request a device window; it uses the same handler as the
            // Devices menu.
            RallazoRunningContext.Instance.OnSelectDevice += OnSelectDevice; // wait for device selection


            // When the crop tool creates an observation, the session manager is pointed at it.
            m_winCrop.ObservationCreated += OnObservationAdded; // wait for new observation created


            // Fixes the log control to its current rendered size; borderlog_SizeChanged keeps it
            // matched to its border afterwards.
            ucLog.Width = ucLog.ActualWidth;
            ucLog.Height = ucLog.ActualHeight;

            // Localized headers are applied after the device submenu is built; only the top-level
            // Devices header is relabelled here.
            LoadStrings();

            // configure all controls
            OnProcessChanged(null, null);

            // start timers
            RallazoDeviceContext.Instance.RestartTimers();
        }

        /// <summary>
        /// The working folder is reset to the session folder first, so the observation name is
        /// looked up in that folder.
        /// </summary>
        private void OnObservationAdded(object sender, string name_obs)
        {
            m_winSession.uc_session.SetWorkingFolder(RallazoRunningContext.Instance.Session.Folder);
            m_winSession.uc_session.SelectObservation(name_obs);
        }

        /// <summary>
        /// Every menu header and button caption comes from RallazoStrings, so the UI follows the
        /// current localization.
        /// </summary>
        private void LoadStrings()
        {
            Title = RallazoStrings.WndMain_Title;

            menuitem_Files.Header = RallazoStrings.WndMain_menuitem_files;
            menuitem_files_open_fits.Header = RallazoStrings.WndMain_menuitem_open_fits;
            menuitem_files_open_observation.Header = RallazoStrings.WndMain_menuitem_open_obs;

            menuitem_configSoftware.Header = RallazoStrings.WndMain_menuitem_configSoftware;
            menuitem_tools.Header = RallazoStrings.WndMain_menuitem_tools;
            menuitem_toolsFiles.Header = RallazoStrings.WndMain_menuitem_tools_files;
            menuitem_VirtualKeyboard.Header = RallazoStrings.WndMain_menuitem_tools_virtualKeyboard;

            menuitem_about.Header = RallazoStrings.WndMain_menuitem_about;
            menuitem_Devices.Header = RallazoStrings.WndMain_menuitem_devices;
            menuitem_sequence.Header = RallazoStrings.WndSeqsEditor_Title;
            menuitem_toolsFitViewer.Header = RallazoStrings.WndMain_menuitem_fitViewer;

            menuitem_toolsIrBuilder.Header = RallazoStrings.RIBuilder;
            menuitem_toolsIrBuilder_single_order.Header = RallazoStrings.RIBuilder_SingleOrder;
            menuitem_toolsIrBuilder_multiple_order.Header = RallazoStrings.RIBuilderMultipleOrder;

            button_session.Content = RallazoStrings.WndMain_button_session;
            button_acquisition.Content = RallazoStrings.WndMain_button_acquisition;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each owned window gets its closing flag set immediately before Close is called on it,
        /// and the running context's own windows are closed after these.
        /// </summary>
        private void Window_Closed( object sender, EventArgs e )
		{
            IsClosing = true;

            // close open windows
            m_winAcquisition.IsAppClosing = true;
            m_winAcquisition.Close();

            m_winSession.IsAppClosing = true;
            m_winSession.Close();

            //----- Devices
            foreach (DeviceIdentifier l_dev in m_dicDeviceWindows.Keys)
            {
                // Each device window is used both through IWindow_Device, for the CanClose flag,
                // and as a WPF Window, for Close.
                IWindow_Device l_w = m_dicDeviceWindows[l_dev];
                Window window = m_dicDeviceWindows[l_dev] as Window;

                l_w.CanClose = true;

                window.Close();
            }
            //---------------------------------------------------------------------------

            if (m_winSequenceEditor != null)
            {
                // The sequence editor is closed only if it was ever opened, since it is fetched
                // lazily in menuitem_sequence_Click.
                m_winSequenceEditor.CanClose = true;
                m_winSequenceEditor.Close();
            }

            m_winWavelengthCalibration.CanCloseWindow = true;
            m_winWavelengthCalibration.Close();

            m_winCrop.CanCloseWindow = true;
            m_winCrop.Close();
            //-----------------------------------
            RallazoRunningContext.Instance.CloseWindows();
            
            // notify to close Privito
            RallazoRunningContext.NotifyCloseMilaVio();
        }

        /// <summary>
        /// Sender and e are ignored, which is why Window_Initialized can call this with nulls. If
        /// the session's ProcessId is not in the inventory, the process label shows "Unknown" and
        /// the subprocess label is hidden.
        /// </summary>
        private void OnProcessChanged( Object Sender, EventArgs e )
		{
			if( RallazoRunningContext.Instance.ProcessInventory.ContainsKey( RallazoRunningContext.Instance.Session.ProcessId ) == false )
			{
				label_process.Content = "Unknown";
				label_subprocess.Visibility = Visibility.Hidden;

				return;
			}

			label_process.Content = RallazoRunningContext.Instance.ProcessInventory[RallazoRunningContext.Instance.Session.ProcessId].Definition.Name;

			String l_subprocess = RallazoRunningContext.Instance.ProcessInventory[RallazoRunningContext.Instance.Session.ProcessId].Definition.SubtypeName;

			// An empty SubtypeName hides the subprocess label; a non-empty one is shown next to
			// the process name.
			if( l_subprocess.Length > 0 )
			{
				label_subprocess.Content = l_subprocess;
				label_subprocess.Visibility = Visibility.Visible;
			}
			else
			{ label_subprocess.Visibility = Visibility.Hidden; }
		}

        private void menuitem_toolsFiles_Click(object sender, RoutedEventArgs e)
        {
            Window_FilesRename l_win = new Window_FilesRename();
            // Modal: the main window waits until the rename dialog closes.
            l_win.ShowDialog();
        }

        private void menuitem_device_Click(object sender, RoutedEventArgs e)
        {
            // If the sender is not a MenuItem, or its DataContext is not a DeviceIdentifier, the
            // result is null and the click is ignored.
            DeviceIdentifier dev_id = (sender as MenuItem)?.DataContext as DeviceIdentifier;

            if (dev_id == null) return;

            OnSelectDevice(sender, dev_id);
        }

		private void menuitem_configSoftware_Click( object sender, RoutedEventArgs e )
		{
			Config.Window_configSoftware l_win = new Window_configSoftware();
			l_win.ShowDialog();
		}

        /// <summary>
        /// Shared by menu clicks and the running context's OnSelectDevice event. A hidden window is
        /// shown, and every request brings it to the front; any exception is logged at Expert level
        /// instead of propagating.
        /// </summary>
        private void OnSelectDevice( object sender, DeviceIdentifier dev_id )
		{
			try
			{
                if (!m_dicDeviceWindows.ContainsKey(dev_id))
                    return;

                Window window = m_dicDeviceWindows[dev_id] as Window;

                if (window.IsVisible == false)
                    window.Show();

                window.Activate();
			}
			catch (Exception l_e)
			{
				RallazoLogger.LogError(string.Format("Device window {0} error: ",dev_id)+l_e.Message, LogLevel.Expert);
			}
		}

        private void menuitem_VirtualKeyboard_Click(object sender, RoutedEventArgs e)
        {
            RallazoVirtualKeyboard.Display();
        }

        /// <summary>
        /// Container event handler on border
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void borderlog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resizes the log viewer to the border's new size so it fills the space after window
            // resizes.
            ucLog.Width = e.NewSize.Width;
            ucLog.Height = e.NewSize.Height;
        }

        /// <summary>
        /// show session manager windows
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Button_NewSession_Click(object sender, RoutedEventArgs e)
        {
            // Show is harmless on a visible window; Activate is called only when the window is not
            // already active.
            m_winSession.Show();

            if (m_winSession.IsActive == false)
                m_winSession.Activate();
        }

        /// <summary>
        /// show acquisition manager window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Button_NewAcquisition_Click(object sender, RoutedEventArgs e)
        {
            m_winAcquisition.Show();

            if (m_winAcquisition.IsActive == false)
                m_winAcquisition.Activate();
        }

        /// <summary>
        /// save window position in config
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // The casts truncate fractional positions; for example, Left 120.7 is stored as 120.
            RallazoConfig.INSTANCE.WindowsMain_Left = (int)this.Left;
            RallazoConfig.INSTANCE.WindowsMain_Top  = (int)this.Top;
        }

        /// <summary>
        /// save window size in config
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width and Height are the requested sizes, not ActualWidth or ActualHeight, and they
            // are truncated to int the same way.
            RallazoConfig.INSTANCE.WindowsMain_Width  = (int)this.Width;
            RallazoConfig.INSTANCE.WindowsMain_Height = (int)this.Height;
        }

        private void menuitem_about_Click(object sender, RoutedEventArgs e)
        {
            WindowAbout w_about = new WindowAbout();
            w_about.ShowDialog();
        }
        private void menuitem_toolsFitViewer_Click(object sender, RoutedEventArgs e)
        {
            // These tool windows belong to the running context and are shared; the handlers only
            // show them.
            RallazoRunningContext.Instance.WinFitViewer.Show();
        }
        private void menuitem_toolsIrBuilder_Click(object sender, RoutedEventArgs e)
        {
            RallazoRunningContext.Instance.WinResponseCurveBuilder.Show();
        }
        private void menuitem_toolsIrBuilder_multiple_order_Click(object sender, RoutedEventArgs e)
        {
            RallazoRunningContext.Instance.WinResponseCurveBuilder_Echelle.Show();
        }
        /// <summary>
        /// Scans all application windows and keeps the last WindowMain found; it returns null when
        /// there is none.
        /// </summary>
        public static WindowMain GetWindow()
        {
            WindowMain ff = null;
            foreach (Window window in Application.Current.Windows)
            {
                if (window is WindowMain)
                {
                    ff = (WindowMain)window;
                }
            }
            return ff;
        }
        /// <summary>
        /// Static entry point for other code to bring up the acquisition window; it returns null
        /// when no main window exists.
        /// </summary>
        public static Window_Acquisition ShowAcquisition(object sender)
        {
            WindowMain ww = GetWindow();
            if (ww != null)
            {
                if (ww.m_winAcquisition.IsVisible)
                    ww.m_winAcquisition.Activate();
                // Goes through the button handler, so the window is shown and activated exactly as
                // a click would do.
                ww.Button_NewAcquisition_Click(sender, new RoutedEventArgs());

                return ww.m_winAcquisition;
            }
            return null;
        }

        private void menuitem_sequence_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sequence editor is the running context's one, taken on first use and then reused, so its state
                // persists between openings.
                if (m_winSequenceEditor == null)
                {
                    // The running context's editor instance is taken on first use, and the
                    // application icon is set once.
                    m_winSequenceEditor = RallazoRunningContext.Instance.WinSeqsEditor;
                    m_winSequenceEditor.Icon = RallazoRunningContext.IconApp;
                }

                if (m_winSequenceEditor.IsVisible == false)
                    m_winSequenceEditor.Show();

                m_winSequenceEditor.Activate();
            }
            catch (Exception l_e)
            {
                RallazoLogger.LogError("Sequence edit: " + l_e.Message, LogLevel.Expert);
            }
        }

        private void button_test_Click(object sender, RoutedEventArgs e)
        {
            // test named pipe
            RallazoNamedPipe l_np = new RallazoNamedPipe();
            // Test handler: it starts a named pipe and its client, then reads a console line. A
            // null read becomes an empty string, so the loop body runs once, and only a non-empty
            // line is shown in a message box.
            if (l_np.Start("Privito"))
            {
                l_np.StartClient("??");
                string ret = null;
                while (ret == null)
                {
                    ret = Console.ReadLine() ?? "";
                    System.Threading.Thread.CurrentThread.Join(100);
                }
                if (ret.Length > 0)
                    MessageBox.Show(ret);
            }
        }

        private void Menuitem_rotateFits_Click(object sender, RoutedEventArgs e)
        {
            // Anything but OK cancels before a folder is asked for.
            if (MessageBox.Show(this, "this will rotate every fits image from selected folder", "Folder fits rotation", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;

            DirectoryInfo di;
            if (RallazoSelectFolderDlg.Show(out di, RallazoRunningContext.Instance.Session.Folder.ToString()))
            {
                // The rotation runs on the thread pool so the UI stays responsive. Files matching
                // "*.fi*" (for example .fit and .fits) are overwritten in place, and a file that
                // fails to load is logged and skipped.
                Task.Run(() =>
                {
                    foreach (var fi in di.EnumerateFiles("*.fi*"))
                    {
                        RallazoImageAcq im = new RallazoImageAcq();
                        if (im.Load(fi.FullName, true) == false)
                        {
                            RallazoLogger.LogError(string.Format("File {0} not loaded",fi.Name));
                            continue;
                        }
                        // After the 270-degree rotation, width and height are swapped; for
                        // example, a 1024x768 image is saved as 768x1024.
                        im.DATA = im.Rotate_270();
                        int x = im.Width;
                        im.Width = im.Height;
                        im.Height = x;
                        im.Save(fi.FullName, true, false);
                        RallazoLogger.LogInfo(string.Format("File rotated: {0}",fi.Name));
                    }
                });
            }
        }

        private void menuitem_files_open_fits_Click(object sender, RoutedEventArgs e)
        {
            FileInfo pfi;

            // Returns when the dialog is cancelled or the chosen file no longer exists.
            if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_FITS, false, "", out pfi) || !pfi.Exists)
				return;

            // The viewer is shown only when the file loaded successfully.
            if (RallazoRunningContext.Instance.WinFitViewer.LoadFile(pfi.FullName))
                RallazoRunningContext.Instance.WinFitViewer.Show();
        }

        private void menuitem_files_open_observation_Click(object sender, RoutedEventArgs e)
        {
            FileInfo pfi;

            if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_OBS, false, "", out pfi) || !pfi.Exists)
				return;

            RallazoObservation l_o = new RallazoObservation();

            // On a load failure the error is logged and the session window is left untouched.
            if (!l_o.Load(pfi.FullName))
            {
                RallazoLogger.LogError("Error reading observation \""+pfi.FullName+"\"", LogLevel.Basic, true);
                return;
            }

            // The session window is shown before its folder and selection change, the same way a
            // session button click shows it.
            Button_NewSession_Click(sender, e);

            // The working folder is switched to the observation's directory when it differs from
            // the session folder, so the name can be selected there.
            if (pfi.Directory != RallazoRunningContext.Instance.Session.Folder)
                m_winSession.uc_session.SetWorkingFolder(pfi.Directory);

            m_winSession.uc_session.SelectObservation(l_o.Name);
        }

        private void menuitem_console_Show_Click(object sender, RoutedEventArgs e)
        {
            RallazoConsole.Show();
        }

        private void menuitem_console_Hide_Click(object sender, RoutedEventArgs e)
        {
            RallazoConsole.Hide();
        }

		private void menuitem_wavelength_calibration_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Same pattern as the device windows: show if hidden, always activate, and log any
				// exception at Expert level.
				if( m_winWavelengthCalibration.IsVisible == false )
					m_winWavelengthCalibration.Show();

				m_winWavelengthCalibration.Activate();
			}
			catch( Exception l_e )
			{
				RallazoLogger.LogError( "Calibration windows: " + l_e.Message, LogLevel.Expert );
			}
		}

        private void menuitem_crop_Click(object sender, RoutedEventArgs e)
		{
            try
            {
                // The crop tool is reused between openings, so its state persists until the
                // application closes.
                if (m_winCrop.IsVisible == false)
                    m_winCrop.Show();

                m_winCrop.Activate();
            }
            catch( Exception l_e )
            {
                RallazoLogger.LogError( "Cropping tool windows: " + l_e.Message, LogLevel.Expert );
            }
		}

        private void menuitem_cmed_Click(object sender, RoutedEventArgs e)
        {
            FileInfo pfi;

            // Returns only when the dialog is cancelled; the source must then load, or nothing
            // happens.
            if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_FITS, false, "", out pfi))
				return;

            RallazoImageAcq src = new RallazoImageAcq();
            if (!src.Load(pfi.FullName, true))
                return;

            RallazoImageAcq fin;
            // If the correction fails, the handler returns silently and no file is written.
            if (!CMOSTelegraphCorrection.CMED(src, 3, out fin))
                return;

            // The output name inserts "_cmed" before the extension; for example "m42.fit" becomes
            // "m42_cmed.fit" and "m42.fits" becomes "m42_cmed.fits", next to the source file.
            fin.Save(Path.Combine(pfi.DirectoryName, Path.GetFileNameWithoutExtension(pfi.Name) + "_cmed" + pfi.Extension), true, false);
        }

        private void menuitem_console_Clear_Click(object sender, RoutedEventArgs e)
        {
            // The console is cleared only after the user confirms with OK.
            if (MessageBox.Show(RallazoStrings.UCSessionContext_confirmation, RallazoStrings.UCSessionContext_confirmationQuestion, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                Console.Clear();
            }
        }

        #endregion
    }
}
