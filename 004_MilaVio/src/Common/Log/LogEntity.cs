namespace MilaVio.Common.Log
{
    #region Enum
    /// <summary>
    /// Explain the meaning of a log text line.
    /// </summary>
    public enum ELogType
    {
        /// <summary>
        /// Explain the meaning of a log text line is just at a message status.
        /// </summary>
        Information,
        /// <summary>
        /// Explain the meaning of a log text line is a potential problem.
        /// </summary>
        Warning,
        /// <summary>
        /// Explain the meaning of a log text line is an error.
        /// </summary>
        Error
    }

    /// <summary>
    /// Level of the log detail.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Basic status.
        /// </summary>
        Basic,
        /// <summary>
        /// Expert level, with more technical informations.
        /// </summary>
        Expert
    }

    /// <summary>
    /// Log source identifier.
    /// </summary>
    public enum LogId
    {
        /// <summary>
        /// Not available.
        /// </summary>
        NA,
        /// <summary>
        /// General log.
        /// </summary>
        General,
        /// <summary>
        /// Log for user informations.
        /// </summary>
        USerInfo,
        /// <summary>
        /// Log for the acquisition stage.
        /// </summary>
        Acquisition,
        /// <summary>
        /// Log for camera informations.
        /// </summary>
        Device,
        /// <summary>
        /// Log for Observation informations.
        /// </summary>
        Observation,
        /// <summary>
        /// Log for process informations.
        /// </summary>
        Process
    }
    #endregion // Enum
}
