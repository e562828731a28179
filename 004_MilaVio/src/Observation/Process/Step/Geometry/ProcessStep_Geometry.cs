/*
 * Geometric corrections applied in place to a processed image: a smile correction passed to the
 * image library, a tilt that shifts each column, and a slant that shifts each line. Tilt and slant
 * move pixels by an amount that grows linearly from the image centre. Smile and ApplySlant report
 * failure by returning false instead of throwing, while ApplyTilt lets exceptions propagate.
 */
using System;


using MilaVio.Common.Tools.Isis;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Config;
using MilaVio.Common.Context;
using MilaVio.Common;
using System.Windows;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;

namespace MilaVio.Observation.Process.Step.Geometry
{
    // Public class
    public class ProcessStep_Geometry
    {
        public static Boolean Smile(RallazoImageProcess p_img, Int32 y0, Double radius, Boolean interpolatedSpline)
        {
            try
            {
                RallazoIsisProcessing.Smile(p_img, y0, radius, interpolatedSpline);
                return true;
            }
            catch
            {
            }
            return false;
        }

        public static void ApplyTilt(RallazoImageProcess p_img, Double p_Angle_dg)
        {
            int X0 = p_img.Width / 2;
            double angle = p_Angle_dg * Math.PI / 180.0;

            for (int col = 0; col < p_img.Width; col++)
            {
                // The shift is zero where col + 1 equals X0 and changes by tan(angle) for each
                // column. For example, width 100 gives X0 = 50; at 1 degree (tan about 0.01746),
                // column 0 moves by (1 - 50) * 0.01746, about -0.86.
                double l_shift = ((col + 1) - X0) * Math.Tan(angle);
                RallazoIsisProcessing.translate_col(p_img, col, l_shift);
            }
        }

        #region Methods

        
        public static Boolean ApplySlant(RallazoImageProcess image, Double angle_deg)
        {

            // A zero angle leaves the image untouched and still counts as success.
            if (angle_deg == 0)
            {
                return true;
            }

            try
            {
                double angle = angle_deg * Math.PI / 180.0;

                int Y0 = image.Height / 2;

                for (int line = 0; line < image.Height; line++)
                {
                    double l_shift = ((line + 1) - Y0) * Math.Tan(angle);
                    IsisEshel.translate_line_eshel(image.DATA, image.Width, image.Height, line, l_shift, 3);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion Methods
    }
}
