/*
 * Provides the WPF panel for automatic single-order wavelength calibration. It edits the detection
 * and correlation parameters and the range percentage held in a CalibX_UI_Parameters object, and
 * lists the detected or identified lines from the stored results. SetContext must run first: it
 * binds the context and parameters, fills the inputs and calls Display. Editing any input
 * highlights the Set button, and Button_set_Click writes the inputs back into ParamsCalibX,
 * mirrors the detection and correlation settings into the automatic calibX step parameters when
 * that method is selected, and signals a data change through Commons. Running the calibration and
 * refreshing the wider display are left to subscribers of OnRun and OnDisplayRefreshRequested.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;
using MilaVio.Common.Log;

using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;

using MilaVio.Config;
using MilaVio.Spectrum.Lines;
using MilaVio.Observation;
using System.Windows.Media.Animation;

namespace MilaVio.Observation.Process.Step.CalibX
{
    /// <summary>
    /// Bundle handed to SetContext as its object argument; its Refresh does nothing and always
    /// returns false.
    /// </summary>
    public class CalibX_UI_Parameters
    {
        public StepParams_CalibrationParameters ParamsCalibX
        { get; set; } = null;
        public ProcessStepResults_CalibrationX_SingleOrder ResultsCalibX
        { get; set; } = null;
        public LinesSet CalibrationLines
        { get; set; } = null;
        public bool Refresh(UiContext_Observation context_observation)
        {
            return false;
        }
    }
    /// <summary>
    /// Calibrage en Longueur d'ondes
    /// eShel Advance
    /// </summary>
    public partial class UC_CalibX_Auto_Advance : UserControl, IUiObsCommons
    {
        private UcCommons m_commons;
        /// <summary>
        /// The setter only copies Viewer onto the existing instance, so the accessibility handler
        /// wired in the constructor stays in place.
        /// </summary>
        public UcCommons Commons
        {
            get { return m_commons; }
            set { m_commons.Viewer = value.Viewer; }
        }

        public CalibX_UI_Parameters Calibration_Parameters 
        { get; set; }
        private StepParams_CalibrationParameters ParamsCalibX
        { get { return Calibration_Parameters?.ParamsCalibX; } }
        /// <summary>
        /// Reads through Calibration_Parameters directly, so it needs SetContext to have supplied a
        /// CalibX_UI_Parameters first.
        /// </summary>
        private ProcessStepResults_CalibrationX_SingleOrder ResultsCalibX
        { get { return Calibration_Parameters.ResultsCalibX; } }
        public event RoutedEventHandler OnRun;
        public event EventHandler OnDisplayRefreshRequested;
        /// <summary>
        /// Background captured in the constructor before any highlighting, and restored when Set is
        /// pressed.
        /// </summary>
        private Brush m_brush_default_background_button;
        /// <summary>
        /// Holds the last details window opened; each click replaces the reference with a new
        /// window.
        /// </summary>
        private Window win_algorithm_detail;
        public UC_CalibX_Auto_Advance()
        {
            // Created before InitializeComponent, and m_commons is assigned nowhere else, so
            // Commons is available once the control is built.
            m_commons = new UcCommons(new AccessEventHandler(OnObservationAccessibilityChanged));
            InitializeComponent();
            // The algorithm details button is offered only at the Expert log level; Hidden keeps
            // its layout space.
            if (RallazoConfig.INSTANCE.LogLevel != LogLevel.Expert)
                button_show_algoritm_detail.Visibility = Visibility.Hidden;
            m_brush_default_background_button = button_set.Background;
            LoadString();
            
            // Edits in either child control mark the Set button as having pending changes.
            this.uc_detection.ParamsChanged += OnLinesDetectionParametersChanged;
            this.uc_correlation.ParamsChanged += OnLinesCorrelationParametersChanged;
            
        }
        /// <summary>
        /// Write-only; forwards the flag to both child parameter controls.
        /// </summary>
        public bool ShowMinimalInterface
        {
            set {                 
                this.uc_detection.ShowMinimalInterface = value;
                this.uc_correlation.ShowMinimalInterface = value;
            }
        }
        private void OnLinesDetectionParametersChanged(object sender, EventArgs e)
        {
            // Ignores change notifications raised while the control is still being built.
            if (!IsInitialized)
                return;

            this.button_set.IsEnabled = true;
            this.button_set.Background = Brushes.LightCoral;
        }
        /// <summary>
        /// Marks pending changes in the same way as the detection parameters handler.
        /// </summary>
        private void OnLinesCorrelationParametersChanged(object sender, EventArgs e)
        {
            if (!IsInitialized)
                return;

            this.button_set.IsEnabled = true;
            this.button_set.Background = Brushes.LightCoral;
        }
        /// <summary>
        /// Fills every caption from the localized string resources.
        /// </summary>
        private void LoadString()
        {
            groupbox_parameters.Header = RallazoStrings.UC_CalibX_eShel_Advance_Parameters;
            label_range_scope.Content = RallazoStrings.UC_CalibX_eShel_Advance_RangeScope;
            button_set.Content = RallazoStrings.Camera_UCSettings_buttonSet;
            button_run.Content = RallazoStrings.UC_NavigateBasketProcess_buttonCompute;
            groupbox_results.Header = RallazoStrings.UC_CalibX_eShel_Advance_Results;
            label_minLambda_label.Content = RallazoStrings.UC_CalibX_eShel_Advance_MinLambda;
            label_maxLambda_label.Content = RallazoStrings.UC_CalibX_eShel_Advance_MaxLambda;
            Lines.Content = RallazoStrings.UC_CalibX_eShel_Advance_LinesInfo;
            radiobutton_detectedLines.Content = RallazoStrings.OrdersDetection;
            radiobutton_IdentifiedLines.Content = RallazoStrings.UC_CalibX_eShel_Advance_Identification;            
            listview_lines_detection_col_index.Header = RallazoStrings.UC_CalibX_eShel_Advance_Index;
            listview_lines_detection_col_pixel.Header = RallazoStrings.UC_CalibX_eShel_Advance_LinesFound;
            listview_lines_detection_lambda_col_theorical.Header = RallazoStrings.UC_CalibX_eShel_Advance_TheoricalLambda;
            button_changeReferenceLines.Content = RallazoStrings.ReferenceLinesEdition;
            expander_detection_parameters.Header = RallazoStrings.UCWT_OrdersDetection_AutoDetect;
            listview_theoretical_copy.Header = RallazoStrings.Menu_Copy;
        }
        public void SetContext(UiContext_Observation context, object obj_parameters)
        {
            // Compares observation names so the radio button choice below is made only when a
            // different observation is shown, not when the same one is bound again.
            bool first_time = Commons.UiContext?.Observation?.Name != context.Observation.Name;
            Commons.UiContext = context;
            // Assigned before the text box is filled, so the TextChanged handler compares against
            // the new Range_pct and does not flag a change.
            Calibration_Parameters = obj_parameters as CalibX_UI_Parameters;
            textbox_target_range_scope.Text = ParamsCalibX?.Range_pct.ToString();
            // The range percentage is only shown for echelle processes; Hidden keeps its layout
            // space otherwise.
            if (context.Observation.Process.ProcessIdentifier.IsEchelle())
            {
                label_range_scope.Visibility = textbox_target_range_scope.Visibility = Visibility.Visible;
            }
            else
            {
                label_range_scope.Visibility = textbox_target_range_scope.Visibility = Visibility.Hidden;
            }
            uc_detection.SetSource(ParamsCalibX?.LinesDetectionParameters);
            uc_correlation.SetSource(ParamsCalibX?.LinesCorrelationParameters);
            // Start UI
            if (first_time)
            {
                // Opens on the identification view when results exist with a non-negative RMS,
                // otherwise on the detections view.
                if (Calibration_Parameters.ResultsCalibX != null && Calibration_Parameters.ResultsCalibX.RMS >= 0)
                    radiobutton_IdentifiedLines.IsChecked = true;
                else
                    radiobutton_detectedLines.IsChecked = true;
            }
            Display();
        }
        // Don't use name OnPropertyChanged interferes
        public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
        {
        }
        private void Button_set_Click(object sender, RoutedEventArgs e)
        {
            // The button is reset before any validation, so a null ParamsCalibX or a non-integer
            // range such as "12.5" leaves it disabled with nothing saved.
            button_set.IsEnabled = false;
            button_set.Background = m_brush_default_background_button;

            // Extraction de l'interface utilisateur
            if (ParamsCalibX == null)
                return;

            int range_value;
            if (!Int32.TryParse(textbox_target_range_scope.Text, out range_value))
                return;
            ParamsCalibX.Range_pct = range_value;
            // CopyFrom is called on the parameter objects ParamsCalibX already holds rather than
            // replacing them.
            ParamsCalibX.LinesDetectionParameters.CopyFrom(
                     uc_detection.GetParameters());
            ParamsCalibX.LinesCorrelationParameters.CopyFrom(
                     uc_correlation.GetParameters());

            // The as cast yields null when the calibX step holds another parameter type, which
            // skips the branch. When the automatic method is selected, its AutoDetection
            // parameters are replaced with the Duplicate() results of the values just saved.
            var method = Commons.UiContext.Observation.GetComputeProcess().Params.StepParamsMgr[ERallazoProcessStep.calibX]
                as ProcessStepParams_CalibrationX_SingleOrder;
            if (method != null && method.Method == EWavelengthCalibrationMethod.automatic)
            {
                var auto = method.MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto;
                if(auto == null)
                    return;
                auto.AutoDetection.LinesDetectionParameters = ParamsCalibX.LinesDetectionParameters.Duplicate();
                auto.AutoDetection.LinesCorrelationParameters = ParamsCalibX.LinesCorrelationParameters.Duplicate();
            }
            // Reached only when none of the early returns above fired.
            Commons.NotifyDataChanged(null);
        }
        public void Refresh()
        {
            // Skips drawing before the control is built or while no observation is loaded.
            if (!this.IsInitialized || Commons.UiContext.Observation == null) return;
            Display();
        }
        private void Display()
        {
            Calibration_Parameters.Refresh(Commons.UiContext);
            if (ResultsCalibX == null)
                return;
            // Values strictly between 0 and 0.001 are raised to 0.001 because the "0.###" format
            // would show them as 0; e.g. 0.0004 is displayed as 0.001, while 0 and negative values
            // are shown as they are.
            double RMS_trunk = ResultsCalibX.RMS;
            if (RMS_trunk > 0 && RMS_trunk < 1e-3)//tronque tres materialistique
                RMS_trunk = 1e-3;
            label_RMS.Content = RMS_trunk.ToString("0.###");
            label_minLambda.Content = ResultsCalibX.MinLambda.ToString("0.##");
            label_maxLambda.Content = ResultsCalibX.MaxLambda.ToString("0.##");
            // Détections en pixels
            listview_linesDetection.Items.Clear();

            // Restants après affinage
            listview_linesDetection_Lambda.Items.Clear();

            // Identification
            listview_linesIdentification.Items.Clear();
            // All three list views were emptied above, and only the view matching the selected
            // radio button is refilled.
            string precision_en_unite = "0.###";
            if (radiobutton_IdentifiedLines.IsChecked.Value)
            {
                tabcontrol_Detection.Visibility = Visibility.Hidden;
                listview_linesIdentification.Visibility = Visibility.Visible;
                // ReferenceLine_Identified_Pixel is read at the same index, so it must be at least
                // as long as ReferenceLine_lambda_found.
                for (int iLambda = 0; iLambda < ResultsCalibX.ReferenceLine_lambda_found.Length; iLambda++)
                {
                    var lambda_brut = ResultsCalibX.ReferenceLine_lambda_found[iLambda];
                    // A missing delta becomes NaN, which carries into the theoretical value, and
                    // both columns then show empty text; e.g. found 6562.80 with delta 0.05 shows
                    // theoretical 6562.85 and gap 0.05.
                    var delta_brut = ResultsCalibX.Calibration.Deltas.Length > iLambda ? ResultsCalibX.Calibration.Deltas[iLambda] : double.NaN;
                    var theo_brut = lambda_brut + delta_brut;
                    string theo = double.IsNaN(theo_brut) ? "" : theo_brut.ToString(precision_en_unite);
                    string gap = double.IsNaN(delta_brut) ? "" : delta_brut.ToString(precision_en_unite);
                    bool est_triplet = false;
                    if (ResultsCalibX.Calibration.Combination.TripletMaitreLambda.Length > 1)
                    {
                        // A row is marked as a triplet line only when the reconstructed
                        // theoretical wavelength is exactly equal to one of the master
                        // wavelengths.
                        if (theo_brut == ResultsCalibX.Calibration.Combination.TripletMaitreLambda[0] ||
                            theo_brut == ResultsCalibX.Calibration.Combination.TripletMaitreLambda[1] ||
                            theo_brut == ResultsCalibX.Calibration.Combination.TripletMaitreLambda[2])
                            est_triplet = true;
                    }
                    CLineResultItem line = new CLineResultItem()
                    {
                        Index = (iLambda + 1).ToString(),
                        Pixel = ResultsCalibX.ReferenceLine_Identified_Pixel[iLambda].ToString("0.#"),
                        Lambda = lambda_brut.ToString(precision_en_unite),
                        Theoretical = theo,
                        Gap = gap,
                        IsTriplet = est_triplet,
                    };
                    listview_linesIdentification.Items.Add(line);
                }
            }
            else
            {
                tabcontrol_Detection.Visibility = Visibility.Visible;
                listview_linesIdentification.Visibility = Visibility.Hidden;
                // Detections view: one row per detected pixel with a 1-based index, plus a
                // separate list of the reference wavelengths.
                for (int iLigne = 0; iLigne < ResultsCalibX.LinesFound.Length; iLigne++)
                {
                    CLineResultItem line = new CLineResultItem();
                    line.Index = (iLigne + 1).ToString();
                    line.Pixel = ResultsCalibX.LinesFound[iLigne].ToString("0.00");
                    listview_linesDetection.Items.Add(line);
                }
                for (int iLambda = 0; iLambda < ResultsCalibX.ReferenceLine_lambda.Length; iLambda++)
                {
                    CLineResultItem line = new CLineResultItem();
                    line.Lambda = ResultsCalibX.ReferenceLine_lambda[iLambda].ToString(precision_en_unite);
                    listview_linesDetection_Lambda.Items.Add(line);
                }
            }
        }
        /// <summary>
        /// Row model for the list views; every column is pre-formatted text, and IsTriplet flags
        /// rows whose wavelength belongs to the master triplet.
        /// </summary>
        public class CLineResultItem
        {
            public string Index { get; set; }
            public string Pixel { get; set; }
            public string Lambda { get; set; }
            public string Theoretical { get; set; }
            public string Gap { get; set; }
            public bool IsTriplet { get; set; }
        }

        private void Textbox_target_range_scope_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsInitialized)
                return;
            // No highlight when the text equals the stored value, as happens when SetContext
            // writes it.
            if (ParamsCalibX?.Range_pct.ToString() == textbox_target_range_scope.Text)
                return;
            button_set.IsEnabled = true;
            button_set.Background = Brushes.LightCoral;
        }

        /// <summary>
        /// Redraws this panel first, then lets subscribers refresh the wider display.
        /// </summary>
        private void Radiobutton_lines_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
            if (OnDisplayRefreshRequested != null)
                OnDisplayRefreshRequested(sender, e);
        }

        /// <summary>
        /// The computation itself is left to OnRun subscribers; nothing happens without one.
        /// </summary>
        private void button_run_Click(object sender, RoutedEventArgs e)
        {
            if (OnRun != null)
                OnRun(sender, e);
        }

        private void Button_changeReferenceLines_Click(object sender, RoutedEventArgs e)
        {
            // Opens the reference line editor modally; cancelling leaves everything untouched.
            var lines_editor = new Window_CalibrationLinesEditor_Observation();
            lines_editor.SetContext(Commons.UiContext.Observation);
            if (!lines_editor.ShowDialog().Value)
                return;
            // Binding again with the same context keeps the observation name, so the radio choice
            // is kept; the lines are then redrawn and a data change is signalled.
            SetContext(Commons.UiContext, Calibration_Parameters);
            Refresh();
            Commons.NotifyDataChanged(null);
        }

        private void button_show_algoritm_detail_Click(object sender, RoutedEventArgs e)
        {
            // start algorithm details
            win_algorithm_detail = new Window()
            {
                Content = new UC_CalibrationAlgorithmDetails(),
                SizeToContent = SizeToContent.WidthAndHeight
            };
            (win_algorithm_detail.Content as UC_CalibrationAlgorithmDetails).SetSource(
                ResultsCalibX.Calibration);
            // Shown modelessly, and each click creates a new window, so several details windows
            // can be open at once.
            win_algorithm_detail.Show();
        }

        /// <summary>
        /// Copies every reference wavelength with up to four decimals in the current culture, each
        /// followed by "\n"; e.g. 6562.85 is copied as "6562.85".
        /// </summary>
        private void listview_theoretical_copy_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            string precision_en_unite = "0.####";
            foreach (var l in ResultsCalibX.ReferenceLine_lambda)
                sb.Append(l.ToString(precision_en_unite) + "\n");
            Clipboard.SetText(sb.ToString());
        }
    }
}
