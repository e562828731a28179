/*
 * Drives a camera reached through the ASCOM platform's Camera driver interface, for the shared
 * camera base class. Each instance owns a worker thread that creates the driver object on request.
 * CreateAscomCamera signals the worker through one event and waits up to 3 s on a second;
 * StopThread ends the worker on disconnect or application close. ConnectToDevice reads
 * capabilities, sizes, bit depth and cooling state into base fields. StartExposure programs
 * binning, subframe and duration, and GetImage copies the driver's pixel array into a
 * RallazoImageAcq, applying rotation and flips. Most driver errors are caught and turned into
 * sentinel values, false returns or log entries.
 */
using System;
using MilaVio.Img;
using System.Threading;
using System.Collections.Generic;
using ASCOM.DeviceInterface;
using ASCOM.Utilities;
using MilaVio.Common.Log;
using MilaVio.Common.Com;
using ASCOM.DriverAccess;
using MilaVio.Common.Context;
using MilaVio.Resources.Localization;
using System.Globalization;

namespace MilaVio.Device.Camera.Ascom
{
    public class AscomCamera : RallazoDevice_Camera
    {
        public static readonly string BrandName = "Ascom";
        /// <summary>
        /// Set by StopThread and read by the worker after each wake-up. The worker clears it again
        /// on exit, so a later worker starts with it false.
        /// </summary>
        private bool m_stopThread = false;
        /// <summary>
        /// Driver object created by the worker thread; null until CreateAscomCamera succeeds and
        /// again after Disconnect. Many members below read it without a null check and rely on
        /// their own try/catch instead.
        /// </summary>
        private ICameraV3 m_camera;
        /// <summary>
        /// Go/Done handshake: an AutoResetEvent releases one wait per Set, so each Go wakes the
        /// worker for a single creation pass and each Done releases one waiting CreateAscomCamera.
        /// </summary>
        AutoResetEvent m_evtThrd_Go = new AutoResetEvent(false);
        AutoResetEvent m_evtThrd_Done = new AutoResetEvent(false);
        /// <summary>
        /// Started once by the constructor; CreateAscomCamera replaces it with a new thread when
        /// this one is no longer alive.
        /// </summary>
        private System.Threading.Thread m_thread = new System.Threading.Thread((object o) => { Thread_CreateAscomObject(o); }) { Name = "RallazoAscomCamera" };
        /// <summary>
        /// Null when no device id is set or when its connection parameters are of another type.
        /// </summary>
        private ConnexionParameters_TextIdentifier ConnexionTextId { get { return m_deviceId?.ConnexionParameters as ConnexionParameters_TextIdentifier; } }
        /// <summary>
        /// Worker loop: it blocks on Go, leaves when a stop is requested, otherwise builds the
        /// driver from the text identifier if none exists yet, then signals Done. When an exception
        /// is thrown Done is not set, so the waiting CreateAscomCamera times out and returns false.
        /// An HResult of 9 ends the loop; any other HResult keeps the worker waiting for the next
        /// Go.
        /// </summary>
        private static void Thread_CreateAscomObject(object p_ascomCamera)
        {
            AscomCamera camera = p_ascomCamera as AscomCamera;
            while (true)
            {
                try
                {
                    camera.m_evtThrd_Go.WaitOne();

                    if (camera.m_stopThread)
                    {
                        break;
                    }

                    // A driver that already exists is kept, so a repeated request just signals
                    // Done at once.
                    if (camera.m_camera == null && camera.m_deviceId != null)
                    {
                        {
                            camera.m_camera = new ASCOM.DriverAccess.Camera(camera.ConnexionTextId.Identifier);
                        }
                    }

                    camera.m_evtThrd_Done.Set();
                }
                catch (Exception e)
                {
                    if (e.HResult == 9)
                    {
                        break;
                    }
                }
            }
            // Reset so the next worker, started by CreateAscomCamera, does not exit at its first
            // wake-up.
            camera.m_stopThread = false;
        }

