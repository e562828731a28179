/*
 * Converts between numbers, strings and byte buffers, and turns DateTime values into Julian day
 * numbers. Parsing goes through TryParse, which accepts either comma or dot as the decimal mark by
 * rewriting both to the current culture's separator, while DoubleToString writes with the
 * invariant culture. ReadString and ToString share one buffer layout: a 16-bit length read with
 * BitConverter, then one byte per character. GetBytes joins the BitConverter forms of several
 * values into one array. All members are static and keep no state.
 */
using System.Globalization;
using System.Collections.Generic;

using System;
using System.Text;
using System.Windows.Threading;

using MilaVio.Common.Log;

using MilaVio.Config;


using MilaVio.Resources.Localization;


using System.IO.Compression;


namespace MilaVio.Common.Tools
{
    public class RallazoConvert
    {

        #region convert

        /// <summary>
        /// Returns NaN instead of throwing on unparsable text; TryParse has already logged its own
        /// error, so a failure leaves two log entries, this one without a message box.
        /// </summary>
        public static double StringToDouble(string p_inDoubleValue)
        {
            double l_doubleRes;
            if (TryParse(p_inDoubleValue, out l_doubleRes) == false)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoConvert_stringToDouble_error, p_inDoubleValue), showMessageBox: false);
                return Double.NaN;
            }

            return l_doubleRes;
        }

        /// <summary>
        /// The invariant culture writes a dot as decimal mark, and TryParse accepts a dot on any
        /// culture.
        /// </summary>
        public static string DoubleToString(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the eight nibbles of p_ul as decimal digits, lowest nibble as units, then divides
        /// by 100 for two decimal places: 0x1234 gives 4 + 3*10 + 2*100 + 1*1000 = 1234, returned
        /// as 12.34.
        /// </summary>
        public static double hex2double(uint p_ul)
        {

            double l_doubleRes = 0;
            double l_doublePow10 = 1;
            int i;

            for (i = 0; i < 8; i++)
            {
                l_doubleRes += l_doublePow10 * (p_ul & 0xF);
                p_ul >>= 4;
                l_doublePow10 *= 10;
            }

            return l_doubleRes / 100;


        }

        /// <summary>
        /// Keeps only digits and one decimal separator: commas become the culture separator, the
        /// text is split on that separator's first character, only the first two pieces are
        /// rejoined, and every other character is dropped. With '.' as separator, "-1,5 kg" becomes
        /// "1.5" and "1.2.3" becomes "1.2".
        /// </summary>
        public static string stringToDoubleString(string p_inString)
        {

            //on remplace virgule ou pt selon parametrage
            string _decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            string[] parts = p_inString.Replace(",", _decimalSeparator).Split(_decimalSeparator[0]);

            string decimalPart = parts[0];
            if (parts.Length > 1)
                decimalPart = decimalPart + "." + parts[1];

            String result = "";
            foreach (char c in decimalPart)
            {
                if ((c >= '0') && (c <= '9'))
                    result += c;

                if (c == '.')
                    result += _decimalSeparator[0];

            }

            
            return result;
        }

        /// <summary>
        /// Rewrites both comma and dot to the culture's decimal separator before Double.Parse, so
        /// "3,5" and "3.5" both give 3.5. A grouping mark is rewritten too, so "1.234,5" ends up
        /// with two separators and fails. Null gives false and 0 without logging; a parse failure
        /// logs the input and exception text and gives false and 0.
        /// </summary>
        public static bool TryParse(string p_inValue, out double p_outValue)
        {
            //num separator
            string _decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            if (p_inValue == null)
            {
                p_outValue = 0;
                return false;
            }

            //replace comma and dot by this separator
            string s = p_inValue.Replace(",", _decimalSeparator);
            s = s.Replace(".", _decimalSeparator);

            try
            {
                p_outValue = Double.Parse(s);
            }
            catch (Exception e)
            {
                p_outValue = 0;
                RallazoLogger.LogError(string.Format(RallazoStrings.DoubleConvertError, p_inValue, e.Message));
                return false;
            };

            return true;
        }

        /// <summary>
        /// Reads a 16-bit length at p_inIndex, then that many bytes, each taken as one character
        /// code. Returns "" unless at least three bytes remain from p_inIndex. p_inIndex advances
        /// only past the two length bytes, not past the characters.
        /// </summary>
        public static string ReadString(byte[] p_inSource, ref int p_inIndex)
        {
            if ((p_inSource.Length <= p_inIndex + 2))
                return "";

            short l_iLength = BitConverter.ToInt16(p_inSource, p_inIndex);
            p_inIndex += 2;


            StringBuilder l_oStr = new StringBuilder(l_iLength);
            for (int i = 0; i < l_iLength; i++)
            {
                l_oStr.Append((char)p_inSource[p_inIndex + i]);
            }

            return l_oStr.ToString();

        }

        /// <summary>
        /// Joins each value's BitConverter bytes in list order: int and uint give 4 bytes, short
        /// and ushort 2, double 8, bool 1, and a byte[] is copied as is; any other type throws. [5,
        /// (short)1, new byte[]{9}] gives 4 + 2 + 1 = 7 bytes.
        /// </summary>
        public static byte[] GetBytes(List<Object> p_inLst)
        {
            //results
            List<byte[]> lstByte = new List<byte[]>(p_inLst.Count);

            foreach (Object l_oObject in p_inLst)
            {

                if (l_oObject is int)
                {
                    lstByte.Add(BitConverter.GetBytes((int)l_oObject));
                }
                else
                    if (l_oObject is uint)
                {
                    lstByte.Add(BitConverter.GetBytes((uint)l_oObject));
                }
                else
                        if (l_oObject is short)
                {
                    lstByte.Add(BitConverter.GetBytes((short)l_oObject));
                }
                else
                            if (l_oObject is ushort)
                {
                    lstByte.Add(BitConverter.GetBytes((ushort)l_oObject));
                }
                else
                                if (l_oObject is double)
                {
                    lstByte.Add(BitConverter.GetBytes((double)l_oObject));
                }
                else
                                    if (l_oObject is bool)
                {
                    lstByte.Add(BitConverter.GetBytes((bool)l_oObject));
                }
                else
                                     if (l_oObject is byte[])
                {
                    lstByte.Add((byte[])l_oObject);
                }
                else
                    throw (new Exception(string.Format(RallazoStrings.RallazoConvert_GetBytesException,  l_oObject.GetType())));

            }


            //count byte to create
            int l_iNb = 0;
            foreach (byte[] l_btt in lstByte)
            {
                l_iNb += l_btt.Length;
            }

            //crreate byte array
            byte[] l_arr = new byte[l_iNb];
            int l_iLastIndex = 0;
            foreach (byte[] l_btt in lstByte)
            {
                Buffer.BlockCopy(l_btt, 0, l_arr, l_iLastIndex, l_btt.Length);
                l_iLastIndex += l_btt.Length;
            }

            return l_arr;


        }

        /// <summary>
        /// Same layout as ReadString, but p_inStartIndex ends just after the last character, so
        /// successive strings can be read by repeated calls.
        /// </summary>
        public static string ToString(byte[] p_inBytes, ref int p_inStartIndex)
        {
            //read length
            short l_shortLength = BitConverter.ToInt16(p_inBytes, p_inStartIndex);

            p_inStartIndex += 2;

            //create char array
            char[] l_arrEcrit = new char[l_shortLength];

            //copy array
            for (int i = 0; i < l_shortLength; i++)
            {
                l_arrEcrit[i] = (char)p_inBytes[p_inStartIndex++];
            }

            return new string(l_arrEcrit);
        }

        /// <summary>
        /// Convert double_array to string
        /// </summary>
        /// <param name="double_array"></param>
        /// <param name="precision"></param>
        /// <param name="nb_coefficient">Default = -1 : meaning all coefficient will be displayed</param>
        /// <returns></returns>
        public static string PolynomialCoefficientsToString(double[] double_array, int precision = 2, int nb_coefficient = -1 )
        {
            StringBuilder builder = new StringBuilder(double_array.Length);
            if (nb_coefficient == -1)
                nb_coefficient = double_array.Length;

            for (int cpt = 0; cpt < nb_coefficient; cpt++)
            {
                // Any value below 0.0001, including every negative one, gets exponent format: with
                // precision 2 the format "0.##e0" prints 0.00005 as "5e-5" and -3 as "-3e0", while
                // 1.234 uses "0.##" and prints "1.23".
                bool Exponent = double_array[cpt] < 0.0001;
                string format = "0.";
                for (int p = 0; p < precision; p++)
                {
                    format += "#";
                }
                if (Exponent)
                    format += "e0";

                builder.Append(string.Format("a{0} = {1}", cpt, double_array[cpt].ToString(format)));
                if (cpt < nb_coefficient - 1)
                    builder.Append(", ");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Calendar-to-Julian-day formula with the Gregorian correction B; the time of day is
        /// folded into D as a fraction of a day, so 18:00 adds 0.75.
        /// </summary>
        public static double GetJulianDay_Isis(DateTime p_date)
        {
            int mA, B;
            int Y = p_date.Year;
            int M = p_date.Month;
            double D = p_date.Day + (p_date.Hour + p_date.Minute / 60.0 + p_date.Second / 3600.0 + p_date.Millisecond / 1000.0 / 3600.0) / 24.0;
            // January and February count as months 13 and 14 of the previous year, so a February
            // date gives Y - 1 and M = 14; for Y = 2024, mA = 20 and B = 2 - 20 + 5 = -13.
            if ((p_date.Month == 1) || (p_date.Month == 2))
            {
                Y -= 1;
                M += 12;
            }
            mA = Y / 100;
            B = 2 - mA + mA / 4;
            return Math.Floor(365.25 * (Y + 4716)) + Math.Floor(30.6001 * (M + 1)) + B - 1524.5 + D;
        }

        /// <summary>
        /// ToOADate counts days from an epoch whose Julian day is 2415018.5, so an OADate of 1.0
        /// maps to 2415019.5.
        /// </summary>
        public static double GetJulianDay(DateTime date_time)
        {
            return date_time.ToOADate() + 2415018.5;
        }
        #endregion
    }
}
