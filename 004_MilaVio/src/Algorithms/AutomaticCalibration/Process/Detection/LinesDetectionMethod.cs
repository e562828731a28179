namespace MilaVio.Algorithms.AutomaticCalibration.Process.Detection
{
    /// <summary>
    /// Method used to detect spectral lines
    /// </summary>
    public enum LinesDetectionMethod
    {
        /// <summary>
        /// Detection with an absolute threshold.
        /// </summary>
        AbsoluteThreshold,
        /// <summary>
        /// Detection with a relative threshold.
        /// </summary>
        RelativeThreshold,
    }
}
