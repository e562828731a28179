using System.Linq;

namespace MilaVio.Common.Units
{
    /// <summary>
    /// The unit of pixel data
    /// </summary>
    public enum EAduUnit
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// Between min and max value of the pixel
        /// </summary>
        Relative,
        /// <summary>
        /// Raw from the camera sensor
        /// </summary>
        Raw,
    }
}
