/*
 * Drives one SBig camera through the universal driver entry point: each operation copies a managed
 * parameter structure into unmanaged memory, calls SBigDrv.Request with a command code, and copies
 * the result block back only when the driver reports no error. EstablishLink must succeed before
 * the description methods give real values, because it fills the cached imaging CCD info, camera
 * type and serial number that they read; before it, they see defaults. Exposure and readout are
 * separate calls: StartExposure sends the exposure, IsExposureComplete polls its status, and
 * GetImage runs the start, per-line and end readout commands itself. The cooler methods are
 * independent requests to the temperature commands.
 */
using System;
using System.Runtime.InteropServices;

namespace MilaVio.Device.Camera.SBig.Base
{
    /// <summary>
    /// One SBig camera reached through the universal driver (SBigDrv.Request): each method sends
    /// one driver command with its parameter block and reads back its result block. EstablishLink
    /// also reads the imaging CCD description that the geometry methods answer from.
    /// </summary>
    public class CSBigCam
    {
        /// <summary>
        /// Readout mode used for the next exposure and readout (RM_1X1 + binning - 1).
        /// </summary>
        public ushort ReadoutMode { get; set; }

        /// <summary>
        /// Raw camera type from the link results; it stays NO_CAMERA until a link succeeds, and
        /// GetCameraTypeString falls back to its enum name.
        /// </summary>
        private ushort m_cameraType = (ushort)SBigDrv.CAMERA_TYPE.NO_CAMERA;
        /// <summary>
        /// Imaging CCD description filled by EstablishLink; until then it is the default struct
        /// with null name and readoutInfo, so the geometry methods return zeros and
        /// GetBinningCapacity reports CE_CAMERA_NOT_FOUND.
        /// </summary>
        private SBigDrv.GetCCDInfoResults0 m_ccdInfo;
        /// <summary>
        /// Only overwritten when the extended CCD info request succeeds, so a failed request keeps
        /// the previous value, empty before any link.
        /// </summary>
        private string m_serialNumber = "";

        #region driver requests

        /// <summary>
        /// Copies a parameter struct into freshly allocated unmanaged memory that the caller must
        /// free with FreeHGlobal; null maps to IntPtr.Zero so commands without parameters pass a
        /// null pointer.
        /// </summary>
        private static IntPtr ToBlock(object block)
        {
            if (block == null)
                return IntPtr.Zero;
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(block));
            // false because the block was just allocated and holds no earlier structure to
            // release.
            Marshal.StructureToPtr(block, ptr, false);
            return ptr;
        }

        /// <summary>
        /// Form for commands that return no result block: the result pointer is always IntPtr.Zero.
        /// </summary>
        private static SBigDrv.PAR_ERROR Request(SBigDrv.PAR_COMMAND command, object parameters)
        {
            IntPtr ptrParams = ToBlock(parameters);
            try
            {
                return SBigDrv.Request((short)command, ptrParams, IntPtr.Zero);
            }
            finally
            {
                // Zero means no block was allocated for null parameters, so there is nothing to
                // free.
                if (ptrParams != IntPtr.Zero)
                    Marshal.FreeHGlobal(ptrParams);
            }
        }

        /// <summary>
        /// Form for commands with a result block: the results buffer is sized from TResults and
        /// allocated even when there are no parameters.
        /// </summary>
        private static SBigDrv.PAR_ERROR Request<TResults>(SBigDrv.PAR_COMMAND command, object parameters, out TResults results) where TResults : struct
        {
            IntPtr ptrParams = ToBlock(parameters);
            IntPtr ptrResults = Marshal.AllocHGlobal(Marshal.SizeOf<TResults>());
            try
            {
                SBigDrv.PAR_ERROR error = SBigDrv.Request((short)command, ptrParams, ptrResults);
                // The buffer is only read on success; on any error the caller gets
                // default(TResults), all fields zero or null, alongside the error code.
                results = error == SBigDrv.PAR_ERROR.CE_NO_ERROR ? Marshal.PtrToStructure<TResults>(ptrResults) : default(TResults);
                return error;
            }
            finally
            {
                if (ptrParams != IntPtr.Zero)
                    Marshal.FreeHGlobal(ptrParams);
                // The results buffer is always allocated, so it is freed unconditionally.
                Marshal.FreeHGlobal(ptrResults);
            }
        }

