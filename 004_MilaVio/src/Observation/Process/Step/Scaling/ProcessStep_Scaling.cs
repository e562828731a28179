/*
 * Computes a scaling coefficient as the mean pixel value of a one-dimensional image between two
 * wavelength bounds. Inactive parameters return true with a coefficient of 0. An empty pixel range
 * logs a warning and returns false, and an exception logs an error and returns false.
 */
using MilaVio.Common.Log;
using MilaVio.Img;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using System;
using System.Linq;

namespace MilaVio.Observation.Process.Step.Scaling
{
	class ProcessStep_Scaling
	{
		public static bool ComputeCoefficient(RallazoImageProcess p_image, ProcessStepParams_Scaling p_params, RallazoLogger p_inTracer, out double p_outCoefficient)
		{
			p_outCoefficient = 0;

			if (!p_params.ACTIVE)
				return true;  // Norm inactive: nothing to do

			try
			{
				int count = 0;
				// Both wavelengths are turned into pixel indices and clamped to 0..Width-1. If the
				// low index ends up above the high one, the loop does not run. Example: indices
				// 100..102 holding 4, 5 and 6 give (4 + 5 + 6) / 3 = 5.
				int lowerBound = Math.Max(0, p_image.GetPixelIndexForLambda(p_params.BOUND_LOW));
				int higherBound = Math.Min(p_image.Width - 1, p_image.GetPixelIndexForLambda(p_params.BOUND_HIGH));

				// Compute normalisation coefficient
				for (int iX = lowerBound; iX <= higherBound; iX++)
				{
					// Indices inside Width but beyond DATA's length are skipped, so they are not
					// counted.
					if (iX >= p_image.DATA.Length)
						continue;

					p_outCoefficient += p_image.DATA[iX];
					count++;
				}

				if (count == 0)
				{
					p_inTracer.LogText(new LogItemProcess(ERallazoProcessStep.Scale, String.Format(RallazoStrings.ProcessStepScale_NoPixel, lowerBound, higherBound))
					{ TYPE = ELogType.Warning }, false);
					return false;
				}
				p_outCoefficient /= count;
			}
			catch (Exception ex)
			{
				p_inTracer.LogText(new LogItemProcess(ERallazoProcessStep.Scale, String.Format(RallazoStrings.ProcessStepCompute_Ko, "Scale", ex.Message))
				{ TYPE = ELogType.Error }, false);
				return false;
			}

			return true;
		}
	}
}
