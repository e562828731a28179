/*
 * Holds a flat int pixel array with its imax and jmax sizes, plus date, jd, exposure, sh and sb
 * fields.
 */
namespace MilaVio.Common.Tools.Isis
{
    public class IsisImage
    {
        public int imax;
        public int jmax;
        public int[] pic;
        public string date;
        public double jd;
        public double exposure;
        public int sh;
        public int sb;

        /// <summary>
        /// Starts empty, with zero sizes, a zero-length pic array rather than null, and an empty
        /// date.
        /// </summary>
        public IsisImage()
        {
            this.imax = 0;
            this.jmax = 0;
            this.pic = new int[0];
            this.date = "";
            this.jd = 0.0;
            this.exposure = 0.0;
            this.sh = 0;
            this.sb = 0;
        }
    }
}