        /// <summary>
        /// Text of a fixed, zero-padded character buffer.
        /// </summary>
        private static string ToText(char[] buffer)
        {
            if (buffer == null)
                return "";
            // Only the text before the first NUL is kept and outer spaces are trimmed, e.g. "AB12
            // \0\0" gives "AB12".
            string text = new string(buffer);
            int end = text.IndexOf('\0');
            return (end < 0 ? text : text.Substring(0, end)).Trim();
        }

        /// <summary>
        /// The driver gives pixel sizes and gains as BCD numbers with two decimals: 0x0680 is 6.80.
        /// </summary>
        private static double FromBcd(uint bcd)
        {
            double value = 0;
            double digit_weight = 0.01;
            // Each nibble is one decimal digit, lowest first with weight 0.01 and each next one
            // ten times heavier: 0x1234 gives 4*0.01 + 3*0.1 + 2*1 + 1*10 = 12.34; zero returns 0
            // without looping.
            for (; bcd != 0; bcd >>= 4, digit_weight *= 10)
                value += (bcd & 0xF) * digit_weight;
            return value;
        }

        #endregion

        #region driver and device

        public SBigDrv.PAR_ERROR OpenDriver()
        {
            return Request(SBigDrv.PAR_COMMAND.CC_OPEN_DRIVER, null);
        }

        public SBigDrv.PAR_ERROR CloseDriver()
        {
            return Request(SBigDrv.PAR_COMMAND.CC_CLOSE_DRIVER, null);
        }

        public SBigDrv.PAR_ERROR GetDriverInfo(SBigDrv.DRIVER_REQUEST request, out SBigDrv.GetDriverInfoResults0 results)
        {
            return Request(SBigDrv.PAR_COMMAND.CC_GET_DRIVER_INFO, new SBigDrv.GetDriverInfoParams() { request = (ushort)request }, out results);
        }

        public SBigDrv.PAR_ERROR QueryUsb(out SBigDrv.QueryUSBResults results)
        {
            return Request(SBigDrv.PAR_COMMAND.CC_QUERY_USB, null, out results);
        }

        /// <summary>
        /// Opens the driver (an already open driver is kept) and then the device.
        /// </summary>
        public SBigDrv.PAR_ERROR StartDevice(SBigDrv.OpenDeviceParams parameters)
        {
            SBigDrv.PAR_ERROR error = OpenDriver();
            // CE_DRIVER_NOT_CLOSED means the driver is already open, which is accepted so the
            // device can be opened again without closing the driver first.
            if (error != SBigDrv.PAR_ERROR.CE_NO_ERROR && error != SBigDrv.PAR_ERROR.CE_DRIVER_NOT_CLOSED)
                return error;
            return Request(SBigDrv.PAR_COMMAND.CC_OPEN_DEVICE, parameters);
        }

        public SBigDrv.PAR_ERROR CloseDevice()
        {
            return Request(SBigDrv.PAR_COMMAND.CC_CLOSE_DEVICE, null);
        }

