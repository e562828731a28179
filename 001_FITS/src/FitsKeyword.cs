using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FITS.Resources;
using FITS.Log;
using System.Globalization;

namespace FITS
{
    /// <summary>
    /// Instance of a fits keyword. It contains basic fits parsing, but with
    /// each strongly type value.
    /// </summary>
    public class FitsKey
    {
        /// <summary>
        /// A fits keyword is defined as either: string key, string value, integer value, real/double value or a
        /// boolean value. Flag is a keyword with no value.
        /// </summary>
        public FitsKeyType TYPE;

        /// <summary>
        /// Keyword name
        /// </summary>
        public string KEYWORD = "";

        /// <summary>
        /// an object that can be cast to one of: {string key, string value, integer value, real/double value,
        /// boolean value}
        /// </summary>
        public Object KEYVALUE = new Object();
         

        /// <summary>
        /// output format - basically for how appended to file
        /// </summary>
        public string FORMAT = String.Empty;

        /// <summary>
        /// descriptive comment about this key
        /// </summary>
        public string COMMENT = "";

        public static readonly int s_fitsKeyStrLen = 80;
        static readonly string s_valueIndicator = "= ";
        public static readonly int s_numeric_value_len = 20;

        /// <summary>
        /// fits key
        /// </summary>
        public FitsKey()
        {
        }

        /// <summary>
        /// fits key
        /// </summary>
        /// <param name="keyword">fits keyword</param>
        public FitsKey(string keyword)
        {
            // The key starts as a flag. The typed constructors then call a value setter, which
            // replaces this type.
            KEYWORD = keyword;
            TYPE = FitsKeyType.FLAG;

            // A default comment is taken from the shared comment table when the keyword has one;
            // otherwise it stays empty.
            if (FitsComments.DIC_COMMENT.ContainsKey(keyword))
                COMMENT = FitsComments.DIC_COMMENT[keyword];
        }

        /// <summary>
        /// fits key
        /// </summary>
        /// <param name="keyword">fits keyword</param>
        /// <param name="val">key value</param>
        public FitsKey(string keyword, bool val)
            : this(keyword)
        {
            KEYVAL_BOOL = val;
        }

        /// <summary>
        /// fits key
        /// </summary>
        /// <param name="keyword">fits keyword</param>
        /// <param name="val">key value</param>
        public FitsKey(string keyword, string val): this(keyword)
        {
            KEYVAL_STR = val;
        }

        /// <summary>
        /// fits key
        /// </summary>
        /// <param name="keyword">fits keyword</param>
        /// <param name="val">key value</param>
        /// <param name="format">output format string (for integer keys)</param>
        public FitsKey(string keyword, int val, string format = "")
            : this(keyword)
        {
            KEYVAL_INT = val;
            FORMAT = format;
        }

        /// <summary>
        /// fits key
        /// </summary>
        /// <param name="keyword">fits keyword</param>
        /// <param name="val">key value</param>
        /// <param name="format">output format string (for real/double keys)</param>
        public FitsKey(string keyword, double val, string format = "")
            : this(keyword)
        {
            KEYVAL_DOUBLE = val;
            FORMAT = format;
        }


        /// <summary>
        /// string key value
        /// </summary>
        public string KEYVAL_STR
        {
            // This returns null when the stored value is not a string, for example after one of
            // the numeric setters.
            get { return KEYVALUE as string; }
            set { KEYVALUE = value; TYPE = FitsKeyType.STRING; }
        }

        /// <summary>
        /// integer key value
        /// </summary>
        public int KEYVAL_INT
        {
            get
            {
                switch (TYPE)
                {
                    case FitsKeyType.DOUBLE:
                        // A real value is truncated toward zero, so 2.9 gives 2 and -2.9 gives -2.
                        return (int)KEYVAL_DOUBLE;
                    case FitsKeyType.INTEGER:
                        return (int)KEYVALUE;
                    case FitsKeyType.BOOLEAN:
                        return KEYVAL_BOOL ? 1 : 0;
                    default:
                        // Strings and flags read as 0 here. Unlike KEYVAL_DOUBLE, this getter does
                        // not parse strings.
                        return 0;
                }
            }
            set { KEYVALUE = value; TYPE = FitsKeyType.INTEGER; }
        }

