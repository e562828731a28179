/*
 * Hosts the user interface for a two-pass automatic wavelength calibration, with a profile plot of
 * a 1D spectrum and editors for detection, correlation and pass settings. SetObservation reads
 * default and current calibration settings from an observation's process (single-order automatic
 * for Alpy600 and Lisa, two-pass for Uvex). It then loads the calibration object's stacked
 * spectrum and 2D geometry image and passes everything to SetContext, which fills the child
 * controls and calls Display to redraw the plot. Run executes AutomaticCalibrationProcess_TwoPass
 * on a BackgroundWorker, and the completion is sent back to the dispatcher, fed through SetContext
 * and reported by RunFinished. Parameter edits are staged: an edit turns the matching Set button
 * LightCoral and enables it, and only a click on Set writes the value into TwoPassParameters.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using OxyPlot;

using MilaVio.Algorithms.AutomaticCalibration.Parameters;
using MilaVio.Algorithms.AutomaticCalibration.Process;
using MilaVio.Algorithms.AutomaticCalibration.Results;
using MilaVio.Common.Context;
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
    /// <summary>
    /// Logique d'interaction pour UC_AutomaticCalibration_TwoPass.xaml
    /// </summary>
    public partial class UC_AutomaticCalibration_TwoPass : UserControl, IUI_Calibration
    {
        /// <summary>
        /// Raised on the UI thread when a run ends: false if the worker threw, otherwise true only
        /// when pass 2 produced more than one polynomial coefficient.
        /// </summary>
        public event EventHandler<bool> RunFinished;

        /// <summary>
        /// Working parameters that the Set buttons edit and that Run hands to the process;
        /// SetContext replaces this with the result of Duplicate() on the supplied parameters.
        /// </summary>
        public TwoPassAutoCalibrationParameters TwoPassParameters = new TwoPassAutoCalibrationParameters();
        /// <summary>
        /// Source for the three factory-reset handlers; SetObservation rebuilds it from the process
        /// definition's default calibX step parameters.
        /// </summary>
        public TwoPassAutoCalibrationParameters DefaultParameters = new TwoPassAutoCalibrationParameters();
        /// <summary>
        /// Per-pass results; Display plots whichever pass the results tab selects, and
        /// GetCalibrationCoefficients reads only pass 2.
        /// </summary>
        public AutoCalibrationPassResults Results_Pass_1 = new AutoCalibrationPassResults();
        public AutoCalibrationPassResults Results_Pass_2 = new AutoCalibrationPassResults();

        public LinesSet ReferenceLines = new LinesSet();
        public RallazoImageProcess Spectrum = new RallazoImageProcess();
        public RallazoImageAcq Spectrum_2D = new RallazoImageAcq();

        /// <summary>
        /// Reference atlas opened by button_reference; the button is enabled only when this path
        /// exists at the time SetContext runs.
        /// </summary>
        private string m_calibration_reference_filename = "";
        /// <summary>
        /// Captured in the constructor before any Set button is turned LightCoral, so applying
        /// parameters can restore the normal look.
        /// </summary>
        private Brush m_brush_default_background_button;

        /// <summary>
        /// First annotation id used by Display; each annotation it adds takes the next id, e.g.
        /// threshold 10, min lambda 11, max lambda 12, then detected lines from 13 upward.
        /// </summary>
        private readonly int ui_button_index = 10;

        // Curve ids and annotation groups of the profile display (as in UC_AutomaticCalibration).
        private enum CURVE_INDEX { ICURVE_S_NM_SMOOTHED_CONTINUUM_CORRECTED = 0, ICURVE_S_NM_SPECTRUM = 1, ICURVE_PIX_ADU_EXTRACTED_SMOOTHED_SPECTRUM = 2 }
        /// <summary>
        /// Axis ids passed to the annotation calls; IAXISX3 also serves as the colour index of the
        /// line markers.
        /// </summary>
        private enum AXE { IAXISX1 = 3, IAXISX2 = 4, IAXISX3 = 5 }

        public UC_AutomaticCalibration_TwoPass()
        {
            InitializeComponent();
            LoadStrings();

            // Read from button_reference and reused as the neutral background for every Set
            // button.
            m_brush_default_background_button = button_reference.Background;

            // Set events
            uc_results_pass_1.ShowDetectedLines += OnShowLines_Pass1;
            // Toggling line display in either result panel only triggers a redraw; Display reads
            // the checkboxes itself.
            uc_results_pass_2.ShowDetectedLines += OnShowLines_Pass2;
        }

        /// <summary>
        /// Fills every caption and tooltip from the localized string table.
        /// </summary>
        private void LoadStrings()
        {
            label_reference_lines.Content = RallazoStrings.UC_CalibXParamsHeaderRefLines;

            groupbox_pass1_parameters.Header     = string.Format(RallazoStrings.PassXParameters, 1);
            groupbox_pass1_parameters.ToolTip    = RallazoStrings.CalibrationPass1;
            label_pass1_range.Content         = RallazoStrings.RangeAngstrom;
            label_pass1_range.ToolTip         = RallazoStrings.UcCalibrationTwoPass_Pass1_Parameters;
            label_pass1_central_wavelength.Content = RallazoStrings.CentralWavelength;
            label_pass1_central_wavelength.ToolTip = RallazoStrings.UcCalibrationTwoPass_Pass1_Parameters;
            button_set_pass_1_parameters.Content   = RallazoStrings.Camera_UCSettings_buttonSet;

            groupbox_pass2_parameters.Header        = string.Format(RallazoStrings.PassXParameters, 2);
            label_range_scope.Content               = RallazoStrings.ReferenceLinesScope;
            button_set_pass_2_parameters.Content    = RallazoStrings.Camera_UCSettings_buttonSet;
            button_reset_pass_2_parameters.Content  = RallazoStrings.FactoryReset;
            
            groupbox_lines_detection.Header           = RallazoStrings.LinesDetection;
            button_set_detection_parameters.Content   = RallazoStrings.Camera_UCSettings_buttonSet;
            button_reset_detection_parameters.Content = RallazoStrings.FactoryReset;

            groupbox_lines_correlation.Header           = RallazoStrings.LinesAssociation;
            button_set_correlation_parameters.Content   = RallazoStrings.Camera_UCSettings_buttonSet;
            button_reset_correlation_parameters.Content = RallazoStrings.FactoryReset;

            button_reference.Content = RallazoStrings.UC_Calibration_ShowReference_short;

            label_parameters.Content         = RallazoStrings.Parameters;
            groupbox_results.Header          = RallazoStrings.UC_CalibX_eShel_Advance_Results;
            groupbox_results_advance.Header  = RallazoStrings.UC_Calibration_Advance;
            // The chained assignment gives the label and the tab header the same text, e.g. the
            // Pass string followed by " 1".
            label_pass1.Content              = tabitem_pass1.Header = RallazoStrings.Pass + " 1";
            label_pass2.Content              = tabitem_pass2.Header = RallazoStrings.Pass + " 2";
        }

        #region CONTEXTE

        /// <summary>
        /// Central entry point that installs a full calibration context and redraws; used both by
        /// SetObservation and after a run completes.
        /// </summary>
        public void SetContext(RallazoImageProcess spectrum,
                               RallazoImageAcq spectrum_2D,
                               TwoPassAutoCalibrationParameters parameters,
                               TwoPassAutoCalibrationParameters default_parameters,
                               LinesSet reference_lines,
                               string calibration_reference_filename,
                               AutoCalibrationPassResults results_pass_1,
                               AutoCalibrationPassResults results_pass_2)
        {
            m_calibration_reference_filename = calibration_reference_filename;
            // Evaluated only here, so a reference file created later stays unavailable until the
            // next SetContext.
            button_reference.IsEnabled       = File.Exists(m_calibration_reference_filename);

            // Parameters
            TwoPassParameters = parameters.Duplicate();
            // Kept as given; the reset handlers call Duplicate on the sub-parameters they take
            // from it.
            DefaultParameters = default_parameters;
            ReferenceLines    = reference_lines.Duplicate();

            Spectrum    = spectrum;
            Spectrum_2D = spectrum_2D;

            // "0.##" shows at most two decimals (1000.456 becomes "1000.46"); the central
            // wavelength keeps three.
            textbox_scope_range.Text            = TwoPassParameters.FirstPassRangeScope_ang.ToString("0.##");
            textbox_central_wavelength.Text     = TwoPassParameters.FirstPassCentralWavelenght_ang.ToString("0.###");
            textbox_pass2_lines_range_scope_pct.Text = TwoPassParameters.Range_pct.ToString("0.##");

            ucDetectionParameters.SetSource(TwoPassParameters.LinesDetectionParameters);
            ucCorrelationParameters.SetSource(TwoPassParameters.LinesCorrelationParameters);
            ucReferenceLines.SetSource(ReferenceLines);

            // Results
            Results_Pass_1 = results_pass_1;
            Results_Pass_2 = results_pass_2;

            // The overview and detail panels of a pass are bound to the same results object.
            uc_results_pass_1_overview.SetSource(results_pass_1);
            uc_results_pass_1         .SetSource(results_pass_1);

            uc_results_pass_2_overview.SetSource(results_pass_2);
            uc_results_pass_2         .SetSource(results_pass_2);

            Display();
        }

        /// <summary>
        /// Public redraw hook; ignored until the control has finished initializing.
        /// </summary>
        public void Refresh()
        {
            if (!IsInitialized) return;

            Display();
        }

        /// <summary>
        /// The bool argument is not needed because Display queries the panel checkboxes directly.
        /// </summary>
        private void OnShowLines_Pass1(object sender, bool show_detected_lines)
        {
            Display();
        }

        private void OnShowLines_Pass2(object sender, bool show_detected_lines)
        {
            Display();
        }

        /// <summary>
        /// Rebuilds the whole plot: spectrum curves, central-area shading, detection threshold,
        /// wavelength limits and line markers of the selected pass.
        /// </summary>
        private void Display()
        {
            if (!IsInitialized)
                return;

            ucProfil.RemoveAll();
            // Display re-enables the control on every redraw.
            IsEnabled = true;

            // Spectrum
            ucProfil.SetCurve((int)CURVE_INDEX.ICURVE_S_NM_SPECTRUM, Spectrum, "calibrated spectrum", EAduUnit.Unknown);
            // Local counter that hands out annotation ids for this redraw.
            int display_index = ui_button_index;

            ucProfil.ClearAnnotations();
            {
                // Central wavelength area
                double center = Spectrum.Width / 2;
                double range = Spectrum.Width / 4;
                var lambda_min = center - range;
                var lambda_max = center + range;
                ucProfil.SetAnnotationColumn(-1, 5000, center, (int)range, RallazoStrings.CentralLambdaArea, RallazoStrings.CentralLambdaArea, 270, System.Windows.Media.Brushes.WhiteSmoke);
            }

            // Built from Spectrum with its copy constructor; when it holds data, the plain
            // spectrum curve is hidden so only one of the two is shown.
            var continuum_corrected_spectrum = new RallazoImageProcess(Spectrum);
            ucProfil.SetCurve((int)CURVE_INDEX.ICURVE_S_NM_SMOOTHED_CONTINUUM_CORRECTED, continuum_corrected_spectrum, "continuum-corrected", EAduUnit.Unknown);
            if (continuum_corrected_spectrum.DATA.Length != 0)
                ucProfil.ShowCurve((int)CURVE_INDEX.ICURVE_S_NM_SPECTRUM, false);

            // Tab index 0 shows pass 1; any other index shows pass 2.
            bool show_pass_1 = tabcontrol_results.SelectedIndex == 0;
            var displayed_results = show_pass_1 ? Results_Pass_1 : Results_Pass_2;

            // Threshold
            if (displayed_results.LinesDetectionThreshold > 0) // This can be empty for pass2
                ucProfil.SetAnnotationAxialLine((int)AXE.IAXISX1, display_index++, false, displayed_results.LinesDetectionThreshold, -1,
                                                OxyPlot.LineStyle.Solid,
                                                RallazoStrings.UcCalibXeShelTool_Threshold, false, System.Windows.Media.Brushes.BlueViolet);

            // Wraps the pass's 1D array as a one-row image so the profile control can plot it as a
            // curve; an empty array gives a zero-width image.
            ucProfil.SetCurve((int)CURVE_INDEX.ICURVE_PIX_ADU_EXTRACTED_SMOOTHED_SPECTRUM, new RallazoImageProcess { DATA = displayed_results.Spectrum, Height = 1, Width = displayed_results.Spectrum.Length }, "Smoothed", EAduUnit.Unknown);

            // Shown only when the pass actually stored a spectrum.
            if (displayed_results.Spectrum.Length != 0)
                ucProfil.ShowCurve((int)CURVE_INDEX.ICURVE_PIX_ADU_EXTRACTED_SMOOTHED_SPECTRUM, true);

            // Evaluates the pass's calibration polynomial at pixel 1 and at pixel Width to get the
            // wavelengths at both ends of the spectrum.
            var first_lambda = AutomaticCalibrationProcess.polynome(1, displayed_results.Coefficients);
            var last_lambda = AutomaticCalibrationProcess.polynome(Spectrum.Width, displayed_results.Coefficients);

            // Maps those wavelengths back to pixel positions over 0..Length-1; the last argument
            // is Length/10, e.g. 200 for 2000 samples.
            var min_lambda_pix = AutomaticCalibrationProcess.find_pixel(first_lambda, displayed_results.Coefficients, 0, Spectrum.DATA.Length-1, Spectrum.DATA.Length / 10);
            var max_lambda_pix = AutomaticCalibrationProcess.find_pixel(last_lambda,  displayed_results.Coefficients, 0, Spectrum.DATA.Length-1, Spectrum.DATA.Length / 10);

            // The one-pixel shift matches the 1-based pixel convention used when evaluating the
            // polynomial at pixel 1 and Width.
            ucProfil.SetAnnotationAxialLine((int)AXE.IAXISX2, display_index++, true, min_lambda_pix - 1, 2, LineStyle.Solid, true, RallazoStrings.UCWT_eShel_Lambda, "Min lambda", true, System.Windows.Media.Brushes.BlueViolet);
            ucProfil.SetAnnotationAxialLine((int)AXE.IAXISX2, display_index++, true, max_lambda_pix - 1, 2, LineStyle.Solid, "Max lambda", true, System.Windows.Media.Brushes.BlueViolet);

            int color_index = (int) AXE.IAXISX3;
            // With association display off, every detected line is marked and labelled with its
            // pixel position; with it on, only lines used in the association are marked, one pixel
            // lower, and labelled with their matched wavelength.
            bool show_association_results = true;
            if (show_pass_1)
            {
                if (uc_results_pass_1.checkbox_show_association.IsChecked.Value == false)
                    show_association_results = false;
            }
            else
            {
                if (uc_results_pass_2.checkbox_show_association.IsChecked.Value == false)
                    show_association_results = false;
            }
            if (show_association_results == false)
                for (int i = 0; i < displayed_results.DetectedLines_pixel.Length; i++)
                    ucProfil.SetAnnotationAxialLine(color_index, display_index++, true, displayed_results.DetectedLines_pixel[i], -1, LineStyle.Dash, true, RallazoStrings.UC_CalibX_eShel_Advance_LinesFound, displayed_results.DetectedLines_pixel[i].ToString("0.###"), false, System.Windows.Media.Brushes.LightSkyBlue);
            else
                for (int i = 0; i < displayed_results.RaiesDetExploiteesPix.Length; i++)
                    ucProfil.SetAnnotationAxialLine(color_index, display_index++, true, displayed_results.RaiesDetExploiteesPix[i]-1, -1, LineStyle.Dash, true, RallazoStrings.UC_CalibX_eShel_Advance_LinesFound, displayed_results.RaiesDetExploiteesLam[i].ToString("0.###"), false, System.Windows.Media.Brushes.LightSkyBlue);

            // A single refresh after all curves and annotations have been set.
            ucProfil.uc_display_curve.OxyplotModel.RefreshDisplay();
        }

        private void OnAdvancedParametersChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        private void OnRefreshRequested(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Draws the plot once the control has been loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Display();
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (IsInitialized)
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                }));
        }

        #endregion

        #region PARAMETERS

        /// <summary>
        /// Opens the reference atlas file through the operating-system shell.
        /// </summary>
        private void Button_reference_Click(object sender, RoutedEventArgs e)
        {
            RallazoUiTools.ShellOpenFile(m_calibration_reference_filename);
        }

        /// <summary>
        /// Applies the detection parameters: copies them from the editor into the working set and
        /// returns the button to its neutral, disabled state.
        /// </summary>
        private void button_set_detection_parameters_Click(object sender, RoutedEventArgs e)
        {
            TwoPassParameters.LinesDetectionParameters = ucDetectionParameters.GetParameters().Duplicate();
            button_set_detection_parameters.Background = m_brush_default_background_button;
            button_set_detection_parameters.IsEnabled = false;
        }

        /// <summary>
        /// Same apply pattern as for detection, for the correlation parameters.
        /// </summary>
        private void button_set_correlation_parameters_Click(object sender, RoutedEventArgs e)
        {
            TwoPassParameters.LinesCorrelationParameters = ucCorrelationParameters.GetParameters().Duplicate();
            button_set_correlation_parameters.Background = m_brush_default_background_button;
            button_set_correlation_parameters.IsEnabled = false;
        }

        private void button_changeReferenceLines_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Any edit in the detection editor marks its Set button as pending.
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

        /// <summary>
        /// Two handlers for different event argument types; both ignore the argument and take the
        /// editor's current LinesSet.
        /// </summary>
        private void ucReferenceLines_LinesChanged(object sender, LinesSet e)
        {
            ReferenceLines = ucReferenceLines.LinesSet;
        }

        private void ucReferenceLines_LinesChanged(object sender, object e)
        {
            ReferenceLines = ucReferenceLines.LinesSet;
        }

        #endregion

        #region RUN

        /// <summary>
        /// Loads the context parameters.
        /// </summary>
        /// <param name="observation"></param>
        public void SetObservation(RallazoObservation observation, int order = -1)
        {
            // The first switch picks factory defaults and the second loads the observation's
            // current settings; types missing from the first switch leave DefaultParameters
            // unchanged.
            switch (observation.Process.ProcessIdentifier.Type)
            {
                // Alpy600 and Lisa share the single-order automatic calibration settings.
                case ERallazoProcessType.Alpy600:
                case ERallazoProcessType.Lisa:
                    // defaut parameters
                    var p = RallazoRunningContext.Instance.ProcessInventory[observation.Process.ProcessIdentifier].Definition.ProcessStepDefaultParams[-1][ERallazoProcessStep.calibX] as ProcessStepParams_CalibrationX_SingleOrder;
                    // Defaults are replaced only when the default method is automatic; otherwise
                    // the previous DefaultParameters stay.
                    if (p.Method == EWavelengthCalibrationMethod.automatic)
                    {
                        var ad = (p.MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto)?.AutoDetection;

                        // These defaults carry only correlation, detection and Range_pct; the
                        // first-pass range and central wavelength keep the class's own initial
                        // values.
                        DefaultParameters = new TwoPassAutoCalibrationParameters
                        {
                            LinesCorrelationParameters = ad.LinesCorrelationParameters.Duplicate(),
                            LinesDetectionParameters   = ad.LinesDetectionParameters.Duplicate(),
                            Range_pct                  = ad.Range_pct
                        };
                    }

                    break;

                case ERallazoProcessType.Uvex:
                    // defaut parameters    
                    var puvex = RallazoRunningContext.Instance.ProcessInventory[observation.Process.ProcessIdentifier].Definition.ProcessStepDefaultParams[-1][ERallazoProcessStep.calibX] as ProcessStepParams_CalibrationX_SingleOrder;
                    // Uvex defaults already are a TwoPassAutoCalibrationParameters, held in
                    // AutoDetection of the two-pass method parameters.
                    if (puvex.Method == EWavelengthCalibrationMethod.automatic_two_pass)
                    {
                        var ad = puvex.MethodParams as ProcessStepParams_CalibrationX_TwoPass;
                        DefaultParameters = ad.AutoDetection.Duplicate();
                    }
                    break;

                case ERallazoProcessType.eShel:
                    // SetContext is never reached for eShel, because the second switch returns for
                    // it.
                    DefaultParameters = null;
                    break;
            }

            switch (observation.Process.ProcessIdentifier.Type)
            {
                case ERallazoProcessType.Alpy600:
                case ERallazoProcessType.Lisa:
                    // Lisa processes are also read through ObsProcess_Alpy600 here.
                    var alpy = observation.Process as ObsProcess_Alpy600;
                    {
                        // When the stored method parameters are not single-order automatic, a
                        // fresh instance provides the settings and reference lines.
                        var calibrationX = alpy.ParamsAlpy.CalibrationX.MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto;
                        if (calibrationX == null)
                            calibrationX = new ProcessStepParams_CalibrationX_SingleOrder_Auto();

                        // Only these three fields are overwritten; the other fields of
                        // TwoPassParameters keep their current values.
                        TwoPassParameters.LinesDetectionParameters   = calibrationX.AutoDetection.LinesDetectionParameters.Duplicate();
                        TwoPassParameters.LinesCorrelationParameters = calibrationX.AutoDetection.LinesCorrelationParameters.Duplicate();
                        TwoPassParameters.Range_pct                  = calibrationX.AutoDetection.Range_pct;

                        // The stacked 1D spectrum of the calibration object (order -1) and its
                        // geometry-step 2D image (order 0) must both load; otherwise the method
                        // returns before any display update.
                        var filename = observation.Process.GetFilename(observation.Baskets.GetBasket_CalibObject().Header.Id, ERallazoProcessStep.stack, -1);
                        if (!RallazoImageLibrary.Instance.GetImage(filename, out RallazoImageProcess loaded_spectrum))
                            return;

                        filename = observation.Process.GetFilename(observation.Baskets.GetBasket_CalibObject().Header.Id, ERallazoProcessStep.geometry, 0);
                        if (!RallazoImageLibrary.Instance.GetImage(filename, out RallazoImageAcq loaded_spectrum_2D))
                            return;

                        Spectrum    = loaded_spectrum;
                        Spectrum_2D = loaded_spectrum_2D;
                        ReferenceLines = calibrationX.ReferenceLines;
                        // The single-order settings have no first-pass window, so a fixed 1000 Å
                        // scope is used.
                        TwoPassParameters.FirstPassRangeScope_ang = 1000;
                        // Deduce FirstPassCentralWavelenght_ang from reference lines
                        double[] ref_line_wavelengths = ReferenceLines.GetWavelengths();
                        System.Array.Sort(ref_line_wavelengths);

                        // Midpoint of the sorted reference wavelengths, e.g. lines spanning
                        // 4000–7000 Å give 5500 Å; with no reference lines it is 0.
                        TwoPassParameters.FirstPassCentralWavelenght_ang = ref_line_wavelengths.Length == 0 ? 0 : 
                                                                           (ref_line_wavelengths[ref_line_wavelengths.Length - 1] +
                                                                            ref_line_wavelengths[0]) / 2;

                        m_calibration_reference_filename = RallazoConfig.INSTANCE.CalibrationReferenceFile_ArNe;

                        // Pass 1 is seeded with the stored calibration so its polynomial can be
                        // drawn before any run; pass 2 is left unchanged.
                        Results_Pass_1.Coefficients = alpy.ResultsAlpy.CalibrationX.Calibration.Coefficients;
                        Results_Pass_1.RMS          = alpy.ResultsAlpy.CalibrationX.Calibration.RMS;
                    }
                    break;

                case ERallazoProcessType.Uvex:
                    var uvex = observation.Process as ObsProcess_Uvex;
                    {
                        var calibrationX = uvex.ParamsUVEX.CalibrationX.MethodParams as ProcessStepParams_CalibrationX_TwoPass;
                        if (calibrationX == null)
                            calibrationX = new ProcessStepParams_CalibrationX_TwoPass();
                        // Taken as is here; SetContext later installs the result of Duplicate() on
                        // it.
                        TwoPassParameters = calibrationX.AutoDetection;

                        var filename = uvex.GetFilename(observation.Baskets.GetBasket_CalibObject().Header.Id, ERallazoProcessStep.stack, -1);
                        if (!RallazoImageLibrary.Instance.GetImage(filename, out RallazoImageProcess loaded_spectrum))
                            return;

                        filename = uvex.GetFilename(observation.Baskets.GetBasket_CalibObject().Header.Id, ERallazoProcessStep.geometry, 0);
                        if (!RallazoImageLibrary.Instance.GetImage(filename, out RallazoImageAcq loaded_spectrum_2D))
                            return;

                        Spectrum    = loaded_spectrum;
                        Spectrum_2D = loaded_spectrum_2D;
                        ReferenceLines = calibrationX.ReferenceLines;
                        // Subtypes up to and including Uvex_600 use the 600 atlas, and every later
                        // subtype uses the 1200 atlas. This depends on the numeric order of the
                        // Uvex subtypes.
                        if (observation.Process.ProcessIdentifier.Subtype <= RallazoProcessId.Uvex_600.Subtype)
                            m_calibration_reference_filename = RallazoConfig.INSTANCE.CalibrationReferenceFile_ArNe_Uvex_600;
                        else
                            m_calibration_reference_filename = RallazoConfig.INSTANCE.CalibrationReferenceFile_ArNe_Uvex_1200;

                        // Pass 2 is seeded with the stored Uvex calibration and the loaded
                        // spectrum data, so the pass-2 tab plots them before any run.
                        Results_Pass_2.Coefficients = uvex.ResultsUVEX.CalibrationX.Coefficients;
                        Results_Pass_2.RMS          = uvex.ResultsUVEX.CalibrationX.RMS;
                        Results_Pass_2.Spectrum     = Spectrum.DATA;
                    }
                    break;

                case ERallazoProcessType.eShel:
                case ERallazoProcessType.Whoppshel:
                case ERallazoProcessType.Polarimetry:
                    return; // No calibration

                default:
                    return;
            }

            // Tags the reference lines with the instrument type before they are pushed to the
            // editors.
            ReferenceLines.Instrument = new RallazoProcessType(observation.Process.ProcessIdentifier.Type);
            // Pushes the collected fields back through SetContext so the child controls and plot
            // show the loaded observation.
            SetContext(Spectrum, Spectrum_2D, TwoPassParameters, DefaultParameters, ReferenceLines, m_calibration_reference_filename, Results_Pass_1, Results_Pass_2);
        }
        /// <summary>
        /// Builds the process on the UI thread from the current working parameters, spectrum and
        /// reference lines, then runs it on a background thread.
        /// </summary>
        public void Run()
        {
            AutomaticCalibrationProcess_TwoPass process = new AutomaticCalibrationProcess_TwoPass(Spectrum, TwoPassParameters, ReferenceLines, RallazoLogger.INSTANCE);
            var worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork             += Compute;
            worker.RunWorkerCompleted += ProcessFinished;
            worker.RunWorkerAsync(process);
        }

        /// <summary>
        /// Runs on the worker thread; an exception from Process reaches ProcessFinished as e.Error
        /// through the BackgroundWorker.
        /// </summary>
        public void Compute(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Keep user language for thread
            System.Threading.Thread.CurrentThread.CurrentCulture =
            System.Threading.Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;

            // The argument is the process object passed to RunWorkerAsync.
            var p = (AutomaticCalibrationProcess_TwoPass)e.Argument;
            p.Process();
            e.Result = p;
        }
        /// <summary>
        /// Completion handler; the work is queued on the control's dispatcher before any UI is
        /// touched.
        /// </summary>
        public void ProcessFinished(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                () =>
                {
                    // On failure the previous results stay displayed and RunFinished reports
                    // false.
                    if (e.Error != null)
                    {
                        RunFinished?.Invoke(this, false);
                        return;
                    }
                    ProcessFinished((AutomaticCalibrationProcess_TwoPass)e.Result);
                }));
        }
        /// <summary>
        /// Installs the process's final parameters, lines and both pass results, then reports
        /// success when pass 2 has more than one coefficient.
        /// </summary>
        private void ProcessFinished(AutomaticCalibrationProcess_TwoPass process)
        {
            SetContext(Spectrum, Spectrum_2D, process.CalibrationParameters, DefaultParameters, process.LinesSet, m_calibration_reference_filename, process.ResultsPass1, process.ResultsPass2);
            RunFinished?.Invoke(this, process.ResultsPass2.Coefficients.Length > 1);
        }

        #endregion

        #region RESULTS

        /// <summary>
        /// Returns pass-2 coefficients and RMS; true whenever at least one coefficient exists.
        /// </summary>
        public bool GetCalibrationCoefficients(out double[] coefficients, out double rms)
        {
            coefficients = Results_Pass_2.Coefficients;
            rms = Results_Pass_2.RMS;
            return coefficients.Length != 0;
        }

        // Pass 1

        private void Button_set_pass_1_parameters_Click(object sender, RoutedEventArgs e)
        {
            // Text that does not parse leaves the stored value unchanged, but the button is still
            // reset to neutral.
            if (RallazoConvert.TryParse(textbox_scope_range.Text, out double new_width))
            {
                TwoPassParameters.FirstPassRangeScope_ang = new_width;
            }

            if (RallazoConvert.TryParse(textbox_central_wavelength.Text, out double central_wavelength))
            {
                TwoPassParameters.FirstPassCentralWavelenght_ang = central_wavelength;
            }

            button_set_pass_1_parameters.Background = m_brush_default_background_button;
            button_set_pass_1_parameters.IsEnabled = false;
        }

        /// <summary>
        /// Marks pass 1 as pending unless the text parses to exactly the stored value; unparsable
        /// text always marks it pending.
        /// </summary>
        private void textbox_scope_range_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (RallazoConvert.TryParse(textbox_scope_range.Text, out double new_width_ang))
            {
                if (TwoPassParameters.FirstPassRangeScope_ang == new_width_ang)
                    return;
            }

            button_set_pass_1_parameters.Background = Brushes.LightCoral;
            button_set_pass_1_parameters.IsEnabled = true;
        }

        /// <summary>
        /// Same pending rule as the scope textbox, for the central wavelength.
        /// </summary>
        private void textbox_central_wavelength_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (RallazoConvert.TryParse(textbox_central_wavelength.Text, out double ang))
            {
                if (TwoPassParameters.FirstPassCentralWavelenght_ang == ang)
                    return;
            }

            button_set_pass_1_parameters.Background = Brushes.LightCoral;
            button_set_pass_1_parameters.IsEnabled = true;
        }

        // Pass 2

        private void tabcontrol_results_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switching tabs changes which pass Display plots.
            Display();
        }

        /// <summary>
        /// Same pending rule, applied to the pass-2 range percentage.
        /// </summary>
        private void textbox_pass2_lines_range_scope_pct_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (RallazoConvert.TryParse(textbox_pass2_lines_range_scope_pct.Text, out double new_width))
            {
                if (TwoPassParameters.Range_pct == new_width)
                    return;
            }

            button_set_pass_2_parameters.Background = Brushes.LightCoral;
            button_set_pass_2_parameters.IsEnabled = true;
        }

        /// <summary>
        /// Stores the parsed pass-2 range; unparsable text keeps the old value.
        /// </summary>
        private void button_set_pass_2_parameters_Click(object sender, RoutedEventArgs e)
        {
            if (RallazoConvert.TryParse(textbox_pass2_lines_range_scope_pct.Text, out double new_width))
            {
                TwoPassParameters.Range_pct = new_width;
            }

            button_set_pass_2_parameters.Background = m_brush_default_background_button;
            button_set_pass_2_parameters.IsEnabled = false;
        }

        /// <summary>
        /// Only an OK answer continues; the defaults are written to the working set and the editor
        /// at once, and the Set button is still left pending.
        /// </summary>
        private void button_reset_detection_parameters_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(RallazoStrings.Calibration_FactoryReset_Detection_Warning,
                                RallazoStrings.UCSessionContext_confirmationQuestion,
                                MessageBoxButton.OKCancel)
                != MessageBoxResult.OK)
                return;

            TwoPassParameters.LinesDetectionParameters = DefaultParameters.LinesDetectionParameters.Duplicate();
            ucDetectionParameters.SetSource(TwoPassParameters.LinesDetectionParameters);
            button_set_detection_parameters.Background = Brushes.LightCoral;
            button_set_detection_parameters.IsEnabled = true;
        }
        private void button_reset_correlation_parameters_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(RallazoStrings.Calibration_FactoryReset_Correlation_Warning,
                                RallazoStrings.UCSessionContext_confirmationQuestion,
                                MessageBoxButton.OKCancel)
                != MessageBoxResult.OK)
                return;

            // Same reset flow as for detection, for the correlation parameters.
            TwoPassParameters.LinesCorrelationParameters = DefaultParameters.LinesCorrelationParameters.Duplicate();
            ucCorrelationParameters.SetSource(TwoPassParameters.LinesCorrelationParameters);
            button_set_correlation_parameters.Background = Brushes.LightCoral;
            button_set_correlation_parameters.IsEnabled = true;
        }

        private void button_reset_pass_2_parameters_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(RallazoStrings.Calibration_FactoryReset_Pass2_Warning,
                                RallazoStrings.UCSessionContext_confirmationQuestion,
                                MessageBoxButton.OKCancel)
                != MessageBoxResult.OK)
                return;

            // Resets only the textbox text; Range_pct itself changes when Set is clicked.
            textbox_pass2_lines_range_scope_pct.Text = DefaultParameters.Range_pct.ToString("0.##");
            button_set_pass_2_parameters.Background = Brushes.LightCoral;
            button_set_pass_2_parameters.IsEnabled = true;
        }

        #endregion
    }
}
