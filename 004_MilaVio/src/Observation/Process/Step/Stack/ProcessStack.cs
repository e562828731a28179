using System;
using System.Collections.Generic;
using System.Linq;

using FITS;
using MilaVio.Img;

using MilaVio.Resources.Localization;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Observation.Process.Common;

namespace MilaVio.Observation.Process.Step.Stack
{
    /// <summary>
    /// image stacking process
    /// </summary>
    class ProcessStack
    {
        /// <summary>
        /// Stack image set from an array (average).
        /// </summary>
        /// <param name="p_arImg">the array of images that will be stacked</param>
        /// <param name="p_inTracer">logger receiving the process messages</param>
        /// <param name="p_outImg">the stacked image</param>
        /// <returns>true if stacking is successful, false if array of images is empty</returns>
        public static bool StackImages(RallazoImageProcess[] p_arImg, RallazoLogger p_inTracer, out RallazoImageProcess p_outImg)
        {
            // Callers must not pass a null array; an empty one returns false with a null output.
            p_outImg = null;
            if (p_arImg.Length == 0)
            {
                return false;
            }

            // Initialize output image
            p_outImg = new RallazoImageProcess(p_arImg[0]);

            // total exposure time
            double duration = 0.0;
            double expoMean = 0.0;

            FitsKey key = new FitsKey("EXPTIME", 0, "");
            if (p_arImg[0].m_header.GetKey("EXPTIME", out key))
                expoMean = key.KEYVAL_DOUBLE;
            else if (p_arImg[0].m_header.GetKey("EXPOSURE", out key))
                expoMean = key.KEYVAL_DOUBLE;
            else
                key = new FitsKey("EXPTIME", 0, "");


            /// DATE-END dates
            DateTime dateStart = DateTime.MaxValue;
            DateTime dateEnd = DateTime.MinValue;
            FitsKey keyEnd;
            if (p_arImg[0].m_header.GetKey("DATE-OBS", out keyEnd))
            {
                // The parse result is ignored; on failure dateStart may hold DateTime's default
                // value rather than MaxValue.
                FitsConst.ReadDateTime(keyEnd.KEYVAL_STR, System.DateTimeKind.Utc, out dateStart);
                dateEnd = dateStart.AddSeconds(expoMean);
            }

            for (int j = 1; j < p_arImg.Length; j++)
            {
                if (p_arImg[j] != null)
                {
                    p_outImg.Add(p_arImg[j]);
                    // Images without an exposure key are still summed into the pixels but add no
                    // time and do not move the start or end dates.
                    if (p_arImg[j].m_header.GetKey("EXPTIME", out key) || p_arImg[j].m_header.GetKey("EXPOSURE", out key))
                    {
                        /// exposure total
                        expoMean += key.KEYVAL_DOUBLE;

                        /// DATE-END detection
                        DateTime d;
                        if (p_arImg[j].m_header.GetKey("DATE-OBS", out keyEnd) && FitsConst.ReadDateTime(keyEnd.KEYVAL_STR, DateTimeKind.Utc, out d))
                        {
                            DateTime d2 = d.AddSeconds(key.KEYVAL_DOUBLE);
                            if (dateEnd < d2)
                                dateEnd = d2;

                            if (dateStart > d)
                            {
                                dateStart = d;
                                // The output takes the DATE-OBS of the earliest image, so the
                                // header start matches dateStart.
                                p_outImg.m_header.SetKey(keyEnd);
                            }

                        }
                    }
                }
            }

            // If no image had DATE-OBS, dateStart stays MaxValue and dateEnd MinValue; the span is
            // then unknown, so the summed exposure is used and the JD keys are not written.
            bool hasDates = dateStart <= dateEnd;
            TimeSpan duree = hasDates ? dateEnd - dateStart : TimeSpan.Zero;
            duration = hasDates ? duree.TotalSeconds : expoMean;
            // The count includes null elements, and the per-image time is that of the last key
            // read, for example "3 x 60 s".
            string strExpo = string.Format("{0} x {1} s", p_arImg.Length, key.KEYVAL_DOUBLE);

            // RESET EXPOSURE TIME
            p_outImg.m_header.SetKey("EXPTIME", duration);
            p_outImg.m_header.SetKey("EXPOSURE", expoMean);
            p_outImg.m_header.SetKey("EXPTIME2", strExpo);

            if (hasDates)
            {
                /// julian day date of the start of the stack
                p_outImg.m_header.SetKey("JD-OBS", RallazoConvert.GetJulianDay(dateStart.ToUniversalTime()), "#.####");

                // The mid point is half the elapsed span after the start; with the 160 s example it
                // lies 80 s after the first start.
                TimeSpan end_date_diff = new TimeSpan(duree.Ticks / 2);
                DateTime end_date = dateStart.Add(end_date_diff);
                double julian_day_mid = RallazoConvert.GetJulianDay(end_date.ToUniversalTime());
                p_outImg.m_header.SetKey("JD-MID", julian_day_mid, "#.####");
            }

            // DATE-END inherited from the first image would no longer match the stacked span.
            p_outImg.m_header.RemoveKey("DATE-END");

            p_inTracer.Info(ERallazoProcessStep.stack, string.Format(RallazoStrings.ProcessStepCompute_Ok, RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.stack)), LogLevel.Basic, true, false);

            return true;
        }
    }
}
