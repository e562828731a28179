/*
 * Holds an image class as an EnumRallazoImageClass value in the RallazoEnum base and derives rules
 * from it: whether the class is a master, a pre-process class, or must match a session period. It
 * also maps the value to a fixed name, a localized UI name and a light source. GetName and
 * TryParse use the same fixed strings, so each named value written by GetName parses back to
 * itself. The implicit conversion lets plain enum values be passed wherever the wrapper is
 * expected.
 */
using System;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Device.LightSourceSelector;
using MilaVio.Resources.Localization;

using System.Windows;

namespace MilaVio.Observation.Process
{
    /// <summary>
    /// Wraps an EnumRallazoImageClass value and adds naming, parsing, master and light-source rules; a
    /// new instance defaults to Unknown.
    /// </summary>
    public class ERallazoImageClass : RallazoEnum<EnumRallazoImageClass>
    {
        public ERallazoImageClass() : base(EnumRallazoImageClass.Unknown) { }
        public ERallazoImageClass(EnumRallazoImageClass p_value) : base(p_value) { }

        /// <summary>
        /// Uses the fixed, non-localized names from GetName, so the result can be stored and read
        /// back with TryParse.
        /// </summary>
        public override string Name()
        {
            return GetName(this.Value);
        }
        public bool IsMaster()
        {
            // Calibration, Object, Free and the enum's zero value are not masters; every other
            // value, such as Flat, Dark or Offset, counts as a master.
            switch( Value )
            {
                case EnumRallazoImageClass.Calibration:
                case EnumRallazoImageClass.Object:
                case EnumRallazoImageClass.Free:
                case 0:
                    return false;
                default:
                    return true;
            }
        }

        public bool IsPreProcess()
        {
            // Only Calibration and Object are pre-process classes; Free and all master classes
            // return false.
            switch( Value )
            {
                case EnumRallazoImageClass.Calibration:
                case EnumRallazoImageClass.Object:
                    return true;
                default:
                    return false;
            }
        }

        public bool ShouldMatchSessionPeriod()
        {
            // Offset and Dark are exempt from the session-period match; every other value,
            // including Flat and Unknown, must match.
            switch( Value )
            {
                case EnumRallazoImageClass.Offset:
                case EnumRallazoImageClass.Dark:
                    return false;
                default:
                    return true;
            }
        }

        public static implicit operator ERallazoImageClass(EnumRallazoImageClass p_src)
        {
            return new ERallazoImageClass(p_src);
        }

        public static string GetName(EnumRallazoImageClass p_src)
        {
            // Any value outside the named cases falls back to the same text as Unknown, so
            // TryParse turns it into Unknown.
            string s = "";
            switch(p_src)
            {
                case EnumRallazoImageClass.Unknown: s = "Unknow"; break;
                case EnumRallazoImageClass.Free: s = "Free"; break;
                case EnumRallazoImageClass.Object: s = "Object"; break;
                case EnumRallazoImageClass.Calibration: s = "Calibration"; break;
                case EnumRallazoImageClass.Flat: s = "Flat"; break;
                case EnumRallazoImageClass.Dark: s = "Dark"; break;
                case EnumRallazoImageClass.Offset: s = "Offset"; break;
                default: s = "Unknow"; break;
            }
            return s;
        }

        public static string GetUIName(EnumRallazoImageClass p_src)
        {
            // Returns localized resource text for display; unlike GetName, this text is not
            // accepted by TryParse.
            string s = "";
            switch(p_src)
            {
                case EnumRallazoImageClass.Unknown		: s = RallazoStrings.ERallazoImageClass_Unknown		; break;
                case EnumRallazoImageClass.Free			: s = RallazoStrings.ERallazoImageClass_Free		; break;
                case EnumRallazoImageClass.Object		: s = RallazoStrings.ERallazoImageClass_Object		; break;
                case EnumRallazoImageClass.Calibration	: s = RallazoStrings.ERallazoImageClass_Calibration	; break;
                case EnumRallazoImageClass.Flat			: s = RallazoStrings.ERallazoImageClass_Flat		; break;
                case EnumRallazoImageClass.Dark			: s = RallazoStrings.ERallazoImageClass_Dark		; break;
                case EnumRallazoImageClass.Offset		: s = RallazoStrings.ERallazoImageClass_Offset		; break;
                default								: s = RallazoStrings.ERallazoImageClass_Unknown		; break;
            }
            return s;
        }

        public static bool TryParse(string p_inTxt, out EnumRallazoImageClass p_outImgClass)
        {
            // Set before the switch so that a failed parse leaves the out value as Unknown.
            p_outImgClass = EnumRallazoImageClass.Unknown;
            // Matching is exact and case-sensitive: "Flat" parses, but "flat" goes to the default
            // branch, which logs an error and returns false. A null input also reaches the default
            // branch.
            switch( p_inTxt )
            {
                case "Unknow"		: p_outImgClass = EnumRallazoImageClass.Unknown		; break;
                case "Free"			: p_outImgClass = EnumRallazoImageClass.Free		; break;
                case "Object"		: p_outImgClass = EnumRallazoImageClass.Object		; break;
                case "Calibration"	: p_outImgClass = EnumRallazoImageClass.Calibration	; break;
                case "Flat"			: p_outImgClass = EnumRallazoImageClass.Flat		; break;
                case "Dark"			: p_outImgClass = EnumRallazoImageClass.Dark		; break;
                case "Offset"		: p_outImgClass = EnumRallazoImageClass.Offset		; break;
                default				:
                {
                    RallazoLogger.LogError( string.Format( RallazoStrings.RallazoImageClass_tryParseError, p_inTxt), LogLevel.Basic, false );
                    return false;
                }
            }

            return true;
        }

        public ELightSource LightSource()
        {
            // Passes this instance's own value to the static overload, so both overloads share one
            // mapping.
            return LightSource( (EnumRallazoImageClass)this );
        }

        public static ELightSource LightSource( EnumRallazoImageClass image_class )
        {
            // Offset and Dark share the Dark light source, and Free and Unknown both use Object;
            // only values outside the named cases give ELightSource.Unknown.
            switch( image_class )
            {
                case EnumRallazoImageClass.Object		: return ELightSource.Object		;
                case EnumRallazoImageClass.Offset		: return ELightSource.Dark			;
                case EnumRallazoImageClass.Flat			: return ELightSource.Flat			;
                case EnumRallazoImageClass.Dark			: return ELightSource.Dark			;
                case EnumRallazoImageClass.Calibration	: return ELightSource.Calibration	;
                case EnumRallazoImageClass.Free			: return ELightSource.Object		;
                case EnumRallazoImageClass.Unknown		: return ELightSource.Object		;
                default								: return ELightSource.Unknown		;
            }
        }
    }
}
