using MilaVio.Common.Units;

namespace MilaVio.Img
{
    /// <summary>
    /// Threshold information of an image lighted by stars.
    /// </summary>
    public class RallazoThreshold
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public RallazoThreshold()
        {
            Low = 0.0;
            High = 0.0;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public RallazoThreshold(double p_inThresholdLow, double p_inThresholdHigh)
        {
            Low  = p_inThresholdLow;
            High = p_inThresholdHigh;
        }

        /// <summary>
        /// Threshold of Low value.
        /// </summary>
        public double Low { get; set; }

        /// <summary>
        /// Threshold of High value.
        /// </summary>
        public double High { get; set; }

        /// <summary>
        /// Overwrites Low and High with thresholds computed over the working area, using the given
        /// coefficient.
        /// </summary>
        public void Compute(RallazoImageAcq p_inImage, RallazoAreaInt p_inWorkingArea, double threshold_coefficient)
        {
            RallazoThreshold l_threshold;
            // The whole result comes from Stats_ImgAcq; this object only copies out its two
            // bounds.
            Stats_ImgAcq.ComputeThreshold(p_inImage, p_inWorkingArea, threshold_coefficient, out l_threshold);

            Low  = l_threshold.Low;
            High = l_threshold.High;
        }
    }
}
