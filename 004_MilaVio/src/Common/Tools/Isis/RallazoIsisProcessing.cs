using System;
using System.Collections.Generic;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;
using MilaVio.Img;

namespace MilaVio.Common.Tools.Isis
{
    /// <summary>
    /// ISIS spectral algorithms on long-slit images: geometry (tilt, smile), sky background,
    /// optimal extraction, line position, resampling and division of spectra.
    /// Pixel coordinates passed to and returned by these methods are 1-based (FITS numbering),
    /// as in ISIS: pixel 1 is array index 0 (except where a method says otherwise).
    /// </summary>
    public class RallazoIsisProcessing
    {
        /// <summary>Value written where a resampled spectrum has no data.</summary>
        public const double NoData = -32000.0;

        #region median

        /// <summary>Sorts the values in place and returns the middle one (ra[n/2]).</summary>
        public static double hmedian(ref double[] ra)
        {
            if (ra == null || ra.Length == 0) return 0.0;
            Array.Sort(ra);
            return ra[ra.Length / 2];
        }

        public static int hmedian(ref int[] ra)
        {
            if (ra == null || ra.Length == 0) return 0;
            Array.Sort(ra);
            return ra[ra.Length / 2];
        }

        /// <summary>Median of the values; the caller's array is left unchanged.</summary>
        public static double hmedian(double[] values)
        {
            double[] copy = (values ?? new double[0]).Clone() as double[];
            return hmedian(ref copy);
        }

        #endregion

        #region geometry

