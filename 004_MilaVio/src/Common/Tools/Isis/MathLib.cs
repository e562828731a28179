/*
 * Numerical helpers for curve fitting, surface fitting and interpolation. Polynomial fits come
 * either from ALGLIB's barycentric least squares or from fitPoly, which, like GeneralLeastSquare,
 * accumulates the upper triangle of a weighted normal matrix and right-hand side and solves them
 * in place with linCholeskyDecomp. fmodele sets up a 2-D surface without cross terms as a design
 * matrix, GeneralLeastSquare fits it, and SyntheImage draws it back into an image; all three share
 * one column order chosen by m. spline computes per-interval cubic coefficients that seval
 * evaluates, while interpol_spline builds and evaluates a smoothing spline in one call. The
 * remaining methods solve cubics and interpolate through two or three points, and no instance
 * state is kept.
 */
using System;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Single;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Double.Factorization;
using MathNet.Numerics.Interpolation;

namespace MilaVio.Common.Tools.Isis
{
    class MathLib
    {

        private double max_value(double a, double b)
        {
            return (a > b) ? a : b;

        }
        private double min_value(double a, double b)
        {
            return (a < b) ? a : b;
        }


        /// <summary>
        /// Returns the magnitude of x1 with the sign of x2, zero counting as positive. rootCubic
        /// uses it to take real cube roots of negative numbers, since Math.Pow of a negative base
        /// with exponent 1/3 gives NaN.
        /// </summary>
        private double sign(double x1, double x2)
        {

            if (x2 >= 0)
            {
                if (x1 < 0)
                {
                    return (-x1);
                }
                else
                {
                    return (x1);
                }
            }
            else
            {
                if (x1 < 0)
                    return (x1);
                else
                    return (-x1);
            }
        }



        /// <summary>
        /// Least-squares polynomial with degree+1 coefficients; the point count comes from
        /// x.Length. a receives power-basis coefficients in powers of (x - mid_x), where mid_x is
        /// the midpoint of the first and last x. rms receives the report's maxerror, the largest
        /// absolute residual.
        /// </summary>
        public bool fitPoly_algib(int numpts, int degree, double[] x, double[] y,
         ref double[] a, ref double rms)
        {


            int infoout = 0;
            int n = x.Length;

            int m = degree + 1;




            alglib.barycentricinterpolant interp = new alglib.barycentricinterpolant();
            alglib.polynomialfitreport rep = new alglib.polynomialfitreport();

            alglib.lsfit.polynomialfit(x, y, n, m, ref infoout, interp.innerobj, rep.innerobj);

            a = new double[0];
            double mid_x = (x[0] + x[n - 1]) / 2;
            alglib.polynomialbar2pow(interp, mid_x, 1.0, out a);

            rms = rep.maxerror;
            return true;
        }
        /// <summary>
        /// Same fit, but the result stays in the caller's interp for evaluation with ALGLIB's
        /// barycentric routines; rms again receives maxerror.
        /// </summary>
        public bool interpolPoly_algib(int numpts, int degree, double[] x, double[] y,
         alglib.barycentricinterpolant interp, ref double rms)
        {


            int infoout = 0;
            int n = x.Length;

            int m = degree + 1;



            alglib.polynomialfitreport rep = new alglib.polynomialfitreport();

            alglib.lsfit.polynomialfit(x, y, n, m, ref infoout, interp.innerobj, rep.innerobj);



            rms = rep.maxerror;


            return true;
        }




