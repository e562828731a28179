/*
 * Looks up SI prefix and unit symbols in static tables keyed by two enums, joins them into
 * compound symbols, formats decimal readouts with a unit symbol, and converts angles between
 * degrees and radians. Every member of both enums has a table entry, so the empty-string fallbacks
 * apply only to integers cast into an enum outside its defined members. Some quantities share a
 * symbol, such as "ha" for Area and Hectare and "T" for MetricTon and Tesla, so a symbol cannot be
 * mapped back to a single quantity.
 */
using System;
using System.Collections.Generic;

namespace Thorlabs.MotionControl.Tools.Common
{
    public static class SIUnitHelper
    {
        /// <summary>
        /// Units available in the enum.
        /// </summary>
        public enum SIUnitPrefix
        {
            /// <summary>
            /// Members run from the smallest factor to the largest, so their underlying values 0 to
            /// 19 are positions, not powers of ten. The exponent for each, such as 3 for Kilo or -6
            /// for Micro, comes from the private power table.
            /// </summary>
            Yocto,
            Zepto,
            Atto,
            Femto,
            Pico,
            Nano,
            Micro,
            Milli,
            Centi,
            Deci,
            Deca,
            Hecto,
            Kilo,
            Mega,
            Giga,
            Tera,
            Peta,
            Exa,
            Zetta,
            Yotta
        }

        /// <summary>
        /// Factors with the prefix Enum value as a key.
        /// </summary>
        private static readonly Dictionary<SIUnitPrefix, int> _prefixFactorPowers = new Dictionary<SIUnitPrefix, int>
        {
            {SIUnitPrefix.Yotta, 24},
            {SIUnitPrefix.Zetta, 21},
            {SIUnitPrefix.Exa, 18},
            {SIUnitPrefix.Peta, 15},
            {SIUnitPrefix.Tera, 12},
            {SIUnitPrefix.Giga, 9},
            {SIUnitPrefix.Mega, 6},
            {SIUnitPrefix.Kilo, 3},
            {SIUnitPrefix.Hecto, 2},
            {SIUnitPrefix.Deca, 1},
            {SIUnitPrefix.Deci, -1},
            {SIUnitPrefix.Centi, -2},
            {SIUnitPrefix.Milli, -3},
            {SIUnitPrefix.Micro, -6},
            {SIUnitPrefix.Nano, -9},
            {SIUnitPrefix.Pico, -12},
            {SIUnitPrefix.Femto, -15},
            {SIUnitPrefix.Atto, -18},
            {SIUnitPrefix.Zepto, -21},
            {SIUnitPrefix.Yocto, -24}
        }; 

        /// <summary>
        /// Symbols with the prefix Enum value as a key.
        /// </summary>
        private static readonly Dictionary<SIUnitPrefix, string> _prefixes = new Dictionary<SIUnitPrefix, string>
        {
            {SIUnitPrefix.Yotta, "Y"},
            {SIUnitPrefix.Zetta, "Z"},
            {SIUnitPrefix.Exa, "E"},
            {SIUnitPrefix.Peta, "P"},
            {SIUnitPrefix.Tera, "T"},
            {SIUnitPrefix.Giga, "G"},
            {SIUnitPrefix.Mega, "M"},
            {SIUnitPrefix.Kilo, "k"},
            {SIUnitPrefix.Hecto, "h"},
            {SIUnitPrefix.Deca, "da"},
            {SIUnitPrefix.Deci, "d"},
            {SIUnitPrefix.Centi, "c"},
            {SIUnitPrefix.Milli, "m"},
            {SIUnitPrefix.Micro, UnicodeHelper.GetUnicodeChar(UnicodeHelper.UnicodeChar.MICRO_SIGN).ToString()},
            {SIUnitPrefix.Nano, "n"},
            {SIUnitPrefix.Pico, "p"},
            {SIUnitPrefix.Femto, "f"},
            {SIUnitPrefix.Atto, "a"},
            {SIUnitPrefix.Zepto, "z"},
            {SIUnitPrefix.Yocto, "y"}
        };

