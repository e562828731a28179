/*
 * Measures the width and centre of a spot in an IsisImage by collapsing a rectangle into an x
 * profile and a y profile, then fitting a Gaussian with a constant background to each profile.
 * l_fwhm builds each profile from the flat pixel array and seeds the four fit parameters from the
 * profile's peak and end values. It then hands them to MipsParaFit, which refines them in place
 * with a per-parameter step search. Each fitted width term becomes a full width at half maximum,
 * and each centre is shifted back into image coordinates.
 */
using MathNet.Numerics.Random;
using System;

namespace MilaVio.Common.Tools.Isis
{
    class IsisStats
    {
        /// <summary>
        /// Corners are treated as 1-based pixel coordinates, so column x is read from pic index
        /// x-1. Corners may come in either order, and out-of-range ones are pulled inside the
        /// image.
        /// </summary>
        public static void l_fwhm(IsisImage p, int x1, int y1, int x2, int y2, out double fwhmx, out double fwhmy,
               out double posx, out double posy
               )
        {

            double[] p1 = new double[4];
            double ecart = 0;


            int w = p.imax;
            int h = p.jmax;


            if (x2 < x1)
            {
                int x = x2;

                x2 = x1;
                x1 = x;
            }
            if (y2 < y1)
            {
                int y = y2;
                y2 = y1;
                y1 = y;
            }


            // A corner below 1 moves to 2, and one past the image size moves to size-1, so the
            // window stays one pixel clear of that edge.
            if (y1 < 1) { y1 = 2; }
            if (y2 > h) { y2 = h - 1; }
            if (x1 < 1) { x1 = 2; }
            if (x2 > w) { x2 = w - 1; }


            // One entry per column: x1 = 10 and x2 = 20 give 11 sums, covering zero-based columns
            // 9 to 19.
            double[] table = new double[x2 - x1 + 1];


            int i;
            int idx = 0;
            for (i = x1 - 1; i < x2; i++)
            {
                double ss = 0;
                for (int j = y1 - 1; j < y2; j++)
                {
                    // pic is row-major with width w, so row j starts at j*w.
                    int indice = j * w + i;
                    ss += p.pic[indice];
                }

                table[idx] = ss;


                idx++;
            }



            // Seeds the amplitude and the centre from the largest column sum and its index; the
            // first entry must exceed -32000 to be taken.
            p1[0] = -32000;
            p1[1] = 0;

            for (i = 0; i < idx; i++)

            {
                if (table[i] > p1[0])
                {
                    p1[0] = table[i];
                    p1[1] = i;
                }
            }



            // p1 holds amplitude, centre index, width term and background for y =
            // p1[0]*exp(-(i-p1[1])^2/p1[2]) + p1[3]. The width term starts at 4 and the background
            // at the mean of the two end sums, and the amplitude then becomes the peak above that
            // background.
            p1[2] = 4;
            p1[3] = (table[0] + table[idx - 1]) / 2;

            p1[0] = p1[0] - p1[3];


            MipsParaFit(idx, table, p1, ref ecart);

            // For exp(-d^2/w) half maximum is reached at d = sqrt(w ln 2), so the full width is
            // 2*sqrt(ln 2)*sqrt(w) = 1.665109*sqrt(w); the seed width 4 would give about 3.33
            // pixels.
            double p3 = Math.Sqrt(p1[2]);
            fwhmx = 1.665109 * p3;


            // Profile index 0 is column x1 in 1-based terms, so adding x1 puts the fitted centre
            // in the same coordinates as the corners.
            posx = p1[1] + x1;



            // fit in Y now


            double[] table2 = new double[y2 - y1 + 1];


            // Same steps along y: each entry sums one row across the clamped columns, and p1 is
            // reseeded from this profile.
            idx = 0;
            for (int j = y1 - 1; j < y2; j++)
            {
                double ss = 0;
                for (i = x1 - 1; i < x2; i++)
                {
                    int indice = j * w + i;
                    ss += p.pic[indice];
                }

                table2[idx] = ss;


                idx++;
            }



            p1[0] = -32000;
            p1[1] = 0;

            for (i = 0; i < idx; i++)

            {
                if (table2[i] > p1[0])
                {
                    p1[0] = table2[i];
                    p1[1] = i;
                }
            }



            p1[2] = 4;
            p1[3] = (table2[0] + table2[idx - 1]) / 2;

            p1[0] = p1[0] - p1[3];


            MipsParaFit(idx, table2, p1, ref ecart);
            double p4 = Math.Sqrt(p1[2]);
            fwhmy = 1.665109 * p4;

            posy = p1[1] + y1;

        }

