/*
 * Shows the shared camera's capabilities, cooler status and custom-property group, and lets the
 * user start, retune or stop the cooler. The constructor binds to the current camera and
 * subscribes to the device context's new-device and device-updated events. Initialization then
 * runs the new-device path once, so the panel is filled before any event arrives. That path reads
 * saved setpoints into the text boxes and calls Update, which rebuilds each row from the camera's
 * Can* flags. The activate and deactivate handlers change the cooler and then publish a device
 * update through the context.
 */
using MilaVio.Device.Camera.Atik;
using MilaVio.Device.Camera.SBig;
using System;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Tools;
using MilaVio.Device.Camera.Ascom;
using MilaVio.Device.Camera.INDI;
using MilaVio.Resources.Localization;

namespace MilaVio.Device.Camera
{
	#region UserControl_CameraDetails

	/// <summary>
	/// Logique d'interaction pour UserControl_CameraDetails.xaml
	/// </summary>
	public partial class UserControl_CameraDetails : UserControl
	{
		// Acquisition device wrapper
		private RallazoDevice_Camera Camera { get { return RallazoDeviceContext.Instance.Camera; } }

		public UserControl_CameraDetails()
		{
			// DataContext receives the camera object present at construction, while the Camera
			// property re-reads the context on every access, so code-behind follows a replaced
			// camera but bindings keep this first instance.
			DataContext = Camera;

			this.InitializeComponent();

			// OnDeviceUpdated marshals itself to the dispatcher; OnNewDevice does not.
			RallazoDeviceContext.Instance.OnNewDevice += OnNewDevice;
			RallazoDeviceContext.Instance.OnDeviceUpdated += OnDeviceUpdated;
		}

		private void UserControl_Initialized(object sender, EventArgs e)
		{
			LoadStrings();

			// Runs the new-device setup once at startup with the first camera identifier, so the
			// text boxes and rows are populated without waiting for an event.
			OnNewDevice(this, DeviceIdentifier.Camera1);
		}

		private void LoadStrings()
		{
			// Capabilities
			groupbox_capabilities.Header = RallazoStrings.Camera_UCSettings_groupbox_capabilities;

			// Cooler
			groupBoxCooler.Header = RallazoStrings.Camera_UCSettings_groupbox_status;

			// Custom properties
			group_customProperties.Header = RallazoStrings.Camera_UCSettings_groupbox_customProp;

			// Adv - Labels Left
			label_CameraWidth.Content = RallazoStrings.Camera_UCSettings_capWidth;
			label_CameraHeight.Content = RallazoStrings.Camera_UCSettings_capHeight;
			label_CameraPixelWidth.Content = RallazoStrings.Camera_UCSettings_capPixelWidth;
			label_CameraPixelHeight.Content = RallazoStrings.Camera_UCSettings_capPixelHeight;
			label_CameraBPP.Content = RallazoStrings.Camera_UCSettings_BPP;
			label_CameraCoolerPowerCap.Content = RallazoStrings.Camera_UCSettings_capCoolerPower;
			label_CameraCoolerTempCap.Content = RallazoStrings.Camera_UCSettings_capCoolerTemp;

			// Adv - Labels Right
			label_CameraStatus_activated.Content = RallazoStrings.Camera_UCSettings_statusActivation;
			label_CameraStatus_currentPower.Content = RallazoStrings.Camera_UCSettings_statusPower;
			label_CameraStatus_currentCCDTemp.Content = RallazoStrings.Camera_UCSettings_statusCCDTemp;
			label_CameraStatus_currentTemp.Content = RallazoStrings.Camera_UCSettings_statusTemp;

			// Enabling cooler
			label_coolerActivation.Content = RallazoStrings.Camera_UCSettings_coolerActivation;
			radioButton_SetCoolerByTemp.Content = RallazoStrings.Camera_UCSettings_setPointTemp;
			radioButton_SetCoolerByPower.Content = RallazoStrings.Camera_UCSettings_setPointPower;
			button_coolerActivate.Content = RallazoStrings.Camera_UCSettings_buttonActivate;
			button_coolerDesactivate.Content = RallazoStrings.Camera_UCSettings_buttonDesactivate;

			// Custom
			button_customProperties.Content = RallazoStrings.Camera_UCSettings_buttonCustomProperties;
		}

