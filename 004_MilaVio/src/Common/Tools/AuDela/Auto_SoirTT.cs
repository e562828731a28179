/*
 * Gathers unrelated numeric helpers: a routine that resets two six-value coefficient arrays and
 * converts fluxes of selected entries into magnitudes, a holder of world-coordinate fields,
 * several ways of turning a wavelength or a spectrum into an RGB colour, and a struct of named
 * settings. The colour code runs in one direction: wavelength or spectrum to CIE XYZ, XYZ to
 * linear RGB through a colour-system matrix, then shifting away negative components and scaling or
 * gamma-encoding. LambdaToRGB_method1 reuses the static table and helpers of
 * SpectraColourRendering through inheritance. The only mutable shared state is the blackbodyTemp
 * field, which Main sets before each spectrum integration.
 */
using System;

namespace MilaVio.Common.Tools.AuDela
{
    public class tt_util3
    {
         /// <summary>
         /// Writes a magnitude into every entry of both arrays whose ident is TT_SATNO, then
         /// reports nb and fills a and b. Returns false only if an exception is thrown inside the
         /// try. a and b must hold at least six elements, because they are written before the try
         /// and an index error there is not caught.
         /// </summary>
         public static bool tt_util_focas1(tt.nttObjetTableData[] p_ref, tt.nttObjetTableData[] p_in, double[] a, double[] b, out int nb, int flagtrans)
        {
            nb = 0;
            int satCount, index;
            // Coefficient buffers of 20 doubles; only indices 4 to 9 are read, when they are
            // copied into a and b at the end.
            double[] refCoefs = new double[20];
            double[] inCoefs = new double[20];
            int matchCount = 0;
            string.Format("ref%s.lst", tt.tt_tmpfile_ext);
            string.Format("in%s.lst", tt.tt_tmpfile_ext);
            string.Format("com%s.lst", tt.tt_tmpfile_ext);
            string.Format("dif%s.lst", tt.tt_tmpfile_ext);
            // a and b start as 1,0,0,0,1,0, so every return path, including the exception path,
            // leaves them in that state unless the copy loop at the end runs.
            a[0] = 1.0;
            a[1] = 0.0;
            a[2] = 0.0;
            a[3] = 0.0;
            a[4] = 1.0;
            a[5] = 0.0;
            b[0] = 1.0;
            b[1] = 0.0;
            b[2] = 0.0;
            b[3] = 0.0;
            b[4] = 1.0;
            b[5] = 0.0;
            try
            {
                index = 0;
                satCount = 0;
                double flux;
                double mag;
                for (index = 0; index < p_ref.Length; index++)
                {
                    if (p_ref[index].ident == tt.EttIDent.TT_SATNO)
                    {
                        satCount++;
                        flux = p_ref[index].flux;
                        // Non-positive flux cannot go through the logarithm, so it gets the
                        // sentinel 999.0. Positive flux gives -2.5·ln(flux)/TT_LN10, so flux 1
                        // gives 0 and a larger flux gives a smaller value.
                        mag = ((flux > 0.0) ? (-2.5 * Math.Log(flux) / tt.TT_LN10) : 999.0);
                        p_ref[index].mag = mag;
                    }
                }
                index = 0;
                satCount = 0;
                while (index < p_in.Length)
                {
                    if (p_in[index].ident == tt.EttIDent.TT_SATNO)
                    {
                        satCount++;
                        flux = p_in[index].flux;
                        mag = ((flux > 0.0) ? (-2.5 * Math.Log(flux) / tt.TT_LN10) : 999.0);
                        p_in[index].mag = mag;
                    }
                    index++;
                }
            }
            catch
            {
                // nb is still 0 here, and a and b keep the values set before the try.
                return false;
            }
            // With matchCount at zero, nb is 0 and the method returns early with a and b unchanged
            // from the values set above.
            nb = matchCount;
            if (matchCount == 0)
            {
                return true;
            }
            // Copies refCoefs[4..9] into a[0..5] and inCoefs[4..9] into b[0..5].
            index = 0;
            while (index < 6)
            {
                a[index] = refCoefs[index + 4];
                b[index] = inCoefs[index + 4];
                index++;
            }
            return true;
        }        
    }
    /// <summary>
    /// Plain data holder with public fields named after FITS world-coordinate keywords plus site
    /// and optics values; no code here reads or validates them.
    /// </summary>
    public class TT_WCS
    {
        /// <summary>
        /// Gives each of the three pv rows its own array of 11 doubles, so pv[i][j] can be written
        /// without a null check for i in 0..2 and j in 0..10.
        /// </summary>
        public TT_WCS()
        {
            for (int i = 0; i < pv.Length; i++)
            {
                pv[i] = new double[11];
            }
        }

