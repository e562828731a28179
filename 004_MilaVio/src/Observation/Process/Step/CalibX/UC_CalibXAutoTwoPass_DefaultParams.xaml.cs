/*
 * Edits a two-pass X calibration parameter set through a text box for the first-pass range and a
 * combo box of reference line sets. SetSource keeps the result of Duplicate on the given
 * parameters and fills both controls from it. The selection and text handlers raise ParamsChanged
 * only when a control differs from that held object. GetParams writes the control values back into
 * the held object and hands out another Duplicate of it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.Lines;

namespace MilaVio.Observation.Process.Step.CalibX
{
    /// <summary>
    /// Logique d'interaction pour UC_CalibXAutoTwoPass_DefaultParams.xaml
    /// </summary>
    public partial class UC_CalibXAutoTwoPass_DefaultParams : UserControl
    {
        /// <summary>
        /// Raised by the selection and text handlers when a control no longer matches
        /// PARAMETERS_CALIBX_AUTO; GetParams never raises it.
        /// </summary>
        public event EventHandler ParamsChanged;

        #region Accessors
        /// <summary>
        /// A default instance until SetSource replaces it with the duplicate it builds.
        /// </summary>
        public ProcessStepParams_CalibrationX_TwoPass PARAMETERS_CALIBX_AUTO { get; private set; }
        #endregion

        #region Members
        /// <summary>
        /// Brush put back on the range text box once its text parses again after a coral error
        /// highlight.
        /// </summary>
        private Brush m_default_background = Brushes.Transparent;
        #endregion

        #region Constructors
        public UC_CalibXAutoTwoPass_DefaultParams()
        {
            this.PARAMETERS_CALIBX_AUTO = new ProcessStepParams_CalibrationX_TwoPass();
            InitializeComponent();
            // Read after InitializeComponent because the text box only exists then; this keeps the
            // XAML background so the error colour can be undone.
            this.m_default_background = this.textbox_first_pass_range.Background;
            LoadString();
        }
        private void LoadString()
        {
            this.label_spectrumCalibRefLines.Content = RallazoStrings.UC_CalibXParamsHeaderRefLines;
            // This label gets fixed text, while the reference-lines label comes from the resource
            // strings.
            this.label_first_pass_range.Content = "1st pass range";

        }


        #endregion  
        #region Interface
        private void NotifyParamsChanged()
        {
            // With no subscribers nothing is raised.
            if (ParamsChanged != null)
                ParamsChanged(this, new EventArgs());
        }

        public void SetSource(ProcessStepParams_CalibrationX_TwoPass paramDispAuto)
        {
            // A null source leaves the previous parameters and the controls as they were.
            if (paramDispAuto == null)
                return;
            // Later edits and GetParams work on this duplicate rather than on paramDispAuto.
            this.PARAMETERS_CALIBX_AUTO = paramDispAuto.Duplicate() as ProcessStepParams_CalibrationX_TwoPass;
            // SET General Parameterrs
            this.textbox_first_pass_range.Text = PARAMETERS_CALIBX_AUTO.AutoDetection.FirstPassRangeScope_ang.ToString("0.##");
            // Set Auto Parameters
            combobox_spectrumAutocalibRefLines.Items.Clear();
            // One item per key of the shared AutoCalibrationParams dictionary. Selecting the item
            // whose key equals the stored name fires SelectionChanged, which stays silent because
            // the key matches.
            foreach (var key in AutoCalibrationParams.INSTANCE.Keys)
            {
                var p = AutoCalibrationParams.INSTANCE[key];
                int id = combobox_spectrumAutocalibRefLines.Items.Add(new ComboBoxItem()
                {
                    DataContext = key,
                    Content = key
                });
                // If no key matches, nothing is selected and GetParams keeps the stored
                // ReferenceLines.
                if (key == PARAMETERS_CALIBX_AUTO.ReferenceLines.Name)
                    combobox_spectrumAutocalibRefLines.SelectedIndex = id;
            }
        }

        public ProcessStepParams_CalibrationX_TwoPass GetParams()
        {
            double fpr;
            // Unparsable text leaves the previous first-pass range in place.
            if (RallazoConvert.TryParse(this.textbox_first_pass_range.Text, out fpr))
                this.PARAMETERS_CALIBX_AUTO.AutoDetection.FirstPassRangeScope_ang = fpr;
            // GET Auto parameters
            var item = combobox_spectrumAutocalibRefLines.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                var cur_dataContext = item.DataContext as string;
                // The name is written first, so a key missing from the dictionary is still
                // recorded. A known key replaces the whole ReferenceLines with a duplicate of the
                // shared entry.
                if (PARAMETERS_CALIBX_AUTO.ReferenceLines.Name != cur_dataContext)
                {
                    PARAMETERS_CALIBX_AUTO.ReferenceLines.Name = cur_dataContext;
                    if (AutoCalibrationParams.INSTANCE.ContainsKey(cur_dataContext))
                        PARAMETERS_CALIBX_AUTO.ReferenceLines = AutoCalibrationParams.INSTANCE[cur_dataContext].Duplicate();
                }
            }
            // return
            return this.PARAMETERS_CALIBX_AUTO.Duplicate() as ProcessStepParams_CalibrationX_TwoPass;
        }

        #endregion
        #region Events

        /// <summary>
        /// The tooltip shows the chosen line set's ToString, or is blank for an unknown key.
        /// </summary>
        private void combobox_spectrumAutocalibRefLines_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = combobox_spectrumAutocalibRefLines.SelectedItem as ComboBoxItem;
            if (item == null)
                return;
            var key = item.DataContext as String;
            if (AutoCalibrationParams.INSTANCE.ContainsKey(key))
            {
                var ls = AutoCalibrationParams.INSTANCE[key];
                combobox_spectrumAutocalibRefLines.ToolTip = ls.ToString();
            }
            else combobox_spectrumAutocalibRefLines.ToolTip = "";
            // ParamsChanged fires only when the key differs from the stored name, so the selection
            // made by SetSource raises nothing.
            if (key != PARAMETERS_CALIBX_AUTO.ReferenceLines.Name)
                NotifyParamsChanged();
        }

        /// <summary>
        /// Each typed chunk must parse as an int on its own, so "7" is accepted while "-" or "a" is
        /// swallowed.
        /// </summary>
        private void textbox_int_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int value;
            e.Handled = int.TryParse(e.Text, out value) == false;
        }

        private void textbox_double_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            double value;
            // Each typed chunk is checked alone, so decimal separators depend on what RallazoConvert
            // accepts as a standalone chunk.
            e.Handled = RallazoConvert.TryParse(e.Text, out value) == false;
        }




        /// <summary>
        /// Text that does not parse, such as an empty box, turns the box coral and raises nothing.
        /// Text that parses restores the saved background.
        /// </summary>
        private void textbox_first_pass_range_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool notify = true;
            double angle;
            if (RallazoConvert.TryParse(this.textbox_first_pass_range.Text, out angle) == false)
            {
                this.textbox_first_pass_range.Background = Brushes.Coral;
                notify = false;
            }
            else this.textbox_first_pass_range.Background = m_default_background;
            // A value equal to the stored range does not count as a change; otherwise
            // ParamsChanged is raised.
            if (notify && angle == PARAMETERS_CALIBX_AUTO.AutoDetection.FirstPassRangeScope_ang)
                notify = false;
            if (notify)
                NotifyParamsChanged();
        }
        #endregion

    }
}
