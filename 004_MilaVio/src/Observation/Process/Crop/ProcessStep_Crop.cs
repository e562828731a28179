/*
 * Runs the crop step when its parameters are active by passing their low and high bounds to the
 * image's Bound method. It logs success or the exception message under the crop step. It returns
 * false only when Bound throws, and an inactive step counts as success.
 */
using System;
using MilaVio.Common.Log;
using MilaVio.Img;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Crop
{
    class ProcessStep_Crop
	{
        //crop the input image pixels outside the given low and high values
        public static bool Compute(RallazoImageProcess p_image, ProcessStepParams_Crop p_params, RallazoLogger p_inTracer)
        {
            if (p_params.ACTIVE == false)
                return true;

            try
            {
                p_image.Bound(p_params.BOUND_LOW, p_params.BOUND_HIGH);
            }
            catch(Exception ex)
            {
                // The exception is logged as an Error and is not rethrown, so callers see only the
                // false result.
                p_inTracer.LogText(new LogItemProcess(ERallazoProcessStep.crop, string.Format(RallazoStrings.ProcessStepCompute_Ko, "Crop", ex.Message)) { TYPE = ELogType.Error }, false);
                return false;
            }

            p_inTracer.LogText(ERallazoProcessStep.crop, string.Format(RallazoStrings.ProcessStepCompute_Ok, "Crop"));
            
            return true;
        }
	}
}
