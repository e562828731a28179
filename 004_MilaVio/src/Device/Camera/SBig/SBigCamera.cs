/*
 * Drives one camera through the SBig driver wrapper held in m_cam, filling the base camera's
 * capability and geometry fields when it connects. ConnectToDevice takes the numeric device type
 * stored in the detected item's connection parameters, starts the device and establishes the link,
 * then reads binning, serial number, frame size, pixel size and cooler state. An exposure runs as
 * StartExposure, then repeated IsImageReady polls, then GetImage; StartExposure records the
 * rounded duration and the start time that GetImage hands back. Cooler methods turn the base
 * class's set points into temperature-regulation calls, and Disconnect, also run from the
 * finalizer, switches regulation off before closing the device and the driver.
 */
using MilaVio.Common.Com;
using MilaVio.Common.Log;
using MilaVio.Device.Camera.SBig.Base;
using MilaVio.Resources.Localization;
using System;

namespace MilaVio.Device.Camera.SBig
{
    /// <summary>
    /// SBig camera class
    /// </summary>
    public class SBigCamera :
        RallazoDevice_Camera,
        IRallazoDevice_Camera,
        IRallazoDevice
    {
        /// <summary>
        /// Used as the Vendor value on connect and as the brand argument in the log messages of
        /// this file and of SBigEnum.
        /// </summary>
        public static readonly string BrandName = "SBig";

        #region member

        /// <summary>
        /// link to camera device
        /// </summary>
        private CSBigCam m_cam = new CSBigCam();

        /// <summary>
        /// Returns null when the connection parameters are of another type; ConnectToDevice then
        /// fails on the null reference and its catch logs a connection failure.
        /// </summary>
        private ConnexionParameters_NumericIdentifier ConnexionId {
            get
            {
                return m_deviceId.ConnexionParameters as ConnexionParameters_NumericIdentifier;
            }
        }

        /// <summary>
        /// Duration of the lastest exposure.
        /// </summary>
        uint m_lastExposureDuration_ms;

        /// <summary>
        /// DateTime of the lastest exposure.
        /// </summary>
        DateTime m_dtLastStartExposureTime;

        #endregion

        /// <summary>
        /// Runs Disconnect when the object is collected, so the cooler is switched off and the
        /// device closed even if the owner never disconnected; exceptions raised inside
        /// Disconnect's try are logged rather than thrown.
        /// </summary>
        ~SBigCamera()
        {
            this.Disconnect();
        }

        #region IRallazoDevice Implementation

        /// <summary>
        /// Returns true only when the device starts, the link is established and the rest of the
        /// setup completes without throwing; each failure path logs and returns false.
        /// </summary>
        protected override bool ConnectToDevice(DetectedDeviceItem p_inDeviceId)
        {
            try
            {
                // Ask SBig driver to connect to the device
                SBigDrv.PAR_ERROR errOpenDevice;
                // The identifier is the driver device type, which SBigEnum.DetectDevice builds as
                // DEV_USB1 plus the USB slot index; the enum name below is only used in the log
                // line.
                ushort deviceType = (ushort)ConnexionId.Identifier;
                string strDeviceType = ((SBigDrv.SBIG_DEVICE_TYPE)(deviceType)).ToString();

                // Prepare connection
                SBigDrv.OpenDeviceParams opDevParam = new SBigDrv.OpenDeviceParams();
                opDevParam.deviceType = deviceType;
                opDevParam.ipAddress = 0;
                opDevParam.lptBaseAddress = 0;

                RallazoLogger.LogInfo("Creating the SBIGCam Object on " + strDeviceType + "...", LogLevel.Expert);
                errOpenDevice = m_cam.StartDevice(opDevParam);
                // A device the driver reports as not closed is used as is, so a connection left
                // open earlier does not stop a new connect.
                if (errOpenDevice == SBigDrv.PAR_ERROR.CE_NO_ERROR || errOpenDevice == SBigDrv.PAR_ERROR.CE_DEVICE_NOT_CLOSED)
                {
                    SBigDrv.PAR_ERROR errEtbLink = m_cam.EstablishLink();
                    if (errEtbLink == SBigDrv.PAR_ERROR.CE_NO_ERROR)
                    {
                        // Connected is set before the queries below because RefreshCoolerStatus
                        // returns false without asking the driver while Connected is false.
                        Connected = true;
                        RallazoLogger.LogInfo(string.Format(RallazoStrings.SBigCamera_ConnectToDevice_EtablishLinkSuccess, m_cam.GetCameraTypeString()), LogLevel.Basic);
                        this.Model = m_cam.GetCameraTypeString();

                        // Read the binning capacity
                        int widthModes, heightModes;

                        // A failed binning query is only logged; the arrays below are still sized
                        // from whatever counts the call produced.
                        SBigDrv.PAR_ERROR bwRes = m_cam.GetBinningCapacity(out widthModes, out heightModes);

                        if (bwRes != SBigDrv.PAR_ERROR.CE_NO_ERROR)
                            RallazoLogger.LogInfo(string.Format(RallazoStrings.Camera_ConnectToDevice_BinningCapacityFailure, BrandName, bwRes), LogLevel.Basic);

                        // Binning factors are listed as 1 to N, so three width modes give {1, 2,
                        // 3}; StartExposure and GetImage turn the chosen factor back into a
                        // readout mode of factor minus one, so binning 2 becomes mode 1.
                        this.m_arBinningCapacityX = new short[widthModes];
                        for (int i = 0; i < widthModes; ++i)
                            this.m_arBinningCapacityX[i] = (short)(i + 1);

                        this.m_arBinningCapacityY = new short[heightModes];
                        for (int i = 0; i < heightModes; ++i)
                            this.m_arBinningCapacityY[i] = (short)(i + 1);

                        // Read device information
                        string inSerialNumber;
                        m_cam.GetSerialNumber(out inSerialNumber);
                        SerialNumber = inSerialNumber;
                        Vendor = SBigCamera.BrandName;
                        Model = m_cam.GetCameraTypeString();

                        // The SBig camera can abort exposure
                        this.m_CanAbortExposure = true;

                        // Read camera geometry
                        ushort inCCDsizeX, inCCDsizeY;
                        // The CCD size is kept in unbinned pixels and is the default region
                        // whenever cropping is off for an axis.
                        m_cam.GetFullFrame(out inCCDsizeX, out inCCDsizeY);
                        this.m_CCDSizeX = inCCDsizeX;
                        this.m_CCDSizeY = inCCDsizeY;
                        // A fixed 16 bits per pixel matches the 65535 ADU ceiling that GetImage
                        // puts on each image.
                        this.m_BitPerPixel = 16;

                        // Prepare geometry
                        double inElectronPerADU;
                        m_cam.GetReadoutInfo(out m_PixelSizeX, out m_PixelSizeY, out inElectronPerADU);

                        this.m_CanCameraCrop = true;

                        // Prepare cooler
                        this.m_CanActivateCooler = true;
                        this.m_CanGetCoolerPower = true;
                        this.m_CanSetCoolerPower = false;
                        this.m_CanGetCCDTemperature = true;
                        this.m_CanGetAmbientTemperature = true;
                        this.m_CanSetCoolerTemperature = true;
                        this.m_CanSetCoolerPower = true;
                        // Reads the cooler state at once so the base temperature and set-point
                        // fields are filled as soon as the connection is made.
                        RefreshCoolerStatus();

                        // The logo is chosen from the model string with the same matching rules
                        // SBigEnum applies to USB names during detection.
                        this.DeviceImageSourceName = SBigEnum.GetImageName(this.Model);

                        RallazoLogger.LogInfo(string.Format(RallazoStrings.Camera_connect_success, BrandName, SerialNumber), LogLevel.Basic);
                        return true;
                    }
                    else
                    {
                        RallazoLogger.LogError(string.Format(RallazoStrings.SBigCamera_ConnectToDevice_EtablishLinkFailure, errEtbLink.ToString()), LogLevel.Basic);
                        return false;
                    }
                }
                else
                {
                    RallazoLogger.LogError(string.Format(RallazoStrings.Camera_connect_failure, BrandName, errOpenDevice.ToString()), LogLevel.Basic);
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Camera_connect_failure, BrandName, e.Message), LogLevel.Basic);
            }
            return false;
        }



