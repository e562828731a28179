/*
 * Turns one decoded column value into text according to a FITS TDISPn display code.
 * GetNumericFormatSpecifier first uses GetTDispAttribute to split the code into a type letter and
 * the width, minimum-digit, decimal and exponent numbers, then chooses by letter. A and L pad
 * text. I, B, O and Z go through ConvertToInt64 and GetDisplayStringInteger. F, E, D, EN, ES and G
 * go through ConvertToDouble and GetDisplayStringReal. The TFORM type passed along tells the
 * converters which boxed type to unbox, and text longer than the width is replaced by asterisks.
 */
using System;

namespace FITS.FitsDefinitions
{
    public class TDISP_BinTable
    {
        private const string TDISP_Character        = "A";
        private const string TDISP_Logical          = "L";
        private const string TDISP_Integer          = "I";
        private const string TDISP_Binary           = "B";
        private const string TDISP_Octal            = "O";
        private const string TDISP_Hexadecimal      = "Z";
        private const string TDISP_FloatingPointFixed = "F";
        private const string TDISP_FloatingPointExpSingle = "E";
        /// <summary>
        /// EN and ES are the two-letter codes; GetTDispAttribute reads a second letter only after
        /// E.
        /// </summary>
        private const string TDISP_Engineering      = "EN";
        private const string TDISP_Scientific       = "ES";
        private const string TDISP_General          = "G";
        private const string TDISP_FloatingPointExpDouble = "D";

        public enum TYPE
        {
            Character,
            Logical,
            Integer,
            Binary,
            Octal,
            Hexadecimal,
            FloatingPointFixed,
            FloatingPointExp,
            Engineering,
            Scientific,
            General,
            DoubleFloatingPointExp,
        }

