using System;
using MilaVio.Common.Log;
using System.Runtime.InteropServices;
using uint16 = System.UInt16;



namespace MilaVio.Device.Camera.SBig.Base
{
	public class SBigDrv
	{
		public SBigDrv()
		{

		}

		/***************************************************************
		* ENVIRONMENT DEFINITIONS
		***************************************************************/

		public const uint ENV_WIN = 1;

		/***************************************************************
		* COMMANDS
		* One of these values goes in the 'command' parameter to
		* the main command dispatch function. The command value
		* determines what the input parameter block and output parameter
		* block are.
		***************************************************************/
		public enum PAR_COMMAND : int
		{
			/// <summary>
			/// The codes from CC_NULL (0) through CC_DIFF_GUIDER (53) are implicit and numbered by
			/// position. Inserting, removing or reordering a member shifts every code after it and
			/// sends the wrong command to the driver.
			/// </summary>
			CC_NULL,
			CC_START_EXPOSURE,
			CC_END_EXPOSURE,
			CC_READOUT_LINE,
			CC_DUMP_LINES,
			CC_SET_TEMPERATURE_REGULATION,
			CC_QUERY_TEMPERATURE_STATUS,
			CC_ACTIVATE_RELAY,
			CC_PULSE_OUT,
			CC_ESTABLISH_LINK,
			CC_GET_DRIVER_INFO,
			CC_GET_CCD_INFO,
			CC_QUERY_COMMAND_STATUS,
			CC_MISCELLANEOUS_CONTROL,
			CC_READ_SUBTRACT_LINE,
			CC_UPDATE_CLOCK,
			CC_READ_OFFSET,
			CC_OPEN_DRIVER,
			CC_CLOSE_DRIVER,
			CC_TX_SERIAL_BYTES,
			CC_GET_SERIAL_STATUS,
			CC_AO_TIP_TILT,
			CC_AO_SET_FOCUS,
			CC_AO_DELAY,
			CC_GET_TURBO_STATUS,
			CC_END_READOUT,
			CC_GET_US_TIMER,
			CC_OPEN_DEVICE,
			CC_CLOSE_DEVICE,
			CC_SET_IRQL,
			CC_GET_IRQL,
			CC_GET_LINE,
			CC_GET_LINK_STATUS,
			CC_GET_DRIVER_HANDLE,
			CC_SET_DRIVER_HANDLE,
			CC_START_READOUT,
			CC_GET_ERROR_STRING,
			CC_SET_DRIVER_CONTROL,
			CC_GET_DRIVER_CONTROL,
			CC_USB_AD_CONTROL,
			CC_QUERY_USB,
			CC_GET_PENTIUM_CYCLE_COUNT,
			CC_RW_USB_I2C,
			CC_CFW,
			CC_BIT_IO,
			CC_USER_EEPROM,
			CC_AO_CENTER,
			CC_BTDI_SETUP,
			CC_MOTOR_FOCUS,
			CC_QUERY_ETHERNET,
			CC_START_EXPOSURE2,
			CC_SET_TEMPERATURE_REGULATION2,
			CC_READ_OFFSET2,
			CC_DIFF_GUIDER,
			/// <summary>
			/// Explicit numbering starts again here, so 54 to 89 have no member. New implicit
			/// members added after CC_DIFF_GUIDER would take 54 and onwards.
			/// </summary>
			CC_SEND_BLOCK = 90,
			CC_SEND_BYTE = 91,
			CC_GET_BYTE = 92,
			CC_SEND_AD = 93,
			CC_GET_AD = 94,
			CC_CLOCK_AD = 95,
			CC_SYSTEM_TEST = 96,
			CC_GET_DRIVER_OPTIONS = 97,
			CC_SET_DRIVER_OPTIONS = 98,
			CC_FIRMWARE = 99,
			CC_BULK_IO = 100,
			CC_LAST_COMMAND = 101
		}
		public const uint TARGET = 1;

		/***************************************************************
		* PORTS (include file)
		***************************************************************/
		public const int CE_ERROR_BASE = 1;

		/***************************************************************
		* ERRORS
		* Values returned by the driver for each command.
		***************************************************************/
		public enum PAR_ERROR : int
		{
			/// <summary>
			/// Codes are numbered by position from 0 and must keep the driver's order. Request
			/// relies on CE_NO_ERROR being 0.
			/// </summary>
			CE_NO_ERROR,
			CE_CAMERA_NOT_FOUND,
			CE_EXPOSURE_IN_PROGRESS,
			CE_NO_EXPOSURE_IN_PROGRESS,
			CE_UNKNOWN_COMMAND,
			CE_BAD_CAMERA_COMMAND,
			CE_BAD_PARAMETER,
			CE_TX_TIMEOUT,
			CE_RX_TIMEOUT,
			CE_NAK_RECEIVED,
			CE_CAN_RECEIVED,
			CE_UNKNOWN_RESPONSE,
			CE_BAD_LENGTH,
			CE_AD_TIMEOUT,
			CE_KBD_ESC,
			CE_CHECKSUM_ERROR,
			CE_EEPROM_ERROR,
			CE_SHUTTER_ERROR,
			CE_UNKNOWN_CAMERA,
			CE_DRIVER_NOT_FOUND,
			CE_DRIVER_NOT_OPEN,
			CE_DRIVER_NOT_CLOSED,
			CE_SHARE_ERROR,
			CE_TCE_NOT_FOUND,
			CE_AO_ERROR,
			CE_ECP_ERROR,
			CE_MEMORY_ERROR,
			CE_DEVICE_NOT_FOUND,
			CE_DEVICE_NOT_OPEN,
			CE_DEVICE_NOT_CLOSED,
			CE_DEVICE_NOT_IMPLEMENTED,
			CE_DEVICE_DISABLED,
			CE_OS_ERROR,
			CE_SOCK_ERROR,
			CE_SERVER_NOT_FOUND,
			CE_CFW_ERROR,
			CE_MF_ERROR,
			CE_FIRMWARE_ERROR,
			CE_DIFF_GUIDER_ERROR,
			CE_NEXT_ERROR
		}

