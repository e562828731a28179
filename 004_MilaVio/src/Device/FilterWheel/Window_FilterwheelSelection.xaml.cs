/*
 * Dialog that lists the available filter wheel drivers and connects the one the user picks. The
 * list starts with the null device, followed by each Starlight Xpress wheel found on USB.
 * Selecting an entry creates a new driver instance from the item's Class and closes the dialog
 * with a true result only when its Connect succeeds; the caller then reads Device. Cancel
 * disconnects a driver this dialog left connected and closes with false.
 */
#region using directives

using MilaVio.Common;
using MilaVio.Common.Context;
using MilaVio.Device.FilterWheel;
using MilaVio.Device.FilterWheel.NullDevice;
using MilaVio.Device.FilterWheel.StarlightXpress;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using MilaVio.Resources.Localization;
using MilaVio.Resources;

#endregion

namespace MilaVio.Device.FilterWheel
{
    /// <summary>
    /// Interaction logic for Window_FilterwheelSelection.xaml
    /// </summary>
    public partial class Window_FilterwheelSelection : System.Windows.Window
    {
        /// <summary>
        /// Set by the select click even when Connect fails, so it names a usable wheel only after a
        /// true dialog result.
        /// </summary>
        public RallazoDevice_FilterWheel Device { get; set; }
        protected object m_pageDevice = new System.Windows.Controls.Page();

        public Window_FilterwheelSelection()
        {
            this.InitializeComponent();

            this.Icon = MilaVio.Common.Context.RallazoRunningContext.IconApp;

            this.LoadStrings();

            this.Init();
        }

        private void Init()
        {
            // Disabled until a list entry is selected.
            this.button_SelectDevice.IsEnabled = false;

            List<DetectedDeviceItem> detectedDevices = new List<DetectedDeviceItem>();

            // The null device is added first, so it sits at index 0 even when USB enumeration
            // finds nothing or fails.
            DetectedDeviceItem nullitem = FilterWheel_NullDevice.GetDetectedItem();
            detectedDevices.Add(nullitem);

            foreach (DetectedDeviceItem item in FilterWheel_StarlightXpress.GetDetectedItem())
                detectedDevices.Add(item);

            foreach (DetectedDeviceItem item in detectedDevices)
            {
                // Each entry is a detected-device control; the select handler casts SelectedItem
                // back to this type to read its item.
                UserControl_Device_Detected Ucdetected = new UserControl_Device_Detected();
                Ucdetected.SetDevice(item);
                this.listbox_detectedDevice.Items.Add(Ucdetected);
            }
        }

        private void LoadStrings()
        {
            this.Title = RallazoStrings.WinDevSel_FilterWheelTitle;
            label_detectedDevice.Content = RallazoStrings.WinCamSel_DetectedDevice;
            button_cancel.Content = RallazoStrings.WinCamSel_buttonCancel;
            button_SelectDevice.Content = RallazoStrings.WinCamSel_buttonConnect;
        }

        private void listbox_detectedDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.button_SelectDevice.IsEnabled = this.listbox_detectedDevice.SelectedIndex > -1;
        }

        private void button_SelectDevice_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.listbox_detectedDevice.SelectedIndex >= 0)
            {
                UserControl_Device_Detected ucDevice = (UserControl_Device_Detected)this.listbox_detectedDevice.SelectedItem;
                DetectedDeviceItem device = ucDevice.GetDevice();

                // The driver is built from the item's Class, which must derive from
                // RallazoDevice_FilterWheel and have a parameterless constructor.
                this.Device = (RallazoDevice_FilterWheel)Activator.CreateInstance(device.Class);

                // On failure DialogResult stays unset, so the dialog stays open for another choice
                // while Device keeps the failed instance.
                if (this.Device.Connect(device))
                {
                    // Setting DialogResult on a modal WPF window closes it and makes ShowDialog
                    // return true.
                    this.DialogResult = true;
                }
            }
        }

        private void button_cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Device is non-null only after a select click, so cancel disconnects only what such a
            // click created.
            if (this.Device != null)
            {
                if (this.Device.Connected)
                    this.Device.Disconnect();
            }
            this.DialogResult = false;
        }

        private void listbox_detectedDevice_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            double maxWidth = 0;
            foreach (UserControl_Device_Detected u in this.listbox_detectedDevice.Items)
            {
                if (maxWidth < u.ActualWidth)
                    maxWidth = u.ActualWidth;
            }
        }
    }
}
