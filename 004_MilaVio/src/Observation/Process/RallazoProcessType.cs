/*
 * Wraps the process-type enum, which defaults to Unknown. It translates between values and two
 * string forms: stable invariant names and the enum's own member names. It also reports which
 * types are spectrum processes.
 */
using MilaVio.Common.Tools;

namespace MilaVio.Observation.Process
{
    public class RallazoProcessType : RallazoEnum<ERallazoProcessType>
    {
        public RallazoProcessType()
            : base(ERallazoProcessType.Unknown)
        { }

        public RallazoProcessType(ERallazoProcessType val)
            : this()
        {
            Value = val;
        }

        /// <summary>
        /// Shortcut to IsSpectrumProcess for a bare enum value.
        /// </summary>
        public static bool IsSpectrumType(ERallazoProcessType val)
        {
            return new RallazoProcessType(val).IsSpectrumProcess();
        }

        /// <summary>
        /// True for Alpy600, Lisa, eShel, Whoppshel and Uvex; Image, ImageColor, Polarimetry and
        /// every other value give false.
        /// </summary>
        public bool IsSpectrumProcess()
        {
            if (Value == ERallazoProcessType.Alpy600
                || Value == ERallazoProcessType.Lisa
                || Value == ERallazoProcessType.eShel
                || Value == ERallazoProcessType.Whoppshel
                || Value == ERallazoProcessType.Uvex
                )
                return true;

            return false;
        }

        public override string Name()
        {
            return base.Name();
        }

        /// <summary>
        /// Invariant names differ from member names for two values: Alpy600 becomes "Alpy" and
        /// ImageColor becomes "ColorImage". Any value not listed falls back to the base
        /// implementation.
        /// </summary>
        public override string InvariantName()
        {
            switch (Value)
            {
                case ERallazoProcessType.Alpy600:
                    return "Alpy";

                case ERallazoProcessType.Lisa:
                    return "Lisa";

                case ERallazoProcessType.eShel:
                    return "eShel";

                case ERallazoProcessType.Whoppshel:
                    return "Whoppshel";

                case ERallazoProcessType.Image:
                    return "Image";

                case ERallazoProcessType.ImageColor:
                    return "ColorImage";

                case ERallazoProcessType.Polarimetry:
                    return "Polarimetry";

                case ERallazoProcessType.Uvex:
                    return "Uvex";

                default:
                    return base.InvariantName();
            }
        }


        /// <summary>
        /// Inverse of the InvariantName mapping above. The comparison is case-sensitive, so null,
        /// unrecognised text or a member name such as "Alpy600" gives Unknown.
        /// </summary>
        public static ERallazoProcessType FromInvariantString(string process_type)
        {

            var res = ERallazoProcessType.Unknown;
            if (process_type == "Alpy")
                res = ERallazoProcessType.Alpy600;
            else if (process_type == "Lisa")
                res = ERallazoProcessType.Lisa;
            else if (process_type == "eShel")
                res = ERallazoProcessType.eShel;
            else if (process_type == "Whoppshel")
                res = ERallazoProcessType.Whoppshel;
            else if (process_type == "Image")
                res = ERallazoProcessType.Image;
            else if (process_type == "ColorImage")
                res = ERallazoProcessType.ImageColor;
            else if (process_type == "Polarimetry")
                res = ERallazoProcessType.Polarimetry;
            else if (process_type == "Uvex")
                res = ERallazoProcessType.Uvex;

            return res;
        }

        /// <summary>
        /// Parses enum member names instead, so "Alpy600" maps but "Alpy" does not. Image is tested
        /// by its own if ahead of the else-if chain and cannot match any later test, so it stays
        /// Image. Anything else, including null, gives Unknown.
        /// </summary>
        public static ERallazoProcessType FromString(string process_type)
        {
            var res = ERallazoProcessType.Unknown;

            if (process_type == ERallazoProcessType.Image.ToString())
                res = ERallazoProcessType.Image;

            if (process_type == ERallazoProcessType.ImageColor.ToString())
            {
                res = ERallazoProcessType.ImageColor;
            }
            else if (process_type == ERallazoProcessType.Alpy600.ToString())
            {
                res = ERallazoProcessType.Alpy600;
            }
            else if (process_type == ERallazoProcessType.Lisa.ToString())
            {
                res = ERallazoProcessType.Lisa;
            }
            else if (process_type == ERallazoProcessType.Polarimetry.ToString())
            {
                res = ERallazoProcessType.Polarimetry;
            }
            else if (process_type == ERallazoProcessType.eShel.ToString())
            {
                res = ERallazoProcessType.eShel;
            }
            else if (process_type == ERallazoProcessType.Whoppshel.ToString())
            {
                res = ERallazoProcessType.Whoppshel;
            }
            else if (process_type == ERallazoProcessType.Uvex.ToString())
            {
                res = ERallazoProcessType.Uvex;
            }

            return res;
        }
    }

}
