/*
 * Exposes an Atik camera driver library, ArtemisHSC.dll, to managed code through P/Invoke
 * declarations on one static class. Most entry points are declared public and called directly. A
 * few are private externs whose public methods of the same or similar name sit at the end of the
 * class and turn native buffers, pointers and ref arguments into strings and out values.
 * ArtemisConnect yields the IntPtr handle that nearly every other call takes as hCam. Device-level
 * calls such as ArtemisDeviceName and ArtemisDeviceSerial take a device index instead of a handle.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace MilaVio.Device.Camera.Atik.Base
{
	/// <summary>
	/// Holds only static members and no state, so it adds no locking or ordering of its own; any
	/// order rules between calls come from the native library.
	/// </summary>
	public class ArtemisHSCAPI
	{
		/// <summary>
		/// SetLastError = true asks the marshaller to save the native error code after the call so
		/// Marshal.GetLastWin32Error can read it; the CharSet setting has no effect here because no
		/// string is passed.
		/// </summary>
		[DllImport("ArtemisHSC.dll", EntryPoint = "ArtemisAPIVersion", CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern int _ArtemisAPIVersion();
		/// <summary>
		/// This private byte[] overload and the public out-string overload share a name; C# picks
		/// one by argument types, so the wrapper below reaches this one by passing a byte array.
		/// Unlike most declarations here it sets no SetLastError.
		/// </summary>
		[DllImport("ArtemisHSC.dll", EntryPoint = "ArtemisDeviceName")]
		private static extern bool ArtemisDeviceName(int inDeviceIndex, [In][Out] byte[] outByteDeviceName);
		/// <summary>
		/// The StringBuilder is marshalled as an ANSI character buffer whose size is the capacity
		/// the caller gives it, 40 in the wrapper below.
		/// </summary>
		[DllImport("ArtemisHSC.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern bool ArtemisDeviceSerial(int inDeviceIndex, [In][Out] StringBuilder outDeviceSerialNumber);
		[DllImport("ArtemisHSC.dll", EntryPoint = "ArtemisDeviceIsCamera", SetLastError = true)]
		private static extern bool _ArtemisDeviceIsCamera(int inDeviceIndex);
		/// <summary>
		/// Declared public though a wrapper exists; calling it directly means the caller must
		/// initialise both ref ints first, which the wrapper does by setting them to zero.
		/// </summary>
		[DllImport("ArtemisHSC.dll", EntryPoint = "ArtemisCameraSerial", SetLastError = true)]
		public static extern ARTEMISERROR _ArtemisCameraSerial(IntPtr hCam, ref int outFlags, ref int outSerial);
		[DllImport("ArtemisHSC.dll", EntryPoint = "ArtemisDisconnect", SetLastError = true)]
		private static extern bool _ArtemisDisconnect(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", EntryPoint = "ArtemisConnect", SetLastError = true)]
		private static extern IntPtr _ArtemisConnect(int Device);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern bool ArtemisDisconnectAll();
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern bool ArtemisIsConnected(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisProperties(IntPtr hCam, ref ARTEMISPROPERTIES pProp);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisSetupDialog();
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisAbortExposure(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisSubframePos(IntPtr hCam, int x, int y);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisSubframeSize(IntPtr hCam, int w, int h);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisSubframe(IntPtr hCam, int x, int y, int w, int h);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisGetSubframe(IntPtr hCam, ref int x, ref int y, ref int w, ref int h);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisBin(IntPtr hCam, int x, int y);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisGetBin(IntPtr hCam, ref int x, ref int y);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisGetMaxBin(IntPtr hCam, ref int x, ref int y);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisPrechargeMode(IntPtr hCam, int mode);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisEightBitMode(IntPtr hCam, bool eightbits);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisClearVRegs(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisFIFO(IntPtr hCam, bool bEnable);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisStartExposure(IntPtr hCam, float Seconds);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisStartExposureMS(IntPtr hCam, int ms);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisStopExposure(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern bool ArtemisCanOverlapExposures(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern bool ArtemisContinuousExposingModeSupported(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern bool ArtemisGetContinuousExposingMode(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisSetContinuousExposingMode(IntPtr hCam, bool bEnable);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern bool ArtemisGetDarkMode(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisSetDarkMode(IntPtr hCam, bool bEnable);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisAutoAdjustBlackLevel(IntPtr hCam, bool bEnable);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisStopGuidingBeforeDownload(IntPtr hCam, bool bEnable);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisPeek(IntPtr hCam, int peekCode, ref int peekValue);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisPoke(IntPtr hCam, int pokeCode, int pokeValue);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisGetGpioInformation(IntPtr hCam, ref int lineCount, ref int lineValues);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisSetGpioDirection(IntPtr hCam, int directionMask);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisSetGpioValues(IntPtr hCam, int lineValues);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisColourProperties(IntPtr hCam, ref ARTEMISCOLOURTYPE colourType, ref int normalOffsetX, ref int normalOffsetY, ref int previewOffsetX, ref int previewOffsetY);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisFilterWheelInfo(IntPtr hCam, ref int numFilters, out int moving, out int currentPos, out int targetPos);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisFilterWheelMove(IntPtr hCam, int targetPos);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisSetOverlappedExposureTime(IntPtr hCam, float Seconds);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisStartOverlappedExposure(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern bool ArtemisOverlappedExposureValid(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern bool ArtemisOpenDevice(int Device);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern bool ArtemisCloseDevice(int Device);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisRefreshDevices(int Device);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern bool ArtemisDevicePresent(int Device);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisExposureReadyCallback(IntPtr hCam, IntPtr hWnd, int msg, int wParam, int lParam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisGetImageArray(IntPtr hCam, ref object pImageArray);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisGetImageData(IntPtr hCam, ref int x, ref int y, ref int w, ref int h, ref int binx, ref int biny);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisReflash(IntPtr hCam, string objfile);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern bool ArtemisGetAmplifierSwitched(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisSetAmplifierSwitched(IntPtr hCam, bool bSwitched);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern float ArtemisLastExposureDuration(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern float ArtemisExposureTimeRemaining(IntPtr hCam);
		/// <summary>
		/// The returned text is owned by the driver, so it comes back as a pointer that the public
		/// wrapper copies into a managed string without freeing it.
		/// </summary>
		[DllImport("ArtemisHSC.dll", EntryPoint = "ArtemisLastStartTime", SetLastError = true)]
		private static extern IntPtr _ArtemisLastStartTime(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisLastStartTimeMilliseconds(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern bool ArtemisImageReady(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern bool ArtemisImageReadyNET(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisStopGuiding(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisPulseGuide(IntPtr hCam, int axis, int milli);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisGuide(IntPtr hCam, int axis);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisGuidePort(IntPtr hCam, int nibble);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisHighPriority(IntPtr hCam, bool bHigh);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISCAMERASTATE ArtemisCameraState(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisDownloadPercent(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern IntPtr ArtemisImageBuffer(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisAmplifier(IntPtr hCam, bool bOn);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisWebcamLE(IntPtr hCam, bool bHigh);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisReset(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISPROCESSING ArtemisGetProcessing(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisSetProcessing(IntPtr hCam, ARTEMISPROCESSING options);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisTriggeredExposure(IntPtr hCam, bool bAwaitTrigger);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisSetPreview(IntPtr hCam, bool bPrev);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisSetSubSample(IntPtr hCam, bool bSub);
		/// <summary>
		/// pSendData goes to the driver and pRecvData is marked [In][Out] so the driver's writes
		/// into it are visible to the caller; both arrays must already be sized for the peripheral
		/// exchange.
		/// </summary>
		[DllImport("ArtemisHSC.dll", EntryPoint = "ArtemisPeripheral", SetLastError = true)]
		private static extern ARTEMISERROR _ArtemisPeripheral(IntPtr hCam, int PeripheralID, byte[] pSendData, [In][Out] byte[] pRecvData);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisSetUpADC(IntPtr hCam, int param);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisSetWindowHeaterPower(IntPtr hCam, int windowHeaterPower);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisGetWindowHeaterPower(IntPtr hCam, ref int windowHeaterPower);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisSetConversionSpeed(IntPtr hCam, int speed);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisSetOversample(IntPtr hCam, int oversample);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisTemperatureSensorInfo(IntPtr hCam, int sensor, ref int temperature);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisCoolingInfo(IntPtr hCam, ref int flags, ref int level, ref int minlvl, ref int maxlvl, ref int setpoint);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisSetCooling(IntPtr hCam, int setpoint);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisCoolerWarmUp(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern ARTEMISERROR ArtemisReconnectUSB(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisDiagnosticPing(IntPtr hCam, int send);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisDiagnosticPingFIFO(IntPtr hCam, int send);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisDiagnosticRunCCD(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisDiagnosticPrecharge(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern IntPtr ArtemisDiagnosticConnect(int Device);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisDiagnosticCommand(IntPtr hCam, int cmd);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisDiagnosticUSBError(IntPtr hCam);
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		public static extern int ArtemisSendMessage(int msg, int unit);
		[DllImport("ArtemisHSC.dll", EntryPoint = "ArtemisSendPeripheralMessage", SetLastError = true)]
		public static extern int _ArtemisSendPeripheralMessage(int peripheral, byte[] send, [In][Out] byte[] recv, int unit);
		/// <summary>
		/// Private; reached only through the out-string ArtemisGetDescription wrapper at the end of
		/// the class, which supplies the buffer.
		/// </summary>
		[DllImport("ArtemisHSC.dll", SetLastError = true)]
		private static extern int ArtemisGetDescription([In, Out] StringBuilder recv, int info, int unit);

		/// <summary>
		/// Pass-through to the private import so callers use an undecorated name; the int version
		/// number is returned unchanged.
		/// </summary>
		public static int ArtemisAPIVersion()
		{
			return ArtemisHSCAPI._ArtemisAPIVersion();
		}

		/// <summary>
		/// Reads the name into a fixed 40-byte buffer and decodes all 40 bytes as ASCII, then
		/// strips null bytes from both ends. For example, a buffer holding "Atik" followed by 36
		/// zero bytes yields "Atik".
		/// </summary>
		public static bool ArtemisDeviceName(int inDeviceIndex, out string outDeviceName)
		{
			byte[] array = new byte[40];
			// Resolves to the private extern overload because the second argument is a byte[]
			// rather than an out string.
			bool flag = ArtemisHSCAPI.ArtemisDeviceName(inDeviceIndex, array);
			if (flag)
			{
				outDeviceName = Encoding.ASCII.GetString(array, 0, 40).Trim('\0');
			}
			else
			{
				// The out parameter must be assigned on every path, so a failed call yields an
				// empty string instead of leaving it unset.
				outDeviceName = "";
			}
			return flag;
		}

		/// <summary>
		/// Unlike ArtemisDeviceName, the text is copied out whether or not the call succeeds, so
		/// callers should check the returned bool before trusting the serial string.
		/// </summary>
		public static bool ArtemisDeviceSerial(int inDeviceIndex, out string outUsbSerialNumber)
		{
			// Capacity 40 sets how many characters the native side can write into the buffer.
			StringBuilder stringBuilder = new StringBuilder(40);
			bool result = ArtemisHSCAPI.ArtemisDeviceSerial(inDeviceIndex, stringBuilder);
			outUsbSerialNumber = stringBuilder.ToString();
			return result;
		}

		public static bool ArtemisDeviceIsCamera(int inDeviceIndex)
		{
			return ArtemisHSCAPI._ArtemisDeviceIsCamera(inDeviceIndex);
		}

		/// <summary>
		/// Turns the import's ref parameters into out parameters so callers need not initialise
		/// anything.
		/// </summary>
		public static ARTEMISERROR ArtemisCameraSerial(IntPtr hCam, out int outFlags, out int outSerial)
		{
			// Zeroing both values first satisfies the rule that a ref argument must be assigned,
			// and leaves them at 0 if the driver writes nothing.
			outFlags = 0;
			outSerial = 0;
			return ArtemisHSCAPI._ArtemisCameraSerial(hCam, ref outFlags, ref outSerial);
		}

		public static bool ArtemisDisconnect(IntPtr hCam)
		{
			return ArtemisHSCAPI._ArtemisDisconnect(hCam);
		}

		/// <summary>
		/// The handle returned here is what every hCam parameter in this class expects.
		/// </summary>
		public static IntPtr ArtemisConnect(int Device)
		{
			return ArtemisHSCAPI._ArtemisConnect(Device);
		}

		public static string ArtemisLastStartTime(IntPtr hCam)
		{
			// Copies the driver's ANSI text into a new managed string; Marshal.PtrToStringAnsi
			// returns null when the pointer is IntPtr.Zero, so callers may get null.
			return Marshal.PtrToStringAnsi(ArtemisHSCAPI._ArtemisLastStartTime(hCam));
		}

		/// <summary>
		/// Reorders the arguments for the native call: the managed signature puts the out string
		/// first, then infoId and cameraNumber, which map to the native info and unit parameters.
		/// </summary>
		public static int ArtemisGetDescription(out string info, int infoId, int cameraNumber)
		{
			// Same 40-character buffer approach as ArtemisDeviceSerial; the text is converted
			// whatever the int result, so callers should check that result before using info.
			StringBuilder stringBuilder = new StringBuilder(40);
			int result = ArtemisHSCAPI.ArtemisGetDescription(stringBuilder, infoId, cameraNumber);
			info = stringBuilder.ToString();
			return result;
		}
	}
}
