/*
 * Calibrates the wavelength axis of single echelle orders from reference-line lists.
 * ProcessCalibrationDetection fits one order in two passes: first a restricted range, then a wider
 * pixel range whose wavelength bounds come from the first fit. ComputeCalibXCoef_eShel carries
 * that primary result to another order by scaling with the order-number ratio and shifting by an
 * inclination-based offset, then fits that order. ComputeLambdaOffset compares two single-order
 * results to derive an offset per vertical pixel.
 */
using MathNet.Numerics.LinearAlgebra;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Resources.Localization;
using System;
using MathNet.Numerics.LinearAlgebra.Double;


namespace MilaVio.Observation.Process.Step.CalibXeShel
{
    /// <summary>
    /// Step for eShel CX Calibration
    /// </summary>
    class ProcessStepCalibXeShel
    {
        /// <summary>
        /// Predicts the target order's wavelength window from the primary detection result, keeps
        /// the reference lines inside it and runs the automatic fit on them. Returns false when the
        /// primary result has fewer than two coefficients or the fit reports a nonzero code; on a
        /// failed fit, result still holds the bounds, lines and calibration.
        /// </summary>
        public static bool ComputeCalibXCoef_eShel(
          int order
          , ProcessStepParams_CalibrationDetection_eShel calibration_detection_params
          , ProcessStepResults_EchelleCalibrationDetection calibration_detection_result
          , ProcessStepResults_OrderDetection detected_order_data_ref
          , ProcessStepResults_OrderDetection detected_order_data_target
          , double[] spectrum
          , StepParams_CalibrationParameters params_eShel
          , RallazoLogger p_inTracer
          , out ProcessStepResults_CalibrationX_SingleOrder result
          )
        {
            result = new ProcessStepResults_CalibrationX_SingleOrder();

            // Primary-order wavelengths are carried to this order by multiplying by primary order
            // / target order; primary 34 and target 32 give 1.0625.
            double ratioOrder = (double)calibration_detection_params.Primary.Order / (double)order;

            // Index 1, the linear per-pixel term, is read below, so fewer than two coefficients
            // stops here.
            if (calibration_detection_result.Primary.FullRange.PixelToLambdaCoefficients.Length < 2)
            {
                p_inTracer.Error(RallazoStrings.CalibX_NoCalibrationDetectionResults);
                return false;
            }

            // Wavelength per horizontal pixel, approximated by the primary fit's linear
            // coefficient scaled to this order.
            double approximateLambdaPerHorizontalPixel = calibration_detection_result.Primary.FullRange.PixelToLambdaCoefficients[1] * ratioOrder;

            // correct the offset wavelength due to the order detection of the reference order (order_ref)
            // take into account order inclination to refine the offset wavelength of the center of the order
            double offsetWavelength = calibration_detection_result.HorizontalPixelOffsetPerVerticalPixel
                * (detected_order_data_ref.VerticalPosition_Y - detected_order_data_target.VerticalPosition_Y)
                * approximateLambdaPerHorizontalPixel;

            // create limited range bounds: ref order bounds, lambda min & max
            double minX_relativeTo_ref = (detected_order_data_target.MinX - detected_order_data_ref.MinX);
            // Both target bounds are measured from the reference order's MinX, not the target's
            // own, and are then fed as pixel positions into the primary polynomial.
            double maxX_relativeTo_ref = (detected_order_data_target.MaxX - detected_order_data_ref.MinX);

            double minLambda_ref = CalibX_auto.polynome(minX_relativeTo_ref, calibration_detection_result.Primary.FullRange.PixelToLambdaCoefficients) * ratioOrder;
            double maxLambda_ref = CalibX_auto.polynome(maxX_relativeTo_ref, calibration_detection_result.Primary.FullRange.PixelToLambdaCoefficients) * ratioOrder;

            // The window shrinks symmetrically to Range_pct percent of its width. For example,
            // bounds 6500 and 6600 with Range_pct 80 give a half-width of 100 × 0.8 / 2 = 40, so
            // the window becomes 6510 to 6590 before the offset is added.
            double partiialRange = maxLambda_ref - minLambda_ref;
            partiialRange *=  params_eShel.Range_pct / 100.0 / 2;
            double midLambda = (maxLambda_ref + minLambda_ref) / 2;
            minLambda_ref = midLambda - partiialRange;
            double maxLambda2_ref = midLambda + partiialRange;

            // apply wavelength correction on order bounds for each order to retrieve lambda min and max for the orders of interest
            double min_lambda_target = minLambda_ref + offsetWavelength;
            double max_lambda_target = maxLambda2_ref + offsetWavelength;

            result.MinLambda = min_lambda_target;
            result.MaxLambda = max_lambda_target;
            result.ReferenceLine_lambda
                = calibration_detection_params.ReferencesLines.GetSubLines(result.MinLambda, result.MaxLambda);

            // A return code of 0 means success and any other value is failure; calibResult is
            // stored in both branches.
            if(CalibX_auto.ComputeSpectrumCalibrationCoefficients(spectrum, params_eShel, result.ReferenceLine_lambda, p_inTracer, out var calibResult) == 0)
            {
                result.Calibration = calibResult;
                return true;
            }
            result.Calibration = calibResult;
            return false;
        }


