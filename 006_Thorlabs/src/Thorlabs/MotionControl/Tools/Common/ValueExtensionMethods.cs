using System;

namespace Thorlabs.MotionControl.Tools.Common
{
    public static class ValueExtensionMethods
    {

        /// <summary>
        /// Converts a System.Decimal to it's simplest representation
        /// </summary>
        /// <param name="value">The System.Decimal value to convert.</param>
        /// <returns></returns>
        public static decimal Normalize(this decimal value)
        {
            // Dividing by one written with trailing zeros strips the trailing zeros from the
            // result's scale, for example 2.500m becomes 2.5.
            return value / 1.000000000000000000000000000000000m;
        }
    }
}