        /// <summary>
        /// Roots of a*x^3 + b*x^2 + c*x + d with a non-zero, written into roots, which needs at
        /// least five entries. roots[0] is real in both branches, and the other two roots are
        /// roots[1] + i*roots[2] and roots[3] + i*roots[4].
        /// </summary>
        public void rootCubic(double a, double b, double c, double d, ref double[] roots)
        {
            double THIRD = 0.3333333333333333;
            double SQRT3 = 0.5 * Math.Sqrt(3.0);

            double b1 = b / a;
            double c1 = c / a;
            double d1 = d / a;


            // r and s are the depressed-cubic terms after dividing by a. The sign of r^3 + s^2
            // chooses the branch: Cardano for one real root (at or above zero), or the
            // trigonometric form for three real roots (below zero).
            double r = (3.0 * c1 - b1 * b1) / 9.0;
            double s = b1 * c1 / 6.0 - d1 / 2.0 - (b1 * b1 * b1) / 27.0;
            double det;

            det = r * r * r + s * s;
            if (det >= 0.0)
            {
                double Rdet, s1, s2, p1, p2, off1;
                Rdet = Math.Sqrt(det);
                s1 = s + Rdet;
                s2 = s - Rdet;
                p1 = sign(Math.Pow(Math.Abs(s1), THIRD), s1);
                p2 = sign(Math.Pow(Math.Abs(s2), THIRD), s2);
                off1 = THIRD * b1;

                // roots[2] is the imaginary part (p1-p2)*sqrt(3)/2; it is 0 when det is 0, which
                // gives a repeated real root.
                roots[0] = p1 + p2 - off1;
                roots[1] = -0.5 * (p1 + p2) - off1;
                roots[2] = (p1 - p2) * SQRT3;
                roots[3] = roots[1];
                roots[4] = -1.0 * roots[2];

                return;
            }
            // caseNull

            r = Math.Sqrt(Math.Abs(r));

            double theta = 0;

            if (r != 0.0)
            {
                theta = s / (r * r * r);

            }


            // Clamping keeps rounding from pushing the cosine argument outside acos's domain. For
            // x^3 - 6x^2 + 11x - 6: r = -1/3 and s = 0, so r becomes 0.57735 and theta = pi/6, and
            // the loop below turns roots[0], roots[1] and roots[3] into 3, 1 and 2.
            theta = Math.Acos(min_value(1.0, max_value(-1.0, theta))) * THIRD;

            double ct3 = Math.Cos(theta);
            double st3 = Math.Sin(theta);


            roots[0] = ct3;
            roots[1] = -0.5 * ct3 - SQRT3 * st3;
            roots[2] = 0;
            roots[3] = -0.5 * ct3 + SQRT3 * st3;
            roots[4] = 0;

            // Scales the three cosines by 2*sqrt(-r) and shifts them by -b/(3a); the imaginary
            // slots 2 and 4 stay 0.
            for (int i = 0; i < 5; i++)
            {
                // test le zero strict
                switch (i)
                {
                    case 2:
                    case 4:
                        roots[i] = 0;
                        break;

                    default:
                        roots[i] = 2.0 * r * roots[i] - THIRD * b1;
                        break;

                }

            }
        }




        /// <summary>
        /// Math.Pow returns 1 for exponent 0 even at x = 0, so the constant column of the fits is 1
        /// for every point.
        /// </summary>
        private double intPower(double x, int const_val)
        {
            return Math.Pow(x, const_val);
        }



        /// <summary>
        /// In-place Cholesky solve of the symmetric system a*x=b, using only the upper triangle of
        /// a, so the caller need not fill the lower one. On return b holds x and the upper triangle
        /// of a holds the factor R, with a = R'R. Returns 0 on success, 1 if order &gt; dim, or the
        /// 1-based row at which the matrix stopped being positive definite.
        /// </summary>
        public int linCholeskyDecomp(int dim, int order, double[,] a, double[] b)
        {

            if (order > dim)
                return (1);


            double sum, s, Sqr;
            int p, i, J, K;




            // Builds column i of R. Each entry above the diagonal is (a[k,i] minus the sum of
            // R[s,k]*R[s,i] over s<k) / R[k,k], and the diagonal is the square root of a[i,i]
            // minus the squares just found. For a = [[4,2],[2,5]] this gives R = [[2,1],[0,2]].
            for (i = 0; i < order; i++)
            {
                p = i + 1;
                Sqr = 0;
                J = i - 1;
                if (J >= 0)
                {
                    for (K = 0; K <= J; K++)
                    {
                        sum = 0;
                        for (s = 0; s <= K - 1; s++)
                        {
                            sum = sum + a[(int)s, K] * a[(int)s, i];
                        }
                        double T;
                        T = a[K, i] - sum;
                        T = T / a[K, K];
                        a[K, i] = T;

                        Sqr = Sqr + T * T;
                    }
                }
                Sqr = a[i, i] - Sqr;

                // A zero or negative pivot means a is not positive definite. The returned p is
                // 1-based, so failing on the first row returns 1, the same code as order > dim.
                if (Sqr <= 0)
                {
                    return (p);
                }
                a[i, i] = System.Math.Sqrt(Sqr);
            }


            // Forward substitution solves R'z = b in place; with the R above and b = (2,7), z =
            // (1,3).
            for (K = 0; K < order; K++)
            {
                sum = 0;
                for (s = 0; s <= K - 1; s++)
                    sum = sum + a[(int)s, K] * b[(int)s];
                double dsum = sum;

                b[K] = (b[K] - dsum) / a[K, K];
            }

            // Back substitution solves Rx = z from the last row up, subtracting each solved value
            // from the rows above. z = (1,3) gives x = (-0.25, 1.5), which satisfies 4x0 + 2x1 = 2
            // and 2x0 + 5x1 = 7.
            for (i = 0; i < order; i++)
            {
                K = order - i - 1;
                b[K] = b[K] / a[K, K];
                double dummy = -b[K];
                for (s = 0; s <= K - 1; s++)
                    b[(int)s] = b[(int)s] + dummy * a[(int)s, K];
            }

            return (0);

        }


