/*
 * Drives a camera published by an INDI server over TCP, and maps its INDI properties onto the
 * application's generic camera base class. Connect gathers the host, port and device name from the
 * given item, the saved settings or a dialog. ConnectToDevice then starts the manager, waits for
 * the CCD device, subscribes to its property events and reads its capabilities through
 * RefreshCharacteristics. Exposures are started under m_lock and complete asynchronously:
 * OnBlobReceived loads the FITS data and sets m_image_received, which IsImageReady and GetImage
 * then use. Device updates arm a one-shot one-second timer, which refreshes the capabilities and
 * notifies the device context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Config;
using MilaVio.Img;

using MilaVio.Resources.Localization;

using DradaBex.Device;
using DradaBex.IndiCom;

using DradaBex.IProperties;

namespace MilaVio.Device.Camera.INDI
{
	class IndiCamera : RallazoDevice_Camera, IRallazoDevice_Camera
	{
		/// <summary>
		/// Used as the detected device name and in log messages; the Vendor property is set from a
		/// separate literal.
		/// </summary>
		public static readonly String BrandName = "INDI";

		/// <summary>
		/// One manager per camera instance; it is stopped both by Disconnect and when the
		/// application closes.
		/// </summary>
		private IndiManager m_indi_manager = new IndiManager();
		/// <summary>
		/// Raised from OnMessageReceived for each message the INDI device sends, after it has been
		/// logged.
		/// </summary>
		public event EventHandler<string> MessageReceived;

		/// <summary>
		/// Status is NotConnected until ConnectToDevice succeeds (Idle). StartExposure moves it to
		/// Exposing or Error, and a received image or Abort returns it to Idle. StartExposure
		/// refuses to run unless it is Idle or Error.
		/// </summary>
		RallazoCameraStatus m_camera_status = RallazoCameraStatus.NotConnected;


		/// <summary>
		/// No network discovery is done here: a single placeholder entry with an empty serial and
		/// IP connection parameters is returned, and the server and device are chosen later in
		/// Connect.
		/// </summary>
		public static List<DetectedDeviceItem> DetectDevice()
		{
			RallazoLogger.LogInfo(string.Format(RallazoStrings.Camera_DetectDevice, IndiCamera.BrandName), LogLevel.Expert);

			List<DetectedDeviceItem> l_return = new List<DetectedDeviceItem>();

			DetectedDeviceItem l_did = new DetectedDeviceItem();
			l_did.DeviceType = ERallazoDeviceType.Camera;
			l_did.Name = IndiCamera.BrandName;
			l_did.SerialNumber = "";
			l_did.Class = typeof(IndiCamera);
			l_did.ImageName = "indi_logo.png";
			l_did.ConnexionParameters = new MilaVio.Common.Com.ConnexionParameters_IP();

			l_return.Add(l_did);

			return l_return;
		}


		#region internal data

		/// <summary>
		/// Null while disconnected; filled by WaitForCamera and cleared by Disconnect.
		/// </summary>
		DradaBex.Device.IndiCCD m_camera;

		/// <summary>
		/// With the maximum at double.MaxValue and the minimum at 0, the clamp in StartExposure
		/// changes nothing until RefreshCharacteristics reads the CCD_EXPOSURE limits.
		/// </summary>
		double m_exposureMax = double.MaxValue;
		double m_exposureMin;

		/// <summary>
		/// 1000 ms interval; with AutoReset off it elapses once per arming.
		/// </summary>
		private System.Timers.Timer m_camera_data_refresh_timer = new System.Timers.Timer(1000d);

		#endregion

		public IndiCamera()
		{
			m_indi_manager.TraceLevel = (IndiTraceLevel)RallazoConfig.INSTANCE.CameraIndiTraceLevel;
			m_camera_data_refresh_timer.AutoReset = false;
			// While the timer is pending, further updates from OnCameraDataUpdated do not add
			// another elapse, so a burst of property changes leads to one refresh.
			m_camera_data_refresh_timer.Elapsed += OnRefreshDataTimer;

			// Marks that this camera offers the custom property window opened by
			// EditCustomProperty.
			m_HasCustomProperties = true;

			DradaBex.IndiLogger.INSTANCE.Log += OnIndiLog;

			RallazoRunningContext.OnCloseMilaVio += OnCloseApp;
		}

		/// <summary>
		/// Stops the manager when the application closes, even if a camera is still connected.
		/// </summary>
		private void OnCloseApp(object sender, EventArgs e)
		{
			m_indi_manager.Stop();
		}

		void OnIndiLog(object source, string text)
		{
			RallazoLogger.LogInfo(string.Format("INDI: {0}", text));
		}

		/// <summary>
		/// Does nothing when no camera is attached. If a step throws, the error is logged and the
		/// later steps, including clearing m_camera, are skipped.
		/// </summary>
		public override void Disconnect()
		{
			if (m_camera != null)
			{
				try
				{
					if (m_camera.Connected)
					{
						m_camera.Connected = false;
					}

					// Handlers are detached before the manager stops, so no property events reach
					// this instance after the disconnect.
					m_camera.DeviceBase.BLOBVectorReceived -= OnBlobReceived;
					m_camera.DeviceBase.NumberVectorReceived -= OnNumberReceived;
					m_camera.DeviceBase.SwitchVectorReceived -= OnSwitchReceived;
					m_camera.DeviceBase.TextVectorReceived -= OnTextReceived;
					m_camera.DeviceBase.MessageReceived -= OnMessageReceived;


					m_indi_manager.Stop();
					m_camera = null;
					Connected = false;
					m_camera_status = RallazoCameraStatus.NotConnected;
				}
				catch (Exception e)
				{
					RallazoLogger.LogError(string.Format(RallazoStrings.Camera_disconnect_failure, BrandName, e.Message), LogLevel.Basic);
				}
			}
		}

		/// <summary>
		/// Takes the direct path when the item carries a non-empty text identifier. Otherwise the
		/// IP parameters come from the navigator window, which is prefilled from the saved Camera1
		/// settings and optionally shown as a dialog.
		/// </summary>
		public override bool Connect(DetectedDeviceItem p_inDeviceId, bool show_connexion_dialog = false)
		{
			// if a detected device is given, use its parameter. else use the saved configuration if exist
			MilaVio.Common.Com.ConnexionParameters_TextIdentifier l_param = p_inDeviceId.ConnexionParameters as MilaVio.Common.Com.ConnexionParameters_TextIdentifier;
			if (l_param != null && l_param.Identifier != "")
			{
				return ConnectToDevice(p_inDeviceId);
			}

			// Clears the gain and offset flags so that GetImage writes no header keys until
			// RefreshCharacteristics finds those properties on the new device.
			m_sensor_gain_present = false;
			m_sensor_offset_present = false;

			// try to load last setting for connexion

			//Init info with last connected camera
			Win_IndiNavigator l_win = new Win_IndiNavigator();
            RallazoDevice_Camera l_previousDeviceCamera = new RallazoDevice_Camera();
            l_previousDeviceCamera.LoadXml(DeviceIdentifier.Camera1.DeviceNumber);

            MilaVio.Common.Com.ConnexionParameters_IP l_previousParameter = (l_previousDeviceCamera?.DetectedInfo?.ConnexionParameters) as MilaVio.Common.Com.ConnexionParameters_IP;
            if (l_previousParameter != null)
			{
				// The window is prefilled only when the saved address is non-empty and the port is
				// positive.
				if (l_previousParameter.IpAddress.Length > 0 && l_previousParameter.Port > 0)
				{
					l_win.SetServer(l_previousParameter.IpAddress, l_previousParameter.Port);
					l_win.DeviceName = p_inDeviceId.Name;
				}
			}

			// no driver was given, try to load last setting for connexion and show connexion dialog otherwise
			if (show_connexion_dialog)
			{
				bool? l_bool = l_win.ShowDialog();
				// A cancelled or closed dialog yields false and aborts the connection; without the
				// dialog, the prefilled window values are used as they stand.
				if (!l_bool.Value)
				{
					return false;
				}
			}

			// Parameters are collected
			// Save Parameters
			try
			{
				// Writes the chosen name and IP/port back into the passed item, so they become its
				// connection parameters.
				p_inDeviceId.Name = l_win.DeviceName;
				p_inDeviceId.ConnexionParameters = new MilaVio.Common.Com.ConnexionParameters_IP()
				{
					IpAddress = l_win.IP_ADDRESS,
					Port = l_win.Port
				};
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.Camera_connect_failure, IndiCamera.BrandName, e.Message));
				return false;
			}

			// Actually connect
			return ConnectToDevice(p_inDeviceId);
		}

		/// <summary>
		/// Null when the current device item holds a different kind of connection parameters.
		/// </summary>
		private MilaVio.Common.Com.ConnexionParameters_IP ConnexionParameters { get { return m_deviceId.ConnexionParameters as MilaVio.Common.Com.ConnexionParameters_IP; } }

		protected override bool ConnectToDevice(DetectedDeviceItem p_inDeviceId)
		{
			// Called first so that a reconnect starts from a detached, stopped manager.
			Disconnect();

			try
			{
				// Start the connection to the INDI server on given IP and Port
				MilaVio.Common.Com.ConnexionParameters_IP l_param = p_inDeviceId.ConnexionParameters as MilaVio.Common.Com.ConnexionParameters_IP;
				IndiTcpStartStatus l_status;
				if (!m_indi_manager.Start(l_param.IpAddress, l_param.Port, 5, out l_status))
				{
					return false;
				}

				// Wait for CCD device connection (try during 10s)
				if (!m_indi_manager.WaitForCamera(p_inDeviceId.Name, 10000, out m_camera))
				{
					return false;
				}
				m_camera.DeviceUpdated += OnCameraDataUpdated;

				m_deviceId = p_inDeviceId;

				// Handlers are attached before the device is set Connected, so property vectors
				// sent in answer to the connect are already caught.
				m_camera.DeviceBase.BLOBVectorReceived += OnBlobReceived;
				m_camera.DeviceBase.NumberVectorReceived += OnNumberReceived;
				m_camera.DeviceBase.SwitchVectorReceived += OnSwitchReceived;
				m_camera.DeviceBase.TextVectorReceived += OnTextReceived;
				m_camera.DeviceBase.MessageReceived += OnMessageReceived;

				// CCD connection
				m_camera.Connected = true;

				Connected = true;
				Vendor = "INDI";
				Model = p_inDeviceId.Name;
				m_deviceId.VendorName = Model;

				// logo
				DeviceImageSourceName = "indi_logo.png";

				// Capabilities are read before the status becomes Idle, so the binning, exposure
				// limits and cooler flags are in place for the first exposure.
				RefreshCharacteristics();

				m_camera_status = RallazoCameraStatus.Idle;

				return true;
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.Camera_connect_failure, IndiCamera.BrandName, e.Message));
			}
			return false;
		}

		/// <summary>
		/// Only arms the timer; the refresh itself runs later on the timer's thread.
		/// </summary>
		private void OnCameraDataUpdated(object sender, IVectorProperty vector)
		{
			m_camera_data_refresh_timer.Enabled = true;
		}

		/// <summary>
		/// Called by the one-shot timer; it re-reads the properties and then tells the device
		/// context that Camera1 changed.
		/// </summary>
		public void OnRefreshDataTimer(object sender, System.Timers.ElapsedEventArgs e)
		{
			RefreshCharacteristics();
			RallazoDeviceContext.Instance.NotifyDeviceUpdated(DeviceIdentifier.Camera1, false);
		}
		/// <summary>
		/// Reads standard INDI properties from the device cache. Each block is independent: a
		/// missing property leaves its field unchanged, except the binning, abort and cooler flags,
		/// which are reset to their fallback values.
		/// </summary>
		public void RefreshCharacteristics()
		{
			if (m_camera == null)
			{
				return;
			}

			// Binning
			INumber l_hor_bin, l_ver_bin;
			if (m_camera.DeviceBase.GetNumber("CCD_BINNING", "HOR_BIN", out l_hor_bin) && m_camera.DeviceBase.GetNumber("CCD_BINNING", "VER_BIN", out l_ver_bin))
			{
				// A step of 0 is replaced by 1 so the loops below still advance. Example: max 4
				// with step 1 gives {1,2,3,4}; max 4 with step 2 gives {1,3}.
				short l_hor_bin_step = (short)((l_hor_bin.step == 0) ? 1 : l_hor_bin.step);
				short l_ver_bin_step = (short)((l_ver_bin.step == 0) ? 1 : l_ver_bin.step);

				List<short> l_availBinX = new List<short>(8);
				for (short l_bin = 1; l_bin <= l_hor_bin.max; l_bin += l_hor_bin_step)
				{
					l_availBinX.Add(l_bin);
				}

				List<short> l_availBinY = new List<short>(8);
				for (short l_bin = 1; l_bin <= l_ver_bin.max; l_bin += l_ver_bin_step)
				{
					l_availBinY.Add(l_bin);
				}

				m_arBinningCapacityX = l_availBinX.ToArray();
				m_arBinningCapacityY = l_availBinY.ToArray();
			}
			else
			{
				// Without both binning elements, only 1x1 binning is offered.
				m_arBinningCapacityX = new short[] { 1 };
				m_arBinningCapacityY = new short[] { 1 };
			}

			m_CanCameraCrop = true;

			// Abort
			const string ll_ABORT = "CCD_ABORT_EXPOSURE";
			// Abort is allowed only when the switch exists and is writable.
			if (m_camera.DeviceBase.Switches.ContainsKey(ll_ABORT) && (m_camera.DeviceBase.Switches[ll_ABORT].Permission == IPermission.IP_RW))
			{
				m_CanAbortExposure = true;
			}
			else
			{
				m_CanAbortExposure = false;
			}

			// Exposure limit
            INumber l_exposition;
            if (m_camera.DeviceBase.GetNumber("CCD_EXPOSURE", "CCD_EXPOSURE_VALUE", out l_exposition))
			{
				// INDI expresses these limits in seconds; StartExposure converts milliseconds
				// before clamping.
				m_exposureMin = l_exposition.min;
				m_exposureMax = l_exposition.max;
				Connected = true;
			}


			// Gain
			INumber l_gain;
			// Accepts either the dedicated gain property or a Gain element in CCD_CONTROLS; the
			// value is truncated to int.
			if (m_camera.DeviceBase.GetNumber("CCD_GAIN", "GAIN", out l_gain) ||
				m_camera.DeviceBase.GetNumber("CCD_CONTROLS", "Gain", out l_gain))
			{
				m_sensor_gain_present = true;
				m_sensor_gain = (int)l_gain.value;
			}


			// Offset
			INumber l_offset;
			if (m_camera.DeviceBase.GetNumber("CCD_OFFSET", "OFFSET", out l_offset) ||
				m_camera.DeviceBase.GetNumber("CCD_CONTROLS", "Offset", out l_offset))
			{
				m_sensor_offset_present = true;
				m_sensor_offset = (int)l_offset.value;
			}

			// cooler
			m_CanActivateCooler = false;
			ISwitch l_cooler;
			if (m_camera.DeviceBase.GetSwitch("CCD_COOLER", "COOLER_ON", out l_cooler))
			{
				m_CanActivateCooler = true;
				m_IsCoolerActivated = l_cooler.State;
			}

			// Cooler common
			INumberVectorProperty l_coolerTemperature;
			INumber l_coolerTemperatureValue;
			// The temperature counts as readable only when both the vector and its value element
			// exist.
			if (!m_camera.DeviceBase.GetNumberVector("CCD_TEMPERATURE", out l_coolerTemperature) || !m_camera.DeviceBase.GetNumber("CCD_TEMPERATURE", "CCD_TEMPERATURE_VALUE", out l_coolerTemperatureValue))
			{
				m_CanGetCCDTemperature = false;
			}
			else
			{
				m_CanGetCCDTemperature = true;
				m_CanSetCoolerTemperature = (l_coolerTemperature.Permission == IPermission.IP_RW);
				if (!m_CanActivateCooler && m_CanSetCoolerTemperature)
				{
					m_CanActivateCooler = true;
				}

				m_TemperatureCCD_deg = l_coolerTemperatureValue.value;
			}

			// Cooler power
			INumberVectorProperty l_cooler_power;
			if (!m_camera.DeviceBase.GetNumberVector("CCD_COOLER_POWER", out l_cooler_power))
			{
				m_CanGetCoolerPower = false;
				m_CanSetCoolerPower = false;
			}
			else
			{
				// Power is readable only if the CCD_COOLER_VALUE element is present; it is
				// settable when the vector is writable.
				m_CanGetCoolerPower = l_cooler_power.Properties.ContainsKey("CCD_COOLER_VALUE");
				if (m_CanGetCoolerPower)
				{
					m_CoolerPower = ((INumber)l_cooler_power.Properties["CCD_COOLER_VALUE"]).value;
				}
				m_CanSetCoolerPower = (l_cooler_power.Permission == IPermission.IP_RW);
			}

			// In case of ...
			if (!m_CanActivateCooler && m_CanSetCoolerPower)
			{
				m_CanActivateCooler = true;
			}

			// CCD info
			INumberVectorProperty l_ccd_info;
			if (m_camera.DeviceBase.GetNumberVector("CCD_INFO", out l_ccd_info))
			{
				if (l_ccd_info.Properties.ContainsKey("CCD_MAX_X"))
				{
					// Sensor sizes are cast to UInt16.
					m_CCDSizeX = (UInt16)((INumber)l_ccd_info.Properties["CCD_MAX_X"]).value;
				}
				if (l_ccd_info.Properties.ContainsKey("CCD_MAX_Y"))
				{
					m_CCDSizeY = (UInt16)((INumber)l_ccd_info.Properties["CCD_MAX_Y"]).value;
				}

				INumber CCD_PIXEL_SIZE;
				// The return value is ignored; the null checks below fall back to this single
				// pixel size when no per-axis size exists.
				m_camera.DeviceBase.GetNumber("CCD_INFO", "CCD_PIXEL_SIZE", out CCD_PIXEL_SIZE);

				if (l_ccd_info.Properties.ContainsKey("CCD_PIXEL_SIZE_X"))
				{
					m_PixelSizeX = ((INumber)l_ccd_info.Properties["CCD_PIXEL_SIZE_X"]).value;
				}
				else if (CCD_PIXEL_SIZE != null) m_PixelSizeX = CCD_PIXEL_SIZE.value;

				if (l_ccd_info.Properties.ContainsKey("CCD_PIXEL_SIZE_Y"))
				{
					m_PixelSizeY = ((INumber)l_ccd_info.Properties["CCD_PIXEL_SIZE_Y"]).value;
				}
				else if (CCD_PIXEL_SIZE != null) m_PixelSizeY = CCD_PIXEL_SIZE.value;

				INumber l_bpp;
				if (m_camera.DeviceBase.GetNumber("CCD_INFO", "CCD_BITSPERPIXEL", out l_bpp))
				{
					m_BitPerPixel = (ushort)l_bpp.value;
				}
			}
		}

		public override bool RefreshCoolerStatus()
		{
			// Holds m_lock so a refresh cannot interleave with StartExposure.
			lock (m_lock)
			{
				RefreshCharacteristics();
				return true;
			}
		}

		public override bool ActivateCooler(bool use_temperature)
		{
			try
			{
				if (m_camera == null) return false;
				// Passes when the cooler is supported or already running.
				if (!CanActivateCooler && !m_IsCoolerActivated) return false;

				// The set point is floored before it is sent, e.g. -10.2 becomes -11 and 10.7
				// becomes 10.
				int l_target_temperature = (int)Math.Floor(CoolerTemperatureSetPoint_deg);
				m_camera.CCDTemperature = l_target_temperature;

				return base.ActivateCooler(use_temperature);
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.Camera_ActivateCooler_failure, IndiCamera.BrandName, e.Message));
			}
			return false;
		}

		public override bool DesactivateCooler()
		{
			try
			{
				if (m_camera == null) return false;
				if (!CanActivateCooler) return false;


				// Turns the device cooler off before the base class updates its own state.
				m_camera.CoolerStarted = false;


				return base.DesactivateCooler();
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.Camera_DesactivateCooler_failure, IndiCamera.BrandName, e.Message));
			}
			return false;
		}



		/// <summary>
		/// Starts as an empty image and is replaced by each successfully loaded BLOB; GetImage
		/// returns whatever is held here.
		/// </summary>
		private RallazoImageAcq m_last_image_received = new RallazoImageAcq();
		/// <summary>
		/// Cleared by StartExposure, set by OnBlobReceived, and polled through IsImageReady.
		/// </summary>
		private bool m_image_received = false;

		private double m_last_exposure_ms = double.MaxValue;

		private int m_sensor_gain;
		private bool m_sensor_gain_present = false;
		private int m_sensor_offset;
		private bool m_sensor_offset_present = false;


		/// <summary>
		/// StartRun is called outside the lock. Inside it, binning and the subframe are written
		/// before the exposure starts, and the image flag is cleared so that IsImageReady waits for
		/// the new BLOB.
		/// </summary>
		public override bool StartExposure(double p_inExposure_ms)
		{
			//////// MilaVio run input ////////

			StartRun();

			//////// Start Exposure ////////

			lock (m_lock)
			{
				try
				{
					if (m_camera != null)
					{
						if ((m_camera_status != RallazoCameraStatus.Idle) && (m_camera_status != RallazoCameraStatus.Error))
						{
							RallazoLogger.LogWarning(string.Format(RallazoStrings.Camera_StartExposure_busyWarning, IndiCamera.BrandName, RallazoCameraStatusFunc.GetCameraStatusString(m_camera_status)));
							return false;
						}

						// Binning is written only when it differs, which avoids sending unchanged
						// properties.
						if (m_camera.BinX != BinningX) m_camera.BinX = BinningX;
						if (m_camera.BinY != BinningY) m_camera.BinY = BinningY;



						// Define subframe
						int l_start_x = 0;
						int l_start_y = 0;
						int l_width = CCDSizeX;
						int l_height = CCDSizeY;
						if (Crop.HorizontalCropEnabled)
						{
							l_start_x = Crop.StartX;
							l_width = Crop.Width;
						}
						if (Crop.VerticalCropEnabled)
						{
							// Example: with CCDSizeY 1000, StartY 100 and Height 200, the INDI
							// start row is 1000-100-200 = 700.
							l_start_y = CCDSizeY - Crop.StartY - Crop.Height;	// invert Y since INDI has axe origin at top left
							l_height = Crop.Height;
						}
						m_camera.StartX = l_start_x;
						m_camera.StartY = l_start_y;
						m_camera.Width = l_width;
						m_camera.Height = l_height;

						//////// Exposure ////////

						// transform
						double l_exposureTime = Math.Min(Math.Max(p_inExposure_ms / 1000d, m_exposureMin), m_exposureMax);

						// Start exposure
						m_image_received = false;
						m_last_exposure_ms = p_inExposure_ms;
						m_camera.StartExposure(l_exposureTime);

						m_camera_status = RallazoCameraStatus.Exposing;

						return true;
					}
				}
				catch (Exception e)
				{
					RallazoLogger.LogError(string.Format(RallazoStrings.Camera_StartExposure_failed, IndiCamera.BrandName, e.Message));
				}

				// Also reached when no camera is attached, which leaves the status at Error.
				m_camera_status = RallazoCameraStatus.Error;
				return false;
			}
		}

		public override void Abort()
		{
			// Relies on CanAbortExposure having been set by RefreshCharacteristics.
			if (CanAbortExposure)
			{
				try
				{
					m_camera.Abort();
					m_camera_status = RallazoCameraStatus.Idle;
				}
				catch (Exception e)
				{
					RallazoLogger.LogError(string.Format(RallazoStrings.Camera_Abort_failed, IndiCamera.BrandName, e.Message));
				}
			}
		}

		/// <summary>
		/// Polled by the caller. A received image means Idle; remaining ExposureTime means
		/// Exposing; otherwise the exposure has ended and the BLOB is still awaited (ReadingCCD).
		/// </summary>
		public override bool IsImageReady()
		{
			if (m_image_received)
			{
				m_camera_status = RallazoCameraStatus.Idle;
			}
			else if (m_camera.ExposureTime > 0)
			{
				m_camera_status = RallazoCameraStatus.Exposing;
			}
			else
			{
				m_camera_status = RallazoCameraStatus.ReadingCCD;
			}

			return m_image_received;
		}

		private void OnBlobReceived(object sender, IBLOBVectorProperty blob_vector)
		{
			IBLOB l_ccd = null;
			// Only the CCD1 element in FITS format is handled; other BLOBs are ignored.
			if (!blob_vector.Get("CCD1", out l_ccd))
			{
				return;
			}
			if (l_ccd.Format != ".fits")
			{
				return;
			}

			RallazoImageAcq l_image_received = new RallazoImageAcq();

			byte[] l_image_data;
			if (!l_ccd.DecompressBLOB(out l_image_data))
			{
				RallazoLogger.LogError("INDI BLOB uncompress failure");
				return;
			}

			if (l_image_received.Load(l_image_data, 1, blob_vector.Name))
			{
				// Orientation steps run in a fixed order: rotate, then horizontal flip, then the
				// vertical flip, which runs when FlipY is false.
				if (Rotate)
				{
					l_image_received.Rotate();
				}
				if (FlipX)
				{
					l_image_received.FlipHorizontally();
				}
				if(!FlipY)
				{
					l_image_received.FlipVertically();
				}

				// Each assignment sets the image's binning from the camera and also records it in
				// the BIN1/BIN2 header keys.
				l_image_received.m_header.SetKey("BIN1", (l_image_received.BinningX = m_camera.BinX));
				l_image_received.m_header.SetKey("BIN2", (l_image_received.BinningY = m_camera.BinY));

				// Example: 16 bits per pixel gives 65535 as the full-scale ADU value.
				l_image_received.MaxPixelAduCapacity = (Math.Pow(2, BitPerPixel) - 1);

				// Track what we have

				m_image_received = true;

				m_last_image_received = l_image_received;
				m_camera_status = RallazoCameraStatus.Idle;
			}
			else
			{
				RallazoLogger.LogError("INDI image reception error while loading FITS bytes data !!!");
			}
		}
		private void OnSwitchReceived(object sender, ISwitchVectorProperty switch_vector)
		{
			//use-cases event
		}

		private void OnNumberReceived(object sender, INumberVectorProperty number_vector)
		{
			if (number_vector.Name == "CCD_EXPOSURE")
			{
				// An ALERT state on the exposure vector sets StopRequest so the running
				// acquisition stops.
				if (number_vector.State == IPropertyState.IPS_ALERT)
				{
					StopRequest = true;
				}
			}
		}
		private void OnMessageReceived(object sender, string message)
		{
			RallazoLogger.LogInfo(string.Format(RallazoStrings.INDI_Message_Received, message));

			if (MessageReceived != null)
				MessageReceived(sender, message);
		}
		private void OnTextReceived(object sender, ITextVectorProperty e)
		{
			//use-cases event
		}

		/// <summary>
		/// Returns the last stored image and adds GAIN/OFFSET keys when those properties were
		/// found. It reports success whether or not a new image has arrived, with the duration
		/// taken from the image.
		/// </summary>
		public override bool GetImage(out RallazoImageAcq p_outImage, out DateTime p_outStartDate, out double p_outExposureDuration_ms)
		{
			p_outImage = m_last_image_received;

			if (m_sensor_gain_present)
			{
				p_outImage.m_header.SetKey("GAIN", m_sensor_gain);
			}
			if (m_sensor_offset_present)
			{
				p_outImage.m_header.SetKey("OFFSET", m_sensor_offset);
			}

			p_outExposureDuration_ms = p_outImage.Exposure_ms;
			p_outStartDate = StartAcquisitionDate;
			return true;
		}

		public override RallazoCameraStatus GetCurrentStatus()
		{
			return m_camera_status;
		}

		// CUSTOM SETTINGS
		System.Windows.Window winInformation;

		public override bool EditCustomProperty()
		{
			// Closes any previous viewer so only one is open; the viewer is bound to the manager
			// and the current device, so a connected camera is needed.
			winInformation?.Close();

			UC_IndiViewer ui = new UC_IndiViewer();
			winInformation = new Window() { Content = ui };
			winInformation.Show();

			ui.SetSource(m_indi_manager, m_camera.DeviceBase);
			return true;
		}
	}

	/// <summary>
	/// Holds one flag per INDI property name.
	/// </summary>
	class IndiCameraRequirements
	{
		public bool m_CCD_EXPOSURE;
		public bool m_CCD_TEMPERATURE;
		public bool m_CCD_FRAME;
		public bool m_CCD_BINNING;
		public bool m_CCD_INFO;
		public bool m_CCD_ABORT_EXPOSURE;
		public bool m_UPLOAD_MODE;
		public bool m_CONNECTION;
		public bool m_CCD_FRAME_TYPE;

		public bool CCD_EXPOSURE { get { return m_CCD_EXPOSURE; } set { m_CCD_EXPOSURE = value; } }
		public bool CCD_TEMPERATURE { get { return m_CCD_TEMPERATURE; } set { m_CCD_TEMPERATURE = value; } }
		public bool CCD_FRAME { get { return m_CCD_FRAME; } set { m_CCD_FRAME = value; } }
		public bool CCD_BINNING { get { return m_CCD_BINNING; } set { m_CCD_BINNING = value; } }
		public bool CCD_INFO { get { return m_CCD_INFO; } set { m_CCD_INFO = value; } }
		public bool CCD_ABORT_EXPOSURE { get { return m_CCD_ABORT_EXPOSURE; } set { m_CCD_ABORT_EXPOSURE = value; } }
		public bool UPLOAD_MODE { get { return m_UPLOAD_MODE; } set { m_UPLOAD_MODE = value; } }
		public bool CONNECTION { get { return m_CONNECTION; } set { m_CONNECTION = value; } }
		public bool CCD_FRAME_TYPE { get { return m_CCD_FRAME_TYPE; } set { m_CCD_FRAME_TYPE = value; } }

		public bool All
		{
			get
			{
				// Requires five of the nine flags; exposure, temperature, abort and upload mode
				// are not part of the check.
				return CCD_FRAME && CCD_BINNING && CCD_INFO && CONNECTION && CCD_FRAME_TYPE;
			}
		}
		public override string ToString()
		{
			return string.Format("CCD_EXPOSURE:{0} CCD_TEMPERATURE:{1} CCD_FRAME:{2} CCD_BINNING:{3} CCD_INFO:{4} CCD_ABORT_EXPOSURE:{5} UPLOAD_MODE:{6} CONNECTION:{7} CCD_FRAME_TYPE:{8}", CCD_EXPOSURE, CCD_TEMPERATURE, CCD_FRAME, CCD_BINNING, CCD_INFO, CCD_ABORT_EXPOSURE, UPLOAD_MODE, CONNECTION, CCD_FRAME_TYPE);
		}
	}
}
