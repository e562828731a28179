/*
 * Detects pixels that spike in one frame of a stack of equally sized images and overwrites them in
 * place, logging each replacement. Across all images it computes each pixel's mean, population
 * standard deviation and mean without the largest value. A value more than three deviations above
 * the mean is replaced by that last mean. The extraction overload runs this over the top
 * background, bottom background and spectrum rows into one list, which AddToTxt writes as
 * semicolon-separated text.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Units;
using MilaVio.Img;
using MilaVio.Observation.Process.Params;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MilaVio.Algorithms.CMOS
{
    public class MedianOverImages
    {

        public static void ComputeBadPixels(RallazoImageProcess[] basket, int index, ProcessStepParams_Extraction extraction_parameters, RallazoLogger tracer, out List<Tuple<int, int, int, double, double, double>> list_replaced_pixel)
        {
            list_replaced_pixel = new List<Tuple<int, int, int, double, double, double>>();

            // Areas are processed in order on the same images, so rows shared by two areas are
            // tested again with already replaced data.
            ComputeBadPixels(basket, index, extraction_parameters.BackgndTop, tracer, ref list_replaced_pixel);
            ComputeBadPixels(basket, index, extraction_parameters.BackgndBottom, tracer, ref list_replaced_pixel);
            ComputeBadPixels(basket, index, extraction_parameters.SpectrumArea, tracer, ref list_replaced_pixel);
        }

        /// <summary>
        /// Rows run inclusively from the floor of the smaller of Top and Bottom to the ceiling of
        /// the larger, over the full width of basket[0]; image_num -1 tests every image, any other
        /// value only that 0-based image.
        /// </summary>
        public static void ComputeBadPixels(RallazoImageProcess[] basket, int image_num, RallazoHorizontalArea<double> area, RallazoLogger tracer, ref List<Tuple<int, int, int, double, double, double>> list_replaced_pixel)
        {
            if (list_replaced_pixel == null) { list_replaced_pixel = new List<Tuple<int, int, int, double, double, double>>(); }


            int median_filter_start_index = (int)Math.Floor(Math.Min(area.Top, area.Bottom));
            int median_filter_end_index = (int)Math.Ceiling(Math.Max(area.Top, area.Bottom));


            for (int j = median_filter_start_index; j <= median_filter_end_index; ++j)
            {
                for (int i = 0; i < basket[0].Width; ++i)
                {
                    int index_pixel = i + basket[0].Width * j;

                    double sum = 0;
                    double localMax = 0;
                    // Find max and sum
                    for (int nI = 0; nI < basket.Length; ++nI)
                    {
                        double pixel_data = basket[nI].DATA[index_pixel];


                        if (localMax < pixel_data)
                            localMax = pixel_data;

                        sum += pixel_data;
                    }

                    // Replacement value: mean of the other images once the largest is dropped;
                    // since localMax starts at 0, an all-negative pixel subtracts 0 instead.
                    localMax = (sum - localMax) / (basket.Length - 1);
                    sum = sum / basket.Length;


                    // Standard deviation of this pixel over the images
                    double medianeresidu = 0;
                    for (int nI = 0; nI < basket.Length; ++nI)
                    {
                        medianeresidu += Math.Pow(basket[nI].DATA[index_pixel] - sum, 2);
                    }

                    medianeresidu = Math.Sqrt(medianeresidu / basket.Length);

                    double medianeresidu2 = medianeresidu * 3;
                    for (int nI = 0; nI < basket.Length; ++nI)
                    {
                        if ((image_num == -1) || (image_num == nI))
                        {
                            // A single outlier's deviation is at most (n-1)/sqrt(n) sigmas, so it
                            // can pass this only with 11 or more images; with 5 images, values
                            // 10,10,10,10,100 give mean 28, sigma 36, threshold 108, and 72 is not
                            // flagged.
                            if (((basket[nI].DATA[index_pixel] - sum) > medianeresidu2))
                            {
                                // Stored as 1-based image, x and y, then old value, replacement
                                // and threshold, the order of AddToTxt's header.
                                list_replaced_pixel.Add(new Tuple<int, int, int, double, double, double>(nI + 1, i + 1, j + 1, basket[nI].DATA[index_pixel], localMax, medianeresidu2));
                                basket[nI].DATA[index_pixel] = localMax;
                            }
                        }
                    }
                }
            }
        }


        public static void AddToTxt(string filename, List<Tuple<int, int, int, double, double, double>> list_replaced_pixel)
        {


            // Creates or overwrites the file; numbers use the current culture, and each data line
            // ends with an extra semicolon the header lacks.
            using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read))
            using (StreamWriter sw = new StreamWriter(fs))
            {
                sw.WriteLine("image_num;x;y;pixel;new_value;threshold");

                foreach (Tuple<int,int,int,double,double,double> data in list_replaced_pixel)
                {
                    String line = String.Format("{0};{1};{2};{3};{4};{5};", data.Item1, data.Item2, data.Item3, data.Item4, data.Item5, data.Item6);
                    sw.WriteLine(line);
                }
            }



            
        }
    }
}