        /// <summary>
        /// Returns true when the worker finished a pass within 3 s. m_camera can still be null
        /// after a true result if m_deviceId was null. On a false result the worker stays alive and
        /// can serve a later request.
        /// </summary>
        private bool CreateAscomCamera()
        {
            if (!m_thread.IsAlive)
            {
                // A System.Threading.Thread cannot be restarted once it has run, so a new thread
                // is created before Start.
                m_thread = new System.Threading.Thread((object o) => { Thread_CreateAscomObject(o); }) { Name = "RallazoAscomCamera" };
                m_thread.Start(this);
            }
            //ask the thread to create the camera
            m_evtThrd_Go.Set();

            //Wait for finish job
            if (!m_evtThrd_Done.WaitOne(3000))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The flag is set before signalling so that the woken worker sees it and breaks. Join
        /// waits at most 2 s and its result is ignored, so the thread may still be alive when this
        /// returns.
        /// </summary>
        private void StopThread()
        {
            //Stop the thread
            m_stopThread = true;
            m_evtThrd_Go.Set();
            m_thread.Join(2000);
        }

        /// <summary>
        /// Capability getters: each reads the driver once and turns any exception into a sentinel
        /// (-1, false, an empty string or NaN) that callers test for. For example, ConnectToDevice
        /// treats a NaN temperature as not readable.
        /// </summary>
        private int CameraXSize { get { try { return m_camera.CameraXSize; } catch (Exception ex) { Console.WriteLine("Ascom Camera X Size unavailable"); string a = ex.Message; } return -1; } }
        private int CameraYSize { get { try { return m_camera.CameraYSize; } catch (Exception ex) { Console.WriteLine("Ascom Camera Y Size unavailable"); string a = ex.Message; } return -1; ; } }
        private double LPixelSizeX { get { try { return m_camera.PixelSizeX; } catch (Exception ex) { Console.WriteLine("Ascom Camera pixel size X unavailable"); string a = ex.Message; } return -1; ; } }
        private double LPixelSizeY { get { try { return m_camera.PixelSizeY; } catch (Exception ex) { Console.WriteLine("Ascom Camera pixel size Y unavailable"); string a = ex.Message; } return -1; ; } }
        private bool LCanGetCoolerPower { get { try { return m_camera.CanGetCoolerPower; } catch (Exception ex) { Console.WriteLine("Ascom Camera can get cooler power unavailable"); string a = ex.Message; } return false; ; } }
        private bool CanSetCCDTemperature { get { try { return m_camera.CanSetCCDTemperature; } catch (Exception ex) { Console.WriteLine("Ascom Camera can set CCD temperature unavailable"); string a = ex.Message; } return false; ; } }
        private bool HasShutter { get { try { return m_camera.HasShutter; } catch (Exception ex) { Console.WriteLine("Ascom Camera HasShutter unavailable"); string a = ex.Message; } return false; ; } }
        private string SensorName { get { try { return m_camera.SensorName; } catch (Exception ex) { Console.WriteLine("Ascom Camera sensor name unavailable"); string a = ex.Message; } return ""; } }
        /// <summary>
        /// Read by ConnectToDevice, where a negative result selects the 0.06 s fallback.
        /// </summary>
        private double ExposureMin { get { try { return m_camera.ExposureMin; } catch { } return -1; } }
        private double lCoolerPower { get { try { return m_camera.CoolerPower; } catch (Exception ex) { Console.WriteLine("Ascom Camera cooler power unavailable"); string a = ex.Message; } return Double.NaN; ; } }
        private double HeatSinkTemperature { get { try { return m_camera.HeatSinkTemperature; } catch (Exception ex) { Console.WriteLine("Ascom Camera ambient temperature unavailable"); string a = ex.Message; } return Double.NaN; ; } }
        private double CCDTemperature { get { try { return m_camera.CCDTemperature; } catch (Exception ex) { Console.WriteLine("Ascom Camera current temperature unavailable"); string a = ex.Message; } return Double.NaN; ; } }
        /// <summary>
        /// Both accessors swallow driver errors. The getter yields NaN; the setter only writes to
        /// the console and leaves the driver value as it was.
        /// </summary>
        private double CCDTemperatureSetPoint
        {
            get
            {
                try
                {
                    return m_camera.SetCCDTemperature;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Ascom Camera CCD temperature setpoint unavailable : " + ex.Message);
                    string a = ex.Message;
                    return Double.NaN;
                }
                ;
            }

            set
            {
                try
                {
                    m_camera.SetCCDTemperature = value;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Can't set Ascom Camera CCD temperature : " + ex.Message);
                }
                ;
            }
        }



        /// <summary>
        /// Probes cooler support by reading CoolerOn: any exception means no cooler control. The
        /// value read is discarded.
        /// </summary>
        private bool CanCool { get { try { bool coolerOn = m_camera.CoolerOn; return true; } catch (Exception ex) { string a = ex.Message; return false; } ; } }



        /// <summary>
        /// Returns false with gain 0 when the driver throws; GetImage writes the GAIN header key
        /// only on true.
        /// </summary>
        private bool GetGain(out short gain)
        {
            try
            {
                gain = m_camera.Gain;
            }
            catch (Exception e)
            {
                string a = e.Message;
                gain = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same pattern as GetGain, used for the OFFSET header key.
        /// </summary>
        private bool GetOffset(out int offset)
        {
            try
            {
                offset = m_camera.Offset;
            }
            catch (Exception e)
            {
                string a = e.Message;
                offset = 0;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Starts with an empty text identifier, subscribes StopThread to application close, and
        /// starts the worker, which then blocks until the first Go.
        /// </summary>
        public AscomCamera() : base()
        {
            m_deviceId.ConnexionParameters = new ConnexionParameters_TextIdentifier("");
            RallazoRunningContext.OnCloseMilaVio += OnCloseApp;
            m_thread.Start(this);
        }

        private void OnCloseApp(object sender, EventArgs e)
        {
            StopThread();
        }

        /// <summary>
        /// Returns a single generic ASCOM entry with an empty identifier when the platform check
        /// passes, otherwise an empty list. The actual driver is picked later by Connect.
        /// </summary>
        new public static List<DetectedDeviceItem> DetectDevice()
        {
            RallazoLogger.LogInfo(string.Format(RallazoStrings.Camera_DetectDevice, BrandName), LogLevel.Expert);
            List<DetectedDeviceItem> outDeviceList = new List<DetectedDeviceItem>();

            //check version
            if (IsAvailable())
            {
                DetectedDeviceItem deviceItem = new DetectedDeviceItem
                {
                    DeviceType = ERallazoDeviceType.Camera,
                    Name = BrandName,
                    SerialNumber = "",
                    Class = typeof(AscomCamera),
                    ImageName = "Ascom-LogoShort.jpg",
                    ConnexionParameters = new ConnexionParameters_TextIdentifier("")
                };
                outDeviceList.Add(deviceItem);
            }
            return outDeviceList;
        }

        /// <summary>
        /// Builds a Version from the platform's major, minor, service pack and build numbers and
        /// requires at least 6.5.0.0. For example, 6.4.1.2900 fails and logs a warning. Any
        /// exception thrown inside the try yields false without logging.
        /// </summary>
        public static bool IsAvailable()
        {
            try
            {
                System.Version platformVersion;
                // instantiate a Util object
                using (Util deviceUtilities = new Util())
                {

                    double julianDate = deviceUtilities.JulianDate;
                    double platformVersionNumber = deviceUtilities.PlatformVersion;
                    int PlatformVersionMajor, PlatformVersionMinor, PlatformVersionServicePack, PlatformVersionBuild;
                    PlatformVersionMajor = deviceUtilities.MajorVersion;
                    PlatformVersionMinor = deviceUtilities.MinorVersion;
                    PlatformVersionServicePack = deviceUtilities.ServicePack;
                    PlatformVersionBuild = deviceUtilities.BuildNumber;

                    platformVersion = new System.Version(PlatformVersionMajor, PlatformVersionMinor, PlatformVersionServicePack, PlatformVersionBuild);
                }
                System.Version neededVersion = new System.Version(6, 5, 0, 0);
                if (platformVersion >= neededVersion)
                {
                    return true;
                }
                else
                {
                    RallazoLogger.LogWarning(string.Format(RallazoStrings.Camera_IsAvailable_notSupported, BrandName, platformVersion, neededVersion), LogLevel.Basic);
                }
            }
            catch (Exception e)
            {
                string a = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Acts only when a driver exists: it clears Connected on the driver, disposes it, drops
        /// the reference and stops the worker. If a step throws, the error is logged and the
        /// remaining steps, including resetting Connected, are skipped.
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
                    m_camera.Dispose();
                    m_camera = null;
                    StopThread();
                    Connected = false;
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogError(string.Format(RallazoStrings.Camera_disconnect_failure, BrandName, ex.Message), LogLevel.Basic);
                }
            }
        }

        /// <summary>
        /// When the device item carries no usable identifier, the ASCOM chooser is shown and its
        /// choice is stored back into p_inDeviceId before connecting, so later connections with the
        /// same item reuse the selection.
        /// </summary>
        public override bool Connect(DetectedDeviceItem p_inDeviceId, bool show_connexion_dialog = false)
        {
            if (!IsAvailable())
            {
                return false;
            }

            ConnexionParameters_TextIdentifier param = p_inDeviceId.ConnexionParameters as ConnexionParameters_TextIdentifier;
            if (param == null || param.Identifier == "")
            {
                try
                {
                    // The chooser opens with no driver preselected; an exception from it aborts
                    // the connection.
                    p_inDeviceId.ConnexionParameters = new ConnexionParameters_TextIdentifier(ASCOM.DriverAccess.Camera.Choose(""));
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogError(string.Format(RallazoStrings.Camera_connect_failure, BrandName, ex.Message), LogLevel.Basic);
                    return false;
                }
            }
            return ConnectToDevice(p_inDeviceId);
        }

        /// <summary>
        /// Order matters here. Any previous driver is closed first, the base implementation is
        /// given p_inDeviceId, and only then does the worker build a new driver from the identifier
        /// in m_deviceId. Connected is set only after that. Each capability below is read once here
        /// and cached in base fields.
        /// </summary>
        protected override bool ConnectToDevice(DetectedDeviceItem p_inDeviceId)
        {
            //return if ASCOM not installed
            if (!IsAvailable())
            {
                return false;
            }

            // close previously opened camera
            Disconnect();

            base.ConnectToDevice(p_inDeviceId);
            try
            {
                if (!CreateAscomCamera())
                {
                    return false;
                }

                m_camera.Connected = true;
                base.Connected = true;

                // Supported binnings are the powers of two up to the driver maximum. MaxBinX 4
                // gives 1, 2, 4, and MaxBinX 3 gives 1, 2.
                List<short> lstSupportedBinX = new List<short>(8);

                for (short i = 1; i <= m_camera.MaxBinX; i *= 2)
                {
                    lstSupportedBinX.Add(i);
                }

                List<short> lstSupportedBinY = new List<short>(8);

                for (short i = 1; i <= m_camera.MaxBinY; i *= 2)
                {
                    lstSupportedBinY.Add(i);
                }

                m_arBinningCapacityX = lstSupportedBinX.ToArray();
                m_arBinningCapacityY = lstSupportedBinY.ToArray();

                m_CanAbortExposure = m_camera.CanAbortExposure;
                m_CanCameraCrop = true;

                //cooling control
                m_CanActivateCooler = this.CanCool;
                m_CanGetCoolerPower = this.LCanGetCoolerPower;
                // A NaN from the sentinel getter marks the temperature as not readable.
                m_CanGetCCDTemperature = !Double.IsNaN(this.CCDTemperature);
                m_CanGetAmbientTemperature = !Double.IsNaN(this.HeatSinkTemperature);

                //guiding
                m_CanGuide = m_camera.CanPulseGuide;


                //cooler capacities
                m_CanSetCoolerPower = false;
                m_CanSetCoolerTemperature = m_camera.CanSetCCDTemperature;

                // Full sensor size in unbinned pixels. StartExposure uses it as the default frame
                // and to mirror a vertical crop.
                m_CCDSizeX = (ushort)CameraXSize;
                m_CCDSizeY = (ushort)CameraYSize;

                // Runs after the capability flags are set, because it only reads the values those
                // flags allow.
                RefreshCoolerStatus();
                // Finds the smallest bit count whose range reaches MaxADU: 65535 stops at 16 (2^16
                // = 65536), and 4095 stops at 12.
                m_BitPerPixel = 1;
                while (Math.Pow(2, m_BitPerPixel) < m_camera.MaxADU)
                {
                    m_BitPerPixel++;
                }

                m_PixelSizeX = this.LPixelSizeX;
                m_PixelSizeY = this.LPixelSizeY;

                SerialNumber = "";
                p_inDeviceId.SerialNumber = "";
                Model = m_camera.Description;
                m_deviceId.VendorName = Model;
                Vendor = "Ascom";
                this.DeviceImageSourceName = "Ascom-LogoShort.jpg";

                //read the camera cooling setpoint if possible
                if (this.CanSetCCDTemperature)
                {
                    CoolerTemperatureSetPoint_deg = this.CCDTemperatureSetPoint;
                }

                // Minimum exposure in seconds. When the driver cannot report it (-1), 0.06 s is
                // used, and StartExposure raises shorter requests to this value.
                m_exposureMin = this.ExposureMin;
                if (this.ExposureMin < 0)
                {
                    m_exposureMin = 0.06;
                }

                RallazoLogger.LogInfo(String.Format(RallazoStrings.AscomCamMinExposure, m_exposureMin.ToString("0.000")), LogLevel.Basic);
                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Camera_connect_failure, BrandName, ex.Message), LogLevel.Basic);
            }
            return false;
        }

        /// <summary>
        /// Locks the base class's shared m_lock, which StartExposure also takes, so status polling
        /// does not interleave with exposure setup. Each value is read only if the matching
        /// capability was detected at connect. Returns false when not connected or when a driver
        /// call throws.
        /// </summary>
        public override bool RefreshCoolerStatus()
        {
            lock (RallazoDevice_Camera.m_lock)
            {
                try
                {
                    if (this.Connected == false)
                    {
                        return false;
                    }
                    if (CanActivateCooler == true)
                    {
                        m_IsCoolerActivated = m_camera.CoolerOn;
                    }
                    if (CanGetCCDTemperature == true && m_camera != null)
                    {
                        m_TemperatureCCD_deg = this.CCDTemperature;
                    }

                    if (CanGetAmbientTemperature == true && m_camera != null)
                    {
                        m_TemperatureAmbient_deg = this.HeatSinkTemperature;
                    }

                    if (CanGetCoolerPower == true && m_camera != null)
                    {
                        m_CoolerPower = this.lCoolerPower;
                    }

                    if (CanSetCCDTemperature == true)
                    {
                        CoolerTemperatureSetPoint_deg = this.CCDTemperatureSetPoint;
                    }


                    return true;
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogError(string.Format(RallazoStrings.Camera_GetCurrentStatus_failed, Model, ex.Message), LogLevel.Basic);
                }
                return false;
            }

        }

        /// <summary>
        /// Writes the set point to the driver floored to a whole degree (-10.5 becomes -11, and 5.9
        /// becomes 5). It then switches the cooler on and lets the base record the state. Does
        /// nothing and returns false when no driver exists or cooler control was not detected.
        /// </summary>
        public override bool ActivateCooler(bool p_inUseTemperature)
        {
            try
            {
                if (m_camera != null && CanActivateCooler == true)
                {
                    if (this.CanSetCCDTemperature)
                    {
                        int intPart = (int)Math.Floor(this.CoolerTemperatureSetPoint_deg);
                        m_camera.SetCCDTemperature = intPart;
                    }
                    m_camera.CoolerOn = true;
                    return base.ActivateCooler(p_inUseTemperature);
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Camera_ActivateCooler_failure, BrandName, ex.Message), LogLevel.Basic);
            }
            return false;
        }

        /// <summary>
        /// Mirror of ActivateCooler, without touching the set point.
        /// </summary>
        public override bool DesactivateCooler()
        {
            try
            {
                if (m_camera != null && CanActivateCooler == true)
                {
                    m_camera.CoolerOn = false;
                    return base.DesactivateCooler();
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Camera_DesactivateCooler_failure, BrandName, ex.Message), LogLevel.Basic);
            }
            return false;
        }

