/*
 * Applies the IR correction to a working image by dividing it by an IR image. Progress is written
 * to the tracer around the division, and the call reports success whenever Divide returns without
 * throwing.
 */
using MilaVio.Common.Frames.Type;
using MilaVio.Common.Frames.Type.Files;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Processing;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process;
using MilaVio.Img;
using MilaVio.Resources.Localization;
using MilaVio.Observation.Basket;

namespace MilaVio.Observation.Process.Calibration
{
	class ProcessStep_IR
	{
        /// <summary>
        /// The start message is logged under the extraction step and the success message under
        /// calibIR. The image is passed by ref but is never reassigned here, so any change comes
        /// from Divide acting on it.
        /// </summary>
        public static bool ApplyIR(ref RallazoImageProcess p_image, RallazoImageProcess p_imgIR, RallazoLogger p_inTracer)
        {
            p_inTracer.LogText(new LogItemProcess(ERallazoProcessStep.extraction, RallazoStrings.RallazoCalibrationProcess_ApplyIR), false);

            RallazoImageProcess pImgIR = new RallazoImageProcess();
            p_image.Divide(p_imgIR);

            p_inTracer.LogText(new LogItemProcess(ERallazoProcessStep.calibIR, RallazoStrings.RallazoCalibrationProcess_ApplyIR_Ok), false);
            return true;
        }
    }
}
