/*
 * Measures the flux of a star in an elliptical aperture, taking the sky level from an elliptical
 * annulus around it and cleaning that level by repeated 2-sigma rejection. Photom wraps the image
 * in a BufferRallazo, which answers every pixel request with a single grey value. FluxEllipse
 * samples the ellipses on a sub-pixel grid and reads each sample through LecturePixel, which
 * either takes the nearest pixel or blends four neighbours bilinearly. gslwrapper supplies the
 * running mean and standard deviation used in the rejection. TYPE_PIXELS wraps one float pixel
 * value with the product and comparisons the photometry uses.
 */
using System;
using MilaVio.Common.Log;
using MilaVio.Img;
using MilaVio.Resources.Localization;

namespace MilaVio.Common.Tools.JM
{
public class BufferRallazo:IBuffer
    {
        RallazoImageProcess m_img = new RallazoImageProcess();
        public BufferRallazo(RallazoImageProcess img)
        {
            m_img = img;
        }

       /// <summary>
       /// Serves a single grey image as three channels. plane is set to 1, and val2 and val3 are
       /// assigned the very object in val1, so all three outputs hold the GetAt_Safe value at (x,
       /// y) and a change through one shows in the others.
       /// </summary>
       public void getPix(out Int32 plane, out TYPE_PIXELS val1, out TYPE_PIXELS val2, out TYPE_PIXELS val3, Int32 x, Int32 y)
        {
            val1 = new TYPE_PIXELS(); 
            val2 = new TYPE_PIXELS(); 
            val3 = new TYPE_PIXELS();
            plane = 1;
            val1.Set( m_img.GetAt_Safe(x, y));
            val2 = val1;
            val3 = val1;
        }
    }
    /*************************************************************/

    public class Divers
    {
        /// <summary>
        /// Returns 1 for positive x and -1 otherwise, zero included. LecturePixel therefore picks
        /// the lower neighbour when an offset is exactly 0, but that neighbour then gets weight 0.
        /// </summary>
        public static Int32 sgn(double x)
        {
            if (x > 0)
                return 1;
            else
                return -1;
        }
    }
    /*************************************************************/

    class gslwrapper
    {
        /// <summary>
        /// Running mean over every stride-th element. Each step moves m toward the new value by (x
        /// - m)/(i + 1) instead of building one large sum. For 2, 4, 6 with stride 1, m goes 2,
        /// then 3, then 4. A size of 0 returns 0.
        /// </summary>
        public static double Mean(double[] data, uint stride, uint size)
        {
            double m = 0;

            for (uint i = 0; i < size; i++)
            {
                m += (data[i * stride] - m) / (i + 1);
            }

            return m;
        }

        public static double SdWithFixedMean(double[] data, uint stride, uint n, double mean)
        {
            return Math.Sqrt(variance_m(data, stride, n, mean));
        }

        /// <summary>
        /// Scales the population variance by n/(n-1) to give the sample variance. For 2, 4, 6 about
        /// mean 4, the population value 8/3 becomes 4. n must be at least 2 for the factor to be
        /// finite.
        /// </summary>
        public static double variance_m(double[] data, uint stride, uint n, double mean)
        {
            return variance(data, stride, n, mean) * ((double)n / (double)(n - 1));
        }

        /// <summary>
        /// Computes the data's own mean first, then returns the n/(n-1) sample variance. The
        /// four-argument overload instead returns the plain mean of squared deviations.
        /// </summary>
        public static double variance(double[] data, uint stride, uint n)
        {
            double mean = Mean(data, stride, n);
            return variance_m(data, stride, n, mean);
        }

