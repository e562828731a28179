/*
 * Holds one spectral line entry: pixel position, wavelength, width, absorption flag and enabled
 * state, plus a usability check.
 */
namespace MilaVio.Observation.Process.Dispersion
{
    public class LineIdentifierElem
    {
        public int ID = -1;
        public double Pixel;
        public double WaveLength_µm;
        public double fwhm;
        public bool Absorption = true;
        public bool Enabled = true;

        public bool IsValid()
        {
            return Enabled && Pixel != 0 && WaveLength_µm != 0;
        }
    }
}