        /// <summary>
        /// Weighted least-squares polynomial of the given degree through the first numpts points.
        /// coeffs needs degree+1 entries: it is reset, filled with the weighted X'y, then
        /// overwritten in place with the solution, lowest power first. Returns false, leaving rms
        /// unchanged, when the Cholesky step finds a non-positive pivot.
        /// </summary>
        public bool fitPoly(int numpts, int degree, double[] x, double[] y,
         double[] wt, double[] coeffs, ref double rms)
        {
            int i, j, k;
            int m = degree + 1;
            double xterm, yterm, ybar, dy;
            double[,] XtX = new double[m, m];		// X'X - the normal matrix


            // Only the upper triangle of XtX is filled, which is all linCholeskyDecomp reads.
            for (i = 0; i <= degree; i++)
            {
                for (j = i; j <= degree; j++)
                    XtX[i, j] = 0.0;
                coeffs[i] = 0.0;
            }


            for (k = 0; k < numpts; k++)
            {
                for (i = 0; i <= degree; i++)
                {
                    xterm = intPower(x[k], i);
                    for (j = i; j <= degree; j++)
                    {
                        double xterm2 = intPower(x[k], j);
                        XtX[i, j] += xterm * xterm2 * wt[k];
                    }

                    coeffs[i] += y[k] * xterm * wt[k];
                }
            }

            // operations to solve the normal equation, X'XA=X'Y were complicated and
            // redundant so now it just calls linCholeskyDecomp - The coefficient matrix, XtX, is positive definite and symmetric
            // and Cholesky decomposition is appropriate to solve the system.

            if (linCholeskyDecomp(m, m, XtX, coeffs) != 0)
                return false;
            else
            {
                // Calculate the goodness of fit

                rms = 0.0;
                // Residuals here are unweighted, whatever wt holds.
                for (k = 0; k < numpts; k++)
                {
                    ybar = coeffs[0];
                    for (i = 1; i <= degree; i++)
                        ybar += coeffs[i] * intPower(x[k], i);

                    dy = ybar - y[k];

                    rms += dy * dy;
                }



                // Divides by numpts - m degrees of freedom when there are more points than
                // coefficients, otherwise by numpts, so the divisor stays positive; 10 points with
                // degree 2 divide by 7.
                if (numpts <= m)
                {
                    rms = Math.Sqrt(rms / numpts);
                }
                else
                {
                    rms = Math.Sqrt(rms / (numpts - m));
                }
                return true;
            }
        }





        /// <summary>
        /// Same normal-equation solve for any linear model: row k of fmatrice holds the m basis
        /// values at point k, as fmodele builds them. coeffs needs m entries and receives the
        /// solution; false means the Cholesky step found a non-positive pivot.
        /// </summary>
        public bool GeneralLeastSquare(double[] y, double[] wt, double[,] fmatrice, int numpts, int m, double[] coeffs)

        {
            int k, l, i;

            double xterm, yterm;
            double[,] XtX = new double[m, m];		// X'X - the normal matrix

            for (i = 0; i < m; i++)
            {
                for (l = i; l < m; l++) XtX[i, l] = 0.0;
                coeffs[i] = 0.0;
            }


            for (k = 0; k < numpts; k++)
            {
                for (i = 0; i < m; i++)
                {
                    xterm = fmatrice[k, i];
                    for (l = i; l < m; l++)
                    {
                        double xterm2 = fmatrice[k, l];
                        XtX[i, l] += xterm * xterm2 * wt[k];
                    }

                    coeffs[i] += y[k] * xterm * wt[k];
                }
            }

            // operations to solve the normal equation, X'XA=X'Y were complicated and
            // redundant so now it just calls linCholeskyDecomp - The coefficient matrix, XtX, is positive definite and symmetric
            // and Cholesky decomposition is appropriate to solve the system.

            if (linCholeskyDecomp(m, m, XtX, coeffs) != 0)
                return false;
            return true;  // solution is in "coeffs"
        }





        /// <summary>
        /// Fills the design matrix and target for a 2-D polynomial without cross terms: columns 1,
        /// x, y, then x^p and y^p in pairs, so m = 2*degree + 1 (m = 5 is degree 2). Only m of 3,
        /// 5, 7, 9, 11 or 13 is handled; any other m leaves fmatrice and y as they were. The row
        /// count comes from px.Length, so fmatrice needs that many rows and at least m columns.
        /// </summary>
        public void fmodele(int m, double[] px, double[] py, double[] signal, double[,] fmatrice, double[] y)