        /// <summary>
        /// Running mean of squared deviations from the given mean, which is the population variance
        /// about that mean. The caller supplies the mean, so it need not be the data's own.
        /// </summary>
        public static double variance(double[] data, uint stride, uint n, double mean)
        {
            double M = 0;

            for (uint i = 0; i < n; i++)
            {
                double x = data[i * stride] - mean;
                M = M + (x * x - M) / (i + 1);
            }

            return M;
        }
        /// <summary>
        /// Fixed-size array wrapper whose stride is always 1. DATA returns the backing array
        /// itself, so writes through the indexer and reads through DATA share the same storage.
        /// </summary>
        public class Vector
        {
            public Int32 size;
            public Int32 stride;
            private double[] data;

            public Vector(Int32 p_size)
            {
                size = p_size;
                data = new double[size];
                stride = 1;

            }

            public double this[int i]
            {
                get { return data[i]; }
                set { data[i] = value; }
            }
            public double[] DATA
            {
                get { return data; }
            }

        }
    }
    /*************************************************************/
    public class Photom
    {
        private mode_lecture_pixel photom_mode;
        IBuffer _buffer;
        /// <summary>
        /// Accepted range for bilinear reads. If any of the four neighbours falls below 0 or above
        /// 32760, LecturePixel throws.
        /// </summary>
        private Limites minmax = new Limites(new TYPE_PIXELS(0.0f), new TYPE_PIXELS(32760.0f));

        public Photom(RallazoImageProcess image)
        {
            _buffer = new BufferRallazo(image);
        }

        /// <summary>
        /// NORMAL reads the nearest pixel, and BILINEAIRE blends the four surrounding pixels.
        /// </summary>
        private enum mode_lecture_pixel { NORMAL, BILINEAIRE };
        public struct point
        {
            public double x;
            public double y;
        }
        /// <summary>
        /// rayon_1 bounds the star region, and rayon_2 and rayon_3 bound the inner and outer edges
        /// of the sky annulus. rapport_yx sets the y-to-x axis ratio, and facteur_ro is the x–y
        /// correlation term that tilts all three ellipses.
        /// </summary>
        public struct ouverture
        {
            public point centre;
            public double rayon_1;
            public double rayon_2;
            public double rayon_3;
            public double rapport_yx;
            public double facteur_ro;
            public override string ToString()
            {
                return "x0=" + centre.x.ToString() + " y0=" + centre.y.ToString()
                     + " ro=" + facteur_ro.ToString() + " r1=" + rayon_1.ToString()
                     + " r2=" + rayon_2.ToString() + " r3=" + rayon_3.ToString() + " ryx=" + rapport_yx.ToString();
            }
        }

        class Limites
        {
            TYPE_PIXELS _minimum;
            TYPE_PIXELS _maximum;
            public Limites(TYPE_PIXELS mini, TYPE_PIXELS maxi)
            {
                _minimum = mini;
                _maximum = maxi;

            }
            public TYPE_PIXELS maximum()
            {
                return _maximum;
            }
            public TYPE_PIXELS minimum()
            {
                return _minimum;
            }
            public void maximum(TYPE_PIXELS m)
            {
                _maximum = m;
            }
            public void minimum(TYPE_PIXELS m)
            {
                _minimum = m;
            }

        }
        public struct flux_ouverture
        {
            public double flux_etoile;
            public double nb_pixels_etoile;
            public double intensite_fond_ciel;
            public double nb_pixels_fond_ciel;
            public double bruit_fond_ciel;
        };


