/*
 * Edits the automatic orders-detection parameters: the nested uc_parameters control handles the
 * lines-detection part, and four text boxes hold the bounds coefficient, next-point Y offset
 * tolerance, next-point height search and horizontal binning. SetSource works on a duplicate of
 * the given parameters and fills the controls while a flag keeps ParamsChanged silent. After that,
 * edits raise ParamsChanged, and GetParameters reads the text boxes back into that copy and
 * returns it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

using MilaVio.Common.Tools;

using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Step.CalibX;

using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.OrdersDetection
{
    /// <summary>
    /// Interaction logic for UC_ParamsOrdersDetectionAuto.xaml
    /// </summary>
    public partial class UC_ParamsOrdersDetectionAuto : UserControl
    {
        public ProcessStepParams_OrdersDetectionAuto Parameters
        {
            get;
            private set;
        } = null;
        /// <summary>
        /// True only inside SetSource, where setting each text box raises TextChanged;
        /// NotifyParamsChanged and OnLinesDetectionParamsChanged stay quiet while it is set.
        /// </summary>
        private bool m_bIsSourceDataInitializing = false;
        /// <summary>
        /// Holds the text box background captured after InitializeComponent; each text box gets it
        /// back once its text parses again.
        /// </summary>
        private Brush m_default_background = Brushes.Transparent;

        public event EventHandler ParamsChanged;

        public UC_ParamsOrdersDetectionAuto()
        {
            // Parameters is non-null from construction, so GetParameters works even before
            // SetSource.
            Parameters = new ProcessStepParams_OrdersDetectionAuto();
            InitializeComponent();
            m_default_background = textbox_boundariesCoef.Background;

            uc_parameters.ParamsChanged += OnLinesDetectionParamsChanged;

            LoadString();
        }

        private void LoadString()
        {
            label_horizontal_binning.Content = RallazoStrings.UcOrdersDetectionAuto_bin_x;
            label_horizontal_binning.ToolTip = RallazoStrings.UcOrdersDetectionAutoTip_bin_x;

            label_wide.Content = RallazoStrings.UcOrdersDetectionAuto_Thickness;
            label_wide.ToolTip = RallazoStrings.UcOrdersDetectionAutoTip_Thickness; 

            label_offset.Content = RallazoStrings.UcOrdersDetectionAuto_maxOffset;
            label_offset.ToolTip = RallazoStrings.UcOrdersDetectionAutoTip_maxOffset;

            label_bounds.Content = RallazoStrings.UcOrdersDetectionAuto_BoundariesCoefficient;
            label_bounds.ToolTip = RallazoStrings.UcOrdersDetectionAutoTip_BoundariesCoefficient;
        }
        private void NotifyParamsChanged()
        {
            if (!m_bIsSourceDataInitializing)
                ParamsChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Applies the label brush to the four labels and the text brush to the four text boxes,
        /// and forwards both to uc_parameters.
        /// </summary>
        public void SetTextBrush(Brush label, Brush text)
        {
            uc_parameters.SetTextBrush(label, text);
            label_horizontal_binning.Foreground = label_wide.Foreground = label_offset.Foreground = label_bounds.Foreground = label;
            textbox_horizontal_binning.Foreground = textbox_wide.Foreground = textbox_nextColumnMaxOffset.Foreground = textbox_boundariesCoef.Foreground = text;
        }

        /// <summary>
        /// Set FitsParameters in UI
        /// </summary>
        public void SetSource(ProcessStepParams_OrdersDetectionAuto parameters)
        {
            // Tell that the data change at initilization
            m_bIsSourceDataInitializing = true;

            // save parameter to local copy
            Parameters = parameters.Duplicate() as ProcessStepParams_OrdersDetectionAuto;
            uc_parameters.SetSource(Parameters.LinesDetection);

            // Display parameters
            {
                // The coefficient is shown with at most four decimals, so 0.123456 appears as
                // 0.1235, and a later GetParameters stores the shown value.
                textbox_boundariesCoef.Text = Parameters.BoundsDetectionCoefficient.ToString("0.####");
                textbox_nextColumnMaxOffset.Text = Parameters.NextPointYOffsetTolerance.ToString();
                textbox_wide.Text = Parameters.NextPointHeightSearch.ToString();
                textbox_horizontal_binning.Text = Parameters.HorizontalBinning.ToString();
            }

            // Cleared only after all four boxes are set, so none of their TextChanged events
            // reaches ParamsChanged.
            m_bIsSourceDataInitializing = false;
        }

        /// <summary>
        /// Show details or not 
        /// </summary>
        /// <param name="show">Details visibility</param>
        public void SHOW_DETAILS(bool show)
        {
            grid_details.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Get ProcessStepParams_OrdersDetectionAuto from UI
        /// </summary>
        /// <returns>ProcessStepParams_OrdersDetectionAuto from UI</returns>
        public ProcessStepParams_OrdersDetectionAuto GetParameters()
        {
            // Lines-detection parameters are always replaced by the nested control's. Text that
            // fails to parse leaves the matching field at its previous value: with "abc" in
            // textbox_wide, NextPointHeightSearch keeps what SetSource gave it.
            Parameters.LinesDetection = uc_parameters.GetParameters();

            if (RallazoConvert.TryParse(textbox_boundariesCoef.Text, out double doubleValue))
                Parameters.BoundsDetectionCoefficient = doubleValue;

            if (int.TryParse(textbox_nextColumnMaxOffset.Text, out int intValue))
                Parameters.NextPointYOffsetTolerance = intValue;
            if (int.TryParse(textbox_wide.Text, out intValue))
                Parameters.NextPointHeightSearch = intValue;
            if (int.TryParse(textbox_horizontal_binning.Text, out intValue))
                Parameters.HorizontalBinning = intValue;

            return Parameters;
        }

        private void textbox_int_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each typed chunk must parse as an int on its own, so digits are accepted while '.',
            // letters and a lone '-' are rejected.
            e.Handled = !int.TryParse(e.Text, out int intValue);
        }
        private void textbox_double_PreviewTextInput(object sender, TextCompositionEventArgs e)
        { 
        }
        /// <summary>
        /// Unlike the text boxes, lines-detection edits are copied into Parameters at once, before
        /// ParamsChanged is raised.
        /// </summary>
        private void OnLinesDetectionParamsChanged(object sender, EventArgs e)
        {
            if (m_bIsSourceDataInitializing)
                return;
            Parameters.LinesDetection = uc_parameters.GetParameters();
            NotifyParamsChanged();
        }

        /// <summary>
        /// The text-changed handlers only validate and colour their box: unparsable text turns it
        /// Coral and valid text restores the default background. Outside SetSource they raise
        /// ParamsChanged after any change, valid or not, and leave Parameters untouched until
        /// GetParameters.
        /// </summary>
        private void textbox_boundariesCoef_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool bIsChanged = true;
            if (!RallazoConvert.TryParse(textbox_boundariesCoef.Text, out double dValue))
            {
                textbox_boundariesCoef.Background = Brushes.Coral;
                bIsChanged = false;
            }
            else
                textbox_boundariesCoef.Background = m_default_background;
            if (bIsChanged && dValue == Parameters.BoundsDetectionCoefficient)
                bIsChanged = false;
            NotifyParamsChanged();
        }

        private void textbox_nextColumnMaxOffset_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool bIsChanged = true;
            if (!int.TryParse(textbox_nextColumnMaxOffset.Text, out int iValue))
            {
                textbox_nextColumnMaxOffset.Background = Brushes.Coral;
                bIsChanged = false;
            }
            else
                textbox_nextColumnMaxOffset.Background = m_default_background;
            if (bIsChanged && iValue == Parameters.NextPointYOffsetTolerance)
                bIsChanged = false;
            NotifyParamsChanged();
        }

        private void textbox_wide_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool bIsChanged = true;
            if(!int.TryParse(textbox_wide.Text, out int iValue))
            {
                textbox_wide.Background = Brushes.Coral;
                bIsChanged = false;
            }
            else
                textbox_wide.Background = m_default_background;
            if (bIsChanged && iValue == Parameters.NextPointHeightSearch)
                bIsChanged = false;
            NotifyParamsChanged();
        }

        private void textbox_horizontal_binning_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool bIsChanged = true;
            int iValue = 0;
            if (!int.TryParse(textbox_horizontal_binning.Text, out iValue))
            {
                textbox_horizontal_binning.Background = Brushes.Coral;
                bIsChanged = false;
            }
            else
                textbox_horizontal_binning.Background = m_default_background;
            if (bIsChanged && iValue == Parameters.HorizontalBinning)
                bIsChanged = false;
            NotifyParamsChanged();
        }
    }
}