        /// <summary>
        /// Links to the camera, then reads the imaging CCD description and the serial number.
        /// </summary>
        public SBigDrv.PAR_ERROR EstablishLink()
        {
            // The cached description is only touched after the link succeeds; a link failure
            // returns before any change.
            SBigDrv.PAR_ERROR error = Request(SBigDrv.PAR_COMMAND.CC_ESTABLISH_LINK, new SBigDrv.EstablishLinkParams(), out SBigDrv.EstablishLinkResults link);
            if (error != SBigDrv.PAR_ERROR.CE_NO_ERROR)
                return error;
            // The camera type is stored before the CCD info request, so it is kept even if that
            // request fails.
            m_cameraType = link.cameraType;

            // Writes the cache directly: on failure m_ccdInfo becomes default, because Request
            // resets results on error, and that error is returned.
            error = Request(SBigDrv.PAR_COMMAND.CC_GET_CCD_INFO, new SBigDrv.GetCCDInfoParams() { request = (ushort)SBigDrv.CCD_INFO_REQUEST.CCD_INFO_IMAGING }, out m_ccdInfo);
            if (error != SBigDrv.PAR_ERROR.CE_NO_ERROR)
                return error;

            // The extended info only supplies the serial number; its failure is ignored and the
            // link still reports success.
            if (Request(SBigDrv.PAR_COMMAND.CC_GET_CCD_INFO, new SBigDrv.GetCCDInfoParams() { request = (ushort)SBigDrv.CCD_INFO_REQUEST.CCD_INFO_EXTENDED }, out SBigDrv.GetCCDInfoResults2 extended) == SBigDrv.PAR_ERROR.CE_NO_ERROR)
                m_serialNumber = ToText(extended.serialNumber);
            return SBigDrv.PAR_ERROR.CE_NO_ERROR;
        }

        public SBigDrv.PAR_ERROR GetLinkStatus(out bool linked)
        {
            SBigDrv.PAR_ERROR error = Request(SBigDrv.PAR_COMMAND.CC_GET_LINK_STATUS, null, out SBigDrv.GetLinkStatusResults status);
            // linked is false whenever the request fails, since the status block is then default.
            linked = error == SBigDrv.PAR_ERROR.CE_NO_ERROR && status.linkEstablished != 0;
            return error;
        }

        #endregion

        #region camera description

        public string GetCameraTypeString()
        {
            string name = ToText(m_ccdInfo.name);
            // With an empty driver name, for instance before any link, the enum name of the camera
            // type is returned, such as NO_CAMERA.
            return name.Length > 0 ? name : ((SBigDrv.CAMERA_TYPE)m_cameraType).ToString();
        }

        public void GetSerialNumber(out string serial_number)
        {
            serial_number = m_serialNumber;
        }

