/*
 * Geometric corrections on a RallazoImageProcess image, both delegated to RallazoIsisProcessing.
 * ApplySmile forwards the centre row, radius and spline flag to Smile and turns any exception into
 * a false result. ApplyTilt shifts each column by an amount that grows linearly with its distance
 * from the middle column.
 */
using System;
using System.Diagnostics;

using MathNet.Numerics.LinearAlgebra.Double;

using MilaVio.Img;
using MilaVio.Common.Tools;
using MilaVio.Common.Tools.Isis;
using MilaVio.Common.Log;
using MilaVio.Observation.Process.Common;

using OxyPlot;
using OxyPlot.Series;

namespace MilaVio.Observation.Process.Geometry
{
    public class RallazoGeometryProcess<T> where T : struct
    {
        //---------------------------------------------------------------------------
        // ApplySmile
        //---------------------------------------------------------------------------
        public static bool ApplySmile(RallazoImageProcess p_img, int y0, double radius, bool interpolatedSpline)
        {
            try {

                // Any exception thrown here is caught below, so callers only ever see true or
                // false.
                RallazoIsisProcessing.Smile(p_img, y0, radius, interpolatedSpline);

                return true;
            }
            catch (System.Exception) {
            }
            return false;
        }

        //---------------------------------------------------------------------------
        // ApplyTilt
        //---------------------------------------------------------------------------
        public static void ApplyTilt(RallazoImageProcess p_img, double p_Angle_dg)
        {
            int centerX = p_img.Width / 2;
            double Angle_rd = p_Angle_dg * Math.PI / 180;

            for (int x = 0; x < p_img.Width; x++) {

                // Example: Width 100 and 45° give centerX 50 and a tangent of about 1, so column 0
                // moves about -49, column 49 about 0 and column 99 about 50; the +1 makes column
                // centerX-1, not centerX, the zero point.
                double tilt = ((x + 1) - centerX) * Math.Tan(Angle_rd);

                RallazoIsisProcessing.translate_col(p_img, x, tilt);
            }
        }

    }
}
