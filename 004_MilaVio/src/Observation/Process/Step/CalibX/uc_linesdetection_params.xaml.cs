/*
 * Edits the six numeric settings of a LinesDetectionParameters object through text boxes.
 * SetSource copies a parameter object into Parameters and fills the boxes while event notification
 * is switched off. Each TextChanged handler colours its box coral when the text does not parse.
 * When the text parses to a value different from the one held in Parameters, it raises
 * ParamsChanged through NotifyParamsChanged. The handlers never write into Parameters, so it keeps
 * the values from SetSource until GetParameters copies every parsable box into it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MilaVio.Algorithms.AutomaticCalibration.Parameters;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.CalibX
{
    /// <summary>
    /// Interaction logic for UC_LinesDetection_Params.xaml
    /// </summary>
    public partial class UC_LinesDetection_Params : UserControl
    {
        // ----------------------------------------------------------------------------------------------------------------------
        // Fields
        Brush m_default_background;

        // ----------------------------------------------------------------------------------------------------------------------
        // Properties

        public LinesDetectionParameters Parameters { get; private set; }

        /// <summary>
        /// Cleared only inside SetSource, so programmatic text changes made there raise no
        /// ParamsChanged; user edits at any other time do.
        /// </summary>
        private bool m_allow_event = true; // temporary block event notification

        // ----------------------------------------------------------------------------------------------------------------------
        // Events
        public event EventHandler ParamsChanged;

        // ----------------------------------------------------------------------------------------------------------------------
        // Constructor

        public UC_LinesDetection_Params()
        {
            // Created before InitializeComponent so that a TextChanged handler running during XAML
            // loading never finds Parameters null.
            Parameters = new LinesDetectionParameters();

            InitializeComponent();
            // Read after InitializeComponent because the text box exists only from then on; the
            // back-rate box's brush is used to restore the background of every box once its text
            // parses again.
            this.m_default_background = this.textbox_backRate.Background;

            LoadString();
        }

        // -------------------------------------------------------------------------------------------------------
        // public method

        public bool ShowMinimalInterface
        {
            set
            {
                // Passing true collapses the section, back-rate and combination/line-count
                // controls and leaves only the line threshold and minimum pixel rows visible.
                this.label_section.Visibility = 
                this.textbox_section.Visibility =
                this.label_nb_combinaison_fine.Visibility =
                this.textbox_nb_lines_kept.Visibility =
                this.label_max_lines.Visibility =
                this.textbox_nb_combinaison_fine.Visibility =
                this.label_back_rate.Visibility =
                this.textbox_backRate.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public void SetTextBrush(Brush label, Brush text)
        {
            // Recolours all six text boxes with one brush and all six labels with the other.
            this.textbox_section.Foreground =
            this.textbox_thresholdSigmaCoref.Foreground =
            this.textbox_MinNbPixelInLine.Foreground =
            this.textbox_backRate.Foreground =
            this.textbox_nb_combinaison_fine.Foreground =
            this.textbox_nb_lines_kept.Foreground = text;

            this.label_line_threshold.Foreground =
            this.label_min_pixel.Foreground =
            this.label_back_rate.Foreground =
            this.label_section.Foreground =
            this.label_nb_combinaison_fine.Foreground =
            this.label_max_lines.Foreground = label;
        }

        void LoadString()
        {
            // Fills every label's caption and tooltip from the localized resource strings; it is
            // called once from the constructor.
            this.label_section.Content = RallazoStrings.UcCalibXeShelParam_Section;
            this.label_section.ToolTip = RallazoStrings.UcCalibXeShelParamTip_Section;
            this.label_max_lines.Content = RallazoStrings.UcCalibXeShelParam_NbLinesKept;
            this.label_max_lines.ToolTip = RallazoStrings.UcCalibXeShelTooltip_NbLinesKept;
            this.label_nb_combinaison_fine.Content = RallazoStrings.UcCalibXeShelParam_NbCombination;
            this.label_nb_combinaison_fine.ToolTip = RallazoStrings.UcCalibXeShelParamTip_NbCombination;
            this.label_back_rate.Content = RallazoStrings.UcCalibXeShelParam_BackRate;
            this.label_back_rate.ToolTip = RallazoStrings.UcCalibXeShelParamTip_BackRate;
            this.label_line_threshold.Content = RallazoStrings.UcCalibXeShelParam_LinesThreshold;
            this.label_line_threshold.ToolTip = RallazoStrings.UcCalibXeShelParamTip_LinesThreshold;
            this.label_min_pixel.Content = RallazoStrings.UcCalibXeShelParam_minimum_pixels;
            this.label_min_pixel.ToolTip = RallazoStrings.UcCalibXeShelParamTip_minimum_lines;
        }

        private void NotifyParamsChanged()
        {
            // The IsInitialized check keeps ParamsChanged from firing while the XAML is still
            // loading, and m_allow_event does the same during SetSource.
            if (!m_allow_event || !IsInitialized) { return;  }
            if (ParamsChanged != null) { ParamsChanged(this, new EventArgs()); }
        }

        /// <summary>
        /// Stores a duplicate, so later edits through GetParameters do not alter the caller's
        /// object. Passing null blanks every field and resets Parameters to defaults.
        /// </summary>
        public void SetSource(LinesDetectionParameters paramDispAuto)
        {
            // Set before the text boxes are rewritten, because each Text assignment below raises
            // the matching TextChanged handler synchronously.
            m_allow_event = false; // temporary block event notification

            // With null input Parameters gets defaults, so the handlers below can compare against
            // it when the text parses.
            Parameters = paramDispAuto?.Duplicate() ?? new LinesDetectionParameters();

            // Texts come from the duplicate, which holds the same values as the argument;
            // BackgroundRate shows at most three decimals, so 0.12345 appears as "0.123".
            if (paramDispAuto != null)
            {
                textbox_nb_combinaison_fine.Text = Parameters.NbCombinationChecked.ToString();
                textbox_backRate.Text = Parameters.BackgroundRate.ToString("0.###");
                textbox_section.Text = Parameters.SectionWidth_pixel.ToString();
                textbox_thresholdSigmaCoref.Text = Parameters.ThresholdSigmaCoef.ToString();
                textbox_MinNbPixelInLine.Text = Parameters.MinPixelInLine.ToString();
                textbox_nb_lines_kept.Text = Parameters.NbLinesKept.ToString();
            }
            else
            {
                // Blank text does not parse, so each handler turns its box coral even though no
                // event is raised; GetParameters then leaves the default values in place.
                textbox_nb_combinaison_fine.Text = "";
                textbox_backRate.Text = "";
                textbox_section.Text = "";
                textbox_thresholdSigmaCoref.Text = "";
                textbox_MinNbPixelInLine.Text = "";
                textbox_nb_lines_kept.Text = "";
            }

            // Re-enabled only after all six boxes are filled, so no handler can report a
            // half-loaded source.
            m_allow_event = true;
        }

        /// <summary>
        /// Returns the control's own Parameters instance rather than a copy, so each later call
        /// modifies the object handed out earlier. A box whose text does not parse leaves that
        /// field at its previous value; for example, an empty section box keeps the last
        /// SectionWidth_pixel.
        /// </summary>
        public LinesDetectionParameters GetParameters()
        {
            int iValue;
            double doubleValue;
            if (RallazoConvert.TryParse(textbox_backRate.Text, out doubleValue)) { Parameters.BackgroundRate = doubleValue; }
            if (int.TryParse(textbox_section.Text, out iValue)) { Parameters.SectionWidth_pixel = iValue; }
            if (int.TryParse(textbox_thresholdSigmaCoref.Text, out iValue)) { Parameters.ThresholdSigmaCoef = iValue; }
            if (int.TryParse(textbox_MinNbPixelInLine.Text, out iValue)) { Parameters.MinPixelInLine = iValue; }
            if (int.TryParse(textbox_nb_combinaison_fine.Text, out iValue)) { Parameters.NbCombinationChecked = iValue; }
            if (int.TryParse(textbox_nb_lines_kept.Text, out iValue)) { Parameters.NbLinesKept = iValue; }
            return Parameters;
        }

        private void textbox_int_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int val;
            // Each chunk of typed text must parse as an int on its own, so digits pass. A lone "-"
            // or "." is rejected before it reaches the box.
            e.Handled = !int.TryParse(e.Text, out val);
        }

        private void textbox_double_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            double val;
            // The same filter as for integers, using RallazoConvert.TryParse for the one box bound
            // to a double.
            e.Handled = !RallazoConvert.TryParse(e.Text, out val);
        }

        
        private void textbox_nb_combinaison_fine_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Raises ParamsChanged only for text that parses and differs from the value stored by
            // SetSource. For example, with NbCombinationChecked 10, typing "1" then "12" raises it
            // twice, while going back to "10" raises nothing.
            bool bHasChanged = true;
            int val;
            if (!int.TryParse(this.textbox_nb_combinaison_fine.Text, out val))
            {
                this.textbox_nb_combinaison_fine.Background = Brushes.Coral;
                bHasChanged = false;
            }
            else { this.textbox_nb_combinaison_fine.Background = this.m_default_background; }
            // The comparison is with Parameters, which the handlers never update, so an edit is
            // compared with the value last loaded or last read by GetParameters, not with the
            // previous keystroke.
            if (bHasChanged && val == Parameters.NbCombinationChecked) { bHasChanged = false; }

            if (bHasChanged) { NotifyParamsChanged(); }
        }

        private void textbox_MinNbPixelInLine_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The same validation and change test as the combination box, applied to
            // MinPixelInLine.
            bool bHasChanged = true;
            int val;
            if (!int.TryParse(this.textbox_MinNbPixelInLine.Text, out val))
            {
                this.textbox_MinNbPixelInLine.Background = Brushes.Coral;
                bHasChanged = false;
            }
            else { this.textbox_MinNbPixelInLine.Background = this.m_default_background; }
            if (bHasChanged && val == Parameters.MinPixelInLine) { bHasChanged = false; }

            if (bHasChanged) { NotifyParamsChanged(); }
        }

        private void textbox_section_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The same validation and change test, applied to SectionWidth_pixel.
            bool bHasChanged = true;
            int val;
            if (!int.TryParse(this.textbox_section.Text, out val))
            {
                this.textbox_section.Background = Brushes.Coral;
                bHasChanged = false;
            }
            else { this.textbox_section.Background = this.m_default_background; }
            if (bHasChanged && val == Parameters.SectionWidth_pixel) { bHasChanged = false; }

            if (bHasChanged) { NotifyParamsChanged(); }
        }

        private void textbox_backRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The same pattern with a double parse. The exact equality test means "0.5" and "0.50"
            // both match a stored 0.5 and raise nothing.
            bool bHasChanged = true;
            double val;
            if (!RallazoConvert.TryParse(this.textbox_backRate.Text, out val))
            {
                this.textbox_backRate.Background = Brushes.Coral;
                bHasChanged = false;
            }
            else { this.textbox_backRate.Background = this.m_default_background; }
            if (bHasChanged && val == Parameters.BackgroundRate) { bHasChanged = false; }

            if (bHasChanged) { NotifyParamsChanged(); }
        }

        private void textbox_thresholdSigmaCoref_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The same pattern, applied to ThresholdSigmaCoef as an integer.
            bool bHasChanged = true;
            int val;
            if (!int.TryParse(this.textbox_thresholdSigmaCoref.Text, out val))
            {
                this.textbox_thresholdSigmaCoref.Background = Brushes.Coral; bHasChanged = false;
            }
            else { this.textbox_thresholdSigmaCoref.Background = this.m_default_background; }
            if (bHasChanged && val == Parameters.ThresholdSigmaCoef) { bHasChanged = false; }
            if (bHasChanged) { NotifyParamsChanged(); }
        }
        private void Textbox_max_lines_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The same pattern for the box named textbox_nb_lines_kept, compared with NbLinesKept.
            bool bHasChanged = true;
            int val;
            if (!int.TryParse(this.textbox_nb_lines_kept.Text, out val))
            {
                this.textbox_nb_lines_kept.Background = Brushes.Coral; bHasChanged = false;
            }
            else { this.textbox_nb_lines_kept.Background = this.m_default_background; }
            if (bHasChanged && val == Parameters.NbLinesKept) { bHasChanged = false; }
            if (bHasChanged) { NotifyParamsChanged(); }
        }
    }
}
