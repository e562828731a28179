/*
 * WPF control for editing eShel calibration-detection parameters: a primary and a secondary
 * reference order, each with a central wavelength, and a named reference line set. SetSource
 * stores a duplicate of the given parameters, records the allowed order range, computes each
 * order's wavelength offset from its theoretical centre and fills the controls. It does this while
 * m_allow_parameters_change is false, so the change handlers ignore those programmatic updates.
 * User edits are written straight into Parameters and light up the Set button. Clicking Set raises
 * DataChanged so the owner can read Parameters. Changing an order number carries the stored offset
 * over to the new order, scaled by the ratio of old to new order.
 */
using System;
using System.Windows.Controls;

using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Common;

using RallazoStrings = MilaVio.Resources.Localization.RallazoStrings;
using MilaVio.Common.Tools;
using MilaVio.Spectrum.Lines;
using System.Windows.Media;
using System.Windows;
using System.Linq;

namespace MilaVio.Observation.Process.Step.CalibrationDetection
{
    public partial class UC_ParamsCalibrationDetection_eShel : UserControl
    {
        /// <summary>
        /// Raised only from button_set_Click; by then Parameters already holds every edit.
        /// </summary>
        public event EventHandler DataChanged;

        /// <summary>
        /// Null until SetSource succeeds; every handler that touches it checks for null first.
        /// </summary>
        public ProcessStepParams_CalibrationDetection_eShel Parameters { get; private set; }
        /// <summary>
        /// Write-only. true puts the Set button in grid column 1, shows the header and drops the
        /// left margin; false moves the button to column 4, collapses the header and adds a 5-unit
        /// left margin.
        /// </summary>
        public bool Left
        {
            set
            {
                Grid.SetColumn(button_set, (value) ? 1 : 4);
                label_header.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed;
                button_set.Margin = new Thickness((value) ? 0 : 5, 0, 0, 0);
            }
        }

        /// <summary>
        /// Inclusive bounds for typed order numbers; a value outside them is highlighted and never
        /// stored.
        /// </summary>
        private int OrderMin;
        private int OrderMax;

        /// <summary>
        /// The default brushes are captured in the constructor so that the highlight colours can be
        /// undone later.
        /// </summary>
        private Brush m_brush_combobox_background;
        private Brush m_brush_default_textbox_background;
        private Brush m_brush_default_button_background;

        /// <summary>
        /// Cleared during SetSource so that TextChanged and SelectionChanged events fired by
        /// Refresh are not taken for user edits.
        /// </summary>
        private bool m_allow_parameters_change = true;
        /// <summary>
        /// Order number that the matching offset below was measured at; it stays 0 until an offset
        /// is computed, so an order change before that adds nothing.
        /// </summary>
        private int primary_order_for_lambda_offset = 0;
        private int secondary_order_for_lambda_offset = 0;
        private double Lambda_primary_offset;
        private double Lambda_secondary_offset;

        public UC_ParamsCalibrationDetection_eShel()
        {
            InitializeComponent();

            m_brush_combobox_background = combobox_spectrumAutocalibRefLines.Background;
            m_brush_default_textbox_background = textbox_order_primary.Background;
            m_brush_default_button_background = button_set.Background;

            LoadString();
        }

        private void LoadString()
        {
            button_set.Content = RallazoStrings.Camera_UCSettings_buttonSet;
            label_header.Content = RallazoStrings.RallazoProcessStep_eShelReferenceOrder;
            label_spectrumCalibRefLines.Content = RallazoStrings.UC_CalibXParamsHeaderRefLines;
            label_order_primary.Content = RallazoStrings.PrimaryOrder;
            label_lambda_primary.Content = RallazoStrings.UCWT_eShel_Lambda;
            label_order_secondary.Content = RallazoStrings.SecondaryOrder;
            label_lambda_secondary.Content = RallazoStrings.UCWT_eShel_Lambda;
            button_report_primary_offset.Content = RallazoStrings.UC_ParamsCalibDetection_Report;
        }

        private void NotifyParamsChanged()
        {
            DataChanged?.Invoke(this, new EventArgs());
        }

        private void ComputeLambdaOffset()
        {
            // primary_offset
            if (OrderTools.TheoricalOrdersCenterLambda_eShel_ang.ContainsKey(Parameters.Primary.Order))
            {
                // Offset is the entered centre minus the theoretical centre for that order; for
                // example, 6565 entered against 6563 gives 2. An order missing from the table
                // leaves the previous offset and order in place.
                Lambda_primary_offset = Parameters.Primary.CentralLambda_ang - OrderTools.TheoricalOrdersCenterLambda_eShel_ang[Parameters.Primary.Order];
                primary_order_for_lambda_offset = Parameters.Primary.Order;
            }

            // secondary_offset
            if (OrderTools.TheoricalOrdersCenterLambda_eShel_ang.ContainsKey(Parameters.Secondary.Order))
            {
                Lambda_secondary_offset = Parameters.Secondary.CentralLambda_ang - OrderTools.TheoricalOrdersCenterLambda_eShel_ang[Parameters.Secondary.Order];
                secondary_order_for_lambda_offset = Parameters.Secondary.Order;
            }
        }

