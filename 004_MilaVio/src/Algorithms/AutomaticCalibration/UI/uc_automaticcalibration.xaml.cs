/*
 * A WPF control that shows a spectrum with its automatic wavelength calibration, lets the user
 * edit line detection and correlation parameters and reference lines, and runs the calibration in
 * the background. SetObservation reads parameters, the stacked spectrum, the geometry image, the
 * reference lines and the previous coefficients from an Alpy600, Lisa or Uvex observation, then
 * hands them to SetContext. SetContext binds the sub-controls and calls Display, which redraws the
 * profile plot. Run builds an AutomaticCalibrationProcess from the current fields, Compute
 * executes it on a BackgroundWorker thread, and ProcessFinished returns to the dispatcher,
 * reapplies the context with the process output and raises RunFinished.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.ComponentModel;
using System.Threading;
using MilaVio.Algorithms.AutomaticCalibration.Parameters;
using MilaVio.Algorithms.AutomaticCalibration.Process;
using MilaVio.Algorithms.AutomaticCalibration.Results;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.Calibration;
using MilaVio.Spectrum.Lines;

namespace MilaVio.Algorithms.AutomaticCalibration.UI
{
    public partial class UC_AutomaticCalibration : UserControl, IUI_Calibration
    {
        #region Class Members

        /// <summary>
        /// Working parameters that the sub-controls edit; SetContext replaces this with the result
        /// of Duplicate() on the object it is given, not with that object itself.
        /// </summary>
        public AutoCalibrationParameters Parameters = new AutoCalibrationParameters();
        /// <summary>
        /// Held by reference: SetContext stores the caller's instance without duplicating it, and
        /// SetObservation writes coefficients and RMS into whatever instance is current.
        /// </summary>
        public AutoCalibrationResults Results = new AutoCalibrationResults();
        public LinesSet ReferenceLines = new LinesSet();
        public RallazoImageProcess Spectrum = new RallazoImageProcess();
        public RallazoImageAcq Spectrum_2D = new RallazoImageAcq();

        /// <summary>
        /// Background captured in the constructor from button_reference; the two set-parameters
        /// buttons are returned to it once their pending changes are applied.
        /// </summary>
        private Brush m_brush_default_background_button;
        /// <summary>
        /// Path opened by button_reference; SetContext enables that button only while this path
        /// exists on disk.
        /// </summary>
        private string m_calibration_reference_filename = "";
        #endregion
        #region Constructor

        /// <summary>
        /// InitializeComponent must run first, because the later steps read named controls; the
        /// default brush is captured before any handler recolours a button.
        /// </summary>
        public UC_AutomaticCalibration()
        {
            InitializeComponent();
            LoadStrings();
            m_brush_default_background_button = button_reference.Background;
            // Redraws the plot whenever the results control toggles which detected lines are
            // shown.
            uc_results.ShowDetectedLines += OnShowLines;
        }

        private void LoadStrings()
        {
            button_reference.Content = RallazoStrings.UC_Calibration_ShowReference;
            label_advance.Content = RallazoStrings.UC_Calibration_Advance;
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Replaces the whole displayed state at once and ends with a redraw, so every caller gets
        /// a plot that matches the new data.
        /// </summary>
        public void SetContext(
            RallazoImageProcess spectrum, RallazoImageAcq spectrum_2D,
            AutoCalibrationParameters parameters,
            LinesSet reference_lines,
            string calibration_reference_filename,
            AutoCalibrationResults results)
        {
            m_calibration_reference_filename = calibration_reference_filename;
            // File.Exists returns false for an empty or missing path, so the initial empty
            // filename leaves the button disabled.
            button_reference.IsEnabled = System.IO.File.Exists(m_calibration_reference_filename);

            // Parameters and reference lines go through Duplicate() before being given to the
            // sub-controls, so those controls hold the duplicates rather than the caller's
            // instances.
            Parameters = parameters.Duplicate();
            ReferenceLines = reference_lines.Duplicate();
            Spectrum = spectrum;
            Spectrum_2D = spectrum_2D;
            ucDetectionParameters.SetSource(Parameters.LinesDetectionParameters);
            ucCorrelationParameters.SetSource(Parameters.LinesCorrelationParameters);
            ucReferenceLines.SetSource(ReferenceLines);
            Results = results;
            
            // Binds the same instance given as results, not a copy, so the results control and the
            // Results field point to one object.
            uc_results.SetSource(results);

            Display();
        }

        public void Refresh()
        {
            // Guard for calls made before XAML initialisation, when the named controls cannot yet
            // be drawn on.
            if (!IsInitialized)
                return;

            Display();
        }

        #endregion

        #region Private functions

        private void OnShowLines(object sender, bool show_detected_lines) { Display(); }

        /// <summary>
        /// Clears the plot and rebuilds it: curve 1 always holds Spectrum, and annotations are
        /// added only when results exist and the advanced expander is open.
        /// </summary>
        private void Display()
        {
            if (!IsInitialized)
                return;

            ucProfil.RemoveAll();

            IsEnabled = true;

            // Annotation ids start at 10 and increase by one for each annotation added, so every
            // line gets its own id; for example, the min and max lambda lines take 10 and 11 and
            // the first detected line takes 12.
            const int ui_button_index = 10;

            ucProfil.SetCurve(1, Spectrum, "calibrated spectrum", EAduUnit.Unknown);

            // Without results the results control is bound to an empty instance, and only the raw
            // curve is shown.
            if (Results == null)
            {
                uc_results.SetSource(new AutoCalibrationResults());
                ucProfil.uc_display_curve.OxyplotModel.RefreshDisplay();
                return;
            }

            int index = ui_button_index;
            ucProfil.ClearAnnotations();

            if (expander_advance.IsExpanded)
            {
                // Curve 0 is a new image built from Spectrum and plotted under the
                // continuum-corrected label; when it has data, curve 1 is hidden so the two do not
                // overlap.
                RallazoImageProcess spectrum_filtered = new RallazoImageProcess(this.Spectrum);

                ucProfil.SetCurve(0, spectrum_filtered, "continuum-corrected", EAduUnit.Unknown);
                if (spectrum_filtered.DATA.Length > 0)
                    ucProfil.ShowCurve(1, false);

                // The polynomial is evaluated at positions 1 and Width to give the wavelengths at
                // both ends of the spectrum.
                double lambda_min = AutomaticCalibrationProcess.polynome(1, Results.Coefficients);
                double lambda_max = AutomaticCalibrationProcess.polynome(Spectrum.Width, Results.Coefficients);

                const int index_lines = 4;

                // find_pixel maps each end wavelength back to a pixel, searching 0 to Length-1
                // with a step of Length/10; for example, 2000 samples give a step of 200.
                double pixel_min = AutomaticCalibrationProcess.find_pixel(lambda_min, Results.Coefficients, 0, Spectrum.DATA.Length - 1, Spectrum.DATA.Length / 10);
                double pixel_max = AutomaticCalibrationProcess.find_pixel(lambda_max, Results.Coefficients, 0, Spectrum.DATA.Length - 1, Spectrum.DATA.Length / 10);

                // The pixel is shifted down by one when drawn, matching the polynomial being
                // evaluated from position 1 above.
                ucProfil.SetAnnotationAxialLine(index_lines, index++, true, pixel_min - 1, 2, OxyPlot.LineStyle.Solid, true, RallazoStrings.UCWT_eShel_Lambda, "Min lambda", true, Brushes.BlueViolet);
                ucProfil.SetAnnotationAxialLine(index_lines, index++, true, pixel_max - 1, 2, OxyPlot.LineStyle.Solid, "Max lambda", true, Brushes.BlueViolet);

                int index_detected_lines = 5;

                // Unchecked: every detected line is marked at its stored pixel. Checked: only the
                // lines in RaiesDetExploiteesPix are marked, each shifted down by one.
                if (!uc_results.checkbox_show_only_associated.IsChecked.Value)
                {
                    for (int i = 0; i < Results.DetectedLines_pixel.Length; ++i)
                    {
                        ucProfil.SetAnnotationAxialLine(index_detected_lines, index++, true,
                            Results.DetectedLines_pixel[i],
                            -1, OxyPlot.LineStyle.Dash, true,
                            RallazoStrings.UC_CalibX_eShel_Advance_LinesFound,
                            Results.DetectedLines_pixel[i].ToString("0.###"), false, Brushes.LightSkyBlue);
                    }
                }
                else
                {
                    for (int i = 0; i < Results.RaiesDetExploiteesPix.Length; ++i)
                    {
                        ucProfil.SetAnnotationAxialLine(index_detected_lines, index++, true, Results.RaiesDetExploiteesPix[i] - 1,
                            -1, OxyPlot.LineStyle.Dash, true,
                            RallazoStrings.UC_CalibX_eShel_Advance_LinesFound,
                            Results.RaiesDetExploiteesPix[i].ToString("0.###"), false, Brushes.LightSkyBlue);
                    }
                }
            }

            // The plot is refreshed once, at the end, after all curves and annotations are in
            // place.
            ucProfil.uc_display_curve.OxyplotModel.RefreshDisplay();

        }

        private void OnAdvancedParametersChanged(object sender, EventArgs e) { Refresh(); }
        private void OnRefreshRequested(object sender, EventArgs e) { Refresh(); }
        private void UserControl_Loaded(object sender, RoutedEventArgs e) { Display(); }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (IsInitialized)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                    delegate ()
                    {

                    }
                    )
                    );
            }
        }
        private void Button_reference_Click(object sender, RoutedEventArgs e)
        {
            RallazoUiTools.ShellOpenFile(m_calibration_reference_filename);
        }

        private void Expander_advance_Expanded(object sender, RoutedEventArgs e) { Refresh(); }
        private void Button_validate_Click(object sender, RoutedEventArgs e) { }
        private void Button_cancel_Click(object sender, RoutedEventArgs e) { if(OnCancel != null) OnCancel(this, e); }
        private void textbox_range_scope_TextChanged(object sender, TextChangedEventArgs e) { }

        private void button_show_algoritm_detail_Click(object sender, RoutedEventArgs e) { }

        /// <summary>
        /// Copies the edited detection parameters into Parameters, then greys the button out again
        /// until the sub-control reports another change.
        /// </summary>
        private void button_set_detection_parameters_Click(object sender, RoutedEventArgs e)
        {
            Parameters.LinesDetectionParameters = ucDetectionParameters.GetParameters().Duplicate();
            button_set_detection_parameters.Background = m_brush_default_background_button;
            button_set_detection_parameters.IsEnabled = false;
        }

        /// <summary>
        /// Same apply step as for detection, for the correlation parameters.
        /// </summary>
        private void button_set_correlation_parameters_Click(object sender, RoutedEventArgs e)
        {
            Parameters.LinesCorrelationParameters = ucCorrelationParameters.GetParameters().Duplicate();
            button_set_correlation_parameters.Background = m_brush_default_background_button;
            button_set_correlation_parameters.IsEnabled = false;
        }

        private void button_changeReferenceLines_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows that edits are pending by turning the apply button LightCoral and enabling it; the
        /// set-parameters handler undoes both.
        /// </summary>
        private void ucDetectionParameters_ParametersChanged(object sender, EventArgs e)
        {
            button_set_detection_parameters.Background = Brushes.LightCoral;
            button_set_detection_parameters.IsEnabled = true;
        }

        private void ucCorrelationParameters_ParametersChanged(object sender, EventArgs e)
        {
            button_set_correlation_parameters.Background = Brushes.LightCoral;
            button_set_correlation_parameters.IsEnabled = true;
        }

        private void ucReferenceLines_LinesChanged(object sender, LinesSet e) { }
        /// <summary>
        /// Takes the sub-control's set directly, with no Duplicate(), so later edits in that
        /// control are seen by the next Run.
        /// </summary>
        private void ucReferenceLines_LinesChanged(object sender, object e) { ReferenceLines = ucReferenceLines.LinesSet; }

        #endregion
        #region IUI_Calibration implementation

        /// <summary>
        /// Only the Alpy600, Lisa and Uvex types load anything; eShel, Whoppshel, Polarimetry and
        /// other types return before any field changes.
        /// </summary>
        public void SetObservation(RallazoObservation observation, int order = -1)
        {
            ERallazoProcessType identifer = observation.Process.ProcessIdentifier.Type;
            switch (identifer)
            {
                case ERallazoProcessType.Alpy600:
                case ERallazoProcessType.Lisa:
                {
                    ObsProcess_Alpy600 process = observation.Process as ObsProcess_Alpy600;
                    // When the step is not set to the automatic method, a default parameter object
                    // is used in its place.
                    ProcessStepParams_CalibrationX_SingleOrder_Auto calibX_process = process.ParamsAlpy.CalibrationX.MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto;
                    if (calibX_process == null)
                        calibX_process = new ProcessStepParams_CalibrationX_SingleOrder_Auto();
                    
                    Parameters.LinesDetectionParameters = calibX_process.AutoDetection.LinesDetectionParameters.Duplicate();
                    Parameters.LinesCorrelationParameters = calibX_process.AutoDetection.LinesCorrelationParameters.Duplicate();
                    Parameters.Range_pct = calibX_process.AutoDetection.Range_pct;
                    
                    // The 1D spectrum comes from the stack step and the 2D image from geometry
                    // step index 0; if either image is not found, the method returns without
                    // calling SetContext, but the parameter fields set above keep their new
                    // values.
                    string filename = observation.Process.GetFilename(observation.Baskets.GetBasket_CalibObject().Header.Id, ERallazoProcessStep.stack, -1,-1);
                    if (!RallazoImageLibrary.Instance.GetImage(filename, out RallazoImageProcess loaded_spectrum))
                        return;
                    filename = observation.Process.GetFilename(observation.Baskets.GetBasket_CalibObject().Header.Id, ERallazoProcessStep.geometry, 0, -1);
                    if (!RallazoImageLibrary.Instance.GetImage(filename, out RallazoImageAcq loaded_spectrum_2D))
                        return;
                    Spectrum = loaded_spectrum;
                    Spectrum_2D = loaded_spectrum_2D;

                    ReferenceLines = calibX_process.ReferenceLines;
                    // Both single-order branches point the reference button at the ArNe
                    // calibration file from the configuration.
                    m_calibration_reference_filename = RallazoConfig.INSTANCE.CalibrationReferenceFile_ArNe;

                    // The earlier calibration is written into the current Results instance, so the
                    // plot can show its lambda range before any new run.
                    Results.Coefficients = process.ResultsAlpy.CalibrationX.Calibration.Coefficients;
                    Results.RMS = process.ResultsAlpy.CalibrationX.Calibration.RMS;

                    break;
                }
                case ERallazoProcessType.Uvex:
                {
                    ObsProcess_Uvex process = observation.Process as ObsProcess_Uvex;
                    ProcessStepParams_CalibrationX_SingleOrder_Auto calibX_process = process.ParamsUVEX.CalibrationX.MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto;
                    if (calibX_process == null)
                        calibX_process = new ProcessStepParams_CalibrationX_SingleOrder_Auto();

                    // This branch stores the parameter objects directly, without Duplicate().
                    Parameters.LinesDetectionParameters = calibX_process.AutoDetection.LinesDetectionParameters;
                    Parameters.LinesCorrelationParameters = calibX_process.AutoDetection.LinesCorrelationParameters;
                    Parameters.Range_pct = calibX_process.AutoDetection.Range_pct;

                    string filename = process.GetFilename(observation.Baskets.GetBasket_CalibObject().Header.Id, ERallazoProcessStep.stack, -1,-1);
                    if (!RallazoImageLibrary.Instance.GetImage(filename, out RallazoImageProcess loaded_spectrum))
                        return;
                    filename = process.GetFilename(observation.Baskets.GetBasket_CalibObject().Header.Id, ERallazoProcessStep.geometry, 0, -1);
                    if (!RallazoImageLibrary.Instance.GetImage(filename, out RallazoImageAcq loaded_spectrum_2D))
                        return;
                    Spectrum = loaded_spectrum;
                    Spectrum_2D = loaded_spectrum_2D;

                    ReferenceLines = calibX_process.ReferenceLines;
                    m_calibration_reference_filename = RallazoConfig.INSTANCE.CalibrationReferenceFile_ArNe;

                    Results.Coefficients = process.ResultsUVEX.CalibrationX.Coefficients;
                    Results.RMS = process.ResultsUVEX.CalibrationX.RMS;

                    break;
                }
                case ERallazoProcessType.eShel:
                case ERallazoProcessType.Whoppshel:
                    return;
                case ERallazoProcessType.Polarimetry:
                    return;
                default:
                    return;
            }

            // Reached only after a branch loaded both images; it passes this control's own fields
            // back through SetContext to bind the sub-controls and redraw.
            SetContext(Spectrum, Spectrum_2D, Parameters, ReferenceLines, m_calibration_reference_filename, Results);
        }
        /// <summary>
        /// The process object is built on the UI thread from the current Spectrum data, parameters
        /// and reference lines, and is passed to the worker as its argument; each call creates a
        /// new BackgroundWorker.
        /// </summary>
        public void Run()
        {
            AutomaticCalibrationProcess process = new AutomaticCalibrationProcess(Spectrum.DATA, Parameters, ReferenceLines, RallazoLogger.INSTANCE);
            BackgroundWorker process_run = new BackgroundWorker();
            process_run.DoWork += Compute;
            process_run.RunWorkerCompleted += ProcessFinished;
            process_run.RunWorkerAsync(process);
        }
        public void Compute(object sender, DoWorkEventArgs e)
        {
            // A worker thread does not take the configured language, so it is set here before
            // processing runs.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            AutomaticCalibrationProcess process = (AutomaticCalibrationProcess)e.Argument;
            process.Process();
            // Returned through e.Result; an exception thrown by Process instead ends up in e.Error
            // of the completed event.
            e.Result = process;
        }

        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            // The completion work is posted to this control's dispatcher, because it updates
            // controls and raises RunFinished.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                    delegate ()
                    {
                        // On error, RunFinished reports false and the displayed state is left as
                        // it was.
                        if (e.Error != null)
                        {
                            RunFinished?.Invoke(this, false);
                            return;
                        }
                        ProcessFinished((AutomaticCalibrationProcess)e.Result);
                    }
                    )
                    );
        }

        /// <summary>
        /// Shows the process's own parameters, line set and results, then reports success only when
        /// more than one coefficient exists: [a0] gives false and [a0, a1] gives true.
        /// </summary>
        private void ProcessFinished(AutomaticCalibrationProcess process)
        {
            SetContext(Spectrum, Spectrum_2D, process.CalibrationParameters, process.LinesSet, m_calibration_reference_filename, process.Results);
            RunFinished?.Invoke(this, process.Results.Coefficients.Length > 1);
        }
        public event EventHandler<bool> RunFinished;
        public event EventHandler OnCancel;

        /// <summary>
        /// Returns true when at least one coefficient exists, while RunFinished asks for more than
        /// one; rms is returned as stored, without any check.
        /// </summary>
        public bool GetCalibrationCoefficients(out double[] coefficients, out double rms)
        {
            coefficients = Results.Coefficients;
            rms = Results.RMS;
            return coefficients.Length > 0;
        }
        #endregion
    }

}
