/*
 * Hosts the window for the single shared rotator. It shows which device is attached and lets the
 * user pick one or disconnect it. The selected device lives in
 * RallazoDeviceContext.Instance.Rotator, so whatever is connected here is what the rest of the
 * program uses. Acquisition status events switch the choose/disconnect button on and off. Closing
 * only hides the window unless CanClose is set, so one instance keeps its state and event
 * subscription.
 */
using MilaVio.Acquisition;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Device.Rotator;
using MilaVio.Resources.Localization;
using System.ComponentModel;
using System.Windows;

namespace MilaVio.Device.Rotator
{
   
    // Interaction logic for Window_Rotator.xaml
    
    public partial class Window_Rotator : Window, IWindow_Device
    {
        /// <summary>
        /// Every window instance reads and writes the same shared rotator slot, so a change made
        /// here is seen wherever RallazoDeviceContext.Instance is used.
        /// </summary>
        private RallazoDeviceContext Device { get { return RallazoDeviceContext.Instance; } }
        public DeviceIdentifier DEVICE_IDENTIFIER
        {
            get;
            set;
        } = DeviceIdentifier.Rotator1;

        public bool CanClose { get; set; }

        //___________________________________________________________________________________________
        public Window_Rotator()
        {
            CanClose = false;
            InitializeComponent();
        }

        private void Window_Initialized(object sender, System.EventArgs e)
        {
            this.LoadStrings();

            // Refreshes the panel with whatever rotator is already in the shared slot, for example
            // one restored earlier.
            ConnectDevice(Device.Rotator);

            // The window subscribes to acquisition status here, and no matching unsubscribe
            // appears in this class.
            MilaVio.Acquisition.AcquisitionEvent.Instance.StatusChanged += new MilaVio.Acquisition.StatusHandler(OnAcquisitionStatusChanged);
        }

       

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateAcquisitionDevice();
        }

        //___________________________________________________________________________________________
        void LoadStrings()
        {
            Title = RallazoStrings.WinDevSel_RotatorTitle;
            groupbox_device.Header = RallazoStrings.WinCamConf_groupBoxAcqDevice;
            label_current.Content = RallazoStrings.WinCamConf_labelCurrent;
            button_chooseAcqDev.Content = RallazoStrings.WinCamConf_buttonChooseDevice_choose;
        }


        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!this.CanClose)
            {
                // Closing is turned into hiding so the window can be shown again with its state
                // intact. Set CanClose to really close it.
                e.Cancel = true;
                this.Visibility = Visibility.Hidden;
            }
        }

        private void ConnectDevice(RallazoDevice_Rotator rotator)
        {
            // The slot is assigned even for null or a disconnected device. The button and details
            // panel change only when the device is connected.
            Device.Rotator = rotator;

            if( rotator != null && rotator.Connected)
            {
                button_chooseAcqDev.Content = RallazoStrings.WinCamConf_buttonChooseDevice_disconnect;
                uc_details.Content = rotator.GetUserControl();
                UpdateAcquisitionDevice();
            }
        }


        private void button_chooseAcqDev_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles: with no connected rotator it opens the selection dialog,
            // otherwise it disconnects.
            if( Device.Rotator == null || !Device.Rotator.Connected)
            {
                Window_RotatorSelection wRotatorSel = new Window_RotatorSelection();
                if (wRotatorSel.ShowDialog().Value)
                {
                    ConnectDevice(wRotatorSel.Device);
                    // A newly chosen rotator is saved right away, so it can be restored next time.
                    Device.Rotator.SaveXml(1);
                }
            }
            else
            {
                Device.Rotator.Disconnect();
                // Clearing the shared slot makes the rest of the program see no rotator.
                Device.Rotator = null;
                uc_details.Content = null;
                button_chooseAcqDev.Content = RallazoStrings.WinCamConf_buttonChooseDevice_choose;
                UpdateAcquisitionDevice();
            }
        }

        public void OnAcquisitionStatusChanged(object source, AcqStatusEventArgs e)
        {
            // Status events can arrive from a worker thread. The call is queued to the UI thread
            // before any control is touched.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => { this.OnAcquisitionStatusChanged(source, e); });
                return;
            }

            // The rotator can only be changed while acquisition is Available.
            button_chooseAcqDev.IsEnabled = e.m_status == AcquisitionStatus.Available;
        }


        //___________________________________________________________________________________________
        public void UpdateAcquisitionDevice()
        {
            if (Device.Rotator == null)
            {
                // With no rotator, an empty item blanks out the detected-device display.
                this.ucDetectedDevice.SetDevice(new DetectedDeviceItem());
            }
            else
            {
                this.ucDetectedDevice.SetDevice(Device.Rotator.DetectedInfo);
            }
        }

        /// <summary>
        /// Maps the interface's Icon onto the window's own Icon property.
        /// </summary>
        System.Windows.Media.ImageSource IWindow_Device.Icon
        {
            get
            {
                return this.Icon;
            }

            set
            {
                this.Icon = value;
            }
        }
    }
}
