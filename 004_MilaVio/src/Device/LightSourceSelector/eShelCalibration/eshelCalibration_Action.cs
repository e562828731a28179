/*
 * Wraps an EnumEshelCalibration_Action value with two string forms: Name for display and
 * InvariantName for storage. eShelCalibration_ActionStateSet writes each action's on/off flag as
 * an XML attribute named by InvariantName and reads it back through FromInvariantName. The strings
 * in InvariantName and FromInvariantName must therefore stay identical pairs.
 */
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System.Xml.Serialization;

namespace MilaVio.Device.LightSourceSelector.eShelCalibration
{
    /// <summary>
    /// Represents a setting of the calibration interface box
    /// </summary>
    public class eshelCalibration_Action : RallazoEnum<EnumEshelCalibration_Action>
    {
        public eshelCalibration_Action() : base(EnumEshelCalibration_Action.Mirror)
        {
        }
        public eshelCalibration_Action(EnumEshelCalibration_Action sourceType) : base(sourceType)
        {
        }

        /// <summary>
        /// Returns the language dependant representation of the eShel calibration light source 
        /// </summary>
        /// <returns></returns>
        public override string Name()
        {
            // Only Mirror is localized and the other labels are fixed; a value without a case
            // yields an empty string.
            string name = "";
            switch (this.Value)
            {
                case EnumEshelCalibration_Action.Led:
                    name = "LED";
                    break;

                case EnumEshelCalibration_Action.Mirror:
                    name = RallazoStrings.UC_eShelCalib_Mirror;
                    break;

                case EnumEshelCalibration_Action.Thorium:
                    name = "Thorium";
                    break;

                case EnumEshelCalibration_Action.Tungsten:
                    name = "Tungsten";
                    break;
            }
            return name;
        }

        /// <summary>
        /// Returns the language invariable representation of the eShel calibration light source. 
        /// Use this representation when saving to file.
        /// </summary>
        /// <returns></returns>
        public override string InvariantName()
        {
            // These strings become attribute names in saved files, so changing one makes ReadXml
            // skip that action's previously saved state.
            string name = "";
            switch (this.Value)
            {
                case EnumEshelCalibration_Action.Led:
                    name = "LED";
                    break;
                case EnumEshelCalibration_Action.Mirror:
                    name = "Mirror";
                    break;
                case EnumEshelCalibration_Action.Thorium:
                    name = "Thorium";
                    break;
                case EnumEshelCalibration_Action.Tungsten:
                    name = "Tungsten";
                    break;
            }
            return name;
        }

        public static bool FromInvariantName(string name, out EnumEshelCalibration_Action light_source)
        {
            // Matching is exact and case-sensitive: "Thorium" gives Thorium and true, while
            // "thorium" or the "Version" attribute gives false.
            switch (name)
            {
                case "LED":
                    light_source = EnumEshelCalibration_Action.Led;
                    break;

                case "Mirror":
                    light_source = EnumEshelCalibration_Action.Mirror;
                    break;

                case "Thorium":
                    light_source = EnumEshelCalibration_Action.Thorium;
                    break;

                case "Tungsten":
                    light_source = EnumEshelCalibration_Action.Tungsten;
                    break;

                // Unknown names still assign Led to satisfy the out parameter, so callers must
                // check the return value; ReadXml skips such attributes.
                default:
                    light_source = EnumEshelCalibration_Action.Led;
                    return false;
            }
            return true;
        }
    }
}
