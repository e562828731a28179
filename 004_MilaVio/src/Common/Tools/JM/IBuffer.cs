using System.Linq;

namespace MilaVio.Common.Tools.JM
{
    /// <summary>Interface for accessing pixel data</summary>
    public interface IBuffer {

        /// <summary>
        /// Get value of a pixel from buffer
        /// </summary>
        /// <param name="plane">Plan numéro, from 0 to plane-1 </param>
        /// <param name="val1">First sample value</param>
        /// <param name="val2">Second sample value</param>
        /// <param name="val3">Thirdl sample value</param>
        /// <param name="x">pixel coordinate</param>
        /// <param name="y">pixel coordinate</param>
        void getPix(out int  plane, out TYPE_PIXELS val1, out TYPE_PIXELS val2, out TYPE_PIXELS val3, int x, int y);
    }
}
