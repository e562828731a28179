/*
 * Two helpers for scanning the points of a spectral order in an image. MaxAduTrack follows a scan
 * and keeps the brightest point seen so far, flagging the peak as found once enough later points
 * fail to beat it. OrderBoundariesManager compares the 3x3 mean brightness at a point with the
 * mean at a point offset vertically by half the spacing to a neighbouring position. It counts,
 * separately for the left and right halves of the image, how often that drop falls below a bound
 * fixed on the first call, and reports an edge after repeated failures on one side.
 */
using MilaVio.Common.Units;
using MilaVio.Img;
using System;

namespace MilaVio.Observation.Process.Step.OrdersDetection
{
    #region MaxAduTrack

    /// <summary>
    /// Track the maximum luminosity while scanning
    /// </summary>
    internal class MaxAduTrack
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxAdu"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public MaxAduTrack(int maxAdu, int x, int y)
        {
            MaxADU = maxAdu;
            PosX = x;
            PosY = y;
            Found = false;
            m_lastUpdateCounter = 0;
        }
        public int MaxADU { get; set; }
        public int PosX { get; private set; }
        public int PosY { get; private set; }
        public bool Found { get; set; }

        private int m_lastUpdateCounter;
        
        /// <summary>
        /// Track the maximum value
        /// </summary>
        /// <param name="orderPoint"></param>
        /// <returns></returns>
        public bool Track(OrderPoint orderPoint)
        {
            // A strictly higher ADU moves the peak and restarts the count of non-improving points;
            // an equal value counts as no improvement.
            if (orderPoint.ADU > MaxADU)
            {
                MaxADU = orderPoint.ADU;
                m_lastUpdateCounter = 0;
                PosX = (int)orderPoint.X;
                PosY = (int)orderPoint.Y;
            }
            else
            {
                m_lastUpdateCounter++;
                // Found turns true on the 41st consecutive point that is not higher than the peak,
                // and nothing here sets it back to false.
                if (m_lastUpdateCounter > 40)
                    Found = true;
            }
            return Found;
        }
    }

    #endregion

    #region OrderBoundariesManager

    /// <summary>
    /// Detects the boundaries of an order
    /// </summary>
    internal class OrderBoundariesManager
    {
        /// <summary>
        /// A side reports a boundary on its seventh weak point, because the counters must exceed
        /// this value.
        /// </summary>
        private const int MAX_TRIES = 6;

        public int CounterLeft { get; set; }
        public int CounterRight { get; set; }
        public double Bound { get; set; }
        public int OffsetY { get; set; }
        private double Coefficient { get; set; }

        public OrderBoundariesManager(PointD[] positions, int index, double coef)
        {
            Coefficient = coef;
            CounterLeft = CounterRight = 0;
            Bound = 0;
            OffsetY = 0;
            // The offset is taken to the previous position, or to the next one when index is 0; a
            // single position leaves OffsetY at 0.
            int prevIndex = -1;
            if (index == 0)
            {
                if (positions.Length > 1)
                    prevIndex = 1;
            }
            else
                prevIndex = index - 1;
            // The cast to int happens before the halving, so this is integer division: Y values
            // 100 and 131 give 31, then 15.
            if (prevIndex >= 0 && prevIndex < positions.Length)
                OffsetY = (int)Math.Abs(positions[index].Y - positions[prevIndex].Y) / 2;
        }

        /// <summary>
        /// Averages the pixel and its up to eight neighbours, skipping those outside the image, so
        /// corner pixels average only four values.
        /// </summary>
        private double GetMean(RallazoImageAcq img, int x, int y)
        {
            System.Collections.Generic.List<int> l_neighbours = new System.Collections.Generic.List<int>(9);
            for (int l_x = x - 1; l_x <= x + 1; l_x++)
            {
                if ((l_x >= 0) && (l_x < img.Width))
                    for (int l_y = y - 1; l_y <= y + 1; l_y++)
                    {
                        if ((l_y >= 0) && (l_y < img.Height))
                            l_neighbours.Add(img.GetAtUnsafe(l_x, l_y));
                    }
            }
            double l_mean = 0;
            foreach (int adu in l_neighbours)
                l_mean += adu;
            l_mean /= l_neighbours.Count;
            return l_mean;
        }

        public bool CheckBound(OrderPoint point, RallazoImageAcq image)
        {
            int y2 = (int)point.Y + OffsetY;
            if (y2 > image.Height)
                y2 = (int)point.Y - OffsetY;
            double move = GetMean(image, (int)point.X, (int)point.Y) - GetMean(image, (int)point.X, y2);
            // The first call only sets the reference bound and returns false; a zero first
            // difference leaves Bound at 0, so the next call sets it again.
            if (Bound == 0)
                Bound = move * Coefficient;
            else if (move < Bound)
            {
                // Points right of the image centre count toward CounterRight, all others toward
                // CounterLeft; neither counter is reset here.
                if (point.X > image.Width / 2)
                {
                    CounterRight++;
                    if (CounterRight > MAX_TRIES)
                        return true;
                }
                else
                {
                    CounterLeft++;
                    if (CounterLeft > MAX_TRIES)
                        return true;
                }
            }
            return false;
        }
    }

    #endregion
}