        /// <summary>
        /// convert to Int64
        /// </summary>
        private static bool ConvertToInt64(object value, TFORM_BinTable.TYPE tformType, out long result)
        {
            result = 0;
            switch (tformType)
            {
                case TFORM_BinTable.TYPE.Array32:
                    result = (int)value;
                    break;
                case TFORM_BinTable.TYPE.Array64:
                    result = (long)value;
                    break;
                case TFORM_BinTable.TYPE.Bit:
                    result = (byte)value;
                    break;
                case TFORM_BinTable.TYPE.Integer16:
                    result = (Int16)value;
                    break;
                case TFORM_BinTable.TYPE.Integer32:
                    result = (Int32)value;
                    break;
                case TFORM_BinTable.TYPE.Integer64:
                    result = (Int64)value;
                    break;
                case TFORM_BinTable.TYPE.Logical:
                    result = ((bool)value) == true ? 1 : 0;
                    break;
                case TFORM_BinTable.TYPE.UnsignedByte:
                    result = (byte)value;
                    break;
                case TFORM_BinTable.TYPE.Character:
                    result = (byte)value;
                    break;
                case TFORM_BinTable.TYPE.Float32:
                    return false;
                case TFORM_BinTable.TYPE.Float64:
                    return false;
                case TFORM_BinTable.TYPE.Complex64:
                    return false;
                case TFORM_BinTable.TYPE.Complex128:
                    return false;
                case TFORM_BinTable.TYPE.Unknown:
                    return false;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// convert to double
        /// </summary>
        private static bool ConvertToDouble(object value, TFORM_BinTable.TYPE tformType, out double result)
        {
            result = 0.0;
            switch (tformType)
            {
                case TFORM_BinTable.TYPE.Array32:
                    result = (int)value;
                    break;
                case TFORM_BinTable.TYPE.Array64:
                    result = (long)value;
                    break;
                case TFORM_BinTable.TYPE.Bit:
                    result = (byte)value;
                    break;
                case TFORM_BinTable.TYPE.Integer16:
                    result = (Int16)value;
                    break;
                case TFORM_BinTable.TYPE.Integer32:
                    result = (Int32)value;
                    break;
                case TFORM_BinTable.TYPE.Integer64:
                    result = (Int64)value;
                    break;
                case TFORM_BinTable.TYPE.Logical:
                    result = ((bool)value) == true ? 1 : 0;
                    break;
                case TFORM_BinTable.TYPE.UnsignedByte:
                    result = (byte)value;
                    break;
                case TFORM_BinTable.TYPE.Character:
                    result = (byte)value;
                    break;
                case TFORM_BinTable.TYPE.Float32:
                    result = (float)value;
                    break;
                case TFORM_BinTable.TYPE.Float64:
                    result = (double)value;
                    break;
                case TFORM_BinTable.TYPE.Complex64:
                    result = (float)value;
                    break;
                case TFORM_BinTable.TYPE.Complex128:
                    result = (double)value;
                    break;
                case TFORM_BinTable.TYPE.Unknown:
                    return false;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Given the TDIPS string, give the string format specifier
        /// </summary>
        public static string GetNumericFormatSpecifier(object value, string tdisp, TFORM_BinTable.TYPE tformType)
        {
            string sType;
            string sWidth;
            string sMinDigit;
            string sDigit;
            string sExponent;
            if (!GetTDispAttribute(tdisp, out sType, out sWidth, out sMinDigit, out sDigit, out sExponent))
            {
                return "";
            }
            // A missing or non-numeric number makes int.Parse throw FormatException, as with a
            // bare "EN" whose width is empty; ToString catches and logs it.
            int w = int.Parse(sWidth);
            int d = int.Parse(sDigit);
            int e = int.Parse(sExponent);
            int m = int.Parse(sMinDigit);

            string res = "";
            long valInt;
            switch (sType)
            {
                case TDISP_Character:
                        // Text is right-aligned and cut to its first w characters: "HELLO" with A4
                        // gives "HELL" and "HI" gives "  HI".
                        res = value.ToString().PadLeft(w).Substring(0, w);
                    break;
                case TDISP_Logical:
                    // A Logical value shows as T or F right-aligned in w: L3 gives "  T".
                    res = ((bool)value ? "T" : "F").PadLeft(int.Parse(sWidth));
                    break;
                case TDISP_Integer:
                case TDISP_Binary:
                case TDISP_Octal:
                case TDISP_Hexadecimal:
                    if (ConvertToInt64(value, tformType, out valInt))
                    {
                        res = GetDisplayStringInteger(valInt, sType, w, m);
                    }
                    else
                    {
                        // "?" marks a value the integer codes cannot take, such as a Float32
                        // column shown with I.
                        res = "?";
                    }
                    break;
                case TDISP_FloatingPointFixed:
                case TDISP_FloatingPointExpSingle:
                case TDISP_Engineering:
                case TDISP_Scientific:
                case TDISP_General:
                case TDISP_FloatingPointExpDouble:
                    double valReal;
                    if (ConvertToDouble(value, tformType, out valReal))
                    {
                        res = GetDisplayStringReal(valReal, sType, w, d, e);
                    }
                    else
                    {
                        res = "?";
                    }
                    break;
            }
            // A code that matches no case leaves res empty and shows as w spaces. Text longer than
            // w becomes w asterisks: I3 on 12345 gives "***".
            res = res.PadLeft(w);
            if (res.Length > w)
            {
                return new string('*', w);
            }
            return res;
        }

        
        /// <summary>
        /// fromBase picks the radix from the code, Convert.ToString writes the digits (lowercase
        /// for hexadecimal), and m pads with leading zeros: Z4.4 on 255 gives "00ff" and B8.4 on 5
        /// gives "0101".
        /// </summary>
        private static string GetDisplayStringInteger(long val, string sType, int w, int m)
        {
            int fromBase;
            switch (sType)
            {
                case TDISP_Integer:
                    fromBase = 10;
                    break;
                case TDISP_Binary:
                    fromBase = 2;
                    break;
                case TDISP_Octal:
                    fromBase = 8;
                    break;
                case TDISP_Hexadecimal:
                    fromBase = 16;
                    break;
                default:
                    return "?";
            }
            return Convert.ToString(val, fromBase).PadLeft(m, '0');
        }

        
        private static string GetDisplayStringReal(double val, string sType, int w, int d, int e)
        {
            string sFormat = "";
            // "#" decimals drop trailing zeros and "0" exponent digits force at least e digits, so
            // E12.3 on 12345.678 uses "0.###E+00" and gives "1.235E+04".
            string sDigits = new string('#', d);
            string sExponent = new string('0', e);
            switch (sType)
            {
                //F
                case TDISP_FloatingPointFixed:
                    // F keeps exactly d decimals: F8.3 on 3.14159 gives "3.142"; ToString uses the
                    // current culture's decimal separator.
                    sFormat = val.ToString(string.Format("F{0}", d));
                    break;
                //ES
                case TDISP_Scientific:
                    sFormat = val.ToString(string.Format("0.{0}E+{1}", sDigits, sExponent));
                    break;
                //E
                case TDISP_FloatingPointExpDouble:
                case TDISP_FloatingPointExpSingle:
                    // ES, E, D and EN all build this same pattern, so the letter alone does not
                    // change the output.
                    sFormat = val.ToString(string.Format("0.{0}E+{1}", sDigits, sExponent));
                    break;
                //EN
                case TDISP_Engineering:
                    sFormat = val.ToString(string.Format("0.{0}E+{1}", sDigits, sExponent));
                    break;
                //G
                case TDISP_General:
                    // G uses d significant digits: G8.4 on 3.14159 gives "3.142".
                    sFormat = val.ToString(string.Format("G{0}", d));
                    break;
                default:
                    return "?";
            }
            // The same width check as the caller, so an overflow already comes back as asterisks
            // here.
            if (sFormat.Length > w)
            {
                return new string('*', w);
            }
            return sFormat;
        }

        
        /// <summary>
        /// Splits a code such as "F8.3" into type "F", width "8" and digits "3". An "E" inside the
        /// remainder splits off the exponent digits, as in "E12.4E3". Without a dot, as in "I6",
        /// the remainder is the width and d is 0.
        /// </summary>
        private static bool GetTDispAttribute(string tdisp, out string sType, out string w, out string m, out string d, out string e)
        {
            sType = "";
            w = "";
            d = "0";
            e = "";

            // Defaults for codes that omit them are minimum digits 1 and exponent digits 2, and d
            // stays 0 when there is no dot.
            m = "1";
            e = "2";

            if (tdisp.Length < 2)
            {
                return false;
            }
            sType = tdisp.Substring(0, 1);
            string remain;
            // "ES10.3" has a letter after E, so sType is "ES" and remain is "10.3"; "E12.4" keeps
            // sType "E".
            if (sType == TDISP_FloatingPointExpSingle && char.IsLetter(tdisp[1]))
            {
                // strange this TDISP with ES and EN
                sType = tdisp.Substring(0, 2);
                remain = tdisp.Substring(2);
            }
            else
            {
                remain = tdisp.Substring(1);
            }
            int doti = remain.IndexOf('.');
            // "I6.3" gives w 6 and d = m = 3, so integers are zero-padded to three digits.
            if (doti > 0)
            {
                // for instance Z12.12
                    w = remain.Substring(0, doti);
                    remain = remain.Substring(doti+ 1);
                    // "E12.4E3" leaves "4E3" after the dot, which splits into d 4 and e 3 while m
                    // stays 1.
                    string[] split = remain.Split('E');
                    if (split.Length > 1)
                    {
                        // format Tdisp(w).(d)E(z)
                        d = split[0];
                        e = split[1];
                    }
                    else
                    {
                        // format Tdisp(w).(d)
                        // m = (d) so one digit
                        d = m = remain;
                    }
            }
            else
            {
                // for instance I6: the width alone
                w = remain;
            }
            // The numbers stay strings for GetNumericFormatSpecifier to parse, so an empty or
            // non-numeric width still returns true here.
            return true;
        }
    }

}
