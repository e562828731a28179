/*
 * Obtains wavelength calibration coefficients for a single-order spectrum by one of three methods,
 * and can apply coefficients to an image. The manual, set-line and automatic routines each check
 * paramsCalibX.Method and cast MethodParams to the matching parameter type. The manual and
 * set-line ones return false at once on a mismatch. Set-line locates one line with
 * ComputeLinePosition and shifts a stored polynomial onto a reference wavelength, while the
 * automatic routine hands detection and fitting to CalibX_auto. CalibrateX then passes chosen
 * coefficients to the image.
 */
using System;
using MilaVio.Observation.Process.Params;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Common.Log;
using MilaVio.Observation.Process.Results;
using MilaVio.Common.Tools.Isis;
using System.IO.Compression;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.Calibration;
using MathNet.Numerics.LinearAlgebra.Double;

namespace MilaVio.Observation.Process.Step.CalibX
{
    class ProcessStepCalibX
    {
        #region manual

        public static bool GetCalibrationCoefficients_manual(RallazoImageProcess p_imgCalibration,ProcessStepParams_CalibrationX_SingleOrder paramsCalibX,RallazoLogger p_inTracer,out ProcessStepParams_CalibX_manual outParams)
        {
            // Assigned first so the out parameter holds a default object whenever false is
            // returned.
            outParams = new ProcessStepParams_CalibX_manual();
            if (paramsCalibX.Method != EWavelengthCalibrationMethod.manual)
            {
                return false;
            }
            // Relies on MethodParams being a ProcessStepParams_CalibX_manual whenever Method is
            // manual.
            outParams = (paramsCalibX.MethodParams as ProcessStepParams_CalibX_manual);
            p_inTracer.LogText(new LogItemProcess(ERallazoProcessStep.calibX, string.Format(RallazoStrings.ManualCalibrationCoefficients, outParams.ToString())));
            return true;
        }

        #endregion

        #region set line

        /// <summary>
        /// Clamps the search bounds into the spectrum, for example -5..2000 on 1024 samples becomes
        /// 0..1023. It then runs the absorption or the emission line finder. True means only that a
        /// search ran, with position and fwhm left as the finder set them. Both outputs stay NaN
        /// when the spectrum is null.
        /// </summary>
        public static bool ComputeLinePosition(double[] spectrum, int pixel1, int pixel2, bool is_line_emessive, out double position,out double fwhm)
        {
            position = double.NaN;
            fwhm = double.NaN;
            if (spectrum == null)
            {
                return false;
            }
            if (pixel1 < 0) { pixel1 = 0; }
            if (pixel2 >= spectrum.Length) { pixel2 = spectrum.Length - 1; }
            if (!is_line_emessive)
            {
                RallazoIsisProcessing.line_pos_absorption(spectrum, pixel1, pixel2, out fwhm, out position);
            }
            else
            {
                RallazoIsisProcessing.line_pos(spectrum, pixel1, pixel2, out fwhm, out position);
            }
            return true;
        }