        /// <summary>
        /// real/double key value
        /// </summary>
        public double KEYVAL_DOUBLE
        {
            get
            {
                switch (TYPE)
                {
                    case FitsKeyType.DOUBLE:
                        return (double)KEYVALUE;
                    case FitsKeyType.INTEGER:
                        return KEYVAL_INT;
                    case FitsKeyType.BOOLEAN:
                        return KEYVAL_BOOL ? 1 : 0;
                    case FitsKeyType.STRING:
                        double val;
                        // NumberStyles.Number accepts signs, decimal points and thousands
                        // separators, but not exponents. "1.5E3" therefore gives NaN.
                        if (double.TryParse(KEYVAL_STR, NumberStyles.Number, CultureInfo.InvariantCulture, out val))
                        {
                            return val;
                        }
                        else
                        {
                            return double.NaN;
                        }
                    default:
                        // A flag has no numeric value, so it reads as NaN.
                        return double.NaN;
                }
            }
            set { KEYVALUE = value; TYPE = FitsKeyType.DOUBLE; }
        }

        /// <summary>
        /// boolean key value
        /// </summary>
        public bool KEYVAL_BOOL
        {
            get
            {
                switch (TYPE)
                {
                    case FitsKeyType.DOUBLE:
                        return KEYVAL_DOUBLE != 0;
                    case FitsKeyType.INTEGER:
                        return KEYVAL_INT != 0;
                    case FitsKeyType.BOOLEAN:
                        return (bool)KEYVALUE;
                    default:
                        // Strings and flags read as false. A string value of "T" is not
                        // interpreted here.
                        return false;
                }
            }
            set { KEYVALUE = value; TYPE = FitsKeyType.BOOLEAN; }
        }

        /// <summary>
        /// gets the value as a string
        /// </summary>
        /// <returns>
        /// the key value as a string
        /// </returns>
        public string GetValueString()
        {
            switch (TYPE)
            {
                case FitsKeyType.INTEGER:
                    // Without a format the integer uses the current culture, while a given format
                    // uses the invariant culture.
                    return (String.IsNullOrEmpty(FORMAT)) ?
                        KEYVAL_INT.ToString() : KEYVAL_INT.ToString(FORMAT, CultureInfo.InvariantCulture);
                case FitsKeyType.DOUBLE:
                    return (String.IsNullOrEmpty(FORMAT)) ?
                        KEYVAL_DOUBLE.ToString(CultureInfo.InvariantCulture).Replace('E', 'D') :
                        KEYVAL_DOUBLE.ToString(FORMAT, CultureInfo.InvariantCulture).Replace('E', 'D');
                case FitsKeyType.FLAG:
                    return "";
                case FitsKeyType.STRING:
                    return KEYVAL_STR;
                case FitsKeyType.BOOLEAN:
                    // This gives "True" or "False", unlike the T or F written to header lines.
                    return KEYVAL_BOOL.ToString();
                default:
                    return base.ToString();
            }
        }

        /// <summary>
        /// Overrides ToString
        /// </summary>
        /// <returns>
        /// the key value as a string
        /// </returns>
        public override string ToString()
        {
            string value = GetValueString();

            // A flag, or an empty string value, prints as the keyword alone.
            if (value.Length > 0)
                return String.Format("{0} : {1}", KEYWORD, value);

            return KEYWORD;
        }

