/*
 * Holds timing and frame-index state for one acquisition run, and lets a caller take an
 * independent copy. The constructor stamps both start times with the current local time and sets
 * FrameIndex to -1, which marks that no frame has been counted yet. FirstImageStart keeps
 * DateTime's default until it is assigned. Duplicate copies all four values into a new instance.
 */
using System;
namespace MilaVio.Acquisition
{
    /// <summary>
    /// Index counters
    /// </summary>
    public class AcquisitionCounters
    {
        public DateTime AcqStartTime { get; set; }

        /// <summary>
        /// Beginning stamp of last frame
        /// </summary>
        public DateTime AcqFrameStartTime { get; set; }
        public DateTime FirstImageStart { get; set; }

        /// <summary>
        /// Index of frame
        /// </summary>
        public int FrameIndex { get; set; }

        public AcquisitionCounters()
        {
            AcqStartTime = System.DateTime.Now;
            AcqFrameStartTime = DateTime.Now;
            FrameIndex = -1;
            FirstImageStart = new DateTime(); //invalid date, 1;1;1
        }

        public AcquisitionCounters Duplicate()
        {
            return new AcquisitionCounters()
            {
                FirstImageStart = FirstImageStart,
                AcqStartTime = AcqStartTime,
                AcqFrameStartTime = AcqFrameStartTime,
                FrameIndex = FrameIndex
            };
        }
    }
}