        /// <summary>
        /// Enumeration of units quantities. i.e. Length, Volume, Mass etc.
        /// </summary>
        public enum SIUnitQuantity
        {
            Ampere,
            Area,
            AstronomicalUnit,
            Becquerel,
            Bel,
            Candela,
            Coulomb,
            Decibel,
            DegreeCelsius,
            Farad,
            Gray,
            Hectare,
            Henry,
            Hertz,
            Joule,
            Katal,
            Kelvin,
            Kilogram,
            Liter,
            /// <summary>
            /// Liter and Litre are separate members with different symbols, "L" and "l", so the
            /// member chosen fixes which symbol is shown.
            /// </summary>
            Litre,
            Lumen,
            Lux,
            Newton,
            Metre,
            MetricTon,
            Mole,
            Neper,
            Ohm,
            Pascal,
            PlaneAngleDegree,
            PlaneAngleMinute,
            PlaneAngleSecond,
            Radian,
            TimeDay,
            TimeHour,
            TimeMinute,
            TimeSecond,
            Siemens,
            Sievert,
            Steradian,
            Tesla,
            Tonne,
            Volt,
            Watt,
            Weber
        }
        
        /// <summary>
        /// Symbols are for each unit quantity enum value. i.e. KilogramSymbol = 'kg'
        /// </summary>
        private static readonly Dictionary<SIUnitQuantity, string> _symbols = new Dictionary<SIUnitQuantity, string>
        {
            {SIUnitQuantity.Ampere, "A"},
            {SIUnitQuantity.Area, "ha"},
            {SIUnitQuantity.AstronomicalUnit, "au"},
            {SIUnitQuantity.Bel, "Bel"},
            {SIUnitQuantity.Becquerel, "Bq"},
            {SIUnitQuantity.Candela, "cd"},
            {SIUnitQuantity.Coulomb, "C"},
            {SIUnitQuantity.Decibel, "dB"},
            {SIUnitQuantity.DegreeCelsius, UnicodeHelper.GetUnicodeChar(UnicodeHelper.UnicodeChar.CELSIUS_DEGREE).ToString()},
            {SIUnitQuantity.Farad, "F"},
            {SIUnitQuantity.Gray, "Gy"},
            {SIUnitQuantity.Hectare, "ha"},
            {SIUnitQuantity.Hertz, "Hz"},
            {SIUnitQuantity.Henry, "H"},
            {SIUnitQuantity.Joule, "J"},
            {SIUnitQuantity.Katal, "kat"},
            {SIUnitQuantity.Kelvin, "K"},
            {SIUnitQuantity.Kilogram, "kg"},
            {SIUnitQuantity.Liter, "L"},
            {SIUnitQuantity.Litre, "l"},
            {SIUnitQuantity.Lumen, "lm"},
            {SIUnitQuantity.Lux, "lx"},
            {SIUnitQuantity.Metre, "m"},
            {SIUnitQuantity.MetricTon, "T"},
            {SIUnitQuantity.Mole, "mol"},
            {SIUnitQuantity.Neper, "Np"},
            {SIUnitQuantity.Newton, "N"},
            {SIUnitQuantity.Ohm, UnicodeHelper.GetUnicodeChar(UnicodeHelper.UnicodeChar.OHM_SIGN).ToString()},
            {SIUnitQuantity.Pascal, "Pa"},
            {SIUnitQuantity.PlaneAngleDegree, UnicodeHelper.GetUnicodeChar(UnicodeHelper.UnicodeChar.DEGREE_SIGN).ToString()},
            {SIUnitQuantity.PlaneAngleMinute, UnicodeHelper.GetUnicodeChar(UnicodeHelper.UnicodeChar.MINUTES).ToString()},
            {SIUnitQuantity.PlaneAngleSecond, UnicodeHelper.GetUnicodeChar(UnicodeHelper.UnicodeChar.SECONDS).ToString()},
            {SIUnitQuantity.Radian, "rad"},
            {SIUnitQuantity.Siemens, "S"},
            {SIUnitQuantity.Sievert, "Sv"},
            {SIUnitQuantity.Steradian, "sr"},
            {SIUnitQuantity.Tesla, "T"},
            {SIUnitQuantity.TimeDay, "d"},
            {SIUnitQuantity.TimeHour, "h"},
            {SIUnitQuantity.TimeMinute, "min"},
            {SIUnitQuantity.TimeSecond, "s"},
            {SIUnitQuantity.Tonne, "t"},
            {SIUnitQuantity.Watt, "W"},
            {SIUnitQuantity.Weber, "Wb"},
            {SIUnitQuantity.Volt, "V"}
        };

