using System;
using System.Collections.Generic;
using System.Linq;
using MilaVio.Common.Units;
using MilaVio.Img;

namespace MilaVio.Common.Tools.AuDela
{
    /// <summary>
    /// Image utilities of the tt series used for registration: global and background statistics,
    /// display cuts, contrast, star detection, matching of two star lists by a translation, and
    /// resampling of an image through a transform. Pixels are read at x + Width * y.
    /// </summary>
    public class tt_util2
    {
        private const double FWHM_PER_SIGMA = 2.3548200450309493;

        private static double Pixel(RallazoImageAcq p_img, int x, int y)
        {
            return p_img.DATA[x + p_img.Width * y];
        }

        /// <summary>
        /// Mean, standard deviation, extremes and count of pixels at or above p_saturation.
        /// </summary>
        public static void tt_util_statima(RallazoImageAcq p_in, double p_saturation, out tt.tt_ima_series_stat p_stats)
        {
            p_stats = new tt.tt_ima_series_stat();
            int[] data = p_in.DATA;
            if (data.Length == 0)
                return;

            double sum = 0.0, sum2 = 0.0;
            double mini = double.MaxValue, maxi = double.MinValue;
            int saturated = 0;
            foreach (int value in data)
            {
                sum += value;
                sum2 += (double)value * value;
                if (value < mini) mini = value;
                if (value > maxi) maxi = value;
                if (value >= p_saturation) saturated++;
            }
            p_stats.mean = sum / data.Length;
            p_stats.sigma = Math.Sqrt(Math.Max(0.0, sum2 / data.Length - p_stats.mean * p_stats.mean));
            p_stats.mini = mini;
            p_stats.maxi = maxi;
            p_stats.nbpixsat = saturated;
        }

        /// <summary>
        /// Sky background: mean and standard deviation of the pixels left after clipping, three
        /// times, those farther than 3 sigma from the mean (stars and hot pixels).
        /// </summary>
        public static void tt_util_bgk(RallazoImageAcq p_in, tt.tt_ima_series_stat p_stats)
        {
            int[] data = p_in.DATA;
            double mean = p_stats.mean, sigma = p_stats.sigma;
            for (int pass = 0; pass < 3 && data.Length > 0; pass++)
            {
                double low = mean - 3.0 * sigma, high = mean + 3.0 * sigma;
                double sum = 0.0, sum2 = 0.0;
                long count = 0;
                foreach (int value in data)
                {
                    if (value < low || value > high)
                        continue;
                    sum += value;
                    sum2 += (double)value * value;
                    count++;
                }
                if (count == 0)
                    break;
                mean = sum / count;
                sigma = Math.Sqrt(Math.Max(0.0, sum2 / count - mean * mean));
            }
            p_stats.bgmean = mean;
            p_stats.bgsigma = sigma;
        }

        /// <summary>
        /// Display cuts from the background: low at background - 3 sigma, high at background + 10
        /// sigma, both kept within the image extremes. p_store also writes them in the stats.
        /// </summary>
        public static void tt_util_cuts(RallazoImageAcq p_in, tt.tt_ima_series_stat p_stats, out double p_hicut, out double p_locut, bool p_store)
        {
            p_locut = Math.Max(p_stats.mini, p_stats.bgmean - 3.0 * p_stats.bgsigma);
            p_hicut = Math.Min(p_stats.maxi, p_stats.bgmean + 10.0 * p_stats.bgsigma);
            if (p_hicut <= p_locut)
                p_hicut = p_locut + 1.0;
            if (p_store)
            {
                p_stats.locut = p_locut;
                p_stats.hicut = p_hicut;
            }
        }