        public int valid;

        /// <summary>
        /// Text values are kept in fixed-size char buffers (20 or 30 chars) rather than strings, so
        /// writers must respect those lengths.
        /// </summary>
        public char[] equinox = new char[20];

        public double crpix1;

        public double crpix2;

        public double crval1;

        public double crval2;

        public double cdelt1;

        public double cdelt2;

        public double crota2;

        public double cd11;

        public double cd12;

        public double cd21;

        public double cd22;

        public char[] radecsys = new char[20];

        public int wcsaxes;

        public char[] ctype1 = new char[20];

        public char[] ctype2 = new char[20];

        public char[] cunit1 = new char[20];

        public char[] cunit2 = new char[20];

        public double lonpole;

        public double pi;

        public double dr;

        public double phip;

        public double r1;

        public double r2;

        public double rap;

        public double decp;

        public double cosdecp;

        public double sindecp;

        public double sm11;

        public double sm12;

        public double sm21;

        public double sm22;

        public char[] date = new char[30];

        public char[] home = new char[30];

        public double pressure_Pa;

        public double temperature_K;

        public double humidity_percent;

        public double wavelength_nm;

        public double foclen;

        public double pixsize1;

        public double pixsize2;

        public double dec0;

        public double ra0;

        public int pv_valid;

        public double[][] pv = new double[3][];
    }
}

#region MilaVio.Common.Tools.LambdaToRGB

namespace MilaVio.Common.Tools.LambdaToRGB
{
    class LambdaToRGB_method2
    {
        /// <summary>
        /// Takes the wavelength in the units the fit expects, with no range check, and packs the
        /// gamma-encoded channels into one int as 0xRRGGBB. Example: channels (1, 0.5, 0) give
        /// 255&lt;&lt;16 | 127&lt;&lt;8 | 0, since 0.5·255 truncates to 127.
        /// </summary>
        public static int wavelengthToRGB(double wavelength)
        {
            double[] rgb = srgbXYZ2RGB(cie1931WavelengthToXYZFit(wavelength));
            // Each channel is already clamped to [0,1], so the masks keep it within one byte and
            // bits above 23 stay zero.
            return unchecked(0
                | ((int)(rgb[0] * 255.0) & 255) << 16
                | ((int)(rgb[1] * 255.0) & 255) << 8
                | ((int)(rgb[2] * 255.0) & 255));
        }
        /// <summary>
        /// This overload takes a value ten times the one the fit uses (5500 becomes 550) and writes
        /// channels in [0,1] instead of packed bytes.
        /// </summary>
        public static void wavelengthToRGB(double wavelength, out double red, out double green, out double blue)
        {
            // Inputs below 4000 or above 7000 return white (1,1,1) instead of a computed colour.
            if (wavelength < 4000.0 || wavelength > 7000.0)
            {
                red = green = blue = 1.0;
                return;
            }
            double[] rgb = srgbXYZ2RGB(cie1931WavelengthToXYZFit(wavelength/10.0));
            red = rgb[0];
            green = rgb[1];
            blue = rgb[2];
        }