        private double m_startExposure_ms;
        private double m_exposureMin;

        /// <summary>
        /// StartRun is called before the lock and before any check, so it runs even when the
        /// exposure is then refused. Returns false when no driver exists, the camera is not idle,
        /// or a driver call throws.
        /// </summary>
        public override bool StartExposure(double p_inExposure_ms)
        {
            base.StartRun(null);
            lock (m_lock)
            {


                try
                {
                    if (m_camera != null)
                    {
                        if (m_camera.CameraState != CameraStates.cameraIdle)
                        {
                            RallazoLogger.LogWarning(string.Format(RallazoStrings.Camera_StartExposure_busyWarning, BrandName, m_camera.CameraState.ToString()), LogLevel.Basic);
                            return false;
                        }

                        // Binning is set before the frame geometry, because the frame values below
                        // are divided by it.
                        if (m_camera.BinX != BinningX)
                        {
                            m_camera.BinX = BinningX;
                        }
                        if (m_camera.BinY != BinningY)
                        {
                            m_camera.BinY = BinningY;
                        }

                        int xStart = 0;
                        int yStart = 0;
                        int ccdWith = this.CCDSizeX;
                        int ccdHeight = this.CCDSizeY;

                        // Crop values are treated as unbinned pixels. A vertical crop is measured
                        // from the opposite edge: sensor height 1000, crop height 200 and StartY
                        // 100 give a driver StartY of 700.
                        if (Crop.HorizontalCropEnabled)
                        {
                            xStart = Crop.StartX;
                            ccdWith = Crop.Width;
                        }

                        if (Crop.VerticalCropEnabled)
                        {
                            yStart = this.CCDSizeY - Crop.Height - Crop.StartY;
                            ccdHeight = Crop.Height;
                        }

                        // Each value is written, then read back from the driver and divided by the
                        // binning. For example, a 1000-pixel crop width at BinningX 2 ends as NumX
                        // 500; integer division drops any remainder.
                        m_camera.StartX = xStart;
                        m_camera.StartY = yStart;
                        m_camera.NumX = ccdWith;
                        m_camera.NumY = ccdHeight;

                        //ascom frame configuration must be made AFTER Bin Config in any case
                        m_camera.StartX /= BinningX;
                        m_camera.StartY /= BinningY;
                        m_camera.NumX /= BinningX;
                        m_camera.NumY /= BinningY;

                        double exposureTime = 0; // Exposure time (seconds)

                        // Converts ms to s and enforces the minimum: 30 ms with a 0.06 s minimum
                        // is sent as 0.06 s, and m_startExposure_ms becomes 60.
                        if (p_inExposure_ms / 1000 < m_exposureMin)
                        {
                            exposureTime = m_exposureMin;
                        }
                        else
                        {
                            exposureTime = p_inExposure_ms / 1000;
                        }

                        // Kept for GetImage, for when the driver cannot report
                        // LastExposureDuration.
                        m_startExposure_ms = exposureTime * 1000;

                        // The second argument requests a light frame.
                        m_camera.StartExposure(exposureTime, true);

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogError(string.Format(RallazoStrings.Camera_StartExposure_failed, BrandName, ex.Message), LogLevel.Basic);
                }
                return false;
            }

        }

        /// <summary>
        /// Does nothing when the driver reported at connect that it cannot abort; errors are only
        /// logged.
        /// </summary>
        public override void Abort()
        {
            if (CanAbortExposure == true)
            {
                try
                {
                    m_camera.AbortExposure();
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogError(string.Format(RallazoStrings.Camera_Abort_failed, BrandName, ex.Message), LogLevel.Basic);
                }
            }
        }

        /// <summary>
        /// Driver errors are logged and reported as not ready.
        /// </summary>
        public override bool IsImageReady()
        {
            bool ret = false;
            try
            {
                ret = m_camera.ImageReady;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Camera_IsImageReady_failed, BrandName, ex.Message), LogLevel.Expert, true);
            }
            return ret;
        }

