/*
 * Keeps the app's settings in an INI file under the user's documents folder and runs the main WPF
 * window that drives one USIS device over a serial port. At startup the window loads those
 * settings, links the log view and builds three menus: devices read from YAML files in the common
 * documents folder, the serial ports present, and the languages. Picking a device fills the
 * property view with its properties. Connect opens the chosen port, logs the traffic and starts a
 * 5 second timer that asks the device for its monitored values. Property orders, the stop button
 * and the firmware reboot are sent from background tasks, and all of them go through the shared
 * Device field.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Controls;
using System.IO;
using System.IO.Ports;

using MilaVio.Common.Com;
using MilaVio.Common.Log;
using MilaVio.Device;
using MilaVio.Device.USIS;

using USIS;
using USIS.Message;
using USIS.Property;
using USIS.Property.Base;

using USIS_Controller.Resources.Localization;

using UsisControl;

namespace USIS_Controller
{
    /// <summary>
    /// Settings singleton created on first access to Instance. If the constructor throws, a message
    /// box is shown and null is returned, and the next access tries again.
    /// </summary>
    internal class UsisControllerConfig
    {
        #region Singleton
        private static UsisControllerConfig m_instance = null;
        private MilaVio.Common.Tools.RallazoIniFile m_ini = null;

        public static UsisControllerConfig Instance
        {
            get
            {
                if (null == m_instance)
                    try { m_instance = new UsisControllerConfig(); }
                    catch (Exception e) { MessageBox.Show("m_instance::constructor : " + e.Message, "error"); }
                return m_instance;
            }
        }
        #endregion

        public static string Configuration_Filename
        {
            // UserDocumentFolder already ends with a backslash, so the file name is appended to it
            // directly.
            get { return UserDocumentFolder + "config.ini"; }
        }

        private static string General_Section
        {
            get { return "General"; }
        }
        /// <summary>
        /// General_Section and GeneralSection both return "General", so version, language and log
        /// settings all share one INI section.
        /// </summary>
        private static string General_Version 
        {
            get { return "Version"; } 
        } 

        /// <summary>
        /// Creates the settings folder only when neither the file nor its folder exists, and
        /// ignores any failure there. Init runs here only when the file already exists and
        /// RallazoFile.CreateStream returns true.
        /// </summary>
        private UsisControllerConfig()
        {
            var fileinfo = new System.IO.FileInfo(Configuration_Filename);
            try
            {
                if (false == fileinfo.Exists && false == fileinfo.Directory.Exists)
                    fileinfo.Directory.Create();
            }
            catch (Exception) { }

            m_ini = new MilaVio.Common.Tools.RallazoIniFile(fileinfo.FullName);

            if (fileinfo.Exists)
                if (MilaVio.Common.Tools.RallazoFile.CreateStream(fileinfo.FullName))
                    Init();
        }

        /// <summary>
        /// Rebuilds the INI reader on the current Configuration_Filename. The main window calls
        /// this explicitly after the first Instance access.
        /// </summary>
        public void Init()
        {
            var stub = m_ini;
            m_ini = new MilaVio.Common.Tools.RallazoIniFile(Configuration_Filename);

            // Reads with a default of 1 and writes the result back, so a file with no Version key
            // gains Version=1.
            VersionConfig = VersionConfig;
        }

        /// <summary>
        /// Folder searched for the device YAML files.
        /// </summary>
        public static string CommonDocumentFolder
        {
            get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments) + @"\USIS Controller\"; }
        }
        public static string UserDocumentFolder
        {
            get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\USIS Controller\"; }
        }

        /// <summary>
        /// Folder that holds the running assembly.
        /// </summary>
        public static DirectoryInfo ApplicationPath
        {
            get
            {
                var loc = Assembly.GetExecutingAssembly().Location;
                var file = new FileInfo(loc);
                return file.Directory;
            }
        }

        public int VersionConfig
        {
            // Returns 1 when the key is absent.
            get { return m_ini.IniReadValue(General_Section, General_Version, 1); }
            set { m_ini.IniWriteValue(General_Section, General_Version, value); }
        }

        private static string GeneralSection
        {
            get { return "General"; }
        }

        private static string General_Language
        {
            get { return "Language"; }
        }

        private static string GeneralShowLog
        {
            get { return "ShowLog"; }
        }

        private static string Device_Section
        {
            get { return "Device"; }
        }

        private static string Device_Name
        {
            get { return "Name"; }
        }

        private static string Device_ComPortName
        {
            get { return "ComPort"; }
        }

        public CultureInfo Language
        {
            // Falls back to "en-US". A stored name that is not a known culture makes the
            // CultureInfo constructor throw.
            get { return new CultureInfo(m_ini.IniReadValue(General_Section, General_Language, "en-US")); }
            // Stores the culture name, for example "fr-FR".
            set { m_ini.IniWriteValue(General_Section, General_Language, value.Name); }
        }

        public string DeviceComPort
        {
            // Empty string when no port has been saved yet.
            get { return m_ini.IniReadValue(Device_Section, Device_ComPortName, ""); }
            set { m_ini.IniWriteValue(Device_Section, Device_ComPortName, value); }
        }

        public string DeviceName
        {
            get { return m_ini.IniReadValue(Device_Section, Device_Name, ""); }
            set { m_ini.IniWriteValue(Device_Section, Device_Name, value); }
        }

        public bool ShowLog
        {
            // Stored as 1 or 0. Any nonzero value reads as true.
            get { return m_ini.IniReadValue(GeneralSection, GeneralShowLog, 0) != 0; }
            set { m_ini.IniWriteValue(GeneralSection, GeneralShowLog, value ? 1 : 0); }
        }
    }

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region properties
        /// <summary>
        /// Devices loaded from YAML, keyed by USIS type plus a running index that starts at 1.
        /// </summary>
        public Dictionary<DeviceIdentifier, IRallazoDevice> DEVICES { get; private set; }

        /// <summary>
        /// Its Port is filled from SelectedComPort each time Connect is clicked.
        /// </summary>
        ConnexionParameters_SerialPort ConnexionParameters = new ConnexionParameters_SerialPort();

        /// <summary>
        /// Currently selected device. OnDeviceSelected replaces this starting instance, and
        /// connect, polling, orders and closing all act on it.
        /// </summary>
        public RallazoDevice_USIS Device = new RallazoDevice_USIS();
        private DispatcherTimer m_timerRefreshMonitoredProperties = new DispatcherTimer();
        private delegate void UpdateLiveInformationDelegate();
        /// <summary>
        /// Turns the logging of sent and received serial text on or off.
        /// </summary>
        private bool TraceCom = true;
        /// <summary>
        /// Port name set by OnComPortSelected. It is reset to empty whenever the port menu is
        /// rebuilt.
        /// </summary>
        string SelectedComPort = "";
        #endregion

        /// <summary>
        /// InitializeComponent must run before LoadStrings and the rest, because they use the named
        /// controls. The settings are re-read with Init before ShowLog, the saved device and the
        /// saved port are used.
        /// </summary>
        public MainWindow()
        {
            DEVICES = new Dictionary<DeviceIdentifier, IRallazoDevice>();

            InitializeComponent();
            LoadStrings();

            // The log view is linked to the shared logger below, so the two startup messages
            // appear in it.
            ucLog.ShowOpenFileButton = false;

            var v = Assembly.GetExecutingAssembly().GetName().Version;
            Title = string.Format("USIS Controller v{0}.{1}", v.Major, v.Minor);
            this.Icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(Properties.Resources.Usis.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            UsisControllerConfig.Instance.Init();
            menu_show_com.IsChecked = UsisControllerConfig.Instance.ShowLog;
            groupbox_log.Visibility = UsisControllerConfig.Instance.ShowLog ? Visibility.Visible : Visibility.Collapsed;

            ucLog.SetShowDateCheckState(true);
            ucLog.SetShowTimeCheckState(true);
            ucLog.SetShowTypeCheckState(false);
            ucLog.SHOW_DATE = true;
            ucLog.SHOW_TIME = true;
            ucLog.SHOW_TYPE = false;
            ucLog.SHOW_PLVL = false;
            ucLog.Link(RallazoLogger.INSTANCE);

            RallazoLogger.LogInfo(string.Format(UsisControllerStrings.Version, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()), LogLevel.Basic, false);
            RallazoLogger.LogInfo(UsisControllerStrings.Ready, LogLevel.Basic, false);

            // Devices are read before the ports. A device radio button whose name matches the
            // saved name gets checked after its handler is attached, which runs OnDeviceSelected
            // during startup.
            ReadUsisDevices();
            InitAvailableComPorts(UsisControllerConfig.Instance.DeviceComPort);

            // Only a two-letter "fr" culture checks the French button. Any other saved language
            // checks English.
            var french = (UsisControllerConfig.Instance.Language.TwoLetterISOLanguageName.ToLower() == "fr");
            RadioButton langfr = new RadioButton() { Content = new CultureInfo("fr-FR"), IsChecked = french };
            RadioButton langen = new RadioButton() { Content = new CultureInfo("en-US"), IsChecked = !french };
            langfr.Click += OnChooseLanguageFr;
            langen.Click += OnChooseLanguageEn;
            menuitem_language.Items.Add(langfr);
            menuitem_language.Items.Add(langen);

            ucProperties.OrderRequest += OnOrderRequest;

            // This replaces the timer made by the field initializer. It is configured for 5
            // seconds but only started after a successful connect.
            m_timerRefreshMonitoredProperties = new DispatcherTimer();
            m_timerRefreshMonitoredProperties.Tick += OnTimerRefreshUSIS;
            m_timerRefreshMonitoredProperties.Interval = new TimeSpan(0, 0, 0, 5, 0);
        }

        private void LoadStrings()
        {
            menu_device.Header = UsisControllerStrings.Device;
            menuitem_device_selection.Header = UsisControllerStrings.DeviceSelect;
            menuitem_device_update_firmware.Header = UsisControllerStrings.DeviceUpdateFirmware;

            menu_show_com.Header = UsisControllerStrings.ShowCommunication;
            menuitem_connect.Header = UsisControllerStrings.Connect;

            menuitem_language.Header = UsisControllerStrings.Language;

            menuitem_about.Header = UsisControllerStrings.About;
            label_device_name.Content = UsisControllerStrings.NoDevice;

            button_stop.Content = UsisControllerStrings.StopMotors;

            // The menu labels are set once here. The language handlers only write the new culture
            // to the settings.
            menuitem_comport_refresh.Header = UsisControllerStrings.Refresh;;
        }

        private void OnChooseLanguageFr(object source, RoutedEventArgs e)
        {
            UsisControllerConfig.Instance.Language = new CultureInfo("fr-FR");
        }
        private void OnChooseLanguageEn(object source, RoutedEventArgs e)
        {
            UsisControllerConfig.Instance.Language = new CultureInfo("en-US");
        }

        #region Manage Device
        /// <summary>
        /// Returns false with files null when the folder is missing. Otherwise it keeps the
        /// ".fr.yaml" files when the UI culture is French and every other .yaml file when it is
        /// not. Example: with a.yaml and a.fr.yaml, a French UI gets only a.fr.yaml and an English
        /// UI gets only a.yaml.
        /// </summary>
        private bool getDeviceYamlFiles(string folder, out FileInfo[] files)
        {
            files = null;
            var dir = new DirectoryInfo(folder);
            if (!dir.Exists)
                return false;

            var lstfiles = new List<FileInfo>();
            files = dir.GetFiles("*.yaml");
            var fr = (System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == "fr");
            foreach (var file in files)
            {
                if (file.Name.Contains(".fr.yaml"))
                {
                    if (fr)
                        lstfiles.Add(file);
                }
                else
                {
                    if (!fr)
                        lstfiles.Add(file);
                }
            }

            files = lstfiles.ToArray();
            return true;
        }

        /// <summary>
        /// Builds one radio button and one DEVICES entry for each device in each YAML file that
        /// ReadDevice_Yaml accepts. Files it rejects are skipped silently.
        /// </summary>
        public void ReadUsisDevices()
        {
            int i = 1;
            menuitem_device_selection.Items.Clear();
            string device_folder = UsisControllerConfig.CommonDocumentFolder;
            FileInfo[] files;
            if (!getDeviceYamlFiles(device_folder, out files))
            {
                // Shows a message and leaves the device menu empty when the common documents
                // folder is missing.
                MessageBox.Show(string.Format(UsisControllerStrings.YamlDeviceFolderDoesNotExist, device_folder));
                return;
            }

            foreach (var file in files)
            {
                if (USIS_Device.ReadDevice_Yaml(file.FullName, out USIS_Device[] devices))
                {
                    foreach (var usisdevice in devices)
                    {
                        var usis = new RallazoDevice_USIS();
                        usis.Device = usisdevice;
                        usis.DetectedInfo.DeviceType = ERallazoDeviceType.Usis;
                        usis.DetectedInfo.Name = usis.Device.Name;
                        usis.DetectedInfo.Class = typeof(RallazoDevice_USIS);
                        usis.DetectedInfo.ImageName = "UVEXSE0021-400x400.png";
                        // The index runs across all files. For example, files holding two devices
                        // and one device give keys 1, 2 and 3.
                        DEVICES.Add(new DeviceIdentifier(ERallazoDeviceType.Usis, i++), usis);

                        // The device object is kept as DataContext so OnDeviceSelected can get it
                        // back from the sender.
                        RadioButton rb = new RadioButton() { Content = usis.Device.Name, DataContext = usis };
                        rb.Checked += OnDeviceSelected;
                        menuitem_device_selection.Items.Add(rb);
                        // Matches by name against the device saved at the last successful connect.
                        if (usis.Device.Name == UsisControllerConfig.Instance.DeviceName)
                            rb.IsChecked = true;
                    }
                }
            }
        }
        #endregion

        #region TIMER USIS devices
        /// <summary>
        /// Makes a new 5 second timer with the same tick handler and starts it right away.
        /// </summary>
        public void StartTimer()
        {
            m_timerRefreshMonitoredProperties = new DispatcherTimer();
            m_timerRefreshMonitoredProperties.Tick += OnTimerRefreshUSIS;
            m_timerRefreshMonitoredProperties.Interval = new TimeSpan(0, 0, 0, 5, 0);
            m_timerRefreshMonitoredProperties.Start();
        }

        private void OnTimerRefreshUSIS(object sender, EventArgs e)
        {
            // Stopping first and starting again at the end makes the next tick fall 5 seconds
            // after this work ends, not during it.
            m_timerRefreshMonitoredProperties.Stop();

            foreach (DeviceIdentifier di in DEVICES.Keys)
            {
                // Each connected USIS entry runs UpdateLiveInformations, which always queries the
                // current Device field rather than the entry di.
                if (di.DeviceType == ERallazoDeviceType.Usis)
                    if (DEVICES[di].Connected != false)
                        new UpdateLiveInformationDelegate(UpdateLiveInformations).Invoke();
            }

            m_timerRefreshMonitoredProperties.Start();
        }

        /// <summary>
        /// Sends a Get Value order for every property whose usages include monitoring, addressed by
        /// its UsisName.
        /// </summary>
        private void UpdateLiveInformations()
        {
            foreach (var property in Device.Device.Properties.Values)
            {
                if (property.ParameterUsage.Usages.Contains(EUSIS_Usage.monitoring))
                {
                    Device.RequestOrder(USIS_OrderMessage.Create(EUSIS_Command.Get, property.UsisName, EUSIS_Attribute.Value, ""), true);
                }
            }
        }
        #endregion

        #region Gestion Com menu
        /// <summary>
        /// Rebuilds the port menu from the ports the system reports now. It returns true when at
        /// least one port exists, whether or not selected_comport was among them.
        /// </summary>
        bool InitAvailableComPorts(string selected_comport="")
        {
            // Get a list of serial port names.
            string[] ports = SerialPort.GetPortNames();

            SelectedComPort = "";
            menuitem_connect.IsEnabled = false;
            // Keeps the first menu item and removes every port button added earlier.
            while (menuitem_comport.Items.Count > 1)
            {
                menuitem_comport.Items.RemoveAt(menuitem_comport.Items.Count - 1);
            }

            var did_select = false;
            foreach (string port in ports)
            {
                // Example: with ports COM1 and COM3 and saved "COM3", only COM3 is checked,
                // SelectedComPort becomes "COM3" and Connect is enabled. With no ports the method
                // returns false and Connect stays disabled.
                var ischecked = (port == selected_comport);
                RadioButton rb = new RadioButton() { Content = port, DataContext = port, IsChecked = ischecked};
                rb.Checked += OnComPortSelected;
                menuitem_comport.Items.Add(rb);
                if (ischecked)
                {
                    menuitem_connect.IsEnabled = true;
                    // IsChecked was set before the handler was attached, so the handler is called
                    // here by hand to record the port.
                    OnComPortSelected(rb, null);
                }
                did_select = true;
            }
            return did_select;
        }
        private void OnComPortSelected(object sender, RoutedEventArgs e)
        {
            // DataContext holds the port name. A sender that is not a radio button leaves
            // SelectedComPort null.
            SelectedComPort = (sender as RadioButton)?.DataContext as string;
            menuitem_connect.IsEnabled = true;
        }

        /// <summary>
        /// Toggles the link. The menu header and the enabled state of the property view, stop
        /// button, device menu and firmware item follow the result.
        /// </summary>
        private void menuitem_connect_Click(object sender, RoutedEventArgs e)
        {
            if (Device.Connected)
            {
                // The polling timer is stopped before disconnecting so no Get orders are queued on
                // a closed link.
                m_timerRefreshMonitoredProperties.Stop();
                Device.Disconnect();
                menuitem_connect.Header = UsisControllerStrings.Connect;
                ucProperties.IsEnabled = false;
                button_stop.IsEnabled = false;
                menuitem_device_selection.IsEnabled = true;
                menuitem_device_update_firmware.IsEnabled = false;
            }
            else
            {
                ConnexionParameters.Port = SelectedComPort;
                Device.SetConnexionInfo(ConnexionParameters);

                if (Device.Connect(Device.DetectedInfo, false))
                {
                    // Traffic logging is hooked up only after a successful connect.
                    Device.CommunicationManager.TextSent += OnComSent;
                    Device.CommunicationManager.TextReceived += OnComReceived;
                    menuitem_connect.Header = UsisControllerStrings.Disconnect;
                    ucProperties.IsEnabled = true;
                    button_stop.IsEnabled = true;
                    menuitem_device_selection.IsEnabled = false;
                    menuitem_device_update_firmware.IsEnabled = true;

                    m_timerRefreshMonitoredProperties.Start();

                    // Saving the port and device name here lets the next start preselect both.
                    UsisControllerConfig.Instance.DeviceComPort = ConnexionParameters.Port;
                    UsisControllerConfig.Instance.DeviceName = Device.Device.Name;
                }
                else
                {
                    ucProperties.IsEnabled = false;
                    button_stop.IsEnabled = false;
                    menuitem_device_selection.IsEnabled = true;
                    menuitem_device_update_firmware.IsEnabled = false;
                }
            }
        }
        private void OnComSent(object sender, string text)
        {
            // The last character of the text is dropped before logging, so the text must hold at
            // least one character.
            if (TraceCom)
                RallazoLogger.LogInfo(">> " + text.Remove(text.Length - 1));
        }

        private void OnComReceived(object sender, string text)
        {
            if (TraceCom)
                RallazoLogger.LogInfo("<< " + text.Remove(text.Length - 1));
        }
        #endregion

        private void button_stop_Click(object sender, RoutedEventArgs e)
        {
            // Stop is sent to "ALL" from a background task, off the UI thread.
            Task t = new Task(() => Device.RequestOrder(USIS_OrderMessage.Create(EUSIS_Command.Stop, "ALL", EUSIS_Attribute.Value, ""), false));
            t.Start();
        }

        /// <summary>
        /// Orders from the property view are sent from a background task in the same way.
        /// </summary>
        private void OnOrderRequest(object sender, USIS_OrderMessage usis_message)
        {
            Task t = new Task(() => Device.RequestOrder(usis_message, false));
            t.Start();
        }

        private void OnDeviceSelected(object sender, RoutedEventArgs e)
        {
            Device = (sender as RadioButton)?.DataContext as RallazoDevice_USIS;
            // Underscores are doubled because a WPF Label treats a single underscore as an
            // access-key marker.
            label_device_name.Content = Device?.Device.Name.Replace("_", "__");
            menuitem_connexion.IsEnabled = true;
            // The property view is cleared and rebuilt for the new device. A property that throws
            // while being added is written to the console and skipped.
            ucProperties.Clear();
            if (Device?.Device != null)
            {
                foreach (var prop in Device.Device.Properties.Values)
                {
                    try
                    {
                        ucProperties.AddProperty(prop, false);
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine("Error USIS device:" + Device.Device.Name + " Property:" + prop.UiName + " error: " + ex.Message);
                    }
                }
            }
        }

        #region WindowEvents
        private void borderlog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The log view is resized only when the border differs by more than 2 units. For
            // example, 300 to 301.5 leaves the width unchanged.
            if (Math.Abs(ucLog.Width - e.NewSize.Width) > 2.0f) ucLog.Width = e.NewSize.Width;
            if (Math.Abs(ucLog.Height - e.NewSize.Height) > 2.0f) ucLog.Height = e.NewSize.Height;


        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closes the link when the window is closing.
            if (Device != null)
                Device.Disconnect();
        }
        #endregion Window Events

        #region Menu Commands
        private void menu_show_Click(object sender, RoutedEventArgs e)
        {
            // Saves the menu check state and shows or hides the log group to match it.
            UsisControllerConfig.Instance.ShowLog = menu_show_com.IsChecked;
            groupbox_log.Visibility = UsisControllerConfig.Instance.ShowLog ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        /// <summary>
        /// Opens the About window as a modal dialog.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            WindowAbout win = new WindowAbout();
            win.ShowDialog();
        }

        /// <summary>
        /// After confirmation, a background task sends System REBOOT and blocks itself for up to
        /// 500 ms. Because it runs off the UI thread, it then posts the connect toggle to the
        /// dispatcher, which disconnects while the device still reports itself connected.
        /// </summary>
        private void menuitem_device_update_firmware_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(UsisControllerStrings.Usis_UpdateFirmwareConfirmation, UsisControllerStrings.Warning, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;

            Task t = new Task(() =>
            {
                Device.RequestOrder(USIS_OrderMessage.Create(EUSIS_Command.System, "REBOOT", EUSIS_Attribute.Value, ""), false);
                Thread.CurrentThread.Join(500);

                if (false == Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => { menuitem_connect_Click(sender, e); }));
                }
            });
            t.Start();
        }

        private void menuitem_comport_refresh_Click(object sender, RoutedEventArgs e)
        {
            // The message appears only when the system reports no serial ports at all.
            if (!InitAvailableComPorts(UsisControllerConfig.Instance.DeviceComPort))
                MessageBox.Show(UsisControllerStrings.NoDeviceFound);
        }
    }
}
