namespace MilaVio.Algorithms.AutomaticCalibration.Parameters
{
    /// <summary>
    /// Kind of spectral line
    /// </summary>
    public enum LineEmitivity
    {
        /// <summary>
        /// Emission line.
        /// </summary>
        Emission,
        /// <summary>
        /// Absorption line.
        /// </summary>
        Absorption,
    }
}
