/*
 * Cuts a band of crop_height rows around one detected spectral order out of a full image,
 * straightening the order as it goes. For each column, the order's trace polynomial gives its row;
 * the column is shifted so that row lands on VerticalPosition_Y, and the shifted rows are
 * resampled by interpolation. The output has the source width, a header with basic keys copied
 * over, NAXIS2 and SWCREATE set and DATAMIN and DATAMAX removed, and values rounded to integers.
 * Any exception is logged and makes the method return false.
 */
using System;
using System.Diagnostics;

using MilaVio.Common.Log;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.OrderSeparation
{
    class ProcessStep_OrderSeparation
    {
        /// <summary>
        /// Pixel data is row-major, with pixel (x, y) at y * width + x. Polynomial holds trace
        /// coefficients from the constant term upward in the column index.
        /// </summary>
        public static bool Extract(RallazoImageProcess full_image, ProcessStepParams_OrdersDetectionAuto parameters, ProcessStepResults_OrderDetection order_to_extract, int crop_height, out RallazoImageProcess extracted_image)
        {
            extracted_image = new RallazoImageProcess();
            extracted_image.Init(full_image.Width, crop_height);
            extracted_image.m_header.SetKey("NAXIS2", crop_height);
            extracted_image.m_header.SetKey("SWCREATE", MilaVio.Config.RallazoConfig.INSTANCE.PrivitoVersion);
            extracted_image.m_header.RemoveKey("DATAMIN");
            extracted_image.m_header.RemoveKey("DATAMAX");

            extracted_image.CopyHeaderBasics(full_image.m_header);

            double[] initial = full_image.DATA;
            int initialwidth = full_image.Width,
                initialheight = full_image.Height;
            double[] extracted = extracted_image.DATA;
            int extractedwidth = extracted_image.Width;
            int newcropheight = crop_height;

            // The band is centred on the order's reference row; for example, Y = 500.7 with crop
            // 40 gives rows 480 to 519. An odd crop of 41 gives 480 to 520.
            int beginModifiedRowIndex = (int)order_to_extract.VerticalPosition_Y - newcropheight / 2,
                endModifiedRowIndex = beginModifiedRowIndex + newcropheight;
            int nRows = endModifiedRowIndex - beginModifiedRowIndex;

            // Reused for every column, and each column overwrites all nRows entries before copying
            // them out.
            int[] retrieved_values = new int[nRows];

            // Selects the interpolation kernel; 3 picks the last branch below.
            int method = 3; // Cubic spline
            try
            {
                for (int i = 0; i < initialwidth; ++i)
                {
                    //evaluate order y position for column i
                    double order_i_y = 0.0;
                    // For example, coefficients {100, 0.01} at column 200 give 100 + 0.01*200 =
                    // 102.
                    for (int n = 0; n < order_to_extract.Polynomial.Length; ++n)
                    {
                        order_i_y += order_to_extract.Polynomial[n] * System.Math.Pow(i, n);
                    }

                    // The source row read is j - shift = j + trace - Y; for example, with Y = 500
                    // and the trace at 502 in this column, output row 500 reads source row 502.
                    double slitCenteringRemoval = -(order_i_y - order_to_extract.VerticalPosition_Y);

                    if (0 == method)
                    {
                        // Linear interpolation
                        double pixel_value_i_y = 0;
                        int index = 0;
                        for (int j = beginModifiedRowIndex; j < endModifiedRowIndex; ++j)
                        {
                            double pre_y = j - slitCenteringRemoval;
                            int y_int = (int)pre_y;
                            // The row below must exist and stay under height - 1; rows outside
                            // this range give 0.
                            if (y_int >= 0 && y_int + 1 < (initialheight - 1))
                            {
                                int beginInd = y_int * initialwidth + i;
                                double d = pre_y - y_int;
                                double a = initial[beginInd];
                                double b = initial[beginInd + initialwidth];
                                // Linear blend; for example, a = 100, b = 120 and d = 0.25 give
                                // 105.
                                pixel_value_i_y = a + d * (b - a);
                            }
                            else
                            {
                                pixel_value_i_y = 0;
                            }

                            // Adding 0.5 and then truncating rounds positive values to nearest,
                            // but moves negatives toward zero; for example, -2.7 becomes -2.
                            retrieved_values[index] = (int)(pixel_value_i_y + 0.5);
                            ++index;
                        }

                        for (int j = 0; j < nRows; ++j)
                        {
                            extracted[j * extractedwidth + i] = retrieved_values[j];
                        }
                    }
                    else if (1 == method)
                    {
                        // Catmull-Rom spline
                        double pixel_value_i_y = 0;
                        int index = 0;
                        for (int j = beginModifiedRowIndex; j < endModifiedRowIndex; ++j)
                        {
                            double pre_y = j - slitCenteringRemoval;
                            int y_int = (int)pre_y;
                            // Needs one row above and two below the base row, all under height -
                            // 1; rows outside this range give 0.
                            if (y_int >= 1 && y_int + 2 < (initialheight - 1))
                            {
                                double a = -0.5, b = 0.0, c = 0.5;

                                double t = pre_y - y_int;
                                double t2 = t * t;
                                double t3 = t2 * t;
                                int beginInd = y_int * initialwidth + i;
                                double U0 = initial[beginInd - initialwidth];
                                double U1 = initial[beginInd];
                                double U2 = initial[beginInd + initialwidth];
                                double U3 = initial[beginInd + 2 * initialwidth];
                                // Tangents at U1 and U2 are built from the neighbouring
                                // differences, weighted by the constants a, b and c.
                                double m0 = (U1 - U0) * (1.0 + b) * (1.0 - a) * (1.0 - c) / 2.0;
                                m0 += (U2 - U1) * (1.0 - b) * (1.0 - a) * (1.0 + c) / 2.0;
                                double m1 = (U2 - U1) * (1.0 + b) * (1.0 - a) * (1.0 + c) / 2.0;
                                m1 += (U3 - U2) * (1.0 - b) * (1.0 - a) * (1.0 - c) / 2.0;
                                double p0 = 2.0 * t3 - 3.0 * t2 + 1.0;
                                double p1 = t3 - 2.0 * t2 + t;
                                double p2 = t3 - t2;
                                double p3 = -2.0 * t3 + 3.0 * t2;

                                // The Hermite basis gives U1 at t = 0 and U2 at t = 1, with m0 and
                                // m1 shaping the curve in between.
                                pixel_value_i_y = p0 * U1 + p1 * m0 + p2 * m1 + p3 * U2;

                            }
                            else
                            {
                                pixel_value_i_y = 0;
                            }

                            retrieved_values[index] = (int)(pixel_value_i_y + 0.5);
                            ++index;
                        }

                        for (int j = 0; j < nRows; ++j)
                        {
                            extracted[j * extractedwidth + i] = retrieved_values[j];
                        }

                    }
                    else if (2 == method)
                    {
                        // Hermite spline
                        double pixel_value_i_y = 0;
                        int index = 0;
                        for (int j = beginModifiedRowIndex; j < endModifiedRowIndex; ++j)
                        {
                            double pre_y = j - slitCenteringRemoval;
                            int y_int = (int)pre_y;
                            if (y_int >= 1 && y_int + 2 < (initialheight - 1))
                            {
                                double t = pre_y - y_int;
                                double t2 = t * t;
                                int beginInd = y_int * initialwidth + i;
                                double U0 = initial[beginInd - initialwidth];
                                double U1 = initial[beginInd];
                                double U2 = initial[beginInd + initialwidth];
                                double U3 = initial[beginInd + 2 * initialwidth];
                                // This cubic also returns U1 at t = 0 and U2 at t = 1; at t = 1
                                // the coefficients sum to U2.
                                double _a = U3 - U2 - U0 + U1;
                                double _b = U0 - U1 - _a;
                                double _c = U2 - U0;
                                double _d = U1;

                                pixel_value_i_y = _a * t * t2 + _b * t2 + _c * t + _d;
                            }
                            else
                            {
                                pixel_value_i_y = 0;
                            }

                            retrieved_values[index] = (int)(pixel_value_i_y + 0.5);
                            ++index;
                        }

                        for (int j = 0; j < nRows; ++j)
                        {
                            extracted[j * extractedwidth + i] = retrieved_values[j];
                        }
                    }
                    else if (3 == method)
                    {
                        // Cubic spline
                        double pixel_value_i_y = 0;
                        int index = 0;
                        for (int j = beginModifiedRowIndex; j < endModifiedRowIndex; ++j)
                        {
                            double pre_y = j - slitCenteringRemoval;
                            int y_int = (int)pre_y;
                            // Same bounds as the other four-point kernels: one row above and two
                            // below, under height - 1.
                            if (y_int >= 1 && y_int + 2 < (initialheight - 1))
                            {
                                double t = pre_y - y_int;
                                double t2 = t * t;
                                int beginInd = y_int * initialwidth + i;
                                double U0 = initial[beginInd - initialwidth];
                                double U1 = initial[beginInd];
                                double U2 = initial[beginInd + initialwidth];
                                double U3 = initial[beginInd + 2 * initialwidth];
                                // These are Catmull-Rom coefficients: the curve passes through U1
                                // and U2 with tangents of half the central differences. Linear
                                // data 10, 20, 30, 40 gives _a = _b = 0 and _c = 10, so t = 0.5
                                // yields 25.
                                double _a = -0.5 * U0 + 1.5 * U1 - 1.5 * U2 + 0.5 * U3;
                                double _b = U0 - 2.5 * U1 + 2.0 * U2 - 0.5 * U3;
                                double _c = 0.5 * (U2 - U0);
                                double _d = U1;

                                pixel_value_i_y = _a * t * t2 + _b * t2 + _c * t + _d;
                            }
                            else
                            {
                                pixel_value_i_y = 0;
                            }

                            retrieved_values[index] = (int)(pixel_value_i_y + 0.5);
                            ++index;
                        }

                        for (int j = 0; j < nRows; ++j)
                        {
                            int pos = j * extractedwidth + i;
                            extracted[pos] = retrieved_values[j];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // extracted_image is already assigned at this point, and may be only partly
                // filled, when false is returned.
                RallazoLogger.LogError("step order detection error : " + e.Message);
                return false;
            }

            return true;
        }

    }
}
