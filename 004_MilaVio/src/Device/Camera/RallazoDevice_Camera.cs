/*
 * Describes a camera device by its sensor geometry, capability flags, cooler settings, flip/rotate
 * and crop settings. These come from a byte buffer (FromBytes) or an XML "Camera" node
 * (ReadXml/WriteXml). AcquirePicture and Run turn one acquisition request into a CameraResults.
 * The sequence is: set binning, start an exposure, poll until the image is ready or a stop is
 * requested, then fetch the image and stamp crop, rotation and sensor-size keys into its header.
 * The hardware calls (StartExposure, IsImageReady, GetImage, Abort, cooler and refresh methods)
 * are virtual defaults that report failure or do nothing, so a working camera needs a subclass
 * that overrides them.
 */
using System;
using MilaVio.Common.Tools;
using System.Drawing;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Img;
using MilaVio.Acquisition;
using MilaVio.Img.Crop;
using System.Threading;

namespace MilaVio.Device.Camera
{
	/// <summary>
	/// camera class for specific device drivers's ascom or native or zwo 
	/// </summary>
	public class RallazoDevice_Camera : RallazoDevice, IRallazoDevice_Camera, IRallazoDevice
	{
		/// <summary>
		/// Sensor size and pixel size start at zero and are only filled by FromBytes;
		/// AcquirePicture copies the sensor size into the image header as SENSOR_X/SENSOR_Y.
		/// </summary>
		protected ushort m_CCDSizeX;
		protected ushort m_CCDSizeY;
		protected double m_PixelSizeX;
		protected double m_PixelSizeY;

		//--- Protected capacity members ---
		protected short[] m_arBinningCapacityX = new short[1];
		/// <summary>
		/// Each capacity array starts with one entry, set to 1 by the constructor, so a camera that
		/// reports nothing still offers binning 1.
		/// </summary>
		protected short[] m_arBinningCapacityY = new short[1];
		protected bool m_CanCameraCrop = false;
		/// <summary>
		/// Defaults to 16 and has no setter in this class, so only a subclass can change it.
		/// </summary>
		protected ushort m_BitPerPixel = 16;
		protected bool m_CanActivateCooler = false;
		protected bool m_CanGetCoolerPower = false;
		protected bool m_CanSetCoolerPower = false;
		protected bool m_CanSetCoolerTemperature = false;
		protected bool m_CanGetCCDTemperature = false;
		protected bool m_CanGetAmbientTemperature = false;
		protected bool m_CanAbortExposure = false;
		protected bool m_CanGuide = false;
		protected bool m_HasCustomProperties = false;

		//--- Protected properties members ---
		protected bool m_IsCoolerActivated = false;
		/// <summary>
		/// Temperature mode and power mode share this one flag, so CoolerByPowerSelected is always
		/// its opposite.
		/// </summary>
		protected bool m_CoolerByTemperatureSelected = true;
		/// <summary>
		/// NaN marks a reading that has not been obtained yet; nothing in this class writes these
		/// three readings besides their initialisers.
		/// </summary>
		protected double m_TemperatureCCD_deg = double.NaN;
		protected double m_TemperatureAmbient_deg = double.NaN;
		protected double m_CoolerPower = double.NaN;

		//---

		public event EventHandler DataUpdated;

		/// <summary>
		/// Every setting starts as "unknown" here: binning 1, zero geometry, no flip or rotation,
		/// NaN cooler set points and empty identity strings.
		/// </summary>
		public RallazoDevice_Camera() : base(ERallazoDeviceType.Camera)
		{
			m_arBinningCapacityX[0] = 1;
			m_arBinningCapacityY[0] = 1;
			this.BinningX = 1;
			this.BinningY = 1;

			m_CCDSizeX = 0;
			m_CCDSizeY = 0;
			m_PixelSizeX = 0;
			m_PixelSizeY = 0;

			FlipX = false;
			FlipY = false;
			Rotate = false;

			CoolerPowerSetPoint_percent = double.NaN;
			CoolerPowerThresholdMin_percent = double.NaN;
			CoolerPowerThresholdMax_percent = double.NaN;
			CoolerTemperatureSetPoint_deg = double.NaN;
			CoolerTemperature_ThresholdMin_deg = double.NaN;
			CoolerTemperature_ThresholdMax_deg = double.NaN;

			this.Vendor = "";
			this.Model = "";
			this.SerialNumber = "";
			this.DeviceImageSourceName = "";
			this.Connected = false;
		}