        /// <summary>
        /// Contrast: mean absolute difference between horizontally neighbouring pixels.
        /// </summary>
        public static void tt_util_contrast(RallazoImageAcq p_in, out double p_contrast)
        {
            p_contrast = 0.0;
            if (p_in.Width < 2 || p_in.Height < 1)
                return;
            double sum = 0.0;
            for (int y = 0; y < p_in.Height; y++)
                for (int x = 1; x < p_in.Width; x++)
                    sum += Math.Abs(Pixel(p_in, x, y) - Pixel(p_in, x - 1, y));
            p_contrast = sum / ((double)(p_in.Width - 1) * p_in.Height);
        }

        /// <summary>
        /// Finds the stars: local maxima brighter than background + sigma_detec * sigma_bruit,
        /// outside a border of bordure_pct percent of each side. Each star gets its flux-weighted
        /// centre, flux above background and width (FWHM) from its second moments in a 7x7 box.
        /// p_centroid false keeps the maximum pixel as position. Saturated stars (maximum at or
        /// above the image maximum capacity) are marked TT_SATURATED. False when the image is too
        /// small to search.
        /// </summary>
        public static bool tt_util_listpixima(RallazoImageAcq p_in, bool p_centroid, tt.tt_ima_series_stat p_stats, tt.tt_imgobjparams p_params, bool p_keepPixels,
            out tt.TT_TBL_OBJELIST p_objList, out tt.TT_TBL_PIXELIST p_pixelList, out tt.tt_imgobjstats p_objStats)
        {
            p_objList = new tt.TT_TBL_OBJELIST { objet = new tt.nttObjetTableData[0] };
            p_pixelList = new tt.TT_TBL_PIXELIST { pixel = new tt.TT_TBL_PIXEL[0] };
            p_objStats = new tt.tt_imgobjstats();

            const int half = 3;
            int w = p_in.Width, h = p_in.Height;
            int borderX = Math.Max(half, w * p_params.bordure_pct / 100);
            int borderY = Math.Max(half, h * p_params.bordure_pct / 100);
            if (w <= 2 * borderX || h <= 2 * borderY)
                return false;

            double threshold = p_stats.bgmean + p_params.sigma_detec * p_params.sigma_bruit;
            double saturation = p_in.MaxPixelAduCapacity > 0 ? p_in.MaxPixelAduCapacity : double.MaxValue;
            List<tt.nttObjetTableData> stars = new List<tt.nttObjetTableData>();
            List<tt.TT_TBL_PIXEL> pixels = new List<tt.TT_TBL_PIXEL>();

            for (int y = borderY; y < h - borderY; y++)
            {
                for (int x = borderX; x < w - borderX; x++)
                {
                    double value = Pixel(p_in, x, y);
                    if (value <= threshold || !IsLocalMaximum(p_in, x, y, value))
                        continue;

                    double flux = 0.0, sx = 0.0, sy = 0.0;
                    for (int j = -half; j <= half; j++)
                        for (int i = -half; i <= half; i++)
                        {
                            double v = Pixel(p_in, x + i, y + j) - p_stats.bgmean;
                            if (v <= 0) continue;
                            flux += v; sx += v * i; sy += v * j;
                        }
                    if (flux <= 0)
                        continue;
                    double cx = sx / flux, cy = sy / flux;
                    double vx = 0.0, vy = 0.0;
                    for (int j = -half; j <= half; j++)
                        for (int i = -half; i <= half; i++)
                        {
                            double v = Pixel(p_in, x + i, y + j) - p_stats.bgmean;
                            if (v <= 0) continue;
                            vx += v * (i - cx) * (i - cx);
                            vy += v * (j - cy) * (j - cy);
                        }

                    tt.EttIDent ident = value >= saturation ? tt.EttIDent.TT_SATURATED : tt.EttIDent.TT_STAR;
                    stars.Add(new tt.nttObjetTableData
                    {
                        x = p_centroid ? x + cx : x,
                        y = p_centroid ? y + cy : y,
                        ident = ident,
                        flux = flux,
                        background = p_stats.bgmean,
                        intensity = value - p_stats.bgmean,
                        fwhmx = FWHM_PER_SIGMA * Math.Sqrt(vx / flux),
                        fwhmy = FWHM_PER_SIGMA * Math.Sqrt(vy / flux),
                        ab = 1.0,
                    });
                    if (p_keepPixels)
                        pixels.Add(new tt.TT_TBL_PIXEL { x = x, y = y, ident = ident });
                }
            }

            p_objList.objet = stars.ToArray();
            p_objList.nrows = stars.Count;
            p_pixelList.pixel = pixels.ToArray();
            p_pixelList.tfields = 3;

            List<double> widths = stars.Where(s => s.ident == tt.EttIDent.TT_STAR).Select(s => (s.fwhmx + s.fwhmy) / 2.0).ToList();
            p_objStats.nbStars = stars.Count;
            if (widths.Count > 0)
            {
                double mean = widths.Average();
                p_objStats.fwhm = mean;
                p_objStats.fwhm_sigma = Math.Sqrt(widths.Select(v => (v - mean) * (v - mean)).Average());
            }
            p_objStats.sigma_bruit = p_params.sigma_bruit;
            p_objStats.sigma_detec = p_params.sigma_detec;
            p_objStats.bordure_pct = p_params.bordure_pct;
            return true;
        }