        /// <summary>
        /// The duration comes from the driver, or else from the value stored by StartExposure. The
        /// start time is parsed from the driver's string with the current culture, assumed UTC, or
        /// else extrapolated as now minus the duration. The driver array is indexed [x, y],
        /// transposed when Rotate is set, then copied row by row into DATA. Returns true on every
        /// path that does not throw; exceptions from ImageArray or the copy reach the caller.
        /// </summary>
        public override bool GetImage(out RallazoImageAcq p_outImage, out DateTime p_outStartDate, out double p_outExposureDuration_ms)
        {
            p_outImage = new RallazoImageAcq();

            try
            {
                p_outExposureDuration_ms = m_camera.LastExposureDuration * 1000;
            }
            catch (Exception ex2)
            {
                RallazoLogger.LogInfo(ex2.Message + "Using Privito acquisition exposure parameter.", LogLevel.Expert);
                p_outExposureDuration_ms = m_startExposure_ms;
            }

            //take extrapolation
            DateTime lastExposureStartTime = DateTime.Now.AddMilliseconds(-p_outExposureDuration_ms);
            try
            {
                if (!DateTime.TryParse(m_camera.LastExposureStartTime, CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal, out p_outStartDate))
                {
                    p_outStartDate = lastExposureStartTime;
                }
            }
            catch (Exception ex1)
            {
                RallazoLogger.LogInfo(String.Format(RallazoStrings.Camera_GetImage_LastExposureError, BrandName, ex1.Message), LogLevel.Expert);
                p_outStartDate = lastExposureStartTime;
            }

            // This cast throws if the driver returns an array of another element type.
            int[,] arrayImage = (int[,])m_camera.ImageArray;

            int acqArrayWidth = arrayImage.GetLength(0);
            int acqArrayHeight = arrayImage.GetLength(1);

            //rotate here before image spec consolidation
            if (Rotate)
            {
                int[,] arrayImageTmp = new int[acqArrayHeight, acqArrayWidth];

                for (int i = 0; i < acqArrayWidth; i++)
                {
                    for (int j = 0; j < acqArrayHeight; j++)
                    {
                        arrayImageTmp[j, i] = arrayImage[i, j];
                    }
                }

                int iTmp = acqArrayHeight;
                acqArrayHeight = acqArrayWidth;
                acqArrayWidth = iTmp;
                arrayImage = arrayImageTmp;
            }

            RallazoImage_Characteristics imageCharact = new RallazoImage_Characteristics();
            imageCharact.Width = acqArrayWidth;
            imageCharact.Height = acqArrayHeight;
            // Capacity is fixed at 65535 rather than derived from the driver's MaxADU.
            imageCharact.MaxPixelAduCapacity = 65535;
            imageCharact.PixelSizeWidth_mm = m_camera.PixelSizeX;
            imageCharact.PixelSizeHeight_mm = m_camera.PixelSizeY;
            imageCharact.Exposure_ms = (int)p_outExposureDuration_ms;
            imageCharact.BinningX = m_camera.BinX;
            imageCharact.BinningY = m_camera.BinY;

            // The origin offset uses the crop's own StartY, not the mirrored value sent to the
            // driver.
            imageCharact.OriginOffset_X = Crop.HorizontalCropEnabled ? Crop.StartX : 0;
            imageCharact.OriginOffset_Y = Crop.VerticalCropEnabled ? Crop.StartY : 0;


            p_outImage.Init(imageCharact);

            // By default rows are stored bottom-up: source row j goes to destination row
            // height-j-1, so with height 4, row 0 lands at row 3. FlipY keeps the source order
            // instead. FlipX mirrors each row the same way within the row.
            for (int j = 0; j < acqArrayHeight; j++)
            {
                int idxBase = FlipY ? j * acqArrayWidth : (acqArrayHeight - j - 1) * acqArrayWidth;
                for (int i = 0; i < acqArrayWidth; i++)
                {
                    int idx = FlipX ? idxBase + (acqArrayWidth - i - 1) : idxBase + i;
                    p_outImage.DATA[idx++] = arrayImage[i, j];
                }
            }

            // Gain and offset go into the header only when the driver reports them.
            short nGain = 0;
            if (GetGain(out nGain))
            {
                p_outImage.m_header.SetKey("GAIN", nGain);
            }

            int nOffset = 0;
            if (GetOffset(out nOffset))
            {
                p_outImage.m_header.SetKey("OFFSET", nOffset);
            }

            return true;
        }

