/*
 * Calibrates a spectrum's pixel axis in wavelength. The spectrum is smoothed, its slowly varying
 * continuum is estimated and subtracted, peaks are located, and triplets of detected peaks are
 * matched against sorted reference wavelengths. Process runs the chain through the static
 * ComputeSpectrumCalibrationCoefficients, which hands detections to LinesIdentification; that
 * method keeps a fixed-size list of combinations ranked by residu_total through InsertCombination.
 * Coeff_Polynome then fits a polynomial to every kept combination, and the fit with the lowest
 * residual spread is retained. polyfit and the polynome overloads supply least-squares fitting and
 * evaluation, find_pixel inverts a fitted polynomial, and the static RequestedCombination, shared
 * by all instances, lets one chosen pixel triplet be traced through identification.
 */
#region using

using MathNet.Numerics;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Factorization;
using MathNet.Numerics.Statistics;
using MilaVio.Algorithms.AutomaticCalibration.Parameters;
using MilaVio.Algorithms.AutomaticCalibration.Process.Detection;
using MilaVio.Algorithms.AutomaticCalibration.Process.Identification;
using MilaVio.Algorithms.AutomaticCalibration.Results;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.Lines;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

#endregion

namespace MilaVio.Algorithms.AutomaticCalibration.Process
{
    public class AutomaticCalibrationProcess
    {
        /// <summary>
        /// Raw intensity per pixel, read by Process. The constructor replaces this and the next
        /// field initializers, so their defaults only matter if the fields are later reset to them.
        /// </summary>
        public double[] Spectrum = new double[0];
        public AutoCalibrationParameters CalibrationParameters = new AutoCalibrationParameters();
        public LinesSet LinesSet = new LinesSet();

        /// <summary>
        /// Defaults to the shared logger instance, but the constructor always overwrites it with
        /// its argument, which may differ from the static logger used elsewhere in this class.
        /// </summary>
        public RallazoLogger Logger { get; set; } = RallazoLogger.INSTANCE;

        public AutomaticCalibrationProcess(double[] spectrum, AutoCalibrationParameters parameters, LinesSet lines_set, RallazoLogger logger)
        {
            Logger = logger;
            Spectrum = spectrum;
            CalibrationParameters = parameters;
            LinesSet = lines_set;
        }

        /// <summary>
        /// Runs the whole calibration on the instance's spectrum and parameters, using the
        /// wavelengths of the line set as references. Because Results is passed as an out argument,
        /// the callee writes straight into this field. Results therefore holds the partially filled
        /// object even when the method returns false or throws.
        /// </summary>
        public bool Process()
        {
            return ComputeSpectrumCalibrationCoefficients(Spectrum, CalibrationParameters, LinesSet.GetWavelengths(), Logger, out Results);
        }

        /// <summary>
        /// Read a list of double in a text file. One line == One double
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private static double[] ReadDatFile(string filename)
        {
            // Parses a text file holding one number per line, converted with
            // RallazoConvert.StringToDouble, until the end of the stream. The capacity of 2000 is
            // only an initial size hint for the list.
            List<double> spec = new List<double>(2000);

            using (StreamReader sr = File.OpenText(filename))
            {
                char[] file = new char[sr.BaseStream.Length];

                while (!sr.EndOfStream)
                    spec.Add(RallazoConvert.StringToDouble(sr.ReadLine()));
            }

            return spec.ToArray();
        }

        #region Wavelength calibration!

        /// <summary>
        /// Static, so a single request object is shared by every calibration run in the process.
        /// LinesIdentification reads it and writes the matching combination back into it.
        /// </summary>
        public static CombinationRequest RequestedCombination = new CombinationRequest();

        /// <summary>
        /// Filled by Process through the out parameter of ComputeSpectrumCalibrationCoefficients.
        /// </summary>
        public AutoCalibrationResults Results = new AutoCalibrationResults();

