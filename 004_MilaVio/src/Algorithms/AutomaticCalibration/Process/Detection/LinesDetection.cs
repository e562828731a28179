/*
 * Finds spectral lines in a sampled spectrum and reports their pixel positions.
 * DetectLines_RelativeThreshold picks the emission or absorption path: a scan first splits the
 * spectrum into peak or dip segments running from one turning point to the next. It then narrows
 * each segment that is high enough to the part beyond a level one third of the way from its
 * extreme to its edge. The centre step then gives each narrowed segment a weighted barycenter and
 * a mean intensity. The barycenters of the strongest lines_kept lines are returned in ascending
 * pixel order, and DetectedLine carries each segment through these steps while its comparison
 * drives the ranking.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MilaVio.Algorithms.AutomaticCalibration.Process.Detection;

namespace MilaVio.Algorithms.AutomaticCalibration.Process.Detection
{
    /// <summary>
    /// Record to contain line segmentation
    /// </summary>
    public class DetectedLine : IEquatable<DetectedLine>, IComparable<DetectedLine>
    {
        /// <summary>
        /// Indexes into the spectrum, with StartPixel &lt; EndPixel for every line the scans
        /// return; Barycenter and Intensity stay zero until a FindLinesCenter method fills them.
        /// </summary>
        public int StartPixel { get; set; }
        public int MaxPixel { get; set; }
        public int EndPixel { get; set; }
        /// <summary>
        /// Integer span, one less than the pixel count: a line over pixels 10..14 has Width 4.
        /// </summary>
        public double Width { get => EndPixel - StartPixel; }
        public double Intensity { get; set; }
        public double Barycenter { get; set; }

        /// <summary>
        /// Selects the CompareTo mode; every line built in this file leaves it false, so List.Sort
        /// ranks by intensity.
        /// </summary>
        public bool SortByMaxPixel = false;



        public override string ToString()
        {
            return $"S:{StartPixel.ToString("0.##")} E:{EndPixel.ToString("0.##")} Bary:{Barycenter} I:{Intensity}";
        }

        /// <summary>
        /// With SortByMaxPixel false the order is descending Intensity, strongest first; with it
        /// true the order is ascending Barycenter, not MaxPixel. Any instance compares greater than
        /// null.
        /// </summary>
        public int CompareTo(DetectedLine other)
        {
            if (other == null) return 1;

            if (!this.SortByMaxPixel)
            {
                if (this.Intensity == other.Intensity)
                    return 0;
                else if (Intensity < other.Intensity)
                    return 1;
                else
                    return -1;
            }

            if (Barycenter == other.Barycenter)
                return 0;
            else if (Barycenter < other.Barycenter)
                return -1;
            else
                return 1;
        }

        /// <summary>
        /// Equality rests on Intensity alone, matching the zero CompareTo returns in its default
        /// mode; positions play no part.
        /// </summary>
        public bool Equals(DetectedLine other)
        {
            return Intensity == other.Intensity;
        }
    }


    public class LinesDetection
    {
        /// <summary>
        /// Méthode 3 : détection des raies avec le seuil relatif
        /// </summary>
        public static bool DetectLines_RelativeThreshold(double[] spectrum
                                                         , bool emitivity_emission
                                                         , int min_line_size_pix
                                                         , double line_height_threshold
                                                         , int lines_kept
                                                         , out double[] detected_lines_pix
                                                         , out List<DetectedLine> lst_lines
                                                         , out string error_message)
        {
            // Stays empty when the scan fails, so callers never get a partial pixel array.
            detected_lines_pix = new double[0];

            bool result1;
            if (emitivity_emission)
                result1 = ScanLines(spectrum, min_line_size_pix, line_height_threshold, out lst_lines, out error_message);
            else
                result1 = ScanLines_Absorbtion(spectrum, min_line_size_pix, line_height_threshold, out lst_lines, out error_message);

            if (!result1)
                return false;

            if (emitivity_emission)
                FindLinesCenter(spectrum, lst_lines);
            else
                FindLinesCenter_Absorption(spectrum, lst_lines);

            // New DetectedLine objects sort by intensity, so the strongest lines come first before
            // the cut to lines_kept.
            lst_lines.Sort();


            int size = Math.Min(lst_lines.Count, lines_kept);

            List<double> raies_detectees_pix_list = new List<double>(size);

            for (int i = 0; i < size; i++)
            {
                raies_detectees_pix_list.Add(lst_lines[i].Barycenter);
            }

            // Example: intensities 5, 9 and 2 at barycenters 100, 40 and 300 with lines_kept 2
            // keep 40 and 100, and this sort returns them by position as [40, 100].
            raies_detectees_pix_list.Sort();
            detected_lines_pix = raies_detectees_pix_list.ToArray();

            return true;
        }

        /// <summary>
        /// Over StartPixel..EndPixel inclusive, Barycenter is the value-weighted mean pixel and
        /// Intensity is the value sum divided by Width, not by the pixel count. Example: values 1,
        /// 3, 1 at pixels 10..12 give (10 + 33 + 12) / 5 = 11 and 5 / 2 = 2.5. The scans return
        /// only lines with EndPixel &gt; StartPixel, so the divisor is at least 1.
        /// </summary>
        private static void FindLinesCenter(double[] spectrum, List<DetectedLine> lst_lines)
        {

            for (int i = 0; i < lst_lines.Count; i++)
            {
                double centre = 0;
                lst_lines[i].Intensity = 0;

                for (int j = lst_lines[i].StartPixel; j <= lst_lines[i].EndPixel; j++)
                {
                    centre += j * spectrum[j];
                    lst_lines[i].Intensity += spectrum[j];
                }
                lst_lines[i].Barycenter = centre / lst_lines[i].Intensity;
                lst_lines[i].Intensity /= Math.Abs(lst_lines[i].StartPixel - lst_lines[i].EndPixel);
            }
        }


        /// <summary>
        /// Same as FindLinesCenter, but each pixel is weighted by vmax minus its value, with vmax
        /// the highest value over StartPixel..EndPixel.
        /// </summary>
        private static void FindLinesCenter_Absorption(double[] spectrum, List<DetectedLine> lst_lines)
        {

            for (int i = 0; i < lst_lines.Count; i++)
            {
                double centre = 0;
                lst_lines[i].Intensity = 0;

                // vmax is taken over the same inclusive range. Example: values 5, 1, 5 at pixels
                // 20..22 give weights 0, 4, 0, Barycenter 21 and Intensity 4 / 2 = 2. A flat
                // segment has zero total weight and yields a NaN barycenter.
                double vmax = spectrum.Skip(lst_lines[i].StartPixel).Take(lst_lines[i].EndPixel - lst_lines[i].StartPixel + 1).Max();

                for (int j = lst_lines[i].StartPixel; j <= lst_lines[i].EndPixel; j++)
                {
                    centre += j * (vmax - spectrum[j]);
                    lst_lines[i].Intensity += vmax - spectrum[j];
                }
                lst_lines[i].Barycenter = centre / lst_lines[i].Intensity;
                lst_lines[i].Intensity /= Math.Abs(lst_lines[i].StartPixel - lst_lines[i].EndPixel);
            }
        }

        /// <summary>
        /// The first pass is a small state machine. A rise after a fall closes the open segment at
        /// the valley pixel i - 1, and a rise with no open segment starts one there. The first fall
        /// after a rise records the peak in MaxPixel, and equal neighbours change nothing. Example:
        /// 0, 2, 5, 3, 1, 4 gives start 0, peak 2 and end 4 at i = 5, so Width is 4.
        /// </summary>
        private static bool ScanLines(double[] spectrum, int min_line_size_pix, double line_height_threshold, out List<DetectedLine> fine_lines, out string error_message)
        {
            bool return_result = true;

            error_message = "";
            List<DetectedLine> lst_roughly_detected_lines = new List<DetectedLine>();

            int i = 0;
            bool find_a_rising = false;
            bool find_a_falling = false;

            DetectedLine current_line = new DetectedLine();

            int line_min_in_pixels = min_line_size_pix;

            // segmentation des lignes
            for (i = 1; i < spectrum.Length; i++)
            {
                if (spectrum[i] > spectrum[i - 1])
                {
                    if (find_a_falling)
                    {
                        if (find_a_rising)
                        {
                            current_line.EndPixel = i - 1;
                            find_a_rising = false;

                            if (current_line.MaxPixel >= current_line.StartPixel
                                && current_line.MaxPixel <= current_line.EndPixel
                                && current_line.Width >= line_min_in_pixels)
                            {
                                lst_roughly_detected_lines.Add(current_line);
                                // A fresh object is made only after acceptance; a rejected
                                // segment's object is reused and its fields are overwritten by the
                                // next segment.
                                current_line = new DetectedLine();
                            }
                        }
                        // Reset even when no segment was open, as happens when the spectrum starts
                        // by falling; the next start is then that first valley.
                        find_a_falling = false;
                    }
                    if (!find_a_rising)
                    {
                        current_line.StartPixel = i - 1;
                        find_a_rising = true;
                    }
                }
                else if (spectrum[i] < spectrum[i - 1])     // Probleme lorsque égalité
                {
                    if (!find_a_falling)
                    {
                        current_line.MaxPixel = i - 1;
                        find_a_falling = true;
                    }
                }
            }

            // When the spectrum ends after a peak, the segment is closed at the last pixel. Only
            // its width is checked here.
            if (find_a_rising && find_a_falling)
            {
                if (spectrum.Length - 1 - current_line.StartPixel >= min_line_size_pix)
                {
                    current_line.EndPixel = spectrum.Length - 1;
                    lst_roughly_detected_lines.Add(current_line);
                }
            }


            fine_lines = new List<DetectedLine>(lst_roughly_detected_lines.Count);

            // deuxième passage pour affiner les raies con arrête sur la demie largeur
            foreach (var line in lst_roughly_detected_lines)
            {
                try
                {
                    // Drops segments whose peak rises less than line_height_threshold above the
                    // lower of its two edge values.
                    if (Math.Abs(Math.Min(spectrum[line.StartPixel], spectrum[line.EndPixel]) - spectrum[line.MaxPixel]) < line_height_threshold)
                        continue;

                    double max_line_half_width = Math.Max(spectrum[line.StartPixel], spectrum[line.EndPixel]);
                    double ystart = spectrum[line.MaxPixel];
                    // The level lies one third of the way down from the peak to the higher edge.
                    // Example: edges 1 and 4 with peak 10 give 10 - (10 - 4) / 3 = 8.
                    max_line_half_width = ystart - (ystart - max_line_half_width) / 3.0;

                    DetectedLine current_fine_line = new DetectedLine();
                    current_fine_line.StartPixel = line.StartPixel;

                    // Moves the start to the first pixel at or above the level, then steps back
                    // one so the line begins on the last pixel below it; the break keeps the index
                    // from passing the array end.
                    while (spectrum[current_fine_line.StartPixel] < max_line_half_width)
                    {
                        current_fine_line.StartPixel++;
                        if (current_fine_line.StartPixel == spectrum.Length) break;
                    }
                    if (current_fine_line.StartPixel > 0)
                        current_fine_line.StartPixel--;

                    // The end advances to the first pixel at or below the level and stops at the
                    // last index; if the start ran off the end, the clamp below leaves End <=
                    // Start and the segment is skipped.
                    current_fine_line.EndPixel = current_fine_line.StartPixel + 1;
                    while (current_fine_line.EndPixel < spectrum.Length - 1 && spectrum[current_fine_line.EndPixel] > max_line_half_width)
                        current_fine_line.EndPixel++;

                    if (current_fine_line.EndPixel >= spectrum.Length)
                        current_fine_line.EndPixel = spectrum.Length - 1;

                    if (current_fine_line.EndPixel <= current_fine_line.StartPixel)
                        continue;

                    // Only positions are kept; intensity and barycenter are computed later from
                    // the spectrum.
                    current_fine_line.MaxPixel = line.MaxPixel;
                    fine_lines.Add(current_fine_line);
                }
                catch
                {
                    // An exception on one segment marks the whole scan as failed, but the
                    // remaining segments are still refined.
                    error_message = "Error CalibX_auto";
                    return_result = false;
                }
            }
            return return_result;
        }


        /// <summary>
        /// Mirror of ScanLines for dips: the comparisons are inverted, so a segment runs from one
        /// local maximum across a minimum, held in MaxPixel, to the next local maximum, and the
        /// same width and position checks apply.
        /// </summary>
        private static bool ScanLines_Absorbtion(double[] spectrum, int min_line_size_pix, double line_height_threshold, out List<DetectedLine> fine_lines, out string error_message)
        {
            bool return_result = true;

            error_message = "";
            List<DetectedLine> lst_roughly_detected_lines = new List<DetectedLine>();

            int i = 0;
            bool find_a_rising = false;
            bool find_a_falling = false;

            DetectedLine current_line = new DetectedLine();

            int line_min_in_pixels = min_line_size_pix;

            // segmentation des lignes
            for (i = 1; i < spectrum.Length; i++)
            {
                if (spectrum[i] < spectrum[i - 1])
                {
                    if (find_a_falling)
                    {
                        if (find_a_rising)
                        {
                            current_line.EndPixel = i - 1;
                            find_a_rising = false;

                            if (current_line.MaxPixel >= current_line.StartPixel
                                && current_line.MaxPixel <= current_line.EndPixel
                                && current_line.Width >= line_min_in_pixels)
                            {
                                lst_roughly_detected_lines.Add(current_line);
                                current_line = new DetectedLine();
                            }
                        }
                        find_a_falling = false;
                    }
                    if (!find_a_rising)
                    {
                        current_line.StartPixel = i - 1;
                        find_a_rising = true;
                    }
                }
                else if (spectrum[i] > spectrum[i - 1])     // Probleme lorsque égalité
                {
                    if (!find_a_falling)
                    {
                        current_line.MaxPixel = i - 1;
                        find_a_falling = true;
                    }
                }
            }

            if (find_a_rising && find_a_falling)
            {
                if (spectrum.Length - 1 - current_line.StartPixel >= min_line_size_pix)
                {
                    current_line.EndPixel = spectrum.Length - 1;
                    lst_roughly_detected_lines.Add(current_line);
                }
            }


            fine_lines = new List<DetectedLine>(lst_roughly_detected_lines.Count);

            // deuxième passage pour affiner les raies con arrête sur la demie largeur
            foreach (var line in lst_roughly_detected_lines)
            {
                try
                {
                    // As in ScanLines: the dip must lie at least line_height_threshold below the
                    // lower edge.
                    if (Math.Abs(Math.Min(spectrum[line.StartPixel], spectrum[line.EndPixel]) - spectrum[line.MaxPixel]) < line_height_threshold)
                        continue;


                    double min_line_vbase = Math.Min(spectrum[line.StartPixel], spectrum[line.EndPixel]);
                    double ystart = spectrum[line.MaxPixel];
                    // The level lies one third of the way up from the dip toward the lower edge.
                    // Example: edges 9 and 6 with dip 0 give 0 + (6 - 0) / 3 = 2; the start
                    // becomes the last pixel above 2 and the end the first pixel at or above 2.
                    min_line_vbase = ystart + (min_line_vbase - ystart) / 3.0; ;


                    DetectedLine current_fine_line = new DetectedLine();
                    current_fine_line.StartPixel = line.StartPixel;

                    while (spectrum[current_fine_line.StartPixel] > min_line_vbase)
                    {
                        current_fine_line.StartPixel++;
                        if (current_fine_line.StartPixel == spectrum.Length) break;
                    }
                    if (current_fine_line.StartPixel > 0)
                        current_fine_line.StartPixel--;

                    current_fine_line.EndPixel = current_fine_line.StartPixel + 1;
                    while (current_fine_line.EndPixel < spectrum.Length - 1 && spectrum[current_fine_line.EndPixel] < min_line_vbase)
                        current_fine_line.EndPixel++;

                    if (current_fine_line.EndPixel >= spectrum.Length)
                        current_fine_line.EndPixel = spectrum.Length - 1;

                    if (current_fine_line.EndPixel <= current_fine_line.StartPixel)
                        continue;

                    current_fine_line.MaxPixel = line.MaxPixel;
                    fine_lines.Add(current_fine_line);
                }
                catch
                {
                    error_message = "Error CalibX_auto absorption";
                    return_result = false;
                }
            }
            return return_result;
        }
    }
}