        {
            int numpts = px.Length;
            if (m == 3)
            {
                for (int k = 0; k < numpts; k++)
                {
                    fmatrice[k, 0] = 1;
                    fmatrice[k, 1] = px[k];
                    fmatrice[k, 2] = py[k];
                    y[k] = signal[k];
                }
            }


            else if (m == 5)
            {
                for (int k = 0; k < numpts; k++)
                {
                    fmatrice[k, 0] = 1;
                    fmatrice[k, 1] = px[k];
                    fmatrice[k, 2] = py[k];
                    fmatrice[k, 3] = px[k] * px[k];
                    fmatrice[k, 4] = py[k] * py[k];
                    y[k] = signal[k];
                }
            }

            else if (m == 7)
            {
                for (int k = 0; k < numpts; k++)
                {
                    fmatrice[k, 0] = 1;
                    fmatrice[k, 1] = px[k];
                    fmatrice[k, 2] = py[k];
                    fmatrice[k, 3] = px[k] * px[k];
                    fmatrice[k, 4] = py[k] * py[k];
                    fmatrice[k, 5] = px[k] * px[k] * px[k];
                    fmatrice[k, 6] = py[k] * py[k] * py[k];
                    y[k] = signal[k];
                }
            }
            else if (m == 9)
            {
                for (int k = 0; k < numpts; k++)
                {

                    fmatrice[k, 0] = 1; fmatrice[k, 1] = px[k]; fmatrice[k, 2] = py[k];
                    fmatrice[k, 3] = px[k] * px[k]; fmatrice[k, 4] = py[k] * py[k];
                    fmatrice[k, 5] = px[k] * px[k] * px[k];
                    fmatrice[k, 6] = py[k] * py[k] * py[k];
                    fmatrice[k, 7] = px[k] * px[k] * px[k] * px[k];
                    fmatrice[k, 8] = py[k] * py[k] * py[k] * py[k];
                    y[k] = signal[k];
                }
            }

            else if (m == 11)
            {
                for (int k = 0; k < numpts; k++)
                {

                    fmatrice[k, 0] = 1; fmatrice[k, 1] = px[k]; fmatrice[k, 2] = py[k];
                    fmatrice[k, 3] = px[k] * px[k]; fmatrice[k, 4] = py[k] * py[k];
                    fmatrice[k, 5] = px[k] * px[k] * px[k];
                    fmatrice[k, 6] = py[k] * py[k] * py[k];
                    fmatrice[k, 7] = px[k] * px[k] * px[k] * px[k];
                    fmatrice[k, 8] = py[k] * py[k] * py[k] * py[k];
                    fmatrice[k, 9] = px[k] * px[k] * px[k] * px[k] * px[k];
                    fmatrice[k, 10] = py[k] * py[k] * py[k] * py[k] * py[k];

                    y[k] = signal[k];
                }
            }
            else if (m == 13)
            {
                for (int k = 0; k < numpts; k++)
                {

                    fmatrice[k, 0] = 1; fmatrice[k, 1] = px[k]; fmatrice[k, 2] = py[k];
                    fmatrice[k, 3] = px[k] * px[k]; fmatrice[k, 4] = py[k] * py[k];
                    fmatrice[k, 5] = px[k] * px[k] * px[k];
                    fmatrice[k, 6] = py[k] * py[k] * py[k];
                    fmatrice[k, 7] = px[k] * px[k] * px[k] * px[k];
                    fmatrice[k, 8] = py[k] * py[k] * py[k] * py[k];
                    fmatrice[k, 9] = px[k] * px[k] * px[k] * px[k] * px[k];
                    fmatrice[k, 10] = py[k] * py[k] * py[k] * py[k] * py[k];
                    fmatrice[k, 11] = px[k] * px[k] * px[k] * px[k] * px[k] * px[k];
                    fmatrice[k, 12] = py[k] * py[k] * py[k] * py[k] * py[k] * py[k];

                    y[k] = signal[k];

                }
            }

        }