        /// <summary>
        /// The order of steps matters: smoothing, continuum estimation and subtraction, noise
        /// sigma, line detection, sorting the references, identification of triplet combinations,
        /// then a polynomial fit per kept combination. Returns false when the continuum cannot be
        /// computed, detection fails, identification fails, or the best combination carries no
        /// polynomial coefficients. Results gathered up to the failing step stay in
        /// calibration_results.
        /// </summary>
        public static bool ComputeSpectrumCalibrationCoefficients(
            double[] spectrum,
            AutoCalibrationParameters calibration_parameters,
            double[] reference_lines,
            RallazoLogger tracer,
            out AutoCalibrationResults calibration_results
            )
        {
            // Assigned first so the out value exists on every exit path, including the early false
            // returns.
            calibration_results = new AutoCalibrationResults();
            bool ret = true;

            Stopwatch sw_total = new Stopwatch();
            sw_total.Start();

            try
            {
                calibration_results.Spectrum = spectrum;

                int section_width_pix = calibration_parameters.LinesDetectionParameters.SectionWidth_pixel;
                double background_recule_rate = calibration_parameters.LinesDetectionParameters.BackgroundRate;
                // Multiplier of the noise sigma; the detection threshold is this value times the
                // sigma of the continuum-corrected spectrum.
                int seuil_multiple_sigma = calibration_parameters.LinesDetectionParameters.ThresholdSigmaCoef; //is used for spectrum continuum detection

                // The tolerance given to identification is ten times the configured integer value,
                // for example 2 becomes 20.
                int HALF_WIDTH_CHIPS_nm = calibration_parameters.LinesCorrelationParameters.ResidualTolerance_nm * 10; 

                //-------------------------lignes

                int minimum_reglines = calibration_parameters.LinesCorrelationParameters.MinimalIdendifiedLineCount;

                //------------------------Coefficient du polynome-------------

                int DEGRE_POLYNOME_CHIPS = calibration_parameters.LinesCorrelationParameters.CalibXPolynomialDegree;

                // Replaces calibration_results.Spectrum with a new smoothed array; the caller's
                // spectrum array itself is not modified.
                SmoothSpectrum(ref calibration_results.Spectrum, calibration_parameters.LinesDetectionParameters.SmoothWidth);

                // Remove continumm
                if (!ComputeContinuum(out calibration_results.Continuum, calibration_results.Spectrum, section_width_pix, background_recule_rate))
                    return false;

                //Copy SpectreStriae into spectre (for future parabolic fitting)
                double[] continuum_corrected_spectrum = calibration_results.Spectrum.Clone() as double[];

                // Works on a clone so the smoothed spectrum, with its continuum still in it,
                // survives in calibration_results.Spectrum.
                RemoveContinuum(ref continuum_corrected_spectrum, calibration_results.Continuum);

                // Only the absolute-threshold method switches the working spectrum to the
                // continuum-corrected one. The relative method detects on the smoothed spectrum
                // that still contains the continuum, while its threshold still comes from the
                // corrected spectrum's noise.
                if (calibration_parameters.LinesDetectionParameters.Method == LinesDetectionMethod.AbsoluteThreshold)
                {
                    calibration_results.Spectrum = continuum_corrected_spectrum;
                }

                // Estimer la sigma du bruit du spectre
                ComputeSpectrumSigma(continuum_corrected_spectrum, 0, continuum_corrected_spectrum.Length, calibration_parameters.LinesDetectionParameters.BackgroundRate, out double SigmaTotale);

                //Seuil du spectre pour la détection des raies (basé sur le bruit du spectre)
                calibration_results.LinesDetectionThreshold = seuil_multiple_sigma * SigmaTotale;

                // ---- Détection des raies a partir de le spectre corrigé du continumm

                if (calibration_parameters.LinesDetectionParameters.Method == LinesDetectionMethod.RelativeThreshold)
                {
                    // On failure the detector's error text is logged through the tracer and the
                    // whole calibration stops.
                    if (!LinesDetection.DetectLines_RelativeThreshold(
                        calibration_results.Spectrum,
                        calibration_parameters.LinesDetectionParameters.Emitivity == LineEmitivity.Emission,
                        calibration_parameters.LinesDetectionParameters.GetMinPixelCount(calibration_results.Spectrum.Length),
                        calibration_results.LinesDetectionThreshold,
                        calibration_parameters.LinesDetectionParameters.NbLinesKept,
                        out calibration_results.DetectedLines_pixel,
                        out calibration_results.DetectedLines_Details,
                        out string error))
                    {
                        tracer.Error(error);
                        return false;
                    }
                }
                else if (DetectLines_AbsoluteThreshold(out calibration_results.DetectedLines_pixel, out calibration_results.LinesDetectionThreshold,
                        calibration_results.Spectrum, seuil_multiple_sigma, background_recule_rate, calibration_parameters.LinesDetectionParameters.MinPixelInLine) != 0)
                    return false;

                //Sorting references
                Array.Sort<double>(reference_lines);

                // Sorting above is required: identification takes the first and last reference as
                // the extreme master lines. The sort works in place on the array passed in as
                // reference_lines. master_lines is null here, so the master triplet is always
                // derived from the references.
                if (!LinesIdentification(calibration_results.Spectrum, calibration_results.DetectedLines_pixel, null, reference_lines, HALF_WIDTH_CHIPS_nm, minimum_reglines,
                    calibration_parameters.LinesDetectionParameters.NbCombinationChecked, tracer, out calibration_results.Combination, out calibration_results.Combinations))
                    return false;

                // Identification can succeed without building any usable combination; an empty
                // coefficient array on the best one is treated as failure.
                if (calibration_results.Combination.Coefs_polynome.Length == 0)
                    return false;

                AutoCalibrationResults result_bis = new AutoCalibrationResults();

                // NaN marks that no fit has been retained yet, so the first combination is always
                // accepted.
                calibration_results.RMS = Double.NaN;

                calibration_results.AllCombinationResult.Clear();

                // InsertCombination fills the kept array from the front, so the first null marks
                // the end of the valid entries.
                for (int i = 0; i < calibration_results.Combinations.Length; i++)
                {
                    if (calibration_results.Combinations[i] == null)
                        break;

                    result_bis = new AutoCalibrationResults();
                    Coeff_Polynome(
                        out result_bis.Coefficients,
                        out result_bis.RaiesDetExploiteesPix,
                        out result_bis.RaiesDetExploiteesLam,
                        out result_bis.Deltas,
                        out result_bis.RMS,
                        out result_bis.NbRaiesExploitees,
                        calibration_results.Combinations[i].Lines,
                        DEGRE_POLYNOME_CHIPS,
                        calibration_parameters.LinesCorrelationParameters.FilterPoorLines);

                    // Each combination is stored with its own fit, held in a fresh result_bis.
                    calibration_results.AllCombinationResult.Add(calibration_results.Combinations[i], result_bis);

                    // Only a strictly lower spread replaces the current choice. On ties the
                    // earlier entry wins, and earlier entries are the ones with a lower
                    // residu_total because the kept array is sorted ascending. The Combination
                    // chosen here overrides the best combination returned by identification.
                    if (Double.IsNaN(calibration_results.RMS) || result_bis.RMS < calibration_results.RMS)
                    {
                        // On retient la combinaison amenant la spectrale la plus précise.
                        calibration_results.Combination = calibration_results.Combinations[i];

                        calibration_results.RMS = result_bis.RMS;
                        calibration_results.Coefficients = result_bis.Coefficients;
                        calibration_results.RaiesDetExploiteesPix = result_bis.RaiesDetExploiteesPix;
                        calibration_results.RaiesDetExploiteesLam = result_bis.RaiesDetExploiteesLam;
                        calibration_results.Deltas = result_bis.Deltas;
                        calibration_results.NbRaiesExploitees = result_bis.NbRaiesExploitees;
                    }
                }

                return ret;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                sw_total.Stop();
            }
        }