        /// <summary>
        /// Runs two fits on the same spectrum. The first uses the lines between the bounds
        /// GetBesideOrdersBounds gives for this order. The second converts a pixel range into
        /// wavelengths with the first pass's coefficients and refits with the full-range
        /// parameters. Returns false as soon as either fit returns nonzero, leaving result filled
        /// only up to that pass.
        /// </summary>
        public static bool ProcessCalibrationDetection(
        int order,
        double[] spectrum,
        ProcessStepParams_CalibrationDetection_eShel parameters_calib_reference,
        StepParams_CalibrationParameters params_autocalib_first_pass,
        StepParams_CalibrationParameters params_autocalib_full_range,
        RallazoLogger tracer,
        out ProcessStepResults_CalibrationPass result)
        {
            result = new ProcessStepResults_CalibrationPass();

            result.LimitedRange.ReferenceLine_lambda
            = parameters_calib_reference.GetBesideOrdersBounds(order,
                                                                  out result.LimitedRange.MinLambda,
                                                                  out result.LimitedRange.MaxLambda);


            tracer.Info(
                ERallazoProcessStep.echelleCalibDetection,
                string.Format(RallazoStrings.ProcessingRestrictedRangeCalibrationOnOrder, order),
                LogLevel.Basic);
            tracer.Info(
                ERallazoProcessStep.echelleCalibDetection,
                $"Reference lines used: {RallazoUiTools.DoubleArrayToTxt(result.LimitedRange.ReferenceLine_lambda)}",
                LogLevel.Expert);

            if (CalibX_auto.ComputeSpectrumCalibrationCoefficients(
                spectrum,
                params_autocalib_first_pass,
                result.LimitedRange.ReferenceLine_lambda,
                tracer,
                out result.LimitedRange.Calibration) != 0)
            {
                tracer.Error(
                    ERallazoProcessStep.echelleCalibDetection,
                    string.Format(RallazoStrings.RestrictedRangeCalibrationProcessFailed, order));
                return false;
            }
            tracer.Info(ERallazoProcessStep.echelleCalibDetection,
                    $"Detection RMS:{result.LimitedRange.Calibration.RMS} Coefficients:{RallazoUiTools.DoubleArrayToTxt(result.LimitedRange.Calibration.Coefficients)}",
                    LogLevel.Expert);

            #region Full range new calibration

            // keep a margin on both sides, then restrict the pixel range around its center
            int marginPixels = 5;
            int firstPixel = marginPixels;
            int lastPixel = spectrum.Length - 1 - marginPixels;
            // The usable span shrinks around its center to Range_pct percent. For a 1000-pixel
            // spectrum and Range_pct 90, pixels 5 and 994 give a half-range of 989 / 2 × 0.9 =
            // 445.05 around 499.5, so Ceiling and Floor round the range inward to 55 and 944.
            double halfRangePixels = (lastPixel - firstPixel) / 2.0 * params_autocalib_full_range.Range_pct / 100.0;
            double centerPixel = (lastPixel + firstPixel) / 2.0;
            firstPixel = (int)Math.Ceiling(centerPixel - halfRangePixels);
            lastPixel = (int)Math.Floor(centerPixel + halfRangePixels);

            // The wavelength bounds sit another marginPixels inside the pixel range (pixels 60 and
            // 939 in the example above) and use the limited-range coefficients, so this pass
            // depends on the first one.
            result.FullRange.MinLambda = CalibX_auto.polynome(
                firstPixel + marginPixels,
                result.LimitedRange.PixelToLambdaCoefficients);

            result.FullRange.MaxLambda = CalibX_auto.polynome(
                lastPixel - marginPixels,
                result.LimitedRange.PixelToLambdaCoefficients);

            // Lines come from the full reference list, not the beside-orders subset used in the
            // first pass.
            result.FullRange.ReferenceLine_lambda
                = parameters_calib_reference.ReferencesLines.GetSubLines(
                    result.FullRange.MinLambda,
                    result.FullRange.MaxLambda);

            tracer.Info(
                ERallazoProcessStep.echelleCalibDetection,
                string.Format(RallazoStrings.ProcessingFullRangeCalibrationOnOrder, order, result.FullRange.MinLambda.ToString("#.#"), result.FullRange.MaxLambda.ToString("#.#")),
                LogLevel.Basic,
                true, false);
            tracer.Info(
                ERallazoProcessStep.echelleCalibDetection,
                $"Reference lines used: {RallazoUiTools.DoubleArrayToTxt(result.FullRange.ReferenceLine_lambda)}",
                LogLevel.Expert);

            if (CalibX_auto.ComputeSpectrumCalibrationCoefficients(
                spectrum,
                params_autocalib_full_range,
                result.FullRange.ReferenceLine_lambda,
                tracer,
                out result.FullRange.Calibration) != 0)
            {
                tracer.Error(
                    ERallazoProcessStep.echelleCalibDetection,
                    string.Format(RallazoStrings.FullRangeCalibrationProcessFailed, order),
                    LogLevel.Expert,
                    false, false);
                return false;
            }
            tracer.Info(ERallazoProcessStep.echelleCalibDetection,
                  $"Detection RMS:{result.FullRange.Calibration.RMS} Coefficients:{RallazoUiTools.DoubleArrayToTxt(result.FullRange.Calibration.Coefficients)}",
                  LogLevel.Expert);
            #endregion Full range new calibration


            return true; // fine detection successful
        }