        /// <summary>
        /// Samples a grid of step 1/c pixel over the bounding box of the outer ellipse, and each
        /// sample counts as 1/c² of a pixel. Samples inside the rayon_3 ellipse but not inside the
        /// rayon_2 one are stored as sky. Samples inside the rayon_1 ellipse add to the star sum
        /// and area. A failed read is logged to tracer and the logger together with the aperture,
        /// then rethrown.
        /// </summary>
        public void FluxEllipse(ouverture ouv, Int32 c, out flux_ouverture fouv, RallazoLogger tracer)
        {
            fouv.nb_pixels_fond_ciel = 0;
            double sum = 0.0;
            fouv.nb_pixels_etoile = 0.0;
            double dsubpix = 1.0 / c;

            double idsubpix2 = dsubpix * dsubpix;

            TYPE_PIXELS sommet;
            double x0 = ouv.centre.x;
            double y0 = ouv.centre.y;
            double ro = ouv.facteur_ro;

            // Splits the axis ratio evenly between the two axes. With rapport_yx 4, xr is 2, so a
            // rayon_1 of 3 gives a y semi-axis r1_1 of 6 and an x semi-axis r2_1 of 1.5, whose
            // product is still 3².
            double xr = Math.Sqrt(ouv.rapport_yx);
            double r1_1 = ouv.rayon_1 * xr;
            double r2_1 = ouv.rayon_1 / xr;

            double r1_2 = ouv.rayon_2 * xr;
            double r2_2 = ouv.rayon_2 / xr;

            double r1_3 = ouv.rayon_3 * xr;
            double r2_3 = ouv.rayon_3 / xr;


            // Half-extent of the outer ellipse's bounding box. The tilt widens it by 1/sqrt(1 -
            // ro²), and the result is rounded up to whole pixels, so with ro 0 and r1_3 of 6, r1
            // is 6. facteur_ro must lie strictly between -1 and 1, or the square root gives NaN.
            double r1 = Math.Ceiling(r1_3 / Math.Sqrt(1.0 - ouv.facteur_ro * ouv.facteur_ro));
            double r2 = Math.Ceiling(r2_3 / Math.Sqrt(1.0 - ouv.facteur_ro * ouv.facteur_ro));

            // j'incremente a la main sum et je memorise les valeurs de chaque pixel dans un vecteur photons
            gslwrapper.Vector photons = new gslwrapper.Vector((int)(4 * r1 * r2 * c * c));
            int k = 0;


            for (double j = y0 - r1; j <= y0 + r1; j += dsubpix)
            {
                for (double i = x0 - r2; i <= x0 + r2; i += dsubpix)
                {
                    // Each value is the tilted-ellipse form dx²/a² + dy²/b² − 2ρ·dx·dy/(a·b),
                    // minus 1, which is negative inside the ellipse and zero on its edge. ellipse1
                    // uses the outer sky radius, ellipse2 the inner sky radius, and ellipse3 the
                    // star radius.
                    double ellipse1 = ((i - x0) * (i - x0)) / (r2_3 * r2_3) + ((j - y0) * (j - y0)) / (r1_3 * r1_3) - 2.0 * ro * ((i - x0) * (j - y0)) / (r2_3 * r1_3) - 1.0;
                    double ellipse2 = ((i - x0) * (i - x0)) / (r2_2 * r2_2) + ((j - y0) * (j - y0)) / (r1_2 * r1_2) - 2.0 * ro * ((i - x0) * (j - y0)) / (r2_2 * r1_2) - 1.0;
                    double ellipse3 = ((i - x0) * (i - x0)) / (r2_1 * r2_1) + ((j - y0) * (j - y0)) / (r1_1 * r1_1) - 2.0 * ro * ((i - x0) * (j - y0)) / (r2_1 * r1_1) - 1.0;

                    // A sample is in the annulus when it is inside or on the outer ellipse and on
                    // or outside the inner one.
                    if ((ellipse1 <= 0) && (ellipse2 >= 0))
                    {
                        try
                        {
                            sommet = LecturePixel(i, j);
                        }
                        catch (System.Exception ex)
                        {
                            tracer.LogText(Observation.Process.Common.ERallazoProcessStep.photometry,ex.Message);
                            RallazoLogger.LogError(ex.Message, LogLevel.Basic, false); 
                            RallazoLogger.LogError(ex.StackTrace, LogLevel.Basic, false); 
                            RallazoLogger.LogError(ouv.ToString() + " c=" + c.ToString(), LogLevel.Basic, false);
                            throw;
                        }
                        photons[k] = sommet.Get();
                        k = k + 1;
                        fouv.nb_pixels_fond_ciel += idsubpix2;
                    }
                    if (ellipse3 <= 0)
                    {
                        try
                        {
                            sommet = LecturePixel(i, j);
                        }
                        catch (System.Exception ex)
                        {
                            tracer.LogText(Observation.Process.Common.ERallazoProcessStep.photometry, ex.Message);
                            RallazoLogger.LogError(ex.Message, LogLevel.Basic, false);
                            RallazoLogger.LogError(ex.StackTrace, LogLevel.Basic, false);
                            RallazoLogger.LogError(ouv.ToString() + " c=" + c.ToString(), LogLevel.Basic, false);
                            throw;
                        }

                        // TYPE_PIXELS operator * returns a double, so each sample adds its value
                        // divided by c² to the star sum.
                        sum += sommet * idsubpix2;
                        fouv.nb_pixels_etoile += idsubpix2;
                    }
                }
            }
            // Clipping works in place on the vector's own array. Each pass recomputes the mean and
            // standard deviation over the first N0 values and moves the values within 2·s of the
            // mean to the front. It stops when a pass rejects none, and m and s from that last
            // pass become the sky level and noise. With no sky samples the loop is skipped and
            // both stay 0.
            double[] photons1 = photons.DATA;
            int N0 = k;
            int N1 = N0;
            int sumN0N1 = 0;
            double m = 0;
            double s = 0;


            // iterate while values are being rejected
            while (N1 != 0)
            {
                // calcule la moyenne des valeurs de photons
                m = gslwrapper.Mean(photons1, 1, (uint)N0);
                // calcule l'ecart type des valeurs de photons avec la moyenne fixee à m
                s = gslwrapper.SdWithFixedMean(photons1, 1, (uint)N0, m);
                // calcule |x_i - <x_i>| <=  2 Ecarttype
                // si on remplit les conditions alors on remplit le vecteur photons2 
                int k2 = 0;
                for (int l = 0; l < N0; l++)
                {
                    double x = photons1[l];
                    if (Math.Abs(x - m) <= 2 * s)
                    {
                        photons1[k2] = x;
                        k2 = k2 + 1;
                    }
                }

                N1 = N0 - k2;
                // sumN0N1 accumulates the samples rejected over all passes, and is logged below as
                // a fraction of the k stored.
                sumN0N1 = sumN0N1 + N1;
                N0 = k2;
            }

            tracer.LogText( Observation.Process.Common.ERallazoProcessStep.photometry,String.Format(RallazoStrings.Photom_removedFraction,((double)sumN0N1 / (double)k)));

            // The clipped sky mean times the star area is subtracted from the star sum. For
            // example, a sum of 1000 over an area of 28.3 with a sky mean of 10 gives 1000 − 283 =
            // 717.
            double flux = sum - fouv.nb_pixels_etoile * m;

            fouv.flux_etoile = flux;
            fouv.intensite_fond_ciel = m;
            fouv.bruit_fond_ciel = s;

            tracer.LogText(Observation.Process.Common.ERallazoProcessStep.photometry, String.Format(RallazoStrings.Photom_info1, fouv.nb_pixels_fond_ciel.ToString("0.00"), m.ToString("0.00"), s.ToString("0.00")));
        }



