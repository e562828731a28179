/*
 * Maps each camera status value to its localized display text from the string resources, so status
 * labels follow the interface language.
 */
using MilaVio.Resources.Localization;

namespace MilaVio.Device.Camera
{
    public class RallazoCameraStatusFunc
    {
        public static string GetCameraStatusString(RallazoCameraStatus status)
        {
            switch (status)
            {
                case RallazoCameraStatus.NotConnected:
                    return RallazoStrings.CameraStatus_NotConnected;
                case RallazoCameraStatus.Idle:
                    return RallazoStrings.CameraStatus_Idle;
                case RallazoCameraStatus.Exposing:
                    return RallazoStrings.CameraStatus_Exposing;
                case RallazoCameraStatus.ReadingCCD:
                    return RallazoStrings.CameraStatus_Reading;
                case RallazoCameraStatus.Error:
                    return RallazoStrings.CameraStatus_Error;
                // Any value without its own case, including an unrecognized one, shows the
                // unknown-status text instead of throwing.
                default:
                    return RallazoStrings.CameraStatus_Unknown;
            }                                         
        }
    }
}
