/*
 * Dialog that lists the eShel calibration devices offered by the simulator class and the PF0012
 * class, and connects the one the user picks. Init asks each class for its detected item and wraps
 * it in a list entry control. Selecting an entry enables the connect button when the item has a
 * TextId or is the simulator. Connecting creates an instance of the item's Class and calls
 * Connect. On success the dialog closes with true and leaves the new instance in Device for the
 * caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Device.eShelCalibration.eShelSimulator;
using MilaVio.Device.eShelCalibration.eShelPF0012;

namespace MilaVio.Device.eShelCalibration
{
    /// <summary>
    /// eShel calibration device selection. Display detected devices provided by their manufactory.
    /// </summary>
    public partial class Window_eShelCalibrationSelection : Window
    {
        /// <summary>
        /// This is set only by a connect attempt, and after a failed Connect it still holds the
        /// unconnected instance.
        /// </summary>
        public RallazoDevice_eShelCalibration Device { get; set; }
        private DetectedDeviceItem _selected_device_item;
        protected object m_pageDevice = new Page();

        /// <summary>
        /// Constructor
        /// </summary>
        public Window_eShelCalibrationSelection()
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
                // The button stays disabled until a usable entry is selected.
                button_SelectDevice.IsEnabled = false;

                var eSHEL_SIM = RallazoDevice_eShelCalibration_Simulator.GetDetectedItem();
                var uC_eSHEL_SIM = new UserControl_Device_Detected();

                uC_eSHEL_SIM.SetDevice(eSHEL_SIM);
                listbox_detectedDevice.Items.Add(uC_eSHEL_SIM);

                var eSHEL_COM = RallazoDevice_eShelCalibration_PF0012.GetDetectedItem();
                var uC_eSHEL_COM = new UserControl_Device_Detected_Serial();

                uC_eSHEL_COM.SetDevice(eSHEL_COM);
                listbox_detectedDevice.Items.Add(uC_eSHEL_COM);
            }
            catch (Exception e)
            {
                // Failures are logged, and the dialog opens with whatever entries were added
                // before the error.
                RallazoLogger.LogError("Error initializing eShel calibration module selection: " + e.Message, LogLevel.Basic, true);
            }
        }

        private void LoadStrings()
        {
            Title = RallazoStrings.UC_eShelCalib_Title;
            label_detectedDevice.Content = RallazoStrings.WinCamSel_DetectedDevice;
            button_cancel.Content = RallazoStrings.WinCamSel_buttonCancel;
            button_SelectDevice.Content = RallazoStrings.WinCamSel_buttonConnect;
        }

        private void listbox_detectedDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // For example, a simulator item with an empty TextId still enables connecting, while
            // an item of any other class with an empty TextId keeps the button disabled.
            _selected_device_item = ((UserControl)listbox_detectedDevice.SelectedItem).DataContext as DetectedDeviceItem;

            if (_selected_device_item.TextId.Length > 0)
                button_SelectDevice.IsEnabled = true;
            else if (_selected_device_item.Class == typeof(RallazoDevice_eShelCalibration_Simulator))
                button_SelectDevice.IsEnabled = true;
            else
                button_SelectDevice.IsEnabled = false;
        }

        private void button_SelectDevice_Click(object sender, RoutedEventArgs e)
        {
            if (_selected_device_item == null)
                return;

            // The item's Class must be a RallazoDevice_eShelCalibration subtype with a parameterless
            // constructor, or the cast or creation throws.
            Device = (RallazoDevice_eShelCalibration)Activator.CreateInstance(_selected_device_item.Class);

            // On failure DialogResult is not set, so the window stays open for another choice.
            if (Device.Connect(_selected_device_item))
                DialogResult = true;
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel disconnects a device left connected by an earlier attempt before closing with
            // false.
            if (Device != null && Device.Connected)
                Device.Disconnect();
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
