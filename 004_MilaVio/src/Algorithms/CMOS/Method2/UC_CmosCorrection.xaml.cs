/*
 * Flags candidate hot pixels with two optional tests. The click handler reads the kernel size and
 * options, gets per-pixel statistics and sigmas from ImageSigmaResults.ComputeSigmas, and takes
 * the median sigma. Test B keeps pixels whose ADU is above the local mean plus b times the median
 * sigma. Test C keeps pixels whose ADU is above the brightest neighbour plus c times their own
 * sigma. Results feed the list, the count label and the overlay tool, whose DisplayPixel event
 * selects and scrolls to the matching row.
 */
using MilaVio.Common.Log;
using MilaVio.Img;
using MilaVio.Img.WorkingTools;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Algorithms.CMOS.Method2
{
    /// <summary>
    /// Description du composant d&#233;fini.
    /// </summary>
    public partial class UC_CmosCorrection : UserControl
    {
        RallazoImageAcq ImageSource { get; set; } = new RallazoImageAcq();
        UCWT_CmosCorrections2 uc_show_pixels = new UCWT_CmosCorrections2();
        List<PixelSigmaResult> m_result_pixels = new List<PixelSigmaResult>();
        public UC_CmosCorrection()
        {
            this.InitializeComponent();
            uc_image.AddTools(uc_show_pixels, false, false, true);
            // DisplayPixel events from the overlay are routed to OnDisplayPixel, which selects the
            // matching row.
            uc_show_pixels.DisplayPixel += OnDisplayPixel;
        }

        public void SetImage(RallazoImageAcq image)
        {
            ImageSource = image;
            uc_image.SetCurrentImage(image);
        }


        private void button_noise_sigma_2_Click(object sender, RoutedEventArgs e)
        {
            var begin = DateTime.Now;
            RallazoLogger.LogInfo("CMOS detection algorithm start...");
            int kernelSize = int.Parse((combobox_kernelsize.SelectedItem as ComboBoxItem).DataContext.ToString());
            bool b_option = (bool)checkbox_b_AduVsSmedian.IsChecked;
            bool c_option = (bool)checkbox_c_AduVsMaxOtherSigma.IsChecked;
            int b_multiplier;
            // TryParse leaves the multiplier at 0 on unreadable text, so test B reduces to ADU
            // above the mean and test C to ADU above the neighbour maximum.
            int.TryParse(textbox_b_multiplier.Text, out b_multiplier);
            int c_multiplier;
            int.TryParse(textbox_c_nb_sigma.Text, out c_multiplier);
            double[] sigmas;
            PixelSigmaResult[] pixels = ImageSigmaResults.ComputeSigmas(ImageSource.DATA, ImageSource.Width, kernelSize, out sigmas);
            var sigmaAdded = DateTime.Now;
            RallazoLogger.LogInfo("CMOS detection algorithm Sigmas computed=" + (sigmaAdded - begin).TotalMilliseconds.ToString());
            System.Array.Sort(sigmas);

            // The upper-middle element of the sorted sigmas serves as the image-wide noise
            // estimate.
            double sigma_median = sigmas[sigmas.Length / 2];
            var sigmaSorted = DateTime.Now;
            RallazoLogger.LogInfo("CMOS detection algorithm Sigmas sorted=" + (sigmaSorted - sigmaAdded).TotalMilliseconds.ToString());


            List<int> hotPixels_indexes = new List<int>();
            m_result_pixels = new List<PixelSigmaResult>();
            int non_zero = 0;
            int bCount = 0;
            int cCount = 0;

            for (int i = 0; i < ImageSource.DATA.Length; i++)
            {
                PixelSigmaResult pixel = pixels[i];
                // Pixels with zero sigma are skipped before either test.
                if (pixel.Sigma == 0)
                    continue;
                non_zero++;

                // With B off, every pixel goes on to C; with both tests off, every pixel with
                // non-zero sigma is kept.
                bool pixel_ok = !b_option;

                if (b_option)
                {
                    bCount++;
                    // Example: mean 100, median sigma 5 and multiplier 3 give a threshold of 115,
                    // so ADU 120 passes and ADU 115 does not.
                    double sigma_adu_threshold = b_multiplier * sigma_median;
                    pixel.SMED_THRESHOLD_PLUS_MEAN = pixel.Mean + sigma_adu_threshold;

                    pixel_ok = pixel.SMED_THRESHOLD_PLUS_MEAN - pixel.ADU < 0;
                }

                if (pixel_ok)
                {


                    if (!c_option)
                    {
                        hotPixels_indexes.Add(i);
                        m_result_pixels.Add(pixel);
                    }
                    else
                    {
                        cCount++;
                        // An index of -1 means no neighbour maximum was found; such pixels are
                        // dropped when C is on.
                        if (pixel.KernelMaxAduIndex_CenterExcluded != -1)
                        {
                            int aduKernelMax = ImageSource.DATA[pixel.KernelMaxAduIndex_CenterExcluded];
                            // Example: brightest neighbour 200, sigma 4 and c 2 give 208, so ADU
                            // 209 is kept.
                            pixel.C_MAX_PIXEL_SIGMA_THRESHOLD = aduKernelMax + c_multiplier * pixel.Sigma;
                            if (pixel.ADU > pixel.C_MAX_PIXEL_SIGMA_THRESHOLD)
                            {
                                hotPixels_indexes.Add(i);
                                m_result_pixels.Add(pixel);
                            }
                        }
                    }
                }
            }
            var after = DateTime.Now;

            RallazoLogger.LogInfo("CMOS detection algorithm B&C=" + (after - sigmaSorted).TotalMilliseconds.ToString());
            RallazoLogger.LogInfo("CMOS detection algorithm Total time=" + (after - begin).TotalMilliseconds.ToString());

            listview_results_algo_2.Items.Clear();
            // At most 500 rows are listed, while the label shows the full count and the overlay
            // receives every result.
            for (uint i = 0; i < Math.Min(m_result_pixels.Count, 500); i++)
            {
                listview_results_algo_2.Items.Add(m_result_pixels[(int)i]);
            }

            label_nb_result.Content = m_result_pixels.Count;

            uc_show_pixels.SetDataContext(m_result_pixels);
        }

        /// <summary>
        /// Finds the first row with the same X and Y, selects it and scrolls to it.
        /// </summary>
        void OnDisplayPixel(object sender, PixelSigmaResult pixel)
        {
            for (int i = 0; i < listview_results_algo_2.Items.Count; i++)
            {
                if (listview_results_algo_2.Items[i] is PixelSigmaResult pix
                && pix.X == pixel.X && pix.Y == pixel.Y)
                {
                    listview_results_algo_2.SelectedIndex = i;

                    // Reads the private _itemsHost field of ItemsControl by reflection to reach
                    // the list's VirtualizingStackPanel; the cast throws if the host is another
                    // panel type.
                    VirtualizingStackPanel vsp = (VirtualizingStackPanel)typeof(ItemsControl).InvokeMember("_itemsHost",
          System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.NonPublic, null, listview_results_algo_2, null);
                    // The offset is proportional to the row's position: row 50 of 500 with a
                    // scrollable height of 1000 gives 100.
                    double vertPosition = vsp.ScrollOwner.ScrollableHeight * i / listview_results_algo_2.Items.Count;
                    vsp.SetVerticalOffset(vertPosition);

                    return;
                }
            }

        }

    }
}
