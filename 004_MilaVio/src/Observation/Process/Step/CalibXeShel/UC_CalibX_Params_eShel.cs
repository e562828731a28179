/*
 * A WPF panel shows seven calibration settings in text boxes and lets the user edit them. The
 * settings are split between the line-detection and line-correlation parts of a
 * StepParams_CalibrationParameters object. SetSource stores what Duplicate returns in
 * PARAMETERS_CALIBX_AUTO and writes each value into its box. Per-box handlers then refuse
 * non-numeric keystrokes, colour unparsable boxes coral and enable the set button when a box holds
 * a different value. Clicking set parses every box back into the stored object and raises
 * ParamsChanged only if all seven parse; the owner then reads the result through GetParams.
 */
using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MilaVio.Observation.Process.Step.CalibXeShel
{
    /// <summary>
    /// Logique d'interaction pour UC_CalibX_Params_eShel.xaml
    /// </summary>
    public partial class UC_CalibX_Params_eShel : UserControl
    {
        /// <summary>
        /// Notify parameters changed
        /// </summary>
        public event EventHandler ParamsChanged;

        #region Properties

        /// <summary>
        /// Working parameters that the control edits: every TextChanged handler compares against
        /// it, and button_set_Click writes into it.
        /// </summary>
        private StepParams_CalibrationParameters PARAMETERS_CALIBX_AUTO { get; set; }

        #endregion
        /// <summary>
        /// Background put back when a box parses again after being coloured coral; the constructor
        /// replaces this start value with the real background of textbox_backRate, which every box
        /// then reuses.
        /// </summary>
        private Brush m_default_background = Brushes.Transparent;

        #region Constructor

        public UC_CalibX_Params_eShel()
        {
            // Created before InitializeComponent so that a handler reading it finds an object even
            // before SetSource has been called.
            PARAMETERS_CALIBX_AUTO = new StepParams_CalibrationParameters();
            InitializeComponent();
            // Read only after InitializeComponent, because the text box exists only once the XAML
            // content is loaded.
            m_default_background = textbox_backRate.Background;
            LoadString();
        }

        /// <summary>
        /// Sets every label's text and tooltip from the localized RallazoStrings resources.
        /// </summary>
        private void LoadString()
        {
            label_section.Content = RallazoStrings.UcCalibXeShelParam_Section;
            label_section.ToolTip = RallazoStrings.UcCalibXeShelParamTip_Section;

            label_back_rate.Content = RallazoStrings.UcCalibXeShelParam_BackRate;
            label_back_rate.ToolTip = RallazoStrings.UcCalibXeShelParamTip_BackRate;

            label_line_threshold.Content = RallazoStrings.UcCalibXeShelParam_LinesThreshold;
            label_line_threshold.ToolTip = RallazoStrings.UcCalibXeShelParamTip_LinesThreshold;

            label_residual_tolerance.Content = RallazoStrings.UcCalibXeShelParam_ResidualTolerance;
            label_residual_tolerance.ToolTip = RallazoStrings.UcCalibXeShelParamTip_ResidualTolerance;

            label_min_lines.Content = RallazoStrings.UcCalibXeShelParam_MinLines;
            label_min_lines.ToolTip = RallazoStrings.UcCalibXeShelParamTip_MinLines;

            label_polynomial_degree.Content = RallazoStrings.UcCalibXeShelParam_PolynomialDegree;
            label_polynomial_degree.ToolTip = RallazoStrings.UcCalibXeShelParamTip_PolynomialDegree;

            label_min_pixel.Content = RallazoStrings.UcCalibXeShelParam_minimum_pixels;
            label_min_pixel.ToolTip = RallazoStrings.UcCalibXeShelParamTip_minimum_lines;
        }

        private void NotifyParamsChanged()
        {
            // The null check skips the call when nothing has subscribed to ParamsChanged.
            if (ParamsChanged != null)
                ParamsChanged(this, new EventArgs());
        }

        #endregion

        #region Interfaces

        /// <summary>
        /// A null argument is ignored, which leaves the previous parameters and box texts as they
        /// were.
        /// </summary>
        public void SetSource(StepParams_CalibrationParameters params_calibx)
        {
            if (params_calibx == null)
                return;
            // Stored before the boxes are filled because each Text assignment below fires that
            // box's TextChanged handler, which compares the text with this object; a value that
            // reads back equal leaves the set button disabled.
            PARAMETERS_CALIBX_AUTO = params_calibx.Duplicate() as StepParams_CalibrationParameters;
            // Background rate and residual tolerance are shown with at most three decimals; the
            // other values use the default integer format.
            textbox_backRate.Text = PARAMETERS_CALIBX_AUTO.LinesDetectionParameters.BackgroundRate.ToString("0.###");
            textbox_minIdLines.Text = PARAMETERS_CALIBX_AUTO.LinesCorrelationParameters.MinimalIdendifiedLineCount.ToString();
            textbox_polyDegree.Text = PARAMETERS_CALIBX_AUTO.LinesCorrelationParameters.CalibXPolynomialDegree.ToString();
            textbox_residualTolerance.Text = PARAMETERS_CALIBX_AUTO.LinesCorrelationParameters.ResidualTolerance_nm.ToString("0.###");
            textbox_section.Text = PARAMETERS_CALIBX_AUTO.LinesDetectionParameters.SectionWidth_pixel.ToString();
            textbox_thresholdSigmaCoref.Text = PARAMETERS_CALIBX_AUTO.LinesDetectionParameters.ThresholdSigmaCoef.ToString();
            textbox_MinNbPixelInLine.Text = PARAMETERS_CALIBX_AUTO.LinesDetectionParameters.MinPixelInLine.ToString();
        }

        public void ShowDetails(bool show)
        {
            // Collapsed also removes the grid from layout, so the panel shrinks rather than
            // leaving an empty area.
            grid_details.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region GUI

        /// <summary>
        /// Parses the seven boxes back into PARAMETERS_CALIBX_AUTO. Double fields go through
        /// RallazoConvert.TryParse and integer fields through int.TryParse.
        /// </summary>
        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            bool ok = true;
            int value_int;
            double value_double;
            // Each field is parsed and stored on its own, so one bad box does not stop the others.
            // With "abc" in the background-rate box and the rest valid, six fields are updated but
            // ok ends false.
            if (RallazoConvert.TryParse(textbox_backRate.Text, out value_double))
                PARAMETERS_CALIBX_AUTO.LinesDetectionParameters.BackgroundRate = value_double;
            else ok = false;

            if (int.TryParse(textbox_minIdLines.Text, out value_int))
                PARAMETERS_CALIBX_AUTO.LinesCorrelationParameters.MinimalIdendifiedLineCount = value_int;
            else ok = false;

            if (int.TryParse(textbox_polyDegree.Text, out value_int))
                PARAMETERS_CALIBX_AUTO.LinesCorrelationParameters.CalibXPolynomialDegree = value_int;
            else ok = false;

            if (RallazoConvert.TryParse(textbox_residualTolerance.Text, out value_double))
                PARAMETERS_CALIBX_AUTO.LinesCorrelationParameters.ResidualTolerance_nm = (int)value_double;
            else ok = false;

            if (int.TryParse(textbox_section.Text, out value_int))
                PARAMETERS_CALIBX_AUTO.LinesDetectionParameters.SectionWidth_pixel = value_int;
            else ok = false;

            if (int.TryParse(textbox_thresholdSigmaCoref.Text, out value_int))
                PARAMETERS_CALIBX_AUTO.LinesDetectionParameters.ThresholdSigmaCoef = value_int;
            else ok = false;

            if (int.TryParse(textbox_MinNbPixelInLine.Text, out value_int))
                PARAMETERS_CALIBX_AUTO.LinesDetectionParameters.MinPixelInLine = value_int;
            else ok = false;

            // ParamsChanged is raised only when all seven boxes parsed.
            if (ok)
                NotifyParamsChanged();
            // The button is disabled after every click, whether or not every box parsed; a later
            // edit in any box can enable it again.
            button_set.IsEnabled = false;

        }

        /// <summary>
        /// Returns the result of Duplicate rather than the stored property itself.
        /// </summary>
        public StepParams_CalibrationParameters GetParams()
        {
            return PARAMETERS_CALIBX_AUTO.Duplicate() as StepParams_CalibrationParameters;
        }

        #region Check values

        /// <summary>
        /// Checks each typed chunk on its own before it reaches the box. "7" passes, while "a", "."
        /// and "-" are refused because none of them parses alone as an int.
        /// </summary>
        private void textbox_int_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int value;
            e.Handled = !int.TryParse(e.Text, out value);
        }
        /// <summary>
        /// Each chunk must parse alone as a double. Whether a lone separator such as "." gets
        /// through depends on RallazoConvert.TryParse.
        /// </summary>
        private void textbox_double_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            double value;
            e.Handled = !RallazoConvert.TryParse(e.Text, out value);
        }

        /// <summary>
        /// Colours the box coral when its text is not an int. The set button is enabled only for a
        /// parsable value that differs from the stored count: with a stored 5, "6" enables it,
        /// while "5" or an empty box disables it. The other TextChanged handlers follow the same
        /// pattern for their own field.
        /// </summary>
        private void textbox_minIdLines_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool new_val = true;
            int value;
            if (!int.TryParse(textbox_minIdLines.Text, out value))
            {
                textbox_minIdLines.Background = Brushes.Coral;
                new_val = false;
            }
            else
            {
                textbox_minIdLines.Background = m_default_background;
            }
            if (new_val && value == PARAMETERS_CALIBX_AUTO.LinesCorrelationParameters.MinimalIdendifiedLineCount)
            {
                new_val = false;
            }
            button_set.IsEnabled = new_val;
        }
        /// <summary>
        /// Same check against the stored polynomial degree.
        /// </summary>
        private void textbox_polyDegree_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool new_val = true;
            int value;
            if (!int.TryParse(textbox_polyDegree.Text, out value))
            {
                textbox_polyDegree.Background = Brushes.Coral;
                new_val = false;
            }
            else
            {
                textbox_polyDegree.Background = m_default_background;
            }
            if (new_val && value == PARAMETERS_CALIBX_AUTO.LinesCorrelationParameters.CalibXPolynomialDegree)
            {
                new_val = false;
            }
            button_set.IsEnabled = new_val;
        }
        /// <summary>
        /// Same check against the stored minimum pixel count per line.
        /// </summary>
        private void textbox_MinNbPixelInLine_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool new_val = true;
            int value;
            if (!int.TryParse(textbox_MinNbPixelInLine.Text, out value))
            {
                textbox_MinNbPixelInLine.Background = Brushes.Coral;
                new_val = false;
            }
            else
            {
                textbox_MinNbPixelInLine.Background = m_default_background;
            }
            if (new_val && value == PARAMETERS_CALIBX_AUTO.LinesDetectionParameters.MinPixelInLine)
            {
                new_val = false;
            }
            button_set.IsEnabled = new_val;
        }

        /// <summary>
        /// Same check against the stored section width in pixels.
        /// </summary>
        private void textbox_section_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool new_val = true;
            int value;
            if (!int.TryParse(textbox_section.Text, out value))
            {
                textbox_section.Background = Brushes.Coral;
                new_val = false;
            }
            else
            {
                textbox_section.Background = m_default_background;
            }
            if (new_val && value == PARAMETERS_CALIBX_AUTO.LinesDetectionParameters.SectionWidth_pixel)
            {
                new_val = false;
            }
            button_set.IsEnabled = new_val;
        }

        /// <summary>
        /// Parses a double through RallazoConvert and compares it with the stored rate by exact
        /// equality. "0.5" against a stored 0.5 leaves the button disabled, while "0.50001" enables
        /// it.
        /// </summary>
        private void textbox_backRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool new_val = true;
            double value;
            if (!RallazoConvert.TryParse(textbox_backRate.Text, out value))
            {
                textbox_backRate.Background = Brushes.Coral;
                new_val = false;
            }
            else
            {
                textbox_backRate.Background = m_default_background;
            }
            if (new_val && value == PARAMETERS_CALIBX_AUTO.LinesDetectionParameters.BackgroundRate)
            {
                new_val = false;
            }
            button_set.IsEnabled = new_val;
        }

        /// <summary>
        /// Integer check against ThresholdSigmaCoef, matching the int parse that button_set_Click
        /// uses for this field.
        /// </summary>
        private void textbox_thresholdSigmaCoref_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool new_val = true;
            int value;
            if (!int.TryParse(textbox_thresholdSigmaCoref.Text, out value))
            {
                textbox_thresholdSigmaCoref.Background = Brushes.Coral;
                new_val = false;
            }
            else
            {
                textbox_thresholdSigmaCoref.Background = m_default_background;
            }
            if (new_val && value == PARAMETERS_CALIBX_AUTO.LinesDetectionParameters.ThresholdSigmaCoef)
            {
                new_val = false;
            }
            button_set.IsEnabled = new_val;
        }

        /// <summary>
        /// Parses a double and compares it with the stored ResidualTolerance_nm; as elsewhere, a
        /// matching value leaves the set button disabled.
        /// </summary>
        private void textbox_residualTolerance_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool new_val = true;
            double value;
            if (!RallazoConvert.TryParse(textbox_residualTolerance.Text, out value))
            {
                textbox_residualTolerance.Background = Brushes.Coral;
                new_val = false;
            }
            else
            {
                textbox_residualTolerance.Background = m_default_background;
            }
            if (new_val && value == PARAMETERS_CALIBX_AUTO.LinesCorrelationParameters.ResidualTolerance_nm)
            {
                new_val = false;
            }
            button_set.IsEnabled = new_val;
        }

        #endregion

        #endregion
    }
}
