namespace MilaVio.Spectrum
{
    /// <summary>
    /// This class implements the Rydberg equation, which compute the wavenumber of
    /// chemical elements spectrum lines
    /// http://fr.wikipedia.org/wiki/Formule_de_Rydberg
    /// </summary>
    class Rydberg
    {
        /// <summary>
        /// n is the upper level; the lower level is fixed at 2, the Balmer series.
        /// </summary>
        public static double LineHydrogen(double n)
        {
            return Line(n, CONSTANT_HYDROGEN);
        }
        /// <summary>
        /// Result is a wavenumber in inverse metres, e.g. n = 3 gives Rh * 5/36, about 1.524e6.
        /// </summary>
        private static double Line(double n, double Rh)
        {
            return Rh * (1 / 4.0 - 1 / (n * n));
        }
        public static readonly double CONSTANT_HYDROGEN = 1.097373156850865e7;
    }
}