        public static bool GetCalibrationCoefficients_SetLine(
            RallazoImageProcess calibration_spectrum,           //spectrum already extracted from calibration image
            RallazoImageProcess object_spectrum,                //spectrum already extracted from object image
            ProcessStepParams_CalibrationX_SingleOrder calibration_parameters,
            RallazoLogger tracer,
            out double[] polynomial,
            out double line_position,                       //uncalibrated x-position of the line 
            out double fwhm
            )
        {
            polynomial = new double[0];
            line_position = -1;
            fwhm = -1;
            if (calibration_parameters.Method != EWavelengthCalibrationMethod.set_line)
            {
                return false;
            }

            var _set_line_parameters = calibration_parameters.MethodParams as ProcessStepParams_CalibrationX_SetLine;

            // An Object source type selects the object spectrum; any other type falls back to the
            // calibration spectrum.
            RallazoImageProcess _st_spectrum = _set_line_parameters.SourceSpectrum.RallazoType.Value == EnumRallazoImageClass.Object ? object_spectrum : calibration_spectrum;

            if (_st_spectrum == null)
            {
                return false;
            }

            if (PolynomialDictionary.INSTANCE.ContainsKey(_set_line_parameters.PolynomialId))
            {
                // Cloned so that the shift applied below does not alter the shared dictionary
                // entry or the backup.
                polynomial = PolynomialDictionary.INSTANCE[_set_line_parameters.PolynomialId].Clone() as double[];
            }
            else
            {
                // With no dictionary entry the stored backup is used. If that is empty too, there
                // is nothing to shift and the method fails.
                if(_set_line_parameters.PolynomialBackup.Length != 0)
                {
                    polynomial = _set_line_parameters.PolynomialBackup.Clone() as double[];
                }
                else
                {
                    return false;
                }
            }
            if (!ComputeLinePosition(_st_spectrum.DATA, _set_line_parameters.SearchAreaStart,
                _set_line_parameters.SearchAreaEnd, _set_line_parameters.IsEmitive,
                out line_position, out fwhm))
            {
                return false;
            }
            if(polynomial.Length == 0)
            {
                // An empty polynomial is replaced by {0, 1} so there is still a first coefficient
                // to shift.
                polynomial = new double[] { 0, 1 };
            }
            // The gap between the reference wavelength and the polynomial's value at the measured
            // position is added to the first coefficient. For example, a value of 4200 against a
            // reference of 4210 gives a delta of 10. The other coefficients are untouched.
            double _computed_lambda = CalibX_auto.polynome(line_position, polynomial);
            double delta = _set_line_parameters.ReferenceLineWavelength - _computed_lambda;
            polynomial[0] = polynomial[0] + delta;
            tracer.LogText(new LogItemProcess(ERallazoProcessStep.calibX, string.Format(RallazoStrings.SetLineCalibrationCoefficients, RallazoConvert.PolynomialCoefficientsToString(polynomial, 2, polynomial.Length))));
            return true;
        }

        #endregion

        #region automatic
        
        public static bool GetCalibrationCoefficients_automatic(RallazoImageProcess p_imgCalibration, ProcessStepParams_CalibrationX_SingleOrder paramsCalibX, RallazoLogger p_inTracer, out ProcessStepResults_CalibrationX_SingleOrder p_out_results)
        {
            bool _result = true;
            p_out_results = new ProcessStepResults_CalibrationX_SingleOrder();
            // A mismatched method only marks the result false; the computation below still runs
            // and fills p_out_results.
            if (paramsCalibX.Method != EWavelengthCalibrationMethod.automatic)
            {
                _result = false;
            }
            CalibX_AutoResults step_results;
            ProcessStepParams_CalibrationX_SingleOrder_Auto calibXParams = paramsCalibX.MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto;
            p_inTracer.LogText(new LogItemProcess(ERallazoProcessStep.calibX, string.Format(RallazoStrings.CalibrationParameters, calibXParams.ToString())));
            int ret = CalibX_auto.ComputeSpectrumCalibrationCoefficients(p_imgCalibration.DATA, calibXParams.AutoDetection,
                    calibXParams.ReferenceLines.GetWavelengths(), p_inTracer, out step_results);
            // A non-zero return marks failure, but the RMS is still logged and the results are
            // still copied.
            if (ret != 0)
            {
                _result = false;
            }
            p_inTracer.Info(ERallazoProcessStep.calibX, string.Format(RallazoStrings.AutomaticCalibrationRMS, step_results.RMS.ToString("0.000")), LogLevel.Basic);
            p_out_results.Calibration.CopyFrom(step_results);
            p_out_results.ReferenceLine_lambda = calibXParams.ReferenceLines.GetWavelengths();
            // The wavelength range is the polynomial evaluated at the first and the last pixel,
            // for example pixels 0 and 1023 of a 1024-sample spectrum.
            p_out_results.MinLambda = CalibX_auto.polynome(0, step_results.Coefficients);
            p_out_results.MaxLambda = CalibX_auto.polynome(p_imgCalibration.DATA.Length - 1, step_results.Coefficients);
            return _result;
        }

        #endregion

        /// <summary>
        /// Reports whether the image's ApplyCalibrationX accepted the coefficients and the spline
        /// choice.
        /// </summary>
        public static bool CalibrateX(RallazoImageProcess p_image, double[] p_calibCoefs, bool p_useSpline, RallazoLogger p_inTracer)
        {
            if (!p_image.ApplyCalibrationX(p_calibCoefs, p_useSpline))
            {
                return false;
            }

            return true;
        }

    }
}