        /// <summary>
        /// Draws the surface into buffer, with column index i as x and row index j as y, using
        /// fmodele's coefficient order, so c from GeneralLeastSquare reproduces the fit when it was
        /// made in pixel coordinates. pic is row-major with width imax. The int cast truncates
        /// toward zero (3.9 gives 3, -3.9 gives -3), and an unlisted m leaves buffer unchanged.
        /// </summary>
        public void SyntheImage(int m, IsisImage buffer, double[] c)
        {




            int Lx = buffer.imax;
            int Ly = buffer.jmax;

            if (m == 3)
            {
                for (int j = 0; j < Ly; j++)
                {
                    double y = j;
                    for (int i = 0; i < Lx; i++)
                    {
                        double x = i;

                        double z = c[0] + c[1] * x + c[2] * y;
                        buffer.pic[i + j * Lx] = (int)z;
                    }
                }

            }
            else if (m == 5)
            {
                for (int j = 0; j < Ly; j++)
                {
                    double y = j;
                    for (int i = 0; i < Lx; i++)
                    {
                        double x = i;

                        double z = c[0] + c[1] * x + c[2] * y + c[3] * x * x + c[4] * y * y;
                        buffer.pic[i + j * Lx] = (int)z;
                    }
                }
            }
            else if (m == 7)
            {
                for (int j = 0; j < Ly; j++)
                {
                    double y = j;
                    for (int i = 0; i < Lx; i++)
                    {
                        double x = i;

                        double z = c[0] + c[1] * x + c[2] * y + c[3] * x * x + c[4] * y * y + c[5] * x * x * x + c[6] * y * y * y;
                        buffer.pic[i + j * Lx] = (int)z;
                    }
                }
            }

            if (m == 9)
            {
                for (int j = 0; j < Ly; j++)
                {
                    double y = j;
                    for (int i = 0; i < Lx; i++)
                    {
                        double x = i;

                        double z = c[0] + c[1] * x + c[2] * y + c[3] * x * x + c[4] * y * y + c[5] * x * x * x + c[6] * y * y * y + c[7] * x * x * x * x + c[8] * y * y * y * y;
                        buffer.pic[i + j * Lx] = (int)z;
                    }
                }
            }

            if (m == 11)
            {
                for (int j = 0; j < Ly; j++)
                {
                    double y = j;
                    for (int i = 0; i < Lx; i++)
                    {
                        double x = i;

                        double z = c[0] + c[1] * x + c[2] * y + c[3] * x * x + c[4] * y * y + c[5] * x * x * x + c[6] * y * y * y + c[7] * x * x * x * x + c[8] * y * y * y * y + c[9] * x * x * x * x * x + c[10] * y * y * y * y * y;
                        buffer.pic[i + j * Lx] = (int)z;
                    }
                }
            }
            if (m == 13)
            {
                for (int j = 0; j < Ly; j++)
                {
                    double y = j;
                    for (int i = 0; i < Lx; i++)
                    {
                        double x = i;

                        double z = c[0] + c[1] * x + c[2] * y + c[3] * x * x + c[4] * y * y + c[5] * x * x * x + c[6] * y * y * y + c[7] * x * x * x * x + c[8] * y * y * y * y + c[9] * x * x * x * x * x + c[10] * y * y * y * y * y + c[11] * x * x * x * x * x * x + c[12] * y * y * y * y * y * y;
                        buffer.pic[i + j * Lx] = (int)z;
                    }
                }
            }


        }

        //  routine for spline 
        public int spline(int n, double[] x, double[] y, double[] b, double[] c, double[] d)
        {
            // Cubic spline through n points with ascending, distinct x. On exit s(u) = y[i] +
            // b[i]*dx + c[i]*dx^2 + d[i]*dx^3 with dx = u - x[i] on interval i, the form seval
            // evaluates. b, c and d need n entries each. Returns 1 for n < 2, otherwise 0.
            int nm1, nm2, nm3, nm4, i, j;

            nm1 = n - 1;
            nm2 = n - 2;
            nm3 = n - 3;
            nm4 = n - 4;

            if (n < 2)
                return (1);
            if (n >= 3)
            {
                // Sets up the tridiagonal system: d holds the interval widths, b the diagonal, and
                // c first the slopes and then their differences as right-hand side.
                d[0] = x[1] - x[0];
                c[1] = (y[1] - y[0]) / d[0];

                for (i = 1; i < nm1; i++)
                {
                    j = i + 1;
                    d[i] = x[j] - x[i];
                    b[i] = 2.0 * (d[i - 1] + d[i]);
                    c[j] = (y[j] - y[i]) / d[i];
                    c[i] = c[j] - c[i];
                }

                b[0] = -d[0];
                b[nm1] = -d[nm2];
                c[0] = 0.0;
                c[nm1] = 0.0;

                // With four or more points, the end rows use third divided differences from the
                // first four and last four points, so the end third derivatives follow the data;
                // with exactly three points the end terms stay 0.
                if (n != 3)
                {

                    c[0] = c[2] / (x[3] - x[1]) - c[1] / (x[2] - x[0]);
                    c[nm1] = c[nm2] / (x[nm1] - x[nm3]) - c[nm3] / (x[nm2] - x[nm4]);
                    c[0] = c[0] * d[0] * d[0] / (x[3] - x[0]);
                    c[nm1] = -c[nm1] * d[nm2] * d[nm2] / (x[nm1] - x[nm4]);

                }

                // Forward elimination down the tridiagonal system, followed below by back
                // substitution from the last row.
                for (i = 0; i < nm1; i++)
                {
                    j = i + 1;

                    double t = d[i] / b[i];


                    b[j] = b[j] - t * d[i];

                    c[j] = c[j] - t * c[i];
                }


                c[nm1] = c[nm1] / b[nm1];

                for (int k = 1; k <= nm1; k++)
                {

                    i = n - k - 1;


                    c[i] = (c[i] - d[i] * c[i + 1]) / b[i];
                }

                // Turns the solved values into slopes b, cubic terms d and quadratic terms c. The
                // last point reuses the last interval's cubic term, so seval can extrapolate past
                // it.
                b[nm1] = (y[nm1] - y[nm2]) / d[nm2] + d[nm2] * (c[nm2] + 2.0 * c[nm1]);

                for (i = 0; i < nm1; i++)
                {
                    j = i + 1;
                    b[i] = (y[j] - y[i]) / d[i] - d[i] * (c[j] + 2.0 * c[i]);
                    d[i] = (c[j] - c[i]) / d[i];
                    c[i] = 3.0 * c[i];
                }

                c[nm1] = 3.0 * c[nm1];
                d[nm1] = d[nm2];

                return (0);
            }

            //n==2
            b[0] = (y[1] - y[0]) / (x[1] - x[0]);
            c[0] = 0.0;
            d[0] = 0.0;
            // Both points share the chord slope, so seval extends the same straight line on either
            // side.
            b[1] = b[0];
            c[1] = 0.0;
            d[1] = 0.0;


            return (0);
        }