        /// <summary>
        /// Maps XYZ to gamma-encoded sRGB in [0,1]; a negative linear channel, which means an
        /// out-of-gamut colour, ends up as 0 and is not shifted.
        /// </summary>
        public static double[] srgbXYZ2RGB(double[] xyz)
        {
            double xyz_x = xyz[0], xyz_y = xyz[1], xyz_z = xyz[2];
            //XYZ->RGB conversion matrix for D65 white point and sRGB/HDTV primaries
            double r0 = 3.2406255 * xyz_x +-1.537208 * xyz_y +-0.4986286 * xyz_z;
            double g0 =-0.9689307 * xyz_x + 1.8757561 * xyz_y + 0.0415175 * xyz_z;
            double b0 = 0.0557101 * xyz_x +-0.2040211 * xyz_y + 1.0569959 * xyz_z;
            return new double[] { srgbXYZ2RGBPostprocess(r0), srgbXYZ2RGBPostprocess(g0), srgbXYZ2RGBPostprocess(b0) };
        }

        static double srgbXYZ2RGBPostprocess(double c)
        {
            // Clamping comes first, so Math.Pow never sees a negative base and the output stays in
            // [0,1].
            c = c > 1.0 ? 1.0 : c < 0.0 ? 0.0 : c;
            // sRGB transfer curve: linear below 0.0031308, power 1/2.4 above. Example: 0.5 gives
            // 1.055·0.5^0.4167 − 0.055 ≈ 0.735.
            c = c <= 0.0031308 ? c* 12.92 : 1.055 * Math.Pow(c, 1.0/2.4) - 0.055;
            return c;
        }

        /// <summary>
        /// Approximates the three colour-matching functions as sums of Gaussians whose width
        /// differs on each side of the centre, chosen by comparing wave with that centre. The
        /// result is not normalised.
        /// </summary>
        public static double[] cie1931WavelengthToXYZFit(double wavelength)
        {
            double wave = wavelength;
            double x;
            double y;
            double z;

            //x
            {
                // The x curve subtracts a small third lobe near 501.1, so x can dip slightly below
                // zero there.
                double t1 = (wave - 442.0) * ((wave < 442.0) ? 0.0624 : 0.0374);
                double t2 = (wave - 599.8) * ((wave < 599.8) ? 0.0264 : 0.0323);
                double t3 = (wave - 501.1) * ((wave < 501.1) ? 0.0490 : 0.0382);
                x = 0.362 * Math.Exp(-0.5 * t1 * t1) + 1.056 * Math.Exp(-0.5 * t2 * t2) - 0.065 * Math.Exp(-0.5 * t3 * t3);
            }

            //y
            {
                // Example at wave 568.8: t1 is 0 and t2 = 37.9·0.0322 ≈ 1.220, so y ≈ 0.821 +
                // 0.286·e^(−0.744) ≈ 0.957.
                double t1 = (wave - 568.8) * ((wave < 568.8) ? 0.0213 : 0.0247);
                double t2 = (wave - 530.9) * ((wave < 530.9) ? 0.0613 : 0.0322);
                y = 0.821 * Math.Exp(-0.5 * t1 * t1) + 0.286 * Math.Exp(-0.5 * t2 * t2);
            }

            //z
            {
                double t1 = (wave - 437.0) * ((wave < 437.0) ? 0.0845 : 0.0278);
                double t2 = (wave - 459.0) * ((wave < 459.0) ? 0.0385 : 0.0725);
                z = 1.217 * Math.Exp(-0.5 * t1 * t1) + 0.681 * Math.Exp(-0.5 * t2 * t2);
            }

            return new double[] { x,y,z };
        }
    }

    /// <summary>
    /// Colour-system definitions and conversions from chromaticity or spectrum to RGB, plus a demo
    /// Main that prints blackbody colours.
    /// </summary>
    class SpectraColourRendering
    {
        public class Point { public double X; public double Y; public Point(double x, double y) { X = x; Y = y; } }

        /// <summary>
        /// Each primary and the white point are given as CIE xy chromaticities; z is derived as 1 −
        /// x − y wherever it is needed.
        /// </summary>
        public class ColourSystem
        {
            public string Name;
            public Point Red;
            public Point Green;
            public Point Blue;
            public Point White;
            public double Gamma;

            public ColourSystem(string name, Point red, Point green, Point blue, Point white, double gamma)
            {
                Name = name;
                Red = red;
                Green = green;
                Blue = blue;
                White = white;
                Gamma = gamma;
            }