		public override string GetFilename(int device_num)
		{

			return "Camera.xml";
		}


		public short[] BinningCapacityX
		{
			get { return m_arBinningCapacityX; }
		}

		public short[] BinningCapacityY
		{
			get { return m_arBinningCapacityY; }
		}

		public short BinningX { get; set; }

		public short BinningY { get; set; }

		public ushort CCDSizeX
		{
			get { return m_CCDSizeX; }
		}

		public ushort CCDSizeY
		{
			get { return m_CCDSizeY; }
		}

		public double PixelSizeX
		{
			get { return m_PixelSizeX; }
		}

		public double PixelSizeY
		{
			get { return m_PixelSizeY; }
		}

		public ushort BitPerPixel
		{
			get { return m_BitPerPixel; }
		}

		public Img.Crop.ImageCroppingParameters Crop { get; set; } = new ImageCroppingParameters();

		public bool CanCameraCrop
		{
			get { return m_CanCameraCrop; }
		}
		public bool IsCoolerActivated
		{
			get { return m_IsCoolerActivated; }
		}

		public bool CoolerByTemperatureSelected
		{
			get { return m_CoolerByTemperatureSelected; }
			set { m_CoolerByTemperatureSelected = value; }
		}

		public bool CoolerByPowerSelected
		{
			get { return !m_CoolerByTemperatureSelected; }
			set { m_CoolerByTemperatureSelected = !value; }
		}

		public double TemperatureCCD_deg
		{
			get { return m_TemperatureCCD_deg; }
		}

		public double TemperatureAmbient_deg
		{
			get { return m_TemperatureAmbient_deg; }
		}

		public double CoolerPower
		{
			get { return m_CoolerPower; }
		}

		public double CoolerPowerSetPoint_percent { get; set; }

		public double CoolerPowerThresholdMin_percent { get; set; }

		public double CoolerPowerThresholdMax_percent { get; set; }

		public bool FlipX { get; set; }

		public bool FlipY { get; set; }

		public bool Rotate { get; set; }

		public bool CanActivateCooler
		{
			get { return m_CanActivateCooler; }
		}

		public bool CanGetCoolerPower
		{
			get { return m_CanGetCoolerPower; }
		}

		public bool CanSetCoolerPower
		{
			get { return m_CanSetCoolerPower; }
		}

		public bool CanSetCoolerTemperature
		{
			get { return m_CanSetCoolerTemperature; }
		}

		public double CoolerTemperatureSetPoint_deg { get; set; }

		public double CoolerTemperature_ThresholdMin_deg { get; set; }

		public double CoolerTemperature_ThresholdMax_deg { get; set; }

		public bool CanGetCCDTemperature
		{
			get { return m_CanGetCCDTemperature; }
		}

		public bool CanGetAmbientTemperature
		{
			get { return m_CanGetAmbientTemperature; }
		}

		public bool CanGuide
		{
			get { return m_CanGuide; }
		}

		public bool CanAbortExposure
		{
			get { return m_CanAbortExposure; }
		}

		public bool HasCustomProperties
		{
			get { return m_HasCustomProperties; }
		}
		
		public event EventHandler OnCroppingChanged;