        /// <summary>
        /// Evaluates the spline (flag true) or straight-line interpolation between neighbours (flag
        /// false) at u. Points must be sorted ascending and n must match them. The binary search
        /// clamps to the first or last interval, so values outside the range are extrapolated when
        /// flag is true. In linear mode a query at or beyond the last point returns false
        /// with s = 0.
        /// </summary>
        public bool seval(int n, double u, double[] x, double[] y, double[] b,
           double[] c, double[] d, bool flag, out double s)
        {

            s = 0.0;
            int indice;
            double dx;
            int i, k, j;


            int size = x.Length;


            // k is the 1-based end of the interval; the first interval is tried before any search.
            k = 1;
            if (k >= n)
                k = 1;



            if (u < x[k - 1] || u > x[k])
            {
                // need to reseat the data
                k = 1;
                i = n + 1;

                // Binary search over 1-based positions until x[k-1] <= u < x[k]. u below x[0]
                // leaves k = 1, and u at or past x[n-1] gives k = n. For x = {0,1,2,3} and u =
                // 2.5, j takes 3 then 4 and ends with k = 3, the interval [2,3].
                do
                {
                    j = (k + i) >> 1;

                    if (u < x[j - 1])
                    {
                        i = j;
                    }
                    if (u >= x[j - 1])
                        k = j;
                } while (i > k + 1);
            }
            indice = k - 1;

            if (flag)
            {
                dx = u - x[indice];
                s = y[indice] + dx * (b[indice] + dx * (c[indice] + dx * d[indice]));
            }
            else
            {
                // size is x.Length, so the upper neighbour must exist in x even when n is smaller.
                if (indice >= 0 && indice + 1 < size)
                {
                    double x2, x1;
                    double y1, y2;


                    x1 = x[indice];
                    x2 = x[indice + 1];
                    y1 = y[indice];
                    y2 = y[indice + 1];
                    this.interpol_2p(x1, y1, x2, y2, u, ref s);
                }
                else
                {
                    s = 0;
                    return false;
                }

            }
            return true;
        }