        /// <summary>
        /// In NORMAL mode the pixel at the rounded coordinates is returned. Any read failure is
        /// logged with the requested x and y, then rethrown.
        /// </summary>
        public TYPE_PIXELS LecturePixel(double x, double y)
        {
            TYPE_PIXELS valeur = new TYPE_PIXELS();
            Int32 plane = 0;
            if (photom_mode == mode_lecture_pixel.NORMAL)
            {
                Int32 ix = (Int32)Math.Round(x);
                Int32 iy = (Int32)Math.Round(y);
                try
                {
                    _buffer.getPix(out plane, out valeur, out valeur, out valeur, ix, iy);
                }
                catch (System.Exception ex)
                {
                    RallazoLogger.LogError(ex.Message + " x=" + x.ToString() + " y=" + y.ToString(), LogLevel.Basic, false);
                    valeur.Set(0);
                    throw ex;
                }
            }


            if (photom_mode == mode_lecture_pixel.BILINEAIRE)
            {

                Int32 x0, y0, x1, y1, x2, y2, x3, y3;
                TYPE_PIXELS s00, s01, s10, s11;
                double dx, dy;
                // The signed offsets from the rounded coordinate choose which side the second
                // neighbour lies on, and the base index is the rounded coordinate minus one. For x
                // of 10.3, round gives 10, dx is 0.3, x0 is 9 and x2 is 10, so the weights are 0.7
                // and 0.3.
                dx = x - Math.Round(x);
                dy = y - Math.Round(y);
                x0 = (Int32)(Math.Round(x) - 1);
                y0 = (Int32)(Math.Round(y) - 1);
                x1 = x0; y1 = y0 + Divers.sgn(dy);
                x2 = x0 + Divers.sgn(dx); y2 = y0;
                x3 = x2; y3 = y1;
                dx = Math.Abs(dx);
                dy = Math.Abs(dy);
                try
                {
                    _buffer.getPix(out plane, out s00, out s00, out s00, x0, y0);
                    _buffer.getPix(out plane, out s01, out s01, out s01, x2, y2);
                    _buffer.getPix(out plane, out s10, out s10, out s10, x1, y1);
                    _buffer.getPix(out plane, out s11, out s11, out s11, x3, y3);
                    // A neighbour outside minmax raises an exception here. The catch below logs
                    // it, then throws a new exception that carries only the message.
                    if (s00 < minmax.minimum() || s00 > minmax.maximum() ||
                        s01 < minmax.minimum() || s01 > minmax.maximum() ||
                        s10 < minmax.minimum() || s10 > minmax.maximum() ||
                        s11 < minmax.minimum() || s11 > minmax.maximum())
                    {
                        throw new System.Exception("The pixel (" + Math.Round(x).ToString() + "," + Math.Round(y).ToString()
                           + ") has a value(" + valeur?.ToString() + ") that is out of the range ["
                           + minmax.minimum()?.ToString() + "," + minmax.maximum()?.ToString() + "]");
                    }

                    valeur.Set((1.0 - dx) * (1.0 - dy) * s00.Get() + (1.0 - dx) * dy * s10.Get() +
                                 dx * (1.0 - dy) * s01.Get() + dx * dy * s11.Get());
                }
                catch (System.Exception ex)
                {
                    RallazoLogger.LogError(ex.Message + " x=" + x.ToString() + " y=" + y.ToString(), LogLevel.Basic, false);
                    valeur.Set(0);
                    throw new System.Exception(ex.Message);
                }


            }

            return valeur;
        }




    }

    /// <summary>
    /// Holds one pixel as a float. Set narrows a double to float, the comparison operators compare
    /// the stored floats, and operator * returns a double.
    /// </summary>
    public class TYPE_PIXELS
    {
        private float m_val;
        public TYPE_PIXELS()
        {
            m_val = 0.0f;
        }

        public TYPE_PIXELS(float val)
        {
            m_val = val;
        }
        public static double operator *(TYPE_PIXELS val, double operand)
        {
            return (val.m_val * operand);
        }
        public static bool operator <(TYPE_PIXELS val1, TYPE_PIXELS val2)
        {
            return val1.m_val < val2.m_val;
        }
        public static bool operator >(TYPE_PIXELS val1, TYPE_PIXELS val2)
        {
            return val1.m_val > val2.m_val;
        }
        public void Set(double val)
        {
            m_val = (float)val;
        }
        public float Get()
        {
            return m_val;
        }
    }
}
