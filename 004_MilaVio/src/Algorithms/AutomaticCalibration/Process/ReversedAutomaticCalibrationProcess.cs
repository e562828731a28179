/*
 * Runs automatic wavelength calibration from a spectrum and a set of reference wavelengths. The
 * static pipeline estimates and removes the continuum, derives a detection threshold from the
 * noise and detects line pixels. It then tests triplets of detected lines against three master
 * reference lines, collecting successful combinations in an array of NbCombinationChecked slots.
 * Each collected combination is refitted with Coeff_Polynome at the configured degree, and the one
 * with the lowest RMS becomes the reported result. ProcessReversed only feeds the instance's
 * spectrum, parameters, reference wavelengths and logger into this pipeline and stores what it
 * fills in Results.
 */
using System;
using System.Linq;
using System.Diagnostics;


using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Algorithms.AutomaticCalibration.Results;
using MilaVio.Algorithms.AutomaticCalibration.Process;
using MilaVio.Algorithms.AutomaticCalibration.Parameters;
using MilaVio.Algorithms.AutomaticCalibration.Process.Identification;

namespace MilaVio.Algorithms.AutomaticCalibration.Process
{
    public class ReversedAutomaticCalibrationProcess : AutomaticCalibrationProcess
    {
        public ReversedAutomaticCalibrationProcess(double[] spectrum, AutoCalibrationParameters parameters, Spectrum.Lines.LinesSet lines_set, RallazoLogger logger)
        : base(spectrum, parameters, lines_set, logger)
        {
        }

        public bool ProcessReversed()
        {
            return ComputeSpectrumCalibrationCoefficients2(
                  Spectrum
                 , CalibrationParameters
                 , LinesSet.GetWavelengths()
                 , Logger
                 , out Results);

        }