        private static bool IsLocalMaximum(RallazoImageAcq p_in, int x, int y, double value)
        {
            for (int j = -1; j <= 1; j++)
                for (int i = -1; i <= 1; i++)
                {
                    if (i == 0 && j == 0) continue;
                    double v = Pixel(p_in, x + i, y + j);
                    // ties go to the first pixel in reading order
                    if (v > value || (v == value && (j < 0 || (j == 0 && i < 0))))
                        return false;
                }
            return true;
        }

        /// <summary>
        /// The translation taking positions of p_obj2 (on p_img2) to those of p_obj1 (on
        /// p_img1): every pair of stars votes for its offset, the offset with most stars within 1
        /// pixel wins, and p_a is set to x1 = x2 + a[2], y1 = y2 + a[5] (a[0] = a[4] = 1) with the
        /// mean offset of those stars. p_matched gives their number; false when no star matches.
        /// </summary>
        public static bool tt_util_match_translate(RallazoImageAcq p_img1, RallazoImageAcq p_img2, tt.nttObjetTableData[] p_obj1, tt.nttObjetTableData[] p_obj2, out double[] p_a, out int p_matched)
        {
            p_a = new double[] { 1.0, 0.0, 0.0, 0.0, 1.0, 0.0 };
            p_matched = 0;
            if (p_obj1 == null || p_obj2 == null)
                return false;

            // the brightest stars carry the match; 100 of each bound the work
            var stars1 = p_obj1.Where(o => o.ident != tt.EttIDent.TT_SATURATED).OrderByDescending(o => o.flux).Take(100).ToArray();
            var stars2 = p_obj2.Where(o => o.ident != tt.EttIDent.TT_SATURATED).OrderByDescending(o => o.flux).Take(100).ToArray();
            if (stars1.Length == 0 || stars2.Length == 0)
                return false;

            const double tolerance = 1.0;
            double bestDx = 0.0, bestDy = 0.0;
            foreach (var s1 in stars1)
            {
                foreach (var s2 in stars2)
                {
                    double dx = s1.x - s2.x, dy = s1.y - s2.y;
                    int count = CountMatches(stars1, stars2, dx, dy, tolerance, out double meanDx, out double meanDy);
                    if (count > p_matched)
                    {
                        p_matched = count;
                        bestDx = meanDx;
                        bestDy = meanDy;
                    }
                }
            }
            if (p_matched == 0)
                return false;

            p_a[2] = bestDx;
            p_a[5] = bestDy;
            return true;
        }

