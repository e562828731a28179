using System;
using System.Collections.Generic;

namespace MilaVio.Common.Tools.Isis
{
    /// <summary>
    /// ISIS algorithms for echelle (eShel) images: order tracing, slant correction, optimal
    /// extraction of a straightened order, blaze smoothing and merging of orders.
    /// </summary>
    public class IsisEshel
    {
        /// <summary>
        /// Row centroid of column x (0-based) between rows y1 and y2 (0-based, inclusive), after
        /// removing the window's minimum. False when the window is outside the image or empty.
        /// </summary>
        public static bool calc_cdg_y2(int[] data, int width, int height, int x, int y1, int y2, out double c)
        {
            c = 0;
            if (x < 0 || x >= width) return false;
            if (y2 < y1) { int t = y1; y1 = y2; y2 = t; }
            y1 = Math.Max(y1, 0); y2 = Math.Min(y2, height - 1);
            if (y2 < y1) return false;
            int min = int.MaxValue;
            for (int y = y1; y <= y2; y++) min = Math.Min(min, data[y * width + x]);
            double sum = 0, sumy = 0;
            for (int y = y1; y <= y2; y++)
            {
                double v = data[y * width + x] - min;
                sum += v; sumy += v * y;
            }
            if (sum <= 0) return false;
            c = sumy / sum;
            return true;
        }

        /// <summary>
        /// Moves row `line` (0-based) of the image by a fractional number of columns:
        /// new(x) = old(x - shift). order 1 interpolates linearly, any other order cubically.
        /// </summary>
        public static void translate_line_eshel(double[] data, int width, int height, int line, double shift, int order)
        {
            if (line < 0 || line >= height) return;
            double[] row = new double[width];
            Array.Copy(data, line * width, row, 0, width);
            double[] res = RallazoIsisProcessing.Shift(row, shift, order);
            Array.Copy(res, 0, data, line * width, width);
        }

        /// <summary>
        /// Optimal extraction of a straightened order: rows y1..y2 and columns xmin..xmax
        /// (1-based, inclusive). result[0, i] receives the column, result[1, i] the flux.
        /// </summary>
        public static bool l_opt(int[] img, int width, int height, int y1, int y2, int xmin, int xmax, double[,] result)
        {
            if (xmin < 1 || xmax > width || xmax < xmin) return false;
            double[] data = new double[img.Length];
            for (int i = 0; i < img.Length; i++) data[i] = img[i];
            double[] flux;
            string message;
            if (!RallazoIsisProcessing.OptimalExtraction(data, width, height, y1, y2, xmin, xmax, null, 0, out flux, out message))
                return false;
            int n = Math.Min(flux.Length, result.GetLength(1));
            for (int i = 0; i < n; i++)
            {
                result[0, i] = xmin + i;
                result[1, i] = flux[i];
            }
            return true;
        }

        /// <summary>Smooths the spectrum in place with a Gaussian of the given sigma (pixels).</summary>
        public static bool spectre_gauss(double[] data, double sigma)
        {
            if (data == null || data.Length == 0) return false;
            MathUtil.smtGauss(data, sigma);
            return true;
        }

        /// <summary>
        /// Joins the spectrum (x, y) with the next order (xf, yf), both with ascending wavelengths.
        /// In the overlap the output keeps the grid of (x, y); with weighted, it fades linearly
        /// from the first to the second order across the overlap, otherwise it switches order at
        /// the middle of the overlap. The points of the second order beyond the first are
        /// appended (or prepended when the second order lies below). False when either spectrum
        /// is empty or one lies inside the other.
        /// </summary>
        public static bool merge_spectre(double[] x, double[] y, double[] xf, double[] yf, bool weighted, out double[] xRes, out double[] yRes, int order)
        {
            xRes = x; yRes = y;
            if (x == null || y == null || xf == null || yf == null || x.Length < 2 || xf.Length < 2)
                return false;
            bool secondAbove = xf[xf.Length - 1] > x[x.Length - 1];
            double[] lowX = secondAbove ? x : xf, lowY = secondAbove ? y : yf;
            double[] highX = secondAbove ? xf : x, highY = secondAbove ? yf : y;
            if (highX[0] < lowX[0]) return false;

            double start = highX[0], end = lowX[lowX.Length - 1];
            var outX = new List<double>(lowX.Length + highX.Length);
            var outY = new List<double>(lowX.Length + highX.Length);
            double[] highOnLow;
            RallazoIsisProcessing.SameBase(lowX, highY, highX, out highOnLow, false);
            for (int i = 0; i < lowX.Length; i++)
            {
                double v = lowY[i];
                if (lowX[i] >= start && highOnLow[i] != RallazoIsisProcessing.NoData)
                {
                    double t = end > start ? (lowX[i] - start) / (end - start) : 1.0;
                    double wHigh = weighted ? t : (t >= 0.5 ? 1.0 : 0.0);
                    v = (1 - wHigh) * lowY[i] + wHigh * highOnLow[i];
                }
                outX.Add(lowX[i]); outY.Add(v);
            }
            for (int i = 0; i < highX.Length; i++)
            {
                if (highX[i] <= end) continue;
                outX.Add(highX[i]); outY.Add(highY[i]);
            }
            xRes = outX.ToArray();
            yRes = outY.ToArray();
            return true;
        }
    }
}
