/*
 * Shows the internals of an automatic calibration run: the detected lines from the results passed
 * in, the master triplet wavelengths, and one row per candidate combination with its triplet
 * pixels, total residual and RMS. Apart from the line list, everything is read from the shared
 * CalibX_auto state rather than from the argument. Each row keeps its source combination, so the
 * row's buttons can open a separate window listing that combination's lines. The user can also
 * type three pixel values and store them as a requested triplet in CalibX_auto.
 */
using MilaVio.Observation.Process.Results;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Observation.Process.Step.CalibX
{
    /// <summary>
    /// Logique d'interaction pour UC_CalibrationAlgorithmDetails.xaml
    /// </summary>
    public partial class UC_CalibrationAlgorithmDetails : UserControl
    {
        ProcessStepResults_CalibrationX_SingleOrder m_data = new ProcessStepResults_CalibrationX_SingleOrder();

        /// <summary>
        /// Row model for listview_combinaison; ResiduTotal and RMS start as NaN, but SetSource
        /// always sets both.
        /// </summary>
        class UICombinationTripletOverview
        {
            public double Triplet1 { get; set; }
            public double Triplet2 { get; set; }
            public double Triplet3 { get; set; }
            public double ResiduTotal { get; set; } = double.NaN;
            public double RMS { get; set; } = double.NaN;
            public CalibX_LinesCombination SourceCombination;
        }

        public UC_CalibrationAlgorithmDetails()
        {
            InitializeComponent();
        }

        public void SetSource(CalibX_AutoResults data)
        {
            // Both lists are cleared before filling, so calling SetSource again replaces the rows
            // rather than appending.
            listview_linesDetection.Items.Clear();

            foreach (var element in data.lst_lines)
            {
                listview_linesDetection.Items.Add(element);
            }

            if (CalibX_auto.Combinations.Length != 0)
            {
                // Only the first combination's triplet is shown; "#.#" rounds to one decimal with
                // no forced digits, so 656.28 gives "656.3" and 0.3 gives ".3".
                label_tripletmaitre1.Content = CalibX_auto.Combinations[0].TripletMaitreLambda[0].ToString("#.#");
                label_tripletmaitre2.Content = CalibX_auto.Combinations[0].TripletMaitreLambda[1].ToString("#.#");
                label_tripletmaitre3.Content = CalibX_auto.Combinations[0].TripletMaitreLambda[2].ToString("#.#");
            }

            listview_combinaison.Items.Clear();
            // The textboxes are filled only when a request is enabled; otherwise they keep
            // whatever text they had.
            if (CalibX_auto.RequestedCombination.Enabled)
            {
                textbox_triplet_request_t1.Text = CalibX_auto.RequestedCombination.Triplet_Pixel1.ToString();
                textbox_triplet_request_t2.Text = CalibX_auto.RequestedCombination.Triplet_Pixel2.ToString();
                textbox_triplet_request_t3.Text = CalibX_auto.RequestedCombination.Triplet_Pixel3.ToString();

                if (CalibX_auto.RequestedCombination.RequestedCombination == null)
                {
                    label_requested_triplet_found.Content = "false";

                }
                else
                {
                    label_requested_triplet_found.Content = "true";
                    // -1 marks a requested combination with no stored fit result, while the rows
                    // below use 0 for the same case.
                    double rms = -1;
                    if (CalibX_auto.AllCombinationResult.ContainsKey(CalibX_auto.RequestedCombination.RequestedCombination))
                    {
                        rms = CalibX_auto.AllCombinationResult[CalibX_auto.RequestedCombination.RequestedCombination].RMS;
                    }

                    // The requested combination, when found, is added first so it heads the list.
                    var combination_overview = new UICombinationTripletOverview()
                    {
                        Triplet1 = CalibX_auto.RequestedCombination.RequestedCombination.TripletPix[0],
                        Triplet2 = CalibX_auto.RequestedCombination.RequestedCombination.TripletPix[1],
                        Triplet3 = CalibX_auto.RequestedCombination.RequestedCombination.TripletPix[2],
                        ResiduTotal = CalibX_auto.RequestedCombination.RequestedCombination.residu_total,
                        RMS = rms,
                        SourceCombination = CalibX_auto.RequestedCombination.RequestedCombination,
                    };
                    listview_combinaison.Items.Add(combination_overview);
                }
            }

            foreach (var combination in CalibX_auto.Combinations)
            {
                // Null entries in Combinations are skipped rather than shown.
                if (combination != null)
                {
                    double rms = 0;

                    if (CalibX_auto.AllCombinationResult.ContainsKey(combination))
                    {
                        rms = CalibX_auto.AllCombinationResult[combination].RMS;
                    }

                    var combination_overview = new UICombinationTripletOverview()
                    {
                        Triplet1 = combination.TripletPix[0],
                        Triplet2 = combination.TripletPix[1],
                        Triplet3 = combination.TripletPix[2],
                        ResiduTotal = combination.residu_total,
                        RMS = rms,
                        SourceCombination = combination,
                    };
                    listview_combinaison.Items.Add(combination_overview);
                }
            }
        }

        private void button_show_lines_coarse_Click(object sender, RoutedEventArgs e)
        {
            // The Lines button sits inside the row template and reads its DataContext, so it acts on
            // the row that was clicked.
            var combination_overview = (sender as FrameworkElement)?.DataContext as UICombinationTripletOverview;
            if (combination_overview == null)
            {
                return;
            }

            UC_CalibrationAlgorithmCombination control = new UC_CalibrationAlgorithmCombination();
            control.SetSource_Coarse(combination_overview.SourceCombination);

            // Show is non-modal and each click makes a new window, so several can be open at once.
            Window window = new Window()
            {
                Content = control,
                SizeToContent = SizeToContent.WidthAndHeight,
            };

            window.Show();
        }
        /// <summary>
        /// Same as the coarse button, but it lists the lines used by the stored fit; with no result
        /// for the combination, the window opens empty.
        /// </summary>
        private void button_show_lines_fine_Click(object sender, RoutedEventArgs e)
        {
            var combination_overview = (sender as FrameworkElement)?.DataContext as UICombinationTripletOverview;
            if (combination_overview == null)
            {
                return;
            }

            UC_CalibrationAlgorithmCombination control = new UC_CalibrationAlgorithmCombination();
            control.SetSource_Fine(combination_overview.SourceCombination);

            Window window = new Window()
            {
                Content = control,
                SizeToContent = SizeToContent.WidthAndHeight,
            };

            window.Show();
        }
        private void button_set_triplet_request_Click(object sender, RoutedEventArgs e)
        {
            // All three values are parsed before anything is written, so one bad entry leaves the
            // stored request unchanged.
            int triplet1, triplet2, triplet3;

            if (!Int32.TryParse(textbox_triplet_request_t1.Text, out triplet1))
            {
                return;
            }
            if (!Int32.TryParse(textbox_triplet_request_t2.Text, out triplet2))
            {
                return;
            }
            if (!Int32.TryParse(textbox_triplet_request_t3.Text, out triplet3))
            {
                return;
            }

            // Only the shared request is updated here; the list and the found label change on the
            // next SetSource call.
            CalibX_auto.RequestedCombination.Enabled = true;
            CalibX_auto.RequestedCombination.Triplet_Pixel1 = triplet1;
            CalibX_auto.RequestedCombination.Triplet_Pixel2 = triplet2;
            CalibX_auto.RequestedCombination.Triplet_Pixel3 = triplet3;
        }

        private void listview_lines_detection_header_intensity_Click(object sender, RoutedEventArgs e)
        {

        }

        private void listview_lines_detection_header_pixel_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
