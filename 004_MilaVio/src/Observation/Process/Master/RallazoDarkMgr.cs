/*
 * Derives dark frames and thermal frames (dark minus offset) for a requested exposure from one
 * stored dark acquisition and one stored offset acquisition. Callers fill OFFSET and DARK, then
 * call ComputeThermal or ComputeDark. Both run the shared IsValid checks first, then scale each
 * pixel's dark-minus-offset signal linearly by the target exposure divided by the dark exposure.
 * Any failure logs a localized message through the passed logger and returns false.
 */
using MilaVio.Common.Log;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
using MilaVio.Img;

namespace MilaVio.Observation.Process.Master
{
    public class RallazoDarkMgr
    {
        /**********************************************************************/
		// PROPERTIES
        public RallazoImageAcq OFFSET { get; set; }
        public RallazoImageAcq DARK { get; set; }

        public RallazoDarkMgr()
        {
            Reset();
        }
        /// <summary>
        /// Assigns new source objects instead of clearing the existing ones, so a caller still
        /// holding the old OFFSET or DARK reference keeps its data.
        /// </summary>
        public void Reset()
		{
			OFFSET = new RallazoImageAcq();
			DARK = new RallazoImageAcq();
		}

        /// <summary>
        /// Checks run in order and the first failure decides: dark data must be present; when the
        /// target differs from the dark exposure, the offset must be present and of the same
        /// length; the dark exposure must be positive; and it must not be below the target, so the
        /// scaling ratio never exceeds 1. Example: a dark at 10000 ms passes for a 5000 ms target
        /// and fails for a 20000 ms target.
        /// </summary>
        private bool IsValid(int p_targetExposure_ms, RallazoLogger p_tracer)
        {
            if (DARK.DATA.Length == 0)
            {
                p_tracer.LogText(ERallazoProcessStep.master, string.Format(RallazoStrings.RallazoDarkMgr_CannotCompute, RallazoStrings.RallazoDarkMgr_MissingSourceDark), true); return false;
            }
            // When the target equals the dark exposure, no scaling is needed, so the offset is not
            // checked.
            bool isJustExtrapole = p_targetExposure_ms != DARK.Exposure_ms;
            if (isJustExtrapole && OFFSET.DATA.Length == 0)
            {
                p_tracer.LogText(ERallazoProcessStep.master, string.Format(RallazoStrings.RallazoDarkMgr_CannotCompute, RallazoStrings.RallazoDarkMgr_MissingSourceOffset), true); return false;
            }
            if (DARK.Exposure_ms <= 0)
            {
                p_tracer.LogText(ERallazoProcessStep.master, string.Format(RallazoStrings.RallazoDarkMgr_CannotCompute, string.Format(RallazoStrings.RallazoDarkMgr_InvalidExpose, (DARK.Exposure_ms / (double)1000).ToString("0.0"))), true); return false;
            }
            if (isJustExtrapole && OFFSET.DATA.Length != DARK.DATA.Length)
            {
                p_tracer.LogText(ERallazoProcessStep.master, string.Format(RallazoStrings.RallazoDarkMgr_CannotCompute, RallazoStrings.RallazoDarkMgr_SourceLengthDiffers), true); return false;
            }
            if (DARK.Exposure_ms < p_targetExposure_ms)
            {
                p_tracer.Error(string.Format(RallazoStrings.CannotExtrapoleDark, p_targetExposure_ms, DARK.Exposure_ms)); return false;
            }
            return true;
        }

        public bool ComputeThermal(int p_thermalExposure_ms, out RallazoImageAcq p_outThermal, RallazoLogger p_tracer)
        {
            p_outThermal = new RallazoImageAcq();

            p_tracer.LogText(ERallazoProcessStep.master, string.Format(RallazoStrings.RallazoDarkMgr_ComputeThermal, ((p_thermalExposure_ms) / (double)1000).ToString("0.0")), true);
            // Check validity
            if (!IsValid(p_thermalExposure_ms, p_tracer))
                return false;
            // Unlike IsValid, this requires the offset even when the target equals the dark
            // exposure, because the thermal signal is the dark minus the offset in every case. An
            // empty offset gets its own message.
            if (OFFSET.DATA.Length != DARK.DATA.Length)
            {
                p_tracer.LogText(ERallazoProcessStep.master, string.Format(RallazoStrings.RallazoDarkMgr_CannotCompute, OFFSET.DATA.Length == 0 ? RallazoStrings.RallazoDarkMgr_MissingSourceOffset : RallazoStrings.RallazoDarkMgr_SourceLengthDiffers), true); return false;
            }

            p_outThermal.Init(DARK);
            int[] lInThermal = p_outThermal.DATA;
            int[] lInOffset = OFFSET.DATA;
            int[] lInDark = DARK.DATA;

            // Example: dark 1100, offset 100, dark exposure 10000 ms and target 5000 ms give a
            // ratio of 0.5 and a thermal value of 500. The int cast truncates any fraction toward
            // zero.
            double lTarget = (double)p_thermalExposure_ms / DARK.Exposure_ms;
            int n = lInThermal.Length;
            while (n-- > 0)
                lInThermal[n] = (int)((lInDark[n] - lInOffset[n]) * lTarget);

            p_outThermal.Exposure_ms = p_thermalExposure_ms;
            p_tracer.LogText(ERallazoProcessStep.master, RallazoStrings.RallazoDarkMgr_ComputeThermal_Ok);
            return true;
        }
        public bool ComputeDark(int p_desiredExposure_ms, out RallazoImageProcess p_outDark, RallazoLogger p_tracer)
        {
            p_outDark = new RallazoImageProcess();
            p_tracer.LogText(ERallazoProcessStep.master, string.Format(RallazoStrings.RallazoDarkMgr_ComputeDark, ((p_desiredExposure_ms) / (double)1000).ToString("0.0")));

            // Computed before validation; when the exposures are equal, the else branch is skipped
            // and a copy of the dark is returned.
            bool isJustExtrapole = p_desiredExposure_ms != DARK.Exposure_ms;
            // Check validity
            if (!IsValid(p_desiredExposure_ms, p_tracer))
                return false;

            p_outDark.Init(DARK);
            double[] lInDark = p_outDark.DATA;
            int[] lComputedOffset = OFFSET.DATA;
            int[] lSourceDark = DARK.DATA;

            if (!isJustExtrapole)
            {
                // Replaces the image set up by Init above, discarding that buffer.
                p_outDark = new RallazoImageProcess(DARK);
                p_tracer.LogText(ERallazoProcessStep.master, RallazoStrings.RallazoDarkMgr_ComputeDark_Ok);
            }
            else
            {
                // The output buffer is checked as well, because it came from Init rather than from
                // the two sources indexed in the loop.
                if (lInDark.Length != lComputedOffset.Length || lComputedOffset.Length != lSourceDark.Length)
                {
                    p_tracer.LogText(ERallazoProcessStep.master, RallazoStrings.RallazoDarkMgr_SourceLengthDiffers); return false;
                }

                // With the same numbers as the thermal example, the result is 500 + 100 = 600: the
                // scaled signal with the offset added back, kept as a double without truncation.
                double lTarget = (double)p_desiredExposure_ms / DARK.Exposure_ms;
                int n = lInDark.Length;
                while (n-- > 0)
                    lInDark[n] = (lSourceDark[n] - lComputedOffset[n]) * lTarget + lComputedOffset[n];

                p_outDark.Exposure_ms = p_desiredExposure_ms;
                p_tracer.LogText(ERallazoProcessStep.master, RallazoStrings.RallazoDarkMgr_ComputeDark_Ok);
            }
            return true;
        }
    }
}
