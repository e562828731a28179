/*
 * Displays the outcome of one automatic calibration pass: the polynomial coefficients, the
 * line-height threshold, the theoretical wavelength list, and the detected lines with their fitted
 * and theoretical wavelengths. SetSource stores the result, passes the coefficients to the child
 * coefficient control, and calls UpdateUI, which rebuilds both list views from Result. The radio
 * buttons and the checkbox rebuild the lists. They and the tab control then raise
 * ShowDetectedLines with a flag for the host. The other buttons open a details window on the same
 * Result, copy the theoretical wavelengths to the clipboard, or open the polynomial library dialog
 * with the coefficients shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text;

using MilaVio.Resources.Localization;
using MilaVio.Algorithms.AutomaticCalibration.Results;
using MilaVio.Spectrum.Calibration;

namespace MilaVio.Algorithms.AutomaticCalibration.UI
{
    /// <summary>
    /// Logique d'interaction pour UC_CalibrationResult_Pass.xaml
    /// </summary>
    public partial class UC_CalibrationResult_Pass : UserControl
    {

        /// <summary>
        /// Raised with true by the detection radio button and the checkbox, and with false by the
        /// association radio button. On a tab change it is raised with true only when tab index 1
        /// is selected and the checkbox is ticked.
        /// </summary>
        public event EventHandler<bool>? ShowDetectedLines;


        /// <summary>
        /// Row model for both list views. Theoretical rows set only Index and Wavelength. Detected
        /// rows set Index and Pixel, and set the other strings only when the line is associated.
        /// Values are preformatted strings, so an empty string shows as a blank cell.
        /// </summary>
        private class UiIdentificationResult
        {
            public int Index { get; set; }
            public bool IsTriplet { get; set; }

            public string Pixel { get; set; } = "";
            public string Wavelength { get; set; } = "";
            public string Theoretical { get; set; } = "";
            public string Gap { get; set; } = "";
        }



        /// <summary>
        /// Starts as a new instance rather than null. SetSource replaces it.
        /// </summary>
        public AutoCalibrationPassResults Result { get; set; } = new AutoCalibrationPassResults();
        public UC_CalibrationResult_Pass()
        {
            InitializeComponent();
            // The named elements only exist after InitializeComponent, so the strings must be
            // loaded after it.
            LoadStrings();
        }

        private void LoadStrings()
        {
            label_lines_height_threshold_label.Content = RallazoStrings.LineHeightThreshold;
            label_show_lines_association.Content = RallazoStrings.ShowLinesAssociation;
            button_show_algoritm_detail.Content = RallazoStrings.ShowFullBoard;

            tabitem_theoretical_lines.Header = RallazoStrings.UC_CalibX_eShel_Advance_TheoricalLambda;
            tabitem_detected_lines.Header = RallazoStrings.UcCalibXeShelTool_Detected;
            listview_lines_detection_col_index.Header = RallazoStrings.UC_CalibX_eShel_Advance_Index;
            listview_lines_identification_Pixel.Header = RallazoStrings.UC_ToolCalibX_labelPixel;
            listview_lines_identification_Lambda.Header = RallazoStrings.UCWT_eShel_Lambda;
            listview_lines_identification_Theoretical.Header = RallazoStrings.Theoretical;
            listview_lines_identification_gap.Header = RallazoStrings.Gap;

            listview_theoretical_lines_number.Header = RallazoStrings.Number;
            listview_theoretical_lines_wavelength.Header = RallazoStrings.RallazoProcessStep_Wavelength;

            listview_theoretical_copy.Header = RallazoStrings.Menu_Copy;

            button_save_polynomial.Content = RallazoStrings.UC_ToolCalibX_buttonSavePolynomial;
        }

        public void SetSource(AutoCalibrationPassResults result)
        {
            // Result must be assigned before UpdateUI, which reads only Result and not the
            // parameter.
            Result = result;


            uc_coefficients.SetSource(Result.Coefficients);
            // The ".##" format keeps at most two decimals and omits the leading zero, so 0.25
            // shows as ".25".
            label_lines_height_threshold.Content = result.LinesDetectionThreshold.ToString(".##");

            UpdateUI();
        }

        private void UpdateUI()
        {
            // Shows up to four decimals without trailing zeros, so 1.23456 becomes "1.2346" and
            // 6562.8 stays "6562.8".
            string decimalFormat = "0.####";

            listview_linesIdentification.Items.Clear();
            listview_theoretical_lines.Items.Clear();

            bool showOnlyAssociated = checkbox_show_association.IsChecked.Value;
            // Numbering is one-based. For detected lines it counts only the rows actually added,
            // so it stays contiguous when rows are filtered out.
            int index = 1;
            foreach (double wavelength in Result.TheoreticalLines)
            {
                listview_theoretical_lines.Items.Add(new UiIdentificationResult() { Index = index++, Wavelength = wavelength.ToString(decimalFormat) });
            }

            index = 1;
            foreach (double detectedpixel in Result.DetectedLines_pixel)
            {
                // Searches the fit's used-line pixels linearly for detectedpixel + 1 (those pixels
                // are one-based), using exact double equality. The first match wins, and -1 means
                // the line is not associated. For example, a detected pixel of 411.0 matches an
                // entry of 412.0.
                int indexInAssociatedLines = -1;
                for (int i = 0; i < Result.RaiesDetExploiteesPix.Length; i++)
                {
                    if (Result.RaiesDetExploiteesPix[i] == (detectedpixel + 1))
                    {
                        indexInAssociatedLines = i;
                        break;
                    }
                }

                // Unfiltered mode keeps every detected line. Filtered mode keeps only associated
                // ones.
                if (!showOnlyAssociated || indexInAssociatedLines > -1)
                {
                    UiIdentificationResult result = new UiIdentificationResult()
                    {
                        Index = index++,
                        Pixel = detectedpixel.ToString("0.#"),
                    };

                    if (indexInAssociatedLines > -1)
                    {
                        // RaiesDetExploiteesLam and Deltas are indexed in parallel with
                        // RaiesDetExploiteesPix. The theoretical value is the fitted wavelength
                        // plus its delta, so 6562.7 with a delta of 0.1 gives 6562.8.
                        double theoWl = Result.RaiesDetExploiteesLam[indexInAssociatedLines] + Result.Deltas[indexInAssociatedLines];
                        result.Gap = Result.Deltas[indexInAssociatedLines].ToString(decimalFormat);
                        result.IsTriplet = false;
                        result.Theoretical = theoWl.ToString(decimalFormat);
                        // The fitted wavelength is shown with one decimal, while Gap and
                        // Theoretical use up to four.
                        result.Wavelength = Result.RaiesDetExploiteesLam[indexInAssociatedLines].ToString("0.#");
                    }

                    listview_linesIdentification.Items.Add(result);
                }
            }
        }


        private void Radiobutton_detection_Click(object sender, RoutedEventArgs e)
        {
            UpdateUI();
            // Rebuilds the lists before notifying, so the host reacts to the refreshed view.
            ShowDetectedLines?.Invoke(this, true);
        }


        private void Radiobutton_Association_Click(object sender, RoutedEventArgs e)
        {
            UpdateUI();
            ShowDetectedLines?.Invoke(this, false);
        }

        private void button_show_algoritm_detail_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new modeless window on the current Result.
            UC_LinesAssociationDetails control = new UC_LinesAssociationDetails();
            Window w = new Window() { Content = control, SizeToContent = SizeToContent.WidthAndHeight };
            control.SetSource(Result);
            w.Show();
        }

        private void tabcontrol_lines_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when no tab is selected.
            if (tabcontrol_lines.SelectedIndex < 0) return;


            bool showOnlyAssociated = false;
            if (tabcontrol_lines.SelectedIndex == 1)
            {
                if (checkbox_show_association.IsChecked.Value)
                {
                    showOnlyAssociated = true;
                }
            }

            ShowDetectedLines?.Invoke(this, showOnlyAssociated);

        }

        private void Checkbox_show_only_associated_Click(object sender, RoutedEventArgs e)
        {
            UpdateUI();
            ShowDetectedLines?.Invoke(this, true);
        }

        private void listview_theoretical_copy_Click(object sender, RoutedEventArgs e)
        {
            var builder = new StringBuilder();

            string decimalFormat = "0.####";

            foreach (double wavelength in Result.TheoreticalLines)
            {
                // Each value is followed by "\n", including the last one.
                builder.Append(wavelength.ToString(decimalFormat) + "\n");
            }

            Clipboard.SetText(builder.ToString());
        }

        private void button_save_polynomial_Click(object sender, RoutedEventArgs e)
        {
            Window_PolynomialCalibrationLibrary window = new Window_PolynomialCalibrationLibrary();
            // Takes the coefficients from the child control rather than from Result. ShowDialog
            // blocks until the library window closes.
            window.SetNewPolynomial(uc_coefficients.Coefficients, -1, "");
            window.ShowDialog();
        }
        
    }
}
