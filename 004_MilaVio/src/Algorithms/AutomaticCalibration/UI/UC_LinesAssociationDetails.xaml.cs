/*
 * Shows the internals of an automatic calibration run: the detected lines, the master triplet
 * wavelengths, and the candidate combinations with their total residual and fit RMS. SetSource
 * fills all of these from an AutoCalibrationResults object. It also reads the static
 * AutomaticCalibrationProcess.RequestedCombination to show a requested triplet at the head of the
 * combination list. Selecting a combination and pressing the coarse or fine button opens a
 * UC_LinesAssociationCombination window that shares the same results object.
 */
using System.Windows;
using System.Windows.Controls;

using MilaVio.Algorithms.AutomaticCalibration.Process;
using MilaVio.Algorithms.AutomaticCalibration.Process.Detection;
using MilaVio.Algorithms.AutomaticCalibration.Process.Identification;
using MilaVio.Algorithms.AutomaticCalibration.Results;

namespace MilaVio.Algorithms.AutomaticCalibration.UI
{
    /// <summary>
    /// Logique d'interaction pour UC_LinesAssociationDetails.xaml
    /// </summary>
    public partial class UC_LinesAssociationDetails : UserControl
    {
        /// <summary>
        /// Kept after SetSource for the fine-view check and for the requested combination's RMS
        /// lookup.
        /// </summary>
        private AutoCalibrationResults m_calibration_results = new AutoCalibrationResults();
        public UC_LinesAssociationDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Row model for the combination list. SourceCombination is a plain field that links the
        /// row back to its combination for the coarse and fine buttons. The two creation sites use
        /// different fallbacks when no fit exists: an RMS of -1 for the requested combination and 0
        /// for the others.
        /// </summary>
        private class UICombinationTripletOverview
        {
            public LinesCombinationData SourceCombination;
            
            public double Triplet1 { get; set; }
            public double Triplet2 { get; set; }
            public double Triplet3 { get; set; }
            public double ResiduTotal { get; set; } = double.NaN;
            public double RMS { get; set; } = double.NaN;
        }



