/*
 * Finds a low and a high pixel threshold for an area of an acquisition image from a histogram of
 * its values. ComputeThreshold clamps the area and finds its minimum and maximum. It then rescales
 * the pixels with Interpolate into histogram bins starting at 0, counts the area's pixels per bin,
 * and walks in from both ends until the requested share of pixels is covered. The bins found are
 * mapped back to pixel values from the minimum upward. Any exception is logged and reported as
 * false.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Units;
using System;
using System.Diagnostics.CodeAnalysis;

namespace MilaVio.Img
{
    [ExcludeFromCodeCoverage]
    internal class Stats_ImgAcq
    {
        /// <summary>
        /// threshold_coefficient is the share of the area's pixels that each end must cover, for
        /// example 0.05 for 5%. The caller's area is duplicated before being changed, and a null
        /// area means the whole image. A zero-sized area returns true with a default threshold.
        /// </summary>
        public static bool ComputeThreshold(RallazoImageAcq image, RallazoAreaInt area, double threshold_coefficient, out RallazoThreshold threshold)
        {
            threshold = new RallazoThreshold();
            try
            {
                if (image == null)
                {
                    return false;
                }

                if (area == null)
                {
                    area = new RallazoAreaInt { Left = 0, Right = image.Width - 1, Bottom = 0, Top = image.Height - 1 };
                }
                area = area.Duplicate();
                area.Normalize();

                if (area.Top > image.Height)
                {
                    area.Top = image.Height - 1;
                }

                if (area.Right > image.Width)
                {
                    area.Right = image.Width - 1;
                }

                // Calculate the size of the selected area
                int areaSize = area.Width * area.Height;
                if (areaSize == 0)
                {
                    return true;
                }

                int min, max;
                double range = 0;

                // Compute min max
                int indexPoint = image.Width * area.Bottom + area.Left;
                // Min and max start from the area's first pixel; if that pixel lies outside the
                // data, the method fails instead of scanning.
                if (indexPoint >= 0 && indexPoint < image.DATA.Length)
                {
                    min = max = image.DATA[indexPoint];
                }
                else
                {
                    return false;
                }

                // An index error during the scan is logged, and the min and max found so far are
                // kept.
                try
                {
                    for (int y = area.Bottom; y < area.Top; y++)
                    {
                        indexPoint = (image.Width * y) + area.Left;
                        int lineSize = area.Width;
                        while (lineSize-- > 0)
                        {
                            int value = image.DATA[indexPoint++];

                            if (max < value)
                            {
                                max = value;
                            }

                            if (min > value)
                            {
                                min = value;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    RallazoLogger.LogError(e.Message, LogLevel.Basic, false);
                }
                range = max - min;

                int[] arraySrc = image.DATA;
                RallazoAreaInt areaSrc = area.Duplicate();

                // Create a pseudo-image of the selected area if this area is not the whole image.
                if (area.Width * area.Height < (image.Width * image.Height) / 1.5)
                {
                    arraySrc = image.GetSubPixel(area);
                    areaSrc.Left = 0;
                    areaSrc.Bottom = 0;
                    areaSrc.Right = area.Width;
                    areaSrc.Top = area.Height;
                }


                // Fix the min and max histogram bounds.
                int minHist = 0;
                // The histogram starts at 0 and spans at least 1024 bins, more when max exceeds
                // 1023: max 500 gives 1024 bins, max 4095 gives 4096, and any max from 65534 up is
                // capped at 65536 bins.
                int maxHist = Math.Max(1023, max);

                int histLen = maxHist - minHist + 1;
                if (histLen < 0)
                {
                    histLen = ushort.MaxValue; // we did overflow (ie. range was > max Value of int)
                }

                if (histLen >= ushort.MaxValue) // range in excess of value we can hold
                {
                    maxHist = ushort.MaxValue;
                    histLen = maxHist - minHist + 1;
                }

                // Create a pseudo-image with rescaled levels
                int[] interpolatedArray;
                // Every pixel of the source array, not only the area, is rescaled linearly from
                // min..max onto 0..maxHist, so each value becomes its bin index.
                if (!Interpolate(arraySrc, min, max, minHist, maxHist, out interpolatedArray))
                {
                    return false;
                }

                // Create the histogram
                int[] histo = new int[histLen];
                for (int i = 0; i < histo.Length; i++)
                {
                    histo[i] = 0;
                }
                for (int y = areaSrc.Bottom; y < areaSrc.Top; y++)
                {
                    indexPoint = ((arraySrc == image.DATA ? image.Width : areaSrc.Width) * y) + areaSrc.Left;
                    int lineSize = areaSrc.Width;
                    while (lineSize-- > 0)
                    {
                        // Only pixels whose bin lies inside the histogram are counted; values
                        // mapping below 0 or past the last bin are left out.
                        var index = interpolatedArray[indexPoint++];
                        if (index < 0)
                        {
                            index = 0;
                        }
                        else if (index >= histo.Length)
                        {
                            index = histo.Length - 1;
                        }
                        else
                        {
                            histo[index]++;
                        }
                    }
                }


                // Find sum of selection
                int sizeToFind = (int)(areaSize * threshold_coefficient);

                // Compute first High threshold
                int high = histo.Length - 1;
                int currentMaxArea = 0;
                // Each walk stops once it has covered sizeToFind pixels, for example 500 for
                // 10,000 pixels at 0.05, and the step after the loop leaves the index on the last
                // bin added. With bins [3, 0, 2, 5] and sizeToFind 4, high ends on bin 3 and low
                // on bin 2.
                while (currentMaxArea < sizeToFind && high >= 0)
                {
                    currentMaxArea += histo[high--];
                }
                high++; // We went one too far, add back one.

                // Compute the first Low threshold
                currentMaxArea = 0;
                int low = 0;
                while (currentMaxArea < sizeToFind && low < histo.Length)
                {
                    currentMaxArea += histo[low++];
                }
                low--; // We went one too far, step back one.

                // if high and low thresholds are the same, extend the threshold range by one bin
                if (high == low)
                {
                    if (high < histLen)
                    {
                        high += 1; // expand the upper threshold by one bin
                    }
                    else if (low > 0)
                    {
                        low -= 1;  // expand the lower threshold by one bin
                    }
                }


                // Translate thresholds 
                double srcMin = min;
                // Each bin stands for range / histLen pixel values, and only the high offset is
                // rounded up. With min 100, max 1100 and 1024 bins, bin 2 gives Low 101.95, and
                // bin 3 gives High 100 + ceil(2.93) = 103.
                threshold.Low = srcMin + low * (range / histLen);
                threshold.High = srcMin + Math.Ceiling(high * (range / histLen));

                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format("(Acq)" + Resources.Localization.RallazoStrings.ImgStatThresholdError, e.Message), LogLevel.Basic, true);
                RallazoLogger.LogError(String.Format("(Acq)" + Resources.Localization.RallazoStrings.ImgStatThresholdError, e.StackTrace), LogLevel.Basic, true);
                return false;
            }

        }

        /// <summary>
        /// Maps every value linearly so that p_inMin lands on p_inNewMin and p_inMax on p_inNewMax,
        /// truncating toward zero: mapping 100..1100 onto 0..1023 turns 600 into 511. Equal min and
        /// max give a zero factor, which maps everything to p_inNewMin. Empty input or a
        /// non-positive new maximum returns false with an empty array.
        /// </summary>
        public static bool Interpolate(int[] p_inData, int p_inMin, int p_inMax, int p_inNewMin, int p_inNewMax, out int[] p_outArInterpolated)
        {
            if (p_inData.Length == 0 || p_inNewMax <= 0)
            {
                p_outArInterpolated = new int[] { };
                return false;
            }

            p_outArInterpolated = new int[p_inData.Length];

            double delta1 = p_inMin;
            double deltaOld = p_inMax - delta1;
            double deltaNew = p_inNewMax - p_inNewMin;
            double deltaFactor = 0;

            if (deltaOld != 0)
            {
                deltaFactor = deltaNew / deltaOld;
            }

            int index = p_inData.Length;
            double delta2 = p_inNewMin;

            while (index-- != 0)
            {
                double factorOld = p_inData[index] - delta1;
                double factor = delta2 + factorOld * deltaFactor;

                // Capping at Int32.MaxValue keeps the cast to int in range on the high side.
                if (factor >= Int32.MaxValue)
                {
                    factor = Int32.MaxValue;
                }

                p_outArInterpolated[index] = (int)factor;
            }
            return true;
        }
    }
}
