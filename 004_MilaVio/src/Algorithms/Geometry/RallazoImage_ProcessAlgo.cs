/*
 * Measures geometric distortions of an acquisition image inside a rectangular sub-area. Tilt and
 * smile are handed to RallazoIsisProcessing with the area's Left, Bottom, Right and Top as x0, y0,
 * x1, y1. ComputeSlant reads the pixel data itself: it locates the peak on the area's two boundary
 * rows and turns the horizontal offset between their centroids into an angle in degrees.
 */
using System;

using MilaVio.Img;
using MilaVio.Common.Units;
using MilaVio.Common.Tools.Isis;

namespace MilaVio.Algorithms.Geometry
{
    internal static class RallazoImage_ProcessAlgo
    {
        public static void ComputeTilt(RallazoImageAcq p_img, RallazoAreaInt p_inSubArea, out double p_outAngle)
        {
            p_outAngle = 0.0;

            int x0 = p_inSubArea.Left;
            int y0 = p_inSubArea.Bottom;
            int x1 = p_inSubArea.Right;
            int y1 = p_inSubArea.Top;

            RallazoIsisProcessing.l_ori(p_img, x0, y0, x1, y1, out p_outAngle);
        }

        public static void ComputeSmile(RallazoImageAcq p_img, RallazoAreaInt p_inSubArea, out double p_outX0, out double p_outY0, out double p_outRadius)
        {
            int x0 = p_inSubArea.Left;
            int y0 = p_inSubArea.Bottom;
            int x1 = p_inSubArea.Right;
            int y1 = p_inSubArea.Top;

            RallazoIsisProcessing.compute_smile(p_img, x0, y0, x1, y1, out p_outX0, out p_outY0, out p_outRadius);
        }

        /// <summary>
        /// Coordinates are read as 1-based (row y0-1, columns x0-1 to x1-1); after ordering so x0
        /// &lt;= x1 and y0 &lt;= y1, x0 is pushed to 2 when not positive and x1 capped at Width-1.
        /// </summary>
        public static void ComputeSlant(RallazoImageAcq p_img, RallazoAreaInt p_inSubArea, out double p_outAngle)
        {
        
            int x0 = p_inSubArea.Left;
            int y0 = p_inSubArea.Bottom;
            int x1 = p_inSubArea.Right;
            int y1 = p_inSubArea.Top;

            int X, Y, x, y, pos, huj, huk, hu;
            int maxxtop = 0, maxxbot;

            X = p_img.Width;
            Y = p_img.Height;

            if (x1 < x0) { int tmp = x1; x1 = x0; x0 = tmp; }
            if (y1 < y0) { int tmp = y1; y1 = y0; y0 = tmp; }

            if (x0 <= 0) { x0 = 2; }
            if (x1 > X) { x1 = X - 1; }

            double sumnum, sumdenom, koef3, bed, gfs;
            double maximtop = -1000;
            double maximbot = -1000;
            double max = -1032768;


            y = y0 - 1;
            // Strict test, so the first brightest column found wins.
            for (x = x0 - 1; x < x1; x++)
            {
                pos = y * X + x;
                hu = p_img.DATA[pos];
                if (hu > max)
                {
                    maxxtop = x;
                    max = hu;

                }

            }




            sumnum = sumdenom = 0;
            y = y0 - 1;
            // A first or last image row is moved one row inward for the centroid.
            if (y == 0) y = y + 1;
            if (y == Y - 1) y = y - 1;
            int min = 1032767;
            // Minimum over the 15 columns within 7 of the peak, later subtracted as local
            // background.
            for (x = -7; x < (7 + 1); x++)
            {
                if (((maxxtop + x) >= 0) && ((maxxtop + x) < X))
                {
                    pos = y * X + x + maxxtop;
                    hu = p_img.DATA[pos];
                    if (hu < min) min = hu;
                    if (hu > maximtop) maximtop = hu;
                }
            }
            for (x = -7; x < (7 + 1); x++)
            {
                if (((maxxtop + x) >= 0) && ((maxxtop + x) < X))
                {
                    pos = y * X + x + maxxtop; hu = (p_img.DATA[pos] - min);
                    pos = y * X + x - 1 + maxxtop; huj = (p_img.DATA[pos] - min);
                    pos = y * X + x + 1 + maxxtop; huk = (p_img.DATA[pos] - min);
                    // Each column's weight is the background-subtracted sum of itself and its two
                    // neighbours; the centroid is the weight-averaged column, plus 1 to return to
                    // 1-based columns.
                    gfs = (double)huj + huk + hu;
                    sumnum = sumnum + (maxxtop + x) * gfs;
                    sumdenom = sumdenom + gfs;
                }
            }


            koef3 = (sumnum / sumdenom + 1.0);



            max = -1032768;
            maxxbot = maxxtop;
            y = y1 - 1;
            for (x = x0 - 1; x < x1; x++)
            {
                pos = y * X + x;
                hu = p_img.DATA[pos];
                if (hu > max)
                {
                    maxxbot = x;
                    max = hu;

                }

            }



            sumnum = sumdenom = 0;


            y = y1 - 1;
            if (y == 0) y = y + 1;
            if (y == Y - 1) y = y - 1;
            min = 1032767;
            for (x = -7; x < (7 + 1); x++)
            {
                if (((maxxbot + x) >= 0) && ((maxxbot + x) < X))
                {
                    pos = y * X + x + maxxbot;
                    hu = p_img.DATA[pos];
                    if (hu < min) min = hu;
                    if (hu > maximbot) maximbot = hu;
                }
            }
            for (x = -7; x < (7 + 1); x++)
            {
                if (((maxxbot + x) >= 0) && ((maxxbot + x) < X))
                {
                    pos = y * X + x + maxxbot; hu = (p_img.DATA[pos] - min);
                    pos = y * X + x - 1 + maxxbot; huj = (p_img.DATA[pos] - min);
                    pos = y * X + x + 1 + maxxbot; huk = (p_img.DATA[pos] - min);
                    gfs = (double)huj + huk + hu;
                    sumnum = sumnum + (maxxbot + x) * gfs;
                    sumdenom = sumdenom + gfs;
                }
            }



            bed = (sumnum / sumdenom + 1.0);
            // Angle in degrees between the centroid line and the vertical: y0-row centroid 101.0
            // and y1-row centroid 99.0 over 200 rows give atan(0.01), about 0.573 degrees.
            p_outAngle = Math.Atan((koef3 - bed) / (y1 - y0)) * 180.0 / 3.141592654;



        }
    }
}