        public static bool ComputeSpectrumCalibrationCoefficients2(
               double[] spectrum
             , AutoCalibrationParameters calibration_parameters
             , double[] reference_lines
             , RallazoLogger tracer
             , out AutoCalibrationResults calibration_results)
        {
            // Created before any step, so the out value is set even on an early false return.
            calibration_results = new AutoCalibrationResults();

            bool resultat = true;


            //  Démarrage chronomètre
            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
            watch.Start();


            try
            {
                calibration_results.Spectrum = spectrum;




                // paramètres de détection_pix des raies
                int section_width_pix = calibration_parameters.LinesDetectionParameters.SectionWidth_pixel;                     // dans AutoCalibrationMethod, section_width_pix = largeur des sections sur lesquelles on cherche le seuil du continuum                (30 par défaut)
                double background_rate = calibration_parameters.LinesDetectionParameters.BackgroundRate;                        // dans AutoCalibrationMethod, background_rate = taux d'éléments utlisés pour l'estimation du seuil du continuum

                int threshold_sigma_coef = calibration_parameters.LinesDetectionParameters.ThresholdSigmaCoef;                 // dans AutoCalibrationMethod, threshold_sigma_coef = multiplicateur de sigma pour le seuil de détection_raie_relative_threshold (4 par défaut)
                // Nanometres times 10 give Angström: a tolerance of 1 nm becomes 10.
                int residual_tolerance_inAngstrom = calibration_parameters.LinesCorrelationParameters.ResidualTolerance_nm * 10;// dans AutoCalibrationMethod, residual_tolerance_inAngstrom = neutralisé dans la version modifiée (5 Angstrôms)

                int minimal_identified_line_count = calibration_parameters.LinesCorrelationParameters.MinimalIdendifiedLineCount;//dans AutoCalibrationMethod, minimal_identified_line_count = seuil minimal de raies identifiées avant de passer à un ordre plus élevé      (24 par défaut)
                int condition_num_calibX_poly_degree = calibration_parameters.LinesCorrelationParameters.CalibXPolynomialDegree;//dans AutoCalibrationMethod, condition_num_calibX_poly_degree = ordre maximum du polynôme calibX                                                 (2 par défaut)

                double[] spectrum_without_cont;


                if (!AutomaticCalibrationProcess.ComputeContinuum(
                      out calibration_results.Continuum
                    , calibration_results.Spectrum
                    , section_width_pix
                    , background_rate))
                    return false;

                // The raw spectrum stays in results unless the relative method is chosen; sigma
                // always comes from the continuum-free copy, while absolute detection runs on the
                // raw spectrum.
                spectrum_without_cont = calibration_results.Spectrum.Clone() as double[];
                AutomaticCalibrationProcess.RemoveContinuum(ref spectrum_without_cont, calibration_results.Continuum);

                if (calibration_parameters.LinesDetectionParameters.Method == MilaVio.Algorithms.AutomaticCalibration.Process.Detection.LinesDetectionMethod.RelativeThreshold)
                    calibration_results.Spectrum = spectrum_without_cont;



                double sigma;
                AutomaticCalibrationProcess.ComputeSpectrumSigma(spectrum_without_cont, 0, spectrum_without_cont.Length, calibration_parameters.LinesDetectionParameters.BackgroundRate, out sigma);

                // Example: sigma 12 with a coefficient of 4 gives a threshold of 48; the absolute
                // branch overwrites this value through its out argument.
                calibration_results.LinesDetectionThreshold = threshold_sigma_coef * sigma;

                if (calibration_parameters.LinesDetectionParameters.Method == Detection.LinesDetectionMethod.RelativeThreshold)
                {
                    string error_mesage;
                    if (!MilaVio.Algorithms.AutomaticCalibration.Process.Detection.LinesDetection.DetectLines_RelativeThreshold(
                         calibration_results.Spectrum
                        , calibration_parameters.LinesDetectionParameters.Emitivity == AutomaticCalibration.Parameters.LineEmitivity.Emission
                        , calibration_parameters.LinesDetectionParameters.GetMinPixelCount(calibration_results.Spectrum.Length)
                        , calibration_results.LinesDetectionThreshold
                        , calibration_parameters.LinesDetectionParameters.NbLinesKept
                        , out calibration_results.DetectedLines_pixel
                        , out calibration_results.DetectedLines_Details
                        , out error_mesage))
                    {
                        tracer.Error(error_mesage);
                        return false;
                    }
                }
                else
                {
                    // A non-zero return code means detection failed.
                    if (DetectLines_AbsoluteThreshold(out calibration_results.DetectedLines_pixel, out calibration_results.LinesDetectionThreshold, calibration_results.Spectrum, threshold_sigma_coef,
                                                      background_rate, calibration_parameters.LinesDetectionParameters.MinPixelInLine) != 0)
                        return false;
                }




                // Sorts the caller's array in place; master-line selection and identification rely
                // on ascending wavelengths.
                Array.Sort(reference_lines);

                // Detected pixels go in as source_lines and reference wavelengths as
                // searched_lines; -1 for both pixel limits selects the defaults computed inside.
                if (!LinesIdentification2(-1, -1, reference_lines, calibration_results.DetectedLines_pixel, residual_tolerance_inAngstrom, minimal_identified_line_count
                                          , calibration_parameters.LinesDetectionParameters.NbCombinationChecked
                                          , tracer, out calibration_results.Combination, out calibration_results.Combinations))
                {
                    RallazoLogger.LogError("Lines identification failed");
                    return false;
                }


                // LinesIdentification2 returns true even when no triplet scores; the best holder
                // then keeps its empty coefficient array, which this check catches.
                if (calibration_results.Combination.Coefs_polynome.Length == 0)
                {
                    RallazoLogger.LogError("Lines identification failed : no polynomial coefficients");
                    return false;
                }


                // A fresh holder is created for each combination so that every fit keeps its own
                // outputs.
                AutoCalibrationResults result2 = new AutoCalibrationResults();

                // NaN marks that no refit has been kept yet, so the first combination is always
                // taken.
                calibration_results.RMS = Double.NaN;

                calibration_results.AllCombinationResult.Clear();
                for (int c = 0; c < calibration_results.Combinations.Length; c++)
                {
                    // Unused slots of the fixed-size array are null, so the first null ends the
                    // list.
                    if (calibration_results.Combinations[c] == null)
                        break;

                    result2 = new AutoCalibrationResults();
                    AutomaticCalibrationProcess.Coeff_Polynome(out result2.Coefficients, out result2.RaiesDetExploiteesPix, out result2.RaiesDetExploiteesLam,
                                                               out result2.Deltas, out result2.RMS, out result2.NbRaiesExploitees, calibration_results.Combinations[c].Lines,
                                                               condition_num_calibX_poly_degree, calibration_parameters.LinesCorrelationParameters.FilterPoorLines);

                    calibration_results.AllCombinationResult.Add(calibration_results.Combinations[c], result2);

                    // The final choice is the lowest refit RMS, which can differ from the
                    // combination with the lowest residu_total picked during identification.
                    if (double.IsNaN(calibration_results.RMS) || result2.RMS < calibration_results.RMS)
                    {
                        calibration_results.Combination = calibration_results.Combinations[c];

                        calibration_results.RMS = result2.RMS;

                        calibration_results.Coefficients = result2.Coefficients;
                        calibration_results.RaiesDetExploiteesPix = result2.RaiesDetExploiteesPix;
                        calibration_results.RaiesDetExploiteesLam = result2.RaiesDetExploiteesLam;
                        calibration_results.Deltas = result2.Deltas;
                        calibration_results.NbRaiesExploitees = result2.NbRaiesExploitees;

                    }



                }
                return resultat;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Stops the timer on every exit path, including the early returns inside try.
                watch.Stop();
            }
        }