        private static int CountMatches(tt.nttObjetTableData[] stars1, tt.nttObjetTableData[] stars2, double dx, double dy, double tolerance, out double meanDx, out double meanDy)
        {
            int count = 0;
            double sumDx = 0.0, sumDy = 0.0;
            foreach (var s2 in stars2)
            {
                double px = s2.x + dx, py = s2.y + dy;
                foreach (var s1 in stars1)
                {
                    if (Math.Abs(s1.x - px) <= tolerance && Math.Abs(s1.y - py) <= tolerance)
                    {
                        count++;
                        sumDx += s1.x - s2.x;
                        sumDy += s1.y - s2.y;
                        break;
                    }
                }
            }
            meanDx = count > 0 ? sumDx / count : dx;
            meanDy = count > 0 ? sumDy / count : dy;
            return count;
        }

        /// <summary>
        /// Resamples p_src into p_out (already sized): the output pixel (x, y) takes, by bilinear
        /// interpolation, the source value at (a0 x + a1 y + a2, a3 x + a4 y + a5), times
        /// p_normalize; outside the source it takes p_nullValue. p_crop, when given, loses the
        /// edges left without source pixels by the translation part.
        /// </summary>
        public static void tt_util_regima1(RallazoImageAcq p_src, RallazoImageAcq p_out, tt.TT_COEFA p_coefa, double p_nullValue, double p_normalize, RallazoAreaInt p_crop)
        {
            double[] a = p_coefa.a;
            for (int y = 0; y < p_out.Height; y++)
            {
                for (int x = 0; x < p_out.Width; x++)
                {
                    double sx = a[0] * x + a[1] * y + a[2];
                    double sy = a[3] * x + a[4] * y + a[5];
                    double value;
                    p_out.DATA[x + p_out.Width * y] = Interpolate(p_src, sx, sy, out value) ? (int)Math.Round(value * p_normalize) : (int)p_nullValue;
                }
            }

            if (p_crop != null)
            {
                lock (p_crop)
                {
                    if (a[2] > 0) p_crop.Right = Math.Min(p_crop.Right, p_src.Width - 1 - (int)Math.Ceiling(a[2])); else p_crop.Left = Math.Max(p_crop.Left, (int)Math.Ceiling(-a[2]));
                    if (a[5] > 0) p_crop.Top = Math.Min(p_crop.Top, p_src.Height - 1 - (int)Math.Ceiling(a[5])); else p_crop.Bottom = Math.Max(p_crop.Bottom, (int)Math.Ceiling(-a[5]));
                }
            }
        }

        /// <summary>
        /// Shifts the image content by (p_transX, p_transY) into p_out (already sized as p_src):
        /// p_out(x, y) = p_src(x - p_transX, y - p_transY), bilinear; 0 where no source pixel is.
        /// </summary>
        public static void tt_util_transima1(RallazoImageAcq p_src, ref RallazoImageAcq p_out, double p_transX, double p_transY)
        {
            for (int y = 0; y < p_out.Height; y++)
            {
                for (int x = 0; x < p_out.Width; x++)
                {
                    double value;
                    p_out.DATA[x + p_out.Width * y] = Interpolate(p_src, x - p_transX, y - p_transY, out value) ? (int)Math.Round(value) : 0;
                }
            }
        }

        private static bool Interpolate(RallazoImageAcq p_img, double x, double y, out double value)
        {
            value = 0.0;
            if (x < 0 || y < 0 || x > p_img.Width - 1 || y > p_img.Height - 1)
                return false;
            int x0 = Math.Min((int)x, p_img.Width - 1), y0 = Math.Min((int)y, p_img.Height - 1);
            int x1 = Math.Min(x0 + 1, p_img.Width - 1), y1 = Math.Min(y0 + 1, p_img.Height - 1);
            double fx = x - x0, fy = y - y0;
            value = (1 - fx) * (1 - fy) * Pixel(p_img, x0, y0) + fx * (1 - fy) * Pixel(p_img, x1, y0)
                  + (1 - fx) * fy * Pixel(p_img, x0, y1) + fx * fy * Pixel(p_img, x1, y1);
            return true;
        }
    }
}