        public static string GetDigitalReadout(decimal value, string formatString, SIUnitQuantity quantity, bool includeSymbol)
        {
            // The number is formatted with the current culture, so formatString "0.00" on 12.5
            // gives "12.50" or "12,50" depending on the thread's culture.
            var result = value.ToString(formatString);

            // With includeSymbol false, the quantity is ignored and the formatted number is
            // returned alone.
            if (!includeSymbol)
            {
                return result;
            }

            // Angles don't have spaces
            if (quantity != SIUnitQuantity.PlaneAngleDegree &&
                quantity != SIUnitQuantity.PlaneAngleMinute && 
                quantity != SIUnitQuantity.PlaneAngleSecond)
            {
                // All other units get the narrow no-break space from UnicodeHelper between the
                // number and the symbol: 12.5 metres with "0.00" becomes "12.50", that space, then
                // "m".
                result += UnicodeHelper.GetUnicodeChar(UnicodeHelper.UnicodeChar.NARROW_NO_BREAK_SPACE).ToString();
            }
            // No prefix is added here, so a readout shows the bare unit symbol, for example "m"
            // and never "mm".
            result += GetSIUnitSymbol(quantity);
            return result;
        }

        public static string GetSIPrefixSymbol(SIUnitPrefix prefix)
        {
            string result;
            // TryGetValue leaves result null on a miss, so the empty string is put in its place to
            // keep the return value non-null.
            if (!_prefixes.TryGetValue(prefix, out result))
            {
                result = String.Empty;
            }
            return result;
        }

        public static string GetSIUnitSymbol(SIUnitQuantity quantity)
        {
            string result;
            if (!_symbols.TryGetValue(quantity, out result))
            {
                result = String.Empty;
            }
            return result;
        }

        /// <summary>
        /// Prefix and unit are joined without a separator: Kilo with Metre gives "km", and Milli
        /// with TimeSecond gives "ms". A missing unit gives an empty string even when the prefix is
        /// known, while a missing prefix still returns the bare unit.
        /// </summary>
        public static string GetSIUnitSymbol(SIUnitPrefix prefix, SIUnitQuantity quantity)
        {
            string prefixSymbol;
            string unitSymbol;
            if (!_symbols.TryGetValue(quantity, out unitSymbol))
            {
                return String.Empty;
            }
            if (!_prefixes.TryGetValue(prefix, out prefixSymbol))
            {
                return unitSymbol;
            }
            return prefixSymbol + unitSymbol;
        }

        public static bool ConvertDegreesToRadians(decimal degrees, out decimal radians)
        {
            var pi = Math.PI; // we need a constant that gives 14dp after the point
            // Math.PI is a double, and the decimal conversion keeps 15 significant digits,
            // 3.14159265358979. So 180 degrees gives exactly that value, and 90 degrees gives
            // 1.570796326794895.
            radians = ((decimal) pi * degrees)/180;
            // There is no failing path, so this is always true.
            return true;
        }

        public static bool ConvertRadiansToDegrees(decimal radians, out decimal degrees)
        {
            var pi = Math.PI;   // we need a constant that gives 14dp after the point
            // Both conversions use the same rounded constant, so converting 180 degrees to radians
            // and back returns exactly 180.
            degrees = radians * 180 / (decimal)pi;
            return true;
        }
    }
}
