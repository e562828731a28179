/*
 * Exposes a camera's settings and readings as typed properties. Most of them read or write one
 * named element of a named number or switch vector on the DeviceBase inherited from IndiDevice.
 * Getters that use the out-parameter lookup return a fixed fallback when the lookup reports
 * failure: 0 for most, 1 for the binning maxima. The temperature getter passes NaN to its lookup.
 * Several setters, and the cooler getter, swallow every exception, so a failed write is invisible
 * to the caller. StartExposure clears the abort switch, selects the light frame switch, then
 * writes the duration.
 */
using System.Xml.Linq;
using DradaBex.IProperties;

namespace DradaBex.Device
{
	public class IndiCCD : IndiDevice
	{
		public double ExposureTime
		{
			get
			{
				INumber num;
				if (DeviceBase.GetNumber("CCD_EXPOSURE", "CCD_EXPOSURE_VALUE", out num))
				{
					return num.value;
				}

				return 0;

			}
		}

		public bool CoolerStarted
		{
			get
			{
				// Any exception from the switch lookup is reported as cooler off, the same answer
				// as a missing switch.
				try
				{
					ISwitch sw;
					if (DeviceBase.GetSwitch("CCD_COOLER", "COOLER_ON", out sw))
					{
						return sw.State;
					}
					return false;
				}
				catch
				{

				}
				return false;
			}
			set
			{
				try
				{
					DeviceBase.SetSwitch("CCD_COOLER", "COOLER_ON", value);
				}
				catch
				{
				}
			}
		}

		public double CoolerPower
		{
			get
			{
				INumber num;
				// Unlike its setter, this getter has no try block, so lookup exceptions reach the
				// caller.
				if (DeviceBase.GetNumber("CCD_COOLER_POWER", "CCD_COOLER_VALUE", out num))
					return num.value;
				return 0;
			}
			set
			{
				try
				{
					DeviceBase.SetNumber("CCD_COOLER_POWER", "CCD_COOLER_VALUE", value);
				}
				catch
				{
				}
			}
		}
		public bool CanSetCoolerPower
		{
			get
			{
				if (!DeviceBase.Numbers.ContainsKey("CCD_COOLER_POWER"))
				{
					return false;
				}

				var prop = DeviceBase.Numbers["CCD_COOLER_POWER"];
				// Cooler power counts as settable for read-write or write-only permission. A
				// missing vector gives false.
				return (prop.Permission == IProperties.IPermission.IP_RW) || (prop.Permission == IPermission.IP_WO);

			}
		}

		public int BinX
		{
			get
			{
				INumber num;
				if (!DeviceBase.GetNumber("CCD_BINNING", "HOR_BIN", out num))
				{
					return 0;
				}
				// The cast truncates toward zero, so a value of 2.9 reads as bin 2.
				return (int)num.value;
			}
			set
			{
				DeviceBase.SetNumber("CCD_BINNING", "HOR_BIN", value);
			}

		}

		public int BinY
		{
			get
			{
				INumber num;
				if (!DeviceBase.GetNumber("CCD_BINNING", "VER_BIN", out num))
				{
					return 0;
				}
				return (int)num.value;
			}
			set
			{
				DeviceBase.SetNumber("CCD_BINNING", "VER_BIN", value);
			}

		}

		public int MaxBinX
		{
			get
			{
				INumber num;
				if (!DeviceBase.GetNumber("CCD_BINNING", "HOR_BIN", out num))
				{
					// The fallback is 1 rather than 0. When the vector exists, the element's max
					// is read, not its current value.
					return 1;
				}
				return (int)num.max;
			}

		}

		public int MaxBinY
		{
			get
			{
				INumber num;
				if (!DeviceBase.GetNumber("CCD_BINNING", "VER_BIN", out num))
				{
					return 1;
				}
				return (int)num.max;
			}

		}

