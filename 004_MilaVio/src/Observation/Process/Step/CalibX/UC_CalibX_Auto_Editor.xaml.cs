/*
 * Shows the stacked spectrum profile of one calibration order and its automatic wavelength
 * calibration result, and reruns that calibration step in the background. SetContext has to come
 * first: it stores the context, order number and calibration parameters, picks the reference-lines
 * file, loads the stacked profile from the image library and draws it. Display plots the profile
 * and the pixel-to-wavelength coefficients, and when the advanced expander is open it adds the
 * continuum-corrected spectrum, the continuum, the threshold, the wavelength bounds and the line
 * markers. A run request from either button disables the control, runs the calibX or echelleCalibX
 * step on a BackgroundWorker, and re-enables and refreshes the control on the dispatcher when the
 * worker finishes. Advanced-parameter edits paint the validate button coral until validate
 * restores it and notifies listeners.
 */
using MathNet.Numerics.LinearRegression;
using OxyPlot;
using MilaVio.Algorithms.AutomaticCalibration.Parameters;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.Lines;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MilaVio.Observation.Process.Step.CalibX
{
    /// <summary>
    /// Logique d'interaction pour UC_CalibX_Auto_Editor.xaml
    /// </summary>
    public partial class UC_CalibX_Auto_Editor : UserControl
    {
        /// <summary>
        /// Created in the constructor with OnObservationAccessibilityChanged as its callback, and
        /// kept for the control's lifetime.
        /// </summary>
        private UcCommons m_commons;
        public UcCommons Commons
        {
            get { return m_commons; }
            // Assigning Commons copies only the Viewer onto the existing instance, so the callback
            // and UiContext already held in m_commons stay in place.
            set { m_commons.Viewer = value.Viewer; }
        }
        private Brush m_brush_default_background_button;
        public event EventHandler OnCancel;

        #region DATA

        /// <summary>
        /// Spectrum is the member this control replaces: SetContext loads it from the stack-step
        /// image, and Display plots it or treats null as "nothing to show".
        /// </summary>
        class ComputeData
        {
            public CalibX_AutoResults Results = new CalibX_AutoResults();
            public RallazoImageProcess Spectrum = new RallazoImageProcess();
            public RallazoImageAcq Image = new RallazoImageAcq();
        }
        private ComputeData m_data = new ComputeData();
        /// <summary>
        /// Stays -1 until SetContext copies the order number from the context.
        /// </summary>
        private int m_order = -1;

        /// <summary>
        /// Because SetContext casts with 'as', any other parameter type leaves this null, and the
        /// three derived properties below then return null as well.
        /// </summary>
        private CalibX_UI_Parameters ParametersCalibrationUI { get; set; }
        private StepParams_CalibrationParameters ParamsCalibX => ParametersCalibrationUI?.ParamsCalibX;
        private ProcessStepResults_CalibrationX_SingleOrder ResultCalibX => ParametersCalibrationUI?.ResultsCalibX;
        private LinesSet CalibrationLines => ParametersCalibrationUI?.CalibrationLines;

        #endregion

        public UC_CalibX_Auto_Editor()
        {
            m_commons = new UcCommons(OnObservationAccessibilityChanged);

            InitializeComponent();

            LoadStrings();

            // Kept so that Button_validate_Click can restore the colour after
            // OnAdvancedParametersChanged has painted the button coral.
            m_brush_default_background_button = button_validate.Background;

            // The advanced panel's run action shares this control's run handler, so both start the
            // same background computation.
            ucAdvance.OnRun += Button_run_Click;
            ucAdvance.Commons.DataChanged += OnAdvancedParametersChanged;
            ucAdvance.OnDisplayRefreshRequested += OnRefreshRequested;
        }

        /// <summary>
        /// Load UI string
        /// </summary>
        private void LoadStrings()
        {
            button_reference.Content = RallazoStrings.UC_Calibration_ShowReference;
            button_validate.Content = RallazoStrings.Validate;
            button_cancel.Content = RallazoStrings.Win_Wavelength_buttonCancel;

            label_advance.Content = RallazoStrings.UC_Calibration_Advance;
            button_run.Content = RallazoStrings.UC_NavigateBasketProcess_buttonCompute;
        }

        /// <summary>
        /// Set the context when opening the window
        /// </summary>
        /// <param name="context"></param>
        /// <param name="parameters"></param>
        public void SetContext(UiContext_Observation context, object parameters)
        {
            Commons.UiContext = context;
            m_order = context.Order.Order;
            ParametersCalibrationUI = parameters as CalibX_UI_Parameters;

            // ArNe is the default reference file and echelle processes use ThAr instead; the
            // reference button is enabled only when the chosen file exists on disk.
            _calibration_reference_filename = RallazoConfig.INSTANCE.CalibrationReferenceFile_ArNe;

            if (context.Observation.Process.ProcessIdentifier.IsEchelle())
                _calibration_reference_filename = RallazoConfig.INSTANCE.CalibrationReferenceFile_ThAr;


            button_reference.IsEnabled = File.Exists(_calibration_reference_filename);

            // Set context time in advance UI
            ucAdvance.SetContext(Commons.UiContext, parameters);

            // Without calibration parameters the advanced panel still receives the context, but no
            // profile is loaded and nothing is drawn.
            if (ParamsCalibX == null) return;

            // get spectrum profile from basket and image if order computed
            m_data.Spectrum = GetImage(m_order, ERallazoProcessStep.stack);

            if (ParamsCalibX == null) return;

            // compute data and display results
            Display();
        }
        public void Refresh()
        {
            // Skips the redraw when the XAML is not loaded yet or no observation is open;
            // UserControl_Loaded draws later in the first case.
            if (!IsInitialized || Commons.UiContext.Observation == null)
                return;

            // compute data and display results
            Display();
        }

        /// <summary>
        /// Builds the file name from the calib-object basket's header id, step, body index and
        /// order, and returns an empty string when there is no observation or no such basket.
        /// </summary>
        private string GetImageName(int order, ERallazoProcessStep step = ERallazoProcessStep.blaze)
        {
            if (Commons.UiContext?.Observation == null) return "";

            string image_name = "";

            RallazoBasket basket_calib_object = Commons.UiContext.Observation.Baskets.GetBasket_CalibObject();
            int body_index = -1;
            // Steps before stack use body index 0; stack and all later steps pass -1.
            if (step < ERallazoProcessStep.stack) body_index = 0;

            if (basket_calib_object != null)
                image_name = Commons.UiContext.Observation.Process.GetFilename(basket_calib_object.Header.Id, step, body_index, order);

            return image_name;
        }
        /// <summary>
        /// Get processed image
        /// </summary>
        /// <param name="order"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        private RallazoImageProcess GetImage(int order, ERallazoProcessStep step = ERallazoProcessStep.blaze)
        {
            RallazoImageProcess image;
            // Null is returned whenever the library cannot supply the image, and Display takes a
            // null spectrum to mean there is nothing to plot.
            if (!RallazoImageLibrary.Instance.GetImage(GetImageName(order, step), out image))
                return null;

            return image;
        }

        #region UI interface

        /// <summary>
        /// Starting index for annotation ids; Display increments it for each line it adds, so every
        /// annotation gets its own id.
        /// </summary>
        private readonly int ui_button_index = 10;
        
        /// <summary>
        /// Display result
        /// </summary>
        private void Display()
        {
            //  Frame is not loaded : wait of init for UI refresh
            if (!this.IsInitialized) return;

            ucAdvance.ShowMinimalInterface = true;                      // show only wavelength list

            ucProfil.RemoveAll();

            // With no profile the run button is disabled and the plot stays empty; the early
            // return also skips the IsEnabled reset below.
            if (m_data.Spectrum == null)
            {
                button_run.IsEnabled = false;
                return;
            }

            this.IsEnabled = true;

            // Curve 1 is the raw stacked profile, but its legend uses the file name built for the
            // default blaze step, not the stack step.
            ucProfil.SetCurve(1, m_data.Spectrum, new FileInfo(GetImageName(m_order)).Name, EAduUnit.Unknown);

            // With no calibration result the coefficient table is cleared and given NaN as RMS,
            // and only the raw profile is shown.
            if (ResultCalibX == null)
            {
                uc_coefficients.SetSource(new double[] { }, double.NaN);
                ucProfil.uc_display_curve.OxyplotModel.RefreshDisplay();
                return;
            }

            uc_coefficients.SetSource(ResultCalibX.PixelToLambdaCoefficients, ResultCalibX.RMS);
            
            int overlay_index = ui_button_index;

            double max_profile = 0;
            foreach (double d in m_data.Spectrum.DATA)
                if (max_profile < d) max_profile = d;

            ucAdvance.Refresh();

            ucProfil.ClearAnnotations();

            // Overlays are drawn only while the advanced expander is open; expanding it calls
            // Refresh to add them.
            if (expander_advance.IsExpanded)
            {
                RallazoImageProcess overlay;

                // The raw profile is copied as a template and its DATA replaced, so the overlay
                // keeps the profile's other settings; the raw curve 1 is hidden only when the
                // corrected spectrum has data.
                overlay = new RallazoImageProcess(m_data.Spectrum);
                overlay.DATA = ResultCalibX.Calibration.Spectrum;

                ucProfil.SetCurve(0, overlay, "continuum-corrected", EAduUnit.Unknown);

                if (overlay.DATA.Length != 0)
                    ucProfil.ShowCurve(1, false);

                // Separate continuum
                overlay = new RallazoImageProcess(m_data.Spectrum);
                overlay.DATA = ResultCalibX.Calibration.Continuum;
                if (overlay.DATA.Length != 0)
                    ucProfil.SetCurve(6, overlay, "Continuum", EAduUnit.Unknown);


                // The detection threshold is drawn as a line only when it is positive.
                if (ResultCalibX.Calibration.LinesDetectionThreshold > 0)
                    ucProfil.SetAnnotationAxialLine(3, overlay_index++, false, ResultCalibX.Calibration.LinesDetectionThreshold, -1,
                        LineStyle.Solid, RallazoStrings.UcCalibXeShelTool_Threshold, false, Brushes.BlueViolet);


                // lambda min max
                if (ResultCalibX.MinLambda > 0 && ResultCalibX.PixelToLambdaCoefficients.Length > 0)
                {
                    // Converts the wavelength bounds to pixel positions, searching pixels 0 to
                    // length-1; for a 2000-pixel profile the call passes 0, 1999 and 200.
                    double pixel_min = CalibX_auto.find_pixel(ResultCalibX.MinLambda, ResultCalibX.PixelToLambdaCoefficients, 0, m_data.Spectrum.DATA.Length - 1, m_data.Spectrum.DATA.Length / 10);
                    double pixel_max = CalibX_auto.find_pixel(ResultCalibX.MaxLambda, ResultCalibX.PixelToLambdaCoefficients, 0, m_data.Spectrum.DATA.Length - 1, m_data.Spectrum.DATA.Length / 10);

                    // Bound positions are shifted by one pixel before drawing, and identified
                    // reference pixels get the same shift below, while LinesFound positions are
                    // drawn unshifted.
                    ucProfil.SetAnnotationAxialLine(4, overlay_index++, true, pixel_min - 1, 2,
                        LineStyle.Solid, true, RallazoStrings.UCWT_eShel_Lambda, "Min lambda", true, Brushes.BlueViolet);

                    ucProfil.SetAnnotationAxialLine(4, overlay_index++, true, pixel_max - 1, 2,
                        LineStyle.Solid, "Max lambda", true, Brushes.BlueViolet);
                }

                int ANNOTATION_ID = 5;
                //pixel lines found
                if (ucAdvance.radiobutton_detectedLines.IsChecked.HasValue && ucAdvance.radiobutton_detectedLines.IsChecked.Value)
                {
                    // The detected-lines option marks every line found, labelled with its pixel
                    // position; otherwise each identified reference line is labelled with the
                    // wavelength at the same index in ReferenceLine_lambda_found.
                    for (int i = 0; i < ResultCalibX.LinesFound.Length; i++)
                        ucProfil.SetAnnotationAxialLine(ANNOTATION_ID, overlay_index++, true, ResultCalibX.LinesFound[i], -1,
                            LineStyle.Dash, true, RallazoStrings.UC_CalibX_eShel_Advance_LinesFound, ResultCalibX.LinesFound[i].ToString("0.###"), false, Brushes.LightSkyBlue);
                }
                else for (int i = 0; i < ResultCalibX.ReferenceLine_Identified_Pixel.Length; i++)
                ucProfil.SetAnnotationAxialLine(ANNOTATION_ID, overlay_index++, true, ResultCalibX.ReferenceLine_Identified_Pixel[i] - 1, -1,
                    LineStyle.Dash, true, RallazoStrings.UC_CalibX_eShel_Advance_LinesFound, ResultCalibX.ReferenceLine_lambda_found[i].ToString("0.###"), false, Brushes.LightSkyBlue);


            }
            ucProfil.uc_display_curve.OxyplotModel.RefreshDisplay();
        }

        private void Button_run_Click(object sender, RoutedEventArgs e)
        {
            // The control stays disabled while the step runs; ProcessFinished enables it again, or
            // Process does so if the process cannot be started.
            IsEnabled = false;
            Process(BasketId.Object1);
        }
        #endregion

        #region Compute

        /// <summary>
        /// Process
        /// </summary>
        /// <param name="basket_identifier"></param>
        private void Process(BasketId basket_identifier)
        {
            if (Commons.UiContext.Observation == null) return;

            ObsProcess process = Commons.UiContext.Observation.GetComputeProcess();

            // If the process cannot be started, no worker is launched and the control is enabled
            // again.
            if (!process.StartProcess()) { IsEnabled = true; return; }

            // The worker receives the started process as its argument, so Compute and EndProcess
            // act on the same object.
            var bw = new BackgroundWorker();

            bw.DoWork += Compute;
            bw.RunWorkerCompleted += ProcessFinished;
            bw.RunWorkerAsync(process);
        }
        /// <summary>
        /// Runs on the worker thread and reads Commons.UiContext from there.
        /// </summary>
        public void Compute(object sender, DoWorkEventArgs e)
        {
            // Thread is different doesn't erase culture effect
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            
            ObsProcess process = (ObsProcess)e.Argument;

            // OrderAll is cleared on the duplicate rather than on the context's own order, so the
            // step is not asked to process every order.
            OrderTarget order = Commons.UiContext.Order.Duplicate();
            order.OrderAll = false;

            // The step always works on the Calibration1 basket image, and echelle processes use
            // the echelle variant of the step.
            ProcessExecContext context = ProcessExecContext.GetContext(
                process.ProcessIdentifier.IsEchelle() ? ERallazoProcessStep.echelleCalibX : ERallazoProcessStep.calibX,
                BasketImageId.GetId(BasketId.Calibration1),
                order);

            try
            {
                e.Result = process.ProcessStep(context);
            }
            finally
            {
                // EndProcess runs whether ProcessStep returns or throws.
                process.EndProcess();
            }
        }

        /// <summary>
        /// Reading e.Result throws when the worker failed, so the Error check must come first; the
        /// short-circuit then treats any failure as false.
        /// </summary>
        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                ProcessFinished(e.Error == null && (bool)e.Result); return;
            }));
        }
        private void ProcessFinished(bool p_result)
        {
            // Re-enables the control and redraws from the current results, whatever the outcome
            // was.
            IsEnabled = true;
            Refresh();
        }
        #endregion

        private void OnAdvancedParametersChanged(object sender, EventArgs e)
        {
            // Coral marks advanced parameters that have changed but are not yet validated.
            button_validate.Background = Brushes.LightCoral;
            Refresh();
        }

        private void OnRefreshRequested(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Covers the case where SetContext ran before the XAML was initialized and Display
        /// returned early.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Display();
        }

        /// <summary>
        /// Handle file changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (!IsInitialized) return;

            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                return;
            }));
        }
        private string _calibration_reference_filename = "";

        /// <summary>
        /// Opens the reference file chosen in SetContext with the shell's default handler for that
        /// file type.
        /// </summary>
        private void Button_reference_Click(object sender, RoutedEventArgs e)
        {
            RallazoUiTools.ShellOpenFile(_calibration_reference_filename);
        }

        private void Expander_advance_Expanded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void Button_validate_Click(object sender, RoutedEventArgs e)
        {
            // Clears the unvalidated marker and tells the Commons listeners that the data changed,
            // passing no payload.
            button_validate.Background = m_brush_default_background_button;

            Commons.NotifyDataChanged(null);
        }

        private void Button_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Raises OnCancel only when someone has subscribed to it.
            if (OnCancel != null) OnCancel(this, e);
        }
    }
}
