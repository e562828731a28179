/*
 * WPF panel for choosing, connecting and disconnecting the camera held by the RallazoDeviceContext
 * singleton, and for editing its crop. Device.Camera is read and replaced in several handlers, so
 * each works on whatever camera the context holds at that moment. Crop edits flow from the crop
 * control to the camera, where they are saved and announced, while crop changes raised by a
 * connected camera are pushed back into the control. Acquisition status notifications are
 * marshalled onto the UI thread and enable the device button only while acquisition is Available.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Img.Crop;
using MilaVio.Acquisition;
using MilaVio.Resources.Localization;

namespace MilaVio.Device.Camera
{
    public partial class UC_DeviceCamera : UserControl
    {
        /// <summary>
        /// Reads the singleton on every access, so a camera replaced elsewhere is seen next time.
        /// </summary>
        private RallazoDeviceContext Device { get { return RallazoDeviceContext.Instance; } }

        public UC_DeviceCamera()
        {
            InitializeComponent();
            LoadStrings();
            ucCrop.CroppingValuesChanged += OnUcCropSelector_CroppingChanged;
            // Hooks the camera's crop event and refreshes the panel only if the context's camera
            // is already connected; the crop is applied either way.
            ConnectCamera(Device.Camera);
            // Apply crop
            ImageCroppingParameters icp = Device.Camera.Crop.Duplicate();
            ucCrop.SetCrop(icp);
            // Acquisiton
            AcquisitionEvent.Instance.StatusChanged += OnAcquisitionStatusChanged;
        }

        //############################################################################################
        //############################################################################################
        // STRINGS
        // Localized strings

        private void LoadStrings()
        {
            groupbox_device.Header = RallazoStrings.WinCamConf_groupBoxAcqDevice;
            label_current.Content = RallazoStrings.WinCamConf_labelCurrent;
            button_chooseAcqDev.Content = RallazoStrings.WinCamConf_buttonChooseDevice_choose;
        }

        //############################################################################################
        //############################################################################################
        // TAB ACQUISITION DEVICE

        // Callback - Choose, detect and connect a new device. Update GUI.
        private void button_chooseAcqDev_Click(object sender, RoutedEventArgs e)
        {
            // Acts as a toggle. With no connected camera it opens the selection dialog and, on OK,
            // connects and saves the choice with SaveXml(1). Otherwise it disconnects and puts a
            // new default RallazoDevice_Camera in the context so the panel shows an empty device.
            if (!Device.Camera.Connected)
            {
                Window_CameraSelection win = new Window_CameraSelection();
                if (win.ShowDialog().Value == true)
                {
                    ConnectCamera(win.Device);
                    Device.Camera.SaveXml(1);
                }
            }
            else
            {
                Device.Camera.Disconnect();
                Device.Camera = new RallazoDevice_Camera();
                button_chooseAcqDev.Content = RallazoStrings.WinCamConf_buttonChooseDevice_choose;
                UpdateAcquisitionDevice();
            }
        }

        // Callback - Connect a device
        private void ConnectCamera(RallazoDevice_Camera camera)
        {
            // The context receives the camera even when it is not connected; the event hook,
            // button label and panel refresh happen only for a connected one.
            Device.Camera = camera;
            if (camera.Connected)
            {
                Device.Camera.OnCroppingChanged += OnCameraCroppingChanged;
                button_chooseAcqDev.Content = RallazoStrings.WinCamConf_buttonChooseDevice_disconnect;
                UpdateAcquisitionDevice();
            }
        }
        
        // Window <- Loaded
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateAcquisitionDevice();
        }

        // Callback - Receives Acquisition Status NOTIFICATION
        public void OnAcquisitionStatusChanged(object source, AcqStatusEventArgs e)
        {
            // Status events may arrive on other threads, so the handler re-posts itself to the
            // dispatcher and exits, and the button is only touched on the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(delegate { this.OnAcquisitionStatusChanged(source, e); });
                return;
            }
            //
            AcquisitionStatus status = e.m_status;
            // Enable buttons
            this.button_chooseAcqDev.IsEnabled = (status == AcquisitionStatus.Available);
        }

        // <- Window_ImportDevice new device, Window_Loaded
        // Updates GUI. Connected device changed (or disconnected with a NULL device)
        public void UpdateAcquisitionDevice()
        {
            // Update model name
            string strModel = Device.Camera.Model;
            if (Device.Camera.SerialNumber.Length > 0) strModel += " (" + Device.Camera.SerialNumber + ")";
            ucDetectedDevice.SetDevice(Device.Camera.DetectedInfo);

            ucCrop.SetCrop(Device.Camera.Crop.Duplicate());
            // Flip, crop and camera panels are shown only for the four camera classes tested here.
            // Hidden keeps their layout space instead of collapsing it.
            if (Device.Camera is MilaVio.Device.Camera.Atik.ArtemisCamera
                || Device.Camera is MilaVio.Device.Camera.SBig.SBigCamera
                || Device.Camera is MilaVio.Device.Camera.Ascom.AscomCamera 
                || Device.Camera is MilaVio.Device.Camera.INDI.IndiCamera)
            {
                this.ucFlip.Visibility = Visibility.Visible;
                this.ucCrop.Visibility = Visibility.Visible;
                this.ucCamera.Visibility = Visibility.Visible;
                this.ucCrop.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.ucFlip.Visibility = Visibility.Hidden;
                this.ucCrop.Visibility = Visibility.Hidden;
                this.ucCamera.Visibility = Visibility.Hidden;
                this.ucCrop.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        // Callback - Cropping changed (from UC)
        void OnUcCropSelector_CroppingChanged(object sender, ImageCroppingParameters e)
        {
            ImageCroppingParameters icp = e;
            // Update device and xml
            Device.Camera.Crop = icp.Duplicate();
            Device.Camera.SaveXml(1);
            // Callback
            Device.Camera.NotifyCropingChanged();
            UpdateAcquisitionDevice();
        }        

        // Callback - Cropping changed (from Camera)
        void OnCameraCroppingChanged(object sender, EventArgs e)
        {
            // Hooked in ConnectCamera; reloads the control from the camera's current crop whenever
            // the camera reports a change.
            this.ucCrop.SetCrop(Device.Camera.Crop.Duplicate());
        }
    }
}