        /// <summary>
        /// Generates a fits formatted string
        /// </summary>
        /// <param name="fits_string">output string</param>
        /// <returns>
        /// true if formatted properly
        /// </returns>
        public bool GetFitsFormat(out string fits_string)
        {
            fits_string = "";

            StringBuilder sb = new StringBuilder();
            // Keyword names are padded to 8 characters so the value indicator always starts at
            // column 9. Names longer than 8 are not cut here and shift everything after them.
            sb.Append(KEYWORD.PadRight(8, ' '));
            switch (TYPE)
            {
                case FitsKeyType.INTEGER:
                    if (!String.IsNullOrEmpty(FORMAT))
                        sb.Append(s_valueIndicator + KEYVAL_INT.ToString(FORMAT, CultureInfo.InvariantCulture).PadLeft(s_numeric_value_len, ' '));
                    else
                        sb.Append(s_valueIndicator + KEYVAL_INT.ToString().PadLeft(s_numeric_value_len, ' '));
                    break;
                case FitsKeyType.DOUBLE:
                    string val;
                    // A NaN value produces no line at all. fits_string stays empty, a warning is
                    // logged and the caller gets false.
                    if (double.IsNaN(KEYVAL_DOUBLE))
                    {
                        val = " ";
                        FitsLogger.LogWarning(
                            String.Format(FitsStrings.InvalidFitKeyValue, KEYWORD, KEYVAL_DOUBLE.ToString()), false);
                        return false;
                    }

                    if (!String.IsNullOrEmpty(FORMAT))
                    {
                        val = s_valueIndicator + KEYVAL_DOUBLE.ToString(FORMAT, CultureInfo.InvariantCulture).PadLeft(s_numeric_value_len, ' ');
                    }
                    else
                    {
                        // Exposure keys without a format keep at most three decimals, so 12.34567
                        // is written as "12.346" and 30.0 as "30".
                        if (KEYWORD == FitsKeyword.EXPTIME || KEYWORD == FitsKeyword.EXPOSURE)
                            val = s_valueIndicator + KEYVAL_DOUBLE.ToString("0.###", CultureInfo.InvariantCulture).PadLeft(s_numeric_value_len, ' ');
                        else
                            val = s_valueIndicator + KEYVAL_DOUBLE.ToString("G17", CultureInfo.InvariantCulture).Replace('E', 'D').PadLeft(s_numeric_value_len, ' ');
                    }
                    sb.Append(val);
                    break;
                case FitsKeyType.STRING:
                    // String values are padded to 8 characters, as FITS requires (the closing quote
                    // is never before column 20), with no quote escaping. A long value makes the
                    // line longer than 80 characters, and the final truncation then cuts it.
                    sb.Append(String.Format("{0}'{1}'", s_valueIndicator, KEYVAL_STR.PadRight(8)));
                    break;
                case FitsKeyType.BOOLEAN:
                    // Booleans are right-aligned like numbers, so T or F lands in column 30.
                    sb.Append(s_valueIndicator + ((KEYVAL_BOOL) ? "T" : "F").PadLeft(s_numeric_value_len, ' '));
                    break;
                case FitsKeyType.FLAG:
                    break;
                default:
                    sb.Append(base.ToString());
                    break;
            }

            // The comment is added whole or not at all. If " / " plus the comment would push the
            // line past 80 characters, it is dropped rather than shortened. A COMMENT or HISTORY
            // card without value carries its text from column 9.
            string com = " / " + COMMENT;
            if (TYPE == FitsKeyType.FLAG && IsCommentary(KEYWORD))
                sb.Append(COMMENT);
            else if (COMMENT.Length > 0 && sb.ToString().Length + com.Length <= s_fitsKeyStrLen)
                sb.Append(com);

            fits_string = sb.ToString();
            // Every line returned is exactly 80 characters, either cut or padded with spaces.
            if (fits_string.Length > s_fitsKeyStrLen)
                fits_string = fits_string.Substring(0, s_fitsKeyStrLen);
            else
                fits_string = fits_string.PadRight(s_fitsKeyStrLen, ' ');
            return true;
        }

        /// <summary>
        /// COMMENT and HISTORY cards hold free text and may stand several times in a header.
        /// </summary>
        internal static bool IsCommentary(string keyword)
        {
            return keyword == FitsKeyword.COMMENT || keyword == "HISTORY";
        }

