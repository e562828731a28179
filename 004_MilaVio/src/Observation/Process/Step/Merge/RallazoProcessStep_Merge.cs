/*
 * Resamples spectra onto evenly spaced wavelength grids with alglib splines, and merges two
 * overlapping spectra into one. Merge orders the pair by first wavelength and resamples both at
 * the smaller of their first steps. It then finds the overlap by matching wavelengths to the
 * hundredth, blends linearly across the overlap, appends the rest of the later spectrum and
 * resamples the result once more.
 */
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.Linq;

using MilaVio.Common.Log;

namespace MilaVio.Observation.Process.Step.Merge
{
    class RallazoProcessStep_Merge
    {
        /// <summary>
        /// Builds a linear spline, or an Akima spline when flag_interpol is set. An alglib error on
        /// the linear build falls back to Akima, and any other error leaves an empty interpolant.
        /// xx needs at least two points, because samples outside its range are read at xx[1] or
        /// xx[xx.Length - 2].
        /// </summary>
        public static void Linearise(double[] xx, double[] yy, bool flag_interpol,
                                     double lambda0, double pas, out double[] rx, out double[] ry)
        {
            alglib.spline1dinterpolant s;

            if (!flag_interpol)
            {
                try
                {
                    alglib.spline1dbuildlinear(xx, yy, out s);
                }
                catch (alglib.alglibexception e)
                {
                    RallazoLogger.LogError("Error while spectrum linearisation: " + e.msg);
                    alglib.spline1dbuildakima(xx, yy, out s);
                }
                catch (Exception e)
                {
                    RallazoLogger.LogError("Error while spectrum linearisation: " + e.Message);
                    s = new alglib.spline1dinterpolant();
                }
            }
            else
            {
                alglib.spline1dbuildakima(xx, yy, out s);
            }

            // The point count is the truncated span divided by the step, for example (6510 - 6500)
            // / 0.1 gives 100. The grid starts at lambda0, not at xx[0].
            int nbpix = (int)((xx.Last() - xx.First()) / pas);

            rx = new double[nbpix];
            ry = new double[nbpix];

            for (int k = 0; k < nbpix; k++)
            {
                double lambda = lambda0 + k * pas;
                // Points below the first sample or above the last take the spline value at the
                // second or second-to-last sample, rather than at the end samples.
                if (lambda < xx[0])
                {
                    ry[k] = alglib.spline1dcalc(s, xx[1]);
                }
                else
                {
                    if (lambda > xx[xx.Length - 1])
                    {
                        ry[k] = alglib.spline1dcalc(s, xx[xx.Length - 2]);
                    }
                    else
                    {
                        ry[k] = alglib.spline1dcalc(s, lambda);
                    }
                }
                rx[k] = lambda;
            }
        }

        public static bool Merge(double[] wave1, double[] value1, double[] wave2,
                                    double[] value2, bool order_merging, out double[] merge_wave, out double[] merge_value)
        {
            double[] lambda1, lambda2;
            double[] value1_lin, value2_lin;
            double d1, d2;
            int n1, n2, nt;
            int i_start, ie, js, je;
            int totalpix;

            //carefull orders are not really sorted ...
            //some specific orders will be cut on their overlap area
            //here some sort is done based on order first lambda
            if (wave1.Length > 0 && wave2.Length > 0)
            {
                // Swaps the pair so that spectrum 1 starts at the shorter wavelength; the merge
                // below assumes spectrum 2 overlaps or follows it.
                if (wave1[0] > wave2[0])
                {
                    double[] tmp;
                    tmp = wave2;
                    wave2 = wave1;
                    wave1 = tmp;

                    tmp = value2;
                    value2 = value1;
                    value1 = tmp;
                }
            }

            d1 = wave1[1] - wave1[0];
            d2 = wave2[1] - wave2[0];
            // Both inputs need at least two samples; the common step is the smaller of their first
            // spacings.
            double d = Math.Min(d1, d2);

            try
            {
                // The grid starts at the first wavelength rounded up to a tenth, for example
                // 6500.03 becomes 6500.1. If an exception is caught, it is logged and the merge
                // goes on with whichever arrays were already replaced.
                Linearise(wave1, value1, false, Math.Ceiling(wave1[0] * 10.0) / 10.0, d, out lambda1, out value1_lin);
                wave1 = lambda1;
                value1 = value1_lin;
                Linearise(wave2, value2, false, Math.Ceiling(wave2[0] * 10.0) / 10.0, d, out lambda2, out value2_lin);
                wave2 = lambda2;
                value2 = value2_lin;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(e.Message);
            }

            n1 = value1.Length;
            n2 = value2.Length;
            i_start = 0; ie = 0; js = 0; je = 0;
            int j = 0;

            // Wavelengths are matched on truncated hundredths. The first match fixes i_start and
            // j, the overlap start in each spectrum, and je serves as the found flag. Every later
            // match moves ie and js forward, and later rows only search from j onward.
            for (int i = 0; i < value1.Length; i++)
            {
                for (int jj = j; jj < n2; jj++)
                {
                    //on compare lambda sur 2 decimales seulement
                    if ((int)(100.0 * wave1[i]) == (int)(100.0 * wave2[jj]))
                    {
                        if (je == 0)
                        {
                            i_start = i;
                            j = jj;
                            je = 1;
                        }
                        ie = i;
                        js = jj;
                    }
                }
            }

            // With no overlap, all of spectrum 1 is kept followed by all of spectrum 2, so nt = n1
            // + n2.
            if (je == 0) { i_start = n1; ie = n1 - 1; js = -1; }

            // All of spectrum 1 plus the samples of spectrum 2 after the last match; for example,
            // n1 = 100, n2 = 80 and a last match at js = 39 give 140.
            nt = (n1 + (n2 - js - 1));

            totalpix = nt;
            merge_value = new double[totalpix];
            merge_wave = new double[totalpix];

            for (int k = 0; k < i_start; k++)
            {
                merge_wave[k] = wave1[k];
                merge_value[k] = value1[k];
            }

            for (int k = i_start; k <= ie; ++k)
            {
                // The weight runs from 0 at i_start to 1 at ie; for example, with i_start 60 and
                // ie 99, k = 80 gives about 0.51. A single matched sample gets 0 and keeps
                // spectrum 1.
                double c = (ie == i_start) ? 0.0 : (double)(k - i_start) / (ie - i_start);
                merge_wave[k] = wave1[k] + (wave2[j + k - i_start] - wave1[k]) * c;
                merge_value[k] = value1[k] + (value2[j + k - i_start] - value1[k]) * c;
            }

            int m = ie + 1;

            for (int k = js + 1; k < n2; k++)
            {
                try
                {
                    merge_wave[m] = wave2[k];
                    merge_value[m] = value2[k];
                }
                catch (Exception e)
                {
                    RallazoLogger.LogError(e.Message);
                }

                m++;
            }

            try
            {
                // The final resample uses the first spacing of the merged grid. On failure, false
                // is returned, and merge_wave and merge_value keep the merged arrays before
                // resampling.
                Linearise(merge_wave, merge_value, false, Math.Ceiling(merge_wave[0] * 10.0) / 10.0,
                         merge_wave[1] - merge_wave[0], out lambda1, out value1_lin);
                merge_wave = lambda1;
                merge_value = value1_lin;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(e.Message);
                return false;
            }

            return true;
        }
    }
}
