/*
 * Calibrates the wavelength axis of a one-dimensional spectrum.
 * ComputeSpectrumCalibrationCoefficients drives the pipeline: ComputeContinuum estimates a smooth
 * background, which is subtracted, and a noise sigma sets the detection threshold. Lines are then
 * found either as runs above a threshold (Detection_Raies) or by a refined slope scan
 * (DetectLines_RelativeThreshold), and LinesIdentification matches detected pixel positions to
 * sorted reference wavelengths through triplets shaped like a master triplet. Ranked candidates
 * sit in the static Combinations array, written through InsertCombi and then read by the fitting
 * loop, so identification must come first and each call replaces the previous results. Each
 * candidate gets a polynomial pixel-to-wavelength fit with one clipping pass, and the lowest RMS
 * wins; per-combination fits are also kept in the static AllCombinationResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using System.Xml.Schema;

using MilaVio.Config;
using MilaVio.Common;
using MilaVio.Common.Log;
using MilaVio.Observation.Process.Params;
using Fit = System.IO.File;
using MilaVio.Common.Tools;

using MilaVio.Resources.Localization;
using static MilaVio.Config.RallazoConfig;

using MATHNET = MathNet.Numerics.Statistics.Statistics;
using System.Diagnostics;
using System.Windows.Media.Media3D;
using System.Windows.Media;

namespace MilaVio.Observation.Process.Step.CalibX
{
    /// <summary>
    /// Instances only hold a data array; all calibration work runs through static members and the
    /// static shared state below.
    /// </summary>
    public class CalibX_auto
    {
        public double[] m_data = { };
        /// <summary>
        /// Keeps the caller's array itself rather than a copy; the parameter object is neither
        /// stored nor read.
        /// </summary>
        public CalibX_auto(double[] data, ProcessStepParams_CalibrationX_SingleOrder_Auto p_params)
        {
            m_data = data;
        }


        /// <summary>
        /// Cleared at the start of each fitting pass and then filled with every ranked
        /// combination's fit, so it only reflects the latest call. Dictionary.Add throws if two
        /// keys compare equal.
        /// </summary>
        public static Dictionary<CalibX_LinesCombination, CalibX_AutoResults> AllCombinationResult = new Dictionary<CalibX_LinesCombination, CalibX_AutoResults>();

        /// <summary>
        /// Reads a text file holding one number per line, each converted by
        /// RallazoConvert.StringToDouble, so the result has one entry per line.
        /// </summary>
        private static double[] ReadDatFile(string filename)
        {
            List<double> readData = new List<double>(2000);
            using (StreamReader sr = File.OpenText(filename))
            {
                char[] buffer = new char[sr.BaseStream.Length];
                while ((!sr.EndOfStream))
                    readData.Add(RallazoConvert.StringToDouble(sr.ReadLine()));
            }
            return readData.ToArray();
        }


        public static int ComputeSpectrumCalibrationCoefficients(
            double[] spectrum,
            StepParams_CalibrationParameters p_params,
            double[] reference_lines,
            RallazoLogger p_inTracer,
            out CalibX_AutoResults p_results)
        {

            // Created first so the out value exists on every return path, including the early -1.
            p_results = new CalibX_AutoResults();

            Stopwatch sw = new Stopwatch();
            sw.Start();


            try
            {

                p_results.Spectrum = spectrum;
                int line_width = p_params.LinesDetectionParameters.SectionWidth_pixel;
                double background_percentage = p_params.LinesDetectionParameters.BackgroundRate;
                int threshold = p_params.LinesDetectionParameters.ThresholdSigmaCoef;
                // The tolerance handed to LinesIdentification is ten times the configured integer;
                // for example, a setting of 2 becomes 20.
                int residual_tolerance_nm = p_params.LinesCorrelationParameters.ResidualTolerance_nm * 10;
                int nb_lines_minimum = p_params.LinesCorrelationParameters.MinimalIdendifiedLineCount;
                int polynomial_degree = p_params.LinesCorrelationParameters.CalibXPolynomialDegree;

                int error = 0;

                #region DetectLines

                // The returned code is overwritten by later steps. On failure the continuum stays
                // an all-zero array of the spectrum's length, so the subtraction below leaves the
                // samples as they were.
                error = ComputeContinuum(
                    out p_results.Continuum,
                    p_results.Spectrum,
                    line_width,
                    background_percentage);

                // Cloned so that the in-place subtraction does not change the caller's spectrum.
                double[] cleaned_spectrum = p_results.Spectrum.Clone() as double[];

                RemoveContinuum(ref cleaned_spectrum, p_results.Continuum);
                // Only the relative-threshold path works on the continuum-free spectrum. The other
                // path detects lines on the original samples and derives its own threshold.
                if (RallazoConfig.INSTANCE.CalibX_Method_Threshold == CalibrationMethodType.RelativeThreshold)
                {
                    p_results.Spectrum = cleaned_spectrum;
                }

                double sigma_common_zone;
                // Noise estimate over the whole cleaned spectrum, taken from its lowest
                // BackgroundRate fraction of absolute values; a coefficient of 5 and a sigma of 12
                // give a threshold of 60. The else branch replaces this threshold with the one
                // Detection_Raies computes.
                ComputeSpectrumSigma(cleaned_spectrum, 0, cleaned_spectrum.Length, p_params.LinesDetectionParameters.BackgroundRate, out sigma_common_zone);
                p_results.LinesDetectionThreshold = threshold * sigma_common_zone;

                if (RallazoConfig.INSTANCE.CalibX_Method_Threshold == CalibrationMethodType.RelativeThreshold)
                { 
                    DetectLines_RelativeThreshold(out p_results.DetectedLines_pixel, 
                                                  p_results.Spectrum, 
                                                  p_params.LinesDetectionParameters.GetMinPixelCount(p_results.Spectrum.Length),
                                                  p_results.LinesDetectionThreshold, 
                                                  p_params.LinesDetectionParameters.NbLinesKept,
                                                  out p_results.lst_lines);

                }
                else
                {
                    error = Detection_Raies(
                    out p_results.DetectedLines_pixel,
                    out p_results.LinesDetectionThreshold,
                    p_results.Spectrum,
                    threshold,
                    background_percentage,
                    p_params.LinesDetectionParameters.MinPixelInLine);
                }

                #endregion

                #region Lines Identification

                // Sorts the caller's array in place. LinesIdentification takes the first and last
                // entries as the extreme reference wavelengths and depends on this order.
                Array.Sort(reference_lines);

                // Rebuilds the static Combinations array that the fitting loop reads, so it must
                // run first. No master lines are passed, so the master triplet comes from the
                // reference list. Its error code is what the method finally returns.
                error = LinesIdentification(p_results.Spectrum, p_results.DetectedLines_pixel,
                                            null,
                                            reference_lines,
                                            residual_tolerance_nm,
                                            nb_lines_minimum,
                                            p_params.LinesDetectionParameters.NbCombinationChecked,
                                            p_inTracer,
                                            out p_results.Combination);

                // If the combination returned by identification carries no polynomial
                // coefficients, the calibration ends with -1 before any fit.
                if (p_results.Combination.Coefs_polynome.Length == 0)
                {
                    return -1;
                }
                #endregion

                #region Polynomial Computation

                CalibX_AutoResults intermediate_result = new CalibX_AutoResults();
                // NaN marks that no fit has been accepted yet, so the first combination is always
                // taken. After that, only a strictly lower RMS replaces it.
                p_results.RMS = double.NaN;
                AllCombinationResult.Clear();

                // Combinations is ranked by ascending total residual, with unused slots left null
                // at the end, so the first null ends the list.
                for (int i = 0; i < Combinations.Length; i++)
                {
                    if (Combinations[i] == null)
                        break;
                    // Each call assigns new arrays to its out parameters. Arrays already handed to
                    // p_results are therefore not altered when intermediate_result is reused in
                    // the next iteration.
                    Coeff_Polynome(
                                   out intermediate_result.Coefficients,
                                   out intermediate_result.RaiesDetExploiteesPix,
                                   out intermediate_result.RaiesDetExploiteesLam,
                                   out intermediate_result.Deltas,
                                   out intermediate_result.RMS,
                                   out intermediate_result.NbRaiesExploitees,
                                   Combinations[i].Lines,
                                   polynomial_degree);

                    // This stores a copy of this combination's own fit, taken from
                    // intermediate_result.
                    AllCombinationResult.Add(Combinations[i], intermediate_result.Duplicate());

                    if (double.IsNaN(p_results.RMS) || (intermediate_result.RMS < p_results.RMS))
                    {
                        // Overrides the combination chosen during identification, so
                        // p_results.Combination ends up as the lowest-RMS fit.
                        p_results.Combination = Combinations[i];
                        p_results.RMS = intermediate_result.RMS;
                        p_results.Coefficients = intermediate_result.Coefficients;
                        p_results.RaiesDetExploiteesPix = intermediate_result.RaiesDetExploiteesPix;
                        p_results.RaiesDetExploiteesLam = intermediate_result.RaiesDetExploiteesLam;
                        p_results.Deltas = intermediate_result.Deltas;
                        p_results.NbRaiesExploitees = intermediate_result.NbRaiesExploitees;
                    }
                }

                #endregion

                // If identification reported 1 or 2, no triplet search ran, so Combinations held
                // only nulls and no fit was made.
                return error;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                sw.Stop();
            }
        }

        /// <summary>
        /// Subtracts element by element in place. Mismatched lengths return false and leave the
        /// spectrum untouched.
        /// </summary>
        public static bool RemoveContinuum(ref double[] spectrum, double[] continuum)
        {
            if (spectrum.Length != continuum.Length)
                return false;

            for (int i = 0; i < spectrum.Length; i++)
            {
                spectrum[i] -= continuum[i];
            }

            return true;
        }

        /// <summary>
        /// Returns the errorcode
        /// EC == 0 -> process successful
        /// EC < 0  -> process failed
        /// EC > 0  -> process done but send a warning
        ///</summary>
        public static int ComputeContinuum(out double[] continuum,
                                    double[] spectrum,
                                    int section_size,
                                    double back_rate)
        {
            // Estimates a slowly varying background in three stages. The spectrum is split into
            // half-overlapping sections, and each section is reduced to the median of its lowest
            // back_rate fraction. An Akima spline through the section centres is then evaluated at
            // every pixel.
            int erreur = 0;
            // Allocated first so that early failures still return an all-zero continuum of the
            // right length.
            continuum = new double[spectrum.Length];

            // Counts the half-section steps between the first and last centre; 1000 samples with
            // sections of 100 give round(900 * 2 / 100) = 18. A spectrum too short for one step,
            // such as 120 samples with sections of 100, returns -1.
            int nb_section = (int)Math.Round((spectrum.Length - section_size) * 2.0 / section_size);
            if (nb_section <= 0)
                return -1;

            // With 18 steps the spacing is 900 / 18 = 50, so the centres run 50, 100, ..., 950.
            // That makes nineteen centres, each section overlapping its neighbours by half.
            double shift = (double)(spectrum.Length - section_size) / nb_section;
            List<double> section_index = new List<double>(nb_section + 1);
            double current_index = section_size / 2.0;
            while (Math.Round(current_index) <= spectrum.Length - section_size / 2.0)
            {
                section_index.Add((int)Math.Round(current_index));
                current_index += shift;
            }


            double[] background = new double[section_index.Count];

            for (int i = 0; i < section_index.Count; i++)
            {
                // section_size is halved with integer division. For centre 50 and size 100 the
                // window is 0..98, so each section holds one sample fewer than section_size.
                int deb = (int)Math.Round(section_index[i] - section_size / 2 + 1) - 1;
                int fin = (int)Math.Round(section_index[i] + section_size / 2 - 1) - 1;

                // A window bound that falls before the array start aborts the whole continuum with
                // -1.
                if ((deb < 0) || (deb > fin) || (fin < 0))
                {
                    erreur = -1;
                    return erreur;
                }

                double[] buffer = new double[fin - deb + 1];
                for (int j = deb; j <= fin; j++)
                {
                    buffer[j - deb] = spectrum[j];
                }

                // Sorting and keeping only the lowest fraction drops line peaks. With 99 samples
                // at rate 0.5, round(49.5) = 50 values are kept, because Math.Round rounds halves
                // to even.
                Array.Sort(buffer);
                int nb = (int)Math.Round(buffer.Length * back_rate);
                double[] newbuffer = new double[nb];
                for (int j = 0; j < nb; j++)
                {
                    newbuffer[j] = buffer[j];
                }

                // Takes the interpolated median of the kept values. For 50 values pos is 24.5, so
                // the result is the mean of the 25th and 26th smallest; for an odd count delta is
                // 0 and the middle value is used.
                double pos = (nb - 1) / 2.0;
                int n = (int)Math.Floor(pos);
                double delta = pos - n;

                background[i] = newbuffer[n] + delta * (newbuffer[n + 1] - newbuffer[n]);

            }

            try
            {
                // Section centres increase by construction, which the Sorted variant expects.
                // Pixels before the first centre and after the last one also get their values from
                // the spline.
                MathNet.Numerics.Interpolation.CubicSpline interpol = MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkimaSorted(section_index.ToArray(), background);

                continuum = new double[spectrum.Length];

                for (int i = 0; i < spectrum.Length; i++)
                {
                    continuum[i] = interpol.Interpolate(i);
                }
            }
            catch (Exception e)
            {
                // Any library failure is logged and turned into -1, with the continuum still all
                // zeros.
                RallazoLogger.LogError("Continuum correction error: " + e.Message, LogLevel.Basic);
                erreur = -1;
            }

            return erreur;
        }
         


        /// <summary>
        /// Retournee : 
        /// EC == 0 -> process successful
        /// EC < 0  -> process failed
        /// EC > 0  -> process done but send a warning
        /// </summary>
        public static int Detection_Raies(out double[] RaiesDetecteesPix, out double Seuil, double[] SpectreArNeCorrige, int NbSigmas, double TauxFond, int minPixelInLine)
        {

            // Finds lines as runs of samples above a noise threshold and returns each run's
            // intensity-weighted centre, in ascending pixel order. The returned code is always 0.
            int erreur = 0;

            double[] bufferSpectrum = new double[SpectreArNeCorrige.Length];

            for (int i = 0; i < SpectreArNeCorrige.Length; i++)
            {
                // Absolute values feed only the noise estimate; the run scan below compares the
                // signed samples.
                bufferSpectrum[i] = Math.Abs(SpectreArNeCorrige[i]);
            }


            Array.Sort(bufferSpectrum);

            // Keeps the smallest round(N * TauxFond) absolute values as background; 2000 samples
            // at 0.8 keep 1600. NbSigmas times their standard deviation becomes Seuil.
            int nb_pts = (int)Math.Round(bufferSpectrum.Length * TauxFond);
            double[] bufferForeground = new double[nb_pts];
            Array.Copy(bufferSpectrum, bufferForeground, nb_pts);

            Seuil = NbSigmas * MATHNET.StandardDeviation(bufferForeground);

            List<Point> binding = new List<Point>();
            int i1;

            int numpoint = 0;
            bool testdebutraie = false;
            Point raie = new Point();
            for (i1 = numpoint; i1 < SpectreArNeCorrige.Length; i1++)
            {
                // A run starts at the first sample above Seuil and ends at the last sample before
                // one at or below it.
                if (SpectreArNeCorrige[i1] > Seuil)
                {
                    if (!testdebutraie)
                    {
                        raie.X = i1;
                        testdebutraie = true;
                    }
                }
                else
                {
                    if (testdebutraie)
                    {
                        // Y is the last sample above Seuil. Since the width is Y minus X, a
                        // minPixelInLine of 2 needs three samples; a narrower run is discarded and
                        // the next run overwrites X.
                        raie.Y = i1 - 1;
                        testdebutraie = false;

                        // La largueur minimal du pic est déterminée par minPixelInLine
                        if (raie.Y - raie.X >= minPixelInLine)
                        {
                            binding.Add(raie);
                            raie = new Point();
                        }
                    }
                }
            }

            // A run still open at the last sample is kept if wide enough and ends at that sample.
            if ((testdebutraie) && (SpectreArNeCorrige.Length - 1 - raie.X >= minPixelInLine))
            {
                raie.Y = SpectreArNeCorrige.Length - 1;
                binding.Add(raie);
            }

            RaiesDetecteesPix = new double[binding.Count];

            for (int i = 0; i < binding.Count; i++)
            {
                double int_Ar_Ne = 0.0; double int_Ar_Ne2 = 0.0;
                for (int k = (int)binding[i].X; k <= binding[i].Y; k++)
                {
                    int_Ar_Ne += k * SpectreArNeCorrige[k];
                    int_Ar_Ne2 += SpectreArNeCorrige[k];
                }
                // Computes the value-weighted mean of pixel indices; values 1, 2, 1 at pixels
                // 10..12 give (10 + 22 + 12) / 4 = 11.
                RaiesDetecteesPix[i] = int_Ar_Ne / int_Ar_Ne2;
            }

            return erreur;
        }

        public static void DetectLines_RelativeThreshold(out double[] detected_lines_pix,
                                                              double[] spectrum,
                                                              int min_line_size_pix,
                                                              double line_height_threshold,
                                                              int lines_kept,
                                                              out List<CalibLine> lst_lines)
        {

            // Candidate lines come back already refined and filtered by height. FindLinesCenter
            // then sets each line's Barycentre and mean Intensity.
            ScanLines(spectrum, min_line_size_pix, line_height_threshold, out lst_lines);

            FindLinesCenter(spectrum, lst_lines);
            // With SortByMaxPixel left false, CompareTo orders by descending Intensity, so the
            // strongest lines come first.
            lst_lines.Sort();

            // Keeps at most lines_kept of the strongest lines; with 5 lines found and 3 kept, the
            // three brightest centres are returned.
            int num = Math.Min(lst_lines.Count, lines_kept);
            List<double> buf = new List<double>(num);
            for (int i = 0; i < num; i++)
            {
                buf.Add(lst_lines[i].Barycentre);
            }
            // Re-sorted by position, because LinesIdentification walks the detected lines as an
            // ascending pixel list.
            buf.Sort();
            detected_lines_pix = buf.ToArray();
        }

        /// <summary>
        /// Barycentre is the value-weighted mean pixel over StartPixel..EndPixel. Intensity is the
        /// summed value divided by EndPixel minus StartPixel, so a sum of 30 over pixels 10..12
        /// gives 15. ScanLines only returns lines with EndPixel above StartPixel, so this divisor
        /// is not zero.
        /// </summary>
        private static void FindLinesCenter(double[] spectrum, List<CalibLine> lst_lines)
        {
            for (int i = 0; i < lst_lines.Count; i++)
            {
                double barycentreNum = 0.0f;
                lst_lines[i].Intensity = 0.0f;
                for (int j = lst_lines[i].StartPixel; j <= lst_lines[i].EndPixel; j++)
                {
                    barycentreNum += j * spectrum[j];
                    lst_lines[i].Intensity += spectrum[j];
                }
                lst_lines[i].Barycentre = barycentreNum / lst_lines[i].Intensity;
                lst_lines[i].Intensity /= Math.Abs(lst_lines[i].StartPixel - lst_lines[i].EndPixel);
            }
        }


        /// <summary>
        /// Works like FindLinesCenter but for dips, so Barycentre follows the deepest samples.
        /// Intensity becomes the mean depth, using the same EndPixel minus StartPixel divisor.
        /// </summary>
        private static void FindLinesCenter_Absorption(double[] spectrum, List<CalibLine> lst_lines)
        {
            for (int i = 0; i < lst_lines.Count; i++)
            {
                double barycentreNum = 0.0f;
                lst_lines[i].Intensity = 0.0f;

                // Finds the highest sample in the inclusive range; Skip and Take cover EndPixel -
                // StartPixel + 1 values.
                double max = spectrum.Skip(lst_lines[i].StartPixel).Take(lst_lines[i].EndPixel - lst_lines[i].StartPixel + 1).Max();

                for (int j = lst_lines[i].StartPixel; j <= lst_lines[i].EndPixel; j++)
                {
                    // In absorption, each sample is weighted by its depth below the highest
                    // value over StartPixel..EndPixel.
                    barycentreNum += j * (max - spectrum[j]);
                    lst_lines[i].Intensity += (max - spectrum[j]);
                }

                lst_lines[i].Barycentre = barycentreNum / lst_lines[i].Intensity;
                lst_lines[i].Intensity /= Math.Abs(lst_lines[i].StartPixel - lst_lines[i].EndPixel);
            }
        }


        /// <summary>
        /// Gives each pixel the noise sigma of the fixed, non-overlapping section that contains it.
        /// Only whole sections are used, and the fill stops before index Length - 1. For example,
        /// 1000 samples in sections of 300 fill 0..899 and leave the rest at 0.
        /// </summary>
        private static void ComputeSpectrumSigmaPerSection(double[] spectrum, int section_size, double background_rate, out double[] spectrum_sigma)
        {
            spectrum_sigma = new double[spectrum.Length];
            int nbSections = spectrum.Length / section_size;
            int I = 0;

            for (int n = 0; n < nbSections; n++)
            {
                double sigma;
                ComputeSpectrumSigma(spectrum, section_size * n, section_size, background_rate, out sigma);

                for (int I_reset = Math.Min(section_size * (n + 1), spectrum_sigma.Length - 1); I < I_reset; I++)
                {
                    spectrum_sigma[I] = sigma;
                }
            }
        }

        /// <summary>
        /// Computes the background spread of the window start..start+length-1. When the array is
        /// empty, or start lies before or after it, the method returns false with a substitute
        /// sigma: 0, the first sample or the last sample.
        /// </summary>
        public static bool ComputeSpectrumSigma(double[] spectrum, int start, int length, double background_rate, out double sigma)
        {
            sigma = double.NaN;
            if (spectrum.Length == 0)
            {
                sigma = 0.0;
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

            // The buffer is sized by length even when the window runs past the array end. Those
            // slots stay zero and, being the smallest absolute values, fall into the kept
            // fraction.
            double[] buffer = new double[length];

            {
                int maxX = Math.Min(start + length - 1, spectrum.Length - 1);

                for (int X = start; X <= maxX; X++)
                {
                    buffer[X - start] = Math.Abs(spectrum[X]);
                }

            }

            Array.Sort(buffer);

            // Keeps the lowest background_rate fraction of the sorted absolute values; 100 values
            // at 0.6 keep 60, so line peaks barely affect the spread.
            int nb_pts = (int)Math.Round(buffer.Length * background_rate);
            double[] fore_buffer = new double[nb_pts];
            Array.Copy(buffer, fore_buffer, nb_pts);

            sigma = MATHNET.StandardDeviation(fore_buffer);
            return true;
        }




        /// <summary>
        /// Returns List of CalibLine
        /// </summary>
        private static void ScanLines(double[] spectrum, int min_line_size_pix,
                                       double line_height_threshold, out List<CalibLine> fine_lines)
        {
            // Works in two passes. A slope walk first splits the spectrum into rise-peak-fall
            // segments. Each segment tall enough is then narrowed to the part near its peak.
            List<CalibLine> bindings = new List<CalibLine>();

            int tmpI = 0;
            bool isUp = false;
            bool lookingForEnd = false;

            CalibLine buffer = new CalibLine();

            int dMin = min_line_size_pix;

            // Equal neighbours change no state, so plateaus extend the current rise or fall. Trace
            // for 0, 1, 3, 2, 1, 2: the rises start a segment at 0, the first fall sets MaxPixel
            // 2, and the rise at index 5 closes it with EndPixel 4.
            for (tmpI = 1; tmpI < spectrum.Length; tmpI++)
            {
                if (spectrum[tmpI] > spectrum[tmpI - 1]) //Soit le point est une montée, soit il fait parti d'un plateau et ne rentre donc pas dans le système
                {

                    if (lookingForEnd) // repasser en montée après avoir fini la montée signifie que nous nous trouvons
                    {                   // sur un plateau
                        // A fall seen before any rise leaves isUp false, so nothing is closed and
                        // the rise starts a fresh segment.
                        if (isUp)
                        {
                            buffer.EndPixel = tmpI - 1;
                            isUp = false;

                            if ((buffer.MaxPixel >= buffer.StartPixel) &&
                                (buffer.MaxPixel <= buffer.EndPixel) &&
                                (buffer.Width >= dMin))
                            {
                                // A fresh CalibLine only follows a kept segment. A rejected one is
                                // reused, and the next segment overwrites its fields.
                                bindings.Add(buffer);
                                buffer = new CalibLine();
                            }
                        }

                        lookingForEnd = false;
                    }

                    if (isUp == false)
                    {
                        // Closing a segment resets isUp, so the valley that ends one segment
                        // becomes the start of the next.
                        buffer.StartPixel = tmpI - 1;
                        isUp = true;
                    }

                }
                else if (spectrum[tmpI] < spectrum[tmpI - 1])
                {
                    if (lookingForEnd == false)
                    {
                        // Only the first fall after a rise marks the peak. Further falls leave
                        // MaxPixel alone until a rise resets lookingForEnd.
                        buffer.MaxPixel = tmpI - 1;
                        lookingForEnd = true;
                    }
                }
            }

            // A segment past its peak at the array end is kept as a line ending at the last
            // sample, provided it is wide enough.
            if (isUp && lookingForEnd)
            {
                if ((spectrum.Length - 1 - buffer.StartPixel) >= min_line_size_pix)
                {
                    buffer.EndPixel = spectrum.Length - 1;
                    bindings.Add(buffer);
                }
            }

            fine_lines = new List<CalibLine>(bindings.Count);

            foreach (CalibLine line in bindings)
            {
                try
                {

                    // Tests height against the lower edge: a segment whose peak stands less than
                    // line_height_threshold above it is skipped.
                    if (Math.Abs(Math.Min(spectrum[line.StartPixel], spectrum[line.EndPixel]) - spectrum[line.MaxPixel]) < line_height_threshold)
                        continue;
                    double flat, max;
                    flat = Math.Max(spectrum[line.StartPixel], spectrum[line.EndPixel]);
                    max = spectrum[line.MaxPixel];
                    // Sets a level two thirds of the way from the higher edge to the peak; edges 1
                    // and 4 with peak 10 give 10 - (10 - 4) / 3 = 8.
                    flat = max - (max - flat) / 3.0;


                    CalibLine deeper_line = new CalibLine();

                    deeper_line.StartPixel = line.StartPixel;
                    // Walks right from the segment start to the first sample at or above the
                    // level, then steps back one, so the refined line starts just below it. For 1,
                    // 4, 9, 10, 7, 4 with level 8, the start becomes pixel 1.
                    while (spectrum[deeper_line.StartPixel] < flat)
                    {
                        deeper_line.StartPixel++;
                        if (deeper_line.StartPixel == spectrum.Length)
                            break;
                    }

                    if (deeper_line.StartPixel > 0)
                        deeper_line.StartPixel--;
                    deeper_line.EndPixel = deeper_line.StartPixel + 1;

                    while (deeper_line.EndPixel < (spectrum.Length - 1) && spectrum[deeper_line.EndPixel] > flat)
                        deeper_line.EndPixel++;

                    if (deeper_line.EndPixel >= spectrum.Length)
                        deeper_line.EndPixel = spectrum.Length - 1;

                    // Lines that collapsed to a single sample are dropped, which keeps EndPixel
                    // minus StartPixel positive for the Intensity division.
                    if (deeper_line.EndPixel <= deeper_line.StartPixel)
                        continue;

                    deeper_line.MaxPixel = line.MaxPixel;
                    fine_lines.Add(deeper_line);
                }
                catch
                {
                    // An index failure while refining one segment is logged and that segment is
                    // skipped; the remaining segments are still processed.
                    RallazoLogger.LogInfo("Error CalibX_auto");
                }
            }

        }

        /// <summary>
        /// Returns List of CalibLine
        /// </summary>
        private static void ScanLines_Absorbtion(double[] spectrum, int min_line_size_pix,
                                       double line_height_threshold, out List<CalibLine> fine_lines)
        {
            // Mirrors ScanLines for dips. A segment opens on a fall, MaxPixel marks the lowest
            // sample where the signal first rises again, and the next fall closes the segment.
            List<CalibLine> bindings = new List<CalibLine>();

            int tmpI = 0;
            bool isUp = false;
            bool lookingForEnd = false;

            CalibLine buffer = new CalibLine();

            int dMin = min_line_size_pix;

            for (tmpI = 1; tmpI < spectrum.Length; tmpI++)
            {
                if (spectrum[tmpI] < spectrum[tmpI - 1]) //Soit le point est une montée, soit il fait parti d'un plateau et ne rentre donc pas dans le système
                {

                    if (lookingForEnd) // repasser en montée après avoir fini la montée signifie que nous nous trouvons
                    {                   // sur un plateau
                        if (isUp)
                        {
                            buffer.EndPixel = tmpI - 1;
                            isUp = false;

                            if ((buffer.MaxPixel >= buffer.StartPixel) &&
                                (buffer.MaxPixel <= buffer.EndPixel) &&
                                (buffer.Width >= dMin))
                            {
                                bindings.Add(buffer);
                                buffer = new CalibLine();
                            }
                        }

                        lookingForEnd = false;
                    }

                    if (isUp == false)
                    {
                        buffer.StartPixel = tmpI - 1;
                        isUp = true;
                    }

                }
                else if (spectrum[tmpI] > spectrum[tmpI - 1])
                {
                    if (lookingForEnd == false)
                    {
                        buffer.MaxPixel = tmpI - 1;
                        lookingForEnd = true;
                    }
                }
            }

            if (isUp && lookingForEnd)
            {
                if ((spectrum.Length - 1 - buffer.StartPixel) >= min_line_size_pix)
                {
                    buffer.EndPixel = spectrum.Length - 1;
                    bindings.Add(buffer);
                }
            }

            fine_lines = new List<CalibLine>(bindings.Count);

            foreach (CalibLine line in bindings)
            {
                try
                {

                    // Applies the same height test as ScanLines: the dip must lie at least
                    // line_height_threshold away from the lower edge value.
                    if (Math.Abs(Math.Min(spectrum[line.StartPixel], spectrum[line.EndPixel]) - spectrum[line.MaxPixel]) < line_height_threshold)
                        continue;
                    double flat, max;
                    flat = Math.Min(spectrum[line.StartPixel], spectrum[line.EndPixel]);
                    max = spectrum[line.MaxPixel];
                    // Sets a level one third of the way from the dip up to the lower edge; edges
                    // 10 and 8 with a dip of 2 give 2 + (8 - 2) / 3 = 4. The refined line covers
                    // the samples below that level.
                    flat = max + (flat - max) / 3.0;


                    CalibLine deeper_line = new CalibLine();

                    deeper_line.StartPixel = line.StartPixel;
                    while (spectrum[deeper_line.StartPixel] > flat)
                    {
                        deeper_line.StartPixel++;
                        if (deeper_line.StartPixel == spectrum.Length)
                            break;
                    }

                    if (deeper_line.StartPixel > 0)
                        deeper_line.StartPixel--;
                    deeper_line.EndPixel = deeper_line.StartPixel + 1;

                    while (deeper_line.EndPixel < (spectrum.Length - 1) && spectrum[deeper_line.EndPixel] < flat)
                        deeper_line.EndPixel++;

                    if (deeper_line.EndPixel >= spectrum.Length)
                        deeper_line.EndPixel = spectrum.Length - 1;

                    if (deeper_line.EndPixel <= deeper_line.StartPixel)
                        continue;

                    deeper_line.MaxPixel = line.MaxPixel;
                    fine_lines.Add(deeper_line);
                }
                catch
                {
                    RallazoLogger.LogInfo("Error CalibX_auto");
                }

            }
        }

        /// <summary>
        /// Returns the fractional index where the straight line between start_index and the next
        /// sample reaches floor; values 2 and 6 at pixels 10 and 11 with floor 3 give 10.25. At or
        /// past the last index, start_index itself is returned.
        /// </summary>
        private static double FindLevel(double[] spectrum, double floor, int start_index)
        {
            if (start_index >= (spectrum.Length - 1))
                return start_index;

            double int1 = spectrum[start_index];
            double int2 = spectrum[start_index + 1];
            double slope = (floor - int1) / (int2 - int1);
            return start_index + slope;
        }



        /// <summary>
        ///  erreur = 0 -> pas d'erreur
        ///           1 -> pas assez de raies de ref a identifier
        ///           2 -> pas assez de raies detectees
        /// </summary>
        public static int LinesIdentification(double[] spectrum,
                                              double[] RaiesDetecteesPix,
                                              double[] main_lines_lambda,
                                              double[] RaiesRefLambda,
                                              double ResiduTolere,
                                              int NbRaiesIdentMin,
                                              int NbCombination,
                                              RallazoLogger tracer,
                                              out CalibX_LinesCombination best_combinaison)
        {

            // Searches for detected-line triplets whose spacing matches the master triplet. Each
            // candidate becomes a combination through CalibX_LinesCombination.Create, and the best
            // ones are kept in the static Combinations array, ranked by total residual.
            int error = 0;
            best_combinaison = new CalibX_LinesCombination();


            // Discards any previous ranking. The length NbCombination caps how many combinations
            // are kept, and every slot starts null.
            Combinations = new CalibX_LinesCombination[NbCombination];

            // Turns the requested pixels into indices of this spectrum's detected lines, because
            // the search compares triplets by index.
            if (RequestedCombination.Enabled)
            {
                RequestedCombination.FindLinesIndex(RaiesDetecteesPix);
            }

            //On pointe le triplet maitre selon l'utilisateur ou selon le fichier de ref
            best_combinaison.TripletMaitreLambda = new double[3];
            // An explicit array is used as given only if it holds exactly three wavelengths;
            // otherwise the triplet is derived from the sorted reference list.
            if ((main_lines_lambda != null) &&
                (main_lines_lambda.Length == 3))
            {
                best_combinaison.TripletMaitreLambda = main_lines_lambda;
            }
            else
            {
                if (RaiesRefLambda.Length == 0)
                {
                    error = 1;
                    return error;
                }


                // The first and last entries of the sorted list bound the triplet, and the middle
                // is the entry nearest their midpoint. For 400, 500, 520, 700 the midpoint is 550,
                // so 520 is chosen; ties keep the earlier entry.
                best_combinaison.TripletMaitreLambda[0] = RaiesRefLambda.First();
                best_combinaison.TripletMaitreLambda[2] = RaiesRefLambda.Last();

                double l1l3Mid = (best_combinaison.TripletMaitreLambda[0] + best_combinaison.TripletMaitreLambda[2]) / 2.0f;
                double[] difference = new double[RaiesRefLambda.Length];
                int M = 0;

                for (int i = 0; i < RaiesRefLambda.Length; i++)
                {
                    difference[i] = Math.Abs(RaiesRefLambda[i] - l1l3Mid);
                    if (difference[M] > difference[i])
                        M = i;
                }

                best_combinaison.TripletMaitreLambda[1] = RaiesRefLambda[M];
            }

            RallazoLogger.LogInfo(RallazoStrings.CalibX_MasterLinesUsed +
                best_combinaison.TripletMaitreLambda[0].ToString(".###") + " " +
                best_combinaison.TripletMaitreLambda[1].ToString(".###") + " " +
                best_combinaison.TripletMaitreLambda[2].ToString(".###"), LogLevel.Expert);

            // Ratio of the outer span to the first gap, 300 / 120 = 2.5 for the triplet above. It
            // predicts where the middle line sits between two detected outer lines.
            double distFactor = (best_combinaison.TripletMaitreLambda[2] - best_combinaison.TripletMaitreLambda[0]) / (best_combinaison.TripletMaitreLambda[1] - best_combinaison.TripletMaitreLambda[0]);

            int nbRaiesAIdentifier = RaiesRefLambda.Length;

            // Both checks run, so too few detected lines (2) overrides too few reference lines
            // (1). Either code skips the search and leaves Combinations all null.
            if (nbRaiesAIdentifier < NbRaiesIdentMin)
            {
                error = 1;  /* pas assez de raies de ref a identifier. Avertissement */
            }

            if (RaiesDetecteesPix.Length < nbRaiesAIdentifier)
            { /* pas assez de raies detectees */
                error = 2;
            }

            if (error == 0)
            {
                int SpecengthMidPix;
                int dmini, dmaxi, imini, imaxi;
                SpecengthMidPix = spectrum.Length / 2;
                dmini = 0;
                // dmini ends as the last detected line left of the middle pixel, or -1 if there is
                // none, and imini as the first line right of it. With lines at 100, 200, 300, 450,
                // 520, 700, 800, 900 on 1000 pixels, they are 3 and 4.
                while ((dmini < RaiesDetecteesPix.Length) && (RaiesDetecteesPix[dmini] < SpecengthMidPix))
                    dmini++;
                dmini--;
                dmaxi = spectrum.Length / 2; ;
                imini = RaiesDetecteesPix.Length - 1;
                while ((imini > 0) && (RaiesDetecteesPix[imini] > dmaxi))
                    imini--;
                imini++;

                /* Depart de la recherche des triplets */
                for (int i1 = 0; i1 <= dmini; i1++)
                {
                    // The first outer line comes from the left half and the third from the right
                    // half, at least two indices later, so a middle line can fit between them.
                    for (int i2 = Math.Max(i1 + 2, imini); i2 < RaiesDetecteesPix.Length; i2++)
                    {
                        double t1 = RaiesDetecteesPix[i1];
                        double t3 = RaiesDetecteesPix[i2];
                        // Computes the predicted middle position and a window of a fifth of the
                        // span. With t1 100, t3 900 and factor 2.5, this gives 420 with a window
                        // of 260..580.
                        double t2 = (t3 - t1) / distFactor + t1;
                        double ecart = (t3 - t1) / 5;
                        double dt = t2 - ecart;
                        double it = t2 + ecart;

                        int m1, m2, m3;

                        m1 = i1;
                        while (RaiesDetecteesPix[m1] < dt) m1++;
                        if (m1 > 0) m1--;

                        m2 = m1;
                        while (RaiesDetecteesPix[m2] < it && m2 < i2) m2++;

                        /* Affectation possible des raies - Boucle pour choisir en plusieurs itérations */
                        for (int i = m1; i <= m2; i++)
                        {
                            m3 = i;
                            bool isTRequested = RequestedCombination.IsRequestedTriplet(i1, m3, i2);

                            CalibX_LinesCombination combination;
                            // Create decides whether the triplet yields a usable combination; only
                            // accepted ones are ranked and offered to best_combinaison.
                            bool IsInsertInCombinations = CalibX_LinesCombination.Create(RaiesRefLambda, i1, m3, i2, RaiesDetecteesPix, best_combinaison.TripletMaitreLambda, ResiduTolere, isTRequested, out combination);

                            if (IsInsertInCombinations)
                            {
                                if (isTRequested)
                                {
                                    RequestedCombination.RequestedCombination = combination;
                                }

                                InsertCombi(combination);
                                best_combinaison.BestOf(combination);
                            }
                            else if (isTRequested)
                            {
                                // A requested triplet is remembered even when Create rejects it,
                                // so its combination remains available on RequestedCombination.
                                RequestedCombination.RequestedCombination = combination;
                            }
                        }
                    }
                }
            }

            return error;
        }

        /// <summary>
        /// Holds the ranked candidates shared between LinesIdentification and the fitting loop.
        /// Each identification replaces the array with one sized by NbCombination.
        /// </summary>
        public static CalibX_LinesCombination[] Combinations = new CalibX_LinesCombination[5];
        /// <summary>
        /// Persists between calls. FindLinesIndex reads its pixel fields, while identification
        /// resets and fills only the index fields and RequestedCombination.
        /// </summary>
        public static CombinationRequest RequestedCombination = new CombinationRequest();

        /// <summary>
        /// Keeps Combinations sorted by ascending residu_total, with nulls at the end.
        /// </summary>
        private static void InsertCombi(CalibX_LinesCombination combination)
        {
            int i;
            for (i = 0; i < Combinations.Length; i++)
            {
                // While a slot is free, the new entry goes into the first null slot, and a bubble
                // sort over the filled slots restores the order.
                if (Combinations[i] == null)
                {
                    Combinations[i] = combination;
                    for (int k = 0; k < i; k++)
                    {
                        for (int j = 0; j < i; j++)
                        {
                            if ((Combinations[j] == null) || (Combinations[j + 1] == null))
                                return;

                            if (Combinations[j].residu_total > Combinations[j + 1].residu_total)
                            {
                                CalibX_LinesCombination buffer = Combinations[j];
                                Combinations[j] = Combinations[j + 1];
                                Combinations[j + 1] = buffer;
                            }
                        }
                    }
                    return;
                }
            }

            // When every slot is filled, the entry goes before the first strictly larger residual
            // and the last entry falls off. With capacity 3 holding 1, 3, 5, a residual of 2 gives
            // 1, 2, 3, while a residual of 5 or 6 is discarded.
            int target = -1;
            for (i = 0; i < Combinations.Length; i++)
            {
                if (Combinations[i].residu_total > combination.residu_total)
                {
                    target = i;
                    break;
                }
            }

            if (target == -1)
                return;

            for (i = Combinations.Length - 1; i > target; i--)
            {
                Combinations[i] = Combinations[i - 1];
            }

            Combinations[target] = combination;
        }



        /// <summary>
        /// Renvoie 0 en cas de reussite
        /// </summary>
        public static int Coeff_Polynome(out double[] TCoeff, out double[] RaiesDetExploiteesPix, out double[] fine_detected_lines_lambda, out double[] Deltas, out double RMS, out int NbRaiesExploitees, CalibX_LinesCombination.AssociatedLine[] RaiesAssociees, int DegPol)
        {

            // Fits wavelength against pixel, drops lines whose residual exceeds one standard
            // deviation, refits the rest and reports their spread as RMS. The code returned is
            // always 0.
            int error = 0;

            double[] RaiesDetecteesPix = new double[RaiesAssociees.Length];
            double[] RaiesDetecteesLam = new double[RaiesAssociees.Length];

            for (int i = 0; i < RaiesDetecteesPix.Length; i++)
            {
                // Pixel positions are shifted by one before fitting, so both the coefficients and
                // RaiesDetExploiteesPix use one-based pixels.
                RaiesDetecteesPix[i] = RaiesAssociees[i].DetectedPixel + 1;
                RaiesDetecteesLam[i] = RaiesAssociees[i].TheoreticalWavelength;
            }

            double[] TCoeff_tmp = polyfit(RaiesDetecteesPix, RaiesDetecteesLam, DegPol);
            double[] NewRaiesTheoriques = polynome(RaiesDetecteesPix, TCoeff_tmp);

            Deltas = new double[RaiesDetecteesLam.Length];

            for (int i = 0; i < RaiesDetecteesLam.Length; i++)
            {
                Deltas[i] = RaiesDetecteesLam[i] - NewRaiesTheoriques[i];
            }


            double StandardDeviation = MATHNET.StandardDeviation(Deltas);

            List<int> Selection = new List<int>(RaiesDetecteesLam.Length);
            for (int i = 0; i < Deltas.Length; i++)
            {
                // Makes a single clipping pass. Residuals 0.1, -0.1 and 0.4 have a standard
                // deviation under 0.3, so the 0.4 line is dropped and the other two are kept.
                if ((Math.Abs(Deltas[i]) <= StandardDeviation))
                {
                    Selection.Add(i);
                }
            }

            RaiesDetExploiteesPix = new double[Selection.Count];
            double[] RaiesDetExploiteesLam2 = new double[Selection.Count];

            for (int i = 0; i < Selection.Count; i++)
            {
                RaiesDetExploiteesPix[i] = RaiesDetecteesPix[Selection[i]];
                RaiesDetExploiteesLam2[i] = RaiesDetecteesLam[Selection[i]];
            }
            TCoeff = polyfit(RaiesDetExploiteesPix, RaiesDetExploiteesLam2, DegPol);
            // The wavelengths reported for the kept lines are the refit polynomial's values, not
            // the reference wavelengths.
            fine_detected_lines_lambda = polynome(RaiesDetExploiteesPix, TCoeff);
            Deltas = new double[RaiesDetExploiteesLam2.Length];

            for (int i = 0; i < RaiesDetExploiteesLam2.Length; i++)
            {
                Deltas[i] = RaiesDetExploiteesLam2[i] - fine_detected_lines_lambda[i];
            }

            RMS = MATHNET.StandardDeviation(Deltas);

            // A zero spread with a nonzero first residual, as when every residual equals 0.02,
            // reports that residual instead of 0.
            if (RMS == 0.0 && Deltas.Length > 0 && Deltas[0] != 0.0)
            {
                RMS = Deltas[0];
            }

            NbRaiesExploitees = fine_detected_lines_lambda.Length;

            return error;
        }


        /// <summary>
        /// Performs a least-squares fit of degree n. It builds a matrix of x raised to the powers
        /// 0..n and solves it by thin QR, returning n + 1 coefficients with the constant term
        /// first; points 1, 2, 3 with values 2, 4, 6 at degree 1 give 0 and 2. Any library
        /// exception is logged and yields an empty array.
        /// </summary>
        public static double[] polyfit(double[] x, double[] y, int n)
        {
            double[] c = new double[n];
            try
            {
                MathNet.Numerics.LinearAlgebra.Vector<double> MNy = new MathNet.Numerics.LinearAlgebra.Double.DenseVector(y);
                MathNet.Numerics.LinearAlgebra.Matrix<double> A = MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.Create(x.Length, n + 1, 1.0);

                for (int i = 0; i < x.Length; i++)
                {
                    for (int j = 0; j < n + 1; j++)
                    {
                        A.At(i, j, Math.Pow(x[i], j));
                    }
                }
                return A.QR(MathNet.Numerics.LinearAlgebra.Factorization.QRMethod.Thin).Solve(MNy).ToArray();
            }
            catch (Exception e)
            {
                RallazoLogger.LogError("polyFit failure : " + e.Message);
                return new double[0];
            }
        }

        /// <summary>
        /// Evaluates the polynomial at each element, giving an array of the same length.
        /// </summary>
        public static double[] polynome(double[] vecteur, double[] coefs)
        {
            double[] polynome = new double[vecteur.Length];
            for (int i = 0; i < polynome.Length; i++)
            {
                polynome[i] = CalibX_auto.polynome(vecteur[i], coefs);
            }
            return polynome;
        }

        public static double[] polynome(int[] vecteur, double[] coefs)
        {
            double[] polynome = new double[vecteur.Length];
            for (int i = 0; i < polynome.Length; i++)
            {
                polynome[i] = CalibX_auto.polynome(vecteur[i], coefs);
            }
            return polynome;
        }

        /// <summary>
        /// Sums coefs[i] * x^i with the constant term first; an empty coefficient array gives 0.
        /// Coefficients 400 and 0.5 at x = 100 give 450.
        /// </summary>
        public static double polynome(double x, double[] coefs)
        {

            double res = 0;
            for (int i = 0; i < coefs.Length; i++)
                res += coefs[i] * Math.Pow(x, i);

            return res;
        }

        private static double polynome(int x, double[] coefs)
        {
            return polynome((double)x, coefs);
        }

        /// <summary>
        /// Finds the first pixel where an increasing polynomial reaches lambda, clamped to max. It
        /// steps forward by step; after overshooting it steps back and halves the step until the
        /// step is 1, then scans one pixel at a time if still below lambda.
        /// </summary>
        public static double find_pixel(double lambda, double[] coefs, int min, int max, int initial_step)
        {
            double ret = min;
            int step = initial_step;

            while ((step > 1) && (ret < max))
            {
                if (polynome(ret, coefs) > lambda)
                {
                    ret -= step;
                    step /= 2;
                }
                else
                {
                    ret += step;
                }
            }

            // With coefficients 400 and 0.5, lambda 451, min 0 and step 64, the search narrows to
            // pixel 102, where the value is exactly 451, and returns it.
            if (polynome(ret, coefs) >= lambda)
            {
                if (ret > max)
                    return max;
                else
                    return ret;
            }

            // The loop evaluates the value before incrementing, so on exit lam belongs to ret - 1,
            // which is the first pixel at or above lambda.
            for (double lam = polynome(ret, coefs); ret <= max && lam < lambda; lam = polynome(ret, coefs), ret++)
            {
            }

            if (ret > max)
                return max;
            else
                return ret - 1;

        }


        /// <summary>
        /// Holds the pixel span of one detected line, filled by the scan and centre methods. Width
        /// is EndPixel minus StartPixel, one less than the number of samples.
        /// </summary>
        public class CalibLine : IEquatable<CalibLine>, IComparable<CalibLine>
        {
            public int StartPixel { get; set; }
            public int MaxPixel { get; set; }
            public int EndPixel { get; set; }
            public double Width { get { return EndPixel - StartPixel; } }
            public double Intensity { get; set; }
            public double Barycentre { get; set; }

            public override string ToString()
            {
                return string.Format("S:{0} E:{1} Bary:{2} I:{3}", StartPixel.ToString("0.##"), EndPixel.ToString("0.##"), Barycentre, Intensity);
            }

            /// <summary>
            /// Read from the instance that CompareTo is called on: false sorts by descending
            /// Intensity, true by ascending Barycentre.
            /// </summary>
            public bool SortByMaxPixel = false;
            public int CompareTo(CalibLine other)
            {
                // Check for null values.
                if (other == null)
                    return 1;

                if (!SortByMaxPixel)
                {
                    if (Intensity == other.Intensity)
                        return 0;

                    if (Intensity < other.Intensity)
                        return 1;
                    return -1;
                }

                if (Barycentre == other.Barycentre)
                    return 0;

                if (Barycentre < other.Barycentre)
                    return -1;
                return 1;
            }

            /// <summary>
            /// Equality looks only at Intensity, so two different spans with the same mean value
            /// compare equal.
            /// </summary>
            public bool Equals(CalibLine other)
            {
                return this.Intensity == other.Intensity;
            }
        }
      


        /// <summary>
        /// Orders by residu ascending. Null sorts first, and comparing with any other type throws
        /// ArgumentException.
        /// </summary>
        public class CResidu : IComparable
        {
            public double residu;
            public int indexRef;

            public override string ToString()
            {
                return "Residu:" + residu.ToString("0.###") + " index:" + indexRef.ToString();
            }
            public int CompareTo(object obj)
            {
                if (obj == null) return 1;

                CResidu otherResidu = obj as CResidu;
                if (otherResidu != null)
                    return this.residu.CompareTo(otherResidu.residu);
                else
                    throw new ArgumentException("Object is not a CResidu");
            }
        }


        /// <summary>
        /// Describes one triplet chosen by pixel. FindLinesIndex translates it into detected-line
        /// indices, and IsRequestedTriplet matches those indices during the search.
        /// </summary>
        public class CombinationRequest
        {
            public bool Enabled = false;
            // Requested Triplet in pixel
            public int Triplet_Pixel1 = -1;
            public int Triplet_Pixel2 = -1;
            public int Triplet_Pixel3 = -1;
            //Deduce index for current spectrum
            public int Triplet_Index1 = -1;
            public int Triplet_Index2 = -1;
            public int Triplet_Index3 = -1;

            /// <summary>
            /// True only when all three pixels have been matched to a detected line.
            /// </summary>
            public bool IndexFound { get { return (Triplet_Index1 > -1) && (Triplet_Index2 > -1) && (Triplet_Index3 > -1); } }


            public CalibX_LinesCombination RequestedCombination = null;

            public bool IsRequestedTriplet(int t1, int t2, int t3)
            {
                if (!IndexFound)
                    return false;

                // Order matters: the first, middle and last indices must match in that order.
                return this.Enabled &&
                    (t1 == this.Triplet_Index1) &&
                    (t2 == this.Triplet_Index2) &&
                    (t3 == this.Triplet_Index3);
            }

            public bool FindLinesIndex(double[] detected_lines_pix)
            {
                // Clears the previous match, so stale indices or a stale combination never carry
                // over to a new spectrum.
                this.RequestedCombination = null;
                this.Triplet_Index1 = -1;
                this.Triplet_Index2 = -1;
                this.Triplet_Index3 = -1;

                for (int i = 0; i < detected_lines_pix.Length; i++)
                {
                    // A detected centre matches when its floor equals the requested pixel, so
                    // 245.7 matches 245. Each index keeps its first match, and the scan stops once
                    // all three are found.
                    int pix = (int)Math.Floor(detected_lines_pix[i]);
                    if (this.Triplet_Index1 == -1 && pix == this.Triplet_Pixel1)
                        Triplet_Index1 = i;

                    if (this.Triplet_Index2 == -1 && pix == this.Triplet_Pixel2)
                        Triplet_Index2 = i;

                    if (this.Triplet_Index3 == -1 && pix == this.Triplet_Pixel3)
                        Triplet_Index3 = i;

                    if (IndexFound)
                        return true;

                }

                return false;
            }
        }


    }
}
