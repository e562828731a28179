/*
 * Wraps an ELightSource value and converts it to and from three other forms: a localized display
 * name, a fixed English name stored as text, and the image class of an acquisition. Name and
 * InvariantName read the wrapped Value. FromInvariantName and FromImageType are static and return
 * an enum value without an instance. InvariantName and FromInvariantName are inverse for the five
 * listed members, so a value written as text reads back unchanged.
 */
using MilaVio.Common.Tools;
using MilaVio.Observation.Process;
using MilaVio.Resources.Localization;

namespace MilaVio.Device.LightSourceSelector
{
    public class LightSource : RallazoEnum<ELightSource>
    {
        /// <summary>
        /// With no argument the wrapped value is Object.
        /// </summary>
        public LightSource() : base(ELightSource.Object)
        {

        }

        public LightSource(ELightSource sourceType) :base(sourceType)
        {
        }

        /// <summary>
        /// Looks up the localized image-class string for the wrapped value; a value outside the
        /// five cases yields the empty string.
        /// </summary>
        public override string Name()
        {
            string str = "";
            switch (Value)
            {
                case ELightSource.Object:
                    str = RallazoStrings.ERallazoImageClass_Object;
                    break;
                case ELightSource.Dark:
                    str = RallazoStrings.ERallazoImageClass_Dark;
                    break;
                case ELightSource.Flat:
                    str = RallazoStrings.ERallazoImageClass_Flat;
                    break;
                case ELightSource.Calibration:
                    str = RallazoStrings.ERallazoImageClass_Calibration;
                    break;
                case ELightSource.Unknown:
                    str = RallazoStrings.ERallazoImageClass_Unknown;
                    break;
            }
            return str;
        }
        /// <summary>
        /// Gives the culture-independent spelling written to and read from XML; it must stay in
        /// step with the strings matched in FromInvariantName, or stored settings no longer read
        /// back.
        /// </summary>
        public override string InvariantName()
        {
            string str = "";
            switch (Value)
            {
                case ELightSource.Object:
                    str = "Object";
                    break;
                case ELightSource.Dark:
                    str = "Dark";
                    break;
                case ELightSource.Flat:
                    str = "Flat";
                    break;
                case ELightSource.Calibration:
                    str = "Calibration";
                    break;
                case ELightSource.Unknown:
                    str = "Unknown";
                    break;
            }
            return str;
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "Dark" gives Dark and true, while "dark", a null
        /// name or any other text gives Unknown and false. The literal "Unknown" also gives Unknown
        /// but returns true, so callers can tell a stored Unknown from unreadable text.
        /// </summary>
        public static bool FromInvariantName(string name, out ELightSource light_source)
        {
            switch(name)
            {
                case "Object":
                    light_source = ELightSource.Object;
                    break;
                case "Dark":
                    light_source = ELightSource.Dark;
                    break;
                case "Flat":
                    light_source = ELightSource.Flat;
                    break;
                case "Calibration":
                    light_source = ELightSource.Calibration;
                    break;
                case "Unknown":
                    light_source = ELightSource.Unknown;
                    break;
                default:
                    light_source = ELightSource.Unknown;
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Several image classes share a source: Free maps to Object and Offset maps to Dark, so
        /// Offset and Dark both give Dark. A class not listed keeps the initial Unknown.
        /// </summary>
        public static ELightSource FromImageType(EnumRallazoImageClass image_type)
        {
            ELightSource light_source = ELightSource.Unknown;

            switch(image_type)
            {
                case EnumRallazoImageClass.Calibration:
                    light_source = ELightSource.Calibration;
                    break;
                case EnumRallazoImageClass.Dark:
                    light_source = ELightSource.Dark;
                    break;
                case EnumRallazoImageClass.Flat:
                    light_source = ELightSource.Flat;
                    break;
                case EnumRallazoImageClass.Free:
                    light_source = ELightSource.Object;
                    break;
                case EnumRallazoImageClass.Object:
                    light_source = ELightSource.Object;
                    break;
                case EnumRallazoImageClass.Offset:
                    light_source = ELightSource.Dark;
                    break;
                case EnumRallazoImageClass.Unknown:
                    light_source = ELightSource.Unknown;
                    break;
            }

            return light_source;
        }
    }
}
