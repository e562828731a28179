namespace MilaVio.Observation.Process.Registration
{
    /// <summary>
    /// Enumerates the different possible Registration types.
    /// </summary>
    public enum ERegistrationType
    {
        /// <summary>
        /// Listed first, so it is the default zero value of the enum.
        /// </summary>
        Unknown,

        /// <summary>
        /// Box registration
        /// </summary>
        Box,

        /// <summary>
        /// Automatic registration
        /// </summary>
        Automatic,

        Affine,

        LesserSquare,

        Wcs,

        Intercorrelation
    }
}
