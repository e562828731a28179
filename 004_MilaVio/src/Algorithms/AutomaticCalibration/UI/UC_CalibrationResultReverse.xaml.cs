/*
 * Shows the outcome of an automatic wavelength calibration. SetSource stores an
 * AutoCalibrationResults, fills the coefficient, RMS and wavelength-range labels, then builds the
 * line list through UpdateUI. UpdateUI lists the identified line associations when the result has
 * any, and otherwise lists the raw detected pixel positions. Both radio-button handlers rebuild
 * the list and raise ShowDetectedLines so that a host can switch what it draws.
 */
using MilaVio.Algorithms.AutomaticCalibration.Process;
using MilaVio.Algorithms.AutomaticCalibration.Process.Identification;
using MilaVio.Algorithms.AutomaticCalibration.Results;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using static MathNet.Numerics.FindRoots;

namespace MilaVio.Algorithms.AutomaticCalibration.UI
{
	/// <summary>
	/// Logique d'interaction pour UC_CalibrationResultReverse.xaml
	/// </summary>
	public partial class UC_CalibrationResultReverse : UserControl
    {
        /// <summary>
        /// Raised with true when the detection view is chosen and with false for identification;
        /// subscribers decide what to draw.
        /// </summary>
        public event EventHandler<bool> ShowDetectedLines;


        /// <summary>
        /// Starts as an empty result so the control can exist before SetSource is called; SetSource
        /// replaces it.
        /// </summary>
        public AutoCalibrationResults Result { get; set; } = new AutoCalibrationResults();


        /// <summary>
        /// Row model for the list view. Values are formatted to strings up front, so the list shows
        /// them as they are. Every row built here has IsTriplet set to false.
        /// </summary>
        class UiIdentificationResult
        {
            public int Index { get; set; }
            public string Pixel { get; set; } = "";
            public string Wavelength { get; set; } = "";
            public string Theoretical { get; set; } = "";
            public string Gap { get; set; } = "";
            public bool IsTriplet { get; set; }
        }


        public UC_CalibrationResultReverse()
        {
            this.InitializeComponent();
        }

        public void SetSource(AutoCalibrationResults result)
        {
            Result = result;
            uc_coefficients.SetSource(Result.Coefficients);
            label_RMS.Content = Result.RMS.ToString("0.000");
            // The range labels take the value of AutomaticCalibrationProcess.polynome with the
            // fitted coefficients at the first pixel (1) and at the last (Spectrum.Length).
            label_minLambda.Content = AutomaticCalibrationProcess.polynome(1, Result.Coefficients).ToString("0.0#");
            label_maxLambda.Content = AutomaticCalibrationProcess.polynome(Result.Spectrum.Length, Result.Coefficients).ToString("0.0#");

            UpdateUI();
        }

        /// <summary>
        /// Clears and refills the list from Result on every call, so it has to run after Result is
        /// set and again whenever the checkbox filter should take effect.
        /// </summary>
        private void UpdateUI()
        {
            string format = "0.###";
            listview_linesIdentification.Items.Clear();

            // Value throws if the checkbox is in its indeterminate state.
            bool onlyAssociated = checkbox_show_only_associated.IsChecked.Value;

            int i = 1;
            // An empty association list falls back to listing the detected pixel positions alone.
            if (Result.Combination.Lines.Length != 0)
            {
                foreach (LineAssociationData line in Result.Combination.Lines)
                {
                    // When "only associated" is checked, only lines matched to a detected line
                    // (Distance no longer MaxValue) are added.
                    if (!onlyAssociated || line.Distance < Double.MaxValue)
                    {
                        UiIdentificationResult associatedLine = new UiIdentificationResult();
                        associatedLine.Index = i++;
                        associatedLine.Pixel = line.DetectedPixel.ToString("0.#");
                        // Gap is the theoretical wavelength minus the detected one; for example,
                        // 6562.80 minus 6562.52 shows as 0.28 under format 0.###.
                        associatedLine.Gap = (line.TheoreticalWavelength - line.DetectedWavelength).ToString(format);
                        associatedLine.IsTriplet = false;
                        associatedLine.Theoretical = line.TheoreticalWavelength.ToString(format);
                        associatedLine.Wavelength = line.DetectedWavelength.ToString("0.#");
                        listview_linesIdentification.Items.Add(associatedLine);
                    }
                }
            }
            else
            {
                

                    foreach (double pixel in Result.DetectedLines_pixel)
                    {
                        // Raw detections have no association, so with the only-associated filter
                        // on, no rows are added here and Index is not advanced.
                        if (!onlyAssociated)
                        {
                            UiIdentificationResult detectedPixelLine = new UiIdentificationResult();
                            detectedPixelLine.Index = i++;
                            detectedPixelLine.Pixel = pixel.ToString("#.###");
                            listview_linesIdentification.Items.Add(detectedPixelLine);
                        }
                    }
                

            }
        }

        private void radiobutton_detection_Click(object sender, RoutedEventArgs e)
        {
            UpdateUI();

            ShowDetectedLines?.Invoke(this, true);
        }

        private void radiobutton_Identification_Click(object sender, RoutedEventArgs e)
        {
            UpdateUI();

            ShowDetectedLines?.Invoke(this, false);
        }

        private void button_show_algoritm_detail_Click(object sender, RoutedEventArgs e)
        {


        }
    }
}
