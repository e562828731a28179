// Stand-in for ASCOM.DriverAccess.Camera (ASCOM Platform, not served here). No ASCOM driver can
// be installed on this machine, so the one driver it knows is a plain simulated camera: it keeps
// the settings it is given, times the exposure it is asked for and then hands over a dark frame
// of the requested size. Members are those MilaVio's AscomCamera calls.
using System;
using System.Globalization;
using ASCOM.DeviceInterface;

namespace ASCOM.DriverAccess
{
    public class Camera : ICameraV3
    {
        public const string SimulatorId = "ASCOM.Simulator.Camera";

        DateTime m_exposureStart;
        double m_exposureDuration;
        bool m_exposing;
        bool m_imageReady;
        int[,] m_image;

        /// <summary>
        /// Any ProgID other than the simulator's makes this stub throw ArgumentException, while the
        /// real class loads whichever camera driver is registered under that ProgID.
        /// </summary>
        public Camera(string progId)
        {
            if (progId != SimulatorId)
                throw new ArgumentException("ASCOM driver not registered: " + progId);
        }

        /// <summary>The chooser lists the drivers installed: here the simulator only.</summary>
        public static string Choose(string progId) { return SimulatorId; }

        public bool Connected { get; set; }
        public string Description { get { return "Camera simulator"; } }
        public string SensorName { get { return ""; } }
        public int CameraXSize { get { return 1024; } }
        public int CameraYSize { get { return 768; } }
        public double PixelSizeX { get { return 5.4; } }
        public double PixelSizeY { get { return 5.4; } }
        public short MaxBinX { get { return 4; } }
        public short MaxBinY { get { return 4; } }
        public short BinX { get; set; } = 1;
        public short BinY { get; set; } = 1;
        public int StartX { get; set; }
        public int StartY { get; set; }
        public int NumX { get; set; } = 1024;
        public int NumY { get; set; } = 768;
        public int MaxADU { get { return 65535; } }
        public double ExposureMin { get { return 0.001; } }
        public bool HasShutter { get { return false; } }
        public bool CanAbortExposure { get { return true; } }
        public bool CanPulseGuide { get { return false; } }
        public bool CanGetCoolerPower { get { return false; } }
        public bool CanSetCCDTemperature { get { return true; } }
        public bool CoolerOn { get; set; }
        public double CoolerPower { get { throw new NotImplementedException("CoolerPower"); } }
        public double HeatSinkTemperature { get { return 20.0; } }
        /// <summary>
        /// This stub reads back the setpoint as soon as the cooler is on, and the fixed heat-sink
        /// value otherwise, where a real camera reports the sensor's measured temperature.
        /// </summary>
        public double CCDTemperature { get { return CoolerOn ? SetCCDTemperature : HeatSinkTemperature; } }
        public double SetCCDTemperature { get; set; }
        public short Gain { get { return 0; } }
        public int Offset { get { return 0; } }
        public double LastExposureDuration { get; private set; }
        public string LastExposureStartTime { get; private set; } = "";

        public CameraStates CameraState
        {
            get
            {
                Update();
                return m_exposing ? CameraStates.cameraExposing : CameraStates.cameraIdle;
            }
        }

        public bool ImageReady { get { Update(); return m_imageReady; } }

        public object ImageArray
        {
            get
            {
                if (!ImageReady)
                    throw new InvalidOperationException("No image ready");
                return m_image;
            }
        }

        /// <summary>
        /// Light is ignored, so every frame comes out the same, whereas a real camera takes a dark
        /// frame when it is false.
        /// </summary>
        public void StartExposure(double Duration, bool Light)
        {
            if (!Connected)
                throw new InvalidOperationException("Camera not connected");
            if (Duration < 0 || NumX <= 0 || NumY <= 0 || (StartX + NumX) * BinX > CameraXSize || (StartY + NumY) * BinY > CameraYSize)
                throw new ArgumentException("Invalid exposure or frame");
            m_image = new int[NumX, NumY];
            m_exposureStart = DateTime.UtcNow;
            m_exposureDuration = Duration;
            m_exposing = true;
            m_imageReady = false;
        }

        public void AbortExposure()
        {
            m_exposing = false;
            m_imageReady = false;
        }

        /// <summary>Ends the exposure once its time has run out.</summary>
        void Update()
        {
            if (m_exposing && (DateTime.UtcNow - m_exposureStart).TotalSeconds >= m_exposureDuration)
            {
                m_exposing = false;
                m_imageReady = true;
                LastExposureDuration = m_exposureDuration;
                LastExposureStartTime = m_exposureStart.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
        }

        public void PulseGuide(GuideDirections Direction, int Duration)
        {
            throw new NotImplementedException("PulseGuide");
        }

        /// <summary>
        /// Shows nothing in this stub, while the real method opens the driver's setup dialog.
        /// </summary>
        public void SetupDialog() { }

        public void Dispose() { Connected = false; }
    }
}
