/*
 * A dialog that connects to an INDI server, lists the devices it announces and lets the user pick
 * one, exposing the chosen device name, server address and port through public properties with
 * DialogResult true. The connect button acts as Connect or Disconnect depending on its current
 * caption, which OnIndiComStarted and Disconnect rewrite. Device and connection events from
 * IndiManager can arrive off the UI thread and are re-posted to the dispatcher before the Device
 * list or controls are touched. Server addresses go through a history that is loaded at
 * construction and extended on each new connect. OK and Cancel both stop the manager before
 * closing.
 */
using MilaVio.Common.Log;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace MilaVio.Device.Camera.INDI
{
    /// <summary>
    /// Logique d'interaction pour IndiNavigator.xaml
    /// </summary>
    public partial class IndiNavigator : Window
    {
        #region Attributs
        //-------------------------------------------------------------
        public string DeviceName { get; set; } = "";

        /// <summary>
        /// Defaults to a local server on 7624, the standard INDI port.
        /// </summary>
        public string IP_ADDRESS { get; set; } = "localhost";

        public int Port { get; set; } = 7624;

        bool FilterCameraOnly = false;

        private DradaBex.IndiCom.IndiManager IndiManager = new DradaBex.IndiCom.IndiManager();

        /// <summary>Sauvegarde de l'historique des adresses IP de serveurs indi</summary>
        public MilaVio.Common.Tools.RallazoHistoryManager IpHistory = new MilaVio.Common.Tools.RallazoHistoryManager("IndiIpServerHistory.xml", 5, "Item");

        /// <summary>
        /// Holds every announced device regardless of the camera filter, so toggling the filter
        /// rebuilds the list without reconnecting.
        /// </summary>
        List<DradaBex.Device.IndiDeviceBase> Device = new List<DradaBex.Device.IndiDeviceBase>();
        //-------------------------------------------------------------
        #endregion

        #region Constructors
        public IndiNavigator()
        {
            InitializeComponent();

            button_connect_server.Content = MilaVio.Resources.Localization.RallazoStrings.WinCamSel_buttonConnect;
            button_ok.Content = MilaVio.Resources.Localization.RallazoStrings.UC_ProcessCalibRI_buttonSelect;

            // The configured integer trace level is cast straight to the library's enum.
            IndiManager.TraceLevel = (DradaBex.IndiCom.IndiTraceLevel)Config.RallazoConfig.INSTANCE.CameraIndiTraceLevel;

            // events
            IndiManager.NewDevice += OnNewDevice;
            IndiManager.DeviceRemoved += OnDeviceRemoved;
            IndiManager.CommunicationStartedStatus += OnIndiComStarted;

            IpHistory.Load(); // loading history of server addresses
            // "localhost" is always the first entry, ahead of the saved history.
            combobox_server_ip_history.Items.Add(new ComboBoxItem() { Content = "localhost" });
            // index ends as the position of the last history entry, and selecting it fires
            // combobox_server_ip_history_SelectionChanged, which fills the address box; with an
            // empty history nothing is selected.
            int index = -1;
            foreach (var item in IpHistory.History)
            {
                index = combobox_server_ip_history.Items.Add(
                    new ComboBoxItem() { Content = item });
            }
            if (index != -1)
            {
                this.combobox_server_ip_history.SelectedIndex = index;
            }
            this.ucIndiInformations.DisplayDataSent(false);

        }


        #endregion


        #region Publics methods
        /// <summary>
        /// Connect and button_ok_Click read the text boxes rather than the properties, so the boxes
        /// are what actually determine the server used.
        /// </summary>
        public void SetServer(string ip_adress, int port)
        {
            this.IP_ADDRESS = ip_adress;
            this.Port = port;
            this.textbox_server_ip.Text = ip_adress;
            this.textbox_server_port.Text = port.ToString();
        }

        #endregion

        #region Event INDI
        private void OnNewDevice(object sender, DradaBex.Device.IndiDeviceBase device)
        {
            // BeginInvoke re-posts the same call to the UI thread asynchronously; the early return
            // keeps the list from being changed off that thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                     (Action)(() => OnNewDevice(sender, device)));
                return;
            }
            this.Device.Add(device);
            this.RefreshDeviceList();
        }

        private void RefreshDeviceList()
        {
            // OK is disabled while the list is rebuilt; reselecting the item whose name equals
            // DeviceName re-enables it through listbox_devices_SelectionChanged.
            this.button_ok.IsEnabled = false;
            this.listbox_devices.Items.Clear();
            foreach (var item in this.Device)
            {
                // With the filter on, only devices exposing a CCD_EXPOSURE number vector are
                // listed.
                if (!this.FilterCameraOnly || item.GetNumberVector("CCD_EXPOSURE", out _))
                {
                    var itemUi = new ListBoxItem() { Content = item.Name, DataContext = item };
                    int index = this.listbox_devices.Items.Add(itemUi);

                    if (item.Name == this.DeviceName)
                    {
                        this.listbox_devices.SelectedIndex = index;
                    }
                }

            }
        }

        private void OnDeviceRemoved(object sender, DradaBex.Device.IndiDeviceBase device)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                     (Action)(() => OnDeviceRemoved(sender, device)));
                return;
            }
            this.Device.Remove(device);
            this.RefreshDeviceList();
        }

        private void OnIndiComStarted(object sender, DradaBex.IndiCom.IndiTcpStartStatus start_status)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                     (Action)(() => OnIndiComStarted(sender, start_status)));
                return;
            }
            // On success the caption switches to the disconnect text so the next click
            // disconnects; on failure the error is shown and the caption returns to Connect.
            if (start_status.IsConnected)
            {
                this.button_connect_server.Content = MilaVio.Resources.Localization.RallazoStrings.WinCamConf_buttonChooseDevice_disconnect;
            }
            else
            {
                this.button_connect_server.Content = MilaVio.Resources.Localization.RallazoStrings.WinCamSel_buttonConnect;
                MessageBox.Show(string.Format(MilaVio.Resources.Localization.RallazoStrings.IndiNavigatorConnexionError, start_status.ErrorInfo.Message));
            }
            // Re-enables the button that Connect disabled while waiting for this status.
            this.button_connect_server.IsEnabled = true;
        }
        #endregion

        #region UI Events
        private void listbox_devices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.listbox_devices.SelectedItem == null)
            {
                this.button_ok.IsEnabled = false;
                return;
            }
            var device = ((ListBoxItem)this.listbox_devices.SelectedItem).DataContext as DradaBex.Device.IndiDeviceBase;

            // The information panel receives the device even when the cast yields null.
            this.ucIndiInformations.SetSource(this.IndiManager, device);

            if (device == null)
            {
                this.button_ok.IsEnabled = false;
                return;
            }
            this.button_ok.IsEnabled = true;
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.IndiManager.Stop();
            this.DialogResult = false;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // The manager is stopped before the selection is read; the listed items still hold
            // their device objects.
            this.IndiManager.Stop();
            var selectedDevice = ((ListBoxItem)this.listbox_devices.SelectedItem)?.DataContext as DradaBex.Device.IndiDeviceBase;
            if (selectedDevice == null)
            {
                this.DialogResult = false;
                return;
            }

            this.DeviceName = selectedDevice.Name;
            // The address comes from the text box, so a manual edit after connecting is what gets
            // returned.
            this.IP_ADDRESS = this.textbox_server_ip.Text;
            // Port text that is not an integer ends the dialog without a selection.
            int port;
            if (!int.TryParse(this.textbox_server_port.Text, out port))
            {
                this.DialogResult = false;
                return;
            }
            this.Port = port;

            this.DialogResult = true;
        }

        private void Connect()
        {
            // Stays disabled until OnIndiComStarted reports the outcome, or until the catch below
            // handles a failure.
            this.button_connect_server.IsEnabled = false;

            Cursor cr = this.Cursor;
            this.Cursor = Cursors.Wait;

            this.listbox_devices.Items.Clear();
            try
            {
                this.IP_ADDRESS = textbox_server_ip.Text;
                // Set returns true for a new address, which is then appended to the history combo
                // as well.
                if (this.IpHistory.Set(this.IP_ADDRESS))
                {
                    this.combobox_server_ip_history.Items.Add(new ComboBoxItem() { Content = this.IP_ADDRESS });
                }

                // A port that is not an integer throws here and lands in the catch, after the
                // address has already been added to the history.
                this.Port = int.Parse(this.textbox_server_port.Text);
                this.IndiManager.DebugLogFilename = "";
                // The connection result is reported later through the CommunicationStartedStatus
                // event handled by OnIndiComStarted.
                this.IndiManager.StartAsync(this.IP_ADDRESS, this.Port);

            }
            catch (Exception ex)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(ex.Message, MilaVio.Common.Log.LogLevel.Basic, true);
                this.button_connect_server.IsEnabled = true;
            }
            this.Cursor = cr;
        }

        private void Disconnect()
        {
            this.listbox_devices.Items.Clear();
            this.IndiManager.Stop();
            this.button_connect_server.Content = MilaVio.Resources.Localization.RallazoStrings.WinCamSel_buttonConnect;
            // Clearing Device before RefreshDeviceList leaves an empty list and a disabled OK
            // button.
            this.Device.Clear();
            this.RefreshDeviceList();
        }

        private void button_connect_server_Click(object sender, RoutedEventArgs e)
        {
            // The mode is chosen by comparing the caption to the localized Connect text, so any
            // caption other than that text triggers a disconnect.
            if ((string)this.button_connect_server.Content != MilaVio.Resources.Localization.RallazoStrings.WinCamSel_buttonConnect)
            {
                Disconnect();
            }
            else
            {
                Connect();
            }
        }

        private void checkbox_show_camera_only_Click(object sender, RoutedEventArgs e)
        {
            if (FilterCameraOnly == this.checkbox_show_camera_only.IsChecked.Value)
                return;
            // The list is rebuilt only when the checkbox state actually changed.
            this.FilterCameraOnly = this.checkbox_show_camera_only.IsChecked.Value;
            this.RefreshDeviceList();
        }

        private void expander_INDI_data_Expanded(object sender, RoutedEventArgs e)
        {

        }

        private void combobox_server_ip_history_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a history entry sets the address and rewrites both text boxes while keeping
            // the current Port.
            IP_ADDRESS = (this.combobox_server_ip_history.SelectedItem as ComboBoxItem).Content.ToString();
            SetServer(IP_ADDRESS, Port);
        }

        #endregion
    }
}
