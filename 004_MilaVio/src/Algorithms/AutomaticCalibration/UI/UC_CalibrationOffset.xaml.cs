/*
 * Recalibrates a spectrum's wavelength polynomial by shifting its first coefficient so that one
 * identified reference line lands on its known wavelength. SetObservation loads the stacked
 * calibration-object image for Alpy600, Lisa and Uvex processes and passes it to SetContext.
 * SetContext fills the line picker, coefficient display, RMS label, profile plot and observation
 * list. Source coefficients can be replaced from another session observation through the button.
 * Run derives the offset, stores shifted copies in ResultCoefficients and raises RunFinished,
 * after which GetCalibrationCoefficients hands back the result with the source RMS.
 */
using MilaVio.Algorithms.AutomaticCalibration.Process;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Step.CalibX.Manual;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.Calibration;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;


namespace MilaVio.Algorithms.AutomaticCalibration.UI
{
    /// <summary>
    /// Logique d'interaction pour UC_CalibrationOffset.xaml
    /// </summary>
    public partial class UC_CalibrationOffset : UserControl, IUI_Calibration
    {
        /// <summary>
        /// Raised with false when there are no source coefficients and with true once shifted
        /// coefficients exist; an invalid reference line returns without raising it.
        /// </summary>
        public event EventHandler<bool> RunFinished;

        #region attributs
        //------------------------------------------------------
        /// <summary>Spectre à calibrer</summary>
        public RallazoImageProcess Spectrum = new RallazoImageProcess();

        /// <summary>Coefficients de calibration du spectre</summary>
        public double[] SourceCoefficients = new double[0];

        /// <summary>ecart type residuel du polynône</summary>
        public double RMS = -1;

        /// <summary>Coefficients de calibration du spectre résultat</summary>
        private double[] ResultCoefficients = new double[0];
        
        //------------------------------------------------------
        #endregion

        #region Constructors
        public UC_CalibrationOffset()
        {
            InitializeComponent();

            // Identifier 1 and the selection label "1" must match the edit area that
            // uc_reference_line_SelectionActivated activates with 1.ToString(); change them
            // together.
            this.uc_reference_line.LINE_IDENTIFIER.ID = 1;
            this.uc_reference_line.Init(new Img.OxyTools.RallazoOxySelection(OxyPlot.OxyColors.Aquamarine, "1"), this.ucProfil.uc_display_curve.OxyplotModel);
            this.uc_reference_line.LINE_IDENTIFIER.Absorption = false;
        }

        #endregion
        #region IUI_Calibration
        public void SetObservation(Observation.RallazoObservation observation, int order)
        {
            // Only Alpy600, Lisa and Uvex reach SetContext; every other type, and a failed image
            // load, returns and leaves the displayed context unchanged.
            ERallazoProcessType type = observation.Process.ProcessIdentifier.Type;
            switch (type)
            {
                case ERallazoProcessType.Alpy600:
                case ERallazoProcessType.Lisa:
                    {
                        var filenameImg = observation.Process.GetFilename(observation.Baskets.GetBasket_CalibObject().Header.Id, Observation.Process.Common.ERallazoProcessStep.stack, -1, -1);
                        if (!Common.Tools.RallazoImageLibrary.Instance.GetImage(filenameImg, out this.Spectrum))
                            return;
                    }
                    break;
                case ERallazoProcessType.Uvex:
                    {
                        var filenameImg = observation.Process.GetFilename(observation.Baskets.GetBasket_CalibObject().Header.Id, Observation.Process.Common.ERallazoProcessStep.stack, -1, -1);
                        if (!Common.Tools.RallazoImageLibrary.Instance.GetImage(filenameImg, out this.Spectrum))
                            return;
                    }
                    break;
                case ERallazoProcessType.eShel:
                case ERallazoProcessType.Whoppshel:
                    {
                        return;
                    }
                case ERallazoProcessType.Polarimetry:
                    {
                        return;
                    }
                default:
                    {
                        return;
                    }
            }

            // The current SourceCoefficients and RMS are reused, so on a fresh control these are
            // the empty array and -1 and Run reports false until coefficients are loaded from an
            // observation.
            SetContext(this.Spectrum, this.SourceCoefficients, this.RMS);
        }
        #endregion


