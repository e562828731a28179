/*
 * Summarises one calibration pass. The constructor loads the localized captions, and SetSource
 * stores the pass result and writes its RMS and the wavelength range derived from the
 * coefficients.
 */
using MilaVio.Algorithms.AutomaticCalibration.Results;
using MilaVio.Resources.Localization;
using System.Windows.Controls;
using MilaVio.Algorithms.AutomaticCalibration.Process;
namespace MilaVio.Algorithms.AutomaticCalibration.UI
{
    /// <summary>
    /// Logique d'interaction pour UC_CalibrationResult_PassOverview.xaml
    /// </summary>
    public partial class UC_CalibrationResult_PassOverview : UserControl
    {
        public AutoCalibrationPassResults Result { get; set; } = new AutoCalibrationPassResults();
        public UC_CalibrationResult_PassOverview()
        {
            this.InitializeComponent();
            LoadStrings();
        }

        private void LoadStrings()
        {
            this.label_minLambda_label.Content = RallazoStrings.UC_CalibX_eShel_Advance_MinLambda;
            this.label_maxLambda_label.Content = RallazoStrings.UC_CalibX_eShel_Advance_MaxLambda;
        }

        public void SetSource(AutoCalibrationPassResults result)
        {
            Result = result;
            // RMS is shown with exactly three decimals.
            label_RMS.Content = Result.RMS.ToString("0.000");
            // Min and max come from the polynomial at the first pixel (1) and at the last
            // (Spectrum.Length), shown with one or two decimals.
            label_minLambda.Content = AutomaticCalibrationProcess.polynome(1, Result.Coefficients).ToString("0.0#");
            label_maxLambda.Content = AutomaticCalibrationProcess.polynome(Result.Spectrum.Length, Result.Coefficients).ToString("0.0#");


        }
    }
}