        /// <summary>
        /// Evaluates each order's fit at its VerticalPosition_X, measured from its own MinX. The
        /// main wavelength is scaled by order_main / order_far and subtracted from the far
        /// wavelength. The difference is divided by the far fit's linear coefficient and then by
        /// the vertical distance between the orders. Any exception, such as a far coefficient array
        /// shorter than two, returns false.
        /// </summary>
        public static bool ComputeLambdaOffset(
            int order_main, ProcessStepResults_OrderDetection detected_order_main, ProcessStepResults_CalibrationX_SingleOrder result_main,
            int order_far, ProcessStepResults_OrderDetection detected_order_far, ProcessStepResults_CalibrationX_SingleOrder result_far,
            out double lambda_offset_per_vertical_pixel
            )
        {
            lambda_offset_per_vertical_pixel = 0;
            try
            {
                // Guards the ratio below; double division by zero would not throw but give
                // infinity.
                if (order_far == 0)
                {
                    return false;
                }
                double ratioOrder = (double)order_main / (double)order_far;

                // apply scaling on calibration coefficients to use them for the order of interest
                double mainLambdaForTheTargetOrder = CalibX_auto.polynome(detected_order_main.VerticalPosition_X - detected_order_main.MinX, result_main.PixelToLambdaCoefficients) * ratioOrder;

                double farLambdaForTheTargetOrder = (CalibX_auto.polynome(
                    detected_order_far.VerticalPosition_X - detected_order_far.MinX,
                    result_far.PixelToLambdaCoefficients) - mainLambdaForTheTargetOrder)
                    / result_far.PixelToLambdaCoefficients[1];


                // A zero vertical distance does not throw. The double division yields infinity or
                // NaN, and the method still returns true.
                double delta_y = detected_order_main.VerticalPosition_Y - detected_order_far.VerticalPosition_Y;
                lambda_offset_per_vertical_pixel = farLambdaForTheTargetOrder / delta_y;
                return true;
            }
            catch
            {
                return false;
            }

        }

    }
}
