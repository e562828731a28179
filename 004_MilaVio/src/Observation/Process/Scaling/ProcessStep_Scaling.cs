/*
 * Normalizes an image by dividing its data by the mean of the samples whose indices fall between
 * the pixel indices of two wavelength bounds. When the parameters are inactive, the step is
 * skipped and reported as success. An empty range logs a warning and returns false. An exception
 * logs an error and returns false, and success is logged before returning true.
 */
using MilaVio.Common.Log;
using MilaVio.Img;
using MilaVio.Img.RallazoFilter;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using System;
using System.Linq;
using System.Windows;

namespace MilaVio.Observation.Process.Scaling
{
    class ProcessStep_Scaling
    {
        public static bool Compute(RallazoImageProcess p_image, ProcessStepParams_Normalization p_params, RallazoLogger p_inTracer)
        {
            if ( !p_params.ACTIVE)
                return true;

            try
            {
                double average = 0;
                int count = 0;

                // The low index is clamped to 0, but the high index is not clamped here. The check
                // below skips indices past the end of DATA, so with length 1000 and indices
                // 995..1010 only five samples are averaged.
                int index_low = Math.Max(0, p_image.GetPixelIndexForWavelength(p_params.BOUND_LOW));
                int index_high = p_image.GetPixelIndexForWavelength(p_params.BOUND_HIGH);
                for (int i = index_low; i <= index_high; i++)
                {
                    if (i < p_image.DATA.Length)
                    {
                        average += p_image.DATA[i];
                        count++;
                    }
                }

                // This is reached when the high index is below the low one, or when the whole
                // range lies beyond the data.
                if (count == 0)
                {
                    p_inTracer.LogText(new LogItemProcess(ERallazoProcessStep.Scale, RallazoStrings.ProcessStepScale_NoPixel) { TYPE = ELogType.Warning }, false);
                    return false;
                }

                average /= count;

                p_image.Div(average);

            }
            catch (Exception e)
            {
                p_inTracer.LogText(new LogItemProcess(ERallazoProcessStep.Scale, string.Format(RallazoStrings.ProcessStepCompute_Ko, ERallazoProcessStep.Scale.ToString(), e.Message)) { TYPE = ELogType.Error }, false);
                return false;
            }

            p_inTracer.LogText(ERallazoProcessStep.Scale, string.Format(RallazoStrings.ProcessStepCompute_Ok, ERallazoProcessStep.Scale.ToString()));
            return true;
        }
    }
}
