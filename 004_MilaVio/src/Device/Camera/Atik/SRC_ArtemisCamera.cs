/*
 * Drives a camera through the native ArtemisHSCAPI calls behind the RallazoDevice_Camera base
 * class. DetectDevice scans the library's device slots and records each camera's slot index as a
 * numeric connection parameter. ConnectToDevice later uses that index to open the handle held in
 * m_hCam, and fills in the capability and sensor fields from the camera. A capture runs as
 * StartExposure, then polling with IsImageReady or GetCurrentStatus, then GetImage, which copies
 * the 16-bit buffer into the image with optional flips. Most native calls on the shared handle run
 * inside lock(m_lock), and cooler state is read back through RefreshCoolerStatus.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

using MilaVio.Common.Com;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Device.Camera.Atik.Base;
using MilaVio.Resources;
using MilaVio.Resources.Localization;

namespace MilaVio.Device.Camera.Atik
{

	/// <summary>
	/// Implementation of IRallazoDevice_Camera for Artemis camera
	/// </summary>
	public class ArtemisCamera : RallazoDevice_Camera
	{
		/// <summary>
		/// Brand label inserted into every log message of this file, including those written by
		/// ArtemisEnumCam.
		/// </summary>
		public static readonly string BrandName = "Artemis";

		/// <summary>
		/// Native handle shared by all instance methods; IntPtr.Zero means no open connection, and
		/// Disconnect restores it to that value.
		/// </summary>
		private IntPtr m_hCam = IntPtr.Zero; //< defines the handle of the connected camera.
		/// <summary>
		/// Index in the USB device list of the camera.
		/// </summary>
		protected int m_usbDeviceIndex = -1;

		public ArtemisCamera() : base()
		{
		}
		/// <summary>
		/// Releases the native handle when the object is collected; Disconnect does nothing if the
		/// handle is already zero.
		/// </summary>
		~ArtemisCamera()
		{
            Disconnect();
        }

		/// <summary>
		/// Returns true only when the library reports a major version of at least 1. Any exception
		/// from the version call is logged at Expert level and turns into false.
		/// </summary>
		public static bool IsAvailable()
		{
			try
			{
				int version = ArtemisHSCAPI.ArtemisAPIVersion();
				// Major comes from bits 8 to 11 and minor from the low byte; for example 0x0116
				// gives major 1 and minor 22.
				ushort wMajor = (ushort)((0b0000111100000000 & version) >> 8); // cf. SDK
				ushort wMinor = (ushort)(0b0000000011111111 & version); // cf. SDK
				Version detectedVersion = new Version(wMajor, wMinor);
				Version supportedVersion = new Version(1, 0); // version 1.00.22 was used
				// Only the major number decides support; supportedVersion is used only in the
				// warning text.
				bool ret = (wMajor >= 1);
                
                RallazoLogger.LogInfo(String.Format(RallazoStrings.Camera_IsAvailable_detectedVersion, BrandName, detectedVersion.ToString()));
				if (!ret)
				{
                    RallazoLogger.LogWarning(String.Format(RallazoStrings.Camera_IsAvailable_notSupported, BrandName, detectedVersion, supportedVersion));
                }
				return ret;
			}
			catch (Exception e)
			{
				RallazoLogger.LogWarning(e.Message, LogLevel.Expert);
				return false;
			}
		}
		/// <summary>
		/// Safe to call repeatedly, because the handle check skips the native call once the handle
		/// is cleared.
		/// </summary>
		public override void Disconnect()
		{
			if (m_hCam != IntPtr.Zero)
			{
				ArtemisHSCAPI.ArtemisDisconnect(m_hCam);
				m_hCam = IntPtr.Zero;
				Connected = false;
			}
		}
		/// <summary>
		/// Order matters here: the library must be available, any previous handle is closed, and
		/// the base connection logic runs before the new native connect. If ConnexionParameters is
		/// not a ConnexionParameters_NumericIdentifier, the 'as' cast yields null and the
		/// dereference throws; the catch logs this and returns false.
		/// </summary>
		protected override bool ConnectToDevice(DetectedDeviceItem p_inDeviceId)
		{
			if (!IsAvailable())
				return false;

			Disconnect();
			base.ConnectToDevice(p_inDeviceId);
			try
			{
				var p_inDeviceIdNum = p_inDeviceId.ConnexionParameters as ConnexionParameters_NumericIdentifier;
				m_hCam = ArtemisHSCAPI.ArtemisConnect(p_inDeviceIdNum.Identifier);

				// A zero handle means the connect failed, so Connected stays false.
				if (m_hCam == IntPtr.Zero)
					return false;
				Connected = true;

				int horzBin = 0;
				int vertBin = 0;
				// Binning choices become 1..max on each axis; for example a horizontal max of 4
				// gives {1,2,3,4}. If the call fails, the arrays keep their previous contents.
				if ((ArtemisError)ArtemisHSCAPI.ArtemisGetMaxBin(m_hCam, ref horzBin, ref vertBin) == ARTEMISERROR.ARTEMIS_OK)
				{
					m_arBinningCapacityX = new short[horzBin];
					for (short i = 0; i < (short)horzBin; ++i)
						m_arBinningCapacityX[i] = (short)(i + 1);

					m_arBinningCapacityY = new short[vertBin];
					for (short i = 0; i < (short)vertBin; ++i)
						m_arBinningCapacityY[i] = (short)(i + 1);
				}

				// fill properties
				m_CanAbortExposure = true;

				ARTEMISPROPERTIES propertiesCCD = new ARTEMISPROPERTIES();
				if ((ArtemisError)ArtemisHSCAPI.ArtemisProperties(m_hCam, ref propertiesCCD) == ARTEMISERROR.ARTEMIS_OK)
				{
					Vendor = propertiesCCD.Manufacturer;
					Model = propertiesCCD.Description;
					m_CCDSizeX = (ushort)propertiesCCD.nPixelsX;
					m_CCDSizeY = (ushort)propertiesCCD.nPixelsY;
					m_PixelSizeX = propertiesCCD.PixelMicronsX;
					m_PixelSizeY = propertiesCCD.PixelMicronsY;
					// Depth is fixed at 16 bits, which matches the 2-byte pixel reads in GetImage.
					m_BitPerPixel = 16;
				}

				ArtemisCoolerInformation coolInfo = new ArtemisCoolerInformation();
				if ((ArtemisError)ArtemisHSCAPI.ArtemisCoolingInfo(m_hCam, ref coolInfo.flags, ref coolInfo.level,
					ref coolInfo.minlvl, ref coolInfo.maxlvl, ref coolInfo.setpoint) == ARTEMISERROR.ARTEMIS_OK)
				{
					// When a temperature set point is supported, direct power control is switched
					// off so that ActivateCooler takes its temperature branch.
					m_CanActivateCooler     = coolInfo.CapControlAvail;
					m_CanGetCoolerPower     = true;
					m_CanGetCCDTemperature	= true;
					m_CanSetCoolerPower     = coolInfo.CapPowerLvl;
					m_CanSetCoolerTemperature = coolInfo.CapTempSetPoint;
					if (m_CanSetCoolerTemperature)
						m_CanSetCoolerPower = false;
					// RefreshCoolerStatus reads the camera's own set point, but the next line then
					// overwrites it with -10 degrees.
					RefreshCoolerStatus();
					CoolerTemperatureSetPoint_deg = -10;
				}

				int cameraFlags;
				int serialnum;
				// The serial is kept only when it is positive; otherwise SerialNumber keeps its
				// previous value.
				ArtemisHSCAPI.ArtemisCameraSerial(m_hCam, out cameraFlags, out serialnum);
				if (serialnum > 0)
					SerialNumber = serialnum.ToString();

				m_CanGuide = true;

				DeviceImageSourceName = ArtemisEnumCam.GetImageName(Model);

				m_CanCameraCrop = true;
				m_HasCustomProperties = false;

				// Switches the amplifier off at connect; StartExposure then sets it for each
				// exposure.
				ArtemisHSCAPI.ArtemisAmplifier(m_hCam, false);

				RallazoLogger.LogInfo(String.Format(RallazoStrings.Camera_connect_success, BrandName, SerialNumber));
				return true;
			}
			catch (Exception e)
			{
                RallazoLogger.LogError(String.Format(RallazoStrings.Camera_connect_failure, BrandName, e.Message));
			}
			return false;
		}
		/// <summary>
		/// Temperature mode sends the set point in hundredths of a degree: -10.255 becomes
		/// Floor(-1025.5) = -1026. Power mode sends the percent truncated to int. Without either
		/// capability it returns false and logs nothing. On success it hands over to the base
		/// implementation.
		/// </summary>
		public override bool ActivateCooler(bool p_inUseTemperature)
		{
			if (!Connected)
				return false;

			ArtemisError retVal = ARTEMISERROR.ARTEMIS_INVALID_FUNCTION;
			if (CanSetCoolerTemperature && p_inUseTemperature)
			{
				int coolPts = (int)Math.Floor(CoolerTemperatureSetPoint_deg * 100);

				lock (m_lock)
                {
                    retVal = (ArtemisError)ArtemisHSCAPI.ArtemisSetCooling(m_hCam, coolPts);
                }
			}
			else if (m_CanSetCoolerPower)
            {
                lock (m_lock)
                {
                    retVal = (ArtemisError)ArtemisHSCAPI.ArtemisSetCooling(m_hCam, (int)CoolerPowerSetPoint_percent);
                }
            }
			else
				return false;

			if (retVal != ARTEMISERROR.ARTEMIS_OK)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.Camera_ActivateCooler_failure, BrandName, retVal.ToString())); // error no. retVal
				return false;
			}

			return base.ActivateCooler(p_inUseTemperature);
		}
		/// <summary>
		/// Starts the camera's warm-up, and updates base state only if the native call succeeds.
		/// </summary>
		public override bool DesactivateCooler()
		{
			if (!Connected) return false;

			ArtemisError retVal;
			lock (m_lock)
            {
                retVal = (ArtemisError)ArtemisHSCAPI.ArtemisCoolerWarmUp(m_hCam);
            }
			if (retVal == ARTEMISERROR.ARTEMIS_OK)
				return base.DesactivateCooler();

			RallazoLogger.LogError(String.Format(RallazoStrings.Camera_DesactivateCooler_failure, BrandName, retVal.ToString())); // error no. retVal
			return false;
		}
		/// <summary>
		/// The native readiness query runs under the lock, so it cannot overlap other handle calls
		/// made under that lock.
		/// </summary>
		public override bool IsImageReady()
		{
			lock (m_lock)
			{
				if (ArtemisHSCAPI.ArtemisImageReady(m_hCam))
					return true;
			}
			return false;
		}
		/// <summary>
		/// StartRun is called even when the camera is not connected. The amplifier is switched on
		/// only for exposures longer than 2.5 ms, so 2.5 ms leaves it off and 3 ms turns it on. An
		/// amplifier failure is only a warning, and a binning failure aborts the exposure.
		/// </summary>
		public override bool StartExposure(double p_inExposure_ms) // [ms]
		{
			StartRun();

			if (!Connected)
				return false;

			ARTEMISERROR error;
			ArtemisError artemisError;

			lock (m_lock)
			{
				error = ArtemisHSCAPI.ArtemisPrechargeMode(m_hCam, 0);
			}
            error = ArtemisHSCAPI.ArtemisSetAmplifierSwitched(m_hCam, p_inExposure_ms > 2.5);
			if (error != ARTEMISERROR.ARTEMIS_OK)
				RallazoLogger.LogWarning("Set amplifier returned : " + error.ToString(), LogLevel.Expert);

			lock (m_lock)
			{
				artemisError = (ArtemisError)ArtemisHSCAPI.ArtemisBin(m_hCam, BinningX, BinningY);
			}
			if (artemisError.Value != ARTEMISERROR.ARTEMIS_OK)
			{
                RallazoLogger.LogError("Set binning (col:" + BinningX.ToString() + "raw:" + BinningY.ToString() + ") returned " + artemisError.Name(), LogLevel.Expert);
				return false;
			}

			int limitX = 0;
			int limitY = 0;
			// An axis without cropping keeps a zero offset and the full sensor size.
			int sizeX = CCDSizeX;
			int sizeY = CCDSizeY;
			if (Crop.HorizontalCropEnabled)
			{
				// Example: a 1000-pixel-wide sensor with StartX 100 and Width 300 gives an offset
				// of 600 from the right edge.
				limitX = CCDSizeX - Crop.StartX - Crop.Width; // in the Artemis library, rectangles are drawn from left/bottom corner (with Atik library, it is from top/left corner)
				sizeX = Crop.Width;
			}
			if (Crop.VerticalCropEnabled)
			{
				// The vertical offset is passed unchanged from StartY.
				limitY = Crop.StartY;
				sizeY = Crop.Height;
			}

			//--- set Subframe
			lock (m_lock)
            {
                artemisError = (ArtemisError)ArtemisHSCAPI.ArtemisSubframe(m_hCam, limitX, limitY, sizeX, sizeY);
            }
			// A subframe failure is logged, but the exposure still starts, with whatever area the
			// camera keeps.
			if (artemisError != ARTEMISERROR.ARTEMIS_OK)
				RallazoLogger.LogError(String.Format(RallazoStrings.Camera_StartExposure_setCropError, BrandName, artemisError.Name()), LogLevel.Basic, true);

			lock (m_lock)
            {
                // Milliseconds become seconds: 1500 ms is passed as 1.5.
                artemisError = (ArtemisError)ArtemisHSCAPI.ArtemisStartExposure(m_hCam, (float)p_inExposure_ms * 0.001f);
            }
			if (artemisError.Value != ARTEMISERROR.ARTEMIS_OK)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.Camera_StartExposure_failed, BrandName, artemisError.Name()));
				return false;
			}

			return true;
		}
		public override void Abort()
		{
			if (Connected)
			{
				ArtemisError retVal = (ArtemisError)ArtemisHSCAPI.ArtemisAbortExposure(m_hCam);
				if (retVal != ARTEMISERROR.ARTEMIS_OK)
					RallazoLogger.LogError(String.Format(RallazoStrings.Camera_Abort_failed, BrandName, retVal.Name())); // error no. retVal
			}
		}

		/// <summary>
		/// Reads the dimensions and buffer pointer under the lock, then copies the pixels outside
		/// it. The start date is worked back from now: a 2.0 s last exposure gives 2000 ms, so the
		/// start is 2 s before this call. The exposure is truncated to whole milliseconds for the
		/// TimeSpan.
		/// </summary>
		public override bool GetImage(out Img.RallazoImageAcq p_outImage, out DateTime p_outStartDate, out double p_outExposureDuration_ms)
        {
			p_outImage = new Img.RallazoImageAcq();

			IntPtr pData;
			int width = 0;
			int height = 0;

			Img.RallazoImage_Characteristics characteristics;
			// Get image pointer and data
			lock (m_lock)
			{
				p_outExposureDuration_ms = (ArtemisHSCAPI.ArtemisLastExposureDuration(m_hCam)) * 1000.0f;
				DateTime acqDate = DateTime.Now;
				p_outStartDate = acqDate.Subtract(new TimeSpan(0, 0, 0, 0, (int)p_outExposureDuration_ms));

				int pBpp = 0;

				int left = 0;
				int top = 0;

				ArtemisError r = (ArtemisError)ArtemisHSCAPI.ArtemisGetImageData(m_hCam, ref left, ref top,
					ref width, ref height, ref pBpp, ref pBpp);
				if (r != ARTEMISERROR.ARTEMIS_OK)
				{
					RallazoLogger.LogError(RallazoStrings.ArtemisCamera_GetImage_getimagedataFailed + " " + r.Name());
					return false;
				}

				pData = ArtemisHSCAPI.ArtemisImageBuffer(m_hCam);
			}
			if (pData == IntPtr.Zero)
			{
                RallazoLogger.LogError(RallazoStrings.ArtemisCamera_GetImage_artemisImageBufferFailure);
				return false;
			}

			// MaxPixelAduCapacity 65535 is the full range of the unsigned 16-bit samples read
			// below.
			characteristics = new Img.RallazoImage_Characteristics
            {
                Width = width,
                Height = height,
                MaxPixelAduCapacity = 65535,
                PixelSizeWidth_mm = PixelSizeX,
                PixelSizeHeight_mm = PixelSizeY,
                Exposure_ms = (int)p_outExposureDuration_ms,
                BinningX = BinningX,
                BinningY = BinningY
            };


			p_outImage.Init(characteristics);

			bool flip = false;

			// Each row holds width pixels of 2 bytes each.
			int pitch = width * 2;
			unsafe
			{
				IntPtr pixelPtr;

                // Running index into DATA, so output rows are written one after another up to
                // width*height values.
                int affect = 0;
				for (int j = 0; j < height; ++j)
				{
					// flip is false, so "FlipY == flip" means no vertical flip. Without FlipY, row
					// j is read; with it, row height-1-j is read. Without FlipX, each row starts
					// at its last pixel and is read backward. Example with width 4 (pitch 8) and
					// height 3, at j=0: no flips starts at byte 6, and FlipY alone starts at 3*8-2
					// = 22, the last pixel of row 2.
					if (FlipY == flip)
						if (FlipX == flip)
							pixelPtr = pData + ((j + 1) * pitch - 2 );
						else
							pixelPtr = pData + (j * pitch);
					else
						if (FlipX == flip)
							pixelPtr = pData + ( ((height - j) * pitch) - 2);
						else
							pixelPtr = pData + (((height - j - 1) * pitch));

					
					int i = width; 
					if (FlipX == flip)
					{
						// read the row backward
						while (i-- != 0)
						{
							p_outImage.DATA[affect++] = *(ushort*)pixelPtr.ToPointer();
							pixelPtr -= 2;
						}
					}
					else
					{
						// read the row forward
						while (i-- != 0)
						{
							p_outImage.DATA[affect++] = *(ushort*)pixelPtr.ToPointer();
							pixelPtr += 2;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Direction and duration go unchanged to the native pulse-guide call; exceptions are
		/// logged and not rethrown.
		/// </summary>
		public override void Guide(int Direction, int Duration)
		{
			try
			{
				ArtemisHSCAPI.ArtemisPulseGuide(m_hCam, Direction, Duration);
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.Camera_Guide_error, BrandName, e.Message));
			}
		}

		/// <summary>
		/// Downloading, flushing, reading and waiting all map to ReadingCCD, and unknown states map
		/// to Error. If the native call throws, the initial NotConnected value is returned.
		/// </summary>
		public override RallazoCameraStatus GetCurrentStatus()
		{
			RallazoCameraStatus status = RallazoCameraStatus.NotConnected;
			try
			{
				lock (m_lock)
				{
					switch (ArtemisHSCAPI.ArtemisCameraState(m_hCam))
					{
						case ARTEMISCAMERASTATE.CAMERA_DOWNLOADING:
							status = RallazoCameraStatus.ReadingCCD;
							break;
						case ARTEMISCAMERASTATE.CAMERA_ERROR:
							status = RallazoCameraStatus.Error;
							break;
						case ARTEMISCAMERASTATE.CAMERA_EXPOSING:
							status = RallazoCameraStatus.Exposing;
							break;
						case ARTEMISCAMERASTATE.CAMERA_FLUSHING:
							status = RallazoCameraStatus.ReadingCCD;
							break;
						case ARTEMISCAMERASTATE.CAMERA_IDLE:
							status = RallazoCameraStatus.Idle;
							break;
						case ARTEMISCAMERASTATE.CAMERA_READING:
							status = RallazoCameraStatus.ReadingCCD;
							break;
						case ARTEMISCAMERASTATE.CAMERA_WAITING:
							status = RallazoCameraStatus.ReadingCCD;
							break;
						default:
							status = RallazoCameraStatus.Error;
							break;
					}
				}
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.Camera_GetCurrentStatus_failed, BrandName, e.Message));
			}
			return status;
		}

		/// <summary>
		/// Returns false if either the cooling query or the sensor-count query fails, yet both
		/// parts are still attempted. The set point is read as hundredths of a degree when
		/// temperature control exists; otherwise the raw value is stored as the power percent.
		/// </summary>
		public override bool RefreshCoolerStatus()
		{
			if (!Connected)
				return false;

			bool status = true;
			lock (m_lock)
			{
				ArtemisCoolerInformation coolInfo = new ArtemisCoolerInformation();
				if ((ArtemisError)ArtemisHSCAPI.ArtemisCoolingInfo(m_hCam, ref coolInfo.flags, ref coolInfo.level,
					ref coolInfo.minlvl, ref coolInfo.maxlvl, ref coolInfo.setpoint) != ARTEMISERROR.ARTEMIS_OK)
				{
					status = false;
				}
				else
				{
					m_IsCoolerActivated = coolInfo.StatusCooling && !coolInfo.StatusWarmUp;
					// Scales the current level to a percent of the maximum; for example level 128
					// with max 255 gives about 50.
					m_CoolerPower       = coolInfo.PowerLevel * 100 / coolInfo.PowerLevelMax;

					if (CanSetCoolerTemperature)
						CoolerTemperatureSetPoint_deg = coolInfo.TempSetPoint / 100.0;
					else
						CoolerPowerSetPoint_percent = coolInfo.TempSetPoint;
				}


				// Sensor index 0 returns the number of sensors, and indices 1..n return
				// temperatures in hundredths of a degree.
				int nCCDsensors = 0;
				if ((ArtemisError)ArtemisHSCAPI.ArtemisTemperatureSensorInfo(m_hCam, 0, ref nCCDsensors) != ARTEMISERROR.ARTEMIS_OK)
				{
					status = false;
				}
				else
				{
					m_TemperatureCCD_deg = 0.0;
					int ntemp = 0;
					int nSensorValid = 0;
					for (int i = 1; i <= nCCDsensors; i++)
					{
						if (((ArtemisError)ArtemisHSCAPI.ArtemisTemperatureSensorInfo(m_hCam, i, ref ntemp)).Value == ARTEMISERROR.ARTEMIS_OK)
						{
							m_TemperatureCCD_deg += ntemp;
							nSensorValid += 1;
						}
					}
                    // Averages the valid sensors: 2150 and 2250 give 4400 / 200 = 22.0 degrees. If
                    // no sensor answers, the temperature stays 0.0.
                    if (nSensorValid != 0)
                        m_TemperatureCCD_deg /= (nSensorValid * 100);
				}
			}
            return status;
		}

		/// <summary>
		/// Opens the library's own setup dialog and reports success as true.
		/// </summary>
		public override bool EditCustomProperty()
		{
			return (ArtemisError)ArtemisHSCAPI.ArtemisSetupDialog() == ARTEMISERROR.ARTEMIS_OK;
		}
	}

	/// <summary>
	/// Static helpers that detect connected cameras and turn a model description into an icon name
	/// or bitmap.
	/// </summary>
	class ArtemisEnumCam
	{
		enum CamType : int
		{
			Default,
			AtikTitan,
			Atik314E,
			Atik320E,
			Atik314L,
			Atik383L,
			Atik420,
			Atik450,
			Atik428EX,
			Atik460EX,
			Atik4000LE,
			Atik4000,
			Atik11000
		};
		/// <summary>
		/// The first match wins, so the order of the tests matters: "314E" is tested before "314L",
		/// and "4000LE" before "4000". For example, "Atik 4000LE" gives Atik4000LE. A null
		/// description throws on the first Contains call.
		/// </summary>
		static private CamType AtikDescriptionToType(String p_cameraDescription)
		{
			CamType type;
			if (p_cameraDescription.Contains("High Speed"))
				type = CamType.AtikTitan;
			else
				if (p_cameraDescription.Contains("314E"))
				type = CamType.Atik314E;
			else
				if (p_cameraDescription.Contains("320"))
				type = CamType.Atik320E;
			else
				if (p_cameraDescription.Contains("314L"))
				type = CamType.Atik314L;
			else
				if (p_cameraDescription.Contains("383"))
				type = CamType.Atik383L;
			else
				if (p_cameraDescription.Contains("420"))
				type = CamType.Atik420;
			else
				if (p_cameraDescription.Contains("450"))
				type = CamType.Atik450;
			else
				if (p_cameraDescription.Contains("428"))
				type = CamType.Atik428EX;
			else
				if (p_cameraDescription.Contains("460"))
				type = CamType.Atik460EX;
			else if (p_cameraDescription.Contains("4000LE")) //< APO300 is without LE, that is why it is before the 4000 detection
				type = CamType.Atik4000LE;
			else
				if (p_cameraDescription.Contains("4000"))
				type = CamType.Atik4000;
			else
				if (p_cameraDescription.Contains("11000"))
				type = CamType.Atik11000;
			else
				type = CamType.Default;
			return type;
		}

		/// <summary>
		/// Descriptions that match no model fall back to the generic logo.
		/// </summary>
		static public String GetImageName(String p_cameraDescription)
		{
			switch (AtikDescriptionToType(p_cameraDescription))
			{
				case CamType.AtikTitan: return "Atik_Titan.jpg";
				case CamType.Atik314E: return "Atik_314E.jpg";
				case CamType.Atik320E: return "Atik_320E.jpg";
				case CamType.Atik314L: return "Atik_314lplus.jpg";
				case CamType.Atik383L: return "Atik_383lplus.jpg";
				case CamType.Atik420: return "Atik_420.jpg";
				case CamType.Atik450: return "Atik_450.jpg";
				case CamType.Atik428EX: return "Atik_428ex.jpg";
				case CamType.Atik460EX: return "Atik_460ex.jpg";
				case CamType.Atik4000LE: return "Atik_4000LE.jpg";
				case CamType.Atik4000: return "Atik_4000.jpg";
				case CamType.Atik11000: return "Atik_11000.jpg";
				default: return "AtikLogo.png";
			}
		}
		/// <summary>
		/// Loads the icon through the shared resource accessor, under the camera device type.
		/// </summary>
		static public BitmapImage GetImage(String p_cameraDescription)
		{
			String imageName = GetImageName(p_cameraDescription);
			return RallazoResourcesAccess.GetBitmapImage(ERallazoDeviceType.Camera, imageName);
		}

		/// <summary>
		/// Scans slot indices 0 to 14. For each camera slot it takes the name and serial from the
		/// device list, then briefly connects to prefer the camera's nonzero serial and its
		/// description. It disconnects right away so that ConnectToDevice can reopen the same
		/// index. An exception ends the scan, but the devices found so far are still returned.
		/// </summary>
		static public List<DetectedDeviceItem> DetectDevice()
		{
			RallazoLogger.LogInfo(String.Format(RallazoStrings.Camera_DetectDevice, ArtemisCamera.BrandName), LogLevel.Expert);
			List<DetectedDeviceItem> devices = new List<DetectedDeviceItem>();
			try
			{
				if (ArtemisCamera.IsAvailable()) //< load DLL if not loaded
				{
					for (int item = 0; item < 15; ++item)
                    {
						if (ArtemisHSCAPI.ArtemisDeviceIsCamera(item))
                        {
							String deviceName;
							ArtemisHSCAPI.ArtemisDeviceName(item, out deviceName);

							String serialId;
							ArtemisHSCAPI.ArtemisDeviceSerial(item, out serialId);

							IntPtr hCam = ArtemisHSCAPI.ArtemisConnect(item);
							// If the short connect fails, the name and serial from the device list
							// are used unchanged.
							if (hCam != IntPtr.Zero)
							{
								int cameraFlags;
								int serialnum;
								ArtemisHSCAPI.ArtemisCameraSerial(hCam, out cameraFlags, out serialnum);
								if (serialnum != 0)
									serialId = serialnum.ToString();

								ARTEMISPROPERTIES propertiesCCD = new ARTEMISPROPERTIES();
								if ((ArtemisError)ArtemisHSCAPI.ArtemisProperties(hCam, ref propertiesCCD) == ARTEMISERROR.ARTEMIS_OK)
									deviceName = propertiesCCD.Description;

								ArtemisHSCAPI.ArtemisDisconnect(hCam);
							}

							String iconName = GetImageName(deviceName);
							DetectedDeviceItem item_device = new DetectedDeviceItem
                            {
                                DeviceType = ERallazoDeviceType.Camera,
                                Name = deviceName,
                                SerialNumber = serialId.ToString(),
                                ImageName = iconName,
                                ConnexionParameters = new ConnexionParameters_NumericIdentifier(item),
                                Class = typeof(ArtemisCamera)
                            };
							devices.Add(item_device);
						}
					}
				}
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.Camera_DetectDevice_error, ArtemisCamera.BrandName, e.Message));
			}

			return devices;
		}
	}
}
