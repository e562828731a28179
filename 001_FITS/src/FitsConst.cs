/*
 * Holds FITS constants (the date format, BITPIX codes, extension type names and row-order names)
 * and a parser for dates in the yyyy-MM-ddTHH:mm:ss[.fff] form that FORMAT_DATE writes.
 */
using System;

namespace FITS
{
    public class FitsConst
    {
        #region FITS Constants

        /// <summary>
        /// In a .NET custom format the T is copied literally, and FFF writes up to three fraction
        /// digits with trailing zeros dropped.
        /// </summary>
        public const string FORMAT_DATE = "yyyy-MM-ddTHH:mm:ss.FFF";

        /// <summary>
        /// A negative BITPIX marks floating-point values; its magnitude is the number of bits per
        /// value, which is how GetHduDataByteCount uses it (Math.Abs, then divide by 8).
        /// </summary>
        public const int BITPIX_BYTE = 8;
        public const int BITPIX_SHORT = 16;
        public const int BITPIX_LONG = 32;
        public const int BITPIX_FLOAT = -32;
        public const int BITPIX_DOUBLE = -64;

        public const string XTENSION_IMAGE = "IMAGE";
        public const string XTENSION_TABLE = "TABLE";
        public const string XTENSION_BINTABLE = "BINTABLE";

        public const string ROWORDER_TOPDOWN = "TOP-DOWN";
        public const string ROWORDER_BOTTOMUP = "BOTTOM-UP";

        #endregion

        #region Static tools methods

        /// <summary>
        /// Splits the text on T, - and : instead of parsing it against a format, and turns any
        /// parse or range error into false, with result left at default(DateTime). For example,
        /// "2021-03-04T05:06:07.5" gives 500 ms, while a zone suffix such as "07Z", a date with no
        /// time part, a month of 13, or "07." with nothing after the dot all fail.
        /// </summary>
        public static bool ReadDateTime(string s, DateTimeKind utc, out DateTime result)
        {
            result = new DateTime();

            string[] dateParts = s.Split('T');
            if (dateParts.Length != 2)
                return false;

            string[] dates = dateParts[0].Split('-');
            string[] times = dateParts[1].Split(':');

            if (dates.Length != 3 || times.Length != 3)
                return false;

            try
            {
                int y = int.Parse(dates[0]);
                int m = int.Parse(dates[1]);
                int d = int.Parse(dates[2]);
                int h = int.Parse(times[0]);
                int mi = int.Parse(times[1]);
                int sd = 0;
                int ms = 0;

                // read seconds and milliseconds

                string[] secondParts = times[2].Split('.');

                if (secondParts.Length > 0)
                    sd = int.Parse(secondParts[0]);
               
                if (secondParts.Length > 1)
                {
                    string strMs = secondParts[1];
                    // The fraction is cut or padded to exactly three digits, so .12345 gives 123
                    // ms and .5 gives 500 ms.
                    if (strMs.Length > 3)
                        strMs = secondParts[1].Substring(0, 3);
                    else if (strMs.Length > 0)
                        strMs = strMs.PadRight(3, '0');
                    ms = int.Parse(strMs);
                }

                result = new DateTime(y, m, d, h, mi, sd, ms, utc);
                
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error reading date " + s + ": " + ex.Message);
                return false;
            }

            return true;
        }

        #endregion
    }
}