        /// <summary>
        /// Tilt of a spectrum trace in the box (x0,y0)-(x1,y1): the row centroid of every column
        /// is fitted by a line y = a + s·x, and the correction angle atan(-s) is returned in
        /// degrees (the sign convention of the slant measure): moving column x by
        /// (x - Xc)·tan(angle) with translate_col straightens the trace.
        /// </summary>
        public static void l_ori(RallazoImageAcq p_img, int x0, int y0, int x1, int y1, out double angle)
        {
            angle = 0.0;
            var xs = new List<double>();
            var ys = new List<double>();
            var ws = new List<double>();
            Centroids(p_img, x0, y0, x1, y1, true, xs, ys, ws);
            if (xs.Count < 2) return;
            double[] line = Fit.PolynomialWeighted(xs.ToArray(), ys.ToArray(), ws.ToArray(), 1);
            angle = Math.Atan(-line[1]) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Curvature of a line (smile) in the box (x0,y0)-(x1,y1): the column centroid of every row
        /// is fitted by x = a + b·y + c·y². Returns the vertex (x0, y0) and the radius 1/(2c), in
        /// pixels; the radius is 0 when the line is straight.
        /// </summary>
        public static void compute_smile(RallazoImageAcq p_img, int x0, int y0, int x1, int y1, out double outX0, out double outY0, out double outRadius)
        {
            outX0 = 0; outY0 = 0; outRadius = 0;
            SortBox(ref x0, ref y0, ref x1, ref y1, p_img.Width, p_img.Height);
            var ys = new List<double>();
            var xs = new List<double>();
            var ws = new List<double>();
            Centroids(p_img, x0, y0, x1, y1, false, ys, xs, ws);
            outY0 = (y0 + y1) / 2.0;
            if (ys.Count < 3)
            {
                if (xs.Count > 0) outX0 = xs[0];
                return;
            }
            double[] c = Fit.PolynomialWeighted(ys.ToArray(), xs.ToArray(), ws.ToArray(), 2);
            if (Math.Abs(c[2]) < 1e-12)
            {
                outX0 = c[0] + c[1] * outY0;
                return;
            }
            outY0 = -c[1] / (2.0 * c[2]);
            outX0 = c[0] + c[1] * outY0 + c[2] * outY0 * outY0;
            outRadius = 1.0 / (2.0 * c[2]);
        }

        /// <summary>
        /// Straightens curved lines: row y is shifted along x by (y - y0)²/(2·radius), so a line
        /// of that curvature with its vertex on row y0 becomes vertical. Radius 0 leaves the image.
        /// </summary>
        public static void Smile(RallazoImageProcess p_img, int y0, double radius, bool interpolatedSpline)
        {
            if (radius == 0) return;
            int w = p_img.Width;
            double[] row = new double[w];
            for (int j = 0; j < p_img.Height; j++)
            {
                double dy = (j + 1) - y0;
                double shift = dy * dy / (2.0 * radius);
                Array.Copy(p_img.DATA, j * w, row, 0, w);
                double[] res = Shift(row, -shift, interpolatedSpline ? 3 : 1);
                Array.Copy(res, 0, p_img.DATA, j * w, w);
            }
        }

        /// <summary>
        /// Moves the content of column col (0-based) by a fractional number of rows:
        /// new(y) = old(y - shift); what comes from outside the image is 0.
        /// </summary>
        public static void translate_col(RallazoImageProcess p_img, int col, double shift)
        {
            int w = p_img.Width, h = p_img.Height;
            if (col < 0 || col >= w) return;
            double[] column = new double[h];
            for (int j = 0; j < h; j++) column[j] = p_img.DATA[j * w + col];
            double[] res = Shift(column, shift, 3);
            for (int j = 0; j < h; j++) p_img.DATA[j * w + col] = res[j];
        }

        #endregion

        #region background

        /// <summary>
        /// Level of a flat at its spectrum: median of row posY over columns x1..x2 (array indices,
        /// as the callers compute them from the image size and the traced order rows).
        /// </summary>
        public static void GetBackground(RallazoImageProcess p_img, int x1, int x2, int posY, out double value)
        {
            int w = p_img.Width, h = p_img.Height;
            if (x2 < x1) { int t = x1; x1 = x2; x2 = t; }
            x1 = Clamp(x1, 0, w - 1); x2 = Clamp(x2, 0, w - 1);
            int row = Clamp(posY, 0, h - 1);
            double[] values = new double[x2 - x1 + 1];
            for (int x = x1; x <= x2; x++) values[x - x1] = p_img.DATA[row * w + x];
            value = hmedian(ref values);
        }

        /// <summary>
        /// Removes the sky: in every column the rows of the two background zones [b1,b2] and
        /// [t1,t2] are fitted by a line in y (a constant when only one row is known), pixels more
        /// than 3 sigma off are dropped once, and the fit is subtracted from the whole column.
        /// </summary>
        public static bool l_sky3(RallazoImageProcess p_img, int b1, int b2, int t1, int t2)
        {
            int w = p_img.Width, h = p_img.Height;
            var rows = new List<int>();
            AddRows(rows, b1, b2, h);
            AddRows(rows, t1, t2, h);
            if (rows.Count == 0 || w == 0) return false;

            double[] ys = new double[rows.Count];
            double[] vs = new double[rows.Count];
            for (int x = 0; x < w; x++)
            {
                for (int k = 0; k < rows.Count; k++)
                {
                    ys[k] = rows[k];
                    vs[k] = p_img.DATA[(rows[k] - 1) * w + x];
                }
                double[] c = FitSky(ys, vs, null);
                double sigma = 0;
                for (int k = 0; k < ys.Length; k++) sigma += Math.Pow(vs[k] - (c[0] + c[1] * ys[k]), 2);
                sigma = Math.Sqrt(sigma / ys.Length);
                if (sigma > 0)
                {
                    bool[] keep = new bool[ys.Length];
                    for (int k = 0; k < ys.Length; k++) keep[k] = Math.Abs(vs[k] - (c[0] + c[1] * ys[k])) <= 3 * sigma;
                    c = FitSky(ys, vs, keep);
                }
                for (int j = 0; j < h; j++) p_img.DATA[j * w + x] -= c[0] + c[1] * (j + 1);
            }
            return true;
        }

        #endregion

        #region extraction

        /// <summary>
        /// Optimal extraction (profile-weighted sum) of rows y1..y2 of every column. The profile is
        /// measured on the image itself.
        /// </summary>
        public static bool l_opt(RallazoImageProcess p_img, out double[] result, int y1, int y2, out string message)
        {
            return OptimalExtraction(p_img.DATA, p_img.Width, p_img.Height, y1, y2, 1, p_img.Width, null, 0, out result, out message);
        }

        /// <summary>
        /// Optimal extraction of rows y1..y2 with the profile measured on p_profileImg (the stack
        /// of the frames), rejecting pixels farther than rejection·sigma from the model (cosmic
        /// rays, hot pixels).
        /// </summary>
        public static bool l_opt5(RallazoImageProcess p_img, RallazoImageProcess p_profileImg, out double[] result, int y1, int y2, double rejection, out string message)
        {
            double[] profile = null;
            if (p_profileImg != null && p_profileImg.Width == p_img.Width && p_profileImg.Height == p_img.Height)
                profile = p_profileImg.DATA;
            return OptimalExtraction(p_img.DATA, p_img.Width, p_img.Height, y1, y2, 1, p_img.Width, profile, rejection, out result, out message);
        }

        /// <summary>
        /// Horne's optimal extraction of columns x1..x2 over rows y1..y2 (1-based, inclusive).
        /// The spatial profile is the normalised column profile smoothed along x; each column's
        /// flux is sum(P·D/V)/sum(P²/V) with V the variance model |f·P| + 1. With rejection > 0,
        /// the worst pixel beyond rejection·sqrt(V) is masked and the column solved again.
        /// </summary>
        internal static bool OptimalExtraction(double[] data, int w, int h, int y1, int y2, int x1, int x2,
            double[] profileData, double rejection, out double[] result, out string message)
        {
            if (y2 < y1) { int t = y1; y1 = y2; y2 = t; }
            if (x2 < x1) { int t = x1; x1 = x2; x2 = t; }
            y1 = Math.Max(y1, 1); y2 = Math.Min(y2, h);
            x1 = Math.Max(x1, 1); x2 = Math.Min(x2, w);
            int nx = x2 - x1 + 1, ny = y2 - y1 + 1;
            if (ny <= 0 || nx <= 0)
            {
                message = string.Format("Extraction area ({0},{1}) is outside the image (height {2}).", y1, y2, h);
                result = new double[Math.Max(nx, 0)];
                return false;
            }
            double[] src = profileData ?? data;

            // Profile: column-normalised, smoothed along the dispersion, no negative values.
            double[,] prof = new double[ny, nx];
            for (int i = 0; i < nx; i++)
            {
                double sum = 0;
                for (int j = 0; j < ny; j++) sum += src[(y1 - 1 + j) * w + x1 - 1 + i];
                for (int j = 0; j < ny; j++) prof[j, i] = sum > 0 ? src[(y1 - 1 + j) * w + x1 - 1 + i] / sum : 0;
            }
            const int half = 5;
            double[,] sprof = new double[ny, nx];
            for (int j = 0; j < ny; j++)
                for (int i = 0; i < nx; i++)
                {
                    double s = 0; int n = 0;
                    for (int k = Math.Max(0, i - half); k <= Math.Min(nx - 1, i + half); k++) { s += prof[j, k]; n++; }
                    sprof[j, i] = Math.Max(0, s / n);
                }

            double[] flux = new double[nx];
            int rejected = 0;
            for (int i = 0; i < nx; i++)
            {
                double[] d = new double[ny];
                double[] p = new double[ny];
                bool[] mask = new bool[ny];
                double psum = 0, f = 0;
                for (int j = 0; j < ny; j++)
                {
                    d[j] = data[(y1 - 1 + j) * w + x1 - 1 + i];
                    p[j] = sprof[j, i];
                    psum += p[j];
                    f += d[j];
                }
                if (psum <= 0) { flux[i] = f; continue; }
                for (int j = 0; j < ny; j++) p[j] /= psum;

                for (int iter = 0; iter <= ny; iter++)
                {
                    for (int pass = 0; pass < 2; pass++)
                    {
                        double num = 0, den = 0;
                        for (int j = 0; j < ny; j++)
                        {
                            if (mask[j]) continue;
                            double v = Math.Abs(f * p[j]) + 1.0;
                            num += p[j] * d[j] / v;
                            den += p[j] * p[j] / v;
                        }
                        if (den > 0) f = num / den;
                    }
                    if (rejection <= 0) break;
                    int worst = -1; double worstDev = 0;
                    for (int j = 0; j < ny; j++)
                    {
                        if (mask[j]) continue;
                        double v = Math.Abs(f * p[j]) + 1.0;
                        double dev = (d[j] - f * p[j]) * (d[j] - f * p[j]) / v;
                        if (dev > rejection * rejection && dev > worstDev) { worst = j; worstDev = dev; }
                    }
                    if (worst < 0) break;
                    mask[worst] = true;
                    rejected++;
                }
                flux[i] = f;
            }
            result = flux;
            message = string.Format("Optimal extraction rows {0}-{1}: {2} pixel(s) rejected.", y1, y2, rejected);
            return true;
        }

        #endregion

        #region lines

        /// <summary>
        /// Emission line between array indices x1 and x2: a linear continuum through the two ends
        /// is removed, the FWHM is read at half the peak and the position is the centroid of the
        /// part above half maximum, as a 1-based pixel.
        /// </summary>
        public static void line_pos(double[] data, int x1, int x2, out double fwhm, out double position)
        {
            LinePosition(data, x1, x2, 1.0, out fwhm, out position);
        }

        /// <summary>Same as line_pos for an absorption line (a dip below the continuum).</summary>
        public static void line_pos_absorption(double[] data, int x1, int x2, out double fwhm, out double position)
        {
            LinePosition(data, x1, x2, -1.0, out fwhm, out position);
        }

        private static void LinePosition(double[] data, int x1, int x2, double sign, out double fwhm, out double position)
        {
            fwhm = 0; position = 0;
            if (data == null || data.Length == 0) return;
            if (x2 < x1) { int t = x1; x1 = x2; x2 = t; }
            x1 = Clamp(x1, 0, data.Length - 1); x2 = Clamp(x2, 0, data.Length - 1);
            int n = x2 - x1 + 1;
            if (n < 3) { position = x1 + 1; return; }
            double c1 = data[x1], c2 = data[x2];
            double[] s = new double[n];
            int imax = 0;
            for (int i = 0; i < n; i++)
            {
                double cont = c1 + (c2 - c1) * i / (n - 1);
                s[i] = sign * (data[x1 + i] - cont);
                if (s[i] > s[imax]) imax = i;
            }
            double peak = s[imax];
            if (peak <= 0) { position = x1 + imax + 1; return; }
            double halfMax = peak / 2;
            int l = imax, r = imax;
            while (l > 0 && s[l - 1] > halfMax) l--;
            while (r < n - 1 && s[r + 1] > halfMax) r++;
            double left = l > 0 ? (l - 1) + (halfMax - s[l - 1]) / (s[l] - s[l - 1]) : l;
            double right = r < n - 1 ? r + (s[r] - halfMax) / (s[r] - s[r + 1]) : r;
            fwhm = right - left;
            double sum = 0, sumx = 0;
            for (int i = l; i <= r; i++) { double v = s[i] - halfMax; sum += v; sumx += v * i; }
            double centre = sum > 0 ? sumx / sum : imax;
            position = x1 + centre + 1;
        }

        #endregion

        #region spectra

        /// <summary>
        /// Resamples a spectrum whose pixel p (1-based) has wavelength a4·p⁴+a3·p³+a2·p²+a1·p+a0
        /// onto the linear grid l0 + k·dl, up to the wavelength of the last pixel. Row 0 of the
        /// output holds the wavelengths, row 1 the values (cubic spline or linear interpolation).
        /// </summary>
        public static void pic2data3_raw(double[] input, ref double[,] output, double a4, double a3, double a2, double a1, double a0, double l0, double dl, bool spline)
        {
            int n = input.Length;
            Func<double, double> poly = p => (((a4 * p + a3) * p + a2) * p + a1) * p + a0;
            Func<double, double> dpoly = p => ((4 * a4 * p + 3 * a3) * p + 2 * a2) * p + a1;
            double lend = poly(n);
            int count = dl > 0 && lend >= l0 ? (int)Math.Floor((lend - l0) / dl + 1e-9) + 1 : 0;
            output = new double[2, count];
            if (count == 0) return;

            IInterpolation interp = MakeInterpolation(n, spline, input);
            double p0 = 1;
            for (int k = 0; k < count; k++)
            {
                double lambda = l0 + k * dl;
                for (int it = 0; it < 50; it++)
                {
                    double d = dpoly(p0);
                    if (d == 0) break;
                    double step = (poly(p0) - lambda) / d;
                    p0 -= step;
                    if (Math.Abs(step) < 1e-9) break;
                }
                output[0, k] = lambda;
                double idx = Math.Min(Math.Max(p0 - 1, 0), n - 1);
                output[1, k] = interp == null ? input[(int)idx] : interp.Interpolate(idx);
            }
        }

        /// <summary>
        /// Values of the profile (x, y) at the wavelengths xTarget; NoData outside the profile.
        /// </summary>
        public static void SameBase(double[] xTarget, double[] y, double[] x, out double[] result, bool spline)
        {
            result = new double[xTarget.Length];
            double[] xs = x, ys = y;
            if (x.Length > 1 && x[0] > x[x.Length - 1])
            {
                xs = (double[])x.Clone(); ys = (double[])y.Clone();
                Array.Reverse(xs); Array.Reverse(ys);
            }
            IInterpolation interp = xs.Length < 2 ? null : (spline && xs.Length >= 4 ? (IInterpolation)CubicSpline.InterpolateNaturalSorted(xs, ys) : LinearSpline.InterpolateSorted(xs, ys));
            for (int i = 0; i < xTarget.Length; i++)
            {
                double t = xTarget[i];
                if (interp == null || t < xs[0] || t > xs[xs.Length - 1]) result[i] = NoData;
                else result[i] = interp.Interpolate(t);
            }
        }

        /// <summary>
        /// Divides the spectrum (x, data) in place by the spectrum (xd, divisor) interpolated at x.
        /// i1..i2 is the range of data covered by the divisor (i2 = i1 - 1 when none); values
        /// outside it are left as they were; a zero divisor gives 0.
        /// </summary>
        public static void divise_spectre2(double[] data, double[] x, double[] divisor, double[] xd, bool spline, out int i1, out int i2)
        {
            double[] d;
            SameBase(x, divisor, xd, out d, spline);
            i1 = 0; i2 = -1;
            int first = -1, last = -1;
            for (int i = 0; i < x.Length && i < data.Length; i++)
            {
                if (d[i] == NoData) continue;
                if (first < 0) first = i;
                last = i;
            }
            if (first < 0) return;
            i1 = first; i2 = last;
            for (int i = i1; i <= i2; i++)
                data[i] = d[i] != 0 ? data[i] / d[i] : 0;
        }

        #endregion

        #region helpers

        /// <summary>Moves the values by shift: new[i] = old[i - shift]; order 1 is linear, any other cubic; 0 outside.</summary>
        internal static double[] Shift(double[] v, double shift, int order)
        {
            int n = v.Length;
            double[] res = new double[n];
            for (int i = 0; i < n; i++)
            {
                double pos = i - shift;
                if (pos < 0 || pos > n - 1) { res[i] = 0; continue; }
                int k = (int)Math.Floor(pos);
                double t = pos - k;
                if (k >= n - 1) { res[i] = v[n - 1]; continue; }
                if (order == 1 || n < 4)
                {
                    res[i] = v[k] + t * (v[k + 1] - v[k]);
                    continue;
                }
                double p0 = v[Math.Max(k - 1, 0)], p1 = v[k], p2 = v[k + 1], p3 = v[Math.Min(k + 2, n - 1)];
                res[i] = p1 + 0.5 * t * (p2 - p0 + t * (2 * p0 - 5 * p1 + 4 * p2 - p3 + t * (3 * (p1 - p2) + p3 - p0)));
            }
            return res;
        }

        private static IInterpolation MakeInterpolation(int n, bool spline, double[] values)
        {
            if (n < 2) return null;
            double[] idx = new double[n];
            for (int i = 0; i < n; i++) idx[i] = i;
            if (spline && n >= 4) return CubicSpline.InterpolateNaturalSorted(idx, values);
            return LinearSpline.InterpolateSorted(idx, values);
        }

        private static double[] FitSky(double[] ys, double[] vs, bool[] keep)
        {
            double n = 0, sy = 0, sv = 0, syy = 0, syv = 0;
            for (int k = 0; k < ys.Length; k++)
            {
                if (keep != null && !keep[k]) continue;
                n++; sy += ys[k]; sv += vs[k]; syy += ys[k] * ys[k]; syv += ys[k] * vs[k];
            }
            if (n == 0) return new double[] { 0, 0 };
            double den = n * syy - sy * sy;
            if (Math.Abs(den) < 1e-12) return new double[] { sv / n, 0 };
            double b = (n * syv - sy * sv) / den;
            return new double[] { (sv - b * sy) / n, b };
        }

        private static void AddRows(List<int> rows, int a, int b, int h)
        {
            if (b < a) { int t = a; a = b; b = t; }
            for (int y = Math.Max(a, 1); y <= Math.Min(b, h); y++)
                if (!rows.Contains(y)) rows.Add(y);
        }

        /// <summary>
        /// Centroid, above its minimum, of every column (byColumn: along y) or every row (along x) of
        /// the box (x0,y0)-(x1,y1), clamped to the image; adds the column/row, the centroid and the
        /// summed signal of each line that has signal.
        /// </summary>
        private static void Centroids(RallazoImageAcq p_img, int x0, int y0, int x1, int y1, bool byColumn,
            List<double> lines, List<double> centres, List<double> weights)
        {
            int w = p_img.Width;
            SortBox(ref x0, ref y0, ref x1, ref y1, w, p_img.Height);
            int a0 = byColumn ? x0 : y0, a1 = byColumn ? x1 : y1;
            int b0 = byColumn ? y0 : x0, b1 = byColumn ? y1 : x1;
            for (int a = a0; a <= a1; a++)
            {
                double min = double.MaxValue;
                for (int b = b0; b <= b1; b++) min = Math.Min(min, byColumn ? p_img.DATA[(b - 1) * w + a - 1] : p_img.DATA[(a - 1) * w + b - 1]);
                double sum = 0, sumb = 0;
                for (int b = b0; b <= b1; b++)
                {
                    double v = (byColumn ? p_img.DATA[(b - 1) * w + a - 1] : p_img.DATA[(a - 1) * w + b - 1]) - min;
                    sum += v; sumb += v * b;
                }
                if (sum <= 0) continue;
                lines.Add(a); centres.Add(sumb / sum); weights.Add(sum);
            }
        }

        private static void SortBox(ref int x0, ref int y0, ref int x1, ref int y1, int w, int h)
        {
            if (x1 < x0) { int t = x0; x0 = x1; x1 = t; }
            if (y1 < y0) { int t = y0; y0 = y1; y1 = t; }
            x0 = Clamp(x0, 1, w); x1 = Clamp(x1, 1, w);
            y0 = Clamp(y0, 1, h); y1 = Clamp(y1, 1, h);
        }

        private static int Clamp(int v, int min, int max)
        {
            return v < min ? min : (v > max ? max : v);
        }

        #endregion
    }

    /// <summary>The same algorithms under the name the image and CMOS code use.</summary>
    public class IsisProcessing : RallazoIsisProcessing
    {
    }
}
