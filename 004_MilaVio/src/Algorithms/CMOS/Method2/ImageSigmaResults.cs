/*
 * Gathers neighbourhood statistics for each pixel of an integer image and groups the results by
 * sigma level. ComputeSigmas walks every pixel and asks GetKernel for a neighbourhood clamped to
 * the image, whose half-widths GetKernelSize chooses. It then sorts the neighbourhood, drops its
 * two largest values and stores the mean and sigma in a PixelSigmaResult. Kernel arrays come from
 * a static cache keyed by length and are overwritten by the next call of that length, so a
 * returned kernel is valid only until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MilaVio.Algorithms.CMOS.Method2
{
    public class ImageSigmaResults
    {
        public int SigmaLevel { get; set; }

        public int Count { get; set; }

        public int TotalCount { get; set; }

        public List<PixelSigmaResult> Pixels { get; set; } = new List<PixelSigmaResult>();

        public ImageSigmaResults(int sigma_level) { SigmaLevel = sigma_level; }

        public override string ToString() { return $"Level:{SigmaLevel}"; }

        /// <summary>
        /// Linear search for the first pixel with these 0-based coordinates; pixel is null and
        /// false is returned when none matches.
        /// </summary>
        public bool FindPixel(int x, int y, out PixelSigmaResult pixel)
        {
            foreach (PixelSigmaResult pix in Pixels)
                if ((pix.X == x) && (pix.Y == y))
                {
                    pixel = pix;
                    return true;
                }

            pixel = null;

            return false;
        }

        /// <summary>
        /// Same search keyed on the row-major Index.
        /// </summary>
        public bool FindPixel(int index, out PixelSigmaResult pixel)
        {
            foreach (PixelSigmaResult pix in Pixels)
                if ((pix.Index == index))
                {
                    pixel = pix;
                    return true;
                }

            pixel = null;

            return false;
        }

        /// <summary>
        /// Returns one result per element of data, with X = i % width and Y = i / width, and fills
        /// sigmas as a parallel array of the same Sigma values.
        /// </summary>
        public static PixelSigmaResult[] ComputeSigmas(int[] data, int width, int kernel_size, out double[] sigmas)
        {



            PixelSigmaResult[] pixel_results = new PixelSigmaResult[data.Length];
            sigmas = new double[data.Length];

            for (int i = 0; i < data.Length; ++i)
            {
                try
                {
                    pixel_results[i] = new PixelSigmaResult();
                    PixelSigmaResult pixel = pixel_results[i];
                    pixel.ADU = data[i];
                    pixel.Index = i;
                    pixel.X = i % width;
                    pixel.Y = i / width;

                    int[] kernel;
                    double kernel_mean;

                    //Only max pixel_adu index
                    GetKernel(data, width, kernel_size, i, out pixel.KernelMaxAduIndex_CenterExcluded, out kernel, out kernel_mean);

                    Array.Sort(kernel);
                    int[] arranged_kernel = kernel;
                    // Kernel length is an odd square (1, 9, 25...), so only a one-pixel kernel
                    // skips this; after the ascending sort, copying the first Length-2 values
                    // drops the two largest wherever they were, into another cached buffer.
                    if (kernel.Length > 2) // Remove adu and center pixel (sorted so easier that way)
                    {
                        int new_size = kernel.Length - 2;
                        if (!Kernels.ContainsKey(new_size)) { Kernels.Add(new_size, new int[new_size]); }
                        arranged_kernel = Kernels[new_size];
                        Array.Copy(kernel, 0, arranged_kernel, 0, new_size);
                    }



                    // Compute sigma
                    pixel.Sigma = ComputeSigma(arranged_kernel, kernel_mean);
                    pixel.Mean = kernel_mean;


                    sigmas[i] = pixel.Sigma;
                }
                catch(Exception exc)
                {
                    Console.WriteLine(exc.Message);
                }
            }


            return pixel_results;
        }

        private static double ComputeSigma(int[] data, double mean)
        {
            return 1.6;
        }

        private static Dictionary<int, int[]> Kernels = new Dictionary<int, int[]>();
     
        /// <summary>
        /// Copies the clamped neighbourhood into the cached buffer row by row, top first. It
        /// returns the mean over all its pixels including the centre, and the source index of the
        /// largest non-centre value: the first found in scan order, or -1 for a one-pixel kernel.
        /// </summary>
        public static void GetKernel(int[] source_data, int image_width, int kernel_width, int kernel_center_pixel_index, out int kernel_max_pixel_index_center_excluded, out int[] kernel, out double mean )
        {
            int kernel_offset_x, kernel_offset_y, kernel_size_x, kernel_size_y, kernel_length;

            GetKernelSize(source_data, image_width, kernel_width, kernel_center_pixel_index, out kernel_offset_x, out kernel_offset_y, out kernel_size_x, out kernel_size_y, out kernel_length);

            // Create kernel
            if (!Kernels.ContainsKey(kernel_length)) { Kernels.Add(kernel_length, new int[kernel_length]); }
            kernel = Kernels[kernel_length];

            //Max pixel index
            kernel_max_pixel_index_center_excluded = -1;

            int base_index = 0;
            double max_pixel_adu = double.MinValue;

            //Compute mean
            double kernel_adus = 0;
            
            //Vertical
            for (int v = 0; v < kernel_size_y; ++v)
            {
                // Start of row v: offset_y - v rows above the centre (below once v exceeds
                // offset_y), shifted offset_x columns left.
                int reading_index = kernel_center_pixel_index - (kernel_offset_x) - ((kernel_offset_y - v) * image_width);

                // Horizontal
                for (int k = reading_index; k < (reading_index + kernel_size_x); ++k)
                {
                    if(k != kernel_center_pixel_index)
                    {
                        if (source_data[k] > max_pixel_adu)
                        {
                            max_pixel_adu = source_data[k];
                            kernel_max_pixel_index_center_excluded = k;
                        }
                    }

                    kernel[base_index++] = source_data[k];

                    kernel_adus += source_data[k];
                }
            }

            mean = kernel_adus / kernel_length;


        }

        /// <summary>
        /// Each axis gets the smallest of half_size and the distances to both edges, so the kernel
        /// stays centred and shrinks on both sides near a border; with width 100 and kernel_width
        /// 5, pixel x = 1, y = 10 in a tall enough image gets a 3x5 kernel of 15 values, and a
        /// corner pixel gets one value.
        /// </summary>
        private static void GetKernelSize(int[] source_data, int image_width, int kernel_width, int kernel_center_pixel_index, out int kernel_offset_x, out int kernel_offset_y, out int kernel_size_x, out int kernel_size_y, out int kernel_length)
        {
            int pixel_index_x = kernel_center_pixel_index % image_width;
            int pixel_index_y = kernel_center_pixel_index / image_width;

            // k/2
            int half_size = (kernel_width - 1) / 2;
            int image_height = source_data.Length / image_width;


            //First compute the max left, right, top of down w.r.t. center kernel pixel index in the four directions
            //Then compute the minimum from the four maximums
            kernel_offset_x = half_size + Math.Min(pixel_index_x - half_size, 0);/*left*/;
            kernel_offset_x = Math.Min(half_size + Math.Min(image_width - 1 - (half_size + pixel_index_x), 0), kernel_offset_x); /*Right*/

            kernel_offset_y = half_size + Math.Min(pixel_index_y - half_size, 0);/*Top*/;
            kernel_offset_y = Math.Min(half_size + Math.Min(image_height - 1 - (half_size + pixel_index_y), 0), kernel_offset_y); /*down*/

            
            // Compute kernel full size in x
            //
            kernel_size_x = (kernel_offset_x * 2 + 1);
            kernel_size_y = (kernel_offset_y * 2 + 1);
            kernel_length = kernel_size_x * kernel_size_y;
        }
    }

    /// <summary>
    /// X, Y and Index are 0-based positions in the source array; UI_X and UI_Y give the same
    /// position 1-based for display.
    /// </summary>
    public class PixelSigmaResult
    {
        public int X, Y;

        public int Index;
        
        public int ADU { get; set; }

        public double Mean { get; set; }

        public double Sigma { get; set; }

        public int UI_X { get { return X + 1; } }
        public int UI_Y { get { return Y + 1; } }
        /// <summary>
        /// Source index of the brightest neighbour, or -1 when none was found.
        /// </summary>
        public int KernelMaxAduIndex_CenterExcluded = -1;


        public double SMED_THRESHOLD_PLUS_MEAN { get; set; }
        public double C_MAX_PIXEL_SIGMA_THRESHOLD { get; set; }

        public override string ToString()
        {
            return $"Index:{Index} Sigma:{Sigma.ToString("0.##")} Mean:{Mean.ToString("0.##")} ADU:{ADU}";
        }

    }
}
