/*
 * Shared unit constants: millimetres per inch and a defaultPPP of 96.
 */
namespace MilaVio.Common.Units
{
    internal class RallazoConstants_Units
    {
        public static double InchSize_mm
        {
            get
            {
                return 25.4;
            }
        }

        public static double defaultPPP = 96;
    }
}
