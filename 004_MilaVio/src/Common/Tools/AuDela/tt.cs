/*
 * Carries the data types for astrometry, object and pixel tables, image statistics and fit
 * coefficients, and one helper that reads a FITS header key from an acquired image. Apart from
 * allocating the pv rows and reading that key, the types only hold fields that other code fills
 * and reads. No method here ties the types to one another.
 */
using System;
using MilaVio.Img;
using MilaVio.Common.Tools.AuDela;

namespace MilaVio.Common.Tools.AuDela
{
    public class TT_ASTROM
    {
        public double foclen, px, py, crota2, cd11, cd12, cd21, cd22, crpix1, crpix2, crval1, crval2, cdelta1, cdelta2, dec0, ra0;
        public int pv_valid;
        /// <summary>
        /// Jagged array of three rows. The constructor gives each row eleven zeros, so pv[r][i] is
        /// valid for r from 0 to 2 and i from 0 to 10 as soon as the object exists.
        /// </summary>
        public double[][] pv = new double[3][];
        public TT_WCS wcs;
        public TT_ASTROM()
        {
            for (int i = 0; i < pv.Length; i++) pv[i] = new double[11];
        }

    }


    public class tt
    {
        public tt()
        { }

        public static readonly int TT_QSORT = 10000;
        public static readonly string
         tt_tmpfile_ext = "audela_temp";
        public static readonly double TT_LN10 = 2.302585092994046;


        /// <summary>
        /// TT_NO is 1 and TT_YES is 0, so a flag must be compared against these constants and not
        /// tested as non-zero for "yes".
        /// </summary>
        public static int TT_NO = 1;
        public static int TT_YES = 0;

        public class TT_TBL_OBJELIST
        {
            public string load_path = "";
            public string load_name = "";
            public string load_suffix = "";
            public string load_fullname = "";
            public int load_typehdu;
            public int load_hdunum;

            public string save_path = "";
            public string save_name = "";
            public string save_suffix = "";
            public string save_fullname = "";
            public int save_typehdu;
            public int save_hdunum;

            public string extname = "";
            public double extver;
            public int tfields;
            /// <summary>
            /// The fields array and objet are not sized from tfields and nrows here. Code that
            /// fills a table must keep fields.Length equal to tfields and objet.Length equal to
            /// nrows itself.
            /// </summary>
            public nttObjetTableField[] fields;
            public long nrows;
            public nttObjetTableData[] objet;
        }


        public class nttObjetTableField
        {
            public string tform;
            public string ttype;
            public string tunit;
        }
        public class nttObjetTableData
        {
            public int datatypes;
            public double x;
            public double y;
            public EttIDent ident;
            public double flux;
            public double ra, dec;
            public double mag;
            public double background;
            public double fwhmx, fwhmy;
            public double intensity;
            public double ab, posangle;

        }

        public enum EttIDent
        {
            /// <summary>
            /// Several names share a value: TT_SATNO, TT_STAR and TT_SATSTAR are all 1, and
            /// TT_COSMIC and TT_SATCOSMIC are both 2. A stored value cannot tell these apart, and
            /// ToString on such a value yields only one of the names.
            /// </summary>
            TT_SATYES = -1, TT_DUMMY = 0, TT_SATNO = 1, TT_STAR = 1, TT_SATSTAR = 1, TT_COSMIC = 2, TT_SATCOSMIC = 2, TT_SATURATED = -3
        };




        public class tt_imgobjparams
        {
            public int nbStars;
            public double fwhm;
            public double fwhm_sigma;
            /// <summary>
            /// These defaults differ from tt_imgobjstats below: 3 here against 1 there for
            /// sigma_detec, and a 10 percent border here against 50 there.
            /// </summary>
            public double sigma_detec = 3;
            public double sigma_bruit = 1;
            public Int32 bordure_pct = 10;
        };

        public class tt_imgobjstats
        {

            public int nbStars;
            public double fwhm;
            public double fwhm_sigma;
            public double sigma_detec = 1;
            public double sigma_bruit = 1;
            public Int32 bordure_pct = 50;
        }


        public struct TT_TBL_PIXEL
        {
            public int tfields;
            public string tform;
            public string ttype;
            public string tunit;
            public long nrows;
            public int datatypes;
            public double x;
            public double y;
            public tt.EttIDent ident;
        }
        public struct TT_TBL_PIXELIST
        {
            public int tfields;
            public TT_TBL_PIXEL[] pixel;
        }




        public class tt_ima_series_stat
        {
            public double mean;
            public double sigma;
            public double mini;
            public double maxi;
            public Int32 nbpixsat;
            public double bgmean;
            public double bgsigma;
            public double locut;
            /// <summary>
            /// hicut starts at 1, while every other statistic starts at 0 until filled.
            /// </summary>
            public double hicut = 1;
            public double contrast;
        }

        //*********************** structures servant a l'ajustement quadratique ***********

        public class TT_COEFA
        {
            public double[] a = new double[6];
        }
    }

    public class tt_fits1
    {
        /// <summary>
        /// Looks up keyname in the image header. On a hit, value receives the key's value as text
        /// and the method returns true. On a miss it returns false and value stays empty. In both
        /// cases datatype stays 0 and comment and unit stay empty.
        /// </summary>
        static public bool tt_imareturnkeyvalue(RallazoImageAcq p, string keyname, out string value, out int datatype, out string comment, out string unit)
        {
            value = "";
            datatype = 0;
            comment = "";
            unit = "";
            FITS.FitsKey key;
            if (p.m_header.GetKey(keyname, out key))
            {
                value = key.GetValueString();
            }
            else
            {
                return false;
            }
            return true;
        }
    }
}
