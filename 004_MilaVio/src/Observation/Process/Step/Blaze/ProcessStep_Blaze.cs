/*
 * Smooths a copy of a spectrum with a Gaussian filter to estimate a blaze profile, and divides a
 * spectrum in place by such a profile, point by point. Both methods log failures through the given
 * tracer and report them by returning false.
 */
using MilaVio.Common.Log;
using MilaVio.Observation.Process.Common;
using MilaVio.Common.Tools.Isis;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.Blaze
{
    public class ProcessStep_Blaze
    {
        public static bool DetectBlaze(double[] source, bool smooth, RallazoLogger tracer, out double[] result)
        {
            tracer.Info(ERallazoProcessStep.blaze, RallazoStrings.ProcessStep_Blaze_GaussianFiltering, LogLevel.Expert, true, false);
            // The clone is assigned before the filter runs, so the out array is set even when the
            // filter throws, and source itself is left untouched.
            result = source.Clone() as double[];
            try
            {
                return IsisEshel.spectre_gauss(result, 0.9);
            }
            catch (System.Exception e)
            {
                tracer.Error(ERallazoProcessStep.blaze, string.Format(RallazoStrings.ProcessStep_Blaze_Failure, e.Message), false);
                return false;
            }
        }

        public static bool Rectify(double[] data, double[] blaze, RallazoLogger tracer)
        {
            if (data.Length != blaze.Length)
            {
                tracer.Error(ERallazoProcessStep.blaze, string.Format(RallazoStrings.ProcessStep_BlazeRectify_Failure, data.Length, blaze.Length), false);
                return false;
            }

            for (int i = 0; i < data.Length; ++i)
            {
                // A zero blaze sample gives 0 instead of a division; for example, data 10 over
                // blaze 2 gives 5, and data 10 over blaze 0 gives 0.
                if (blaze[i] != 0)
                    data[i] /= blaze[i];
                else
                    data[i] = 0;
            }
            return true;
        }

    }
}
