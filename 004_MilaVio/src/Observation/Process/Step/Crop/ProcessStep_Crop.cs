/*
 * Applies the crop step to an image being processed. When the crop parameters are inactive the
 * image is left as is and the step counts as successful. Otherwise the image is bounded by the low
 * and high limits, and any exception is logged to the given tracer as a crop error and reported as
 * failure.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Resources.Localization;
using System;

namespace MilaVio.Observation.Process.Step.Crop
{
    class ProcessStep_Crop
    {
        /// <summary>
        /// Returns true when inactive or when bounding succeeds; returns false only after logging
        /// an exception.
        /// </summary>
        public static bool Compute(RallazoImageProcess p_image, ProcessStepParams_Crop p_params, RallazoLogger p_inTracer)
        {
            if (!p_params.ACTIVE)
            {
                return true;
            }

            try
            {
                // bounds
                p_image.Bound(p_params.BOUND_LOW, p_params.BOUND_HIGH);
            }
            catch (Exception ex)
            {
                LogItemProcess item = new LogItemProcess(ERallazoProcessStep.Crop, String.Format(RallazoStrings.ProcessStepCompute_Ko, "Crop", ex.Message));
                item.TYPE = ELogType.Error;
                p_inTracer.LogText(item, false);
                return false;
            }

            return true;
        }
    }
}