        public void SetSource(AutoCalibrationResults data)
        {
            m_calibration_results = data;
            // Only the detection list is cleared here.
            listview_linesDetection.Items.Clear();
            
            // Prefers the detailed line records. Otherwise it builds DetectedLine objects that
            // carry only a Barycenter taken from the pixel positions. When both sources are empty,
            // the list stays empty.
            if (data.DetectedLines_Details.Count > 0)
            {
                foreach (DetectedLine line in data.DetectedLines_Details)
                {
                    listview_linesDetection.Items.Add(line);
                }
            }
            else if (data.DetectedLines_pixel.Length > 0)
            {
                foreach (double line in data.DetectedLines_pixel)
                {
                    listview_linesDetection.Items.Add(new DetectedLine() { Barycenter = line });
                }
            }

            if (data.Combinations.Length > 0) {
                // Reads the first three entries of Combination.TripletMaitreLambda. The "#.#"
                // format keeps at most one decimal, so 6562.81 shows as "6562.8".
                label_tripletmaitre1.Content = data.Combination.TripletMaitreLambda[0].ToString("#.#");
                label_tripletmaitre2.Content = data.Combination.TripletMaitreLambda[1].ToString("#.#");
                label_tripletmaitre3.Content = data.Combination.TripletMaitreLambda[2].ToString("#.#");
            }



            // RequestedCombination is static state shared with the calibration process. The
            // requested pixels are shown only when it is enabled.
            if (AutomaticCalibrationProcess.RequestedCombination.Enabled)
            {
                textbox_triplet_request_t1.Text = AutomaticCalibrationProcess.RequestedCombination.Triplet_Pixel1.ToString();
                textbox_triplet_request_t2.Text = AutomaticCalibrationProcess.RequestedCombination.Triplet_Pixel2.ToString();
                textbox_triplet_request_t3.Text = AutomaticCalibrationProcess.RequestedCombination.Triplet_Pixel3.ToString();

                // The found/not-found status is written as the literal strings "false" and "true",
                // not localized text.
                if (AutomaticCalibrationProcess.RequestedCombination.RequestedCombination == null) {
                    label_requested_triplet_found.Content = "false";
                }
                else
                {
                    label_requested_triplet_found.Content = "true";

                    double rms = -1;
                    if (m_calibration_results.AllCombinationResult.ContainsKey(AutomaticCalibrationProcess.RequestedCombination.RequestedCombination))
                    {
                        rms = m_calibration_results.AllCombinationResult[AutomaticCalibrationProcess.RequestedCombination.RequestedCombination].RMS;
                    }
                    // The requested combination is added before the loop, so it heads the list.
                    UICombinationTripletOverview overview = new UICombinationTripletOverview()
                    {
                        Triplet1 = AutomaticCalibrationProcess.RequestedCombination.RequestedCombination.TripletPix[0],
                        Triplet2 = AutomaticCalibrationProcess.RequestedCombination.RequestedCombination.TripletPix[1],
                        Triplet3 = AutomaticCalibrationProcess.RequestedCombination.RequestedCombination.TripletPix[2],
                        ResiduTotal = AutomaticCalibrationProcess.RequestedCombination.RequestedCombination.residu_total,
                        RMS = rms,
                        SourceCombination = AutomaticCalibrationProcess.RequestedCombination.RequestedCombination,
                    };

                    listview_combinaison.Items.Add(overview);
                }
            }

            foreach (LinesCombinationData combination in data.Combinations)
            {
                // Null entries in Combinations are skipped.
                if (combination == null) continue;

                double rms = 0;
                if (data.AllCombinationResult.ContainsKey(combination))
                {
                    rms = data.AllCombinationResult[combination].RMS;
                }

                UICombinationTripletOverview overview = new UICombinationTripletOverview()
                {
                    Triplet1 = combination.TripletPix[0],
                    Triplet2 = combination.TripletPix[1],
                    Triplet3 = combination.TripletPix[2],
                    ResiduTotal = combination.residu_total,
                    RMS = rms,
                    SourceCombination = combination,
                };

                listview_combinaison.Items.Add(overview);
            }
        }

        private void button_show_lines_coarse_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem is null, or of another type, when no combination row is selected. Both
            // cases return early.
            UICombinationTripletOverview? overview = listview_combinaison.SelectedItem as UICombinationTripletOverview;

            if (overview == null) return;

            // The coarse view reads only the combination's own associations and needs no fit
            // entry.
            UC_LinesAssociationCombination control = new UC_LinesAssociationCombination(m_calibration_results);
            control.SetSource_Coarse(overview.SourceCombination);
            Window w = new Window() { Content = control, SizeToContent = SizeToContent.WidthAndHeight };
            w.Show();
        }

        private void button_show_lines_fine_Click(object sender, RoutedEventArgs e)
        {

            UICombinationTripletOverview? overview = listview_combinaison.SelectedItem as UICombinationTripletOverview;

            if (overview == null) return;

            // SetSource_Fine needs the selected combination's entry in AllCombinationResult;
            // without one, nothing opens.
            if (!m_calibration_results.AllCombinationResult.ContainsKey(overview.SourceCombination)) return;

            UC_LinesAssociationCombination control = new UC_LinesAssociationCombination(m_calibration_results);
            control.SetSource_Fine(overview.SourceCombination);
            Window w = new Window() { Content = control, SizeToContent = SizeToContent.WidthAndHeight };
            w.Show();
        }

        private void button_set_triplet_request_Click(object sender, RoutedEventArgs e)
        {
            // Each textbox must parse as an int. The first one that fails ends the handler.
            if (!int.TryParse(textbox_triplet_request_t1.Text, out int pix1))
            {
                return;
            }

            if (!int.TryParse(textbox_triplet_request_t2.Text, out int pix2))
            {
                return;
            }

            if (!int.TryParse(textbox_triplet_request_t3.Text, out int pix3))
            {
                return;
            }
        }

        private void listview_lines_detection_header_intensity_Click(object sender, RoutedEventArgs e)
        {

        }

        private void listview_lines_detection_header_pixel_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