        /// <summary>
        /// Static method that generates a fits key object from a fits formatted string
        /// </summary>
        /// <param name="p_strFitsKey">input fits formatted string</param>
        /// <param name="p_outKey">output key object</param>
        /// <returns>
        /// bool - true if parsed without problems
        /// </returns>
        public static bool FromFitsFormat(string p_strFitsKey, out FitsKey p_outKey)
        {
            p_outKey = new FitsKey();

            // The input must be at least 10 characters long, because the name and the "= " check
            // are read by fixed position. Shorter input throws.
            p_outKey.KEYWORD = p_strFitsKey.Substring(0, 8).TrimEnd(new char[] { ' ' });
            if (p_outKey.KEYWORD.Trim().Length == 0)
                return false;

            // DETNAME is read as DETNAM, so writing the key back always uses the shorter name.
            if (p_outKey.KEYWORD == "DETNAME")
                p_outKey.KEYWORD = FitsKeyword.DETNAM;

            // a COMMENT or HISTORY card without value indicator is all text, '/' included
            if (IsCommentary(p_outKey.KEYWORD) && p_strFitsKey.Substring(8, 2) != s_valueIndicator)
            {
                p_outKey.COMMENT = p_strFitsKey.Substring(8).Trim();
                return true;
            }

            // commentary
            // A quoted string ends at its closing quote ('' is a quote inside it). Everything after
            // the first '/' past it becomes the comment, and the value is taken only from the text
            // before that '/'.
            int valIndx = 0;
            if (p_strFitsKey.Substring(8, 2) == s_valueIndicator && p_strFitsKey.Substring(10).TrimStart().StartsWith('\''))
            {
                valIndx = p_strFitsKey.IndexOf('\'') + 1;
                while ((valIndx = p_strFitsKey.IndexOf('\'', valIndx) + 1) > 0 && valIndx < p_strFitsKey.Length && p_strFitsKey[valIndx] == '\'')
                    valIndx++;
            }
            valIndx = p_strFitsKey.IndexOf('/', valIndx);
            if (valIndx >= 0)
                p_outKey.COMMENT = p_strFitsKey.Substring(valIndx + 1).Trim(new char[] { ' ' });

            // value
            if (p_strFitsKey.Substring(8, 2) == s_valueIndicator)
            {
                // The value is taken from index 9, which includes the space after '=', so the Trim
                // is what removes it.
                string value = p_strFitsKey.Substring(9,
                    (valIndx < 0 ? p_strFitsKey.Length : valIndx) - 9).Trim();

                // "NAME =" with nothing after it is read as a flag with no value.
                if (value.Length == 0)
                {
                    p_outKey.TYPE = FitsKeyType.FLAG;
                }
                else if (value[0] == 'T' || value[0] == 'F')
                {
                    p_outKey.TYPE = FitsKeyType.BOOLEAN;
                    p_outKey.KEYVAL_BOOL = (value[0] == 'T');
                }
                else if (value[0] == '\'')
                {
                    p_outKey.TYPE = FitsKeyType.STRING;
                    // This assumes the closing quote is the last non-blank character. The outer
                    // quotes are removed and the trailing blanks, not significant in FITS, too.
                    p_outKey.KEYVAL_STR = value.Substring(1, value.Length - 2).TrimEnd();
                }
                else
                {
                    bool anythingFound = true;
                    // A decimal point, an E or D exponent or "NaN" marks a real number. Anything
                    // else is tried as an integer.
                    if (value.IndexOfAny(new char[] { '.', 'E', 'D' }) >= 0 || value.Contains("NaN"))
                    {
                        p_outKey.TYPE = FitsKeyType.DOUBLE;
                        double outDouble;
                        // FITS writes double exponents with D ("1.5D-05"); NumberStyles.Float
                        // reads them as E.
                        if (!double.TryParse(value.Replace('D', 'E'), NumberStyles.Float, CultureInfo.InvariantCulture, out outDouble))
                            anythingFound = false;
                        else
                            p_outKey.KEYVAL_DOUBLE = outDouble;
                    }
                    else
                    {
                        p_outKey.TYPE = FitsKeyType.INTEGER;
                        int outInt;
                        if (!int.TryParse(value, out outInt))
                            anythingFound = false;
                        else
                            p_outKey.KEYVAL_INT = outInt;
                    }

                    // Numbers that cannot be parsed are kept as the raw trimmed text with STRING
                    // type, so reading a line never fails on its value.
                    if (!anythingFound)
                    {
                        p_outKey.TYPE = FitsKeyType.STRING;
                        p_outKey.KEYVAL_STR = value;
                    }
                }
            }
            // This returns true for every line that has a keyword, whether or not a value was
            // found.
            return true;
        }
    }

    /// <summary>
    /// Contains fits keyword definitions
    /// </summary>
    public class FitsKeyword
    {
        //program generated keys -- can't modify
        public const string DATE_OBS = "DATE-OBS";
        public const string DATE_END = "DATE-END";
        public const string OBJNAME = "OBJNAME";
        public const string OBSERVER = "OBSERVER";
        public const string TELESCOP = "TELESCOP";
        public const string DETNAM = "DETNAM";
        public const string INSTRUME = "INSTRUME";
        public const string SWCREATE = "SWCREATE";
        public const string BSS_SITE = "BSS_SITE";
        public const string BSS_LONG = "BSS_LONG";
        public const string BSS_LAT = "BSS_LAT";
        public const string BSS_ELEV = "BSS_ELEV";
        public const string BSS_INST = "BSS_INST";
        public const string COMMENT = "COMMENT";
        public const string COMMENT2 = "COMMENT2";