        /// <summary>
        /// Smoothing spline on points n1..n2 of x and y, with dy as per-point scale, evaluated at
        /// xx[1..nn] into ff[1..nn]. r0 is tuned so that hi, the sum of ((y - smoothed)/dy)^2,
        /// approaches s; s &lt;= 0 stops after the first pass and keeps the interpolating spline.
        /// An xx outside [x[n1], x[n2]) leaves ff[ip] = y[ip], read at the same index.
        /// </summary>
        public static void interpol_spline(int n1, int n2, double[] x, double[] y, double[] dy, double s, int nn, double[] xx, double[] ff)
        {
            int i, ip, i1, i2, j1, j2;
            double di = 0, ei, gi, hi, ai;
            double r0 = 0;
            // The work arrays are addressed from n1-1 to n2+1, and i-2 is read for i=n1+1. They
            // are sized by absolute index to n2+3, so n1 must be at least 1.
            int tamp = n2 + 1;

            tamp = tamp + 2;
            double[] a1 = new double[tamp];
            double[] a2 = new double[tamp];
            double[] a3 = new double[tamp];
            double[] a4 = new double[tamp];
            double[] a5 = new double[tamp];
            double[] a6 = new double[tamp];
            double[] a7 = new double[tamp];
            double[] a8 = new double[tamp];
            double[] a9 = new double[tamp];
            double[] ft = new double[tamp];
            double[] t = new double[tamp];





            //					 /* nombre de points connus */
            i1 = n1 - 1;
            i2 = n2 + 1;


            j1 = i1;
            j2 = n1;
            for (i = i1; i <= j2; i++) a1[j1] = 0;
            j1 = i2;
            for (i = n1; i <= i2; i++) a2[j1] = 0;
            j1 = n2;
            for (i = n2; i <= i2; i++) a3[j1] = 0;
            j1 = n2;
            for (i = n2; i <= i2; i++) a4[j1] = 0;
            j1 = i2;
            for (i = i1; i <= i2; i++) a5[j1] = 0;
            j1 = i1;
            for (i = i1; i <= n1; i++) a6[j1] = 0;
            j1 = n1;
            for (i = i1; i <= i2; i++) a7[j1] = 0;
            j1 = n2;
            for (i = n2; i <= i2; i++) a8[j1] = 0;
            j1 = i2;
            for (i = n1; i <= i2; i++) { a9[j1] = 0; ft[j1] = 0; }
            j1 = i1;
            for (i = i1; i <= n1; i++) { t[j1] = 0; ft[j1] = 0; }
            i1 = n1 + 1;
            i2 = n2 - 1;
            gi = x[i1] - x[n1];
            ai = (y[i1] - y[n1]) / gi;
            // Tridiagonal matrix of the interpolating spline: a3 is the diagonal, a4 the
            // off-diagonal and t the data's second differences. a1, a2 and a7 are the three bands
            // of the second-difference operator scaled by dy.
            for (i = i1; i <= i2; i++)
            {
                di = gi;
                gi = x[i + 1] - x[i];
                ei = ai;
                ai = (y[i + 1] - y[i]) / gi;
                t[i] = ai - ei;
                a3[i] = 2.0 * (di + gi) / 3.0;
                a4[i] = gi / 3.0;
                a2[i] = dy[i - 1] / di;
                a1[i] = dy[i + 1] / gi;
                a7[i] = -dy[i] / di - dy[i] / gi;
            }
            // a8, ft and a9 are the main, first and second diagonals of that operator's square,
            // the penalty added with weight r0.
            for (i = i1; i <= i2; i++)
            {
                a8[i] = a1[i] * a1[i] + a7[i] * a7[i] + a2[i] * a2[i];
                ft[i] = a1[i] * a7[i + 1] + a7[i] * a2[i + 1];
                a9[i] = a1[i] * a2[i + 2];
            }
            hi = -s;
            while (true)
            {
                // Factors the a3/a4 bands plus r0 times the a8/ft/a9 bands and solves for a5, the
                // quadratic coefficients; on the first pass r0 is 0, which gives the interpolating
                // spline.
                for (i = i1; i <= i2; i++)
                {
                    a7[i - 1] = ai * a1[i - 1];
                    a2[i - 2] = di * a1[i - 2];
                    a1[i] = 1.0 / (r0 * a8[i] + a3[i] - ai * a7[i - 1] - di * a2[i - 2]);
                    a5[i] = t[i] - a7[i - 1] * a5[i - 1] - a2[i - 2] * a5[i - 2];
                    ai = r0 * ft[i] + a4[i] - gi * a7[i - 1];
                    di = gi; gi = a9[i] * r0;
                }
                for (i = i2; i >= i1; i--)
                    a5[i] = a1[i] * a5[i] - a7[i] * a5[i + 1] - a2[i] * a5[i + 2];
                ei = gi = 0.0;
                for (i = n1; i <= i2; i++)
                {
                    di = gi;
                    gi = (a5[i + 1] - a5[i]) / (x[i + 1] - x[i]);
                    a6[i] = (gi - di) * dy[i] * dy[i];
                    ei += a6[i] * (gi - di);
                }
                // ei ends as the sum of squared dy-scaled jumps, so hi = r0^2*ei is the weighted
                // residual sum for the current r0.
                di = a6[n2] = -gi * dy[n2] * dy[n2];
                ei = ei - di * gi;
                di = hi;
                hi = ei * r0 * r0;
                // hi is compared with s and with its previous value, saved in di; hi starts at -s,
                // so with s > 0 the first pass does not stop here.
                if (hi >= s || hi <= di)
                {
                    break;
                }
                ai = 0.0;
                gi = (a6[i1] - a6[n1]) / (x[i1] - x[n1]);
                for (i = i1; i <= i2; i++)
                {
                    di = gi;
                    gi = (a6[i + 1] - a6[i]) / (x[i + 1] - x[i]);
                    di = gi - di - a7[i - 1] * a1[i - 1] - a2[i - 2] * a1[i - 2];
                    ai = ai + di * a1[i] * di;
                    a1[i] = di;
                }
                gi = ei - r0 * ai;
                if (gi <= 0.0)
                {
                    break;
                }
                // Newton step on r0 toward hi = s.
                r0 = r0 + (s - hi) / ((System.Math.Sqrt(s / ei) + r0) * gi);
            }
            // Smoothed values y - r0*a6 and quadratic terms a8; the next loop derives the cubic
            // terms a9 and linear terms a3 for each interval.
            for (i = n1; i <= n2; i++)
            {
                a6[i] = y[i] - r0 * a6[i];
                a8[i] = a5[i];
            }



            for (i = n1; i <= i2; i++)	/* boucle d'initialisation */
            {
                gi = x[i + 1] - x[i];
                a9[i] = (a8[i + 1] - a8[i]) / (3.0 * gi);
                a3[i] = (a6[i + 1] - a6[i]) / gi - (gi * a9[i] + a8[i]) * gi;
            }
            // Each xx is located by a linear scan over the intervals.
            for (ip = 1; ip <= nn; ip++)
            {
                ff[ip] = y[ip];
                for (i = n1; i < n2; i++) /* boucle d'interpolation */
                    if (xx[ip] >= x[i] && xx[ip] < x[i + 1])
                    {
                        gi = xx[ip] - x[i];
                        ff[ip] = ((a9[i] * gi + a8[i]) * gi + a3[i]) * gi + a6[i];
                        break;	/* Sortie boucle if */
                    }
            }

        }


