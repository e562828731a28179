/*
 * Dialog that lists light-source selectors to choose from and connects the chosen one. Init adds a
 * fixed set of three entries: the simulator, the PF0012 serial device and the SPOX serial device.
 * Selecting an entry enables the connect button only if it is the simulator or has a non-empty
 * serial port or IP address. Pressing the button builds the device and connects it, then closes
 * the dialog with DialogResult true and leaves the connected instance in Device for the caller.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Device.LightSourceSelector.eShelCalibration.eShelPF0012;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MilaVio.Device.LightSourceSelector
{
    public partial class Window_LightSourceSelectorSelection : Window
    {
        /// <summary>
        /// Holds the last instance created by the connect button, even if its Connect failed. The
        /// caller reads it only after a true dialog result.
        /// </summary>
        public RallazoDevice_LightSourceSelector Device { get; set; }

        DetectedDeviceItem _selected_device_item;

        protected object m_pageDevice = new Page();

        public Window_LightSourceSelectorSelection()
        {
            InitializeComponent();

            Icon = RallazoRunningContext.IconApp;

            LoadStrings();

            Init();
        }

        private void Init()
        {
            try
            {
                // The button stays disabled until a selection passes the checks in the
                // SelectionChanged handler.
                button_SelectDevice.IsEnabled = false;

                UserControl_Device_Detected simulator_item = new UserControl_Device_Detected();
                simulator_item.SetDevice(NullLightSourceSelector.RallazoDevice_LightSourceSelector_Simulator.GetDetectedItem());
                listbox_detectedDevice.Items.Add(simulator_item);

                UserControl_Device_Detected_Serial pf0012_item = new UserControl_Device_Detected_Serial();
                pf0012_item.SetDevice(RallazoDevice_eShelCalibration_PF0012.GetDetectedItem());
                listbox_detectedDevice.Items.Add(pf0012_item);

                UserControl_Device_Detected_Serial spox_item = new UserControl_Device_Detected_Serial();
                spox_item.SetDevice(SPOX.RallazoDevice_SPOX.GetDetectedItem());
                listbox_detectedDevice.Items.Add(spox_item);

            }
            catch (Exception error)
            {
                // A failure while building the list is logged, and the entries added before it
                // remain in place.
                RallazoLogger.LogError("Error initializing eShel calibration module selection: " + error.Message, MilaVio.Common.Log.LogLevel.Basic, true);
            }
        }

        private void LoadStrings()
        {
            Title = MilaVio.Resources.Localization.RallazoStrings.UC_LightSourceSelector_Title;
            label_detectedDevice.Content = MilaVio.Resources.Localization.RallazoStrings.WinCamSel_DetectedDevice;
            button_cancel.Content = MilaVio.Resources.Localization.RallazoStrings.WinCamSel_buttonCancel;
            button_SelectDevice.Content = MilaVio.Resources.Localization.RallazoStrings.WinCamSel_buttonConnect;
        }

        private void listbox_detectedDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listbox_detectedDevice.SelectedItem == null)
            {
                button_SelectDevice.IsEnabled = false;
                return;
            }
            // Each list entry is a user control whose DataContext carries its DetectedDeviceItem.
            _selected_device_item = ((UserControl)listbox_detectedDevice.SelectedItem).DataContext as DetectedDeviceItem;

            // The simulator needs no connection parameters, so it is accepted before the
            // connection type is inspected.
            if (_selected_device_item.Class == typeof(NullLightSourceSelector.RallazoDevice_LightSourceSelector_Simulator))
            {
                button_SelectDevice.IsEnabled = true;
            }
            else if (_selected_device_item.ConnexionParameters.CONNEXION_TYPE == MilaVio.Common.Com.ConnexionType.Serial)
            {
                MilaVio.Common.Com.ConnexionParameters_SerialPort param = _selected_device_item.ConnexionParameters as MilaVio.Common.Com.ConnexionParameters_SerialPort;
                // An empty port name keeps the button disabled, and any non-empty name is accepted
                // without checking that the port exists.
                button_SelectDevice.IsEnabled = (param.Port.Length > 0);
            }
            else if (_selected_device_item.ConnexionParameters.CONNEXION_TYPE == MilaVio.Common.Com.ConnexionType.IP)
            {
                MilaVio.Common.Com.ConnexionParameters_IP param = _selected_device_item.ConnexionParameters as MilaVio.Common.Com.ConnexionParameters_IP;
                button_SelectDevice.IsEnabled = (param.IpAddress.Length > 0);
            }
            else
            {
                button_SelectDevice.IsEnabled = false;
            }
        }

        /// <summary>
        /// Builds the device from the item's Class by reflection, so that type needs a public
        /// parameterless constructor and must derive from RallazoDevice_LightSourceSelector.
        /// </summary>
        private void button_SelectDevice_Click(object sender, RoutedEventArgs e)
        {
            if (_selected_device_item == null)
                return;

            Device = (RallazoDevice_LightSourceSelector)Activator.CreateInstance(_selected_device_item.Class);

            // On failure DialogResult stays unset, so the dialog remains open and the user can
            // pick again or cancel.
            if (Device.Connect(_selected_device_item))
            {
                DialogResult = true;
            }
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel disconnects any device the connect button left connected, because the caller
            // ignores Device on a false result.
            if (Device != null && Device.Connected)
            {
                Device.Disconnect();
            }

            DialogResult = false;
        }

        private void listbox_detectedDevice_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void listbox_detectedDevice_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }
}