            public ColourSystem(string name, double xRed, double yRed, double xGreen, double yGreen, double xBlue, double yBlue, Point white, double gamma)
                : this(name, new Point(xRed, yRed), new Point(xGreen, yGreen), new Point(xBlue, yBlue), white, gamma)
            {
            }
        }

        static readonly Point IlluminantC = new Point(0.3101, 0.3162);       /* For NTSC television */
        static readonly Point IlluminantD65 = new Point(0.3127, 0.3291);      /* For EBU and SMPE */
        static readonly Point IlluminantE = new Point(0.33333333, 0.33333333);/* CIE equal-energy illuminant */

        /// <summary>
        /// Zero is used as a marker, not a real exponent: gamma_correct applies the Rec. 709 curve
        /// when Gamma equals it and a plain power law otherwise. Every system below uses it.
        /// </summary>
        static readonly double GAMMA_REC709 = 0;                /* Rec. 709 */

        protected static ColourSystem NTSCsystem = new ColourSystem(
                   "NTSC", 0.67, 0.33, 0.21, 0.71, 0.14, 0.08,
                           IlluminantC, GAMMA_REC709);
        protected static ColourSystem EBUsystem = new ColourSystem(
                   "EBU (PAL/SECAM)", 0.64, 0.33, 0.29, 0.60, 0.15, 0.06,
                           IlluminantD65, GAMMA_REC709);
        protected static ColourSystem SMPTEsystem = new ColourSystem(
                   "SMPTE", 0.630, 0.340, 0.310, 0.595, 0.155, 0.070,
                           IlluminantD65, GAMMA_REC709);
        protected static ColourSystem HDTVsystem = new ColourSystem(
                   "HDTV", 0.670, 0.330, 0.210, 0.710, 0.150, 0.060,
                           IlluminantD65, GAMMA_REC709);
        protected static ColourSystem CIEsystem = new ColourSystem(
                   "CIE", 0.7355, 0.2645, 0.2658, 0.7243, 0.1669, 0.0085,
                           IlluminantE, GAMMA_REC709);
        protected static ColourSystem Rec709system = new ColourSystem(
                   "CIE REC 709", 0.64, 0.33, 0.30, 0.60, 0.15, 0.06,
                           IlluminantD65, GAMMA_REC709);



        /// <summary>
        /// Converts CIE 1976 u′v′ to xy; it is the algebraic inverse of xy_to_upvp.
        /// </summary>
        void upvp_to_xy(double up, double vp, out double xc, out double yc)
        {
            xc = (9.0 * up) / ((6.0 * up) - (16.0 * vp) + 12.0);
            yc = (4.0 * vp) / ((6.0 * up) - (16.0 * vp) + 12.0);
        }


        /// <summary>
        /// Converts xy to CIE 1976 u′v′, using the same denominator for both outputs.
        /// </summary>
        void xy_to_upvp(double xc, double yc, out double up, out double vp)
        {
            up = (4.0 * xc) / ((-2.0 * xc) + (12.0 * yc) + 3.0);
            vp = (9.0 * yc) / ((-2.0 * xc) + (12.0 * yc) + 3.0);
        }