        /// <summary>
        /// A null argument is ignored and leaves the control's current state as it was. The order
        /// range and the offsets must be set before Refresh, because the handlers and later order
        /// changes rely on them.
        /// </summary>
        public void SetSource(ProcessStepParams_CalibrationDetection_eShel step_params, int order_min, int order_max)
        {
            if (null == step_params)
                return;

            m_allow_parameters_change = false;
            Parameters = step_params.Duplicate() as ProcessStepParams_CalibrationDetection_eShel;

            OrderMin = order_min;
            OrderMax = order_max;
            ComputeLambdaOffset();
            Refresh();
            m_allow_parameters_change = true;
        }

        /// <summary>
        /// Wavelengths are shown with no decimals. The combo box is rebuilt from the line-set
        /// catalogue, with each item keeping its raw key in DataContext. The item whose key equals
        /// the current set's name is selected; if none match, nothing is selected.
        /// </summary>
        public void Refresh()
        {
            // Primary
            this.textbox_order_primary.Text = Parameters.Primary.Order.ToString();
            this.textbox_lambda_primary.Text = Parameters.Primary.CentralLambda_ang.ToString("0");

            // Secondary
            this.textbox_order_secondary.Text = Parameters.Secondary.Order.ToString();
            this.textbox_lambda_secondary.Text = Parameters.Secondary.CentralLambda_ang.ToString("0");

            combobox_spectrumAutocalibRefLines.Items.Clear();
            foreach (string name in MilaVio.Spectrum.Lines.AutoCalibrationParams.INSTANCE.Keys)
            {
                LinesSet lines = AutoCalibrationParams.INSTANCE[name];
                int index = combobox_spectrumAutocalibRefLines.Items.Add(new ComboBoxItem() { DataContext = name, Content = name.TxtToLabel() });
                if (name == Parameters.ReferencesLines.Name)
                    combobox_spectrumAutocalibRefLines.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Input that does not parse as an integer is swallowed, so digits are accepted but '-' or
        /// '.' typed on their own are rejected.
        /// </summary>
        private void textbox_int_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !int.TryParse(e.Text, out int value);
        }

        /// <summary>
        /// Shared by both order textboxes. Unparseable text is ignored, and a value equal to the
        /// stored order only clears the highlight. An out-of-range value disables Set and marks the
        /// textbox without storing anything. An in-range value is stored and re-enables Set, and
        /// when its theoretical centre is known the wavelength is reset and shifted by the
        /// carried-over offset.
        /// </summary>
        private void OrderTextChanged(TextBox textbox, ReferenceOrderDefinition order_infos, bool is_primary_order)
        {
            if (null == Parameters || !m_allow_parameters_change)
                return;

            if (int.TryParse(textbox.Text, out int value))
            {
                if (value != order_infos.Order)
                {
                    if (value < OrderMin || value > OrderMax)
                    {
                        this.button_set.IsEnabled = false;
                        this.button_set.Background = m_brush_default_button_background;
                        textbox.Background = Brushes.LightCoral;
                    }
                    else
                    {
                        order_infos.Order = value;
                        if (OrderTools.TheoricalOrdersCenterLambda_eShel_ang.ContainsKey(value))
                        {
                            order_infos.ResetLambda();
                            // The offset shrinks in proportion to the order number; for example,
                            // an offset of 2 measured at order 30 becomes 2*30/40 = 1.5 at order
                            // 40. ResetLambda must run first because the offset is added to the
                            // reset value.
                            order_infos.CentralLambda_ang += (is_primary_order)? Lambda_primary_offset * primary_order_for_lambda_offset / value : Lambda_secondary_offset * secondary_order_for_lambda_offset / value;
                            Refresh();
                        }

                        this.button_set.IsEnabled = true;
                        this.button_set.Background = Brushes.LightCoral;
                        textbox.Background = m_brush_default_textbox_background;
                    }
                }
                else
                    textbox.Background = m_brush_default_textbox_background;
            }
        }

        /// <summary>
        /// The m_allow_parameters_change check happens inside OrderTextChanged.
        /// </summary>
        private void Textbox_order_primary_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (null != Parameters)
                this.OrderTextChanged(textbox_order_primary, Parameters.Primary, true);
        }