		/***************************************************************
		* API FUNCTION CALLS
		* This is the entry point to the diver DLL and the prototype
		* byt which the DLL functions are prototyped.
		***************************************************************/
		[DllImport("sbigudrv.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		public extern static short SBIGUnivDrvCommand(short command, IntPtr refFlags, IntPtr refResults);

		/// <summary>
		/// Sends one command to the driver and returns its result code. refFlags and refResults
		/// must point to unmanaged blocks whose layout matches the parameter and result structs for
		/// that command, and they must stay valid until the call returns. Any code other than
		/// CE_NO_ERROR is logged at Expert level and then handed back unchanged, so the caller
		/// still has to check it.
		/// </summary>
		public static PAR_ERROR Request(short command, IntPtr refFlags, IntPtr refResults)
		{
			// The driver returns a short, and it is cast straight to PAR_ERROR. A value outside
			// the enum is kept as its number and is logged as that number instead of a name.
			PAR_ERROR rt = (PAR_ERROR)(SBIGUnivDrvCommand(command, refFlags, refResults));

			// CE_NO_ERROR is 0, so only a zero result skips the log line.
			if (rt != PAR_ERROR.CE_NO_ERROR)
			{
				// The command is cast back to PAR_COMMAND only to get a readable name. A code not
				// in the enum prints as its bare number.
				RallazoLogger.LogInfo("Err command: " + (PAR_COMMAND)command + " res=" + rt.ToString(), LogLevel.Expert);
            }

			return rt;
        }

		/////////////////////////////////////////////////////////////////////////
		// Common camera values and definitions. Some of these values and commands
		// may not be relevant to all camera models.
		/////////////////////////////////////////////////////////////////////////

		/***************************************************************
		* HOST CONTROLLER / CAMERA PARAMETERS
		* These are the flags that can be passed as ORed-together flags
		* in the parameter block that set, clear or maintain parameters
		***************************************************************/
		public const uint FALSE = 0; // for convenience
		public const uint TRUE = 1;


		// Start exposure command flags
		public const uint REGULATION_FROZEN_MASK = 0x8000;
		/// <summary>
		/// Several flags share 0x8000. Which meaning applies depends on the command or the status
		/// field the bit is read from, so the bit cannot be decoded without that context.
		/// </summary>
		public const uint CS_PULSE_IN_ACTIVE = 0x8000;  // Used in CS_INTEGRATING & CS_INTEGRATION_COMPLETE
		public const uint CS_WAITING_FOR_TRIGGER = 0x8000; // Used in CS_INTEGRATING & CS_INTEGRATION_COMPLETE
		public const uint END_SKIP_DELAY = 0x8000;
		public const uint START_SKIP_VDD = 0x8000;
		public const uint START_MOTOR_ALWAYS_ON = 0x4000;
		public const uint ABORT_DONT_END = 0x2000;

		// 22 bit exposure time value is multiplied by this value which is defined
		// to support timing 64 seconds with a precision of 0.01 ms.
		public const uint EXP_WAIT_FOR_TRIGGER_IN = 0x80000000;
		/// <summary>
		/// These flags live in the top bits of the exposureTime word and are ORed with the time.
		/// For example, 500 hundredths (5 s) with fast readout gives 0x08000000 | 500 = 0x080001F4.
		/// </summary>
		public const uint EXP_SEND_TRIGGER_OUT = 0x40000000;
		public const uint EXP_LIGHT_CLEAR = 0x20000000; // only in non-advanced mode
		public const uint EXP_MS_EXPOSURE = 0x10000000; // use ms timing
		public const uint EXP_FAST_READOUT = 0x08000000; // reduce readout delay where relevant
		/// <summary>
		/// This mask keeps the low 24 bits of exposureTime. The flag bits above it, from 0x08000000
		/// up, fall outside the mask.
		/// </summary>
		public const uint EXP_TIME_MASK = 0x0ffffff;

		// Type of CCD in the camera - i.e. full frame, frame transfer, 
		// or with interline capabilities.
		public const uint CB_CCD_TYPE_MASK = 0x01;
		/// <summary>
		/// Each CB_* capability is a single bit. Test it by ANDing the capability word with its
		/// *_MASK and comparing the result with the *_YES or *_NO value.
		/// </summary>
		public const uint CB_CCD_TYPE_FULL_FRAME = 0x00;
		public const uint CB_CCD_TYPE_FRAME_TRANSFER = 0x01;

		// Set and reported by all cameras
		public const uint CB_CCD_ESHUTTER_MASK = 0x02;
		public const uint CB_CCD_ESHUTTER_NO = 0x00;
		public const uint CB_CCD_ESHUTTER_YES = 0x02;

		// Set and reported by ST-6/7 cameras
		public const uint CB_CCD_EXT_TRACKER_MASK = 0x04;
		public const uint CB_CCD_EXT_TRACKER_NO = 0x00;
		public const uint CB_CCD_EXT_TRACKER_YES = 0x04;

		// TDI CCD support
		public const uint CB_CCD_BTDI_MASK = 0x08;
		public const uint CB_CCD_BTDI_NO = 0x00;
		public const uint CB_CCD_BTDI_YES = 0x08;

		// Adaptive optics supported by the camera
		public const uint CB_AO8_MASK = 0x10;
		public const uint CB_AO8_NO = 0x00;
		public const uint CB_AO8_YES = 0x10;

		// Frame buffer memory supported by the camera
		public const uint CB_FRAME_BUFFER_MASK = 0x20;
		public const uint CB_FRAME_BUFFER_NO = 0x00;
		public const uint CB_FRAME_BUFFER_YES = 0x20;

		// External tracking camera supports only EXP_STARTEXP2 as an exp start command
		public const uint CB_REQUIRES_STARTEXP2_MASK = 0x40;
		public const uint CB_REQUIRES_STARTEXP2_NO = 0x00;
		public const uint CB_REQUIRES_STARTEXP2_YES = 0x40;

		///////////////////////////////////////////////////////////////////////////
		// Minimum exposure time supported by each camera type
		///////////////////////////////////////////////////////////////////////////
		public const uint MIN_ST7_EXPOSURE = 12;
		public const uint MIN_ST402_EXPOSURE = 4;
		public const uint MIN_ST3200_EXPOSURE = 9;
		public const uint MIN_STF8300_EXPOSURE = 9;
		public const uint MIN_STX_EXPOSURE = 12;
		public const uint MIN_STU_EXPOSURE = 1;
		public const uint MIN_STT_EXPOSURE = 12;

		///////////////////////////////////////////////////////////////////////////
		// PARAMETER BLOCKS (PAR = Parameter Block)
		///////////////////////////////////////////////////////////////////////////

		/***************************************************************
		* CC_ACTIVATE_RELAY
		* Pulses the 4 pin header for the specified durations.
		* If 0 is specified for any direction, the corresponding signal
		* will not be asserted.
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct ActivateRelayParams
		{
			/// <summary>
			/// With Pack = 8 the four ushort fields still sit back to back, making an 8-byte block
			/// with no padding.
			/// </summary>
			public uint16 tXPlus;			// Time to pulse the X+ signal, 0 - 255 hundredths of a second
			public uint16 tXMinus;			// Time to pulse the X- signal, 0 - 255 hundredths of a second
			public uint16 tYPlus;			// Time to pulse the Y+ signal, 0 - 255 hundredths of a second
			public uint16 tYMinus;			// Time to pulse the Y- signal, 0 - 255 hundredths of a second
		}

		/***************************************************************
		* CC_MISCELLANEOUS_CONTROL
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct MiscellaneousControlParams
		{
			/// <summary>
			/// Each field holds the numeric value of an enum member, narrowed to ushort.
			/// </summary>
			public uint16 fanEnable;		// Turns the fan on/off. Use *_FAN_STATE enum
			public uint16 shutterCommand;	// Use *_SHUTTER_COMMAND enum
			public uint16 ledState;			// Use *_LED_STATE enum
		}

		/***************************************************************
		* fanEnable types
		***************************************************************/
		public enum FAN_STATE
		{
			FS_OFF,
			FS_ON, // full on
			FS_AUTOCONTROL, // turn it on and off to maintaining temperature spec
		}

		public enum SHUTTER_COMMAND
		{
			SC_LEAVE_SHUTTER,
			SC_OPEN_SHUTTER,
			SC_CLOSE_SHUTTER,
			SC_INITIALIZE_SHUTTER,
			SC_OPEN_EXT_SHUTTER,
			SC_CLOSE_EXT_SHUTTER
		}
		public enum LED_STATE
		{
			LED_OFF,
			LED_ON,
			LED_BLINK_LOW,
			LED_BLINK_HIGH,
		}

		/***************************************************************
		* CC_SET_TEMPERATURE_REGULATION
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct SetTemperatureRegulationParams
		{
			public uint16 regulation;		// Use *_TEMPERATURE_REGULATION enum
			/// <summary>
			/// Example: ccdSetpoint 1000 gives 1000*165/4096 - 40 = 0.28 °C. The full ushort range
			/// is not meaningful, since 4096 already maps to 125 °C.
			/// </summary>
			public uint16 ccdSetpoint;		// Degrees C = ((ccdSetpoint*165.0)/4096.0) - 40.0  
		}

		public enum TEMPERATURE_REGULATION
		{
			REGULATION_OFF,	// Turns regulation off
			REGULATION_ON,	// Enables regulation
			REGULATION_OVERRIDE, // ?? for camera debug use only
			REGULATION_FREEZE, // freezes the CCD temperature at current temperature
			REGULATION_UNFREEZE, // unfreezes the CCD temperature,
			REGULATION_ENABLE_AUTOFREEZE, // autofreeze at the last exposure's CCD temperature
			REGULATION_DISABLE_AUTOFREEZE, // disable autofreeze
		}

		/***************************************************************
		* CC_SET_TEMPERATURE_REGULATION2
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct SetTemperatureRegulationParams2
		{
			public uint16 regulation;		// Use *_TEMPERATURE_REGULATION enum
			/// <summary>
			/// With sequential layout and Pack = 8, the double is aligned to offset 8. That leaves
			/// 6 padding bytes after regulation and makes the block 16 bytes long.
			/// </summary>
			public Double ccdSetpoint;		// Degrees C
		}

		/***************************************************************
		* CC_SYSTEM_TEST
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct SystemTestParams
		{
			/// <summary>
			/// Five ushorts placed back to back with no padding.
			/// </summary>
			public uint16 testClocks;		// See flag definitions for values
			public uint16 testMotor;		// See flag definitions for values
			public uint16 test5800;			// See flag definitions for values
			public uint16 stlAlign;			// Nonzero for STL cameras
			public uint16 motorAlwaysOn;	// See flag definitions for values, Requires v5.55 or later
		}

		/***************************************************************
		* CC_START_EXPOSURE
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct StartExposureParams
		{
			/// <summary>
			/// exposureTime is a uint, so 2 padding bytes follow ccd and it starts at offset 4.
			/// Field order and types must stay exactly as they are, or the driver reads shifted
			/// values.
			/// </summary>
			public uint16 ccd;
			/// <summary>
			/// This value may also carry EXP_* flag bits above EXP_TIME_MASK.
			/// </summary>
			public uint exposureTime;  	// in hundredths of a second
			public uint16 abgState;		// Use *ABG_STATE* enum
			public uint16 openShutter;	// Use SC_OPEN_SHUTTER or SC_CLOSE_SHUTTER.
		}

		/***************************************************************
		* 'ccd' values
		***************************************************************/
		public enum CCD_REQUEST
		{
			/// <summary>
			/// The value goes into the ushort ccd field of the exposure and readout blocks.
			/// </summary>
			CCD_IMAGING,
			CCD_TRACKING,
			CCD_EXT_TRACKING
		}

		/***************************************************************
		* 'abgState' values
		* Not all cameras support the full range of ABG_STATE***** types.
		***************************************************************/
		public enum ABG_STATE7
		{
			ABG_LOW7,		// A/B/G = each level is determined by its state
			ABG_CLK_LOW7,	// A/B toggling at well-defined 100Hz frequencies and G is Low
			ABG_CLK_MED7,	// A/B toggling at well-defined 900Hz frequencies and G is Low
			ABG_CLK_HI7		// A/B toggling at well-defined 1500Hz frequencies and G is Low
		}

		/***************************************************************
		* CC_START_EXPOSURE2 - advanced exposure
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct StartExposureParams2
		{
			/// <summary>
			/// The layout is the same as StartExposureParams up to openShutter, followed by the
			/// readout mode and the window. The uint at offset 4 again forces 2 padding bytes after
			/// ccd.
			/// </summary>
			public uint16 ccd; // Use CCD_* enum
			public uint exposureTime; //in hundredths of a second
			public uint16 abgState; // Use ABG_* enum.
			public uint16 openShutter; // Use SC_OPEN_SHUTTER or SC_CLOSE_SHUTTER
			public uint16 readoutMode; // Use RM_* enum
			public uint16 top; // in binned pixels; ignored in timing, etc.
			public uint16 left; // in pixels; ignored in timing, etc.
			public uint16 height; // in binned pixels; ignored in timing
			public uint16 width; // in pixels; ignored in timing
		}

		/***************************************************************
		* CC_QUERY_COMMAND_STATUS
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct QueryCommandStatusParams
		{
			public uint16 command;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct QueryCommandStatusResults
		{
			/// <summary>
			/// The low values match PAR_COMMAND_STATUS, but high bits such as 0x8000 can be set at
			/// the same time. Mask them off before comparing with the enum.
			/// </summary>
			public uint16 status;
		}

		public enum PAR_COMMAND_STATUS
		{
			/// <summary>
			/// In the driver's status word these values can be combined with the flag bits listed
			/// below, so an equality test against a member only works after masking.
			/// </summary>
			CS_IDLE,				// Camera is not currently integrating
			CS_IN_PROGRESS,			// EXP_START_READOUT command is still in progress
			CS_INTEGRATING,			// Camera is in the integrating state
			CS_INTEGRATION_COMPLETE	// Integration has finished
							// Subsequent bits are only used in CS_INTEGRATING and CS_INTEGRATION_COMPLETION
							//	CS_PULSE_IN_ACTIVE
							//	CS_WAITING_FOR_TRIGGER
							// CS_REGULATION_FROZEN_MASK
		}

		/***************************************************************
		* CC_END_EXPOSURE
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct EndExposureParams
		{
			/// <summary>
			/// This field has the enum type, not ushort, so it marshals as a 4-byte int. The block
			/// is therefore 4 bytes, unlike the ushort ccd fields elsewhere.
			/// </summary>
			public CCD_REQUEST ccd;
		}

		/***************************************************************
		* CC_READOUT_LINE - not supported as of 5.01 and later drivers
		* CC_DUMP_LINES - not supported as of 5.01 and later drivers
		***************************************************************/

		/***************************************************************
		* CC_START_READOUT
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct StartReadoutParams
		{
			public uint16 ccd;
			public uint16 readoutMode;
			/// <summary>
			/// The window is given in binned pixels, so it depends on readoutMode.
			/// </summary>
			public uint16 top;				// Image area coordinates in binned pixels
			public uint16 left;
			public uint16 height;
			public uint16 width;
		}

		public enum READOUT_BINNING_MODE
		{
			/// <summary>
			/// Members are numbered by position from 0, and readoutMode fields carry these numbers.
			/// </summary>
			RM_1X1,
			RM_2X2,
			RM_3X3,
			RM_NX1,
			RM_NX2,
			RM_NX3,
			RM_1X1_VOFFCHIP,
			RM_2X2_VOFFCHIP,
			RM_3X3_VOFFCHIP,
			RM_9X9,
		}

		/***************************************************************
		* CC_END_READOUT
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct EndReadoutParams
		{
			/// <summary>
			/// Like EndExposureParams, this is a 4-byte enum field, not a ushort.
			/// </summary>
			public CCD_REQUEST ccd;
		}

		/***************************************************************
		* CC_READ_SUBTRACT_LINE
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct ReadoutLineParams
		{
			public uint16 ccd;
			public uint16 readoutMode;
			public uint16 pixelStart;		// X - position
			public uint16 pixelLength;		// Number of super-pixels to be read out
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct ReadoutLineResults
		{
			public uint16 dest; // Not currently used. Will eventually specify the video memory buffer
		}

		/***************************************************************
		* CC_DUMP_LINES
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct DumpLinesParams
		{
			public uint16 ccd;
			public uint16 readoutMode;
			public uint16 lineLength;		// Number of super-pixels to be dumped
		}

		/***************************************************************
		* CC_CLOCK_AD
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct ClockADParams
		{
			public uint16 ccd;
			public uint16 readoutMode;
			public uint16 pixelStart;
			public uint16 pixelLength;
		}

		/***************************************************************
		* CC_READ_OFFSET
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct ReadOffsetParams
		{
			public uint16 ccd;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct ReadOffsetResults
		{
			public uint16 offset;
		}

		/***************************************************************
		* CC_READ_OFFSET2
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct ReadOffsetResults2
		{
			public uint16 offset;
			/// <summary>
			/// The double is aligned to offset 8, so 6 padding bytes follow offset.
			/// </summary>
			public Double rms;
		}

		/***************************************************************
		* CC_GET_DRIVER_INFO
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetDriverInfoParams
		{
			public uint16 request;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetDriverInfoResults0
		{
			public uint16 version;

			/// <summary>
			/// Because the struct has no explicit CharSet, char fields marshal as one-byte ANSI
			/// characters. The array is a fixed 64-byte inline buffer, and a managed array given
			/// for it must hold exactly 64 elements.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
			public char[] name;	//PAR_MAXNAME
			/// <summary>
			/// This field follows the 64-byte name, at offset 66.
			/// </summary>
			public uint16 maxRequest;
		}

		/***************************************************************
		* CC_GET_DRIVER_HANDLE
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetDriverHandleResults
		{
			public Int16 handle;
		}

		/***************************************************************
		* CC_SET_DRIVER_HANDLE
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 2)]
		public struct SetDriverHandleParams
		{
			/// <summary>
			/// Pack = 2 here, while the other blocks use 8. A single Int16 has the same 2-byte
			/// layout either way.
			/// </summary>
			public Int16 handle;
		}

		/***************************************************************
		* CC_GET_CCD_INFO
		***************************************************************/
		public struct GetCCDInfoParams
		{
			/// <summary>
			/// This struct has no StructLayout attribute. C# structs default to sequential layout,
			/// so it still marshals as a single ushort.
			/// </summary>
			public uint16 request;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct READOUT_INFO
		{
			public uint16 mode;
			public uint16 width;
			public uint16 height;
			public uint16 gain;
			public uint pixel_width;
			public uint pixel_height;
		}
		/// <summary>
		/// This struct is 16 bytes: four ushorts followed by two uints. GetCCDInfoResults0 embeds
		/// 20 of these inline.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct ReadoutInfo
		{
			public uint16 mode;
			public uint16 width;
			public uint16 height;
			public uint16 gain;
			public uint pixelWidth;
			public uint pixelHeight;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetCCDInfoResults0
		{
			public uint16 firmwareVersion;
			public uint16 cameraType;
			/// <summary>
			/// The name is 64 one-byte characters inline, so readoutModes lands at offset 68.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
			public char[] name;
			public uint16 readoutModes;
			/// <summary>
			/// This is a fixed inline array of 20 entries. The driver writes into memory of this
			/// full size whatever the number of modes reported.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			public ReadoutInfo[] readoutInfo;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetCCDInfoResults2
		{
			public uint16 badColumns;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public uint16[] columns;
			public uint16 imagingABG;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
			public char[] serialNumber; // 10 chars plus terminator
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetCCDInfoResults3
		{
			public uint16 adSize;
			public uint16 filterType;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetCCDInfoResults4
		{
			/// <summary>
			/// Test these bits against the CB_* masks defined above.
			/// </summary>
			public uint16 capabilitiesBits;
			public uint16 dumpExtra;
		}

		public enum AD_SIZE
		{
			AD_UNKNOWN,
			AD_12_BITS,
			AD_16_BITS
		}

		public enum CCD_INFO_REQUEST
		{
			CCD_INFO_IMAGING,
			CCD_INFO_TRACKING,
			CCD_INFO_EXTENDED,
			CCD_INFO_EXTENDED_5C,
			CCD_INFO_EXTENDED2_IMAGING,
			CCD_INFO_EXTENDED2_TRACKING
		}
		/***************************************************************
		* CC_GET_DRIVER_CONTROL
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetDriverControlParams
		{
			public uint16 controlParameter;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetDriverControlResults
		{
			/// <summary>
			/// Values are uint, so the TRUE and FALSE constants (1 and 0) fit here directly.
			/// </summary>
			public uint controlValue;
		}

		/***************************************************************
		* CC_SET_DRIVER_CONTROL
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct SetDriverControlParams
		{
			public uint16 controlParameter;	// Specifies which parameter is to be set
			/// <summary>
			/// The uint is aligned to offset 4 after the ushort, which leaves 2 padding bytes.
			/// </summary>
			public uint controlValue;			// Specifies the new value of the parameter 
		}

		public enum DRIVER_CONTROL_PARAM
		{
			DCP_USB_FIFO_ENABLE, 			// Values: TRUE, FALSE, Default: FALSE
													// Note: Action does not occur until next *EstablishLink command
			DCP_CALL_JOURNAL_ENABLE, 	// Values: TRUE, FALSE, Default: FALSE
			DCP_IVTOH_RATIO,				// Default: 20
			DCP_USB_FIFO_SIZE,				// Default: 256K
			DCP_USB_DRIVER, 					// Microsoft USB driver: TRUE, FALSE, Default: FALSE
													// Note: Action does not occur until next *EstablishLink command
			DCP_KAI_RELGAIN,				// TRUE = scales camera requested gain by 1.25
													//  for Kodak 6303E/KAF-0402ME2 only, FALSE otherwise
			DCP_USB_PIXEL_DL_ENABLE,	// TRUE = Download pixel data by USB else by parallel cable
			DCP_HIGH_THROUGHPUT,		//  TRUE = Enable high throughput mode - this new with version 5.48
			DCP_VDD_OPTIMIZED,			//  TRUE = Enable optimized setting of Vdd during integration - this is new with version 5.48
			DCP_AUTO_AD_GAIN,			//  TRUE = Enable automatic scaling of the A/D converter gain when
										//	       the overscan is increased - this is new with version 5.56
			DCP_NO_HCLKS_FOR_INTEGRATION, // TRUE = Do not clock the horizontal clocks during integration. Default is FALSE = 0.
			DCP_TDI_MODE_ENABLE, 		// (Set only) TRUE = Set up USB camera for TDI demo, FALSE = USB camera normal operation
			DCP_VERT_FLUSH_CONTROL_ENABLE, // TRUE = Enable advanced vertical flush control
			DCP_ETHERNET_PIPELINE_ENABLE, // TRUE = Enable pipelining ethernet reads for better throughput
			DCP_FAST_LINK, 				// TRUE = Enable fast link mode - ultra high throughput & No Abort Support
			/// <summary>
			/// Example: 10 extra rows and 20 extra columns pack as (20 &lt;&lt; 16) | 10 =
			/// 0x0014000A.
			/// </summary>
			DCP_OVERSCAN_ROWSCOLS,		// USHORT LSB = Additional overscan rows, USHORT MSB = Additional overscan columns
										// These values are automatically clamped to 128x128 - 3 (pre, post, and video).
			DCP_PIXEL_PIPELINE_ENABLE,	// TRUE = pipeline pixel data read/writes for better throughput
			DCP_LAST
		}

		/***************************************************************
		* CC_QUERY_TEMPERATURE_STATUS
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct QueryTemperatureStatusParams
		{
			public uint16 request;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct QueryTemperatureStatusResults
		{
			public uint16 enabled;
			public uint16 ccdSetpoint;		// Degrees C = ((ccdSetpoint*165.0)/4096.0) - 40.0  
			public uint16 power;
			public uint16 ccdThermistor;
			public uint16 ambientThermistor;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct QueryTemperatureStatusResults2
		{
			public uint16 coolingEnabled;
			public uint16 fanEnabled;
			/// <summary>
			/// The doubles start at offset 8, after the two ushorts and 4 padding bytes, and the
			/// block is 104 bytes long.
			/// </summary>
			public Double ccdSetpoint;
			public Double imagingCCDTemperature;
			public Double trackingCCDTemperature;
			public Double externalTrackingCCDTemperature;
			public Double ambientTemperature;
			public Double imagingCCDPower;
			public Double trackingCCDPower;
			public Double externalTrackingCCDPower;
			public Double heatsinkTemperature;
			public Double fanPower;
			public Double fanSpeed;
			public Double trackingCCDSetpoint;	// Valid in version 5.70 or later
		}

		public enum QUERY_TEMP_STATUS_REQUEST
		{
			TEMP_STATUS_STANDARD,
			TEMP_STATUS_ADVANCED,
			TEMP_STATUS_ADVANCED2
		}

		/***************************************************************
		* CC_PULSE_OUT
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct PulseOutParams
		{
			/// <summary>
			/// The fields are declared ushort, but only the ranges noted here are given for them.
			/// </summary>
			public uint16 numberPulses;		// 0 - 127
			public uint16 pulseWidth; 		// 0 - 64k (count in microsecond units)
			public uint16 pulsePeriod;		// 0 - 64k (count in microsecond units)
		}

		/***************************************************************
		* CC_TX_SERIAL_BYTES
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct TXSerialBytesParams
		{
			/// <summary>
			/// dataLength gives how many of the 256 inline bytes are used. The data array must
			/// still have exactly 256 elements for marshalling.
			/// </summary>
			public uint16 dataLength;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
			public byte[] data; // no more than 256 bytes can be sent at a time
		}
		/// <summary>
		/// This struct has no StructLayout attribute, so the default sequential layout applies.
		/// </summary>
		public struct TXSerialBytesResults
		{
			public uint16 bytesSent;
		}

		/***************************************************************
		* CC_GET_SERIAL_STATUS
		***************************************************************/
		public struct GetSerialStatusResults
		{
			public uint16 clearToCOM; // !0 if clear to COM, 0 not clear to send
		}


		/***************************************************************
		* CC_AO_TIP_TILT
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct AOTipTiltParams
		{
			public uint16 xDeflection;
			public uint16 yDeflection;
		}

		/***************************************************************
		* CC_GET_TURBO_STATUS
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetTurboStatusResults
		{
			public uint16 turboDetected;
		}

		/***************************************************************
		* CC_GET_US_TIMER
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetUSTimerResults
		{
			public uint count;
		}

		/***************************************************************
		* CC_OPEN_DEVICE
		* Must be done prior to the CC_ESTABLISH_LINK call
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct OpenDeviceParams
		{
			public uint16 deviceType;		// See enum below
			public uint16 lptBaseAddress; 	// Use only for parallel port devices
			/// <summary>
			/// The uint is placed at offset 4, directly after the two ushorts, with no padding.
			/// </summary>
			public uint ipAddress;			// used for ethernet cameras, use htonl() network order
		}

		public enum SBIG_DEVICE_TYPE
		{
			DEV_NONE,
			DEV_LPT1,
			DEV_LPT2,
			DEV_LPT3
			// Select USB_DEVICE_0 if only one SBIG USB device will be attached
			// to the host computer
			, DEV_USB = 0x7f00
			, DEV_ETH = 0x7f01,
			DEV_USB1 = 0x7f02
			, DEV_USB2 = 0x7F03
			, DEV_USB3 = 0x7f04
			, DEV_USB4 = 0x7f05
		}

		/***************************************************************
		* CC_CLOSE_DEVICE
		* Must be called after *SetDriverHandle* and *CloseDriver*
		* when a driver interface is not going to be used
		***************************************************************/

		/***************************************************************
		* CC_SET_IRQL
		* only used for LPT1/LPT2 connected cameras.
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct SetIRQLParams
		{
			public uint16 level;
		}

		/***************************************************************
		* CC_GET_IRQL
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetIRQLResults
		{
			public uint16 level;
		}

		/***************************************************************
		* CC_GET_LINK_STATUS
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetLinkStatusResults
		{
			public uint16 linkEstablished;
			public uint16 baseAddress;
			public uint16 cameraType;
			/// <summary>
			/// comTotal is aligned to offset 8, which leaves 2 padding bytes after cameraType.
			/// </summary>
			public uint comTotal; // only used for debugging, not intended as a user statistic
			public uint comFailed; // only used for debugging, not intended as a user statistic
		}

		/***************************************************************
		* CC_GET_ERROR_STRING
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetErrorStringParams
		{
			public uint16 errorNo;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetErrorStringResults
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
			public char[] errorString;	// MAXERRORSTRINGLEN
		}

		/***************************************************************
		* CC_USB_AD_CONTROL
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct USBADControlParams
		{
			/// <summary>
			/// data is signed and only matters when writing.
			/// </summary>
			public uint16 command;	// Use USB_AD_CONTROL_COMMAND enum
			public Int16 data;		// irrelevant when reading
		}

		public enum USB_AD_CONTROL_COMMAND
		{
			USB_AD_IMAGING_GAIN,
			USB_AD_IMAGING_OFFSET,
			USB_AD_TRACKING_GAIN,
			USB_AD_TRACKING_OFFSET,
			USB_AD_EXTTRACKING_GAIN,
			USB_AD_EXTTRACKING_OFFSET,
			USB_AD_IMAGING2_GAIN,
			USB_AD_IMAGING2_OFFSET
		}

		/***************************************************************
		* CC_QUERY_USB
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct QueryUSBResults
		{
			public uint16 camerasFound;

			/// <summary>
			/// This is a fixed array of 8 inline entries. camerasFound says how many the driver
			/// reports; each entry's cameraFound flag marks whether that entry holds data.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] //MAX_USB_CAMERAS 
			public QUERY_USB_INFO[] usbInfo;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct QUERY_USB_INFO
		{
			public uint16 cameraFound; //! 0 if above information is not valid
			public uint16 cameraType; //Use this value as part of EstablishLink request
			/// <summary>
			/// With the name at 64 bytes and the serial number at 10, each entry is 78 bytes.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
			public char[] name; // 63 char string + NULL termincator
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
			public char[] serialNumber; // 9 char string + NULL termincator
		}

		/***************************************************************
		* CC_RW_USB_I2C
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct RWUSBI2CParams
		{
			/// <summary>
			/// The bytes are laid out as address at 0 and data at 1, write as a ushort at 2, and
			/// deviceAddress at 4. Padding then brings the block to 6 bytes.
			/// </summary>
			public byte address;
			public byte data;
			public uint16 write; //! !0 for write, 0 for read
			public byte deviceAddress;	// 3 bits valid
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct RWUSBI2CResults
		{
			public byte data;
		}

		/***************************************************************
		* CC_BIT_IO
		***************************************************************/
		public enum BITIO_NAME
		{
			BITI_PS_LOW,	//! read-only bit - D5 on LPT1 - active LO
			BITO_IO1,		//! I/O 1 on the 4 pin header: Default: OUTPUT
			BITO_IO2,		//! I/O 2 on the 4 pin header: Default: OUTPUT
			BITI_IO3,		//! I/O 3 on the 4 pin header: Default: INPUT
			BITO_FPGA_WE	//! Enable/Disable firmware overwrite
		}

		public enum BITIO_OPERATION
		{
			BITIO_WRITE,
			BITIO_READ
		}

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct BitIOParams
		{
			public uint16 bitOperation;	//! Use BITIO_OPERATION enum - write or read
			public uint16 bitName;		//! BITIO_NAME enum - see above for which bit names are read/write
			public uint16 setBit;		//! Write only: !0 to set the output or 0 to clear it
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct BitIOResults
		{
			public uint16 bitIsSet;		// 0 only if bit is set and we're reading or writing
		}

		/***************************************************************
		* CC_USER_EEPROM
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct UserEEPROMParams
		{
			public uint16 writeData;// read = 0, write = !0
			/// <summary>
			/// This is a fixed 32-byte inline buffer, and a managed array given for it must have
			/// exactly 32 elements.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public byte[] data; // ignored when reading
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct UserEEPROMResults
		{
			public uint16 writeData;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public byte[] data; // ignored when writing
		}

		/***************************************************************
		* CC_GET_PENTIUM_CYCLE_COUNT
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetPentiumCycleCountParams
		{
			public uint16 rightShift;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct GetPentiumCycleCountResults
		{
			/// <summary>
			/// The driver splits a 64-bit count in two. Rebuild it as ((ulong)countHigh &lt;&lt;
			/// 32) | countLow.
			/// </summary>
			public uint countLow;
			public uint countHigh;
		}

		/***************************************************************
		* CC_AO_CENTER control
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct AOSetFocusParams
		{
			public uint16 focusCommand;
		}

		public enum AO_FOCUS_COMMAND
		{
			AOF_HARD_CENTER,
			AOF_SOFT_CENTER,
			AOF_STEP_IN,
			AOF_STEP_OUT
		}

		/***************************************************************
		* CC_AO_DELAY control
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct AODelayParams
		{
			public uint delay;
		}

		/***************************************************************
		* CC_BTDI_SETUP control
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct BTDISetupParams
		{
			public byte rowPeriod;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct BTDISetupResults
		{
			public byte btdiErrors;
		}

		public enum BTDI_ERROR
		{
			/// <summary>
			/// These are separate bits, so btdiErrors can hold 3 when both errors occur.
			/// </summary>
			BTDI_SCHEDULE_ERROR = 1,
			BTDI_OVERRUN_ERROR = 2
		}

		/***************************************************************
		* CC_CFW
		***************************************************************/
		public enum FILTER_TYPE
		{
			FW_UNKNOWN,
			FW_EXTERNAL,
			FW_VANE,
			FW_FILTER_WHEEL
		}

		public enum FILTER_STATE
		{
			/// <summary>
			/// These are separate enum types, so FS_ names here do not clash with FAN_STATE.
			/// </summary>
			FS_MOVING,
			FS_AT_1,
			FS_AT_2,
			FS_AT_3,
			FS_AT_4,
			FS_AT_5,
			FS_UNKNOWN
		}

		public enum FILTER_COMMAND
		{
			FILTER_LEAVE,
			FILTER_SET_1,
			FILTER_SET_2,
			FILTER_SET_3,
			FILTER_SET_4,
			FILTER_SET_5,
			FILTER_STOP,
			FILTER_INIT
		}

		/***************************************************************
		* CC_CFW control
		***************************************************************/
		public enum CFW_MODEL_SELECT
		{
			CFWSEL_UNKNOWN,
			CFWSEL_CFW2,
			CFWSEL_CFW5,
			CFWSEL_CFW8,
			CFWSEL_CFWL,
			CFWSEL_CFW402,
			CFWSEL_AUTO,
			CFWSEL_CFW6A,
			CFWSEL_CFW10, // USB comm
		  CFWSEL_CFW10_SERIAL, // serial del - only used with interrogate command
		  CFWSEL_CFW9,		//CFW-9 filter wheel
		  CFWSEL_CFWL8, // firmware 5 filter module for STL-8300 camera,
		  CFWSEL_CFWL8G, // firmware 8 filter module for STL-8300 camera,
		  CFWSEL_CFW1603, // 3rd party wheel
		  CFWSEL_FW5_STX,
		  CFWSEL_FW5_8300,
		  CFWSEL_FW8_8300
		}

		public enum CFW_STATUS
		{
			CFWS_UNKNOWN,
			CFWS_IDLE,
			CFWS_BUSY
		}

		public enum CFW_POSITION
		{
			CFWP_UNKNOWN,
			CFWP_1,
			CFWP_2,
			CFWP_3,
			CFWP_4,
			CFWP_5,
			CFWP_6,
			CFWP_7,
			CFWP_8,
			CFWP_9,
			CFWP_10
		}

		public enum CFW_ERROR
		{
			CFWE_NONE,
			CFWE_BUSY,
			CFWE_BAD_COMMAND,
			CFWE_CAL_ERROR,
			CFWE_MOTOR_TIMEOUT,
			CFWE_BAD_MODEL,
			CFWE_DEVICE_NOT_CLOSED,
			CFWE_DEVICE_NOT_OPEN,
			CFWE_I2C_ERROR
		}


		/***************************************************************
		* CC_CFW
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct CFWParams
		{
			public uint16 cfwModel;	//! Which CFW model should process the request.
			public uint16 cfwCommand;	//! See CFW_COMMAND enum for valid cfw commands to be processed.
			public uint cfwParam1;		//! Optional param if needed.
			public uint cfwParam2;		//! Optional param if needed
			public uint16 outLength;		//! outLength is a count in BYTES not indicies in outPtr.  Zero is legal for this parameter.
			/// <summary>
			/// Raw pointers make the block's size depend on process bitness: 8-byte pointers in
			/// 64-bit and 4-byte in 32-bit. Declaring the field needs an unsafe context. The buffer
			/// pointed to must stay fixed and at least outLength bytes long until the call returns.
			/// </summary>
			unsafe public Byte* outPtr;			//! Pointer to the data to be sent from the Host to the CFW.
			public uint16 inLength;		//! inLength is a count in BYTES not indicies in inPtr.  Zero is legal for this parameter.
			/// <summary>
			/// The buffer must be at least inLength bytes and pinned for the duration of the call.
			/// With a length of 0 the driver has nothing to read or write.
			/// </summary>
			unsafe public Byte* inPtr;			//! Pointer to the buffer where CFW should return data.
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct CFWResults
		{
			public uint16 cfwModel;	//! Which CFW model the request was processed for.
			public uint16 cfwPosition;	//! See CFW_POSITION enum for possible positions.
			public uint16 cfwStatus;		//! See CFW_STATUS enum for possible status values.
			public uint16 cfwError;		//! CFW_ERROR enum value of any error the device may have encountered.
			public uint cfwResult1;	//! Optional result values are available with some commands.
			public uint cfwResult2;	//! Optional result values are available with some commands.
		}

		public enum CFW_COMMAND
		{
			CFWC_QUERY,
			CFWC_GOTO,
			CFWC_INIT,
			CFWC_GET_INFO,
			CFWC_OPEN_DEVICE,
			CFWC_CLOSE_DEVICE,
		}

		public enum CFW_COM_PORT
		{
			CFWPORT_COM1 = 1,
			CFWPORT_COM2,
			CFWPORT_COM3,
			CFWPORT_COM4,
		}

		public enum CFW_GETINFO_SELECT
		{
			CFWG_FIRMWARE_VERSION,
			CFWG_CAL_DATA,
			CFWG_DATA_REGISTERS
		}

		/***************************************************************
		* CC_MOTOR_FOCUS
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct MFParams
		{
			public uint16 mfModel;		//! Which MF model should process the request.
			public uint16 mfCommand;	//! See MF_COMMAND enum for valid mf commands to be processed.
			/// <summary>
			/// The Int64 fields are aligned to 8-byte offsets, so 4 padding bytes follow mfCommand.
			/// </summary>
			public Int64 mfParam1;		//! Optional param if needed.
			public Int64 mfParam2;		//! Optional param if needed
			public uint16 outLength;	//! outLength is a count in BYTES not indicies in outPtr.  Zero is legal for this parameter.
			/// <summary>
			/// The same rules as CFWParams apply: the pointer size follows process bitness, and the
			/// buffer must stay pinned for the call.
			/// </summary>
			unsafe public Byte* outPtr;	//! Pointer to the data to be sent from the Host to the MF.
			public uint16 inLength;		//! inLength is a count in BYTES not indicies in inPtr.  Zero is legal for this parameter.
			unsafe public Byte* inPtr;	//! Pointer to the buffer where MF should return data.
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct MFResults
		{
			public uint16 mfModel;		//! Which MF model the request was processed for.
			/// <summary>
			/// 6 padding bytes after mfModel put mfPosition at offset 8.
			/// </summary>
			public Int64 mfPosition;	//! The position of the focuser.
			public uint16 mfStatus;		//! See MF_STATUS enum for possible status values.
			public uint16 mfError;		//! MF_ERROR enum value of any error the device may have encountered.
			public Int64 mfResult1;		//! Optional result values are available with some commands.
			public Int64 mfResult2;		//! Optional result values are available with some commands.
		}

		public enum MF_COMMAND
		{
			MFC_QUERY,
			MFC_GOTO,
			MFC_INIT,
			MFC_GET_INFO,
			MFC_ABORT,
		}

		/***************************************************************
		* MF_STATUS
		***************************************************************/
		public enum MF_STATUS
		{
			MFS_UNKNOWN,
			MFS_IDLE,
			MFS_BUSY
		}

		/***************************************************************
		* MF_ERROR
		***************************************************************/
		public enum MF_ERROR
		{
			MFE_NONE,
			MFE_BUSY,
			MFE_BAD_COMMAND,
			MFE_CAL_ERROR,
			MFE_MOTOR_TIMEOUT,
			MFE_BAD_MODEL,
			MFE_I2C_ERROR,
			MFE_NOT_FOUND
		}

		/***************************************************************
		* MF_MODEL_SELECT
		***************************************************************/
		public enum MF_MODEL_SELECT
		{
			MFSEL_UNKNOWN,
			MFSEL_AUTO,
			MFSEL_STF
		}

		public enum MF_GETINFO_SELECT
		{
			MFG_FIRMWARE_VERSION,
			MFG_DATA_REGISTERS
		}

		/***************************************************************
		* CC_QUERY_ETHERNET
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct QUERY_ETHERNET_INFO
		{
			public uint16 cameraFound; // !0 if above information is valid
			/// <summary>
			/// ipAddress is aligned to offset 4 after cameraFound, which leaves 2 padding bytes.
			/// </summary>
			public uint ipAddress;
			public uint16 cameraType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
			public char[] name;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
			public char[] serialNumber; // 9-char string + NULL terminator
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct QueryEthernetResults
		{
			public uint16 camerasFound;
			/// <summary>
			/// Fixed array of 4 inline entries; a managed array given for it must have exactly 4
			/// elements.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public QUERY_ETHERNET_INFO[] ethernetInfo;
		}

		/***************************************************************
		* SHUTTER_STATE - unmodifiable shutter commands for the ST-i.
		***************************************************************/
		public enum SHUTTER_STATE7
		{
			SS_OPEN,
			SS_CLOSED,
			SS_OPENING,
			SS_CLOSING
		}

		/***************************************************************
		* CC_ESTABLISH_LINK
		***************************************************************/
		public struct EstablishLinkParams
		{
			/// <summary>
			/// This struct has no StructLayout attribute, so the default sequential layout applies
			/// and it marshals as a single ushort.
			/// </summary>
			public uint16 sbigUseOnly;
		}
		public struct EstablishLinkResults
		{
			public uint16 cameraType;
		}
		/***************************************************************
		* CC_ESTABLISH_LINK values
		***************************************************************/
		public enum CAMERA_TYPE
		{
			/// <summary>
			/// The numbering is explicit and matches the cameraType values returned in the result
			/// blocks. Codes 0 to 3 have no member.
			/// </summary>
			ST7_CAMERA = 4,
			ST8_CAMERA = 5,
			ST5C_CAMERA = 6,
			TCE_CONTROLLER = 7,
			ST237_CAMERA = 8, // not implemented
			STK_CAMERA = 9, // not implemented
			ST9_CAMERA = 10,// not implemented
			STV_CAMERA = 11, // future use
			ST10_CAMERA = 12,// not implemented
			ST1K_CAMERA = 13,// not implemented
			ST2K_CAMERA = 14, //  never implemented, see STL_*
			STL_CAMERA = 15,
			ST402_CAMERA = 16,
			STX_CAMERA = 17,
			ST4K_CAMERA = 18,
			STT_CAMERA = 19,
			STI_CAMERA = 20,
			STF8300_CAMERA = 21, //STF cameras are treated as STXL cameras with a different filter wheel
			NEXT_CAMERA = 22, // what comes after the -next-
			/// <summary>
			/// 0xffff is the largest ushort, so it still fits the ushort cameraType fields.
			/// </summary>
			NO_CAMERA = 0xffff
		}

		/***************************************************************
		* CC_BULK_IO
		***************************************************************/
		public enum BULK_IO_COMMAND
		{
			BIO_READ,
			BIO_WRITE,
			BIO_FLUSH
		}

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct BulkIOParams
		{
			public uint16 command; /// use BULK_IO_COMMAND enum
			public uint16 isPixelData; // !0 if the data need special treatment by the driver
			public uint dataLength; // length in bytes
			/// <summary>
			/// char* is a 2-byte UTF-16 pointer type, but the driver only receives the address.
			/// dataLength counts bytes, not chars.
			/// </summary>
			unsafe public char* dataPtr;
		}
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct BulkIOResults
		{
			public uint dataLength; // length in bytes
		}

		public enum DRIVER_REQUEST
		{
			DRIVER_STD,
			DRIVER_EXTENDED,
			DRIVER_USB_LOADER
		}

		/***************************************************************
		* CC_SEND_BLOCK / CC_SEND_BYTE
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct SendBlockParams
		{
			public uint16 port;
			public uint16 length;
			/// <summary>
			/// The pointer is aligned to its own size after the two ushorts. The data it points to
			/// must stay pinned for at least length bytes.
			/// </summary>
			unsafe public byte* source;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct SendByteParams
		{
			public uint16 port;
			public uint16 data;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct SendSTVBlockParams
		{
			public uint16 outLength;
			/// <summary>
			/// 64-bit processes get padding before each pointer, so inLength and the pointers move
			/// depending on bitness.
			/// </summary>
			unsafe public byte* outPtr;
			public uint16 inLength;
			unsafe public byte* inPtr;
		}
		/***************************************************************
		* CC_DIFF_GUIDER
		***************************************************************/
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct DiffGuiderParams
		{
			public uint16 diffGuiderCommand;
			public uint16 spareShort;
			/// <summary>
			/// spareShort pads the two ushorts out to 4 bytes, so diffGuiderParam1 lands at offset
			/// 4 without implicit padding.
			/// </summary>
			public uint diffGuiderParam1;
			public uint diffGuiderParam2;
			public uint16 outLength;
			unsafe public byte* outPtr;
			public uint16 inLength;
			unsafe public byte* inPtr;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct DiffGuiderResults
		{
			public uint16 diffGuiderError;
			public uint16 diffGuiderStatus;
			public uint diffGuiderResult1;
			public uint diffGuiderResult2;
		}

		public enum DIFF_GUIDER_COMMAND
		{
			DGC_DETECT,
			DGC_GET_BRIGHTNESS,
			DGC_SET_BRIGHTNESS
		}

		public enum DIFF_GUIDER_ERROR
		{
			DGE_NO_ERROR,
			DGE_NOT_FOUND,
			DGE_BAD_COMMAND,
			DGE_BAD_PARAMETER
		}

		public enum DIFF_GUIDER_STATUS
		{
			DGS_UNKNOWN,
			DGS_IDLE,
			DGS_BUSY
		}

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct DGLEDState
		{
			public uint16 bRedEnable;
			public uint16 bIREnable;
			public uint16 nRedBrightness;
			public uint16 nIRBrightness;
		}

		public enum PORT_RATE
		{
			BR_AUTO,
			BR_9600,
			BR_19K,
			BR_38K,
			BR_57K,
			BR_115K
		}

		public enum ENUM_USB_DRIVER
		{
			USBD_SBIGE,
			USBD_SBIGI,
			USBD_SBIGM,
			USBD_NEXT
		}

		public enum IMAGING_ABG
		{
			ABG_NOT_PRESENT,
			ABG_PRESENT
		}
	}
}
