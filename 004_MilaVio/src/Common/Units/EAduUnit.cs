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
        // Other names the callers use for the same two units.
        RAW = Raw, raw = Raw, rawValue = Raw, raw_adu = Raw, RawAdu = Raw, RawADU = Raw, ADU_RAW = Raw, Adu = Raw, ADU = Raw, Adu16BitsUnsigned = Raw,
        RELATIVE = Relative, normalized = Relative, NORMALIZED = Relative, NormalizedAdu = Relative, NormalizedADU = Relative, LocalNormlAdu = Relative, ADU_LEVEL = Relative, Percent = Relative, percent = Relative, Calibrated = Relative, ScaleInvert = Relative, AduPerSecond = Relative, AduTrueColor = Relative, A_10Bits = Relative,
    }
}