        /*
         * The CIE colour matching function for 380 - 780 nm in 5 nm intervals
         */
        public static readonly double[][] CIE_COLOUR_MATCH = new double[][]
            {
                new double[] { 0.0014,0.0000,0.0065 }, new double[] { 0.0022,0.0001,0.0105 }, new double[] { 0.0042,0.0001,0.0201 },
                new double[] { 0.0076,0.0002,0.0362 }, new double[] { 0.0143,0.0004,0.0679 }, new double[] { 0.0232,0.0006,0.1102 },
                new double[] { 0.0435,0.0012,0.2074 }, new double[] { 0.0776,0.0022,0.3713 }, new double[] { 0.1344,0.0040,0.6456 },
                new double[] { 0.2148,0.0073,1.0391 }, new double[] { 0.2839,0.0116,1.3856 }, new double[] { 0.3285,0.0168,1.6230 },
                new double[] { 0.3483,0.0230,1.7471 }, new double[] { 0.3481,0.0298,1.7826 }, new double[] { 0.3362,0.0380,1.7721 },
                new double[] { 0.3187,0.0480,1.7441 }, new double[] { 0.2908,0.0600,1.6692 }, new double[] { 0.2511,0.0739,1.5281 },
                new double[] { 0.1954,0.0910,1.2876 }, new double[] { 0.1421,0.1126,1.0419 }, new double[] { 0.0956,0.1390,0.8130 },
                new double[] { 0.0580,0.1693,0.6162 }, new double[] { 0.0320,0.2080,0.4652 }, new double[] { 0.0147,0.2586,0.3533 },
                new double[] { 0.0049,0.3230,0.2720 }, new double[] { 0.0024,0.4073,0.2123 }, new double[] { 0.0093,0.5030,0.1582 },
                new double[] { 0.0291,0.6082,0.1117 }, new double[] { 0.0633,0.7100,0.0782 }, new double[] { 0.1096,0.7932,0.0573 },
                new double[] { 0.1655,0.8620,0.0422 }, new double[] { 0.2257,0.9149,0.0298 }, new double[] { 0.2904,0.9540,0.0203 },
                new double[] { 0.3597,0.9803,0.0134 }, new double[] { 0.4334,0.9950,0.0087 }, new double[] { 0.5121,1.0000,0.0057 },
                new double[] { 0.5945,0.9950,0.0039 }, new double[] { 0.6784,0.9786,0.0027 }, new double[] { 0.7621,0.9520,0.0021 },
                new double[] { 0.8425,0.9154,0.0018 }, new double[] { 0.9163,0.8700,0.0017 }, new double[] { 0.9786,0.8163,0.0014 },
                new double[] { 1.0263,0.7570,0.0011 }, new double[] { 1.0567,0.6949,0.0010 }, new double[] { 1.0622,0.6310,0.0008 },
                new double[] { 1.0456,0.5668,0.0006 }, new double[] { 1.0026,0.5030,0.0003 }, new double[] { 0.9384,0.4412,0.0002 },
                new double[] { 0.8544,0.3810,0.0002 }, new double[] { 0.7514,0.3210,0.0001 }, new double[] { 0.6424,0.2650,0.0000 },
                new double[] { 0.5419,0.2170,0.0000 }, new double[] { 0.4479,0.1750,0.0000 }, new double[] { 0.3608,0.1382,0.0000 },
                new double[] { 0.2835,0.1070,0.0000 }, new double[] { 0.2187,0.0816,0.0000 }, new double[] { 0.1649,0.0610,0.0000 },
                new double[] { 0.1212,0.0446,0.0000 }, new double[] { 0.0874,0.0320,0.0000 }, new double[] { 0.0636,0.0232,0.0000 },
                new double[] { 0.0468,0.0170,0.0000 }, new double[] { 0.0329,0.0119,0.0000 }, new double[] { 0.0227,0.0082,0.0000 },
                new double[] { 0.0158,0.0057,0.0000 }, new double[] { 0.0114,0.0041,0.0000 }, new double[] { 0.0081,0.0029,0.0000 },
                new double[] { 0.0058,0.0021,0.0000 }, new double[] { 0.0041,0.0015,0.0000 }, new double[] { 0.0029,0.0010,0.0000 },
                new double[] { 0.0020,0.0007,0.0000 }, new double[] { 0.0014,0.0005,0.0000 }, new double[] { 0.0010,0.0004,0.0000 },
                new double[] { 0.0007,0.0002,0.0000 }, new double[] { 0.0005,0.0002,0.0000 }, new double[] { 0.0003,0.0001,0.0000 },
                new double[] { 0.0002,0.0001,0.0000 }, new double[] { 0.0002,0.0001,0.0000 }, new double[] { 0.0001,0.0000,0.0000 },
                new double[] { 0.0001,0.0000,0.0000 }, new double[] { 0.0001,0.0000,0.0000 }, new double[] { 0.0000,0.0000,0.0000 }
            };

