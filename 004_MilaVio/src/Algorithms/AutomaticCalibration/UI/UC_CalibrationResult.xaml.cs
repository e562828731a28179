/*
 * Shows the outcome of an automatic calibration: SetSource stores an AutoCalibrationResults, fills
 * the coefficient view, the RMS label and the wavelength range labels, then builds the line list.
 * UpdateUI rebuilds that list from the detected pixel positions, pairing each with an identified
 * line when one sits at the same pixel. The radio buttons rebuild the list and raise
 * ShowDetectedLines so the host can switch between showing detected and identified lines.
 */
using System;
using System.Windows.Controls;
using MilaVio.Algorithms.AutomaticCalibration.Results;
using MilaVio.Algorithms.AutomaticCalibration.Process.Identification;
using MilaVio.Algorithms.AutomaticCalibration.Process;

namespace MilaVio.Algorithms.AutomaticCalibration.UI {
    /// <summary>
    /// Interaction logic for UC_CalibrationResult.xaml
    /// </summary>
    public partial class UC_CalibrationResult : UserControl {
        /// <summary>
        /// Row bound to the identification list view; text fields start empty so unmatched detected
        /// lines show blank wavelength columns.
        /// </summary>
        private class UiIdentificationResult {
            public int Index {
                get;
                set;
            }

            public string Pixel {
                get;
                set;
            } = "";

            public string Wavelength {
                get;
                set;
            } = "";

            public string Theoretical {
                get;
                set;
            } = "";
            public string Gap {
                get;
                set;
            } = "";

            public bool IsTriplet {
                get;
                set;
            }
        }
        /// <summary>
        /// Starts as an empty result so UpdateUI can run before SetSource is called.
        /// </summary>
        public AutoCalibrationResults Result {
            get;
            set;
        } = new AutoCalibrationResults();


        /// <summary>
        /// Argument is true when the detection view is chosen and false for the identification
        /// view.
        /// </summary>
        public event EventHandler<bool> ShowDetectedLines;

        public UC_CalibrationResult() {
            this.InitializeComponent();
        }
        public void SetSource(AutoCalibrationResults result) {
            this.Result = result;
            uc_coefficients.SetSource(this.Result.Coefficients);
            label_RMS.Content = this.Result.RMS.ToString("0.000");
            // Range labels evaluate the calibration polynomial at pixel 1 and at pixel
            // Spectrum.Length, the first and last pixels of the spectrum.
            label_minLambda.Content = AutomaticCalibrationProcess.polynome(1, this.Result.Coefficients).ToString("0.0#");
            label_maxLambda.Content = AutomaticCalibrationProcess.polynome(this.Result.Spectrum.Length, this.Result.Coefficients).ToString("0.0#");
            UpdateUI();
        }
        private void UpdateUI() {
            string wv_fmt = "0.###";
            // The list is cleared first, so with no identified lines it ends up empty even when
            // lines were detected.
            this.listview_linesIdentification.Items.Clear();
            bool show_only_detected = checkbox_show_only_associated.IsChecked.Value;
            if(this.Result.Combination.Lines.Length > 0) {
                // j counts only the rows actually added, so numbering stays 1, 2, 3 without gaps
                // when unmatched lines are filtered out.
                int j = 1; // it is for display only ...
                foreach(double line in this.Result.DetectedLines_pixel) {
                    int assoc = -1;
                    for(int i = 0; i < this.Result.Combination.Lines.Length; i++) {
                        // Pixels are matched within 0.01 and the first match wins; e.g. a detected
                        // 512.004 matches a line whose DetectedPixel is 512.0, since the
                        // difference 0.004 is under 0.01.
                        if(Math.Abs(line - this.Result.Combination.Lines[i].DetectedPixel) < 0.01) {
                            assoc = i;
                            break;
                        }
                    }
                    if(show_only_detected == false || assoc >= 0) {
                        UiIdentificationResult item = new UiIdentificationResult {
                            Index = j++,
                            Pixel = line.ToString("0.#")
                        };
                        if(assoc >= 0) {
                            LineAssociationData lidata = this.Result.Combination.Lines[assoc];
                            // Gap is theoretical minus detected wavelength, e.g. 546.074 - 546.1
                            // gives "-0.026".
                            item.Gap = (lidata.TheoreticalWavelength - lidata.DetectedWavelength).ToString(wv_fmt);
                            item.IsTriplet = false;
                            item.Theoretical = lidata.TheoreticalWavelength.ToString(wv_fmt);
                            item.Wavelength = lidata.DetectedWavelength.ToString("0.#");
                        }
                        this.listview_linesIdentification.Items.Add(item);
                    }
                }
            }
        }
        /// <summary>
        /// The list is rebuilt before the event is raised, so any handler sees it already
        /// refreshed.
        /// </summary>
        private void radiobutton_detection_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.UpdateUI();
            if(this.ShowDetectedLines != null) {
                this.ShowDetectedLines(this, true);
            }
        }

        private void radiobutton_Identification_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.UpdateUI();
            if(this.ShowDetectedLines != null) {
                this.ShowDetectedLines(this, false);
            }
        }

        private void button_show_algoritm_detail_Click(object sender, System.Windows.RoutedEventArgs e) {
        }
    }
}
