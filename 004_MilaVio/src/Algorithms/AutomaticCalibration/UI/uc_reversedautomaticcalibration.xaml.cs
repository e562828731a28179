/*
 * A WPF panel for the reversed automatic wavelength calibration: it plots a one-dimensional
 * spectrum, draws calibration annotations over it, and lets the user edit the line detection
 * parameters, the correlation parameters and the reference lines. SetObservation loads the
 * parameters, the stacked and geometry images and any known coefficients from an Alpy600, Lisa or
 * Uvex process, then passes them to SetContext, which every later refresh relies on. Run starts
 * ReversedAutomaticCalibrationProcess on a BackgroundWorker. Its outcome is routed back through
 * the UI dispatcher into SetContext and reported through RunFinished. Parameters, Results,
 * ReferenceLines, Spectrum and the reference file name are shared by all of these steps, so
 * SetContext or SetObservation should come before Run or Display.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using MilaVio.Algorithms.AutomaticCalibration.Parameters;
using MilaVio.Algorithms.AutomaticCalibration.Process;
using MilaVio.Algorithms.AutomaticCalibration.Process.Identification;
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
    /// <summary>
    /// Logique d'interaction pour UC_ReversedAutomaticCalibration.xaml
    /// </summary>
    public partial class UC_ReversedAutomaticCalibration : UserControl, IUI_Calibration
    {
        /// <summary>
        /// Loads the localized labels, keeps the reference button's default brush and subscribes to
        /// the results panel so toggling detected-line display redraws the plot.
        /// </summary>
        public UC_ReversedAutomaticCalibration()
        {
            this.InitializeComponent();
            this.LoadStrings();

            // Kept so each "set parameters" button can drop back to this brush after being
            // highlighted in LightCoral by a pending edit.
            m_brush_default_background_button = this.button_reference.Background;
            this.uc_results.ShowDetectedLines += this.OnShowLines;
        }

        private void LoadStrings()
        {
            this.button_reference.Content = RallazoStrings.UC_Calibration_ShowReference;
            this.label_advance.Content = RallazoStrings.UC_Calibration_Advance;
        }

        /// <summary>
        /// Raised once per Run: true when the process produced at least one coefficient, false when
        /// it produced none or when the worker threw.
        /// </summary>
        public event EventHandler<bool> RunFinished;
        public event EventHandler OnCancel;

        /// <summary>
        /// Edited by the parameter sub-controls and sent to the process by Run; SetContext replaces
        /// it with parameters.Duplicate().
        /// </summary>
        public AutoCalibrationParameters Parameters = new AutoCalibrationParameters();
        public AutoCalibrationResults Results = new AutoCalibrationResults();

        public LinesSet ReferenceLines = new LinesSet();
        public RallazoImageProcess Spectrum = new RallazoImageProcess();
        public RallazoImageAcq Spectrum_2D = new RallazoImageAcq();

        /// <summary>
        /// Path opened by the reference button; an empty path keeps that button disabled because
        /// File.Exists returns false for it.
        /// </summary>
        private string m_calibration_reference_filename = "";
        /// <summary>
        /// First annotation slot used by Display; each redraw starts again from this value, so slot
        /// numbers are the same on every refresh.
        /// </summary>
        private readonly int ui_button_index = 10;

        /// <summary>
        /// Source of the instrument name written by button_keep_lines_found_Click; it stays at a
        /// blank observation until SetObservation is called.
        /// </summary>
        private RallazoObservation Observation = new RallazoObservation();

        private System.Windows.Media.Brush m_brush_default_background_button;

        #region setter
        /// <summary>
        /// Central entry point that every load path and every finished run passes through. It
        /// stores the inputs, binds the three parameter editors and the results panel to them, and
        /// redraws. The reference lines and parameters go through Duplicate(), but spectrum,
        /// spectrum_2D and results are kept as passed in.
        /// </summary>
        public void SetContext(
            RallazoImageProcess spectrum,
            RallazoImageAcq spectrum_2D,
            AutoCalibrationParameters parameters,
            LinesSet reference_lines,
            string calibration_reference_filename,            
            AutoCalibrationResults results
            )
        {
            m_calibration_reference_filename = calibration_reference_filename;
            this.button_reference.IsEnabled = File.Exists(m_calibration_reference_filename);

            this.Parameters = parameters.Duplicate();

            this.ReferenceLines = reference_lines.Duplicate();
            this.Spectrum = spectrum;
            this.Spectrum_2D = spectrum_2D;

            // The editors are bound to the members of this.Parameters, so the set-parameter
            // buttons later write their values back into that same object.
            this.ucDetectionParameters.SetSource(this.Parameters.LinesDetectionParameters);
            this.ucCorrelationParameters.SetSource(this.Parameters.LinesCorrelationParameters);
            this.ucReferenceLines.SetSource(this.ReferenceLines);

            // Results may be null here; Display then shows an empty results panel instead of
            // annotations.
            this.Results = results;
            this.uc_results.SetSource(results);

            Display();
        }

        /// <summary>
        /// Called by the expander and by parameter-change events; before XAML initialization it
        /// does nothing, because the plot controls are not ready.
        /// </summary>
        public void Refresh()
        {
            if (!this.IsInitialized)
            {
                return;
            }

            Display();
        }
        #endregion

        #region UI
        private void OnShowLines(object sender, bool show_detected_lines)
        {
            Display();
        }

        /// <summary>
        /// Rebuilds the whole plot on each call. Curve 1 is always the spectrum. When the advanced
        /// expander is open and results exist, it also adds curve 0, the calibrated range markers
        /// and one dashed marker per detected line.
        /// </summary>
        private void Display()
        {
            if (!this.IsInitialized)
            {
                return;
            }

            // Clears every curve first so repeated calls don't pile up duplicate curves.
            ucProfil.RemoveAll();

            this.IsEnabled = true;

            // Source, eventuellement après continuum correction
            ucProfil.SetCurve(1, this.Spectrum, "calibrated spectrum", EAduUnit.Unknown);

            // Without results only the raw curve is shown, and the results panel gets an empty
            // results object so it has something to bind to.
            if (this.Results == null)
            {
                this.uc_results.SetSource(new AutoCalibrationResults());
            }
            else
            {
                // Local counter that gives each annotation its own slot, counting up from the
                // field's starting value.
                int ui_button_index = this.ui_button_index;

                ucProfil.ClearAnnotations();

                // Annotations are drawn only while the advanced section is expanded; collapsed,
                // only the spectrum curve remains.
                if (this.expander_advance.IsExpanded)
                {
                    // Courbe avec continuum corrigé en contexte                
                    RallazoImageProcess img_raw = new RallazoImageProcess(this.Spectrum); // local copy                

                    ucProfil.SetCurve(0, img_raw, "continuum-corrected", EAduUnit.Unknown);

                    // When the copy has data, curve 1 is hidden so the two nearly identical curves
                    // don't overlap.
                    if (img_raw.DATA.Length != 0)
                    {
                        ucProfil.ShowCurve(1, false);
                    }

                    // Range
                    double min_lambda_angstrom = AutomaticCalibrationProcess.polynome(1, this.Results.Coefficients);
                    // The polynomial is evaluated at pixel positions 1 and Width, which gives the
                    // wavelengths at the two ends of the spectrum.
                    double max_lambda_angstrom = AutomaticCalibrationProcess.polynome(this.Spectrum.Width, this.Results.Coefficients);

                    // Maps each end wavelength back to a pixel across indices 0 to DATA.Length -
                    // 1; for a 2000-point spectrum that range is 0..1999 and the last argument is
                    // 2000/10 = 200.
                    double pix_min = AutomaticCalibrationProcess.find_pixel(min_lambda_angstrom, this.Results.Coefficients, 0, this.Spectrum.DATA.Length - 1, this.Spectrum.DATA.Length / 10);
                    double pix_max = AutomaticCalibrationProcess.find_pixel(max_lambda_angstrom, this.Results.Coefficients, 0, this.Spectrum.DATA.Length - 1, this.Spectrum.DATA.Length / 10);

                    // The range markers are drawn one pixel left of the found positions, in
                    // violet, with category 4 and a solid style.
                    ucProfil.SetAnnotationAxialLine(4, ui_button_index++, true, pix_min - 1, 2, OxyPlot.LineStyle.Solid, true, RallazoStrings.UCWT_eShel_Lambda, "Min lambda", true, Brushes.BlueViolet);
                    ucProfil.SetAnnotationAxialLine(4, ui_button_index++, true, pix_max - 1, 2, OxyPlot.LineStyle.Solid, "Max lambda", true, Brushes.BlueViolet);

                    // Category value given to every detected-line marker, separate from the 4 used
                    // for the range markers.
                    int raies_interet_types = 5;

                    // The results panel checkbox chooses between all detected peaks and only the
                    // peaks that were used in the solution.
                    if (!this.uc_results.checkbox_show_only_associated.IsChecked.Value)
                    {
                        // Toutes les raies détectées                    
                        for (int i_det = 0; i_det < this.Results.DetectedLines_pixel.Length; ++i_det)
                        {                        
                            // Default label is the pixel position; with the "#.####" format
                            // 523.41237 becomes "523.4124", and a zero value gives an empty label.
                            string lmbda = this.Results.DetectedLines_pixel[i_det].ToString("#.####"); 

                            // Labels come from the association combination only when it has at
                            // least as many entries as there are detected lines. For example, 12
                            // detected lines with 12 combination entries use the combination text,
                            // but with 8 entries they keep the pixel labels, so the index i_det
                            // never runs past the combination array.
                            if (this.Results.Combination.Lines.Length >= this.Results.DetectedLines_pixel.Length)
                            {
                                lmbda = this.Results.Combination.Lines[i_det].ToString();
                            }

                            ucProfil.SetAnnotationAxialLine(raies_interet_types, ui_button_index++, true, this.Results.DetectedLines_pixel[i_det], -1, OxyPlot.LineStyle.Dash, true, RallazoStrings.UC_CalibX_eShel_Advance_LinesFound, lmbda, false, Brushes.LightSkyBlue); }
                    }
                    else
                    {
                        // On affiche juste les raies détectées successfullement
                        for (int i_det = 0; i_det < this.Results.RaiesDetExploiteesPix.Length; ++i_det)
                        {
                            // Used peaks are labelled with their position to three decimals and
                            // drawn one pixel to the left, like the range markers.
                            ucProfil.SetAnnotationAxialLine(raies_interet_types, ui_button_index++, true, this.Results.RaiesDetExploiteesPix[i_det] - 1, -1, OxyPlot.LineStyle.Dash, true, RallazoStrings.UC_CalibX_eShel_Advance_LinesFound, this.Results.RaiesDetExploiteesPix[i_det].ToString("0.###"), false, Brushes.LightSkyBlue);
                        }
                    }
                }
            }

            // The plot model is refreshed once, after all curves and annotations are in place,
            // instead of after each one.
            ucProfil.uc_display_curve.OxyplotModel.RefreshDisplay();
        }

        private void OnAdvancedParametersChanged(object sender, EventArgs e) { Refresh(); }
        private void OnRefreshRequested(object sender, EventArgs e) { Refresh(); }

        /// <summary>
        /// Redraws once the control is in the visual tree, which covers a SetContext call made
        /// before initialization that had returned early.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Display();
        }

        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
            if (this.IsInitialized)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                {
                }));
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Opens the reference file with the shell's default application; the button is enabled
        /// only when SetContext found that file.
        /// </summary>
        private void Button_reference_Click(object sender, RoutedEventArgs e)
        {
            RallazoUiTools.ShellOpenFile(m_calibration_reference_filename);
        }

        private void Expander_advance_Expanded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        #region Validation-Cancellation
        private void Button_validate_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Only notifies listeners; nothing in this control is reset on cancel.
        /// </summary>
        private void Button_cancel_Click(object sender, RoutedEventArgs e)
        {
            if (this.OnCancel != null)
            {
                this.OnCancel(this, e);
            }
        }

        private void textbox_range_scope_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        #endregion

        #region Algorithm
        private void button_show_algoritm_detail_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion
        #endregion

        /// <summary>
        /// Copies the edited detection settings into Parameters, then returns the button to its
        /// default look and disables it until the editor reports another change.
        /// </summary>
        private void button_set_detection_parameters_Click(object sender, RoutedEventArgs e)
        {
            Parameters.LinesDetectionParameters = this.ucDetectionParameters.GetParameters().Duplicate();

            // The LightCoral highlight, set by ucDetectionParameters_ParametersChanged, marks
            // pending edits; restoring the default brush shows they are now applied.
            this.button_set_detection_parameters.Background = m_brush_default_background_button;
            this.button_set_detection_parameters.IsEnabled = false;
        }

        private void button_set_correlation_parameters_Click(object sender, RoutedEventArgs e)
        {
            Parameters.LinesCorrelationParameters = this.ucCorrelationParameters.GetParameters().Duplicate();

            this.button_set_correlation_parameters.Background = m_brush_default_background_button;
            this.button_set_correlation_parameters.IsEnabled = false;
        }

        private void button_changeReferenceLines_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Flags pending detection edits; Parameters is untouched until the set button is clicked.
        /// </summary>
        private void ucDetectionParameters_ParametersChanged(object sender, EventArgs e)
        {
            this.button_set_detection_parameters.Background = Brushes.LightCoral;
            this.button_set_detection_parameters.IsEnabled = true;
        }

        private void ucCorrelationParameters_ParametersChanged(object sender, EventArgs e)
        {
            this.button_set_correlation_parameters.Background = Brushes.LightCoral;
            this.button_set_correlation_parameters.IsEnabled = true;
        }

        /// <summary>
        /// Both overloads replace ReferenceLines with the editor's current set without Duplicate(),
        /// so the next Run uses the editor's lines directly.
        /// </summary>
        private void ucReferenceLines_LinesChanged(object sender, LinesSet e)
        {
            this.ReferenceLines = e;
        }

        private void ucReferenceLines_LinesChanged(object sender, object e)
        {
            this.ReferenceLines = ucReferenceLines.LinesSet;
        }

        #region BackgroundWorker


        #region Observation
        /// <summary>
        /// Copies the auto-calibration settings, the stack and geometry images, the reference file
        /// and any known coefficients for the process type, then hands them to SetContext. Process
        /// types other than Alpy600, Lisa and Uvex return with nothing loaded besides the
        /// observation. The order parameter is not read.
        /// </summary>
        public void SetObservation(RallazoObservation observation, int order = -1)
        {
            this.Observation = observation;

            switch (observation.Process.ProcessIdentifier.Type)
            {
                case ERallazoProcessType.Alpy600:
                case ERallazoProcessType.Lisa:
                    {
                        ObsProcess_Alpy600 real_proc = observation.Process as ObsProcess_Alpy600;

                        ProcessStepParams_CalibrationX_SingleOrder_Auto auto_cal = 
                            real_proc.ParamsAlpy.CalibrationX.MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto;

                        // When the stored method is not the automatic one, default auto settings
                        // are used so the panel still has parameters to show.
                        if (auto_cal == null)
                        {
                            auto_cal = new ProcessStepParams_CalibrationX_SingleOrder_Auto();
                        }

                        this.Parameters.LinesDetectionParameters = auto_cal.AutoDetection.LinesDetectionParameters.Duplicate();
                        this.Parameters.LinesCorrelationParameters = auto_cal.AutoDetection.LinesCorrelationParameters.Duplicate();
                        this.Parameters.Range_pct = auto_cal.AutoDetection.Range_pct;
                        
                        // The one-dimensional spectrum is the calibration object's output of the
                        // stack step.
                        string filename_spectrum = observation.Process.GetFilename(
                           observation.Baskets.GetBasket_CalibObject().Header.Id,
                           ERallazoProcessStep.stack,
                           -1, -1);

                        RallazoImageProcess spectrum;
                        // If either image is not in the library, the method returns before
                        // SetContext; the parameters above have already changed, but Spectrum, the
                        // lines and Results keep their earlier values.
                        if (!RallazoImageLibrary.Instance.GetImage(filename_spectrum, out spectrum))
                        {
                            return;
                        }

                        // 2D reference : d'on vient ?
                        filename_spectrum = observation.Process.GetFilename(
                        observation.Baskets.GetBasket_CalibObject().Header.Id,
                        ERallazoProcessStep.geometry, 0, -1);

                        RallazoImageAcq spectrum_2D;
                        if (!RallazoImageLibrary.Instance.GetImage(filename_spectrum, out spectrum_2D))
                        {
                            return;
                        }
                        this.Spectrum = spectrum;
                        this.Spectrum_2D = spectrum_2D;

                        // Lines (test 'lampes') :
                        this.ReferenceLines = auto_cal.ReferenceLines;
                        // Alpy600 and Lisa share the same reference file setting; Uvex uses its
                        // own one below.
                        this.m_calibration_reference_filename = RallazoConfig.INSTANCE.CalibrationReferenceFile_ArNe;

                        
                        // Résultats actuellement connus
                        this.Results.Coefficients = real_proc.ResultsAlpy.CalibrationX.Calibration.Coefficients;
                        this.Results.RMS = real_proc.ResultsAlpy.CalibrationX.Calibration.RMS;

                        break;
                    }
                // Same sequence as the Alpy600/Lisa branch, but reading the UVEX params and
                // results; here the detection and correlation parameter objects are assigned
                // without Duplicate().
                case ERallazoProcessType.Uvex:
                    {
                        ObsProcess_Uvex real_proc = observation.Process as ObsProcess_Uvex;

                        ProcessStepParams_CalibrationX_SingleOrder_Auto auto_cal = 
                            real_proc.ParamsUVEX.CalibrationX.MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto;

                        if (auto_cal == null)
                        {
                            auto_cal = new ProcessStepParams_CalibrationX_SingleOrder_Auto();
                        }

                        this.Parameters.LinesDetectionParameters = auto_cal.AutoDetection.LinesDetectionParameters;
                        this.Parameters.LinesCorrelationParameters = auto_cal.AutoDetection.LinesCorrelationParameters;
                        this.Parameters.Range_pct = auto_cal.AutoDetection.Range_pct;

                        string filename_spectrum = real_proc.GetFilename(
                           observation.Baskets.GetBasket_CalibObject().Header.Id,
                           ERallazoProcessStep.stack,
                           -1, -1);

                        RallazoImageProcess spectrum;
                        if (!RallazoImageLibrary.Instance.GetImage(filename_spectrum, out spectrum))
                        {
                            return;
                        }

                        // 2D reference : d'on vient ?
                        filename_spectrum = real_proc.GetFilename(
                        observation.Baskets.GetBasket_CalibObject().Header.Id,
                        ERallazoProcessStep.geometry, 0, -1);

                        RallazoImageAcq spectrum_2D;
                        if (!RallazoImageLibrary.Instance.GetImage(filename_spectrum, out spectrum_2D))
                        {
                            return;
                        }
                        this.Spectrum = spectrum;
                        this.Spectrum_2D = spectrum_2D;

                        // Lines (test 'lampes') :
                        this.ReferenceLines = auto_cal.ReferenceLines;
                        this.m_calibration_reference_filename = RallazoConfig.INSTANCE.CalibrationReferenceFile_ArNe_Uvex_600;

                                                
                        // Résultats actuellement connus
                        this.Results.Coefficients = real_proc.ResultsUVEX.CalibrationX.Coefficients;
                        this.Results.RMS = real_proc.ResultsUVEX.CalibrationX.RMS;

                        break;
                    }
                // Unsupported process types leave the display as it was.
                default:
                    return;
            }

            // All loaded state passes through SetContext, so the editors and plot are rebound
            // exactly as after a finished run.
            SetContext(this.Spectrum, this.Spectrum_2D, this.Parameters, this.ReferenceLines, this.m_calibration_reference_filename, this.Results);
        }
        #endregion
        /// <summary>
        /// Starts the calibration and returns at once; the outcome arrives later through
        /// RunFinished. The process is built here from the current Spectrum.DATA, Parameters and
        /// ReferenceLines.
        /// </summary>
        public void Run()
        {
            // Create and run the process
            ReversedAutomaticCalibrationProcess auto = new ReversedAutomaticCalibrationProcess(
                Spectrum.DATA,
                Parameters,
                ReferenceLines,
                RallazoLogger.INSTANCE);

            // Initialize the thread as a BackgroundWorker and run it
            BackgroundWorker bgw = new BackgroundWorker();
            // Compute runs on a worker thread; ProcessFinished handles the completion.
            bgw.DoWork += new DoWorkEventHandler(Compute);
            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);

            // The process object is the worker argument, and Compute returns it as the result so
            // ProcessFinished can read its outputs.
            bgw.RunWorkerAsync(auto);
        }

        /// <summary>
        /// Runs on the worker thread, so it must not touch any UI element.
        /// </summary>
        public void Compute(object sender, DoWorkEventArgs e)
        {
            // Important pour les threads !
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;
            
            // The worker thread gets the configured language for both cultures so that number
            // formatting and localized text match the UI thread.
            ReversedAutomaticCalibrationProcess auto = (ReversedAutomaticCalibrationProcess)e.Argument;

            auto.ProcessReversed();

            // Renvoyer en résultat
            e.Result = auto;
        }

        /// <summary>
        /// Completion handler; the work is posted to the Dispatcher so every control update runs on
        /// the UI thread.
        /// </summary>
        public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            // The UI is updated with a codes that is properly affected to the thread of the main display
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(()=>
            {
                // If Compute threw, e.Result would throw when read here, so the run is reported
                // as failed instead.
                if (e.Error != null)
                {
                    // A failed run is still reported, as false, so listeners are not left waiting.
                    if (this.RunFinished != null)
                    {
                        this.RunFinished(this, false);
                    }
                    return;
                }
                ProcessFinished((ReversedAutomaticCalibrationProcess)e.Result);
            }));
        }

        /// <summary>
        /// Applies the process outputs through SetContext, which replaces Parameters,
        /// ReferenceLines and Results and redraws, then signals completion.
        /// </summary>
        private void ProcessFinished(ReversedAutomaticCalibrationProcess process)
        {
            this.SetContext(
                this.Spectrum,
                this.Spectrum_2D,
                process.CalibrationParameters,
                process.LinesSet,
                this.m_calibration_reference_filename,
                process.Results
                );

            if (this.RunFinished != null)
            {
                // Success means at least one coefficient; an empty array reports false.
                this.RunFinished(this, process.Results.Coefficients.Length != 0);
            }
        }
        #endregion

        #region Public
        /// <summary>
        /// Returns the coefficients and RMS of the current Results, whether they came from a run or
        /// from SetObservation; true only when there is at least one coefficient.
        /// </summary>
        public bool GetCalibrationCoefficients(out double[] coefficients, out double rms)
        {
            coefficients = this.Results.Coefficients;
            rms = this.Results.RMS;

            return coefficients.Length != 0;
        }
        #endregion

        #region UI file
        /// <summary>
        /// Saves the pixel positions of the associated lines to a text file chosen by the user,
        /// then opens that file in the shell.
        /// </summary>
        private void button_keep_lines_found_Click(object sender, RoutedEventArgs e)
        {
            // Default name is "calibration_" followed by month, day, hour, minute and second, so
            // saves made at different times get different default names.
            string default_name = @"calibration_" + System.DateTime.Now.ToString(@"MMdd_HHmmss") + @"";

            FileInfo result;

            // If the dialog is cancelled, nothing is written or opened.
            if (!RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_TXT, true, default_name, out result))
            {
                return;
            }

            using (StreamWriter file = new System.IO.StreamWriter(result.FullName))
            {
                // Header line: the name and the instrument's invariant name, separated by '|'.
                file.WriteLine(@"Name: " + default_name + @"|Instrument:" + new RallazoProcessType(this.Observation.Process.ProcessIdentifier.Type).InvariantName());
                
                // One line per combination entry, holding only its detected pixel.
                foreach (LineAssociationData line in this.Results.Combination.Lines)
                {
                    file.WriteLine(String.Format("{0}", line.DetectedPixel));
                }
                file.Close();
            }

            RallazoUiTools.ShellOpenFile(result.FullName);
        }
        #endregion

        
    }
}
