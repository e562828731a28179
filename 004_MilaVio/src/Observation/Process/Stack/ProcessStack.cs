/*
 * Combines an array of images into one by building a result from the first image and adding each
 * later image in array order. Start and success are logged under the stacked step. When requested,
 * the result is saved to the path given for the stacked step. If the configuration's IsisCheck
 * flag is set, the saved file is reloaded and written again under the same path with "int.fit"
 * appended.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Log;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
using MilaVio.Observation.Process.Align;
using MilaVio.Observation.Process.Normalize;
using System.Windows.Media.Animation;
using MilaVio.Img.RallazoFilter;
using MilaVio.Img;
using MilaVio.Common;
using MilaVio.Tools;
using MilaVio.Config;
using MilaVio.Common.Units;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Alpy600;
using MilaVio.Observation.Process.Photometry;

namespace MilaVio.Observation.Process.Stack
{
    class ProcessStack
    {
        public static bool StackImages(RallazoImageProcess[] p_arImg, string observationName, BasketHeader p_header, RallazoLogger p_inTracer, bool p_inSaveImg, out RallazoImageProcess p_outImg)
        {
            p_inTracer.LogText(ERallazoProcessStep.stacked , string.Format(RallazoStrings.RallazoExtractionProcess_Compute, p_header.Name));
            p_outImg = null;

            // With an empty array the output stays null and false is returned without a result
            // log.
            if (p_arImg.Length == 0)
                return false;

            p_outImg = new RallazoImageProcess(p_arImg[0]);

            // A single-image array yields a result built from that image alone.
            for (int i = 1; i < p_arImg.Length; i++)
            {
                p_outImg.Add(p_arImg[i]);
            }

            p_inTracer.LogText(ERallazoProcessStep.stacked , RallazoStrings.ProcessResult_OK);

            if (p_inSaveImg)
            {
                string savePath = RallazoProcessStep.GetFileInfo(observationName, p_header, MilaVio.Observation.Process.Common.ERallazoProcessStep.stacked , -1).FullName;
                // A save failure is logged under the extraction step and skips the IsisCheck copy,
                // but the method still returns true.
                if (!p_outImg.Save(savePath, true))
                    p_inTracer.LogText(ERallazoProcessStep.extraction, string.Format(RallazoStrings.Process_ComputeResultSaveError, savePath));
                else if (RallazoConfig.INSTANCE.IsisCheck)
                {
                    RallazoImageAcq im = new RallazoImageAcq();
                    im.Load(savePath, true);
                    im.Save(savePath + "int.fit", true);
                }
            }
            return true;
        }
    }
}
