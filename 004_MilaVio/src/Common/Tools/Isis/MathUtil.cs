/*
 * Smooths a sequence in place with a normalised Gaussian kernel of standard deviation sigma,
 * treating samples past either end as copies of the end value.
 */
using System;

namespace MilaVio.Common.Tools.Isis
{
    class MathUtil
    {
        public static void smtGauss(double[] y, double sigma)
        {
            int n = y.Length;
            if (sigma <= 0.0)
            {
                sigma = 0.4;
            }

            // Kernel length is 15*sigma + 1 up to sigma 50 and 5*sigma + 1 beyond, made odd and at
            // least 3; sigma = 1 gives 17 taps centred at offset a = 8. A sigma of zero or less
            // becomes 0.4.
            int ngauss = 15;
            if (sigma <= 50)
            {
                ngauss = (int)(15 * sigma + 1);
            }
            else
            {
                ngauss = (int)(5 * sigma + 1);
            }

            if (ngauss < 3)
            {
                ngauss = 3;
            }

            if (ngauss % 2 == 0)
                ngauss = ngauss + 1;
            double[] gauss = new double[ngauss];
            int a = (ngauss - 1) / 2;

            if (a < 2) { a = 2; }
            double b = 0.0;
            double c = -2.0 * (double)sigma * (double)sigma;
            for (int i = 0; i < ngauss; i++)
            {
                double j = i - a;
                gauss[i] = Math.Exp((j * j) / c);
                b += gauss[i];
            }
            // Dividing by the sum makes the weights add to 1, so a constant sequence comes out
            // unchanged.
            for (int k = 0; k < ngauss; k++)
            {
                gauss[k] = ((1.0 / b)) * gauss[k];
            }
            // Results go to lfyi first, so every output uses the original values; y is overwritten
            // only after the full pass.
            double[] lfyi = new double[n];
            for (int l = 0; l < n; l++)
            {
                double m = 0.0;
                for (int o = 0; o < ngauss; o++)
                {
                    int p = l + o - a;
                    if (p < 0)
                    {
                        p = 0;
                    }

                    if (p > n - 1)
                    {
                        p = n - 1;
                    }

                    m += gauss[o] * y[p];
                }
                lfyi[l] = m;
            }
            for (int q = 0; q < n; q++)
            {
                y[q] = lfyi[q];
            }
        }
    }
}
