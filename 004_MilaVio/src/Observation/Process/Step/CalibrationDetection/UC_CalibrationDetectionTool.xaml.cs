/*
 * Lets the user set a central wavelength for one echelle order and run calibration-line detection
 * on that order's spectrum, then shows the detected lines and fitted coefficients. SetContext
 * picks the reference line file and reads the order's central wavelength from the primary or
 * secondary pass settings. It then loads the order's blaze spectrum and geometry image and calls
 * Display. The run button disables the control and starts a BackgroundWorker whose Compute stores
 * the pass results. ProcessFinished then marshals back to the UI thread, where Refresh redraws
 * everything and re-enables the control.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using MilaVio.Resources.Localization;
using OxyPlot;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Observation.Process.Step.CalibXeShel;
using MilaVio.Common.Tools;
using MilaVio.Common.Log;
using System.Threading;

namespace MilaVio.Observation.Process.Step.CalibrationDetection
{
    /// <summary>
    /// Logique d'interaction pour UC_CalibrationDetectionTool.xaml
    /// </summary>
    public partial class UC_CalibrationDetectionTool : UserControl, IUiObsCommons
    {
        /// <summary>
        /// Per-order data shared by SetContext, Display and Compute; Spectrum and Image are
        /// replaced in SetContext and either may become null when no matching file is found.
        /// </summary>
        private class ComputeData
        {
            public CalibX_AutoResults Results = new CalibX_AutoResults ();
            public RallazoImageProcess Spectrum = new RallazoImageProcess ();
            public RallazoImageAcq Image = new RallazoImageAcq ();
        }

        private UcCommons m_commons;
        public UcCommons Commons
        {
            get { return m_commons; }
            // The setter does not replace m_commons; it only copies the Viewer into the existing
            // instance, so m_commons must already exist.
            set { m_commons.Viewer = value.Viewer; }
        }

        public event EventHandler OnCancel;
        private ComputeData m_data = new ComputeData ();
        private int m_order = -1;
        /// <summary>
        /// First annotation id handed to the profile plot; Display increments a copy of it for each
        /// axial line it adds, so every line gets its own id.
        /// </summary>
        private readonly int ui_button_index = 10;
        private string _calibration_reference_filename = "";
	    private Brush m_default_background_button;

        /// <summary>
        /// Null when there is no context or observation, or when the process is not an eShel
        /// process; the parameter properties below depend on it.
        /// </summary>
        private ObsProcess_eShel ProcessEshel
        {
            get { return Commons?.UiContext?.Observation?.Process as ObsProcess_eShel; }
        }

        private ProcessStepParams_CalibrationDetection_eShel ParamsCalibDetection
        {
            get { return ProcessEshel == null ? null : ProcessEshel.ParamsEshel.CalibrationDetection; }
        }
        /// <summary>
        /// Uses the context's current order rather than m_order, so it reflects whatever order the
        /// shared context holds at call time.
        /// </summary>
        private StepParams_CalibrationParameters ParamsCalibX_OrderTarget
        {
            get { return ParamsCalibX_eShel(Commons.UiContext.Order.Order); }
        }

        /// <summary>
        /// Walks StepParamsMgr[order][echelleCalibX] and returns its Automatic parameters; returns
        /// null as soon as any link is missing or the step entry is not a
        /// ProcessStepParams_CalibX_Echelle.
        /// </summary>
        private StepParams_CalibrationParameters ParamsCalibX_eShel(int order)
        {
            if (ProcessEshel == null) return null;
            if (!ProcessEshel.Params.StepParamsMgr.ContainsKey(order)) return null;
            ProcessStepParamsDictionary order_params = ProcessEshel.Params.StepParamsMgr[order];
            if (!order_params.ContainsKey(ERallazoProcessStep.echelleCalibX)) return null;
            ProcessStepParams_CalibX_Echelle calibx_params = order_params[ERallazoProcessStep.echelleCalibX] as ProcessStepParams_CalibX_Echelle;
            if (calibx_params == null) return null;
            return calibx_params.Automatic;
        }

        /// <summary>
        /// Central lambda value (angstrom) set by user
        /// </summary>
        private double CentralLambda_ang { get; set; }

        /* WARNING : The mandatory order of instructions within control INITIALIZATION is :
         * 1) m_commons = new UcCommons (new AccessEventHandler (OnObservationAccessibilityChanged))
         * 2) InitializeComponents ()
         * 3) LoadStrings ()
         */
        public UC_CalibrationDetectionTool ()
        {
            m_commons = new UcCommons (OnObservationAccessibilityChanged);
            InitializeComponent ();
            LoadStrings ();

            // Captured after InitializeComponent so the set button can be restored to its normal
            // look after being highlighted.
            m_default_background_button = button_set.Background;

            /* Make sure that image viewer is hidden by default */
            ucImage.expander_display.IsExpanded = false;

	        // The advanced panel can start a run, report parameter edits and ask for a redraw; all
	        // three lead back to this control.
	        ucAdvance.OnRun               += Button_run_Click;
            ucAdvance.Commons.DataChanged += OnAdvancedParametersChanged;
            ucAdvance.OnDisplayRefreshRequested += OnRefreshRequested;
        }

        private void LoadStrings ()
        {
            label_order_label.Content               = RallazoStrings.UC_ToolCalibX_labelOrder;
            label_lambda_label.Content              = RallazoStrings.UcCalibXeShelTool_CentralLambda;
            button_set.Content                      = RallazoStrings.Camera_UCSettings_buttonSet;
            button_reference.Content                = RallazoStrings.UC_Calibration_ShowReference;
            button_validate.Content                 = RallazoStrings.Validate;
            button_cancel.Content                   = RallazoStrings.Win_Wavelength_buttonCancel;
            label_advance.Content                   = RallazoStrings.UC_Calibration_Advance;
            label_pass.Content                      = RallazoStrings.UC_Calibration_Pass;
            radiobutton_firstpass.Content           = RallazoStrings.UC_Calibration_First;
            radiobutton_secondpass.Content          = RallazoStrings.UC_Calibration_Second;
            button_run.Content                      = RallazoStrings.UC_NavigateBasketProcess_buttonCompute;
        }

        /// <summary>
        /// Must be called before the control can compute; it fixes m_order, which Display,
        /// InitUcAdvance and the pass selection all use.
        /// </summary>
        public void SetContext (UiContext_Observation context, object null_object)
        {
            Commons.UiContext = context;
            m_order = context.Order.Order;

            /* Select configuration file depending on platform mode */
            _calibration_reference_filename = RallazoConfig.INSTANCE.CalibrationReferenceFile_ArNe;
            // Echelle processes use the ThAr reference file; any other process keeps the ArNe
            // file.
            if (context.Observation.Process.ProcessIdentifier.IsEchelle ()) _calibration_reference_filename = RallazoConfig.INSTANCE.CalibrationReferenceFile_ThAr;
            // The reference button is only usable when the chosen file is present on disk.
            button_reference.IsEnabled = File.Exists (_calibration_reference_filename);

            // Runs before the null check below, so the advanced panel is refreshed even when this
            // order has no calibration parameters.
            InitUcAdvance ();
            // Without CalibX parameters for the order nothing is loaded or displayed.
            if (ParamsCalibX_OrderTarget == null) return;
            label_order.Content = context.Order.Order;
            
            // The wavelength comes from whichever pass targets this order; an order matching
            // neither pass gets 0.
            if (m_order == ParamsCalibDetection.Primary.Order) CentralLambda_ang = ParamsCalibDetection.Primary.CentralLambda_ang;
            else if(m_order == ParamsCalibDetection.Secondary.Order) CentralLambda_ang = ParamsCalibDetection.Secondary.CentralLambda_ang;
            else CentralLambda_ang = 0;
            // Shown with no decimals, e.g. 6562.8 is displayed as 6563.
            textbox_central_lambda.Text = CentralLambda_ang.ToString ("0");

            // The spectrum comes from the blaze step and the image from the geometryEchelle step;
            // the ?. leaves Image null when that image cannot be loaded.
            m_data.Spectrum = GetImage (m_order, ERallazoProcessStep.blaze);
            m_data.Image = GetImage (m_order, ERallazoProcessStep.geometryEchelle)?.GetImageAcq ();
            if (ParamsCalibX_OrderTarget == null) return;


            Display ();
        }

        /// <summary>
        /// Builds the absolute file name of a calibration-object image for the given order and
        /// step; returns "" when there is no observation or no calibration-object basket.
        /// </summary>
        private string GetImageName (int order_physical, ERallazoProcessStep step = ERallazoProcessStep.blaze)
        {
            if (Commons.UiContext?.Observation == null) return "";
            string filename = "";
            RallazoBasket basket = Commons.UiContext.Observation.Baskets.GetBasket_CalibObject ();
            int index = -1;
            // Steps ordered before blaze use index 0; blaze and later steps keep -1.
            if (step < ERallazoProcessStep.blaze) index = 0; 
            if (basket != null) filename = new FileInfo (Commons.UiContext.Observation.Process.GetFilename (basket.Header.Id, step, index, order_physical)).FullName;
            return filename;
        }

        /// <summary>
        /// Returns null whenever the image library reports that it could not provide the image.
        /// </summary>
        private RallazoImageProcess GetImage (int order_physical, ERallazoProcessStep step = ERallazoProcessStep.blaze)
        {
            RallazoImageProcess img = null;
            string filename = GetImageName (order_physical, step);
            if (!RallazoImageLibrary.Instance.GetImage (filename, out img)) return null;
            return img;
        }

        public void Refresh ()
        {
            if (!IsInitialized) return;
            if (Commons.UiContext.Observation == null) return;
            Display ();
        }

        /// <summary>
        /// Rebuilds the whole plot: clears the profile, refreshes the advanced panel, then draws
        /// the spectrum, the central wavelength area and, when the advanced section is open, the
        /// detection results.
        /// </summary>
        private void Display ()
        {
            if (!IsInitialized) return;

            try
            {
                ucProfil.RemoveAll();
                InitUcAdvance();
                // With no spectrum the run button is disabled and nothing else is drawn.
                if (m_data.Spectrum == null)
                {
                    button_run.IsEnabled = false;
                    return;
                }

                // Restores the plain run label and re-enables the control that Button_run_Click
                // disabled while computing.
                button_run.Content = RallazoStrings.UC_NavigateBasketProcess_buttonCompute;
                IsEnabled = true;
                string caption = new FileInfo(GetImageName(m_order)).Name;
                // The spectrum is curve 1, in raw ADU when the process keeps raw levels and in
                // scaled ADU otherwise.
                ucProfil.SetCurve(1, m_data.Spectrum, caption, Commons.UiContext.Observation.Process.Params.KeepRawAduLevel ? MilaVio.Common.Units.EAduUnit.ADU_RAW : MilaVio.Common.Units.EAduUnit.ADU_LEVEL);
                ucImage.SetCurrentImage(m_data.Image);

                /* Display results profile */
                if (ProcessEshel?.ResultsEshel?.CalibrationDetection == null)
                {
                    // No detection results yet: the coefficient view is cleared and the RMS shown
                    // as NaN.
                    uc_coefficients.SetSource(new double[0], double.NaN);
                }
                else
                {
                    ProcessStepResults_EchelleCalibrationDetection results_detection = ProcessEshel.ResultsEshel.CalibrationDetection;
                    ProcessStepResults_CalibrationPass results_pass;
                    ReferenceOrderDefinition params_pass;
                    // The primary pass is used when this order is the primary order; every other
                    // order falls back to the secondary pass.
                    if (m_order == ProcessEshel.ParamsEshel.CalibrationDetection.Primary.Order)
                    {
                        results_pass = results_detection.Primary;
                        params_pass = ParamsCalibDetection.Primary;
                    }
                    else
                    {
                        results_pass = results_detection.Secondary;
                        params_pass = ParamsCalibDetection.Secondary;
                    }
                    // Coefficients and RMS always come from the full-range result, whichever pass
                    // radio button is selected.
                    uc_coefficients.SetSource(results_pass.FullRange.PixelToLambdaCoefficients, results_pass.FullRange.RMS);

                    int possible_ui_buttons_index = ui_button_index;
                    // The first-pass radio selects the limited-range result; otherwise the
                    // full-range result is drawn.
                    ProcessStepResults_CalibrationX_SingleOrder single_results = radiobutton_firstpass.IsChecked.HasValue && radiobutton_firstpass.IsChecked.Value ? results_pass.LimitedRange : results_pass.FullRange;

                    /* show central lambda area */
                    ProcessStepResults_OrderDetection order_parameters = ProcessEshel.ResultsEshel.Orders[params_pass.Order];
                    // Order geometry is looked up for the pass's reference order, not for m_order;
                    // when it is missing Display returns early and the final plot refresh is
                    // skipped.
                    ProcessStepResults_OrderDetection parameters = ProcessEshel.ResultsEshel.Orders[params_pass.Order];
                    if (parameters == null) return;
                    double VerticalPosition_X = parameters.VerticalPosition_X - parameters.MinX;
                    // Maps the detection range setting to a percentage between 35 and 70: a
                    // setting of 100 gives 35, a setting of 0 gives 70.
                    double Range_pct = 35 + 35 * (100 - params_pass.ParamsAutoDetection.Range_pct) / 100;
                    // Approximates the wavelength span of this order from the central wavelengths
                    // of the two neighbouring orders, divided by 1.6.
                    double lambda_order_width = (params_pass.OrderCentralLambda_ang(m_order-1) - params_pass.OrderCentralLambda_ang(m_order+1))/1.6;
                    // Converts the percentage into a pixel width by scaling the order's pixel
                    // extent (MaxX - MinX) by the wavelength span.
                    double TargetLine_X = (Range_pct * (order_parameters.MaxX - order_parameters.MinX) / (lambda_order_width));
                    TargetLine_X = TargetLine_X * params_pass.Order / m_order; // reduction factor to handle order 15 positions
                    // Draws the central wavelength column at VerticalPosition_X, with its width
                    // truncated to an int; the background is lighter while the advanced section is
                    // open.
                    ucProfil.SetAnnotationColumn(-1, 5000, VerticalPosition_X, (int)TargetLine_X, RallazoStrings.CentralLambdaArea, RallazoStrings.CentralLambdaArea, 270, expander_advance.IsExpanded ? Brushes.WhiteSmoke : Brushes.Gainsboro);

                    /* Display continuum-corrected spectrum and detected lines */
                    if (expander_advance.IsExpanded)
                    {
                        // A copy of the spectrum whose data is replaced by the continuum-corrected
                        // spectrum of the selected pass result, drawn as curve 0.
                        RallazoImageProcess corrected_img = new RallazoImageProcess(m_data.Spectrum);
                        corrected_img.DATA = single_results.Calibration.Spectrum;
                        ucProfil.SetCurve(0, corrected_img, "continuum-corrected", Commons.UiContext.Observation.Process.Params.KeepRawAduLevel ? MilaVio.Common.Units.EAduUnit.ADU_RAW : MilaVio.Common.Units.EAduUnit.ADU_LEVEL);
                        // When corrected data exists the raw spectrum curve is hidden, so only the
                        // corrected one is visible.
                        if (corrected_img.DATA.Length > 0) ucProfil.ShowCurve(1, false);
                        // The detection threshold line is drawn only when the threshold is
                        // positive.
                        if (single_results.Calibration.LinesDetectionThreshold > 0) ucProfil.SetAnnotationAxialLine(3, possible_ui_buttons_index++, false, single_results.Calibration.LinesDetectionThreshold, -1, LineStyle.Solid, RallazoStrings.UcCalibXeShelTool_Threshold, false, Brushes.BlueViolet);
                        // The wavelength limits are converted to pixels through the
                        // pixel-to-wavelength polynomial, searched between the first and last
                        // pixel of the spectrum.
                        if (single_results.MinLambda > 0 && single_results.PixelToLambdaCoefficients.Length > 0)
                        {
                            double MinLambda_X = CalibX_auto.find_pixel(single_results.MinLambda, single_results.PixelToLambdaCoefficients, 0, m_data.Spectrum.DATA.Length - 1, m_data.Spectrum.DATA.Length / 10);
                            double MaxLambda_X = CalibX_auto.find_pixel(single_results.MaxLambda, single_results.PixelToLambdaCoefficients, 0, m_data.Spectrum.DATA.Length - 1, m_data.Spectrum.DATA.Length / 10);
                            ucProfil.SetAnnotationAxialLine(4, possible_ui_buttons_index++,true, MinLambda_X, 2, LineStyle.Solid, true, RallazoStrings.UcCalibXeShelTool_Threshold, RallazoStrings.CalibrationLambdaMin, true, Brushes.BlueViolet);
                            ucProfil.SetAnnotationAxialLine(4, possible_ui_buttons_index++, true, MaxLambda_X, 2, LineStyle.Solid, RallazoStrings.CalibrationLambdaMax, true, Brushes.BlueViolet);
                        }

                        // detected lines
                        int lines_button_id = 5;
                        // With "detected lines" chosen, every found line is marked at its pixel
                        // and labelled with that pixel; otherwise identified reference lines are
                        // marked one pixel left of their stored pixel and labelled with their
                        // wavelength.
                        if (ucAdvance.radiobutton_detectedLines.IsChecked.HasValue && ucAdvance.radiobutton_detectedLines.IsChecked.Value) for (int index = 0; index < single_results.LinesFound.Length; index ++) ucProfil.SetAnnotationAxialLine(lines_button_id, possible_ui_buttons_index++, true, single_results.LinesFound[index], -1, LineStyle.Dash, true, RallazoStrings.UC_CalibX_eShel_Advance_LinesFound, single_results.LinesFound[index].ToString ("0.###"), false, Brushes.LightSkyBlue);
                        else for (int index = 0; index < single_results.ReferenceLine_Identified_Pixel.Length; index++) ucProfil.SetAnnotationAxialLine(lines_button_id, possible_ui_buttons_index++, true, single_results.ReferenceLine_Identified_Pixel[index] - 1, -1, LineStyle.Dash, true, RallazoStrings.UC_CalibX_eShel_Advance_LinesFound, single_results.ReferenceLine_lambda_found[index].ToString("0.###"), false, Brushes.LightSkyBlue);
                    }
                }
                // An exception raised anywhere above is logged, and a partial display can remain
                // on screen.
                ucProfil.uc_display_curve.OxyplotModel.RefreshDisplay();
            }
            catch (Exception ex) { RallazoLogger.LogError("UI Display error: " + ex.Message, LogLevel.Basic, false); }
        }

        #region callbacks

        /// <summary>
        /// Only highlights and enables the set button; the value itself is committed by
        /// button_set_Click. Unparseable text leaves the button unchanged.
        /// </summary>
        private void Textbox_central_lambda_TextChanged (object sender, TextChangedEventArgs e)
        {
            if (!IsInitialized) return;

            double value;
            if (!RallazoConvert.TryParse(textbox_central_lambda.Text, out value)) return;
            value = Math.Round(value);
            // Both values are rounded before comparing, e.g. with 6563 stored, typing 6563.4 keeps
            // the button disabled while 6564 enables it.
            if (Math.Abs(value - Math.Round(CentralLambda_ang)) >= 1)
            {
                button_set.Background = Brushes.LightCoral;
                button_set.IsEnabled = true;
            }
            else
            {
                button_set.Background = m_default_background_button;
                button_set.IsEnabled = false;
            }
        }

        /// <summary>
        /// Apply processing function
        /// </summary>
        private void Button_run_Click(object sender, RoutedEventArgs e)
        {
            /* Avoid multiple compute in parallel */
            IsEnabled = false;
            // The trailing "..." marks a running computation; Display puts back the plain label.
            button_run.Content = RallazoStrings.UC_NavigateBasketProcess_buttonCompute + "...";
            Process(BasketId.Object1);
        }

        /// <summary>
        /// Returns without starting a worker when there is no observation or when the compute
        /// process refuses to start.
        /// </summary>
        private void Process(BasketId basket_identifier)
        {
            if (Commons.UiContext.Observation == null) return;

            ObsProcess process = Commons.UiContext.Observation.GetComputeProcess ();
            if (!process.StartProcess()) return;

            // The worker receives the process as its argument, so Compute can end it on its worker
            // thread.
            BackgroundWorker computer = new BackgroundWorker();
            computer.DoWork += Compute;
            computer.RunWorkerCompleted += ProcessFinished;
            computer.RunWorkerAsync(process);
        }
        
        /// <summary>
        /// Runs on the worker thread; the result is true only when detection succeeds, and the pass
        /// result is written into the shared eShel results.
        /// </summary>
        public void Compute(object sender, DoWorkEventArgs e)
        {
            // Sets the worker thread's culture to the configured language so formatting and
            // parsing there follow it.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            ObsProcess process = (ObsProcess)e.Argument;
            try
            {

            ProcessExecContext ctx = ProcessExecContext.GetContext (ERallazoProcessStep.echelleCalibDetection, BasketImageId.GetId (BasketId.Calibration1, -1), Commons.UiContext.Order);
            // Detection needs both the order geometry for the current order and a loaded spectrum;
            // otherwise the result is false and nothing is stored.
            if (!ProcessEshel.ResultsEshel.Orders.ContainsKey(Commons.UiContext.Order.Order))
            {
                e.Result = false;
            }
            else if (m_data.Spectrum == null)
            {
                e.Result = false;
            }
            else
            {
                /* Single pass processing */
                ProcessStepParams_CalibrationDetection_eShel single_calibration_parameters = ParamsCalibDetection.Duplicate () as ProcessStepParams_CalibrationDetection_eShel;
                // An order that is not the primary order is written into the duplicate's secondary
                // slot, retargeting that slot to this order.
                if (single_calibration_parameters.Primary.Order == Commons.UiContext.Order.Order)
                {
                    single_calibration_parameters.Primary.CentralLambda_ang = CentralLambda_ang;
                    single_calibration_parameters.Primary.Order = Commons.UiContext.Order.Order;
                }
                else
                {
                    single_calibration_parameters.Secondary.CentralLambda_ang = CentralLambda_ang;
                    single_calibration_parameters.Secondary.Order = Commons.UiContext.Order.Order;
                }

                // The first pass uses the order's auto-detection settings, the full-range pass
                // uses the order's CalibX automatic parameters.
                StepParams_CalibrationParameters params_autodetection = ParamsCalibDetection.GetAutoDetectionParameters(Commons.UiContext.Order.Order);
                // ReSharper disable once RedundantAssignment
                ProcessStepResults_CalibrationPass results = null;
                if (!ProcessStepCalibXeShel.ProcessCalibrationDetection(
                    order                             : Commons.UiContext.Order.Order,
                    spectrum                          : m_data.Spectrum.DATA,
                    parameters_calib_reference        : single_calibration_parameters,
                    params_autocalib_first_pass       : params_autodetection,
                    params_autocalib_full_range       : ParamsCalibX_OrderTarget,
                    tracer                            : Commons.UiContext.Observation.Process.Results.TRACER,
                    result                            : out results)) e.Result = false;
                else
                {
                    /* Update results data */
                    e.Result = true;
                }

                // Results are stored even when detection fails; the pass keeps what was computed.
                // Display and InitUcAdvance read these passes afterwards.
                if (Commons.UiContext.Order.Order == ParamsCalibDetection.Primary.Order) ProcessEshel.ResultsEshel.CalibrationDetection.Primary = results;
                else ProcessEshel.ResultsEshel.CalibrationDetection.Secondary = results;
            }

            }
            finally
            {
                // EndProcess is reached on every path, including an exception.
                process.EndProcess();
            }
        }

        /// <summary>
        /// Completion is posted to the dispatcher so the redraw runs on the UI thread.
        /// </summary>
        public void ProcessFinished (object sender, RunWorkerCompletedEventArgs e)
        {
            Dispatcher.BeginInvoke (System.Windows.Threading.DispatcherPriority.Normal, new Action (delegate ()
            {
                // The Error check comes first because reading Result on a worker that raised an
                // exception throws.
                ProcessFinished (e.Error == null && (bool) e.Result);
            }));
        }

        /// <summary>
        /// Success and failure are handled alike: both just redraw through Refresh.
        /// </summary>
        private void ProcessFinished (bool p_result)
        {
            Refresh ();
        }

        /// <summary>
        /// Commits the typed wavelength to the live detection parameters for the matching pass; for
        /// an order matching neither pass only CentralLambda_ang changes. The set button is reset
        /// even when parsing fails.
        /// </summary>
        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            double value;
            if (RallazoConvert.TryParse(textbox_central_lambda.Text, out value))
            {
                CentralLambda_ang = value;
                ProcessStepParams_CalibrationDetection_eShel detection_params = ParamsCalibDetection;
                if (Commons.UiContext.Order.Order == ParamsCalibDetection.Primary.Order)
                    detection_params.Primary.CentralLambda_ang = CentralLambda_ang;
                else if (Commons.UiContext.Order.Order == ParamsCalibDetection.Secondary.Order)
                    detection_params.Secondary.CentralLambda_ang = CentralLambda_ang;
            }
            button_set.Background = m_default_background_button;
            button_set.IsEnabled = false;
        }

        private void OnAdvancedParametersChanged (object sender, EventArgs e) { Refresh (); }
        private void OnRefreshRequested (object sender, EventArgs e) { Refresh (); }
        /// <summary>
        /// Draws once the control is loaded, in case SetContext ran before initialization.
        /// </summary>
        private void UserControl_Loaded (object sender, RoutedEventArgs e) { Display (); }
        #endregion

        #region callbacks

        public void OnObservationAccessibilityChanged (object sender, AccessEventArgs args)
        {
            if(IsInitialized) Dispatcher.BeginInvoke (System.Windows.Threading.DispatcherPriority.Normal, new Action (delegate ()
            {
            }));
        }
        #endregion

        /// <summary>
        /// The button is enabled only when this file exists, as checked in SetContext.
        /// </summary>
        private void Button_reference_Click(object sender, RoutedEventArgs e)
        {
            RallazoUiTools.ShellOpenFile(_calibration_reference_filename);
        }

        /// <summary>
        /// Passes the advanced panel the reference lines plus the parameters and results of the
        /// selected pass: auto-detection settings with the limited-range result for the first pass,
        /// the order's CalibX parameters with the full-range result otherwise.
        /// </summary>
        private void InitUcAdvance ()
        {
            if (ParamsCalibDetection == null) return;
            ProcessStepResults_CalibrationPass results_pass; 
            ReferenceOrderDefinition params_pass;
            // Same pass choice as Display: primary when m_order is the primary order, secondary
            // for every other order.
            if (ParamsCalibDetection.Primary.Order == m_order)
            {
                params_pass = ParamsCalibDetection.Primary;
                results_pass = ProcessEshel.ResultsEshel.CalibrationDetection.Primary;
            }
            else
            {
                params_pass = ParamsCalibDetection.Secondary;
                results_pass = ProcessEshel.ResultsEshel.CalibrationDetection.Secondary;
            }
            CalibX_UI_Parameters parameters = new CalibX_UI_Parameters ();
            parameters.CalibrationLines = ProcessEshel.ParamsEshel.CalibrationDetection.ReferencesLines;
            if (radiobutton_firstpass.IsChecked.Value)
            {
                parameters.ParamsCalibX = params_pass.ParamsAutoDetection;
                parameters.ResultsCalibX = results_pass.LimitedRange;
            }
            else
            {
                parameters.ParamsCalibX = ParamsCalibX_OrderTarget;
                parameters.ResultsCalibX = results_pass.FullRange;
            }
            ucAdvance.SetContext(Commons.UiContext, parameters);
        }

        /// <summary>
        /// Switching pass changes which result is drawn and which one the advanced panel shows.
        /// </summary>
        private void Radiobutton_pass_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void Expander_advance_Expanded(object sender, RoutedEventArgs e)
        {
            Refresh ();
        }

        /// <summary>
        /// Replaces the wavelength with the theoretical eShel centre for the order and commits it
        /// through button_set_Click; orders without a theoretical value, or a text box that does
        /// not parse, leave everything unchanged.
        /// </summary>
        private void Button_reset_Click (object sender, RoutedEventArgs e)
        {
            double value;
            if (RallazoConvert.TryParse(textbox_central_lambda.Text, out value))
            {
                if (!OrderTools.TheoricalOrdersCenterLambda_eShel_ang.ContainsKey(Commons.UiContext.Order.Order)) return;
                CentralLambda_ang = OrderTools.TheoricalOrdersCenterLambda_eShel_ang[Commons.UiContext.Order.Order];
                textbox_central_lambda.Text = CentralLambda_ang.ToString("0");
                button_set_Click(sender, e);
            }
        }

        private void Button_validate_Click (object sender, RoutedEventArgs e)
        {
            // Validation only notifies listeners of changed data, passing no payload.
            Commons.NotifyDataChanged (null);
        }

        private void Button_cancel_Click (object sender, RoutedEventArgs e)
        {
            if (OnCancel != null) OnCancel (this, e);
        }
    }
}