        /*
         *   Convert from xyz to rgb for a specific colour system.
         */
        public static void xyz_to_rgb(ColourSystem cs, double xc, double yc, double zc,
                             out double r, out double g, out double b)
        {
            // Row i of CIE_COLOUR_MATCH holds x̄, ȳ, z̄ at 380 + 5·i nm, which is the index rule
            // that GetRGB and Spectrum_to_xyz rely on.
            double xr = cs.Red.X;
            double yr = cs.Red.Y;
            // Primary and white z values follow from x + y + z = 1.
            double zr = 1.0 - (xr + yr);

            double xg = cs.Green.X;
            double yg = cs.Green.Y;
            double zg = 1.0 - (xg + yg);

            double xb = cs.Blue.X;
            double yb = cs.Blue.Y;
            double zb = 1.0 - (xb + yb);

            double xw = cs.White.X;
            double yw = cs.White.Y;
            double zw = 1.0 - (xw + yw);

            // xyz -> rgb matrix, before scaling to the white point
            double rX = yg * zb - yb * zg;
            // Each row is a cross product of two primaries, giving the adjugate of the primaries
            // matrix, which inverts it up to a common factor removed by the white scaling below.
            double rY = xb * zg - xg * zb;
            double rZ = xg * yb - xb * yg;

            double gX = yb * zr - yr * zb;
            double gY = xr * zb - xb * zr;
            double gZ = xb * yr - xr * yb;

            double bX = yr * zg - yg * zr;
            double bY = xg * zr - xr * zg;
            double bZ = xr * yg - xg * yr;

            // White scaling factors
            double rw = (rX * xw + rY * yw + rZ * zw) / yw;
            double gw = (gX * xw + gY * yw + gZ * zw) / yw;
            double bw = (bX * xw + bY * yw + bZ * zw) / yw;

            // After this division each row dotted with (xw/yw, 1, zw/yw) equals 1, so the white
            // point with luminance 1 maps to r = g = b = 1.
            rX /= rw;
            rY /= rw;
            rZ /= rw;

            gX /= gw;
            gY /= gw;
            gZ /= gw;

            bX /= bw;
            bY /= bw;
            bZ /= bw;

            // Results are linear and unclamped; components can be negative or above 1 for colours
            // outside the system's gamut.
            r = rX * xc + rY * yc + rZ * zc;
            g = gX * xc + gY * yc + gZ * zc;
            b = bX * xc + bY * yc + bZ * zc;
        }

        /// <summary>
        /// A colour is in gamut when no component is negative; there is no upper bound.
        /// </summary>
        bool inside_gamut(double r, double g, double b)
        {
            return (r >= 0 && g >= 0 && b >= 0);
        }