        /// <summary>
        /// Coordinate search on the four Gaussian parameters in p, refined in place, for n samples
        /// y at abscissae 0..n-1. Each trial moves p[k] to p[k]*(1-PP[k]), so a parameter that is
        /// exactly 0 cannot move. ecart receives the residual standard deviation over n-4 degrees
        /// of freedom.
        /// </summary>
        private static void MipsParaFit(int n, double[] y, double[] p, ref double ecart)

        {
            int np, iter, ITMAX;
            double SS = 0, SSS = 0;
            double gp, ss1, fi, EPSILON, t, f;
            double[] PP = new double[4];



            ecart = 1;
            np = 4;
            EPSILON = 0.005;
            t = 0.5;
            ITMAX = 250;


            // Every relative step starts at 0.5, so the first trial halves the parameter.
            for (int i = 0; i < np; i++)
            {
                PP[i] = t;
            }

            iter = 0;
            SSS = 1.0E10;

            while (true)
            {

                for (int k = 0; k < np; k++)
                {

                    //sauvegade du paramtre a changer
                    gp = p[k];


                    // on fait plein de test avec le meme paramtres jusqu'a ce on soit stable (plus petit qu'a ce que on a calcuer? reelement)
                    // attention au temps de boucle ! donc pour 4 parametres  * 250 * 250 * n
                    double SSnew;
                    // Repeats until a trial is no worse. A worse trial restores the parameter and
                    // halves the step with its sign flipped, so steps 0.5 then -0.25 try gp*0.5
                    // then gp*1.25. A better trial is kept, and its step grows by 1.2 for the next
                    // pass.
                    do
                    {
                        // SS= Sum Square
                        SS = 0;
                        for (int i = 0; i < n; i++)
                        {
                            f = i;

                            // A width term below 0.05 ends the fit at once with p as it stands,
                            // before the exponent's divisor can reach zero.
                            if (p[2] < 0.05)
                            {
                                return;
                            }


                            fi = p[0] * Math.Exp((-(f - p[1]) * (f - p[1]) / p[2])) + p[3];

                            SS = SS + (y[i] - fi) * (y[i] - fi);              // least squares value
                        }


                        // ss1 is the error at the saved value gp; it is recomputed each time
                        // round, because a rejected trial returns p[k] to gp.
                        ss1 = SS;

                        p[k] = gp * (1 - PP[k]);

                        SS = 0;
                        for (int i = 0; i < n; i++)
                        {
                            f = i;
                            if (p[2] < 0.05)
                            {
                                return;
                            }

                            fi = p[0] * Math.Exp((-(f - p[1]) * (f - p[1]) / p[2])) + p[3];

                            SS = SS + (y[i] - fi) * (y[i] - fi);              // least squares value

                        }

                        ecart = Math.Sqrt(SS / (n - np));                   // ecart type


                        // amelioration
                        SSnew = SS;
                        if (SS > ss1)
                        {
                            PP[k] = -PP[k] / 2;
                        }

                        if (SSnew < ss1)
                        {
                            PP[k] = 1.2 * PP[k];
                        }

                        if (SSnew > ss1)
                        {
                            p[k] = gp;
                        }


                    } while (SSnew > ss1);


                }

                // PASSED A FULL LOOP OF PARAMETERS
                iter = iter + 1;


                if (iter == ITMAX)
                {
                    return;
                }


                // SS is the error at the last accepted value of p[3] and stands for the error of
                // the whole pass.
                if (SS == 0)
                {
                    return;
                }


                // Relative change of the error since the previous pass; SSS starts at 1e10, so the
                // first pass never stops here.
                if (Math.Abs((SSS - SS) / SS) < EPSILON)
                {
                    return;
                }



                SSS = SS;
            }
        }
    }
}
