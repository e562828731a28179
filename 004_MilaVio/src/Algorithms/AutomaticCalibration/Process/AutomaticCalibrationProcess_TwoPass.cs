/*
 * Calibrates a spectrum in two passes that share one set of reference lines. The first pass fits
 * against the reference lines inside a window set by the parameters. The second pass fits again
 * against lines inside a window centred on the wavelength span that the first fit gives across the
 * whole spectrum. Each pass keeps its own results object, and both are rebuilt on every Process
 * call.
 */
using MilaVio.Img;
using MilaVio.Algorithms.AutomaticCalibration.Parameters;
using MilaVio.Spectrum.Lines;
using MilaVio.Common.Log;
using MilaVio.Algorithms.AutomaticCalibration.Results;

namespace MilaVio.Algorithms.AutomaticCalibration.Process
{
    class AutomaticCalibrationProcess_TwoPass
    {
        /// <summary>
        /// Spectrum, CalibrationParameters and LinesSet start as empty instances and are replaced
        /// by the constructor, so Process works on whatever was passed in.
        /// </summary>
        public RallazoImageProcess Spectrum = new RallazoImageProcess();
        public TwoPassAutoCalibrationParameters CalibrationParameters = new TwoPassAutoCalibrationParameters();
        public LinesSet LinesSet = new LinesSet();

        // Results per pass
        public AutoCalibrationPassResults ResultsPass1 = new AutoCalibrationPassResults();
        /// <summary>
        /// Both result objects are replaced at the start of Process, so any reference taken before
        /// a call no longer sees the new results afterwards.
        /// </summary>
        public AutoCalibrationPassResults ResultsPass2 = new AutoCalibrationPassResults();

        public RallazoLogger Logger { get; set; } = RallazoLogger.INSTANCE;

        public AutomaticCalibrationProcess_TwoPass(RallazoImageProcess spectrum, TwoPassAutoCalibrationParameters parameters, LinesSet lines_set, RallazoLogger logger)
        {
            this.Logger = logger;
            this.Spectrum = spectrum;
            this.CalibrationParameters = parameters;
            this.LinesSet = lines_set;
        }
        
        public bool Process()
        {
            // The reset runs before any early return, so a failed call never leaves results from
            // an earlier run in place.
            this.ResultsPass1 = new AutoCalibrationPassResults();
            this.ResultsPass2 = new AutoCalibrationPassResults();

            // With no reference wavelengths neither pass can run, so Process fails at once and
            // both results stay empty.
            if(this.LinesSet.GetWavelengths().Length == 0)
            {
                return false;
            }

            // For example, a central wavelength of 6500 and a scope of 1000 give a pass-1 window
            // of 6000 to 7000.
            double range_ang = this.CalibrationParameters.FirstPassRangeScope_ang / 2;
            double min = this.CalibrationParameters.FirstPassCentralWavelenght_ang - range_ang;
            double max = this.CalibrationParameters.FirstPassCentralWavelenght_ang + range_ang;

            this.ResultsPass1.TheoreticalLines = this.LinesSet.GetSubLines(min, max);

            AutoCalibrationResults results;
            bool compute_calibration_pass1 = AutomaticCalibrationProcess.ComputeSpectrumCalibrationCoefficients(this.Spectrum.DATA, this.CalibrationParameters, this.ResultsPass1.TheoreticalLines, this.Logger, out results);
            // results has the base type, so the base CopyFrom is chosen. TheoreticalLines, set
            // just above, is kept rather than overwritten.
            this.ResultsPass1.CopyFrom(results);
            if (compute_calibration_pass1 == false)
            {
                return false;
            }
            
            // Takes the wavelengths that the pass-1 coefficients give at the first and last pixel
            // of the spectrum.
            double x1 = AutomaticCalibrationProcess.polynome(0, this.ResultsPass1.Coefficients);
            double x2 = AutomaticCalibrationProcess.polynome(this.Spectrum.DATA.Length-1, this.ResultsPass1.Coefficients);

            double central_wavelength = (x1 + x2) / 2;
            // For example, x1 = 6400, x2 = 6700 and Range_pct = 100 give a centre of 6550 and a
            // half-width of 150, so the pass-2 window is 6400 to 6700.
            double range = (x2 - x1)*(this.CalibrationParameters.Range_pct / 100) / 2;

            double pass2_min = central_wavelength - range;
            double pass2_max = central_wavelength + range;

            this.ResultsPass2.TheoreticalLines = this.LinesSet.GetSubLines(pass2_min, pass2_max);
            
            bool compute_calibration_pass2 = AutomaticCalibrationProcess.ComputeSpectrumCalibrationCoefficients(this.Spectrum.DATA, this.CalibrationParameters, this.ResultsPass2.TheoreticalLines, this.Logger, out results);
            this.ResultsPass2.CopyFrom(results);

            // Pass 2 decides the overall outcome, and its results are copied even when it fails.
            return compute_calibration_pass2;

        }
    }
}
