/*
 * Removes isolated outlier pixels from CMOS frames in one of two ways. CMED works in place with a
 * median and median-deviation test, for double-valued process images and for integer acquisition
 * images. The other methods replace the image with a smaller grid of 3x3 medians: FullSizeMedian
 * slides the window, while BinMedian and CMED_fast use disjoint blocks. Each public method builds
 * its out result itself, logs any exception through RallazoLogger and returns false on failure; on
 * success it copies the source FITS header and adjusts NAXIS1/NAXIS2, DATAMIN/DATAMAX and binning
 * keys when the size changes. The shrinking methods share the private Median and SquareMedian
 * helpers, which partially sort a scratch buffer in place.
 */
using System;

using MilaVio.Common.Log;

using FITS;
using MilaVio.Common.Tools.Isis;
using MilaVio.Img;

namespace MilaVio.Algorithms.CMOS
{
    public class CMOSTelegraphCorrection
    {

        /// <summary>
        /// Median/MAD filter. For each interior pixel it takes the median of its kernel_size x
        /// kernel_size window, then the median of the absolute deviations of the other window
        /// values from it, and replaces the pixel by the median when the pixel lies farther away
        /// than that deviation; pixels within kernel_size/2 of an edge are left as they are.
        /// </summary>
        public static bool CMED(RallazoImageProcess image, int kernel_size, out RallazoImageProcess result)
        {
            // result is created before the try, so the out parameter is assigned even when false
            // is returned; in that case newimg has not been copied into it.
            result = new RallazoImageProcess(image);

            int kernel_dim = kernel_size;

            int w = image.Width;
            int h = image.Height;

            double median, medianeresidu;




            try
            {

                // Correspond à kernel_dim / 2
                int x_start_end = kernel_dim / 2;

                // For an odd kernel_size the two nested window loops below fill exactly
                // kernel_dim*kernel_dim slots: kernel 3 gives half-width 1 and 9 slots, kernel 5
                // gives 2 and 25.
                double[] pixels_values = new double[kernel_dim * kernel_dim];
                double[] pixels_values_D = new double[pixels_values.Length - 1];
                double[] newimg = new double[w * h];
                // Replacements go only into newimg while every window is read from image.DATA, so
                // a pixel already replaced never affects its neighbours' medians.
                image.DATA.CopyTo(newimg, 0);

                // Rows and columns run from the half-width to size minus half-width so the window
                // stays inside the image; with kernel 3 on a 100x80 image, i covers 1..98 and j
                // 1..78.
                for (int j = x_start_end; j < h - x_start_end; j++)
                {
                    int j_width = j * w;

                    for (int i = x_start_end; i < w - x_start_end; i++)
                    {
                        int pixels_index = 0;
                        int center_pixel_index = j_width + i;

                        for (int p = -x_start_end; p <= x_start_end; p++)
                        {
                            int kernel_line = center_pixel_index + p * w;
                            for (int o = -x_start_end; o <= x_start_end; o++)
                            {
                                pixels_values[pixels_index] = image.DATA[kernel_line + o];
                                pixels_index++;
                            }
                        }


                        // The window buffer is passed to hmedian by ref, and the deviation pass
                        // below reads that same buffer after the call.
                        median = IsisProcessing.hmedian(ref pixels_values);
                        pixels_index = 0;

                        for (int k = 0; k < pixels_values.Length; k++)
                        {
                            // Skips index Length/2 (4 for 3x3, 12 for 5x5), the slot the centre
                            // pixel was written to while gathering, leaving Length-1 deviations.
                            if (k != (pixels_values.Length / 2))
                            {
                                pixels_values_D[pixels_index] = Math.Abs(pixels_values[k] - median);
                                pixels_index++;
                            }
                        }

                        medianeresidu = IsisProcessing.hmedian(ref pixels_values_D);


                        // Strict test against the median deviation: with median 11 and deviation
                        // 1, a centre of 50 (off by 39) becomes 11 while 12 (off by 1) is kept;
                        // when the deviation is 0, any centre that differs from the median is
                        // replaced.
                        if (Math.Abs(newimg[j_width + i] - median) > medianeresidu)
                        {
                            newimg[j_width + i] = median;
                        }



                    }

                }

                newimg.CopyTo(result.DATA, 0);

                // The header is copied unchanged because the filtered image keeps the source size.
                result.m_header.CopyFrom(image.m_header);

                return true;
            }
            catch (Exception ex)
            {
                // Any exception ends the whole filter; it is logged and false returned.
                RallazoLogger.LogError("CMOS telegraph CMED error:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Integer counterpart of the overload above for acquisition images: same window, median
        /// and deviation test in int arithmetic, plus a count of replaced pixels written to the
        /// info log.
        /// </summary>
        public static bool CMED(RallazoImageAcq image, int kernel_size, out RallazoImageAcq result)
        {
            result = new RallazoImageAcq(image);

            int kernel_dim = kernel_size;

            int w = image.Width;
            int h = image.Height;

            int nb_replaced = 0;

            try
            {
                // Correspond à kernel_dim / 2
                int x_start_end = kernel_dim / 2;

                int[] pixels_values = new int[kernel_dim * kernel_dim];
                int[] pixels_values_D = new int[pixels_values.Length - 1];
                int[] newimg = new int[w * h];
                image.DATA.CopyTo(newimg, 0);

                for (int j = x_start_end; j < h - x_start_end; j++)
                {
                    int j_width = j * w;

                    for (int i = x_start_end; i < w - x_start_end; i++)
                    {
                        int pixels_index = 0;
                        int center_pixel_index = j_width + i;

                        for (int p = -x_start_end; p <= x_start_end; p++)
                        {
                            int kernel_line = center_pixel_index + p * w;
                            for (int o = -x_start_end; o <= x_start_end; o++)
                            {
                                pixels_values[pixels_index] = image.DATA[kernel_line + o];
                                pixels_index++;
                            }
                        }


                        int median = IsisProcessing.hmedian(ref pixels_values);
                        pixels_index = 0;

                        for (int k = 0; k < pixels_values.Length; k++)
                        {
                            if (k != (pixels_values.Length / 2))
                            {
                                pixels_values_D[pixels_index] = Math.Abs(pixels_values[k] - median);
                                pixels_index++;
                            }
                        }

                        int medianeresidu = IsisProcessing.hmedian(ref pixels_values_D);


                        if (Math.Abs(newimg[j_width + i] - median) > medianeresidu)
                        {
                            newimg[j_width + i] = median;
                            ++nb_replaced;
                        }



                    }

                }

                newimg.CopyTo(result.DATA, 0);

                RallazoLogger.LogInfo("Nb pixel replaced: " +nb_replaced);


                result.m_header.CopyFrom(image.m_header);

                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("CMOS telegraph CMED error:" + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Slides a 3x3 window and writes each window's median into a new image; output pixel (i,
        /// j) is the median of the block whose top-left corner is source pixel (i, j), and the
        /// header's size and DATAMIN/DATAMAX follow the new data.
        /// </summary>
        public static bool FullSizeMedian(RallazoImageProcess image, out RallazoImageProcess result)
        {
            result = new RallazoImageProcess();

            try
            {
                double min = double.MaxValue, max = double.MinValue;



                // medsize est une taille impaire... taille du median
                int medsize = 3;

                // Output is Width-3 by Height-3; a 100x80 image gives 97x77.
                int x_end_boucle = image.Width - medsize;
                int y_end_boucle = image.Height - medsize;

                double[] squarebuff = new double[medsize * medsize];
                result.Init(x_end_boucle, y_end_boucle);
                double[] temp = result.DATA;

                int pos = 0;
                for (int j = 0; j < y_end_boucle; j++)
                {
                    for (int i = 0; i < x_end_boucle; i++)
                    {
                        int opos = j * image.Width + i;
                        // A failing window is logged and the loop continues with the next one.
                        try
                        {

                            double square_data_median = SquareMedian(image.DATA, opos, image.Width,medsize, ref squarebuff);
                            temp[pos++] = square_data_median;
                            if (min > square_data_median) { min = square_data_median; }
                            if (max < square_data_median) { max = square_data_median; }
                        }
                        catch (Exception ex)
                        {
                            RallazoLogger.LogError("CMOS telegraph Full size median error:" + ex.Message);

                        }




                    }

                }


                result.m_header.CopyFrom(image.m_header);
                result.m_header.SetKey("NAXIS1", x_end_boucle);
                result.m_header.SetKey("NAXIS2", y_end_boucle);


                // DATAMIN and DATAMAX are written only when the copied header already has them;
                // min and max are the extremes of the medians produced.
                if (result.m_header.GetKey("DATAMIN", out FitsKey key)) { result.m_header.SetKey("DATAMIN", min); }
                if (result.m_header.GetKey("DATAMAX", out FitsKey key2)) { result.m_header.SetKey("DATAMAX", max); }

                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("CMOS telegraphic Full size median error:" + ex.Message);
                return false;

            }





        }


        /// <summary>
        /// Bins the image 3x3 by replacing each disjoint 3x3 block with its median, then multiplies
        /// the binning factors by 3 and stores them in BIN1/BIN2.
        /// </summary>
        public static bool BinMedian(RallazoImageProcess image, out RallazoImageProcess result)
        {
            result = new RallazoImageProcess();

            try
            {

                double min = double.MaxValue, max = double.MinValue;
                int medsize = 3;
                double[] median_square_buffer = new double[medsize * medsize];


                // Integer division drops leftovers: 100x80 becomes 33x26, leaving source column 99
                // and rows 78-79 unused.
                int x_end_boucle = image.Width / medsize;
                int y_end_boucle = image.Height / medsize;


                result.Init(x_end_boucle, y_end_boucle);
                double[] temp = result.DATA;

                int pos = 0;
                for (int j = 0; j < y_end_boucle; j++)
                {
                    for (int i = 0; i < x_end_boucle; i++)
                    {


                        // Block (i, j) starts at source pixel (3i, 3j); SquareMedian reads its
                        // three rows with a stride of image.Width.
                        double square_data_median = SquareMedian(image.DATA, j * medsize * image.Width + i * medsize, image.Width, medsize, ref median_square_buffer);
                        temp[pos++] = square_data_median;
                        if (min > square_data_median) { min = square_data_median; }
                        if (max < square_data_median) { max = square_data_median; }
                    }

                }


                result.m_header.CopyFrom(image.m_header);
                result.m_header.SetKey("NAXIS1", x_end_boucle);
                result.m_header.SetKey("NAXIS2", y_end_boucle);


                if (result.m_header.GetKey("DATAMIN", out FitsKey key)) { result.m_header.SetKey("DATAMIN", min); }
                if (result.m_header.GetKey("DATAMAX", out FitsKey key2)) { result.m_header.SetKey("DATAMAX", max); }



                result.BinningX = image.BinningX * medsize;
                result.BinningY = image.BinningY * medsize ;

                result.m_header.SetKey("BIN1", result.BinningX);
                result.m_header.SetKey("BIN2", result.BinningY);

                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("CMOS telegraph bin med error:" + ex.Message);
                return false;
            }



        }

        /// <summary>
        /// Same 3x3 binning as BinMedian but separable: each block becomes the median of its three
        /// row medians, computed in two passes through a transposed scratch array, with the used
        /// region centred so leftover pixels are split between both sides.
        /// </summary>
        public static bool CMED_fast(RallazoImageProcess image, out RallazoImageProcess result)
        {
            double min = double.MaxValue, max = double.MinValue;


            int medsize = 3;
            int x_bin = (int)Math.Floor(image.Width / (double)medsize);
            int y_bin = (int)Math.Floor(image.Height / (double)medsize);


            result = new RallazoImageProcess();
            result.Init(x_bin, y_bin);


            try
            {

                int medsize_y = medsize * y_bin;
                int medsize_x = medsize * x_bin;

                int x_diff = image.Width - medsize_x;
                int y_diff = image.Height - medsize_y;

                // Width 100 gives 33 blocks over 99 columns starting at column 0; height 80 gives
                // 26 blocks over 78 rows starting at row 1.
                int square_centered_x_start = x_diff / 2;
                int square_centered_y_start = y_diff / 2;



                double[] temp_src_data = image.DATA;
                double[] temp_dst_data = result.DATA;
                double[] medsize_buffer = new double[medsize];
                // Column-major scratch: each block column owns a run of medsize_y values, one per
                // used row, so three vertically adjacent results are three consecutive elements.
                double[] temp_Duplicated = new double[medsize_y * x_bin];


                // Vertical medians
                // 
                for (int j = 0; j < medsize_y; j++)
                {
                    int data_read_pos = (j + square_centered_y_start) * image.Width + +square_centered_x_start;
                    // Block columns are stored in reverse: block column i lands at
                    // (x_bin-1-i)*medsize_y + j.
                    int data_write_pos = (x_bin - 1)* medsize_y + j;

                    for (int i = 0; i < x_bin; ++i)
                    {
                        // Median of three horizontally adjacent source pixels; data_read_pos then
                        // steps three columns to the next block.
                        temp_Duplicated[data_write_pos] = Median(temp_src_data, data_read_pos, ref medsize_buffer);
                        data_write_pos -= medsize_y;
                        data_read_pos += medsize;
                    }
                }


                //Final horizontal medians
                for (int i = 0; i < x_bin; ++i)
                {
                    // Reading from (x_bin-i-1)*medsize_y undoes the reversed storage, so output
                    // column i comes from source block column i.
                    int data_read_pos = (x_bin - i - 1) * medsize_y;
                    int data_write_pos = i;
                    for (int j = 0; j < y_bin; ++j)
                    {

                        // Median of three row medians, which need not equal the nine-value median:
                        // rows (1,2,9), (3,4,5), (6,7,8) give 2, 4, 7 and a result of 4, while the
                        // full median is 5.
                        double median = Median(temp_Duplicated, data_read_pos, ref medsize_buffer);

                        temp_dst_data[data_write_pos] = median;
                        if (min > median) { min = median; }
                        if (max < median) { max = median; }

                        data_read_pos += medsize;
                        data_write_pos += x_bin;
                    }

                }

                result.m_header.CopyFrom(image.m_header);
                result.m_header.SetKey("NAXIS1", x_bin);
                result.m_header.SetKey("NAXIS2", y_bin);


                if (result.m_header.GetKey("DATAMIN", out FitsKey key)) { result.m_header.SetKey("DATAMIN", min); }
                if (result.m_header.GetKey("DATAMAX", out FitsKey key2)) { result.m_header.SetKey("DATAMAX", max); }



                result.BinningX = image.BinningX * medsize;
                result.BinningY = image.BinningY * medsize;

                result.m_header.SetKey("BIN1", result.BinningX);
                result.m_header.SetKey("BIN2", result.BinningY);
                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("CMOS telegraphic CMED error:" + ex.Message);
                return false;
            }


        }

        /// <summary>
        /// Copies buffer.Length consecutive values from index into buffer and returns their median;
        /// only the buffer is reordered.
        /// </summary>
        private static double Median(double[] data, int index, ref double[] buffer)
        {
            Array.Copy(data, index, buffer, 0, buffer.Length);
            return Median(buffer);
        }

        /// <summary>
        /// Partial bubble sort in place: each of the ceil(n/2) passes moves the largest remaining
        /// value to the end, fixing indices n-ceil(n/2) to n-1; for the odd lengths used here that
        /// includes the middle, e.g. n = 9 takes five passes, fixes 4..8 and returns data[4].
        /// </summary>
        private static double Median(double[] data)
        {
            int max_num_iterrations =(int) Math.Ceiling(data.Length / 2.0);
            int num_iterrations = max_num_iterrations;
            int num_sorted_yet = data.Length;
            double tmp;

            while (num_iterrations-- != 0)
            { 
                num_sorted_yet--;
                for (int i = 0; i < (num_sorted_yet); ++i)
                {
                    if (data[i] > data[i + 1])
                    {
                        tmp = data[i + 1];
                        data[i + 1] = data[i];
                        data[i] = tmp; 
                    }
                }
            }
            return data[max_num_iterrations - 1];
        }

        /// <summary>
        /// Gathers the square whose top-left element is data[index], one row at a time with stride
        /// data_width, into buffer in row-major order and returns its median; buffer must hold
        /// median_side_size squared values.
        /// </summary>
        private static double SquareMedian(double[] data, int index, int data_width, int median_side_size, ref double[] buffer)
        {
            for (int i = 0; i < median_side_size; ++i)
            {
                Array.Copy(data, index + i * data_width, buffer, i * median_side_size, median_side_size);
            }

            return Median(buffer);
        }



    }
}
