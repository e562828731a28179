/*
 * Supplies the hydrogen Balmer series as a named LinesSet, plus a static shortcut that removes all
 * of these lines from an image through LinesSet.RemoveLines and returns the resulting image.
 */
using MilaVio.Img;

namespace MilaVio.Spectrum
{
    /// <summary>
    /// Balmer lines.
    /// </summary>
    public class LinesBalmer : LinesSet
    {
        public static readonly double[] LINES_BALMER = {
            6562.8,
            4861.32,
            4340.46,
            4101.73,
            3970.07,
            3889.02,
            3835.35,
            3646.0
        };
        public LinesBalmer()
            : base("Balmer", LINES_BALMER)
        {
        }
        public static RallazoImageProcess Remove(RallazoImageProcess p_img, double lineWidth_ang)
        {
            LinesBalmer b = new LinesBalmer();
            return b.RemoveLines(p_img, lineWidth_ang);
        }
    }
}
