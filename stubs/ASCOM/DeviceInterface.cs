// Stand-in for ASCOM.DeviceInterface (ASCOM Platform, not served here): the camera interface and
// enums that MilaVio's AscomCamera calls, nothing more.
using System;

namespace ASCOM.DeviceInterface
{
    public enum CameraStates { cameraIdle, cameraWaiting, cameraExposing, cameraReading, cameraDownload, cameraError }

    public enum GuideDirections { guideNorth, guideSouth, guideEast, guideWest }

    /// <summary>
    /// Holds only part of the real ICameraV3, which also has members such as ReadoutModes,
    /// FastReadout, SubExposureDuration, Action and SupportedActions.
    /// </summary>
    public interface ICameraV3 : IDisposable
    {
        bool Connected { get; set; }
        string Description { get; }
        string SensorName { get; }
        CameraStates CameraState { get; }
        int CameraXSize { get; }
        int CameraYSize { get; }
        double PixelSizeX { get; }
        double PixelSizeY { get; }
        short MaxBinX { get; }
        short MaxBinY { get; }
        short BinX { get; set; }
        short BinY { get; set; }
        int StartX { get; set; }
        int StartY { get; set; }
        int NumX { get; set; }
        int NumY { get; set; }
        int MaxADU { get; }
        double ExposureMin { get; }
        bool HasShutter { get; }
        bool CanAbortExposure { get; }
        bool CanPulseGuide { get; }
        bool CanGetCoolerPower { get; }
        bool CanSetCCDTemperature { get; }
        bool CoolerOn { get; set; }
        double CoolerPower { get; }
        double CCDTemperature { get; }
        double HeatSinkTemperature { get; }
        double SetCCDTemperature { get; set; }
        short Gain { get; }
        int Offset { get; }
        bool ImageReady { get; }
        object ImageArray { get; }
        double LastExposureDuration { get; }
        string LastExposureStartTime { get; }
        void StartExposure(double Duration, bool Light);
        void AbortExposure();
        void PulseGuide(GuideDirections Direction, int Duration);
        void SetupDialog();
    }
}