		public int StartX
		{
			get
			{
				INumber num;
				if (!DeviceBase.GetNumber("CCD_FRAME", "X", out num))
				{
					return 0;
				}
				return (int)num.value;
			}
			set
			{
				DeviceBase.SetNumber("CCD_FRAME", "X", value);
			}
		}

		public int StartY
		{
			get
			{
				// This uses the two-argument lookup, so unlike StartX there is no failure check
				// here.
				return (int)DeviceBase.GetNumber("CCD_FRAME", "Y"); 

			}
			set
			{
				DeviceBase.SetNumber("CCD_FRAME", "Y", value);
			}
		}

		public int Width
		{
			get
			{
				return (int)DeviceBase.GetNumber("CCD_FRAME", "WIDTH"); 

			}
			set
			{
				DeviceBase.SetNumber("CCD_FRAME", "WIDTH", value);
			}
		}

		public int Height
		{
			get
			{
				return (int)DeviceBase.GetNumber("CCD_FRAME", "HEIGHT"); 
			}
			set
			{
				DeviceBase.SetNumber("CCD_FRAME", "HEIGHT", value);
			}
		}

		public int FullWidth
		{
			get
			{
				return (int)DeviceBase.GetNumber("CCD_INFO", "CCD_MAX_X"); 
			}
		}
		public int FullHeight
		{
			get
			{
				return (int)DeviceBase.GetNumber("CCD_INFO", "CCD_MAX_Y");
			}
		}

		public double ExposureStep
		{
			get
			{
				INumber num;
				if (!DeviceBase.GetNumber("CCD_EXPOSURE", "CCD_EXPOSURE_VALUE", out num))
				{
					return 0;
				}
				return num.step;
			}
		}

		/// <summary>
		/// This is a fixed constant and never consults the device.
		/// </summary>
		public double MaxADU
		{
			get
			{
				return 65535;
			}
		}

		public double PixelSizeX
		{
			get
			{
				return DeviceBase.GetNumber("CCD_INFO", "CCD_PIXEL_SIZE_X"); 

			}
		}

		public double PixelSizeY
		{
			get
			{
				return DeviceBase.GetNumber("CCD_INFO", "CCD_PIXEL_SIZE_Y"); 

			}
		}

		public double CCDTemperature
		{
			get
			{
				return DeviceBase.GetNumber("CCD_TEMPERATURE", "CCD_TEMPERATURE_VALUE", double.NaN);

			}
			set
			{
				try
				{
					// Writes are skipped unless CanSetCCDTemperature allows them. That check
					// accepts only read-write, unlike CanSetCoolerPower.
					if (CanSetCCDTemperature)
					{
						DeviceBase.SetNumber("CCD_TEMPERATURE", "CCD_TEMPERATURE_VALUE", value);
					}
				}
				catch
				{
				}

			}

		}

		public bool CanSetCCDTemperature
		{
			get
			{
				if (!DeviceBase.Numbers.ContainsKey("CCD_TEMPERATURE"))
				{
					return false;
				}

				var prop = DeviceBase.Numbers["CCD_TEMPERATURE"];
				return prop.Permission == IProperties.IPermission.IP_RW;

			}
		}





		/// <summary>
		/// The abort switch is cleared first, so an earlier Abort does not leave it set when the
		/// new duration is written. The frame type is always light here.
		/// </summary>
		public void StartExposure(double duration)
		{
			DeviceBase.SetSwitch("CCD_ABORT_EXPOSURE", "ABORT", false);
			DeviceBase.SetSwitch("CCD_FRAME_TYPE", "FRAME_LIGHT", true);
			DeviceBase.SetNumber("CCD_EXPOSURE", "CCD_EXPOSURE_VALUE", duration);
		}

		/// <summary>
		/// The switch stays on until the next StartExposure clears it.
		/// </summary>
		public void Abort()
		{
			DeviceBase.SetSwitch("CCD_ABORT_EXPOSURE", "ABORT", true);
		}

		public enum IFrameType
		{
			LIGHT,
			BIAS,
			DARK,
			FLAT
		}
	}
}