        public const string BSS_VHEL = "BSS_VHEL";
        public const string BSS_COSM = "BSS_COSM";
        public const string BSS_NORM = "BSS_NORM";
        public const string BSS_TELL = "BSS_TELL";
        public const string GEO_LONG = "GEO_LONG";
        public const string GEO_LAT = "GEO_LAT";
        public const string GEO_ELEV = "GEO_ELEV";
        public const string JD_OBS = "JD-OBS";
        public const string JD_MID = "JD-MID";
        public const string JD_HEL = "JD-HEL";


        //standard fits keywords -- can be modified, but use ones here over strings


        public const string SIMPLE = "SIMPLE";
        public const string BITPIX = "BITPIX";
        public const string NAXIS = "NAXIS";
        public const string NAXIS1 = "NAXIS1";
        public const string NAXIS2 = "NAXIS2";
        public const string BIN1 = "BIN1";
        public const string XBINNING = "XBINNING";
        public const string BIN2 = "BIN2";
        public const string YBINNING = "YBINNING";
        public const string BZERO = "BZERO";
        public const string BSCALE = "BSCALE";
        public const string CRVAL1 = "CRVAL1";
        public const string CDELT1 = "CDELT1";
        public const string CRPIX1 = "CRPIX1";
        public const string CTYPE1 = "CTYPE1";
        public const string CTYPE2 = "CTYPE2";
        public const string CUNIT1 = "CUNIT1";
        public const string CUNIT2 = "CUNIT2";
        public const string EXPTIME = "EXPTIME";
        public const string EXPTIME2 = "EXPTIME2";
        public const string EXPOSURE = "EXPOSURE";

        public const string ROWORDER = "ROWORDER";
        public const string POLANGLE = "POLANGLE";

        public const string MEAN = "MEAN";
        public const string SIGMA = "SIGMA";
        public const string DATAMAX = "DATAMAX";
        public const string DATAMIN = "DATAMIN";
        public const string BGMEAN = "BGMEAN";
        public const string BGSIGMA = "BGSIGMA";
        public const string SKYLEVEL = "SKYLEVEL";
        public const string MIPS_HI = "MIPS-HI";
        public const string MIPS_LO = "MIPS-LO";
        public const string CONTRAST = "CONTRAST";
        public const string NBSTARS = "NBSTARS";
        public const string FWHM = "FWHM";
        public const string D_FWHM = "D_FWHM";
        public const string EXTNAME = "EXTNAME";
        public const string XTENSION = "XTENSION";
        public const string PCOUNT = "PCOUNT";
        public const string GCOUNT = "GCOUNT";
        public const string TFIELDS = "TFIELDS";
        public const string TFORM = "TFORM";
        public const string TTYPE = "TTYPE";
        public const string TDISP = "TDISP";
        public const string TUNIT = "TUNIT";
        public const string CCD_TEMP = "CCD-TEMP";
        public const string BSS_ORD = "BSS_ORD";
        public const string BSS_ITRP = "BSS_ITRP";
        public const string BSS_SRPW = "BSS_SRPW";
        public const string ORDER = "ORDER";
        public const string CROP_STARTX = "CROP_X";
        public const string CROP_STARTY = "CROP_Y";

        public const string ROTATION = "ROTATION";

        public const string SENSOR_W = "SENSOR_X";
        public const string SENSOR_H = "SENSOR_Y";
        public const string GAIN = "GAIN";
        public const string OFFSET = "OFFSET";

        public const string END = "END";

