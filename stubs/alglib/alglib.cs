// Stand-in for the ALGLIB numerical library (not served). Only the members Privito calls:
// least-squares polynomial fit (lsfit.polynomialfit, polynomialbar2pow) and 1-D splines
// (spline1dbuildlinear, spline1dbuildakima, spline1dcalc). The work is handed on to MathNet.Numerics.
using System;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;

public class alglib
{
    /// <summary>
    /// Error raised by the alglib functions (bad arguments).
    /// </summary>
    public class alglibexception : Exception
    {
        public string msg;

        public alglibexception(string s) : base(s)
        {
            msg = s;
        }
    }

    #region polynomial fit

    /// <summary>
    /// A polynomial, held as power coefficients c[k] of t = (x - center) / scale.
    /// </summary>
    public class barycentricinterpolant
    {
        public barycentricinterpolant innerobj { get { return this; } }
        public double center = 0.0;
        public double scale = 1.0;
        public double[] c = new double[] { 0.0 };

        public double Calc(double x)
        {
            double t = (x - center) / scale;
            double result = 0.0;
            for (int k = c.Length - 1; k >= 0; k--)
                result = result * t + c[k];
            return result;
        }
    }

    public class polynomialfitreport
    {
        public polynomialfitreport innerobj { get { return this; } }
        public double maxerror;
    }

    public static class lsfit
    {
        /// <summary>
        /// Least-squares fit of a polynomial with m coefficients (degree m-1) to the first n points.
        /// info is 1 on success, -1 on bad arguments.
        /// </summary>
        public static void polynomialfit(double[] x, double[] y, int n, int m, ref int info, barycentricinterpolant p, polynomialfitreport rep)
        {
            if (n <= 0 || m <= 0 || x.Length < n || y.Length < n)
            {
                info = -1;
                return;
            }

            double min = x.Take(n).Min();
            double max = x.Take(n).Max();
            p.center = (min + max) / 2.0;
            p.scale = max > min ? (max - min) / 2.0 : 1.0;

            double[] t = x.Take(n).Select(v => (v - p.center) / p.scale).ToArray();
            double[] ys = y.Take(n).ToArray();
            p.c = Fit.Polynomial(t, ys, m - 1);

            double maxerr = 0.0;
            for (int i = 0; i < n; i++)
                maxerr = Math.Max(maxerr, Math.Abs(p.Calc(x[i]) - y[i]));
            rep.maxerror = maxerr;
            info = 1;
        }
    }

    /// <summary>
    /// Power coefficients a[k] of the polynomial in u = (x - c) / s.
    /// </summary>
    public static void polynomialbar2pow(barycentricinterpolant p, double c, double s, out double[] a)
    {
        // t = (x - center) / scale = alpha + beta * u
        double alpha = (c - p.center) / p.scale;
        double beta = s / p.scale;
        int n = p.c.Length;
        a = new double[n];
        for (int k = 0; k < n; k++)
        {
            // c[k] * (alpha + beta u)^k = c[k] * sum_j C(k,j) alpha^(k-j) beta^j u^j
            double binomial = 1.0;
            for (int j = 0; j <= k; j++)
            {
                a[j] += p.c[k] * binomial * Math.Pow(alpha, k - j) * Math.Pow(beta, j);
                binomial = binomial * (k - j) / (j + 1);
            }
        }
    }

    #endregion

    #region 1-D splines

    public class spline1dinterpolant
    {
        public IInterpolation interpolation;
    }

    public static void spline1dbuildlinear(double[] x, double[] y, out spline1dinterpolant c)
    {
        c = Build(x, y, 2, (xs, ys) => LinearSpline.InterpolateSorted(xs, ys));
    }

    public static void spline1dbuildakima(double[] x, double[] y, out spline1dinterpolant c)
    {
        c = Build(x, y, 5, (xs, ys) => CubicSpline.InterpolateAkimaSorted(xs, ys));
    }

    public static double spline1dcalc(spline1dinterpolant c, double x)
    {
        if (c == null || c.interpolation == null)
            throw new alglibexception("spline1dcalc: spline is not built");
        return c.interpolation.Interpolate(x);
    }

    /// <summary>
    /// Checks the points (at least min_points, finite, distinct x) and builds the spline over
    /// them sorted by x.
    /// </summary>
    private static spline1dinterpolant Build(double[] x, double[] y, int min_points, Func<double[], double[], IInterpolation> build)
    {
        if (x == null || y == null || x.Length != y.Length)
            throw new alglibexception("spline1dbuild: x and y must have the same length");
        if (x.Length < min_points)
            throw new alglibexception("spline1dbuild: at least " + min_points + " points are needed");
        if (x.Any(v => double.IsNaN(v) || double.IsInfinity(v)) || y.Any(v => double.IsNaN(v) || double.IsInfinity(v)))
            throw new alglibexception("spline1dbuild: x and y must be finite");

        double[] xs = (double[])x.Clone();
        double[] ys = (double[])y.Clone();
        Array.Sort(xs, ys);
        for (int i = 1; i < xs.Length; i++)
        {
            if (xs[i] == xs[i - 1])
                throw new alglibexception("spline1dbuild: x values must be distinct");
        }
        return new spline1dinterpolant { interpolation = build(xs, ys) };
    }

    #endregion
}