		/// <summary>
		/// Reads fields one after another in a fixed order, advancing currentIndex by each field's
		/// size, so the sender must write them in the same order. BitConverter uses this machine's
		/// byte order. Sizes come back through ToInt16 and are cast to ushort, which keeps the
		/// 16-bit pattern: a stored 40000 reads as -25536 and casts back to 40000.
		/// </summary>
		protected override void FromBytes(byte[] p_inBytes, int p_inStartIndex)
		{
			base.FromBytes(p_inBytes, p_inStartIndex);
			int currentIndex = p_inStartIndex;

			m_CCDSizeX = (ushort)BitConverter.ToInt16(p_inBytes, currentIndex);
			currentIndex += sizeof(ushort);

			m_CCDSizeY = (ushort)BitConverter.ToInt16(p_inBytes, currentIndex);
			currentIndex += sizeof(ushort);

			m_PixelSizeX = BitConverter.ToDouble(p_inBytes, currentIndex);
			currentIndex += sizeof(double);

			m_PixelSizeY = BitConverter.ToDouble(p_inBytes, currentIndex);
			currentIndex += sizeof(double);

			m_CanCameraCrop = BitConverter.ToBoolean(p_inBytes, currentIndex);
			currentIndex += 1;

			Crop.Width = (ushort)BitConverter.ToInt16(p_inBytes, currentIndex);
			currentIndex += sizeof(ushort);

			Crop.Height = (ushort)BitConverter.ToInt16(p_inBytes, currentIndex);
			currentIndex += sizeof(ushort);

			Crop.StartX = (ushort)BitConverter.ToInt16(p_inBytes, currentIndex);
			currentIndex += sizeof(ushort);

			Crop.StartY = (ushort)BitConverter.ToInt16(p_inBytes, currentIndex);
			currentIndex += sizeof(ushort);

			m_CanActivateCooler = BitConverter.ToBoolean(p_inBytes, currentIndex);
			currentIndex += 1;

			m_CanGetCoolerPower = BitConverter.ToBoolean(p_inBytes, currentIndex);
			currentIndex += 1;

			m_CanSetCoolerPower = BitConverter.ToBoolean(p_inBytes, currentIndex);
			currentIndex += 1;

			m_CanSetCoolerTemperature = BitConverter.ToBoolean(p_inBytes, currentIndex);
			currentIndex += 1;

			m_CanGetCCDTemperature = BitConverter.ToBoolean(p_inBytes, currentIndex);
			currentIndex += 1;

			m_CanGetAmbientTemperature = BitConverter.ToBoolean(p_inBytes, currentIndex);
			currentIndex += 1;

			m_CanAbortExposure = BitConverter.ToBoolean(p_inBytes, currentIndex);
			currentIndex += 1;

			m_CanGuide = BitConverter.ToBoolean(p_inBytes, currentIndex);
			currentIndex += 1;

			this.BinningX = BitConverter.ToInt16(p_inBytes, currentIndex);
			currentIndex += sizeof(short);

			this.BinningY = BitConverter.ToInt16(p_inBytes, currentIndex);
			currentIndex += sizeof(short);

			// One byte drives both crop flags, so horizontal and vertical cropping are always
			// enabled or disabled together.
			Crop.VerticalCropEnabled = Crop.HorizontalCropEnabled = BitConverter.ToBoolean(p_inBytes, currentIndex);
			currentIndex += 1;

			FlipX = BitConverter.ToBoolean(p_inBytes, currentIndex);
			currentIndex += 1;

			FlipY = BitConverter.ToBoolean(p_inBytes, currentIndex);
			currentIndex += 1;

			Rotate = BitConverter.ToBoolean(p_inBytes, currentIndex);
			currentIndex += 8;

			CoolerPowerSetPoint_percent = BitConverter.ToDouble(p_inBytes, currentIndex);
			currentIndex += 8;

			CoolerTemperatureSetPoint_deg = BitConverter.ToDouble(p_inBytes, currentIndex);
			currentIndex += 8;

			//--- Strings ---
			this.Vendor = RallazoConvert.ToString(p_inBytes, ref currentIndex);
			this.Model = RallazoConvert.ToString(p_inBytes, ref currentIndex);
			this.SerialNumber = RallazoConvert.ToString(p_inBytes, ref currentIndex);

			this.Connected = BitConverter.ToBoolean(p_inBytes, currentIndex);
			currentIndex += 1;
		}

