namespace Thorlabs.MotionControl.Tools.Common
{
    /// <summary>
    /// Names for the special characters used in unit symbols; each member's value is its code point.
    /// </summary>
    public static class UnicodeHelper
    {
        public enum UnicodeChar
        {
            DEGREE_SIGN = 0x00B0,
            MICRO_SIGN = 0x00B5,
            MINUTES = 0x2032,
            SECONDS = 0x2033,
            NARROW_NO_BREAK_SPACE = 0x202F,
            CELSIUS_DEGREE = 0x2103,
            OHM_SIGN = 0x2126,
        }

        public static char GetUnicodeChar(UnicodeChar unicodeChar)
        {
            return (char)unicodeChar;
        }
    }
}
