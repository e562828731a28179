using System;

namespace USIS.Tools
{
    public class UsisConvert
    {
        /// <summary>
        /// Convert a string to a double value. Both ',' and '.' are accepted as decimal separator.
        /// If the conversion could not be done, the method return Double.NaN
        /// </summary>
        public static double StringToDouble(string value)
        {
            // Both ',' and '.' are turned into the invariant '.', so "1,5" and "1.5" both give
            // 1.5, but "1,234.5" becomes "1.234.5" and yields NaN.
            string _decimal_separator = System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;
            if (!double.TryParse(value.Replace(",", _decimal_separator).Replace(".", _decimal_separator), 
                System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double _result))
            {
                _result = double.NaN;
            }
            return _result;
        }

        /// <summary>
        /// Convert a double to a string value. 
        /// </summary>
        public static string DoubleToString(double value)
        {
            // Invariant culture keeps '.' as separator whatever the machine locale.
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