        /// <summary>
        /// Sets info whether or not the mode is found; an absent mode gives a zero-filled entry.
        /// </summary>
        private bool FindReadoutInfo(SBigDrv.READOUT_BINNING_MODE mode, out SBigDrv.ReadoutInfo info)
        {
            info = new SBigDrv.ReadoutInfo();
            // Bounded by the smaller of the reported mode count and the array length so a larger
            // count cannot index past the array; a null array gives no iterations.
            for (int i = 0; m_ccdInfo.readoutInfo != null && i < Math.Min(m_ccdInfo.readoutModes, m_ccdInfo.readoutInfo.Length); i++)
            {
                if (m_ccdInfo.readoutInfo[i].mode == (ushort)mode)
                {
                    info = m_ccdInfo.readoutInfo[i];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts the square binnings the CCD reads out (1x1, 2x2, 3x3); they serve both axes.
        /// </summary>
        public SBigDrv.PAR_ERROR GetBinningCapacity(out int width_modes, out int height_modes)
        {
            width_modes = 0;
            foreach (SBigDrv.READOUT_BINNING_MODE mode in new[] { SBigDrv.READOUT_BINNING_MODE.RM_1X1, SBigDrv.READOUT_BINNING_MODE.RM_2X2, SBigDrv.READOUT_BINNING_MODE.RM_3X3 })
            {
                // Counting stops at the first missing mode, so a CCD with 1x1 and 3x3 but no 2x2
                // reports 1.
                if (!FindReadoutInfo(mode, out _))
                    break;
                width_modes++;
            }
            height_modes = width_modes;
            // No 1x1 mode, as before EstablishLink, yields zero modes and CE_CAMERA_NOT_FOUND.
            return width_modes > 0 ? SBigDrv.PAR_ERROR.CE_NO_ERROR : SBigDrv.PAR_ERROR.CE_CAMERA_NOT_FOUND;
        }

        public void GetFullFrame(out ushort width, out ushort height)
        {
            // The lookup result is ignored: without a 1x1 entry the frame is 0 x 0.
            FindReadoutInfo(SBigDrv.READOUT_BINNING_MODE.RM_1X1, out SBigDrv.ReadoutInfo info);
            width = info.width;
            height = info.height;
        }

        /// <summary>
        /// Pixel sizes in microns and the gain in electrons per ADU of the unbinned readout.
        /// </summary>
        public void GetReadoutInfo(out double pixel_width, out double pixel_height, out double electron_per_adu)
        {
            // Without a 1x1 entry all three values come out 0.
            FindReadoutInfo(SBigDrv.READOUT_BINNING_MODE.RM_1X1, out SBigDrv.ReadoutInfo info);
            pixel_width = FromBcd(info.pixelWidth);
            pixel_height = FromBcd(info.pixelHeight);
            electron_per_adu = FromBcd(info.gain);
        }

        #endregion

        #region cooler

        public SBigDrv.PAR_ERROR QueryTemperatureStatus(out bool cooled, out double set_point, out double ccd_temperature, out double ambient_temperature, out double power, out double power_ratio)
        {
            // On error the status block is default, so the outputs are false and zeros while the
            // error code is returned.
            SBigDrv.PAR_ERROR error = Request(SBigDrv.PAR_COMMAND.CC_QUERY_TEMPERATURE_STATUS,
                new SBigDrv.QueryTemperatureStatusParams() { request = (ushort)SBigDrv.QUERY_TEMP_STATUS_REQUEST.TEMP_STATUS_ADVANCED2 },
                out SBigDrv.QueryTemperatureStatusResults2 status);
            // Any nonzero flag value counts as cooled.
            cooled = status.coolingEnabled != 0;
            set_point = status.ccdSetpoint;
            ccd_temperature = status.imagingCCDTemperature;
            ambient_temperature = status.ambientTemperature;
            power = status.imagingCCDPower;
            power_ratio = status.imagingCCDPower;
            return error;
        }

        /// <summary>
        /// Regulates on a temperature (degrees C) or, without temperature, drives the cooler at a
        /// fixed power (0 - 255); disabling switches regulation off.
        /// </summary>
        public SBigDrv.PAR_ERROR SetTemperatureRegulation(bool enable, bool use_temperature, double set_point)
        {
            // Power override: set_point is taken as cooler power, clamped, then truncated by the
            // cast, e.g. 300 gives 255, -5 gives 0, 127.6 gives 127.
            if (enable && !use_temperature)
                return Request(SBigDrv.PAR_COMMAND.CC_SET_TEMPERATURE_REGULATION, new SBigDrv.SetTemperatureRegulationParams()
                {
                    regulation = (ushort)SBigDrv.TEMPERATURE_REGULATION.REGULATION_OVERRIDE,
                    ccdSetpoint = (ushort)Math.Max(0, Math.Min(255, set_point))
                });

            // On and off use the second command form, which carries the set point as a double in
            // degrees C; when disabling, the set point is still sent.
            return Request(SBigDrv.PAR_COMMAND.CC_SET_TEMPERATURE_REGULATION2, new SBigDrv.SetTemperatureRegulationParams2()
            {
                regulation = (ushort)(enable ? SBigDrv.TEMPERATURE_REGULATION.REGULATION_ON : SBigDrv.TEMPERATURE_REGULATION.REGULATION_OFF),
                ccdSetpoint = set_point
            });
        }

        public SBigDrv.PAR_ERROR FreezeCooler(bool freeze)
        {
            // Only the regulation field is set; the set point stays at its default of 0.
            return Request(SBigDrv.PAR_COMMAND.CC_SET_TEMPERATURE_REGULATION2, new SBigDrv.SetTemperatureRegulationParams2()
            {
                regulation = (ushort)(freeze ? SBigDrv.TEMPERATURE_REGULATION.REGULATION_FREEZE : SBigDrv.TEMPERATURE_REGULATION.REGULATION_UNFREEZE)
            });
        }

        #endregion

        #region exposure and readout

        public SBigDrv.PAR_ERROR StartExposure(SBigDrv.StartExposureParams2 parameters)
        {
            return Request(SBigDrv.PAR_COMMAND.CC_START_EXPOSURE2, parameters);
        }

        public SBigDrv.PAR_ERROR EndExposure()
        {
            // Always ends the imaging CCD exposure, whatever CCD the exposure was started on.
            return Request(SBigDrv.PAR_COMMAND.CC_END_EXPOSURE, new SBigDrv.EndExposureParams() { ccd = SBigDrv.CCD_REQUEST.CCD_IMAGING });
        }

        /// <summary>
        /// The imaging CCD state is held in the two lowest bits of the exposure command status.
        /// </summary>
        public SBigDrv.PAR_ERROR IsExposureComplete(out bool complete)
        {
            // Asks for the status of CC_START_EXPOSURE2, the command StartExposure sends.
            SBigDrv.PAR_ERROR error = Request(SBigDrv.PAR_COMMAND.CC_QUERY_COMMAND_STATUS,
                new SBigDrv.QueryCommandStatusParams() { command = (ushort)SBigDrv.PAR_COMMAND.CC_START_EXPOSURE2 },
                out SBigDrv.QueryCommandStatusResults status);
            // Complete only when the query succeeded and the masked bits equal
            // CS_INTEGRATION_COMPLETE; a failed query reports not complete.
            complete = error == SBigDrv.PAR_ERROR.CE_NO_ERROR && (status.status & 0x03) == (ushort)SBigDrv.PAR_COMMAND_STATUS.CS_INTEGRATION_COMPLETE;
            return error;
        }

        /// <summary>
        /// Reads the window line by line. As for the other cameras, the first line read becomes
        /// the last row of the image unless flip_y is set; flip_x mirrors each row.
        /// </summary>
        public SBigDrv.PAR_ERROR GetImage(SBigDrv.StartReadoutParams parameters, out int[] image, bool flip_x, bool flip_y)
        {
            int width = parameters.width;
            int height = parameters.height;
            // Allocated before any driver call, so even when the readout fails to start the caller
            // receives a zero-filled width*height array.
            image = new int[width * height];

            SBigDrv.PAR_ERROR error = Request(SBigDrv.PAR_COMMAND.CC_START_READOUT, parameters);
            if (error != SBigDrv.PAR_ERROR.CE_NO_ERROR)
                return error;

            // Built once and reused for every line request, each of which reads the next line of
            // the same window.
            IntPtr ptrParams = ToBlock(new SBigDrv.ReadoutLineParams()
            {
                ccd = parameters.ccd,
                readoutMode = parameters.readoutMode,
                pixelStart = parameters.left,
                pixelLength = parameters.width
            });
            // At least one ushort is allocated so a zero width still gives a valid buffer.
            IntPtr ptrLine = Marshal.AllocHGlobal(Math.Max(1, width) * sizeof(ushort));
            short[] line = new short[width];
            try
            {
                // The loop stops after the first failing line request; the remaining rows stay
                // zero.
                for (int j = 0; j < height && error == SBigDrv.PAR_ERROR.CE_NO_ERROR; j++)
                {
                    error = SBigDrv.Request((short)SBigDrv.PAR_COMMAND.CC_READOUT_LINE, ptrParams, ptrLine);
                    Marshal.Copy(ptrLine, line, 0, width);
                    // Without flip_y the first line read lands in the last row: for height 3, j =
                    // 0, 1, 2 go to rows 2, 1, 0.
                    int row = flip_y ? j : height - 1 - j;
                    for (int i = 0; i < width; i++)
                        image[row * width + (flip_x ? width - 1 - i : i)] = (ushort)line[i];
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptrParams);
                Marshal.FreeHGlobal(ptrLine);
            }

            // End readout is sent once the readout has started, even after a line failure.
            SBigDrv.PAR_ERROR end_error = Request(SBigDrv.PAR_COMMAND.CC_END_READOUT, new SBigDrv.EndReadoutParams() { ccd = (SBigDrv.CCD_REQUEST)parameters.ccd });
            // A line error takes precedence over the end readout error.
            return error != SBigDrv.PAR_ERROR.CE_NO_ERROR ? error : end_error;
        }

        #endregion
    }
}
