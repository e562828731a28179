/*
 * Declares P/Invoke entry points into the native WinQHYCAM.dll and the enums passed across that
 * boundary: camera models, smoothing kinds, control identifiers and Bayer patterns. All imports
 * are static externs with SetLastError enabled, so Marshal.GetLastWin32Error can be read right
 * after a call. If the DLL or an entry point cannot be found, the runtime throws when that import
 * is first called.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace MilaVio.Device.Camera.Qhy.Base
{
    public class MyQhyCam
    {
    }


    #region DLLWINQHY
    /// <summary>
    /// Thin static wrapper; its only managed logic is the typed OpenCameraById overload.
    /// </summary>
    public class WinQHYCAM
    {
        /// <summary>
        /// Values cross to native code as plain integers, so they must match the library's
        /// identifiers. UNKNOWN (-1) is the only negative member.
        /// </summary>
        public enum DeviceType
        {
            UNKNOWN = -1,

            IMG0S = 0x00,
            IMG0H = 0x01,

            IMG0L = 0x02,
            IMG0X = 0x03,

            IMG1S = 0x0A,
            IMG2S = 0x14,
            IMG1E = 0x6E,
            IMG2P = 0xDC,
            QHY8L = 0x181,
            QHY9S = 0x186,
            QHY16 = 0x10,
            QHY5 = 0x33,
            QHY5II = 0x34,
            QHY5LII = 0x35,
            QHY5TII = 0x36,
            QHY5RII = 0x37,
            QHY5VII = 0x39,
            QHY5PII = 0x38,
            Q16000 = 0xA0,

            QHY22 = 0x2B6,
            QHY6 = 0x3C,
        };
        /// <summary>
        /// Default numbering starts at 0 in declaration order. ImageSmooth takes this as a plain
        /// int, so callers cast it, and reordering changes the value sent.
        /// </summary>
        public enum SMOOTHTYPE
        {
            BLUR_NO_SCALE,
            BLUR,
            GAUSSIAN,
            MEDIAN,
            BILATERAL
        };
        /// <summary>
        /// Numbered from 0 in declaration order (brightness 0, gain 6, exposure 8, cooler 15).
        /// These integers reach the library through IsControlAvailable, GetValue, SetValue and the
        /// min/max queries, so new entries belong only at the end.
        /// </summary>
        public enum CONTROL_ID
        {
            CONTROL_BRIGHTNESS, //!< image brightness
            CONTROL_CONTRAST,   //!< image contrast
            CONTROL_WBR,        //!< red channel value for white balance
            CONTROL_WBB,        //!< blue channel value for white balance
            CONTROL_WBG,        //!< green channel value for white balance
            CONTROL_GAMMA,      //!< value for gamma correction
            CONTROL_GAIN,       //!< value for gain
            CONTROL_OFFSET,     //!< value for offset
            CONTROL_EXPOSURE,   //!< exposure time in ns
            CONTROL_SPEED,      //!< transfer speed, see USB bus capacity(def=0)
            CONTROL_TRANSFERBIT,//!< image depth bits
            CONTROL_USBTRAFFIC, //!< value for usb traffic (must be smaller than bandwidth-10)
            CONTROL_ROWNOISERE,//!< enable row denoise of modified versions cameras(decrease amp glow)
            CONTROL_HDRMODE,
            CONTROL_TEMP,
            CONTROL_COOLER,

        };
        /// <summary>
        /// Starts at 1, so GB=1, GR=2, BG=3, RG=4; no member has the value 0.
        /// </summary>
        public enum BAYER_ID
        {
            BAYER_GB = 1,
            BAYER_GR,
            BAYER_BG,
            BAYER_RG
        };

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern int OpenCameraById(int id);

        /// <summary>
        /// Typed overload: casts the id to int for the native call and casts the returned int back,
        /// which need not be a named member.
        /// </summary>
        public static DeviceType OpenCameraById(DeviceType id) { return (DeviceType)OpenCameraById((int)id); }


        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern void CloseCamera(DeviceType id);

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern void BeginLive();

        /// <summary>
        /// The pointer is passed through unchanged, so the caller owns that memory and must keep it
        /// allocated for the whole call.
        /// </summary>
        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern void GetROIImageData(int ow, int oh, int width, int height
                            , int bpp, int channels, IntPtr rawArray);

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern void GetImageData(int width, int height, int bpp, int channels, IntPtr rawArray);

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern void StopLive();

        /* 最后两个参数，是长乘以宽 */
        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern void SetBin(int width, int height);

        /// <summary>
        /// The bool return uses the default marshalling as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern bool IsColorCam();

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern bool IsAstroCcd(DeviceType p_inCamType);

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern int GetMaxFrameLength();

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern void SetResolution(int x, int y);

        /// <summary>
        /// All four values are passed by reference, so the caller's variables receive whatever the
        /// library writes.
        /// </summary>
        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern void GetImageFormat(ref int w, ref int h, ref int bpp, ref int channels);
        /// <summary>
        /// Managed byte arrays here are marshalled by the runtime, unlike the caller-owned IntPtr
        /// buffers above.
        /// </summary>
        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern void Bit16To8_Stretch(byte[] InputData16, byte[] OutputData8
                                                  , int imageX, int imageY, ushort B, ushort W);

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern bool IsHighSpeed();

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern void HistInfo(int x, int y, byte[] InBuf, byte[] outBuf, bool enDebug);
        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern void Smooth(int x, int y, int bpp, byte[] InBuf, byte[] outBuf, bool enDebug);

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern bool IsControlAvailable(CONTROL_ID id);

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern double GetMinValue(CONTROL_ID id);

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern double GetMaxValue(CONTROL_ID id);
        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern int GetPattern();

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern void SetValue(CONTROL_ID id, double value);

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern double GetValue(CONTROL_ID id);

        /// <summary>
        /// Direction is a single byte and PulseTime an unsigned 16-bit value, so a pulse longer
        /// than 65535 cannot be expressed.
        /// </summary>
        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern void GuideControl(byte Direction, UInt16 PulseTime);

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern void ImageSmooth(int x, int y, int bpp, int channels,
            byte[] src, byte[] dst,int smoothtype,int  size1,int size2);

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern void ImageSharpen(int x, int y, int bpp, int channels,
            byte[] src, byte[] dst, int sTemplate);

        [DllImport("WinQHYCAM.dll", SetLastError = true)]
        public static extern Double AutoTempControl(Double TargetTemp);
    }
    #endregion
}
