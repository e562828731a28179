/*
 * Wraps an EAduUnit value and gives it two labels: a fixed English name from InvariantName and a
 * localized resource string from Name. Unknown and unlisted values share the generic invariant
 * label.
 */
using System;
using MilaVio.Resources.Localization;

namespace MilaVio.Common.Units
{
    public class AduUnit : Tools.RallazoEnum<EAduUnit>
    {
        public AduUnit() :
            base(EAduUnit.Unknown)
        {
        }
        public AduUnit(EAduUnit p_type) :
            base(p_type)
        {
        }

        public override string InvariantName()
        {
            switch (Value)
            {
                case EAduUnit.Relative:
                    return "Relative intensity";

                case EAduUnit.Raw:
                    return "Raw intensity";

                case EAduUnit.Unknown:
                default:
                    return "Intensity";
            }
        }
        
        public override String Name()
        {
            switch (Value)
            {
                case EAduUnit.Unknown:
                    return RallazoStrings.UC_PolPhotometryResults;

                case EAduUnit.Relative:
                    return RallazoStrings.RelativeIntensity;

                case EAduUnit.Raw:
                    return RallazoStrings.RawAduLevelIntensity;

                // Reached only by values outside the three listed members, which get an empty
                // localized label.
                default:
                    return "";
            }
        }
    }
}
