/*
 * Applies an instrumental response to a spectrum by dividing it in place by the divisor image. The
 * spectrum argument is modified, and ApplyIR returns true on every path that finishes.
 */
using MilaVio.Common;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Common;
using MilaVio.Img;
using MilaVio.Common.Units;
using MilaVio.Common.Tools;
using MilaVio.Common.Context;

using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Observation.Process.Step.CalibY;

namespace MilaVio.Observation.Process.Step.CalibY
{
    class ProcessStep_IR
    {
        public static bool ApplyIR(RallazoImageProcess spectrum, RallazoImageProcess divisor)
        {
            spectrum.Divide(divisor);
            return true;
        }



    }

}