        /// <summary>
        /// Turns regulation off while the device is still open, then closes the device, and closes
        /// the driver only when the device closed without error; any exception is logged, not
        /// rethrown.
        /// </summary>
        public override void Disconnect()
        {
            if (m_cam != null)
            {
                try
                {
                    RallazoLogger.LogInfo("Closing Devices...", LogLevel.Expert);
                    DesactivateCooler();
                    if (m_cam.CloseDevice() == SBigDrv.PAR_ERROR.CE_NO_ERROR)
                    {
                        RallazoLogger.LogInfo("Closing Drivers...", LogLevel.Expert);
                        m_cam.CloseDriver();
                    }
                }
                catch (Exception e)
                {
                    RallazoLogger.LogError(string.Format(RallazoStrings.Camera_disconnect_failure, BrandName, e.Message), LogLevel.Basic);
                }
            }
        }

        #endregion

        #region Cooler

        /// <summary>
        /// Refresh the information about the camera cooler.
        /// </summary>
        public override bool RefreshCoolerStatus()
        {
            if (Connected == false)
            {
                return false;
            }

            bool cooled;
            double tCCD, tAmbient, tCoolerSetPoint, tCoolerPower, ratioSetPoint;

            SBigDrv.PAR_ERROR error = m_cam.QueryTemperatureStatus(out cooled, out tCoolerSetPoint, out tCCD, out tAmbient, out tCoolerPower, out ratioSetPoint);
            // An exposure in progress still counts as a valid reading, so polling the cooler
            // during an exposure keeps the fields current.
            if (error == SBigDrv.PAR_ERROR.CE_NO_ERROR || error == SBigDrv.PAR_ERROR.CE_EXPOSURE_IN_PROGRESS)
            {
                m_TemperatureCCD_deg = tCCD;
                m_TemperatureAmbient_deg = tAmbient;
                m_IsCoolerActivated = cooled;
                m_CoolerPower = tCoolerPower;
                CoolerTemperatureSetPoint_deg = tCoolerSetPoint;
                CoolerPowerSetPoint_percent = ratioSetPoint;
                return true;
            }
            return false;
        }

