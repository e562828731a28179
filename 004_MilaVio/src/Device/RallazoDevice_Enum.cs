namespace MilaVio.Device
{
    /// <summary>
    /// Device's type list
    /// </summary>
    public enum ERallazoDeviceType
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// Null.
        /// </summary>
        Null = 0,
        /// <summary>
        /// Camera.
        /// </summary>
        Camera = 1,
        /// <summary>
        /// Rotator.
        /// </summary>
        Rotator = 2,
        /// <summary>
        /// Filter wheel.
        /// </summary>
        FilterWheel = 3,
        /// <summary>
        /// Light source.
        /// </summary>
        LightSource = 4,
        /// <summary>
        /// USIS spectro calibrator.
        /// </summary>
        Usis = 5,
    }

    /// <summary>
    /// Connexion type.
    /// </summary>
    public enum EDeviceConnexionType
    {
        /// <summary>
        /// Unknown is 0 and Serial is 4. The order differs from ConnexionType, so convert between
        /// the two enums by name or by explicit mapping, not by numeric value.
        /// </summary>
        Unknown ,
        NumericIdentifier,
        TextIdentifier,
        IP ,
        Serial , 
    }
}
