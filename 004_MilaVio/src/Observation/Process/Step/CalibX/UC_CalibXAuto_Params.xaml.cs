/*
 * A WPF editor panel for the automatic single-order X-calibration parameters: it keeps its own
 * copy of the parameter object, shows its detection and correlation values in text boxes, and
 * lists the reference line sets from AutoCalibrationParams.INSTANCE in a combo box. SetSource
 * loads a copy and fills the controls. GetParams writes the parseable text back into that copy and
 * returns a duplicate. While the user types, the TextChanged handlers mark unparseable boxes in
 * coral. They raise ParamsChanged only when a box parses to a value that differs from the copy's
 * stored one.
 */
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.Lines;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MilaVio.Observation.Process.Step.CalibX
{
    public partial class UC_CalibXAuto_Params : UserControl
    {
        #region ATTRIBUTS

        /// <summary>
        /// Raised without payload; listeners must call GetParams to read the edited values.
        /// </summary>
        public event EventHandler ParamsChanged;

        /// <summary>
        /// Only SetSource and GetParams write into this object, so between those calls it holds the
        /// last loaded or collected values that the TextChanged handlers compare against.
        /// </summary>
        public ProcessStepParams_CalibrationX_SingleOrder_Auto PARAMETERS_CALIBX_AUTO { get; private set; }

        /// <summary>
        /// Replaced in the constructor by the back-rate box's own background, which every handler
        /// restores on valid input for all boxes alike.
        /// </summary>
        private Brush m_default_background = Brushes.Transparent;

        #endregion

        public UC_CalibXAuto_Params()
        {
            // Created before InitializeComponent so the property is not null when the TextChanged
            // handlers dereference it.
            PARAMETERS_CALIBX_AUTO = new ProcessStepParams_CalibrationX_SingleOrder_Auto();
            InitializeComponent();

            // Read after InitializeComponent, because the text box exists only once the markup is
            // loaded.
            m_default_background = this.textbox_backRate.Background;

            LoadString();
        }

        private void LoadString()
        {
            this.label_spectrumCalibRefLines.Content = RallazoStrings.UC_CalibXParamsHeaderRefLines;
        }

        private void NotifyParamsChanged()
        {
            // Calls nothing when no handler is attached.
            if (this.ParamsChanged != null)
            {
                this.ParamsChanged(this, new EventArgs());
            }
        }

        #region SET SOURCE

        /// <summary>
        /// A null argument returns at once and leaves the current copy and the control contents as
        /// they were.
        /// </summary>
        public void SetSource(ProcessStepParams_CalibrationX_SingleOrder_Auto paramDispAuto)
        {
            if (paramDispAuto == null)
                return;

            // Assigned before the boxes are filled, so each TextChanged raised by the writes below
            // compares the text with the new values and normally finds them equal, raising no
            // ParamsChanged.
            this.PARAMETERS_CALIBX_AUTO = paramDispAuto.Duplicate() as ProcessStepParams_CalibrationX_SingleOrder_Auto;

            // The "0.###" format rounds to three decimals, so a BackgroundRate of 0.12345 shows as
            // "0.123", parses back as 0.123 and, being unequal, raises ParamsChanged.
            this.textbox_backRate.Text = this.PARAMETERS_CALIBX_AUTO.AutoDetection.LinesDetectionParameters.BackgroundRate.ToString("0.###");
            this.textbox_minIdLines.Text = this.PARAMETERS_CALIBX_AUTO.AutoDetection.LinesCorrelationParameters.MinimalIdendifiedLineCount.ToString();
            this.textbox_polyDegree.Text = this.PARAMETERS_CALIBX_AUTO.AutoDetection.LinesCorrelationParameters.CalibXPolynomialDegree.ToString();
            this.textbox_residualTolerance.Text = this.PARAMETERS_CALIBX_AUTO.AutoDetection.LinesCorrelationParameters.ResidualTolerance_nm.ToString("0.###");
            this.textbox_section.Text = this.PARAMETERS_CALIBX_AUTO.AutoDetection.LinesDetectionParameters.SectionWidth_pixel.ToString();
            this.textbox_thresholdSigmaCoref.Text = this.PARAMETERS_CALIBX_AUTO.AutoDetection.LinesDetectionParameters.ThresholdSigmaCoef.ToString();
            this.textbox_MinNbPixelInLine.Text = this.PARAMETERS_CALIBX_AUTO.AutoDetection.LinesDetectionParameters.MinPixelInLine.ToString();

            // Rebuilt on every call. Each item carries the set name both as Content for display
            // and as DataContext for GetParams and the selection handler.
            this.combobox_spectrumAutocalibRefLines.Items.Clear();
            foreach (string name in AutoCalibrationParams.INSTANCE.Keys)
            {
                LinesSet linesSet = AutoCalibrationParams.INSTANCE[name];
                int index = this.combobox_spectrumAutocalibRefLines.Items.Add(new ComboBoxItem()
                {
                    DataContext = name,
                    Content = name
                });

                // If no key matches the current reference set name, no item is selected and
                // GetParams leaves ReferenceLines as it is.
                if (name == this.PARAMETERS_CALIBX_AUTO.ReferenceLines.Name)
                {
                    this.combobox_spectrumAutocalibRefLines.SelectedIndex = index;
                }
            }
        }

        #endregion

        public void ShowDetails(bool show)
        {
            // Collapsed rather than hidden, so the details grid takes no layout space.
            this.grid_details.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Boxes whose text does not parse are skipped, so the copy keeps its previous value for
        /// them; an empty box leaves that field unchanged.
        /// </summary>
        public ProcessStepParams_CalibrationX_SingleOrder_Auto GetParams()
        {
            int val;
            double dval;

            if (MilaVio.Common.Tools.RallazoConvert.TryParse(this.textbox_backRate.Text, out dval))
                this.PARAMETERS_CALIBX_AUTO.AutoDetection.LinesDetectionParameters.BackgroundRate = dval;

            if (int.TryParse(this.textbox_minIdLines.Text, out val))
                this.PARAMETERS_CALIBX_AUTO.AutoDetection.LinesCorrelationParameters.MinimalIdendifiedLineCount = val;
            if (int.TryParse(this.textbox_polyDegree.Text, out val))
                this.PARAMETERS_CALIBX_AUTO.AutoDetection.LinesCorrelationParameters.CalibXPolynomialDegree = val;
            if (MilaVio.Common.Tools.RallazoConvert.TryParse(this.textbox_residualTolerance.Text, out dval))
                this.PARAMETERS_CALIBX_AUTO.AutoDetection.LinesCorrelationParameters.ResidualTolerance_nm = (int)dval;
            if (int.TryParse(this.textbox_section.Text, out val))
                this.PARAMETERS_CALIBX_AUTO.AutoDetection.LinesDetectionParameters.SectionWidth_pixel = val;
            if (int.TryParse(this.textbox_thresholdSigmaCoref.Text, out val))
                this.PARAMETERS_CALIBX_AUTO.AutoDetection.LinesDetectionParameters.ThresholdSigmaCoef = val;
            if (int.TryParse(this.textbox_MinNbPixelInLine.Text, out val))
                this.PARAMETERS_CALIBX_AUTO.AutoDetection.LinesDetectionParameters.MinPixelInLine = val;

            // Nothing is selected when SetSource found no matching name, and then the reference
            // lines are kept.
            ComboBoxItem item = this.combobox_spectrumAutocalibRefLines.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                string name = item.DataContext as string;
                // The set is replaced only when the selected name differs from the current one, so
                // re-collecting an unchanged selection keeps the existing ReferenceLines object.
                if (name != this.PARAMETERS_CALIBX_AUTO.ReferenceLines.Name)
                {
                    this.PARAMETERS_CALIBX_AUTO.ReferenceLines.Name = name;
                    // The items come from the same dictionary, so the key is normally present. If
                    // it is not, only the name has been changed.
                    if (AutoCalibrationParams.INSTANCE.ContainsKey(name))
                        this.PARAMETERS_CALIBX_AUTO.ReferenceLines = AutoCalibrationParams.INSTANCE[name].Duplicate();
                }
            }


            // Returns the result of Duplicate rather than the held object, while the control keeps
            // its own copy for later comparisons.
            return this.PARAMETERS_CALIBX_AUTO.Duplicate() as ProcessStepParams_CalibrationX_SingleOrder_Auto;
        }

        /// <summary>
        /// Shows the selected set's text form as the tooltip, or an empty tooltip when the name is
        /// no longer in the dictionary. It does not raise ParamsChanged.
        /// </summary>
        private void combobox_spectrumAutocalibRefLines_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = this.combobox_spectrumAutocalibRefLines.SelectedItem as ComboBoxItem;
            if (item == null)
                return;

            string name = item.DataContext as string;

            if (AutoCalibrationParams.INSTANCE.ContainsKey(name))
            {
                LinesSet linesSet = AutoCalibrationParams.INSTANCE[name];
                this.combobox_spectrumAutocalibRefLines.ToolTip = linesSet.ToString();
            }
            else
            {
                this.combobox_spectrumAutocalibRefLines.ToolTip = "";
            }
        }


        #region INPUT TEST
        /// <summary>
        /// Each text input is checked on its own, and setting Handled to true drops it; for example
        /// "7" is accepted, while "-" or "a" fails int.TryParse and is not inserted.
        /// </summary>
        private void textbox_int_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int val;
            e.Handled = !int.TryParse(e.Text, out val);
        }

        /// <summary>
        /// Same per-input check, using RallazoConvert for doubles.
        /// </summary>
        private void textbox_double_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            double val;
            e.Handled = !MilaVio.Common.Tools.RallazoConvert.TryParse(e.Text, out val);
        }
        #endregion


        #region NOTIFY FOR CHANGES

        #region INT - MANDATORY TODEFINED VALUES
        /// <summary>
        /// Deleting text raises no text input, so a box can still become empty; an empty string
        /// fails int.TryParse and turns the box coral without notifying.
        /// </summary>
        private void textbox_minIdLines_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool ok = true;

            int val;
            if (!int.TryParse(this.textbox_minIdLines.Text, out val))
            {
                this.textbox_minIdLines.Background = Brushes.Coral;
                ok = false;
            }
            else
            {
                this.textbox_minIdLines.Background = m_default_background;
            }

            // With a stored count of 5: clearing the box gives "" (coral, no event), typing "6"
            // parses to 6, which is not 5, and notifies; typing "5" again matches the stored value
            // and stays silent.
            if (ok && val == PARAMETERS_CALIBX_AUTO.AutoDetection.LinesCorrelationParameters.MinimalIdendifiedLineCount)
                ok = false;
            if (ok)
                NotifyParamsChanged();
        }

        private void textbox_polyDegree_TextChanged(object sender, TextChangedEventArgs e)
        {

            bool ok = true;

            int val;
            if (!int.TryParse(this.textbox_polyDegree.Text, out val))
            {
                this.textbox_polyDegree.Background = Brushes.Coral;
                ok = false;
            }
            else
            {
                this.textbox_polyDegree.Background = m_default_background;
            }

            if (ok && val == PARAMETERS_CALIBX_AUTO.AutoDetection.LinesCorrelationParameters.CalibXPolynomialDegree)
                ok = false;
            if (ok)
                NotifyParamsChanged();
        }
        #endregion

        #region INT - OPTIONAL NULLABLE VALUES

        /// <summary>
        /// Follows the same pattern as the mandatory boxes: empty text is marked coral and raises
        /// no ParamsChanged.
        /// </summary>
        private void textbox_MinNbPixelInLine_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool ok = true;

            int val;
            if (!int.TryParse(this.textbox_MinNbPixelInLine.Text, out val))
            {
                this.textbox_MinNbPixelInLine.Background = Brushes.Coral;
                ok = false;
            }
            else
            {
                this.textbox_MinNbPixelInLine.Background = m_default_background;
            }

            if (ok && val == PARAMETERS_CALIBX_AUTO.AutoDetection.LinesDetectionParameters.MinPixelInLine)
                ok = false;
            if (ok)
                NotifyParamsChanged();
        }

        private void textbox_section_TextChanged(object sender, TextChangedEventArgs e)
        {

            bool ok = true;

            int val;
            if (!int.TryParse(this.textbox_section.Text, out val))
            {
                this.textbox_section.Background = Brushes.Coral; ok = false;
            }
            else
            {
                this.textbox_section.Background = m_default_background;
            }

            // Compares with SectionWidth_pixel as last loaded or collected, not with the previous
            // keystroke.
            if (ok && val == PARAMETERS_CALIBX_AUTO.AutoDetection.LinesDetectionParameters.SectionWidth_pixel)
                ok = false;
            if (ok)
                NotifyParamsChanged();
        }
        #endregion

        #region DOUBLE - MANDATORY TODEFINED VALUES
        /// <summary>
        /// Parsed with RallazoConvert, the same parser GetParams uses for this box.
        /// </summary>
        private void textbox_backRate_TextChanged(object sender, TextChangedEventArgs e)
        {

            bool ok = true;

            double val;
            if (!MilaVio.Common.Tools.RallazoConvert.TryParse(this.textbox_backRate.Text, out val))
            {
                this.textbox_backRate.Background = Brushes.Coral;
                ok = false;
            }
            else
            {
                this.textbox_backRate.Background = m_default_background;
            }

            // Exact double equality: any parsed value that differs at all from the stored rate
            // notifies.
            if (ok && val == this.PARAMETERS_CALIBX_AUTO.AutoDetection.LinesDetectionParameters.BackgroundRate)
                ok = false;
            if (ok)
                NotifyParamsChanged();
        }

        private void textbox_thresholdSigmaCoref_TextChanged(object sender, TextChangedEventArgs e)
        {

            bool ok = true;
            int val;
            // Parsed as an int here and in GetParams, so text such as "2.5" is marked coral.
            if (!int.TryParse(this.textbox_thresholdSigmaCoref.Text, out val))
            {
                this.textbox_thresholdSigmaCoref.Background = Brushes.Coral; ok = false;
            }
            else
            {
                this.textbox_thresholdSigmaCoref.Background = m_default_background;
            }

            if (ok && val == PARAMETERS_CALIBX_AUTO.AutoDetection.LinesDetectionParameters.ThresholdSigmaCoef)
                ok = false;
            if (ok)
                NotifyParamsChanged();
        }

        private void textbox_residualTolerance_TextChanged(object sender, TextChangedEventArgs e)
        {

            bool ok = true;

            double val;
            if (!MilaVio.Common.Tools.RallazoConvert.TryParse(this.textbox_residualTolerance.Text, out val))
            {
                this.textbox_residualTolerance.Background = Brushes.Coral; ok = false;
            }
            else
            {
                this.textbox_residualTolerance.Background = m_default_background;
            }

            // The parsed double is compared with the stored tolerance.
            if (ok && val == PARAMETERS_CALIBX_AUTO.AutoDetection.LinesCorrelationParameters.ResidualTolerance_nm)
                ok = false;
            if (ok)
                NotifyParamsChanged();
        }
        #endregion

        #endregion
    }

}