        /// <summary>
        /// Moving average over a window of 2*(smooth_level/2)+1 pixels centred on each pixel.
        /// Widths 4 and 5 both give a 5-pixel window, and widths 0 or 1 just copy the data. Near
        /// the edges only the pixels inside the array are averaged; with a half-width of 2, pixel 0
        /// averages 3 values.
        /// </summary>
        private static bool SmoothSpectrum(ref double[] spectrum, int smooth_level)
        {
            double[] old_spectrum = spectrum;
            // The ref parameter is pointed at a fresh array, so the array the caller passed in
            // keeps its unsmoothed values.
            spectrum = new double[old_spectrum.Length];

            int half_width = smooth_level / 2;

            for (int i = 0; i < old_spectrum.Length; i++)
            {
                double val = 0;
                int nb_val = 0;

                for (int j = i - half_width; j <= i + half_width; j++)
                {
                    if (j < 0 || j >= old_spectrum.Length)
                        continue;
                    else
                    {
                        val += old_spectrum[j];
                        nb_val++;
                    }
                }

                if (nb_val > 0)
                    val /= nb_val;
                spectrum[i] = val;
            }

            return true;
        }

        /// <summary>
        /// Subtracts pixel by pixel in place. On a length mismatch it returns false and leaves the
        /// spectrum unchanged.
        /// </summary>
        public static bool RemoveContinuum(ref double[] spectrum, double[] continuum)
        {
            if (spectrum.Length != continuum.Length)
                return false;

            for (int i = 0; i < spectrum.Length; i++)
            {
                spectrum[i] = spectrum[i] - continuum[i];
            }

            return true;
        }