        /// <summary>
        /// Interface for calibration parameters
        /// </summary>
        public void SetContext(RallazoImageProcess spectrum, double[] coefficients, double rms)
        {
            this.Spectrum = spectrum;
            this.SourceCoefficients = coefficients;
            this.RMS = rms;

            // The line picker works on the raw spectrum data to find the pixel of the reference
            // line that Run reads.
            this.uc_reference_line.SetSource(this.Spectrum.DATA);
            this.uc_coefficients.SetSource(coefficients);

            // Only the label is clamped: the default RMS of -1, or 0.0004, both show as "0.001",
            // while the RMS field keeps its value for GetCalibrationCoefficients.
            double _rms = Math.Max(RMS, 0.001);
            this.label_rms.Content = _rms.ToString("0.###");

            // Selection box
            this.ucProfil.SetCurve(1, this.Spectrum, "Spectrum");

            // sélection bloc d'observation
            this.combo_observation.Items.Clear();
            // The list is rebuilt on each call, and each item carries its observation in
            // DataContext for button_set_coefficient_from_observation_Click.
            foreach (var obs in RallazoRunningContext.Instance.Session.OBSERVATIONS.Keys)
            {
                var itemUi = new ComboBoxItem() { Content = obs, DataContext = RallazoRunningContext.Instance.Session.OBSERVATIONS[obs] };
                this.combo_observation.Items.Add(itemUi);
            }
        }

        public void Run()
        {
            // Nothing is computed and no event is raised until a reference line has been
            // identified.
            if (!uc_reference_line.LINE_IDENTIFIER.IsValid())
                return;
            if (this.SourceCoefficients.Length == 0)
            {
                this.RunFinished?.Invoke(this, false);
                return;
            }

            // Despite its name, this holds the known wavelength of the identified line.
            var dbRadialVelocity = uc_reference_line.LINE_IDENTIFIER.WaveLength; // in a

            // The polynomial is evaluated at the identified pixel plus one, not at the pixel
            // itself.
            var pixelCenterRaie = uc_reference_line.LINE_IDENTIFIER.Pixel + 1; // en px              
            var LambdaCenterEstime = AutomaticCalibrationProcess.polynome(pixelCenterRaie, SourceCoefficients);
            // Example: known wavelength 6562.8 and estimate 6560.3 at that pixel give an offset of
            // 2.5, which is then added to the first result coefficient.
            var Offset = dbRadialVelocity - LambdaCenterEstime;

            // Cloning keeps SourceCoefficients untouched, so running again recomputes from the
            // source instead of stacking offsets.
            this.ResultCoefficients = (double[])this.SourceCoefficients.Clone();
            this.label_offset.Content = Offset.ToString("0.###");

            this.ResultCoefficients[0] += Offset;
            this.uc_result_coefficients.SetSource(this.ResultCoefficients);

            if(this.RunFinished!=null)
            {
                this.RunFinished(this, true);
            }
        }
        /// <summary>
        /// Returns true only once Run has produced coefficients; the RMS is the source value and is
        /// not recomputed for the shifted polynomial.
        /// </summary>
        public bool GetCalibrationCoefficients(out double[] coefficients, out double rms)
        {
            coefficients = this.ResultCoefficients;
            rms = this.RMS;
            return this.ResultCoefficients.Count() > 0;
        }

        private void Expander_advance_Expanded(object sender, RoutedEventArgs e)
        {

        }

        private void uc_reference_line_SelectionActivated(object sender, object args)
        {

        }

        private void uc_reference_line_RangeSelected(object sender, LineIdEventArgs args)
        {

        }

        private void uc_reference_line_ValueModified(object sender, LineValuesEventArgs args)
        {

        }

        private void uc_reference_line_SelectionActivated(object sender, LineIdEventArgs args)
        {
            this.ucProfil.uc_display_curve.OxyplotModel.SetEditAreaActivation(1.ToString());
        }

        private void button_set_coefficient_from_observation_Click(object sender, RoutedEventArgs e)
        {
            var objItem = this.combo_observation.SelectedItem as ComboBoxItem;
            if (objItem == null)
                return;
            // Alpy600 and Lisa copy PixelToLambdaCoefficients, Uvex copies Coefficients; other
            // types keep the previous SourceCoefficients but still redisplay them.
            var observation = objItem.DataContext as Observation.RallazoObservation;
            switch (observation.Process.ProcessIdentifier.Type)
            {
                case ERallazoProcessType.Alpy600:
                case ERallazoProcessType.Lisa:
                    {
                        var process = observation.Process as Observation.Process.ObsProcess_Alpy600;
                        // A clone is taken so later changes here cannot alter the observation's
                        // own calibration results.
                        this.SourceCoefficients = (double[])process.ResultsAlpy.CalibrationX.PixelToLambdaCoefficients.Clone();
                    }
                    break;
                case ERallazoProcessType.Uvex:
                    {
                        var process = observation.Process as Observation.Process.ObsProcess_Uvex;
                        this.SourceCoefficients = (double[])process.ResultsUVEX.CalibrationX.Coefficients.Clone();
                    }
                    break;
                case ERallazoProcessType.eShel:
                case ERallazoProcessType.Whoppshel:

                    break;
                case ERallazoProcessType.Polarimetry:

                    break;
                default:
                    break;
            }

            this.uc_coefficients.SetSource(this.SourceCoefficients);
        }
    }
}