        /// <summary>
        /// source_lines are detected pixel positions and searched_lines are reference wavelengths,
        /// both ascending. For each first index i and last index k, the middle master's pixel is
        /// predicted by linear proportion between t1 and t3, and every detected line near that
        /// prediction is tried as j. Successful triplets are offered to combinations and to
        /// best_combinaison. A true result only means the inputs passed the checks, not that any
        /// triplet scored.
        /// </summary>
        public static bool LinesIdentification2(int triplet_first_max_pixel, int triplet_last_min_pixel,
                                        double[] source_lines,
                                        double[] searched_lines,
                                        double line_identification_max_delta,
                                        int minimal_number_of_identified_lines,
                                        int number_of_best_combination_kept,
                                        RallazoLogger tracer,
                                        out LinesCombinationData best_combinaison,
                                        out LinesCombinationData[] combinations)
        {
            best_combinaison = new LinesCombinationData();
            combinations = new LinesCombinationData[number_of_best_combination_kept];

            // master lines: first, last and the one closest to the middle
            if (!FindMasterLines(searched_lines, out best_combinaison.TripletMaitreLambda))
            {
                RallazoLogger.LogError("Calibration: not enough reference lines");
                return false;
            }

            RallazoLogger.LogInfo(RallazoStrings.CalibX_MasterLinesUsed + best_combinaison.TripletMaitreLambda[0].ToString(".###") + " " + best_combinaison.TripletMaitreLambda[1].ToString(".###") + " " + best_combinaison.TripletMaitreLambda[2].ToString(".###")
                              , LogLevel.Expert);

            // Gives where the middle master sits along the master span; masters 4000, 5000 and
            // 7000 give 3000 / 1000 = 3.
            double ratio = (best_combinaison.TripletMaitreLambda[2] - best_combinaison.TripletMaitreLambda[0]) / (best_combinaison.TripletMaitreLambda[1] - best_combinaison.TripletMaitreLambda[0]);


            int NbLignesRef = searched_lines.Length;
            if (NbLignesRef < minimal_number_of_identified_lines)
            {
                tracer.Error("Not enough reference lines", LogLevel.Basic);
                return false;
            }

            // FindMasterLines already required three references, so with this check there are at
            // least three detected pixels and the index Length - 3 below is valid.
            if (source_lines.Length < NbLignesRef)
            {
                tracer.Error(string.Format("Cannot find all target lines: source lines count ({0}) < researched lines count ({1})", source_lines.Length, NbLignesRef), LogLevel.Basic);
                return false;
            }

            // By default i only takes lines below the floor of the third-to-last detected pixel,
            // and last_idx_triplet_first ends on the last such line. Example: pixels 50, 120, 300,
            // 410, 600 give a limit of 300 and i in 0..1.
            if (triplet_first_max_pixel < 0)
                triplet_first_max_pixel = (int)(Math.Floor(source_lines[source_lines.Length - 3]));
            int last_idx_triplet_first = 0;
            while (source_lines[last_idx_triplet_first] < triplet_first_max_pixel)
                last_idx_triplet_first++;
            last_idx_triplet_first--;               // because the loop exits when found the first one greater => go down by 1



            // By default k starts at the first line above the ceiling of the third detected pixel:
            // with the same pixels the limit is 300 and k starts at index 3. The loop below also
            // keeps k at least i + 2.
            if (triplet_last_min_pixel < 0)
                triplet_last_min_pixel = (int)(Math.Ceiling(source_lines[2]));
            int reverse_idx_second = source_lines.Length - 1;
            while (source_lines[reverse_idx_second] > triplet_last_min_pixel)
                reverse_idx_second--;
            reverse_idx_second++;                  // because the loop exits when found the first one lower => go up by 1


            for (int i = 0; i <= last_idx_triplet_first; i++)
            {
                for (int k = Math.Max(i + 2, reverse_idx_second); k < source_lines.Length; k++)
                {
                    double t1 = source_lines[i];
                    double t3 = source_lines[k];
                    // Example: t1 100 and t3 700 with ratio 3 predict 300, and the one-fifth span
                    // gives a window of ±120, so 180 to 420.
                    double mid_target = (t3 - t1) / ratio + t1;
                    double raie_recherche_min = (t3 - t1) / 5;

                    double lower_pix = mid_target - raie_recherche_min;
                    double upper_pix = mid_target + raie_recherche_min;

                    int lower_idx = i;
                    while (source_lines[lower_idx] < lower_pix) lower_idx++;
                    // Steps back one so the last line below the window is also tried as j.
                    if (lower_idx > 0) lower_idx--;

                    int upper_idx = lower_idx;
                    // Stops at the first line at or past the upper bound, never beyond k.
                    while (source_lines[upper_idx] < upper_pix && upper_idx < k)
                        upper_idx++;

                    for (int j = lower_idx; j <= upper_idx; j++)
                    {
                        // The one triplet named by RequestedCombination is scored on all lines and
                        // stored there whether or not it succeeds.
                        bool force_all_lines_check = AutomaticCalibrationProcess.RequestedCombination.IsRequestedTriplet(i, j, k);

                        LinesCombinationData data_courante;
                        if (LinesCombinationData.Create(searched_lines, i, j, k, source_lines, best_combinaison.TripletMaitreLambda, line_identification_max_delta, force_all_lines_check, out data_courante))
                        {
                            if (force_all_lines_check)
                                AutomaticCalibrationProcess.RequestedCombination.RequestedCombination = data_courante;

                            AutomaticCalibrationProcess.InsertCombination(data_courante, combinations);
                            // Only successful triplets reach here; best_combinaison keeps the
                            // smallest residu_total seen.
                            best_combinaison.BestOf(data_courante);
                        }
                        else if (force_all_lines_check)
                            AutomaticCalibrationProcess.RequestedCombination.RequestedCombination = data_courante;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Takes the first and last wavelengths, then walks from the start while the distance to
        /// their midpoint keeps shrinking and keeps the last line before it grows; this relies on
        /// ascending input. Example: 4000, 4500, 5200, 6000, 7000 have midpoint 5500 and distances
        /// 1500, 1000, 300, 500, so 5200 is chosen.
        /// </summary>
        static bool FindMasterLines(double[] lines, out double[] master_lines)
        {
            master_lines = new double[3];
            if (lines.Length < 3)
                return false;

            master_lines[0] = lines.First();
            master_lines[2] = lines.Last();

            double mid = (master_lines[0] + master_lines[2]) / 2.0;

            double mindif = Double.MaxValue;
            int mid_master_line_idx = 0;

            for (; mid_master_line_idx < lines.Length; mid_master_line_idx++)
            {
                double dif = Math.Abs(lines[mid_master_line_idx] - mid);
                if (mindif > dif)
                    mindif = dif;
                else
                    break;
            }

            master_lines[1] = lines[mid_master_line_idx - 1];

            return true;
        }



    }
}