		/// <summary>
		/// Gives listeners of OnCroppingChanged a way to be told that the crop settings changed;
		/// nothing in this class calls it.
		/// </summary>
		public void NotifyCropingChanged()
		{
			if (OnCroppingChanged != null)
				OnCroppingChanged(this, new EventArgs());
		}

		/// <summary>
		/// The base version only records the flag and returns false; a subclass has to override
		/// this to drive real hardware.
		/// </summary>
		public virtual bool ActivateCooler(bool p_inUseTemperature)
		{
			m_IsCoolerActivated = true;
			return false;
		}

		public virtual bool DesactivateCooler()
		{
			m_IsCoolerActivated = false;
			return false;
		}

		public virtual bool IsImageReady()
		{
			return false;
		}

		public virtual bool StartExposure(double p_inExposure_ms)
		{
			return false;
		}

		public virtual void Abort()
		{
		}

		/// <summary>
		/// The default sets all three outputs to placeholders (empty image, default date, NaN
		/// duration) and reports failure.
		/// </summary>
		public virtual bool GetImage(out RallazoImageAcq p_outImage, out DateTime p_outStartDate, out double p_outExposureDuration_ms)
		{
			p_outImage = new RallazoImageAcq();
			p_outStartDate = new DateTime();
			p_outExposureDuration_ms = Double.NaN;
			return false;
		}

		public virtual void Guide(int Direction, int Duration)
		{
		}

		public virtual RallazoCameraStatus GetCurrentStatus()
		{
			return RallazoCameraStatus.NotConnected;
		}

		/// <summary>
		/// Only refreshes the cooler here, so a subclass that updates temperatures or power in
		/// RefreshCoolerStatus is refreshed through this call.
		/// </summary>
		public virtual bool Refresh()
		{
			return RefreshCoolerStatus();
		}

		public virtual bool RefreshCoolerStatus()
		{
			return false;
		}

		public virtual bool EditCustomProperty()
		{
			return false;
		}