        /// <summary>
        /// Collection of fits keyword strings
        /// </summary>
        public static Dictionary<string, string> Keywords = new Dictionary<string, string>
            {
                {DATE_OBS, DATE_OBS},
                {DATE_END, DATE_END},
                {OBJNAME, OBJNAME},
                {OBSERVER, OBSERVER},
                {TELESCOP, TELESCOP},
                {DETNAM, DETNAM},
                {INSTRUME, INSTRUME},
                {SWCREATE, SWCREATE},
                {BSS_SITE, BSS_SITE},
                {BSS_LONG, BSS_LONG},
                {BSS_LAT, BSS_LAT},
                {BSS_ELEV, BSS_ELEV},
                {BSS_INST, BSS_INST},
                {COMMENT, COMMENT},
                {COMMENT2, COMMENT2},
                {BSS_VHEL, BSS_VHEL},
                {BSS_COSM, BSS_COSM},
                {BSS_NORM, BSS_NORM},
                {BSS_TELL, BSS_TELL},
                {GEO_LONG, GEO_LONG},
                {GEO_LAT, GEO_LAT},
                {GEO_ELEV, GEO_ELEV},
                {JD_OBS, JD_OBS},
                {JD_MID, JD_MID},
                {JD_HEL, JD_HEL},
                {SIMPLE, SIMPLE},
                {BITPIX, BITPIX},
                {NAXIS, NAXIS},
                {NAXIS1, NAXIS1},
                {NAXIS2, NAXIS2},
                {BIN1, BIN1},
                {BIN2, BIN2},
                {XBINNING, XBINNING},
                {YBINNING, YBINNING},
                {BZERO, BZERO},
                {BSCALE, BSCALE},
                {CRVAL1, CRVAL1},
                {CDELT1, CDELT1},
                {CRPIX1, CRPIX1},
                {CTYPE1, CTYPE1},
                {CUNIT1, CUNIT1},
                {CTYPE2, CTYPE2},
                {CUNIT2, CUNIT2},
                {EXPTIME, EXPTIME},
                {EXPTIME2, EXPTIME2},
                {EXPOSURE, EXPOSURE},
                {POLANGLE, POLANGLE},
                {MEAN, MEAN},
                {SIGMA, SIGMA},
                {DATAMAX, DATAMAX},
                {DATAMIN, DATAMIN},
                {BGMEAN, BGMEAN},
                {BGSIGMA, BGSIGMA},
                {SKYLEVEL, SKYLEVEL},
                {MIPS_HI, MIPS_HI},
                {MIPS_LO, MIPS_LO},
                {CONTRAST, CONTRAST},
                {NBSTARS, NBSTARS},
                {FWHM, FWHM},
                {D_FWHM, D_FWHM},
                {EXTNAME, EXTNAME},
                {XTENSION, XTENSION},
                {PCOUNT, PCOUNT},
                {GCOUNT, GCOUNT},
                {TFIELDS, TFIELDS},
                {TFORM, TFORM},
                {TTYPE, TTYPE},
                {TDISP, TDISP},
                {TUNIT, TUNIT},
                {CCD_TEMP, CCD_TEMP},

                {BSS_ORD, BSS_ORD},
                {BSS_ITRP, BSS_ITRP},
                {BSS_SRPW, BSS_SRPW},
                {ORDER, ORDER},
                {CROP_STARTX, CROP_STARTX},
                {CROP_STARTY, CROP_STARTY},
                {ROTATION, ROTATION},
                {SENSOR_W, SENSOR_W},
                {SENSOR_H, SENSOR_H},
                {GAIN, GAIN},
                {OFFSET, OFFSET},
                {ROWORDER, ROWORDER},
                {END, END}
            };

        
    }

    /// <summary>
    /// class for computation of min/max of images
    /// </summary>
    internal class FitsStats
    {
        /// <summary>
        /// Compute min/max of data array
        /// </summary>
        /// <param name="data">input array</param>
        /// <param name="min">output array min (stored as integer)</param>
        /// <param name="max">output array max (stored as integer)</param>
        public static void ComputeMinMax(int[] data, out int min, out int max)
        {
            // Both results start at the first value. For {5, 9} the result is min 5 and max 9. A
            // null or empty array gives 0 and 0.
            min = max = data != null && data.Length > 0 ? data[0] : 0;
            if (data == null)
                return;
            int dataLength = data.Length;
            int curVal;
            // The loop walks from the last element down to index 0, and the post-decrement stops
            // it before index -1.
            while (dataLength-- > 0)
            {
                curVal = data[dataLength];
                if (max < curVal)
                    max = curVal;
                if (min > curVal)
                    min = curVal;
            }
        }

        /// <summary>
        /// Compute min/max of data array
        /// </summary>
        /// <param name="data">input array</param>
        /// <param name="min">output array min</param>
        /// <param name="max">output array max</param>
        public static void ComputeMinMax(int[] data, out double min, out double max)
        {
            // This uses the same first-value start and reverse walk as the integer overload, but
            // returns the results as doubles.
            min = max = data != null && data.Length > 0 ? data[0] : 0;
            if (data == null)
                return;
            int dataLength = data.Length;
            double curVal;
            while (dataLength-- > 0)
            {
                curVal = data[dataLength];
                if (max < curVal)
                    max = curVal;
                if (min > curVal)
                    min = curVal;
            }
        }
    }
}
