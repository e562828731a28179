/*
 * Produces wavelength-calibration coefficients for a calibration image and applies them to an
 * image. GetCalibrationCoefficients either returns the manually configured coefficients or runs
 * DispersionAuto.EntireProcess on the calibration image and wraps the fitted polynomial in a new
 * manual-params object, so callers see one output type for both methods. CalibrateX passes a
 * coefficient array to the image's ApplyCalibrationX. Both methods report progress through the
 * supplied logger.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using System;

namespace MilaVio.Observation.Process.Dispersion {
    internal class ProcessStepDispersion {
        static public bool GetCalibrationCoefficients(RallazoImageProcess p_imgCalibration, ProcessParams_Spectrometry paramsSpectro, RallazoLogger p_inTracer, out ProcessStepParams_DispersionManual outParams) {
            // Assigned before any check so that the early false returns still hand back an object.
            outParams = new ProcessStepParams_DispersionManual();

            if (paramsSpectro == null) {
                return false;
            }


            if (paramsSpectro.CalibrationX.Method == ProcessStepParams_Dispersion.EMethod_CalibCoef.manual) {
                // The manual branch hands back the stored params object itself.
                outParams = paramsSpectro.CalibrationX.MethodParams as ProcessStepParams_DispersionManual;

                p_inTracer.LogText(new LogItemProcess(ERallazoProcessStep.calibWavelength, String.Format(Resources.Localization.RallazoStrings.ManualCalibrationCoefficients, outParams.ToString()), ELogType.Information));

                return true;
            }

            if (paramsSpectro.CalibrationX.Method == ProcessStepParams_Dispersion.EMethod_CalibCoef.automatic) {
                outParams = new ProcessStepParams_DispersionManual();

                DispersionAutoResults results;
                ProcessStepParams_DispersionAuto p_autoParams = paramsSpectro.CalibrationX.MethodParams as ProcessStepParams_DispersionAuto;


                p_inTracer.LogText(new LogItemProcess(ERallazoProcessStep.calibWavelength, String.Format(Resources.Localization.RallazoStrings.AutomaticCalibrationParameters, p_autoParams.ToString()), ELogType.Information));

                // Any nonzero result fails the step: EntireProcess returns -1 when no reference
                // line is identified or when the final polynomial fit fails.
                if (DispersionAuto.EntireProcess(p_imgCalibration, p_autoParams, out results) != 0) {
                    return false;
                }

                p_inTracer.LogText(new LogItemProcess(ERallazoProcessStep.calibWavelength, String.Format(Resources.Localization.RallazoStrings.AutomaticCalibrationRMS, results.RMS.ToString("0.000")), ELogType.Information));

                // Only the coefficients are kept, in ascending powers (c0 + c1·x + ...), where x
                // is the pixel index plus one, as fitted in Coeff_Polynome.
                outParams.CalibCoef = results.TCoeff;

                return true;
            }

            // Any other method value gives false with the empty params object.
            return false;
        }

        static public bool CalibrateX(RallazoImageProcess p_image, double[] p_calibCoefs, bool p_useSpline, RallazoLogger p_inTracer) {
            // On failure the error is logged and false returned, and no success message is
            // written.
            if (!p_image.ApplyCalibrationX(p_calibCoefs, p_useSpline)) {
                p_inTracer.LogText(new LogItemProcess(ERallazoProcessStep.calibWavelength, Resources.Localization.RallazoStrings.RallazoImageProcess_ApplyCalibrationX_Error) { TYPE = ELogType.Error }, false);
                return false;
            }

            p_inTracer.LogText(new LogItemProcess(ERallazoProcessStep.calibWavelength, Resources.Localization.RallazoStrings.RallazoCalibrationbProcess_CalibrateX_Ok), false);

            return true;
        }
    }
}