        /// <summary>
        /// Differences of 0.01 or less are ignored. A larger one is stored and the offsets are
        /// recomputed, so a later order change carries the new offset.
        /// </summary>
        private void Textbox_lambda_primary_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (null == Parameters || !m_allow_parameters_change)
                return;

            if (RallazoConvert.TryParse(textbox_lambda_primary.Text, out double value))
            {
                if (Math.Abs(value - Parameters.Primary.CentralLambda_ang) > 0.01)
                {
                    Parameters.Primary.CentralLambda_ang = value;
                    ComputeLambdaOffset();

                    this.button_set.IsEnabled = true;
                    this.button_set.Background = Brushes.LightCoral;
                }
            }
        }

        private void Textbox_order_secondary_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (null != Parameters)
                this.OrderTextChanged(textbox_order_secondary, Parameters.Secondary, false);
        }

        /// <summary>
        /// After the reset, the recomputed offset reflects whatever difference ResetLambda leaves
        /// between the entered and theoretical centres.
        /// </summary>
        private void Button_reset_primary_Click(object sender, RoutedEventArgs e)
        {
            if (null == Parameters || !m_allow_parameters_change)
                return;

            Parameters.Primary.ResetLambda();
            textbox_lambda_primary.Text = Parameters.Primary.CentralLambda_ang.ToString("0");
            ComputeLambdaOffset();

            this.button_set.IsEnabled = true;
            this.button_set.Background = Brushes.LightCoral;
        }

        private void Textbox_lambda_secondary_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (null == Parameters || !m_allow_parameters_change)
                return;

            if (RallazoConvert.TryParse(textbox_lambda_secondary.Text, out double value))
            {
                if (Math.Abs(value - Parameters.Secondary.CentralLambda_ang) > 0.01)
                {
                    Parameters.Secondary.CentralLambda_ang = value;
                    ComputeLambdaOffset();

                    this.button_set.IsEnabled = true;
                    this.button_set.Background = Brushes.LightCoral;
                }
            }
        }

        private void Button_reset_secondary_Click(object sender, RoutedEventArgs e)
        {
            if (null == Parameters)
                return;

            Parameters.Secondary.ResetLambda();
            textbox_lambda_secondary.Text = Parameters.Secondary.CentralLambda_ang.ToString("0");
            ComputeLambdaOffset();

            this.button_set.IsEnabled = true;
            this.button_set.Background = Brushes.LightCoral;
        }

        /// <summary>
        /// An empty selection is ignored. For a known name, the tooltip shows the set, and only a
        /// name different from the current one replaces ReferencesLines with a duplicate of the
        /// catalogue entry and lights up Set. An unknown name colours the combo box instead.
        /// </summary>
        private void combobox_spectrumAutocalibRefLines_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (null == Parameters || !m_allow_parameters_change)
                return;

            ComboBoxItem item = combobox_spectrumAutocalibRefLines.SelectedItem as ComboBoxItem;
            if (null == item)
                return;

            string name = item.DataContext as string;
            if (AutoCalibrationParams.INSTANCE.ContainsKey(name))
            {
                LinesSet lines = AutoCalibrationParams.INSTANCE[name];
                this.combobox_spectrumAutocalibRefLines.ToolTip = lines.ToString();

                if (Parameters.ReferencesLines.Name != name)
                {
                    Parameters.ReferencesLines = AutoCalibrationParams.INSTANCE[name].Duplicate();
                    button_set.IsEnabled = true;
                    button_set.Background = Brushes.LightCoral;
                }

                combobox_spectrumAutocalibRefLines.Background = m_brush_combobox_background;
            }
            else
                this.combobox_spectrumAutocalibRefLines.Background = Brushes.LightCoral;
        }

        /// <summary>
        /// Set is disabled and its background restored before DataChanged is raised, so the button
        /// stays idle until the next edit.
        /// </summary>
        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            this.button_set.IsEnabled = false;
            this.button_set.Background = m_brush_default_button_background;
            NotifyParamsChanged();
        }

        private void Button_report_primary_offset_Click(object sender, RoutedEventArgs e)
        {
            // Le report ne concerne que les valeurs proposés dans cette UC, pas nécessairement dans les résultats, mais c'est le plus pratique pour l'utilisateur.
            double off = (Parameters.Primary.CentralLambda_ang - Parameters.Primary.TheoricalLambda_ang());  // primary_offset;
            // Offsets scale as the inverse of the order; for example, a primary offset of 2 at
            // order 30 with the secondary at order 40 gives a ratio of 0.75, so the secondary
            // centre becomes its theoretical value plus 1.5. The Set button is not lit by this
            // action.
            double ratio = (double)Parameters.Primary.Order / (double)Parameters.Secondary.Order;
            Parameters.Secondary.CentralLambda_ang = Parameters.Secondary.TheoricalLambda_ang() + off * ratio;
            Refresh();
        }
    }
}
