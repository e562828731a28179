/*
 * Hosts camera selection together with the detected-device, flip, crop and camera-detail panels,
 * keeping the shared context's camera and its crop in step with the UI. The selection button
 * toggles between picking and connecting a camera through a dialog and disconnecting back to an
 * empty camera. It is enabled only while acquisition reports Available. Crop edits are copied into
 * the camera, saved and announced, and crop changes raised by the connected camera are copied back
 * into the editor. Closing only hides the window unless CanClose is set.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MilaVio.Acquisition;
using MilaVio.Device.Camera.Ascom;
using MilaVio.Device.Camera.Atik;
using MilaVio.Device.Camera.INDI;
using MilaVio.Device.Camera.SBig;
using MilaVio.Img.Crop;
using MilaVio.Resources.Localization;

namespace MilaVio.Device.Camera
{
	#region Window_Camera

	/// <summary>
	/// Logique d'interaction pour Window_Camera.xaml
	/// </summary>
	public partial class Window_Camera : Window, IWindow_Device
	{
        /// <summary>
        /// Starts false so Window_Closing hides the window; the owner must set it to true before a
        /// real close.
        /// </summary>
        public bool CanClose { get; set; }

		private RallazoDeviceContext Device { get { return RallazoDeviceContext.Instance; } }
        public DeviceIdentifier DEVICE_IDENTIFIER { get; set; } = DeviceIdentifier.Camera1;

		#region Setup
		public Window_Camera()
		{
			CanClose = false;
			InitializeComponent();

			// Initializing camera parameters
			LoadStrings();

			// Cropping
			ucCrop.CroppingValuesChanged += OnUcCropSelector_CroppingChanged;

			if (MilaVio.Config.RallazoConfig.INSTANCE.CameraAutoConnectAtStartup)
			{
				ConnectCamera(Device.Camera);
			}

			// The editor gets a duplicate, so its edits reach the camera only through the
			// crop-changed handler.
			ImageCroppingParameters copiedParams = Device.Camera.Crop.Duplicate();
			ucCrop.SetCrop(copiedParams);

            AcquisitionEvent.Instance.StatusChanged += OnAcquisitionStatusChanged;
		}

		private void LoadStrings()
		{
			this.Title = RallazoStrings.WinCamConf_Title;
			groupbox_device.Header = RallazoStrings.WinCamConf_groupBoxAcqDevice;
			label_current.Content = RallazoStrings.WinCamConf_labelCurrent;

			button_chooseAcqDev.Content = RallazoStrings.WinCamConf_buttonChooseDevice_choose;
		}
		#endregion
		
		#region Acquisition device
		private void button_chooseAcqDev_Click(object sender, RoutedEventArgs e)
		{
			if (!Device.Camera.Connected)
			{
				Window_CameraSelection camSelector = new Window_CameraSelection();
				// ShowDialog returns a nullable bool; only an explicit true connects and saves the
				// choice to settings slot 1, which the details panel reads back.
				if (camSelector.ShowDialog() == true)
				{
					ConnectCamera(camSelector.Device);
					Device.Camera.SaveXml(1);
				}
			}
			else
			{
				// Disconnecting replaces the camera with a fresh empty instance, so later readers
				// of the context see that instance rather than the disconnected one.
				Device.Camera.Disconnect();
				Device.Camera = new RallazoDevice_Camera();
				button_chooseAcqDev.Content = RallazoStrings.WinCamConf_buttonChooseDevice_choose;

				UpdateAcquisitionDevice();
			}
		}

		private void ConnectCamera(RallazoDevice_Camera camera)
		{
			// The camera is stored even when not connected; only a connected camera gets the crop
			// subscription, the disconnect label and a refresh.
			Device.Camera = camera;
			if (camera.Connected)
			{
				Device.Camera.OnCroppingChanged += OnCameraCroppingChanged;
				button_chooseAcqDev.Content = RallazoStrings.WinCamConf_buttonChooseDevice_disconnect;

				UpdateAcquisitionDevice();
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			UpdateAcquisitionDevice();
		}

        public void OnAcquisitionStatusChanged(object source, AcqStatusEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(() => this.OnAcquisitionStatusChanged (source, e));
                return;
			}
            // Device changes are allowed only while acquisition status is Available.
            button_chooseAcqDev.IsEnabled = e.m_status == AcquisitionStatus.Available;
        }

        public void UpdateAcquisitionDevice()
        {
            String label = Device.Camera.Model;
            if (Device.Camera.SerialNumber.Length > 0) { label += " (" + Device.Camera.SerialNumber + ")"; }
            ucDetectedDevice.SetDevice (Device.Camera.DetectedInfo);

            ucCrop.SetCrop(Device.Camera.Crop.Duplicate());

            // Atik/SBIG/ASCOM/INDI specific flip & crop
            if (Device.Camera is ArtemisCamera
                || Device.Camera is SBigCamera
                || Device.Camera is AscomCamera
                || Device.Camera is IndiCamera)
            {
                // Flip, crop and camera panels appear only for the four driver types tested above;
                // any other camera type hides them.
                ucFlip.Visibility = Visibility.Visible;
                ucCrop.Visibility = Visibility.Visible;
                ucCamera.Visibility = Visibility.Visible;
        		ucCrop.Visibility = Visibility.Visible;
            }
            else
            {
                ucFlip.Visibility = Visibility.Collapsed;
                ucCrop.Visibility = Visibility.Collapsed;
                ucCamera.Visibility = Visibility.Collapsed;
        		ucCrop.Visibility = Visibility.Collapsed;
            }
        }
		#endregion

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Cancelling the close and hiding keeps this instance and its event subscriptions
			// alive for the next show.
			if (!CanClose)
			{
				e.Cancel = true;
				this.Visibility = Visibility.Hidden;
			}
		}

		private void OnUcCropSelector_CroppingChanged(object sender, ImageCroppingParameters e)
		{
            ImageCroppingParameters crop = e;
            // A duplicate is stored so the editor's object and the camera's crop share no state;
            // the crop is saved before listeners are notified.
            Device.Camera.Crop = crop.Duplicate();
            Device.Camera.SaveXml(1);
			Device.Camera.NotifyCropingChanged();
			UpdateAcquisitionDevice();
		}

		private void OnCameraCroppingChanged(object sender, EventArgs e)
		{
			// Copies a crop change raised by the camera itself into the editor, again as a
			// duplicate.
			ucCrop.SetCrop (Device.Camera.Crop.Duplicate());
		}

        /// <summary>
        /// Explicit interface implementation forwarding to the window's own Icon.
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

    #endregion
}
