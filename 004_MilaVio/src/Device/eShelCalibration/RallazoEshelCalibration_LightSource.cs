/*
 * Wraps an eShelCalibration_LightSource value to give it a localized display name and a fixed
 * invariant name, and maps names and image classes back to light sources. Name and InvariantName
 * switch over the same five members and return an empty string for any other value.
 * FromInvariantName is the inverse of InvariantName. FromImageType folds the wider image class set
 * onto the four light sources plus Unknown.
 */
using System;
using System.Xml.Serialization;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;
using MathNet.Numerics.Statistics;
using System.Windows;
using MilaVio.Resources;

namespace MilaVio.Device.eShelCalibration
{
    /// <summary>
    /// Object used to select a light source for the camera
    /// </summary>
    public class RallazoEshelCalibration_LightSource : RallazoEnum<eShelCalibration_LightSource>
    {
        /// <summary>
        /// With no argument the wrapper defaults to Object.
        /// </summary>
        public RallazoEshelCalibration_LightSource()
            : base(eShelCalibration_LightSource.Object) { }

        public RallazoEshelCalibration_LightSource(eShelCalibration_LightSource sourceType) : base(sourceType) { }

        /// <summary>
        /// The result depends on the localized resource strings, unlike InvariantName, which
        /// returns fixed English words.
        /// </summary>
        public override string Name()
        {
            string name = "";
            switch (Value)
            {
                case eShelCalibration_LightSource.Object: name = RallazoStrings.ERallazoImageClass_Object;
                    break;
                case eShelCalibration_LightSource.Dark: name = RallazoStrings.ERallazoImageClass_Dark;
                    break;
                case eShelCalibration_LightSource.Flat: name = RallazoStrings.ERallazoImageClass_Flat;
                    break;
                case eShelCalibration_LightSource.Calibration: name = RallazoStrings.ERallazoImageClass_Calibration;
                    break;
                case eShelCalibration_LightSource.Unknown: name = RallazoStrings.ERallazoImageClass_Unknown;
                    break;
            }
            return name;
        }

        /// <summary>
        /// Returns fixed strings that FromInvariantName accepts back, so a value survives a round
        /// trip; for example, Dark gives "Dark", and "Dark" parses back to Dark.
        /// </summary>
        public override string InvariantName()
        {
            string name = "";

            switch (Value)
            {
                case eShelCalibration_LightSource.Object: name = "Object";
                    break;
                case eShelCalibration_LightSource.Dark: name = "Dark";
                    break;
                case eShelCalibration_LightSource.Flat: name = "Flat";
                    break;
                case eShelCalibration_LightSource.Calibration: name = "Calibration";
                    break;
                case eShelCalibration_LightSource.Unknown: name = "Unknown";
                    break;
            }
            return name;
        }

        /// <summary>
        /// Matching is exact and case sensitive. An unmatched name such as "dark", or null, hits
        /// the default branch, sets light_source to Unknown and returns false, while "Unknown" sets
        /// the same value but returns true. So the boolean, not the output value, tells whether the
        /// name was recognised.
        /// </summary>
        public static Boolean FromInvariantName(String name, out eShelCalibration_LightSource light_source)
        {
            switch (name)
            {
                case "Object": light_source = eShelCalibration_LightSource.Object; break;
                case "Dark": light_source = eShelCalibration_LightSource.Dark; break;
                case "Flat": light_source = eShelCalibration_LightSource.Flat; break;
                case "Calibration": light_source = eShelCalibration_LightSource.Calibration; break;
                case "Unknown": light_source = eShelCalibration_LightSource.Unknown; break;
                default: light_source = eShelCalibration_LightSource.Unknown; return false;
            }
            return true;
        }

        /// <summary>
        /// Free and Object both map to Object, and Offset maps to Dark, so this mapping cannot be
        /// reversed; for example, an Offset image and a Dark image both select the Dark source. Any
        /// image class not listed falls to Unknown.
        /// </summary>
        public static eShelCalibration_LightSource FromImageType(Observation.Process.EnumRallazoImageClass image_type)
        {
            eShelCalibration_LightSource new_source;

            switch (image_type)
            {
                case Observation.Process.EnumRallazoImageClass.Calibration: new_source = eShelCalibration_LightSource.Calibration;
                    break;
                case Observation.Process.EnumRallazoImageClass.Dark: new_source = eShelCalibration_LightSource.Dark;
                    break;
                case Observation.Process.EnumRallazoImageClass.Flat: new_source = eShelCalibration_LightSource.Flat;
                    break;
                case Observation.Process.EnumRallazoImageClass.Free: new_source = eShelCalibration_LightSource.Object;
                    break;
                case Observation.Process.EnumRallazoImageClass.Object: new_source = eShelCalibration_LightSource.Object;
                    break;
                case Observation.Process.EnumRallazoImageClass.Offset: new_source = eShelCalibration_LightSource.Dark;
                    break;
                case Observation.Process.EnumRallazoImageClass.Unknown: new_source = eShelCalibration_LightSource.Unknown;
                    break;
                default: new_source = eShelCalibration_LightSource.Unknown;
                    break;
            }

            return new_source;
        }
    }
}
