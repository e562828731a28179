/*
 * Computes the flux of one object in an image. Compute builds a Photom over the image and fills a
 * Photom.ouverture with the object center and the three radii from the photometry parameters. It
 * then calls FluxEllipse with the oversampling factor and hands back its flux_etoile value,
 * logging the inputs and the elapsed time through the tracer. Any exception is logged and turns
 * into a false return with a NaN result. Normalize clamps a rectangle of pixel indexes to the
 * image bounds.
 */
using System;

using MilaVio.Img;
using MilaVio.Common.Tools;
using MilaVio.Common.Tools.JM;
using MilaVio.Common.Log;
using MilaVio.Common.Units;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
using MilaVio.Config;

namespace MilaVio.Observation.Process.Step.Photometry
{
    public class ProcessStep_Photometry
    {
        public static bool Compute(
            RallazoImageProcess p_img,
            ProcessStepParams_Photometry photometryParam,
            PointD objectCenter,
            out double result,
            RallazoLogger tracer)
        {
            // Set first so the exception path still leaves the out value defined; callers must
            // check the bool return, not the value.
            result = Double.NaN;

            // Compute the flux on initial image without any linearization
            Photom phOrig_img = new Photom(p_img);

            // ouverture engulfing the source and kernel
            Photom.ouverture lensParams = default(Photom.ouverture);
            lensParams.centre.x = objectCenter.X;
            lensParams.centre.y = objectCenter.Y;
            lensParams.facteur_ro = 0;
            lensParams.rapport_yx = 1;
            // The three radii are copied as given; nothing here checks their order or sign.
            lensParams.rayon_1 = photometryParam.Circle;
            lensParams.rayon_2 = photometryParam.RingInner;
            lensParams.rayon_3 = photometryParam.RingOuter;

            Photom.flux_ouverture residues;
            try
            {
                tracer.LogText(ERallazoProcessStep.photometry, String.Format(
                    RallazoStrings.Photometry_ComputeEntries,
                    lensParams.ToString(),
                    photometryParam.OversamplingFactor));

                // DateTime.Now is read on both sides of the call, so a 250 ms run logs "Photometry
                // elapsed time : 250ms".
                DateTime start = DateTime.Now;
                phOrig_img.FluxEllipse(lensParams, photometryParam.OversamplingFactor, out residues, tracer);
                TimeSpan timeDiff = DateTime.Now - start;
                tracer.LogText(ERallazoProcessStep.photometry, String.Format("Photometry elapsed time : {0}ms", timeDiff.TotalMilliseconds));
            }
            catch (Exception exc)
            {
                // This catches failures from the entry logging as well as from FluxEllipse, and
                // result keeps its NaN.
                RallazoLogger.LogError(String.Format(RallazoStrings.Photometry_ComputeError, exc.Message), LogLevel.Basic, false);
                return false;
            }

            result = residues.flux_etoile;

            return true;
        }

        /// <summary>
        /// Each bound is clamped on its own: with Width 100, xStart -3 and xEnd 120 become 0 and
        /// 99. A range whose start is already past its end is left as is.
        /// </summary>
        private static void Normalize(RallazoImageProcess p_img, ref int xStart, ref int xEnd, ref int yStart, ref int yEnd)
        {
            // Trim indexes that exceed the image boundaries
            if (xStart < 0)
                xStart = 0;
            if (xEnd >= p_img.Width)
                xEnd = p_img.Width - 1;
            if (yStart < 0)
                yStart = 0;
            if (yEnd >= p_img.Height)
                yEnd = p_img.Height - 1;
        }
    }
}