        /// <summary>
        /// 
        /// The input spectrum will be divided by 'section_size' sections. We keep the 'back_rate' lowest values in each. 
        /// They will be averaged to give the spectrum 'continuum'.
        /// 
        /// </summary>
        /// <param name="continuum"></param>
        /// <param name="spectrum"></param>
        /// <param name="section_size"></param>
        /// <param name="back_rate"></param>
        /// <returns></returns>
        public static bool ComputeContinuum(out double[] continuum, double[] spectrum, int section_size, double back_rate)
        {
            // The summary says the lowest values are averaged, but the code takes the interpolated
            // median of the lowest values in each section. Consecutive sections overlap by about
            // half a section width. The per-section floors are joined by an Akima spline evaluated
            // at every pixel. Example: 2000 pixels with section_size 200 gives 18 steps of 100
            // pixels and centers at 100, 200, up to 1900.
            continuum = new double[spectrum.Length];

            // When the spectrum is barely longer than one section this rounds to zero and the
            // method fails. For example, 220 pixels with sections of 200 gives round(0.2) = 0.
            int section_count = (int)Math.Round((double)(spectrum.Length - section_size) * 2 / section_size);

            if (section_count <= 0)
                return false;

            // Despite its name this is the distance between consecutive section centers, about
            // half a section width.
            double overlap = (double)(spectrum.Length - section_size) / (double)(section_count);

            List<double> centers = new List<double>(section_count + 1);

            //First sub-boundary of an section
            double centerVal = section_size / 2.0;

            // Centers are stored rounded to whole pixels. The spline later takes them as its x
            // values, so they must increase strictly.
            while (Math.Round(centerVal) <= spectrum.Length - section_size / 2d)
            {
                centers.Add((int)Math.Round(centerVal));
                centerVal += overlap;
            }

            //Compute floor for each section
            double[] floors = new double[centers.Count];

            //Section bounds
            for (int s = 0; s < centers.Count; ++s)
            {
                // section_size / 2 is an integer division. With section_size 200 and center 100
                // this gives l = 0 and r = 198, so each section spans 199 pixels.
                int l = (int)Math.Round(centers[s] - section_size / 2 + 1d) - 1;
                int r = (int)Math.Round(centers[s] + section_size / 2 - 1d) - 1;

                if (l < 0 || l > r || r < 0)
                    return false;

                //Read the spectral section's data
                double[] section = new double[r - l + 1];

                for (int i = l; i <= r; ++i)
                    section[i - l] = spectrum[i];

                //Sort the data and feed the background array with the back_rate*size lowest values
                Array.Sort<double>(section);
                // Example: 199 pixels with back_rate 0.2 keeps round(39.8) = 40 of the lowest
                // values.
                int back_ele_count = (int)Math.Round(section.Length * back_rate);
                double[] background = new double[back_ele_count];

                for (int i = 0; i < back_ele_count; ++i)
                    background[i] = section[i];
                //End of the background array. It now contains a specified ratio of the lowest values.

                //Averaging off the background array to evaluate the gradually setting continuum's floor.
                double center = (back_ele_count - 1) / 2.0;
                // center is the middle position of the kept lowest values. For 40 values it is
                // 19.5, so the floor is the mean of the 20th and 21st sorted values, that is,
                // their median.
                int iCenter = (int)Math.Floor(center);
                double centerDec = center - iCenter;
                floors[s] = background[iCenter] + centerDec * (background[iCenter + 1] - background[iCenter]);
            }

            //Cubic Spline interpolation
            try
            {
                // Any exception from building or evaluating the spline is logged and turned into a
                // false return. Pixels before the first center and after the last are evaluated
                // outside the sampled range.
                CubicSpline spline = CubicSpline.InterpolateAkimaSorted(centers.ToArray(), floors);

                continuum = new double[spectrum.Length];

                for (int i = 0; i < spectrum.Length; ++i)
                    continuum[i] = spline.Interpolate(i);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError("Continuum correction error: " + e.Message, LogLevel.Basic, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always returns 0. The threshold is NbSigmas times the standard deviation of the lowest
        /// TauxFond fraction of absolute pixel values. Each run of consecutive pixels strictly
        /// above the threshold becomes one line, reported at its intensity-weighted centroid.
        /// </summary>
        public static int DetectLines_AbsoluteThreshold(
            out double[] RaiesDetecteesPix,
            out double Seuil,
            double[] SpectreArNeCorrige,
            int NbSigmas,
            double TauxFond,
            int minPixelInLine
            )
        {
            int ret = 0;

            // Sorting happens on this copy, so the corrected spectrum keeps its pixel order for
            // the peak scan below.
            double[] SpectreArNeAbsolu = new double[SpectreArNeCorrige.Length];

            // Compute the absolute value of each spectral pixel
            for (int i = 0; i < SpectreArNeCorrige.Length; i++)
            {
                SpectreArNeAbsolu[i] = Math.Abs(SpectreArNeCorrige[i]);
            }

            // Sort them
            Array.Sort(SpectreArNeAbsolu);

            // Put the lowest taux_fond part of the spectrum in a listes
            int EtendueAprendreEnCompte_L_et_L = (int)Math.Round(SpectreArNeAbsolu.Length * TauxFond);
            double[] SpectreArNeAbsolu_Fond = new double[EtendueAprendreEnCompte_L_et_L];
            Array.Copy(SpectreArNeAbsolu, SpectreArNeAbsolu_Fond, EtendueAprendreEnCompte_L_et_L);

            // Compute the sigma (~amplitude du bruit de fond) of the spectrum
            Seuil = NbSigmas * Statistics.StandardDeviation(SpectreArNeAbsolu_Fond);

            //ne fonctionne que si tous les ray > 0 ou tous les ray < 0  ... du coup j'ajoute =ABS(speccor) ci-dessus , c'est mieux!

            // Detect peaks (lines)
            List<Point> pointsList = new List<Point>();
            // p.X holds the first pixel of the run being tracked and p.Y its last pixel; badd
            // tells whether the scan is currently inside a run.
            int i1 = 0;
            bool badd = false;
            Point p = new Point();

            for (i1 = 0; i1 < SpectreArNeCorrige.Length; i1++)
            {
                if (SpectreArNeCorrige[i1] > Seuil)
                {
                    if (!badd)
                    {
                        p.X = i1;
                        badd = true;
                    }
                }
                else
                {
                    if (badd)
                    {
                        p.Y = i1 - 1;
                        badd = false;
                        // A run from X to Y inclusive is kept only when Y - X >= minPixelInLine,
                        // so it needs at least minPixelInLine + 1 pixels. With 2, pixels 10 to 12
                        // are kept and 10 to 11 are dropped. A dropped run leaves p to be
                        // overwritten by the next run start.
                        if (p.Y - p.X >= minPixelInLine)
                        {
                            pointsList.Add(p);
                            p = new Point();
                        }
                    }
                }
            }

            // Handle the special case of the bad in the end of the spectrum
            if (badd)
            {
                // A run still open at the last pixel is closed there with the same length rule.
                if ((SpectreArNeCorrige.Length - 1 - p.X) >= minPixelInLine)
                {
                    p.Y = SpectreArNeCorrige.Length - 1;
                    pointsList.Add(p);
                }
            }

            // Compute the gravity center of each found peak
            RaiesDetecteesPix = new double[pointsList.Count];
            for (int i2 = 0; i2 < pointsList.Count; i2++)
            {
                double sum = 0;
                double count = 0;
                int endPeak = (int)pointsList[i2].Y;
                for (int j = (int)pointsList[i2].X; j <= endPeak; j++)
                {
                    sum += j * SpectreArNeCorrige[j];
                    count += SpectreArNeCorrige[j];
                }

                // Intensity-weighted mean position. Values 1, 2, 1 at pixels 10, 11, 12 give (10 +
                // 22 + 12) / 4 = 11. All weights lie above the threshold, so they are positive
                // whenever the threshold is.
                RaiesDetecteesPix[i2] = sum / count;
            }

            return ret;
        }

        /// <summary>
        /// Splits the spectrum into spectrum.Length / section_size whole sections and writes each
        /// section's noise sigma into every pixel it covers. Pixels after the last whole section
        /// keep 0, and so does the final pixel when sections reach the end, because the fill stops
        /// one short of spectrum_sigma.Length.
        /// </summary>
        private static void ComputeSpectrumSigmaPerSection(double[] spectrum, int section_size, double background_rate, out double[] spectrum_sigma)
        {
            spectrum_sigma = new double[spectrum.Length];

            int nb_section = spectrum.Length / section_size;
            int current_indice = 0;

            for (int i = 0; i < nb_section; i++)
            {
                double sigma;

                ComputeSpectrumSigma(spectrum, section_size * i, section_size, background_rate, out sigma);

                for (int j = Math.Min(section_size * (i + 1), spectrum_sigma.Length - 1); current_indice < j; current_indice++)
                {
                    spectrum_sigma[current_indice] = sigma;
                }
            }
        }

        /// <summary>
        /// Standard deviation of the lowest background_rate fraction of absolute values in the
        /// window [start, start + length). Out-of-range starts return false, with sigma set to 0
        /// for an empty spectrum or to the first or last sample value.
        /// </summary>
        public static bool ComputeSpectrumSigma(double[] spectrum, int start, int length, double background_rate, out double sigma)
        {
            sigma = double.NaN;

            // Special cases for out-of-bounds errors
            if (spectrum.Length == 0)
            {
                sigma = 0;
                return false;
            }

            if (start < 0)
            {
                sigma = spectrum[0];
                return false;
            }

            if (start >= spectrum.Length)
            {
                sigma = spectrum.Last();
                return false;
            }

            // Sized by length, not by the clipped window. When the window runs past the end, the
            // unfilled entries stay 0, sort to the front and count among the lowest values.
            double[] spectreTriee = new double[length];

            int endIndice = Math.Min(start + length - 1, spectrum.Length - 1);

            for (int i = start; i <= endIndice; i++)
            {
                spectreTriee[i - start] = Math.Abs(spectrum[i]);
            }

            Array.Sort(spectreTriee);

            // We take 'background_rate' percents of the lowest values
            int EtendueAprendreEnCompte_L_et_L = (int)Math.Round(spectreTriee.Length * background_rate);
            double[] spectreTrieeRealData = new double[EtendueAprendreEnCompte_L_et_L];
            Array.Copy(spectreTriee, spectreTrieeRealData, EtendueAprendreEnCompte_L_et_L);

            // Returned value is the standard deviation
            sigma = Statistics.StandardDeviation(spectreTrieeRealData);

            return true;
        }

        /// <summary>
        /// Find the fraction of index where the level 'floor' is, by linear interpolation between two neighbour pixels
        /// </summary>
        /// <param name="spectrum"></param>
        /// <param name="floor"></param>
        /// <param name="start_index"></param>
        /// <returns></returns>
        private static double FindLevel(double[] spectrum, double floor, int start_index)
        {
            // At or past the second-to-last pixel there is no right neighbour, so the start index
            // is returned unchanged.
            if (start_index >= spectrum.Length - 1)
            {
                return start_index;
            }

            double current_value = spectrum[start_index];
            double next_value = spectrum[start_index + 1];
            // Linear interpolation between the two pixels. With values 2 and 6 at pixels 5 and 6
            // and floor 3, the fraction is 0.25 and the result is 5.25.
            double fraction = (floor - current_value) / (next_value - current_value);

            return start_index + fraction;
        }
        #endregion

        #region Line identification and combinations clustering

        /// <summary>
        /// 
        /// Line identification
        /// 
        /// This is the core of the Calibration identification process. It will estimate the residual RMS for each combination and pick up 
        /// interesting combinations (the 'CombinationCount' bests) 
        /// 
        /// </summary>
        /// <param name="spectrum"></param>
        /// <param name="detected_lines_pixel"></param>
        /// <param name="master_lines"></param>
        /// <param name="reference_lines"></param>
        /// <param name="line_identification_max_delta"></param>
        /// <param name="minimal_number_of_identified_lines"></param>
        /// <param name="number_of_best_combination_kept"></param>
        /// <param name="best_combinaison"></param>
        /// <param name="combinations"></param>
        /// <returns></returns>
        public static bool LinesIdentification(
            double[] spectrum,
            double[] detected_lines_pixel,
            double[] master_lines,
            double[] reference_lines,
            double line_identification_max_delta,
            int minimal_number_of_identified_lines,
            int number_of_best_combination_kept,
            RallazoLogger tracer,
            out LinesCombinationData best_combinaison,
            out LinesCombinationData[] combinations)
        {
            // Holds the master wavelength triplet and, through BestOf, the best combination met
            // during the search.
            best_combinaison = new LinesCombinationData();
            // Fixed capacity; unused slots stay null and InsertCombination fills them from the
            // front.
            combinations = new LinesCombinationData[number_of_best_combination_kept];

            // Refreshes the requested triplet's detection indexes for this detection set before
            // any triplet is tested.
            if(RequestedCombination.Enabled)
                RequestedCombination.FindLinesIndex(detected_lines_pixel);

            best_combinaison.TripletMaitreLambda = new double[3];

            // Without an explicit triplet, the masters are the lowest and highest references plus
            // the reference nearest their midpoint, which assumes reference_lines is sorted.
            // Example: references 400, 480, 520, 700 give midpoint 550 and masters 400, 520, 700.
            if (master_lines != null && master_lines.Length == 3)
            {
                best_combinaison.TripletMaitreLambda = master_lines;
            }
            else
            {
                if (reference_lines.Length == 0)
                    return false;

                best_combinaison.TripletMaitreLambda[0] = reference_lines.First();
                best_combinaison.TripletMaitreLambda[2] = reference_lines.Last();

                double half_lambda = (best_combinaison.TripletMaitreLambda[0] + best_combinaison.TripletMaitreLambda[2]) / 2;

                double[] distances = new double[reference_lines.Length];

                int idx_min = 0;

                for (int i = 0; i < reference_lines.Length; i++)
                {
                    distances[i] = Math.Abs(reference_lines[i] - half_lambda);

                    // Strict comparison, so among equally distant references the first one found
                    // is kept.
                    if (distances[idx_min] > distances[i])
                        idx_min = i;
                }

                best_combinaison.TripletMaitreLambda[1] =
                    reference_lines[idx_min];
            }

            RallazoLogger.LogInfo(
                RallazoStrings.CalibX_MasterLinesUsed +
                best_combinaison.TripletMaitreLambda[0].ToString(".###") + " " +
                best_combinaison.TripletMaitreLambda[1].ToString(".###") + " " +
                best_combinaison.TripletMaitreLambda[2].ToString(".###")
                , LogLevel.Expert, false);

            // Ratio of the outer master span to the lower master span, 2.5 in the 400/520/700
            // example. The pixel search below relies on it to place the middle line, assuming
            // pixels map to wavelengths roughly linearly.
            double nondecalage_indexdetect = (best_combinaison.TripletMaitreLambda[2] - best_combinaison.TripletMaitreLambda[0]) / (best_combinaison.TripletMaitreLambda[1] - best_combinaison.TripletMaitreLambda[0]);

            int nbrais_ref = reference_lines.Length;

            if (nbrais_ref < minimal_number_of_identified_lines)
            {
                tracer.Error("Not enough reference lines", LogLevel.Basic, false);
                return false;
            }

            // Identification also requires at least as many detected lines as reference lines.
            if (detected_lines_pixel.Length < nbrais_ref)
            {
                return false;
            }

            // Get the index for old blue limit
            int indpivotJauneeEnPixel_pendantWhiteLight = spectrum.Length / 2;
            // Ends on the last detection lying left of the spectrum's middle pixel, or -1 when
            // none does, in which case no triplet is tried. This assumes detections are sorted by
            // pixel.
            int index1DebutJauneEnPix = 0;
            while (index1DebutJauneEnPix < detected_lines_pixel.Length && detected_lines_pixel[index1DebutJauneEnPix] < indpivotJauneeEnPixel_pendantWhiteLight)
                index1DebutJauneEnPix++;
            index1DebutJauneEnPix--;

            // Get the index for old red limit
            int indpivotJauneeEnPixe2 = spectrum.Length / 2;
            // Ends on the last detection not right of the middle pixel. Third lines are taken from
            // that index on, and always at least two places after the first line.
            int index1FIN_JauneEnPix = detected_lines_pixel.Length - 1;

            while (index1FIN_JauneEnPix > 0 && detected_lines_pixel[index1FIN_JauneEnPix] > indpivotJauneeEnPixe2)
                index1FIN_JauneEnPix--;
            //========================================================

            for (int t1 = 0; t1 <= index1DebutJauneEnPix; t1++)
            {
                for (int t3 = Math.Max(t1 + 2, index1FIN_JauneEnPix); t3 < detected_lines_pixel.Length; t3++)
                {
                    double x1 = detected_lines_pixel[t1];
                    double x3 = detected_lines_pixel[t3];

                    // Expected pixel of the middle line. With x1 = 100, x3 = 900 and ratio 2.5 it
                    // is 420, with a tolerance of 160, so candidates lie from 260 to 580.
                    double x2_theo = ((x3 - x1) / nondecalage_indexdetect) + x1;
                    // 1/5 of the triplet spectral difference
                    double tolerance = (x3 - x1) / 5;

                    double minimum = x2_theo - tolerance;
                    double maximum = x2_theo + tolerance;

                    int t2 = t1;
                    while (detected_lines_pixel[t2] < minimum)
                        t2++;

                    // Stepping back one index also admits the detection just below the window as a
                    // candidate.
                    if (t2 > 0) t2--;

                    int t2max = t2;
                    // The upper bound stops at t3, so the third line itself can be the last
                    // candidate tried.
                    while (detected_lines_pixel[t2max] < maximum && t2max < t3)
                        t2max++;

                    for (int t = t2; t <= t2max; t++)
                    {
                        bool requested_triplet = RequestedCombination.IsRequestedTriplet(t1, t, t3);
                        LinesCombinationData this_combi;

                        // Each candidate triplet is turned into a full combination against the
                        // references. Only successful ones enter the ranked list and the best-of
                        // comparison.
                        if (LinesCombinationData.Create(
                            reference_lines,
                            t1,
                            t,
                            t3,
                            detected_lines_pixel,
                            best_combinaison.TripletMaitreLambda,
                            line_identification_max_delta,
                            requested_triplet,
                            out this_combi
                            ))
                        {
                            // The requested triplet's combination is recorded whether Create
                            // succeeded or not.
                            if (requested_triplet)
                                RequestedCombination.RequestedCombination = this_combi;

                            InsertCombination(this_combi, combinations);
                            best_combinaison.BestOf(this_combi);
                        }
                        else
                            if (requested_triplet)
                            RequestedCombination.RequestedCombination = this_combi;
                    }
                }
            }

            // Returns true even when no combination was created; the caller detects that case
            // through empty coefficients.
            return true;
        }

        /// <summary>
        /// Compare a combination to the current kept combinations list and place it in the right position, be removing the worst one if necessary
        /// </summary>
        /// <param name="combination"></param>
        /// <param name="combinations"></param>
        protected static void InsertCombination(LinesCombinationData combination, LinesCombinationData[] combinations)
        {
            //on ajoute une nouvelle combi (si la liste est trop grande, on supprime la dernière après l'insert
            for (int i = 0; i < combinations.Length; i++)
            {
                // While free slots remain, the newcomer takes the first null slot. The passes that
                // follow sort slots 0 to i by ascending residu_total, which moves it into place
                // among the already sorted entries.
                if (combinations[i] == null)
                {
                    combinations[i] = combination;

                    // bubble sort
                    for (int j = 0; j < i; j++)
                    {
                        for (int k = 0; k < i; k++)
                        {
                            if (combinations[k] == null || combinations[k + 1] == null)
                            {
                                return;
                            }

                            if (combinations[k].residu_total > combinations[k + 1].residu_total)
                            {
                                LinesCombinationData tmp = combinations[k];
                                combinations[k] = combinations[k + 1];
                                combinations[k + 1] = tmp;
                            }
                        }
                    }

                    return;
                }
            }

            // not found any null space in the list ? move all combinations elsewhere
            int inserted_index = -1;

            // The list is full: find the first entry whose residu_total is strictly larger. Equal
            // entries stay ahead of the newcomer, and when none is worse the newcomer is
            // discarded.
            for (int i = 0; i < combinations.Length; i++)
            {
                if (combinations[i].residu_total > combination.residu_total)
                {
                    inserted_index = i;
                    break;
                }
            }

            if (inserted_index == -1)
                return;

            // Later entries shift down one slot and the worst one falls off the end. Example: [1,
            // 3, 5] with a new residue of 2 becomes [1, 2, 3].
            for (int i = combinations.Length - 1; i > inserted_index; i--)
                combinations[i] = combinations[i - 1];

            combinations[inserted_index] = combination;
        }
        #endregion

        #region Polynome coefficients computation in pixel wavelength space

        /// <summary>
        /// Always returns 0. Fits a polynomial from detected pixel to reference wavelength,
        /// optionally drops lines whose first-pass residual exceeds one standard deviation, and
        /// refits on the lines that remain. RMS is the standard deviation of the second-pass
        /// residuals, and Deltas returns those residuals.
        /// </summary>
        public static int Coeff_Polynome(
            out double[] TCoeff,
            out double[] RaiesDetExploiteesPix,
            out double[] fine_detected_lines_lambda,
            out double[] Deltas,
            out double RMS,
            out int NbRaiesExploitees,
            LineAssociationData[] RaiesAssociees,
            int DegPol,
            bool filter_bad_lines)
        {
            int ret = 0;

            // Convert the associations data to arrays of supported format
            double[] raies_detectees_pix = new double[RaiesAssociees.Length];
            double[] raies_reference_lambda = new double[RaiesAssociees.Length];

            // +1 d'être passé sur base 1 de Matlab
            for (int i1 = 0; i1 < raies_detectees_pix.Length; i1++)
            {
                // The shift makes the coefficients apply to pixel positions counted from 1, so
                // evaluating them on a 0-based pixel requires adding 1 first.
                raies_detectees_pix[i1] = RaiesAssociees[i1].DetectedPixel + 1;
                raies_reference_lambda[i1] = RaiesAssociees[i1].TheoreticalWavelength;
            }

            double[] allCoefficients;

            // First we fit our simple model
            allCoefficients = polyfit(raies_detectees_pix, raies_reference_lambda, DegPol);

            // Compute the fitted line
            double[] raies_reference_lambda_model = polynome(raies_detectees_pix, allCoefficients);

            // Compute the difference (is this better to do the inverse, using abs value ?)
            Deltas = new double[raies_reference_lambda.Length];
            for (int i = 0; i < raies_reference_lambda.Length; i++)
            {
                Deltas[i] = raies_reference_lambda[i] - raies_reference_lambda_model[i];
            }

            // Sigma of the diffrerences : gives a scale of polynome difference
            double SigmaResidusTotaleChipsTournoi1 = Statistics.StandardDeviation(Deltas);

            //Filter Wrong Lines
            List<int> EtendueAprendreEnCompte_K = new List<int>(raies_reference_lambda.Length);

            for (int i = 0; i < Deltas.Length; i++)
            {
                // With filtering on, a line is dropped when its absolute residual is above the
                // residual standard deviation; with filtering off, every line is kept.
                if (filter_bad_lines && Math.Abs(Deltas[i]) > SigmaResidusTotaleChipsTournoi1)
                    continue;
                else
                    EtendueAprendreEnCompte_K.Add(i);
            }

            RaiesDetExploiteesPix = new double[EtendueAprendreEnCompte_K.Count];
            double[] RaiesDetExploiteesLam = new double[EtendueAprendreEnCompte_K.Count];

            for (int i8 = 0; i8 < EtendueAprendreEnCompte_K.Count; i8++)
            {
                RaiesDetExploiteesPix[i8] = raies_detectees_pix[EtendueAprendreEnCompte_K[i8]];
                RaiesDetExploiteesLam[i8] = raies_reference_lambda[EtendueAprendreEnCompte_K[i8]];
            }

            // The coefficients returned to the caller come from this second fit on the retained
            // lines only. They number DegPol + 1, lowest power first, or none if the fit threw.
            TCoeff = polyfit(RaiesDetExploiteesPix, RaiesDetExploiteesLam, DegPol);

            // Here we estimate the residual RMS of the model into the lambda domain
            fine_detected_lines_lambda = polynome(RaiesDetExploiteesPix, TCoeff);

            Deltas = new double[RaiesDetExploiteesLam.Length];

            for (int i = 0; i < RaiesDetExploiteesLam.Length; i++)
                Deltas[i] = RaiesDetExploiteesLam[i] - fine_detected_lines_lambda[i];

            // This is the sample standard deviation of the residuals, not their root mean square,
            // so a constant offset alone gives 0.
            RMS = Statistics.StandardDeviation(Deltas);

            // When every residual is the same nonzero value the spread is 0, so that value is
            // reported instead; it can be negative.
            if (RMS == 0 && Deltas.Length != 0 && Deltas[0] != 0)
                RMS = Deltas[0];

            NbRaiesExploitees = fine_detected_lines_lambda.Length;

            return ret;
        }

        /// <summary>
        /// Compute the polynomial approximation of y by x, given degree
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="n">degree</param>
        /// <returns></returns>
        public static double[] polyfit(double[] x, double[] y, int n)
        {
            // Least-squares fit of degree n, solved with a thin QR decomposition of the
            // Vandermonde matrix. It returns n + 1 coefficients in ascending powers. Any exception
            // is logged and yields an empty array, which callers treat as a failed fit.
            double[] coefficients = new double[n];

            try
            {
                // Create matrix
                DenseVector dv = new DenseVector(y);
                // One row per point and columns x^0 to x^n. For n = 2 a row is 1, x, x².
                DenseMatrix vanDer = DenseMatrix.Create(x.Length, n + 1, 1.0d);

                for (int row = 0; row < x.Length; row++)
                {
                    for (int col = 0; col < n + 1; col++)
                    {
                        vanDer.At(row, col, Math.Pow(x[row], col));
                    }
                }

                // Linear QR decomposition
                var QR = vanDer.QR(QRMethod.Thin);  // Solving vanDer*x = y
                var C = QR.Solve(dv);

                coefficients = C.ToArray();
            }
            catch (Exception e)
            {
                RallazoLogger.LogError("polyFit failure : " + e.Message);
                coefficients = new double[0];
            }

            return coefficients;
        }

        /// <summary>
        /// Compute the polynome values of 'vecteur' in the formal y = sum (ai * x^i), having a set of 'ai' constant
        /// </summary>
        /// <param name="vecteur"></param>
        /// <param name="coefs"></param>
        /// <returns></returns>
        public static double[] polynome(double[] vecteur, double[] coefs)
        {
            // Applies the scalar overload element by element, returning one value per input point.
            double[] ret = new double[vecteur.Length];

            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = polynome(vecteur[i], coefs);
            }

            return ret;
        }

        /// <summary>
        /// Polynome over an array of integers
        /// </summary>
        /// <param name="vecteur"></param>
        /// <param name="coefs"></param>
        /// <returns></returns>
        public static double[] polynome(int[] vecteur, double[] coefs)
        {
            double[] ret = new double[vecteur.Length];

            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = polynome(vecteur[i], coefs);
            }

            return ret;
        }

        /// <summary>
        /// Compute the polynome value of x in the formal y = sum (ai * x^i), having a set of 'ai' constant
        /// </summary>
        /// <param name="x"></param>
        /// <param name="coefs"></param>
        /// <returns></returns>
        public static double polynome(double x, double[] coefs)
        {
            // Empty coefficients give 0. With coefficients [400, 0.5], x = 100 gives 400 + 50 =
            // 450.
            double ret = 0;

            for (int i = 0; i < coefs.Length; i++)
            {
                ret += coefs[i] * Math.Pow(x, i);
            }

            return ret;
        }

        /// <summary>
        /// Polynome over an integer instead of a double
        /// </summary>
        /// <param name="x"></param>
        /// <param name="coefs"></param>
        /// <returns></returns>
        private static double polynome(int x, double[] coefs)
        {
            return polynome((double)x, coefs);
        }
        #endregion

        /// <summary>
        /// Names a triplet by the integer pixel positions of its three lines. After FindLinesIndex
        /// it holds their indexes in the current detection list and receives the combination built
        /// for that triplet.
        /// </summary>
        public class CombinationRequest
        {
            public bool Enabled = false;

            public int Triplet_Pixel1 = -1;
            public int Triplet_Pixel2 = -1;
            public int Triplet_Pixel3 = -1;

            public int Triplet_Index1 = -1;
            public int Triplet_Index2 = -1;
            public int Triplet_Index3 = -1;

            public LinesCombinationData RequestedCombination = null;

            public bool IndexFound
            {
                // True only when all three pixels have been matched to detections.
                get => Triplet_Index1 > -1 && Triplet_Index2 > -1 && Triplet_Index3 > -1;
            }

            public bool IsRequestedTriplet(int t1, int t2, int t3)
            {
                if (!IndexFound)
                    return false;

                return Enabled && t1 == Triplet_Index1 && t2 == Triplet_Index2 && t3 == Triplet_Index3;
            }

            /// <summary>
            /// Clears the previous result, then maps each requested pixel to the first detection
            /// whose floored position equals it. For example, 512.7 matches pixel 512. It stops as
            /// soon as all three are found and returns false if any stays unmatched.
            /// </summary>
            public bool FindLinesIndex(double[] detected_lines_pix)
            {
                RequestedCombination = null;

                Triplet_Index1 = -1;
                Triplet_Index2 = -1;
                Triplet_Index3 = -1;

                for (int i = 0; i < detected_lines_pix.Length; ++i)
                {
                    int floored_px = (int)Math.Floor(detected_lines_pix[i]);

                    if (Triplet_Index1 == -1 && floored_px == Triplet_Pixel1)
                        Triplet_Index1 = i;

                    if (Triplet_Index2 == -1 && floored_px == Triplet_Pixel2)
                        Triplet_Index2 = i;

                    if (Triplet_Index3 == -1 && floored_px == Triplet_Pixel3)
                        Triplet_Index3 = i;

                    if (Triplet_Index1 > -1 && Triplet_Index2 > -1 && Triplet_Index3 > -1)
                        return true; 
                }

                return false;
            }
        }

        /// <summary>
        /// Pairs a residual with a reference index and orders instances by residual. A null
        /// compares as smaller, and any other type throws.
        /// </summary>
        public class CResidu : IComparable
        {
            public double residu;
            public int indexRef;

            public override string ToString()
            {
                return "Residu:" + residu.ToString("0.###") + " index:" + indexRef.ToString();
            }

            #region IComparable Members

            public int CompareTo(object obj)
            {
                if (obj == null)
                {
                    return 1;
                }
                if (obj is CResidu)
                {
                    return residu.CompareTo(((CResidu)(obj)).residu);
                }
                else
                    throw new ArgumentException("Object is not a CResidu");
            }

            #endregion
        }

        /// <summary>
        /// Searches [min, max] for the pixel where an increasing polynomial reaches lambda. Steps
        /// of initial_step climb while the value stays at or below lambda, and each overshoot steps
        /// back and halves the step until it is 1. A unit scan then finishes and the result is
        /// capped at max. Example: coefficients [400, 0.5], lambda 450, min 0, step 64 settles at x
        /// = 100, where the value is exactly 450.
        /// </summary>
        public static double find_pixel(
            double lambda,
            double[] coefs,
            int min,
            int max,
            int initial_step)
        {
            double x = min;
            int step = initial_step;

            // An initial step of 1 or less skips the coarse search, leaving x at min for the unit
            // scan.
            while (step > 1 && x < max)
            {
                if (polynome(x, coefs) > lambda)
                {
                    x = x - step;
                    step = step / 2;
                }
                else
                {
                    x = x + step;
                }
            }

            if (polynome(x, coefs) >= lambda)
            {
                if (x > max)
                    return max;

                return x;
            }
            else
            {
                // y is computed before x is incremented, so on exit x is one past the first pixel
                // whose value reaches lambda, and x - 1 below returns that pixel.
                for (double y = polynome(x, coefs); x <= max && y < lambda; y = polynome(x, coefs), x++)
                {
                }

                if (x > max)
                    return max;

                return x - 1;
            }
        }
    }
}