		/// <summary>
		/// Writes Version "2", which ReadXml uses to pick the "Geometry" node and read Rotate. Base
		/// settings, geometry, crop and cooler go under the same Camera node. Any exception is
		/// logged and turned into a false return.
		/// </summary>
		public override bool WriteXml(XmlNode p_nodeParent)
		{
			try
			{
				XmlNode cameraNode = RallazoXmlTools.FindNode(p_nodeParent, "Camera", true);
				RallazoXmlTools.SetAttribute(cameraNode, "Version", "2", true);

				base.WriteXml(cameraNode);

				XmlNode geometryNode = RallazoXmlTools.FindNode(cameraNode, "Geometry", true);
				RallazoXmlTools.SetAttribute(geometryNode, "HorizontalFlip", FlipX.ToString(), true);
				RallazoXmlTools.SetAttribute(geometryNode, "VerticalFlip", FlipY.ToString(), true);
				RallazoXmlTools.SetAttribute(geometryNode, "Rotate", Rotate.ToString(), true);
				Crop.WriteXml(cameraNode);

				XmlNode coolerNode = RallazoXmlTools.FindNode(cameraNode, "Cooler", true);
				RallazoXmlTools.SetAttribute(coolerNode, "Activated", IsCoolerActivated.ToString(), true);
				RallazoXmlTools.SetAttribute(coolerNode, "IsByTempSelected", CoolerByTemperatureSelected.ToString(), true);
				RallazoXmlTools.SetAttribute(coolerNode, "TemperatureSetPoint", CoolerTemperatureSetPoint_deg.ToString(), true);
				RallazoXmlTools.SetAttribute(coolerNode, "PowerSetPoint", CoolerPowerSetPoint_percent.ToString(), true);

				return true;
			}
			catch (Exception exc)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.Camera_Save_error, exc.Message));
			}

			return false;
		}

		/// <summary>
		/// Returns false at once when there is no Camera node. Otherwise each section is read on
		/// its own: a missing or bad section sets success to false, but values already read stay
		/// applied.
		/// </summary>
		public override bool ReadXml(XmlNode p_nodeParent)
		{
			bool success = true;

			try
			{
				XmlNode cameraNode = RallazoXmlTools.FindNode(p_nodeParent, "Camera", false);

				if (cameraNode == null)
				{
					return false;
				}

				// Starts at 0, so a node without a readable Version attribute is expected to be
				// read as an old version-1 layout.
				int cameraVersion = 0;
				RallazoXmlTools.ReadAttribute(cameraNode, "Version", out cameraVersion);

				if (!base.ReadXml(cameraNode))
				{
					success = false;
				}

				// Version 1 stored the flip attributes under "Flip" and had no Rotate; version 2
				// and later use "Geometry".
				XmlNode geometryNode = RallazoXmlTools.FindNode(cameraNode, (cameraVersion <= 1) ? "Flip" : "Geometry", false);

				if (geometryNode == null)
				{
					success = false;
				}
				else
				{
					// Rotate is reset first, so a version-1 file or a missing Rotate attribute
					// always leaves the camera unrotated.
					Rotate = false;

					bool horizontalFlipValue;
					if (RallazoXmlTools.ReadAttribute(geometryNode, "HorizontalFlip", out horizontalFlipValue))
					{
						FlipX = horizontalFlipValue;
					}

					bool verticalFlipValue;
					if (RallazoXmlTools.ReadAttribute(geometryNode, "VerticalFlip", out verticalFlipValue))
					{
						FlipY = verticalFlipValue;
					}

					bool rotateValue;
					if (cameraVersion > 1 && RallazoXmlTools.ReadAttribute(geometryNode, "Rotate", out rotateValue))
					{
						Rotate = rotateValue;
					}
				}

				if (!Crop.ReadXml(cameraNode))
				{
					success = false;
				}

				XmlNode coolerNode = RallazoXmlTools.FindNode(cameraNode, "Cooler", false);

				if (coolerNode == null)
				{
					success = false;
				}
				else
				{
					// Unknown attributes are skipped. Bad booleans mark the load as failed, while
					// an unparsable set point is ignored and keeps the current value.
					foreach (XmlAttribute attr in coolerNode.Attributes)
					{
						bool isByTempSelected;
						double temperatureSetPointValue;

						switch (attr.Name)
						{
							case "Activated":
								if (Boolean.TryParse(attr.Value, out isByTempSelected))
								{
									m_IsCoolerActivated = isByTempSelected;
								}
								else
								{
									success = false;
								}
								break;

							case "IsByTempSelected":
								if (Boolean.TryParse(attr.Value, out isByTempSelected))
								{
									CoolerByTemperatureSelected = isByTempSelected;
								}
								else
								{
									success = false;
								}
								break;

							case "TemperatureSetPoint":
								if (Double.TryParse(attr.Value, out temperatureSetPointValue))
								{
									CoolerTemperatureSetPoint_deg = temperatureSetPointValue;
								}
								break;

							case "PowerSetPoint":
								if (Double.TryParse(attr.Value, out temperatureSetPointValue))
								{
									CoolerPowerSetPoint_percent = temperatureSetPointValue;
								}
								break;
						}
					}
				}

				return success;
			}
			catch (Exception exc)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.Camera_Load_error, exc.Message));
			}

			return false;
		}

		/// <summary>
		/// Synchronous acquisition. The CCD temperature is taken from the cached value before the
		/// exposure starts, so it reflects the last refresh rather than a new reading.
		/// </summary>
		public void AcquirePicture(CameraParams p_inAcqParams, out CameraResults p_outResults)
		{
			p_outResults = new CameraResults();

			if (this.CanGetCCDTemperature)
			{
				p_outResults.Temperature_deg = this.TemperatureCCD_deg;
			}

			try
			{
				BinningX = (short)p_inAcqParams.Binning_Col;
				BinningY = (short)p_inAcqParams.Binning_Row;

				if (StartExposure(p_inAcqParams.Exposure_ms))
				{
					// When the camera can abort, the loop ends on a stop request. When it cannot,
					// StopRequest is ignored here and the loop waits until IsImageReady returns
					// true.
					while (!this.StopRequest || !this.CanAbortExposure)
					{
						if (this.IsImageReady())
							break;

						// Joining the current thread with a timeout just blocks it for 250 ms
						// between readiness checks.
						Thread.CurrentThread.Join(250);
					}

					// A stop request seen after the loop still aborts and discards the exposure,
					// even when the image had become ready.
					if (this.StopRequest)
					{
						this.Abort();
						p_outResults.Succeeded = false;
						p_outResults.Information = RallazoStrings.AcquisitionAborted;
						return;
					}

					double ExposureDuration_millisec;
					DateTime StartDate;
					RallazoImageAcq Image;

					p_outResults.Succeeded = this.GetImage(out Image, out StartDate, out ExposureDuration_millisec);

					if (p_outResults.Succeeded)
					{
						Image.m_header.SetKey("ROWORDER", "BOTTOM-UP");

						if (this.Crop.HorizontalCropEnabled)
						{
							// The header uses a 1-based column while OriginOffset stays 0-based: a
							// crop starting at StartX 0 is written as CROP_X 1.
							Image.m_header.SetKey("CROP_X", this.Crop.StartX + 1);
							Image.OriginOffset_X = this.Crop.StartX;
						}

						if (this.Crop.VerticalCropEnabled)
						{
							Image.m_header.SetKey("CROP_Y", this.Crop.StartY + 1);
							Image.OriginOffset_Y = this.Crop.StartY;
						}

						if (this.Rotate)
						{
							Image.m_header.SetKey("ROTATION", 90);
						}

						Image.m_header.SetKey("SENSOR_X", this.CCDSizeX);
						Image.m_header.SetKey("SENSOR_Y", this.CCDSizeY);

						p_outResults.dtStarted = StartDate;
						// The end time is the start time plus the reported duration: a 1500 ms
						// exposure started at 10:00:00.000 ends at 10:00:01.500.
						p_outResults.dtEnded = StartDate.AddMilliseconds(ExposureDuration_millisec);
						p_outResults.Image = Image;
					}
				}
				else
				{
					// A failed start leaves Image unset and only points the user to the log.
					p_outResults.Information = RallazoStrings.CheckLog;
				}
			}
			catch (Exception exc)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.RallazoAcquisition_AcquirePicture_Failure, exc.Message));
				p_outResults.Information = exc.Message;
			}
		}

		/// <summary>
		/// Parameters that are not CameraParams yield an empty DeviceResults without touching the
		/// camera. Only a successful acquisition is announced through AcquisitionEvent.
		/// </summary>
		public override IDeviceResults Run(IDeviceParams p_params)
		{
			CameraParams cameraParams = p_params as CameraParams;

			if (cameraParams == null)
				return new DeviceResults();

			CameraResults cameraResults;
			this.AcquirePicture(cameraParams, out cameraResults);

			//Set results
			if (cameraResults.Succeeded)
			{
				AcquisitionEvent.NotifyNewAcquiredImage(cameraResults);
			}

			return cameraResults;
		}

		//---
		protected static object m_lock = new Object();
	}

}