        /// <summary>
        /// Straight line through (xa,ya) and (xb,yb) evaluated at x, which may lie outside them; xa
        /// must differ from xb. Through (0,1) and (2,5), x = 1 gives 3.
        /// </summary>
        public void interpol_2p(double xa, double ya, double xb, double yb, double x, ref double y)
        {

            double pente = (yb - ya) / (xb - xa);

            y = ya + (x - xa) * pente;

        }
        // lagrange polynome
        public void interpol_3p(double x1, double y1, double x2, double y2, double x3, double y3, double x, ref double y)
        {


            // Lagrange basis weights: each is 1 at its own node and 0 at the other two, so x1, x2
            // and x3 must be distinct.
            double L1 = ((x - x2) * (x - x3)) / ((x1 - x2) * (x1 - x3));
            double L2 = ((x - x1) * (x - x3)) / ((x2 - x1) * (x2 - x3));
            double L3 = ((x - x1) * (x - x2)) / ((x3 - x1) * (x3 - x2));

            y = y1 * L1 + y2 * L2 + y3 * L3;

        }

        // taylor d2y is constant because dy is a line
        public void interpol_3p2(double x1, double y1, double x2, double y2, double x3, double y3, double x, ref double y)
        {

            // Twice the second divided difference, the constant second derivative of the parabola
            // through the three points.
            double d2y = 2 * ((y3 - y2) / (x3 - x2) - (y2 - y1) / (x2 - x1)) / (x3 - x1);

            double dytaylor = 0;

            // centered on x2, x
            if ((x3 + x1) >= 2 * x2)
            {
                // Slope at x2 from the right-hand chord minus the curvature part; the else branch
                // uses the left-hand chord. For a parabola both give the exact derivative at x2,
                // and the test only picks the side by whether x2 is at or left of the midpoint of
                // x1 and x3.
                dytaylor = (y3 - y2) / (x3 - x2) - (d2y / 2) * (x3 - x2);
            }
            else
            {  // centered on x1, x
                dytaylor = (y2 - y1) / (x2 - x1) + (d2y / 2) * (x2 - x1);
            }

            double dx = x - x2;

            // Second-order Taylor expansion about x2, exact for the parabola: (0,0), (1,1), (2,4)
            // give d2y = 2 and slope 2 at x2 = 1, so x = 1.5 gives 2.25.
            y = y2 + dx * (dytaylor + d2y * dx / 2);



        }

        /// <summary>
        /// Parabola through three points, with the expansion centred on x2. c1 and c2 are divided
        /// by the denominator (x2-x1)(x2-x3)(x3-x1), so the y value lies on the parabola through
        /// the three points.
        /// </summary>
        public void interpol_parabolique(double x1, double y1,
                double x2, double y2,
                double x3, double y3,
                ref double c0, ref double c1, ref double c2,
                double x, ref double y)
        {
            double xx = x2 - x1;
            double dy = x2 - x3;


            double u = xx * (y2 - y3);
            double v = dy * (y2 - y1);

            c0 = y2;
            // xx and dy hold x2-x1 and x2-x3. With (0,0), (1,1), (2,4): u = -3, v = -1, c0 = 1, c1
            // = 2, c2 = 1, so y = 1 + 2(x-1) + (x-1)^2 = x^2.
            c1 = (xx * u - dy * v) / (xx * dy * (x3 - x1));
            c2 = (u - v) / (xx * dy * (x3 - x1));


            y = (c0) + (c1) * (x - x2) + (c2) * (x - x2) * (x - x2);

        }






    }
}