		private void OnNewDevice(object source, DeviceIdentifier e)
		{
			if (e.DeviceType != ERallazoDeviceType.Camera) return;

			// Setpoints come from a fresh instance loaded from saved settings slot 1, the slot the
			// camera window saves to, not from the live camera, so the boxes show the last saved
			// targets.
			RallazoDevice_Camera devCam = new RallazoDevice_Camera();
			devCam.LoadXml(1);
			textbox_coolerPowerTarget.Text = devCam.CoolerPowerSetPoint_percent.ToString("0.00");
			// A NaN temperature setpoint leaves the box empty instead of showing NaN.
			if (Double.IsNaN(devCam.CoolerTemperatureSetPoint_deg)) { textbox_coolerTempTarget.Text = ""; }
			else { textbox_coolerTempTarget.Text = devCam.CoolerTemperatureSetPoint_deg.ToString("0.00"); }

			/* Custom properties */
			if (!Camera.HasCustomProperties) group_customProperties.Visibility = System.Windows.Visibility.Collapsed;
			else group_customProperties.Visibility = System.Windows.Visibility.Visible;

			// Update runs before the reactivation check so the radio buttons reflect the camera's
			// selected cooler mode, which the activate handler reads.
			Update();

			/* Maintain the cooler setpoint when the camera arrives with its cooler activated */
			if (Camera.IsCoolerActivated)
			{
				// Reuses the activate handler with null event args, which it never reads, to push
				// the saved setpoint back to a camera whose cooler is already running.
				button_coolerActivate_Click(source, null);
			}
		}

		private void OnDeviceUpdated(object sender, DeviceIdentifier e)
		{
			if (e.DeviceType == ERallazoDeviceType.Camera)
			{
				// Off the UI thread, the handler re-queues itself on the dispatcher with the same
				// arguments and exits, so Update only touches controls on the UI thread.
				if (!Dispatcher.CheckAccess())
				{
					Dispatcher.InvokeAsync(() => this.OnDeviceUpdated(sender, e)); 
					return;
				}
				Update();
			}
		}

		private void button_coolerActivate_Click(object sender, RoutedEventArgs e)
		{
			if (radioButton_SetCoolerByTemp.IsChecked == true)
			{
				// Without temperature control the setpoint and thresholds are left as they were,
				// yet the cooler is still activated in temperature mode.
				if (Camera.CanSetCoolerTemperature)
				{
					Camera.CoolerByTemperatureSelected = true;
					double targetTempFormatted = RallazoConvert.StringToDouble(textbox_coolerTempTarget.Text);
					// An unparsable temperature returns silently: the cooler is not activated and
					// no update is published.
					if (Double.IsNaN(targetTempFormatted))
						return;
					Camera.CoolerTemperatureSetPoint_deg = targetTempFormatted;
					// Tolerance band of plus or minus 2 degrees around the target, e.g. -10 gives
					// -12 to -8, with power limits fixed at 5 to 95 percent.
					Camera.CoolerTemperature_ThresholdMin_deg = targetTempFormatted - 2;
					Camera.CoolerTemperature_ThresholdMax_deg = targetTempFormatted + 2;
					Camera.CoolerPowerThresholdMin_percent = 5;
					Camera.CoolerPowerThresholdMax_percent = 95;
				}
				Camera.ActivateCooler(true);
			}
			else if (radioButton_SetCoolerByPower.IsChecked == true)
			{
				Camera.CoolerByPowerSelected = true;
				double targetPowerFormatted = RallazoConvert.StringToDouble(textbox_coolerPowerTarget.Text);
				// A bad power value shows an error with the rejected text and returns before any
				// activation or notification.
				if (Double.IsNaN(targetPowerFormatted)) { MessageBox.Show(RallazoStrings.Camera_UCSettings_buttonCoolerActivate_parsingPowerError + textbox_coolerPowerTarget.Text); return; }
				Camera.CoolerPowerSetPoint_percent = targetPowerFormatted;
				// Band of plus or minus 5 percent, e.g. 50 gives 45 to 55; the bounds are not
				// clamped, so 2 gives -3 to 7.
				Camera.CoolerPowerThresholdMin_percent = targetPowerFormatted - 5;
				Camera.CoolerPowerThresholdMax_percent = targetPowerFormatted + 5;
				Camera.ActivateCooler(false);
			}
			else
			{
				// With neither mode selected, the cooler is activated in non-temperature mode
				// without touching any setpoint.
				Camera.ActivateCooler(false);
			}

			// Publishing through the shared context lets subscribers refresh from the changed
			// camera state.
			RallazoDeviceContext.Instance.NotifyDeviceUpdated(DeviceIdentifier.Camera1, true);
		}

		private void button_coolerDesactivate_Click(object sender, RoutedEventArgs e)
		{
			Camera.DesactivateCooler();
			RallazoDeviceContext.Instance.NotifyDeviceUpdated(DeviceIdentifier.Camera1, true);
		}