        /// <summary>
        /// Adds the magnitude of the most negative component to all three, so the smallest becomes
        /// 0. Example: (−0.2, 0.5, 0.7) becomes (0, 0.7, 0.9) and the method returns false; it
        /// returns true when nothing was negative and nothing changed.
        /// </summary>
        public static bool constrain_rgb(ref double r, ref double g, ref double b)
        {
            // Starts from min(0, r), so w ends as min(0, r, g, b) and stays 0 when all components
            // are non-negative.
            double w = (0 < r) ? 0 : r;
            w = (w < g) ? w : g;
            w = (w < b) ? w : b;
            w = -w;
            if (w > 0)
            {
                r += w; g += w; b += w;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gamma-encodes one linear component in place, choosing the curve from cs.Gamma.
        /// </summary>
        void gamma_correct(ColourSystem cs, ref double c)
        {
            double gamma = cs.Gamma;

            if (gamma == GAMMA_REC709)
            {
                /* Rec. 709 gamma correction. */
                double cc = 0.018;

                // Below 0.018 a straight line is used whose slope (≈4.5) makes it meet the power
                // curve at 0.018. Example above it: 0.5 gives 1.099·0.5^0.45 − 0.099 ≈ 0.706.
                if (c < cc)
                {
                    c *= ((1.099 * Math.Pow(cc, 0.45)) - 0.099) / cc;
                }
                else
                {
                    c = (1.099 * Math.Pow(c, 0.45)) - 0.099;
                }
            }
            else
            {
                /* Nominal gamma correction. */
                c = Math.Pow(c, 1.0 / gamma);
            }
        }

        void gamma_correct_rgb(ColourSystem cs, ref double r, ref double g, ref double b)
        {
            gamma_correct(cs, ref r);
            gamma_correct(cs, ref g);
            gamma_correct(cs, ref b);
        }

        /*
         * Normalize the rgb values by dividing by the maximum.
         *
         */
        public static void norm_rgb(ref double r, ref double g, ref double b)
        {
            // Scales so the largest component becomes 1 while keeping ratios; when all are 0 or
            // negative nothing is changed, which avoids dividing by zero or flipping signs.
            var greatest = Math.Max(r, Math.Max(g, b));

            if (greatest > 0)
            {
                r /= greatest;
                g /= greatest;
                b /= greatest;
            }
        }

        /// <summary>
        /// Samples the callback at 380, 385, …, 780 nm, which is 81 samples matching the 81 table
        /// rows, and returns chromaticities with x + y + z = 1. A spectrum that is zero at every
        /// sample gives 0/0, so all three outputs are NaN.
        /// </summary>
        public static void Spectrum_to_xyz(Func<double,double> spec_intens, out double x, out double y, out double z)

        {
            int i;
            double wl;
            double X = 0.0, Y = 0.0, Z = 0.0;
            // The 780.1 bound ensures the 780 nm sample is included; i moves in step with wl, so
            // row i matches wl = 380 + 5·i.
            for (wl = 380, i = 0; (wl <= 780.1); wl += 5, i++) {
                double Me = spec_intens.Invoke(wl);
                X += Me * CIE_COLOUR_MATCH[i][0];
                Y += Me * CIE_COLOUR_MATCH[i][1];
                Z += Me * CIE_COLOUR_MATCH[i][2];
            }
            var XYZ = (X + Y + Z);
            x = X / XYZ;
            y = Y / XYZ;
            z = Z / XYZ;
        }



        /// <summary>
        /// Temperature in kelvin read by blackbody_spectrum; callers must set it before
        /// integrating, as Main does on each pass.
        /// </summary>
        double blackbodyTemp = 5000.0;
        /// <summary>
        /// Planck spectral radiance for blackbodyTemp, taking the wavelength in nanometres; only
        /// the shape matters, since Spectrum_to_xyz normalises.
        /// </summary>
        double blackbody_spectrum(double wavelength)
        {
            double wlm = wavelength * 1.0e-9;   /* Wavelength in meters */

            // The numbers are Planck's first and second radiation constants in SI units, which is
            // why the wavelength is first converted to metres.
            return (3.74183e-16 * Math.Pow(wlm, -5.0)) /
                (Math.Exp(1.4388e-2 / (wlm * blackbodyTemp)) - 1.0);
        }

        /// <summary>
        /// Prints the chromaticity and normalised SMPTE RGB for 19 temperatures from 1000 K to
        /// 10000 K in steps of 500 K; it applies no gamma.
        /// </summary>
        public int Main()
        {
            double k, x, y, z, red, green, blue;
            ColourSystem cs = SMPTEsystem;
            bool constrained;

            Console.WriteLine("Temperature       x      y      z       R     G     B\n");
            Console.WriteLine("-----------    ------ ------ ------   ----- ----- -----\n");
            for (k = 1000; k <= 10000; k += 500.0)
            {
                // Must precede Spectrum_to_xyz, because the lambda reads the field through
                // blackbody_spectrum.
                blackbodyTemp = k;
                Spectrum_to_xyz((x1) => blackbody_spectrum(x1), out x, out y, out z);
                xyz_to_rgb(cs, x, y, z, out red, out green, out blue);
                Console.WriteLine("  {0,5:F0} K      {1:F4} {2:F4} {3:F4}   ", new object[] { k, x, y, z });
                // Constraining must come before normalising; otherwise a negative channel would be
                // divided by the maximum and stay negative.
                constrained = constrain_rgb(ref red, ref green, ref blue);
                norm_rgb(ref red, ref green, ref blue);
                if (constrained)
                    Console.WriteLine("{0:F3} {1:F3} {2:F3} (Approximation)\n", red, green, blue);
                else Console.WriteLine("{0:F3} {1:F3} {2:F3}\n", red, green, blue);
            }
            return 0;
        }
    }


    class LambdaToRGB_method1 : SpectraColourRendering
    {
        /// <summary>
        /// Converts a wavelength given in ångströms to a normalised RGB colour by linearly
        /// interpolating the tabulated matching functions and passing the result through the CIE
        /// system matrix. Values outside 4000 to 7000 give white.
        /// </summary>
        public static void GetRGB(double lambda_ang, out double red, out double green, out double blue)
        {
            var lambda_nm = lambda_ang / 10.0;

            // fi is the fractional row index. Example: 5520 Å gives 552 nm and fi = 34.4.
            double fi = (lambda_nm - 380.0) / 5.0;

            if (lambda_ang < 4000 || fi < 0)
            {
                fi = 0;
                red = green = blue = 1;
                return;
            }
            // Within 4000 to 7000 Å, fi lies between 4 and 64, so fi_p never passes the last row.
            if (lambda_ang > 7000 || fi >= CIE_COLOUR_MATCH.Length - 1)
            {
                fi = CIE_COLOUR_MATCH.Length - 2;
                red = green = blue = 1;
                return;
            }

            // In the example, rows 34 (550 nm) and 35 (555 nm) bracket the input and ctmp = (552 −
            // 550)/5 = 0.4.
            var fi_m = (int)Math.Floor(fi);
            var fi_p = fi_m + 1;

            var ww1 = fi_m * 5 + 380;
            var ww2 = fi_p * 5 + 380;

            // Interpolation entre 2 valeurs tabulees

            var ctmp = (lambda_nm - ww1) / (ww2 - ww1);

            // Each component is interpolated between the two bracketing rows by the same weight
            // ctmp.
            var X = CIE_COLOUR_MATCH[fi_m][0]
                        + (CIE_COLOUR_MATCH[fi_p][0] - CIE_COLOUR_MATCH[fi_m][0])
                          * ctmp;
            var Y = CIE_COLOUR_MATCH[fi_m][1]
                        + (CIE_COLOUR_MATCH[fi_p][1] - CIE_COLOUR_MATCH[fi_m][1])
                          * ctmp;
            var Z = CIE_COLOUR_MATCH[fi_m][2]
                        + (CIE_COLOUR_MATCH[fi_p][2] - CIE_COLOUR_MATCH[fi_m][2])
                          * ctmp;

            // Passage a XYZ --> RVB

            xyz_to_rgb(CIEsystem, X, Y, Z, out red, out green, out blue);

            // Both branches normalise, so the output always has its largest channel at 1 whether
            // or not a shift was applied.
            if (constrain_rgb(ref red, ref green, ref blue))
            {
                norm_rgb(ref red, ref green, ref blue);
            }
            else
            {
                norm_rgb(ref red, ref green, ref blue);
            }
        }


    }
}
#endregion
#region MilaVio.Common.Tools.Isis
namespace MilaVio.Common.Tools.Isis
{
    public class Global
    {
        /// <summary>
        /// Plain value type of named integer and double settings grouped by the original comments;
        /// nothing here reads or checks them, and a default instance has every field zero.
        /// </summary>
        public struct ESHEL
        {
            // Source thar
            public int ordre_ref, ordre_ref_y;
            public int imax, jmax;
            public int seuil_ordre, box_search, wide_y;

            public int min_order, max_order;
            public double lambda_ref;
            public int thar_ref_x;
            public double delta_pos_x;

            // Parametres instrumentaux
            public double alpha, gamma, m, focale, pixel;

            public int bordure, nb_iter, spline_degre, calib_degre;
            public double coef_sigma; public int iter_sigma;

            // Image Resultat
            public int crop_y;

            //sigma260
            public int sh, sb;

            //m90.3
            public double lambda1, lambda2, lambda3;
            public int ordre1, ordre2, ordre3;

            public int cosmic_ray;

            public double resolution;
        }
    }
}

#endregion
