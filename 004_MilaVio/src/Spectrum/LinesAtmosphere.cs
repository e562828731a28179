/*
 * Fixes the line list to two atmospheric positions and, through RemoveLines or the static Remove,
 * returns a new image with a fixed band cut around each: 6840–7040 brackets 6940 by 100 on each
 * side, and 7150–7400 brackets 7275 by 125.
 */
using MilaVio.Img;

namespace MilaVio.Spectrum
{
    public class LinesAtmosphere : LinesSpectrum
    {
        public static readonly double[] LINES_ATMOSPHERE = { 6940, 7275 };

        public LinesAtmosphere()
            : base()
        {
            this.LINES = LINES_ATMOSPHERE;
        }

        public RallazoImageProcess RemoveLines(RallazoImageProcess p_img)
        {
            RallazoImageProcess img = new RallazoImageProcess(p_img);

            img.RemoveSegment(6840, 7040);
            img.RemoveSegment(7150, 7400);

            return img;
        }

        public static RallazoImageProcess Remove(RallazoImageProcess p_img)
        {
            LinesAtmosphere calib = new LinesAtmosphere();
            return calib.RemoveLines(p_img);
        }
    }
}
