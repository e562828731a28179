/*
 * Classifies every pixel of a flat row-major image by how many local standard deviations it lies
 * above its neighbourhood mean. ComputeSigmaLevels calls GetPixelLevel for each index.
 * GetPixelLevel gathers an edge-clipped square kernel through GetKernel, sorts it, drops the two
 * lowest and two highest values, and takes the mean and sigma of the rest. Pixels are grouped into
 * one ImageSigmaResults per level, and FindPixel does linear lookups inside a group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace MilaVio.Algorithms.CMOS.Method1
{
    public class ImageSigmaResults
    {
        public int SigmaLevel { get; set; }
        /// <summary>
        /// Count holds the pixels at exactly this level; TotalCount, filled by ComputeSigmaLevels,
        /// holds the pixels at this level or above.
        /// </summary>
        public int Count { get; set; }
        public int TotalCount { get; set; }
        public List<PixelSigmaResult> Pixels { get; set; } = new List<PixelSigmaResult>();
        public ImageSigmaResults(int sigma_level)
        {
            this.SigmaLevel = sigma_level;
        }

        public override string ToString()
        {
            return string.Format("Level:{0}", SigmaLevel);
        }
        /// <summary>
        /// Linear scan that returns the first match; pixel is null when none is found.
        /// </summary>
        public bool FindPixel(int x, int y, out PixelSigmaResult pixel)
        {
            foreach (PixelSigmaResult item in Pixels)
            {
                if (item.X == x && item.Y == y)
                {
                    pixel = item;
                    return true;
                }
            }
            pixel = null;
            return false;
        }
        public bool FindPixel(int index, out PixelSigmaResult pixel)
        {
            foreach (PixelSigmaResult item in Pixels)
            {
                if (item.Index == index)
                {
                    pixel = item;
                    return true;
                }
            }
            pixel = null;
            return false;
        }

        /// <summary>
        /// Returns the highest level seen. Every pixel lands in some level and negative levels are
        /// clamped to 0, so the map covers all data.Length pixels.
        /// </summary>
        public static int ComputeSigmaLevels(int[] data, int width, int kernel_size, out Dictionary<int, ImageSigmaResults> levels)
        {
            levels = new Dictionary<int, ImageSigmaResults>(15);

            int max_level = 0;
            for (int i = 0; i < data.Length; i++)
            {
                PixelSigmaResult pixel;
                // The bool result is not checked, so a pixel whose kernel is too small keeps
                // SigmaLevel 0 and is still counted.
                GetPixelLevel(data, i, width, kernel_size, out pixel);
                if (max_level < pixel.SigmaLevel)
                    max_level = pixel.SigmaLevel;
                if (!levels.ContainsKey(pixel.SigmaLevel))
                {
                    levels.Add(pixel.SigmaLevel, new ImageSigmaResults(pixel.SigmaLevel));
                }

                levels[pixel.SigmaLevel].Count++;
                levels[pixel.SigmaLevel].Pixels.Add(pixel);
            }

            // TotalCount is cumulative: with levels 0, 1 and 3 holding 900, 80 and 20 pixels, it
            // becomes 1000, 100 and 20.
            foreach (int level in levels.Keys)
            {
                foreach (int level_o in levels.Keys)
                {
                    if (level_o >= level)
                    {
                        levels[level].TotalCount += levels[level_o].Count;
                    }
                }
            }

            return max_level;
        }

        /// <summary>
        /// Returns false, with SigmaLevel left at 0, when the kernel has fewer than five values or
        /// when an exception is caught and printed.
        /// </summary>
        private static bool GetPixelLevel(int[] source_data, int pixel_index, int image_width, int kernel_width, out PixelSigmaResult pixel_result)
        {
            pixel_result = new PixelSigmaResult();
            pixel_result.IsKernelMaxAdu = true;
            pixel_result.ADU = source_data[pixel_index];
            try
            {
                pixel_result.Index = pixel_index;
                pixel_result.X = (pixel_index % image_width);
                pixel_result.Y = (pixel_index / image_width);

                double[] kernel;
                GetKernel(source_data, image_width, kernel_width, pixel_index, out pixel_result.IsKernelMaxAdu, out kernel);

                // Trimming removes four values, so at least five are needed; a 3-wide kernel at an
                // image corner clips to a single value and fails here.
                if ((kernel.Length - 4) < 1)
                {
                    return false;
                }

                System.Array.Sort(kernel);

                // Kernel width and height are both odd, so the length is odd and this is the exact
                // median of the untrimmed kernel.
                pixel_result.Median = kernel[kernel.Length / 2];

                // Drops the two smallest and the two largest values before the statistics are
                // taken.
                double[] d = new double[kernel.Length - 4];
                System.Array.Copy(kernel, 2, d, 0, kernel.Length - 4);

                var result = MathNet.Numerics.Statistics.Statistics.MeanStandardDeviation(d);
                pixel_result.Mean = result.Item1;
                pixel_result.Sigma = result.Item2;

                // The level is the truncated number of sigmas above the mean: ADU 130, mean 100
                // and sigma 8 give 3.75, so level 3. Pixels below the mean clamp to 0.
                double diff = source_data[pixel_index] - pixel_result.Mean;
                int level = 0;
                if (!double.IsNaN(pixel_result.Sigma))
                    level = (int)(diff / pixel_result.Sigma);
                if (level < 0)
                    level = 0;
                pixel_result.SigmaLevel = level;

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Builds the neighbourhood around a centre index and shrinks each half-extent to the
        /// distance to the nearest edge, so the kernel stays centred. isCenterMaxKernelAdu turns
        /// false only when another kernel value is strictly greater; ties leave it true.
        /// </summary>
        public static void GetKernel(int[] source_data, int image_width, int kernel_width, int kernel_center_pixel_index, out bool isCenterMaxKernelAdu, out double[] kernel)
        {
            int pixel_position_in_line = (kernel_center_pixel_index % image_width);
            int pixel_line = (kernel_center_pixel_index / image_width);
            int max = (kernel_width - 1) / 2;
            int image_height = source_data.Length / image_width;
            // Taille en x du noyau valide
            int half_max_x = max + System.Math.Min(pixel_position_in_line - max, 0);
            // Example: width 10, kernel 5 (max 2) and x 1. The left limit gives 2 + min(-1, 0) = 1
            // and the right limit gives 2, so half_max_x is 1 and each row spans 3 pixels.
            half_max_x = System.Math.Min(max + System.Math.Min((image_width - 1) - (max + pixel_position_in_line), 0), half_max_x);
            // Taille en y du noyau valide
            int half_max_y = max + System.Math.Min(pixel_line - max, 0);
            half_max_y = System.Math.Min(max + System.Math.Min((image_height - 1) - (max + pixel_line), 0), half_max_y);

            int width = half_max_x * 2 + 1;
            int height = half_max_y * 2 + 1;

            int kernel_length = width * height;
            kernel = new double[kernel_length];

            isCenterMaxKernelAdu = true;

            // Remplissage du noyau
            int index = 0;
            for (int j = 0; j < height; j++)
            {
                // Position initiale dans la ligne du noyau sur la nouvelle ligne
                int new_pixel_at_kernel_left_index = kernel_center_pixel_index - half_max_x - ((half_max_y - j) * image_width);

                for (int i = new_pixel_at_kernel_left_index; i < new_pixel_at_kernel_left_index + width; i++)
                {
                    if (i != kernel_center_pixel_index && source_data[i] > source_data[kernel_center_pixel_index])
                    {
                        isCenterMaxKernelAdu = false;
                    }
                    kernel[index++] = source_data[i];
                }
            }
        }
    }
}