        public override bool ActivateCooler(bool p_inUseTemperature)
        {
            // In power mode the percentage is scaled by 2.55, so 50 % becomes 127.5; in
            // temperature mode the set point goes to the driver in degrees unchanged.
            double setPoint = p_inUseTemperature ? this.CoolerTemperatureSetPoint_deg : CoolerPowerSetPoint_percent * 2.55; // Convert % to 0 - 255
            if (m_cam.SetTemperatureRegulation(true, p_inUseTemperature, setPoint) == SBigDrv.PAR_ERROR.CE_NO_ERROR)
            {
                // The base activation state changes only after the driver has accepted the
                // regulation request.
                return base.ActivateCooler(p_inUseTemperature);
            }
            return false;
        }

        public override bool DesactivateCooler()
        {
            // Regulation is switched off through a temperature-mode call carrying the current set
            // point; the base state is cleared only when the driver accepts it.
            if (m_cam.SetTemperatureRegulation(false, true, CoolerTemperatureSetPoint_deg) == SBigDrv.PAR_ERROR.CE_NO_ERROR)
            {
                return base.DesactivateCooler();
            }
            return false;
        }
        #endregion

        #region Image

        /// <summary>
        /// Launch the exposure.
        /// </summary>
        /// <param name="p_inExposure_ms">Time in ms.</param>
        public override bool StartExposure(double p_inExposure_ms)
        {
            StartRun(null);
            if (m_cam == null)
                return false;

            // Setting readout mode for bining
            m_cam.ReadoutMode = (ushort)(BinningX - 1);

            // Prepare exposure
            SBigDrv.StartExposureParams2 seParams = new SBigDrv.StartExposureParams2();
            seParams.ccd = (ushort)(SBigDrv.CCD_REQUEST.CCD_IMAGING); // CCD_IMAGING main CCD
            seParams.abgState = (ushort)SBigDrv.ABG_STATE7.ABG_LOW7; // No action on ABG
            seParams.openShutter = (ushort)(SBigDrv.SHUTTER_COMMAND.SC_OPEN_SHUTTER); // Open shutter
            // The exposure region is in unbinned CCD pixels, taken from the crop when that axis is
            // cropped and from the full frame otherwise; GetImage divides the same values by the
            // binning factor for readout.
            seParams.top = (ushort)(this.Crop.VerticalCropEnabled ? this.Crop.StartY : 0);
            seParams.left = (ushort)(this.Crop.HorizontalCropEnabled ? this.Crop.StartX : 0);
            seParams.height = (ushort)(this.Crop.VerticalCropEnabled ? this.Crop.Height : CCDSizeY);
            seParams.width = (ushort)(this.Crop.HorizontalCropEnabled ? this.Crop.Width : CCDSizeX);
            seParams.readoutMode = m_cam.ReadoutMode;
            // Below 10 ms the time is sent as whole milliseconds with bit 0x10000000 ORed in: 3.4
            // ms rounds to 3, is recorded as 3 and is sent as 0x10000003, and anything under 0.5
            // ms is raised to 1.
            if (p_inExposure_ms < 10)
            {
                seParams.exposureTime = (uint)(p_inExposure_ms + 0.5);
                if (seParams.exposureTime < 1)
                    seParams.exposureTime = 1;
                m_lastExposureDuration_ms = seParams.exposureTime;
                seParams.exposureTime |= 0x10000000u;
            }
            else
            {
                // From 10 ms up the time is sent in units of 10 ms, rounded to nearest: 1234 ms
                // gives 123.4 + 0.5, truncated to 123 units, and 1230 ms is recorded for GetImage.
                seParams.exposureTime = (uint)(p_inExposure_ms / 10.0 + 0.5);

                //The seconds value must be at least 1 ( > 0 )
                if (seParams.exposureTime < 1)
                    seParams.exposureTime = 1;
                m_lastExposureDuration_ms = seParams.exposureTime * 10;
            }

            SBigDrv.PAR_ERROR err = m_cam.StartExposure(seParams);
            // The start time is taken after the driver call returns and is stored even when the
            // start failed.
            m_dtLastStartExposureTime = DateTime.Now;
            if (err != SBigDrv.PAR_ERROR.CE_NO_ERROR)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Camera_StartExposure_failed, SBigCamera.BrandName, err), LogLevel.Basic);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Cancel the current exposure.
        /// </summary>
        public override void Abort()
        {
            // IsImageReady also ends the exposure once it is complete.
            if (m_cam != null)
                m_cam.EndExposure();
        }

        /// <summary>
        /// Check if the image is ready to download.
        /// </summary>
        /// <returns></returns>
        public override bool IsImageReady()
        {
            bool isReady = false;
            // A driver error throws instead of returning false, so callers that poll this method
            // must handle exceptions; the exposure is ended before true is returned, and GetImage
            // is expected to follow a true result.
            SBigDrv.PAR_ERROR err = m_cam.IsExposureComplete(out isReady);
            if (err != SBigDrv.PAR_ERROR.CE_NO_ERROR)
                throw new Exception(string.Format(RallazoStrings.Camera_IsImageReady_failed, BrandName, err.ToString()));
            if (isReady)
                m_cam.EndExposure();
            return isReady;
        }

        /// <summary>
        /// Get the image from the camera device.
        /// </summary>
        /// <param name="p_outImage">The data</param>
        /// <returns>True if the image is correctly downloaded, otherwise False.</returns>
        public override bool GetImage(out Img.RallazoImageAcq p_outImage, out DateTime p_outStartDate, out double p_outExposureDuration_ms)
        {
            // The outputs are set first, so a failed readout still returns the recorded start time
            // and duration along with an empty image.
            p_outImage = new Img.RallazoImageAcq();
            p_outExposureDuration_ms = m_lastExposureDuration_ms;
            p_outStartDate = m_dtLastStartExposureTime;

            // Freeze cooler temp. adjustment during readout.
            if (this.IsCoolerActivated)
                m_cam.FreezeCooler(true);

            int[] outArr;
            SBigDrv.StartReadoutParams srParams = new SBigDrv.StartReadoutParams();
            srParams.ccd = (ushort)(SBigDrv.CCD_REQUEST.CCD_IMAGING); // main CCD

            // Image origin
            srParams.left = (ushort)(this.Crop.HorizontalCropEnabled ? this.Crop.StartX : 0);
            // Readout geometry is in binned pixels: each crop or frame value is divided by
            // BinningX with integer division on both axes, so a 1001-pixel width at binning 2
            // reads 500.
            srParams.left /= (ushort)BinningX;
            srParams.top = (ushort)(this.Crop.VerticalCropEnabled ? this.Crop.StartY : 0);
            srParams.top /= (ushort)BinningX;

            // Image size
            srParams.width = (ushort)(this.Crop.HorizontalCropEnabled ? this.Crop.Width : CCDSizeX);
            srParams.width /= (ushort)BinningX;
            srParams.height = (ushort)(this.Crop.VerticalCropEnabled ? this.Crop.Height : CCDSizeY);
            srParams.height /= (ushort)BinningX;

            // Image binning
            srParams.readoutMode = (ushort)(BinningX - 1);

            bool isSuccesfull = true;
            // Flipping is done by the driver call; the width and height copied to the image are
            // the binned values sent to the driver.
            if (m_cam.GetImage(srParams, out outArr, this.FlipX, this.FlipY) != SBigDrv.PAR_ERROR.CE_NO_ERROR)
            {
                isSuccesfull = false;
            }
            else
            {
                p_outImage.DATA = outArr;
                p_outImage.Height = srParams.height;
                p_outImage.Width = srParams.width;
                // Use the 16 bits capacity for user displaying information.
                p_outImage.MaxPixelAduCapacity = 65535;
            }

            // unFreeze cooler temp. adjustment during readout.
            if (this.IsCoolerActivated)
                m_cam.FreezeCooler(false);

            // The cooler freeze taken before readout is released on both outcomes, provided
            // IsCoolerActivated has not changed during readout.
            return isSuccesfull;
        }

        #endregion

        #region MountCoupler implementation
        public override void Guide(int Direction, int Duration)
        {
        }
        #endregion

        #region StatusInformation implementation
        public override RallazoCameraStatus GetCurrentStatus()
        {
            bool inLinked;

            // Status comes from the link state alone: Idle when linked and NotConnected otherwise,
            // with no other value returned.
            m_cam.GetLinkStatus(out inLinked);
            if (inLinked)
            {
                return RallazoCameraStatus.Idle;
            }

            return RallazoCameraStatus.NotConnected;
        }
        #endregion
    }
}
