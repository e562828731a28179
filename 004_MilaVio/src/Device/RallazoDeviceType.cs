/*
 * Converts device-type enum values to and from invariant strings, and to display names that are
 * mostly localized. InvariantName and FromInvariantName round-trip every listed value, while Name
 * returns text from the localized resources.
 */
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Device
{
    public class RallazoDeviceType : RallazoEnum<ERallazoDeviceType>
    {
        //  CONSTRUCTORS
        public RallazoDeviceType() : base(ERallazoDeviceType.Null)
        {
        }
        public RallazoDeviceType(ERallazoDeviceType device_type) : base(device_type)
        {
        }

        //  METHODS
        public static string InvariantName(ERallazoDeviceType device_type)
        {
            // Unknown and any value not listed both give "Unknown".
            switch (device_type)
            {
                case ERallazoDeviceType.Camera:
                    return "Camera";

                case ERallazoDeviceType.LightSource:
                    return "LightSource";

                case ERallazoDeviceType.FilterWheel:
                    return "FilterWheel";

                case ERallazoDeviceType.Rotator:
                    return "Rotator";

                case ERallazoDeviceType.Usis:
                    return "Usis";

                case ERallazoDeviceType.Null:
                    return "Null";

                case ERallazoDeviceType.Unknown:
                default:
                    return "Unknown";
            }
        }

        public static ERallazoDeviceType FromInvariantName(string name)
        {
            // Matching is case-sensitive. A null or unlisted name falls to the default branch and
            // gives Unknown.
            switch (name)
            {
                case "Camera":
                    return ERallazoDeviceType.Camera;

                // "eShelCalibration" is also accepted as LightSource, but InvariantName never
                // produces it.
                case "eShelCalibration":
                    return ERallazoDeviceType.LightSource;

                case "LightSource":
                    return ERallazoDeviceType.LightSource;

                case "FilterWheel":
                    return ERallazoDeviceType.FilterWheel;

                case "Null":
                    return ERallazoDeviceType.Null;

                case "Rotator":
                    return ERallazoDeviceType.Rotator;

                case "Usis":
                    return ERallazoDeviceType.Usis;

                case "Unknown":
                default:
                    return ERallazoDeviceType.Unknown;
            }
        }

        public override string Name()
        {
            return Name(Value);
        }

        /// <summary>
        /// Camera returns a fixed, untranslated literal, and Null returns an empty string. Unknown
        /// and any unlisted value share the same resource string.
        /// </summary>
        public static string Name(ERallazoDeviceType device_type)
        {
            switch (device_type)
            {
                case ERallazoDeviceType.Camera:
                    return "Camera";

                case ERallazoDeviceType.LightSource:
                    return RallazoStrings.DeviceEshelCalibration_LightSource;

                case ERallazoDeviceType.FilterWheel:
                    return RallazoStrings.WinDevSel_FilterWheelTitle;

                case ERallazoDeviceType.Rotator:
                    return RallazoStrings.UC_RotatorParams_Name;

                case ERallazoDeviceType.Usis:
                    return RallazoStrings.USIS_Device;

                case ERallazoDeviceType.Null:
                    return "";

                case ERallazoDeviceType.Unknown:
                    return RallazoStrings.ERallazoImageClass_Unknown;

                default:
                    return RallazoStrings.ERallazoImageClass_Unknown;
            }
        }
    }
}
