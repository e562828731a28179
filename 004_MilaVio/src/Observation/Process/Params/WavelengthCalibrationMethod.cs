/*
 * Wraps EWavelengthCalibrationMethod with display names, defaulting to manual when built without a
 * value. Name maps the four known methods to localized strings, while UI_Name shows the two-pass
 * method with the same label as single-pass automatic.
 */
#region

using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

#endregion

namespace MilaVio.Observation.Process.Params
{
    public class WavelengthCalibrationMethod : RallazoEnum<EWavelengthCalibrationMethod>
    {
        public WavelengthCalibrationMethod() : base(EWavelengthCalibrationMethod.manual)
        {
        }

        public WavelengthCalibrationMethod(EWavelengthCalibrationMethod method) : base(method)
        {
        }

        public override string Name()
        {
            switch (Value)
            {
                case EWavelengthCalibrationMethod.automatic:
                    return RallazoStrings.Automatic;
                case EWavelengthCalibrationMethod.automatic_two_pass:
                    return RallazoStrings.AutomaticTwoPasses;
                case EWavelengthCalibrationMethod.manual:
                    return RallazoStrings.Manual;
                case EWavelengthCalibrationMethod.set_line:
                    return RallazoStrings.SetLine;
            }
            // Values outside the four listed cases fall back to the base class naming.
            return base.Name();
        }

        public string UI_Name()
        {
            if (Value == EWavelengthCalibrationMethod.automatic_two_pass)
            {
                return RallazoStrings.Automatic;
            }
            return Name();
        }
    }
}