        /// <summary>
        /// Direction is cast straight to the ASCOM GuideDirections value, and Duration is passed as
        /// milliseconds. Nothing is sent unless a driver exists and pulse guiding was detected at
        /// connect.
        /// </summary>
        public override void Guide(int Direction, int Duration)
        {
            try
            {
                if (m_camera != null && CanGuide)
                {
                    m_camera.PulseGuide((GuideDirections)Direction, Duration);
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.Camera_Guide_error, BrandName, ex.Message), LogLevel.Basic);
            }
        }

        /// <summary>
        /// Maps ASCOM states onto the application's states: download and reading both become
        /// ReadingCCD, and waiting counts as Idle. Any unlisted state or driver exception gives
        /// Error, and having no driver gives NotConnected.
        /// </summary>
        public override RallazoCameraStatus GetCurrentStatus()
        {
            try
            {
                if (m_camera == null)
                {
                    return RallazoCameraStatus.NotConnected;
                }
                switch (m_camera.CameraState)
                {
                    case CameraStates.cameraDownload:
                    case CameraStates.cameraReading:
                        {
                            return RallazoCameraStatus.ReadingCCD;
                        }
                    case CameraStates.cameraError:
                        {
                            return RallazoCameraStatus.Error;
                        }
                    case CameraStates.cameraExposing:
                        {
                            return RallazoCameraStatus.Exposing;
                        }
                    case CameraStates.cameraIdle:
                        {
                            return RallazoCameraStatus.Idle;
                        }
                    case CameraStates.cameraWaiting:
                        {
                            return RallazoCameraStatus.Idle;
                        }
                }
                return RallazoCameraStatus.Error;
            }
            catch (Exception ex)
            {
                string a = ex.Message;
            }
            return RallazoCameraStatus.Error;;

        }
        /// <summary>
        /// Opens the driver's own setup dialog, only while connected; returns true if that call
        /// does not throw.
        /// </summary>
        public override bool EditCustomProperty()
        {
            if (this.Connected == true)
            {
                try
                {
                    m_camera.SetupDialog();
                    return true;
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogError(String.Format(RallazoStrings.Camera_EditCustomProperty_error, BrandName, ex.Message), LogLevel.Basic);
                }
            }
            return false;
        }
    }
}
