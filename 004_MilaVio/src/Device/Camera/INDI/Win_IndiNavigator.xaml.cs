using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Resources.Localization;
using DradaBex.Device;
using DradaBex.IndiCom;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace MilaVio.Device.Camera.INDI
{
    /// <summary>
    /// Interaction logic for Win_IndiNavigator.xaml
    /// </summary>
    public partial class Win_IndiNavigator : Window
    {
        #region attributes
        /// <summary>
        /// The name of the device
        /// </summary>
        public string DeviceName { get; set; } = "";

        /// <summary>
        /// The INDI server IP adress
        /// </summary>
        public string IP_ADDRESS { get; set; } = "localhost";

        /// <summary>
        /// The INDI server PORT
        /// </summary>
        public int Port { get; set; } = 7624;

        /// <summary>
        /// The INDI server connection
        /// </summary>
        IndiManager IndiManager = new IndiManager();

        /// <summary>
        /// The history of INDI IP servers
        /// </summary>
        public RallazoHistoryManager IpHistory = new RallazoHistoryManager("IndiIpServerHistory.xml", 5, "Item");

        /// <summary>
        /// If only camera are shown in list
        /// </summary>
        private bool FilterCameraOnly = false;

        /// <summary>
        /// The INDI device list
        /// </summary>
        List<IndiDeviceBase> Device = new List<IndiDeviceBase>();

        #endregion

        /// <summary>
        /// Init form UI
        /// </summary>
        public Win_IndiNavigator() : base()
        {
            // Labels for the connect and select buttons are set in code, since the markup leaves
            // them empty.
            InitializeComponent();
            button_connect_server.Content = RallazoStrings.WinCamSel_buttonConnect;
            button_ok.Content = RallazoStrings.UC_ProcessCalibRI_buttonSelect;
            IndiManager.TraceLevel = (IndiTraceLevel)RallazoConfig.INSTANCE.CameraIndiTraceLevel;

            // Handlers are attached before any connection is started, so the first device reports
            // are not missed.
            IndiManager.NewDevice += OnNewDevice;
            IndiManager.DeviceRemoved += OnDeviceRemoved;
            IndiManager.CommunicationStartedStatus += OnIndiComStarted;

            IpHistory.Load();
            // "localhost" is always the first entry, whatever the saved history holds.
            combobox_server_ip_history.Items.Add(new ComboBoxItem()
            {
                Content = "localhost",
            });
            int selected_index = -1;

            foreach (string item in IpHistory.History)
            {
                var index = combobox_server_ip_history.Items.Add(new ComboBoxItem()
                {
                    Content = item,
                });
                // After the loop this holds the index of the last history entry, so that entry is
                // the one preselected.
                selected_index = index;
            }
            // Setting SelectedIndex raises SelectionChanged, which copies that address into the IP
            // text box.
            if (selected_index != -1) combobox_server_ip_history.SelectedIndex = selected_index;
            ucIndiInformations.DisplayDataSent(false);
        }

        /// <summary>
        /// Set INDI server parameters
        /// </summary>
        /// <param name="ip_adress">The INDI IP server adress</param>
        /// <param name="port">The INDI PORT</param>
        public void SetServer(string ip_adress, int port)
        {
            this.IP_ADDRESS = ip_adress;
            this.Port = port;
            textbox_server_ip.Text = ip_adress;
            textbox_server_port.Text = port.ToString();
        }

        #region event
        /// <summary>
        /// OnNewDevice event Handler
        /// </summary>
        /// <param name="sender">The object generated the event</param>
        /// <param name="device">The new device called</param>
        private void OnNewDevice(object sender, IndiDeviceBase device)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Device events can arrive off the UI thread, so the handler is queued to the
                // dispatcher and re-entered there.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => OnNewDevice(sender, device)));
                return;
            }
            // Duplicates are not checked, so a device reported twice is listed twice.
            Device.Add(device);
            RefreshDeviceList();
        }

        /// <summary>
        /// Refresh the device list
        /// </summary>
        private void RefreshDeviceList()
        {
            // Clearing the list drops the selection, so OK stays off until an item is selected
            // again.
            button_ok.IsEnabled = false;
            listbox_devices.Items.Clear();
            foreach (IndiDeviceBase item in Device)
            {
                // When FilterCameraOnly is true, only devices with a CCD_EXPOSURE vector (cameras)
                // are added.
                if (!FilterCameraOnly || item.GetNumberVector("CCD_EXPOSURE", out _))
                {
                    var b = new ListBoxItem()
                    {
                        Content = item.Name,
                        DataContext = item
                    };
                    var index = listbox_devices.Items.Add(b);
                    // A device whose name matches DeviceName is selected again after each rebuild,
                    // which re-enables OK through SelectionChanged.
                    if (item.Name == DeviceName)
                    {
                        listbox_devices.SelectedIndex = index;
                    }
                }
            }
        }

        /// <summary>
        /// OnDeviceRemoved event Handler
        /// </summary>
        /// <param name="sender">the object generated the event</param>
        /// <param name="device">the device removed</param>
        private void OnDeviceRemoved(object sender, IndiDeviceBase device)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => OnDeviceRemoved(sender, device)));
                return;
            }
            Device.Remove(device);
            RefreshDeviceList();
        }

        /// <summary>
        /// OnIndiComStarted Event Handler
        /// </summary>
        /// <param name="sender">The object generated the event</param>
        /// <param name="start_status">Start status</param>
        private void OnIndiComStarted(object sender, IndiTcpStartStatus start_status)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => OnIndiComStarted(sender, start_status)));
                return;
            }
            // The button text doubles as the connection state: button_connect_server_Click
            // compares it to the connect label to pick Connect or Disconnect.
            if (start_status.IsConnected)
            {
                button_connect_server.Content = RallazoStrings.WinCamConf_buttonChooseDevice_disconnect;
            }
            else
            {
                button_connect_server.Content = RallazoStrings.WinCamSel_buttonConnect;
                // On failure the text goes back to the connect label, so the next click tries to
                // connect again.
                MessageBox.Show(string.Format(RallazoStrings.IndiNavigatorConnexionError, start_status.ErrorInfo.Message));
            }
            // The button was disabled in Connect and is enabled again only here or when starting
            // throws.
            button_connect_server.IsEnabled = true;
        }

        /// <summary>
        /// On device selection change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listbox_devices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listbox_devices.SelectedItem == null)
            {
                button_ok.IsEnabled = false;
                return;
            }
            // Items are always built by RefreshDeviceList, which stores the device in DataContext.
            var DeviceToObserve = (listbox_devices.SelectedItem as ListBoxItem).DataContext as IndiDeviceBase;
            // The viewer is pointed at the selection before the null check.
            ucIndiInformations.SetSource(IndiManager, DeviceToObserve);

            if (DeviceToObserve == null)
            {
                button_ok.IsEnabled = false;
                return;
            }
            button_ok.IsEnabled = true;
        }

        /// <summary>
        /// OnButton cancel clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            // stop connection
            IndiManager.Stop();
            DialogResult = false;
        }

        /// <summary>
        /// On button ok clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // stop connection
            IndiManager.Stop();

            // get properties
            var DeviceToObserve = (listbox_devices.SelectedItem as ListBoxItem)?.DataContext as IndiDeviceBase;
            // When nothing is selected, the dialog closes as cancelled rather than returning an
            // empty name.
            if (DeviceToObserve == null)
            {
                DialogResult = false;
                return;
            }

            DeviceName = DeviceToObserve.Name;
            // The address and port returned are the ones in the text boxes now, not necessarily
            // the ones used to connect.
            IP_ADDRESS = textbox_server_ip.Text;
            // Port text that is not a whole number ends the dialog without a selection.
            if (!int.TryParse(textbox_server_port.Text, out int port))
            {
                DialogResult = false;
                return;
            }
            Port = port;
            DialogResult = true;
        }

        #endregion

        /// <summary>
        /// Connect to the INDI server
        /// </summary>
        private void Connect()
        {
            button_connect_server.IsEnabled = false;
            Cursor old_cursor = Cursor;
            Cursor = Cursors.Wait;

            // reset device list
            listbox_devices.Items.Clear();

            // start INDI server
            try
            {
                IP_ADDRESS = textbox_server_ip.Text;
                // The address is added to the combo box only when Set returns true, which keeps a
                // repeated address from being listed twice.
                if (IpHistory.Set(IP_ADDRESS))
                {
                    combobox_server_ip_history.Items.Add(new ComboBoxItem()
                    {
                        Content = IP_ADDRESS,
                    });
                }
                // The port is read after the address has been recorded in the history, so an
                // invalid port still leaves the address in history.
                Port = int.Parse(textbox_server_port.Text);
                IndiManager.DebugLogFilename = "";
                // StartAsync returns before the outcome is known; OnIndiComStarted reports it and
                // re-enables the button.
                IndiManager.StartAsync(IP_ADDRESS, Port);
            }
            catch (Exception err)
            {
                // On a start failure the button label is unchanged, so the next click tries to
                // connect again.
                RallazoLogger.LogError(err.Message, LogLevel.Basic, true);
                button_connect_server.IsEnabled = true;
            }

            // The cursor comes back right away, without waiting for the connection to finish.
            this.Cursor = old_cursor;
        }

        /// <summary>
        /// Disconnect deom the INDI server
        /// </summary>
        private void Disconnect()
        {
            listbox_devices.Items.Clear();
            // Arreter l'écoute INDI
            IndiManager.Stop();
            button_connect_server.Content = RallazoStrings.WinCamSel_buttonConnect;
            // Clearing Device as well as the list box keeps a later refresh from showing devices
            // of the old server.
            Device.Clear();
            RefreshDeviceList();
        }

        /// <summary>
        /// On button selected 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_connect_server_Click(object sender, RoutedEventArgs e)
        {
            // The button text decides the action, so the labels set elsewhere must match this
            // resource string exactly.
            if ((string)button_connect_server.Content == RallazoStrings.WinCamSel_buttonConnect)
            {
                Connect();
            }
            else
            {
                Disconnect();
            }
        }

        /// <summary>
        /// On filter camera state changed. Update device list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkbox_show_camera_only_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is cast from bool?; a three-state checkbox would throw here when
            // indeterminate.
            if (FilterCameraOnly == (bool)checkbox_show_camera_only.IsChecked) return;
            FilterCameraOnly = (bool)checkbox_show_camera_only.IsChecked;

            RefreshDeviceList();
        }

        #region data view
        private void expander_INDI_data_Expanded(object sender, RoutedEventArgs e)
        {
        }

        private void combobox_server_ip_history_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The chosen history entry replaces the IP text box content; the port is left
            // unchanged.
            IP_ADDRESS = ((ComboBoxItem)combobox_server_ip_history.SelectedItem).Content.ToString();
            SetServer(IP_ADDRESS, Port);
        }

        #endregion
    }
}