		private void Update()
		{
			// Cooler enabling

			if (!Camera.CanActivateCooler)
			{
				// Rows are hidden with zero height rather than removed, so the grid layout stays
				// fixed and the row returns with Auto height.
				grid_enablingCooler.Visibility = Visibility.Collapsed;
			}
			else
			{
				grid_enablingCooler.Visibility = Visibility.Visible;
				if (Camera.CanSetCoolerPower)
				{
					row_enablingCoolerByPower.Height = GridLength.Auto;
					// These default radio choices are always overwritten later in this same call
					// by the camera's selection flags.
					radioButton_SetCoolerByPower.IsChecked = true;
				}
				else
				{
					row_enablingCoolerByPower.Height = new GridLength(0);
				}

				if (Camera.CanSetCoolerTemperature)
				{
					row_enablingCoolerByTemp.Height = GridLength.Auto;
					radioButton_SetCoolerByTemp.IsChecked = true;
				}
				else
				{
					row_enablingCoolerByTemp.Height = new GridLength(0);
				}
			}

			lblCameraXSize.Content = Camera.CCDSizeX;
			lblCameraYSize.Content = Camera.CCDSizeY;

			// Both pixel-size rows depend on the X size alone; a zero or negative value counts as
			// unknown.
			if (Camera.PixelSizeX <= 0)
			{
				rowPixelSizeWidth.Height = new GridLength(0);
				rowPixelSizeHeight.Height = new GridLength(0);
			}
			else
			{
				rowPixelSizeWidth.Height = GridLength.Auto;
				rowPixelSizeHeight.Height = GridLength.Auto;
				lblPixelSizeX.Content = Camera.PixelSizeX.ToString("0.000");
				lblPixelSizeY.Content = Camera.PixelSizeY.ToString("0.000");
			}
			lblBitPerPixel.Content = Camera.BitPerPixel.ToString();

			lblCanGetCoolerPower.Content = Camera.CanGetCoolerPower ? RallazoStrings.Bool_yes : RallazoStrings.Bool_no;
			lblCanSetCCDTemperature.Content = Camera.CanSetCoolerTemperature ? RallazoStrings.Bool_yes : RallazoStrings.Bool_no;

			if (!Camera.CanActivateCooler)
			{
				columnCurrentStatus.Width = new GridLength(0);
				// The cooler group box is hidden by zero width and height; NaN in the other branch
				// restores automatic sizing.
				groupBoxCooler.Width = 0;
				groupBoxCooler.Height = 0;
			}
			else
			{
				columnCurrentStatus.Width = GridLength.Auto;
				groupBoxCooler.Width = Double.NaN;
				groupBoxCooler.Height = Double.NaN;

				label_coolerActivated.Content = Camera.IsCoolerActivated ? RallazoStrings.Bool_yes : RallazoStrings.Bool_no;
				button_coolerDesactivate.IsEnabled = Camera.IsCoolerActivated;
				bool supported = Camera.CanSetCoolerTemperature || Camera.CanSetCoolerPower;
				// While the cooler runs, the button becomes Set and is enabled only if a
				// temperature or power setpoint can be changed; while it is off, it reads Activate
				// and stays enabled.
				button_coolerActivate.IsEnabled = Camera.IsCoolerActivated ? supported : true;
				button_coolerActivate.Content = Camera.IsCoolerActivated 
					? supported ? RallazoStrings.Camera_UCSettings_buttonSet : RallazoStrings.Camera_UCSettings_buttonActivate
					: RallazoStrings.Camera_UCSettings_buttonActivate;

				radioButton_SetCoolerByPower.IsChecked = Camera.CoolerByPowerSelected;
				radioButton_SetCoolerByTemp.IsChecked = Camera.CoolerByTemperatureSelected;

				if (Camera.CanGetCoolerPower)
				{
					row_CoolerLevel.Height = GridLength.Auto;
					label_coolerCurrentLevel.Content = Camera.CoolerPower.ToString("0.00") + " %";
				}
				else
				{
					row_CoolerLevel.Height = new GridLength(0);
				}
				if (Camera.CanGetCCDTemperature)
				{
					row_TempCCD.Height = GridLength.Auto;
					label_coolerCurrenttemperature.Content = Camera.TemperatureCCD_deg.ToString("0.00") + " °C";
				}
				else
				{
					row_TempCCD.Height = new GridLength(0);
				}
				if (Camera.CanGetAmbientTemperature)
				{
					row_TempAmbient.Height = GridLength.Auto;
					label_ambientTemperature.Content = Camera.TemperatureAmbient_deg.ToString("0.00") + " °C";
				}
				else
				{
					row_TempAmbient.Height = new GridLength(0);
				}
			}
		}

		private void button_customDlg_Click(object sender, RoutedEventArgs e)
		{
			Camera.EditCustomProperty();
		}
	}

	#endregion UserControl_CameraDetails
}
