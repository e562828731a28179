/*
 * Dialog for placing the reference line of a set-line wavelength calibration. SetSource loads a
 * duplicate of the step parameters and the two spectra, then the user drags a search area on the
 * raw spectrum or types its bounds, and each change recomputes the detected line position in
 * pixels. The polynomial choice, line type, wavelength and source spectrum are written straight
 * into Parameters, which the caller reads once the dialog closes. The calibrated view gets
 * coefficients from both spectra and applies them to a copy of the chosen spectrum. The m_editable
 * flag is checked by the input handlers, except the polynomial combo, so that control updates made
 * by code are not written back into Parameters.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using MilaVio.Observation.Process.Params;
using MilaVio.Img;
using MilaVio.Common.Log;
using MilaVio.Observation.Basket;
using MilaVio.Resources.Localization;
using OxyPlot;
using OxyPlot.Series;
using MilaVio.Img.OxyTools;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Spectrum.Calibration;

namespace MilaVio.Observation.Process.Step.CalibX.SetLine
{
    /// <summary>
    /// Logique d'interaction pour Window_CalibX_SetLine_Tool.xaml
    /// </summary>
    public partial class Window_CalibX_SetLine_Tool : Window
    {
        /// <summary>
        /// Parameters object
        /// </summary>
        public ProcessStepParams_CalibrationX_SetLine Parameters { get; set; }

        /// <summary>
        /// Calibration spectrum
        /// </summary>
        RallazoImageProcess m_spectrum_calibration;

        /// <summary>
        /// Source spectrum
        /// </summary>
        RallazoImageProcess m_spectrum_object;

        /// <summary>
        /// source spectrum
        /// </summary>
        private RallazoImageProcess Spectrum
        {
            get
            {
                // Returns null here so that handlers still firing during window teardown get no
                // spectrum instead of throwing.
                if (Parameters == null)
                {   // no error, we are closing the window, so set to null
                    return null;
                }

                // The spectrum shown and measured follows the source type: an Object source uses
                // the object spectrum, and any other type uses the calibration spectrum.
                if(Parameters.SourceSpectrum.RallazoType.Value == EnumRallazoImageClass.Object)
                {
                    return m_spectrum_object;
                }
                else
                {
                    return m_spectrum_calibration;
                }
            }
        }

        /// <summary>
        /// Edit area ID in oxyplot's hashtable
        /// </summary>
        const string s_edit_area_id = "area";

        /// <summary>
        /// An area that can be edited from oxyplot's mouse
        /// </summary>
        RallazoOxySelection m_oxyplot_selection = new RallazoOxySelection(OxyColors.Aquamarine, s_edit_area_id);

        /// <summary>
        /// Edit enabled
        /// </summary>
        bool m_editable = true;

        /// <summary>
        /// Computed line position
        /// </summary>
        double m_position_x_pixel = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        public Window_CalibX_SetLine_Tool()
        {
            // Must run first, because LoadStrings, InitCombo and the edit area setup all use
            // controls created from the XAML.
            InitializeComponent();

            // load and translate strings
            LoadStrings();
            // Parameters is still null here and nothing is selected yet, so the combo is only
            // filled, with no item chosen.
            InitCombo();

            // add edit area
            ucRawSpectrum.uc_display_curve.OxyplotModel.AddEditArea(s_edit_area_id, m_oxyplot_selection);
            // The area is registered under s_edit_area_id and then activated under the same id, so
            // mouse drags on the raw plot move this selection.
            ucRawSpectrum.uc_display_curve.OxyplotModel.SetEditAreaActivation(s_edit_area_id);

            // subscribe oxyplot selection
            m_oxyplot_selection.ValuesChanged += OnAreaSelectionValuesChanged;
            // Both handlers are attached before any spectrum is set, so every area change from the
            // plot goes through OnAreaSelectionValuesChanged.
            m_oxyplot_selection.SelectionEnded += OnAreaSelectionEnded;

            // show raw spectrum
            ShowSpectrum(false);

            // expanders
            ucRawSpectrum.expander_tools.Expanded += OnRawSpectrumExpander;
            ucRawSpectrum.expander_tools.Collapsed += OnRawSpectrumExpander;
            ucCalibratedSpectrum.expander_tools.Expanded += OnCalibrationSpectrumExpander;
            // The two expanders are linked, so opening or closing the tools on either display does
            // the same on the other.
            ucCalibratedSpectrum.expander_tools.Collapsed += OnCalibrationSpectrumExpander;
        }

        private void OnCalibrationSpectrumExpander(object sender, RoutedEventArgs e)
        {
            // The inequality check stops the echo: setting the raw expander raises its own
            // handler, which finds both states equal and does nothing more.
            if (ucRawSpectrum.expander_tools.IsExpanded != ucCalibratedSpectrum.expander_tools.IsExpanded)
            {
                ucRawSpectrum.expander_tools.IsExpanded = ucCalibratedSpectrum.expander_tools.IsExpanded;
            }
        }

        private void OnRawSpectrumExpander(object sender, RoutedEventArgs e)
        {
            // Mirrors OnCalibrationSpectrumExpander, and the same equality check keeps the two
            // handlers from calling each other endlessly.
            if(ucCalibratedSpectrum.expander_tools.IsExpanded != ucRawSpectrum.expander_tools.IsExpanded)
            {
                ucCalibratedSpectrum.expander_tools.IsExpanded = ucRawSpectrum.expander_tools.IsExpanded;
            }
        }

        /// <summary>
        /// Init combolist with a polynomial library
        /// </summary>
        private void InitCombo(string selected_name = "")
        {
            // An explicit selected_name wins over the current selection. The current name is
            // captured before Items.Clear, because clearing the items drops the selection.
            var dict = PolynomialDictionary.INSTANCE;

            // computes current selected index
            var current_selected = !string.IsNullOrEmpty(selected_name) ? selected_name :
                    (combobox_polynomial_name.SelectedItem as ComboBoxItem)?.Content as string;

            // fill combo
            combobox_polynomial_name.Items.Clear();
            foreach (var key in dict.Keys)
            {
                // Each item shows the library key and carries the library entry as its
                // DataContext.
                combobox_polynomial_name.Items.Add(new ComboBoxItem() { Content = key, DataContext = dict[key] });

                // When no item matches the kept name, for example after it was deleted from the
                // library, the combo is left with nothing selected.
                if (current_selected != null && current_selected == key)
                {
                    // The index is that of the item just added. Setting it raises the
                    // SelectionChanged handler, which copies the library polynomial into
                    // Parameters.
                    combobox_polynomial_name.SelectedIndex = combobox_polynomial_name.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Load and adapt strings
        /// </summary>
        private void LoadStrings()
        {
            // Every visible caption comes from the localized resources, so the XAML text is
            // replaced at construction.
            this.Title = RallazoStrings.SetLineCalibrationTool_Title;

            groupbox_source_polynomial.Header = RallazoStrings.SetLineCalibrationTool_SourcePolynomial;
            label_source_polynomial.Content = RallazoStrings.UCCam_name;
            button_library.Content = RallazoStrings.SetLineCalibrationTool_OpenLibrary;

            groupbox_reference_line_detection.Header = RallazoStrings.SetLineCalibrationTool_ReferenceLineDetection;
            label_search_area.Content = RallazoStrings.SetLineCalibrationTool_SearchArea;

            label_line_type.Content = RallazoStrings.SetLineCalibrationTool_LineType;
            label_emission.Content = RallazoStrings.UC_CalibX_RefPoint_buttonEmission;
            label_absorption.Content = RallazoStrings.UC_CalibX_RefPoint_buttonAbsorption;

            groupbox_reference_wavelength.Header = RallazoStrings.SetLineCalibrationTool_ReferenceWavelength;
            label_wavelength.Content = RallazoStrings.Wavelength;
            label_detected_line_position.Content = RallazoStrings.SetLineCalibrationTool_DetectedLine;

            button_show_uncalibrated.Content = RallazoStrings.SetLineCalibrationTool_ShowRawSpectrum;
            button_show_calibrated.Content = RallazoStrings.SetLineCalibrationTool_ShowCalibratedSpectrum;

            button_cancel.Content = RallazoStrings.Win_Wavelength_buttonCancel;
            button_validate.Content = RallazoStrings.Win_Wavelength_buttonValidate;
        }

        /// <summary>
        /// Set tool's source
        /// </summary>
        /// <param name="parameters"></param>
        public void SetSource(ProcessStepParams_CalibrationX_SetLine parameters,
            RallazoImageProcess spectrum_calibration, RallazoImageProcess spectrum_object)
        {
            // The window edits a duplicate, so the caller's object stays unchanged unless it takes
            // the edited Parameters back after validation.
            this.Parameters = parameters.Duplicate() as ProcessStepParams_CalibrationX_SetLine;
            this.m_spectrum_calibration = spectrum_calibration;
            this.m_spectrum_object = spectrum_object;

            // Both displays are cleared before the early return, so a window with no usable source
            // shows no leftover curves.
            ucRawSpectrum.RemoveAll();
            ucCalibratedSpectrum.RemoveAll();

            // Needs parameters and at least one spectrum. Which of the two is drawn is then
            // decided by the Spectrum property.
            if (Parameters == null || (spectrum_calibration == null && spectrum_object == null))
            {
                return;
            }

            // show raw (=unprocessed by the tool) spectrum
            ucRawSpectrum.SetCurve(3, Spectrum, RallazoStrings.Spectrum, MilaVio.Common.Units.EAduUnit.Unknown);
            // A new source always opens on the raw view.
            ucRawSpectrum.Visibility = Visibility.Visible;
            ucCalibratedSpectrum.Visibility = Visibility.Collapsed;

            // parameters
            m_editable = false;
            // m_editable is false at this point, so checking a radio button here does not reset
            // Parameters.SourceSpectrum through its Checked handler.
            if (Parameters.SourceSpectrum.RallazoType.Value == EnumRallazoImageClass.Object)
            {
                radiobutton_source_spectrum_object.IsChecked = true;
            }
            else
            {
                radiobutton_source_spectrum_calibration.IsChecked = true;
            }

            textbox_area_x1.Text = Parameters.SearchAreaStart.ToString();
            textbox_area_x2.Text = Parameters.SearchAreaEnd.ToString();

            // The selection keeps a middle point and an end point. With SearchAreaStart 100 and
            // SearchAreaEnd 300, the middle is (200, 0) and the end is (300, 0).
            m_oxyplot_selection.MIDDLE_AREA_START_POINT = new DataPoint((Parameters.SearchAreaStart + Parameters.SearchAreaEnd) / 2, 0);
            m_oxyplot_selection.AREA_END_POINT = new DataPoint(Parameters.SearchAreaEnd, 0);

            textbox_wavelength.Text = Parameters.ReferenceLineWavelength.ToString();

            if (Parameters.IsEmitive)
            {
                radiobutton_line_type_emitive.IsChecked = true;
            }
            else
            {
                radiobutton_line_type_absorption.IsChecked = true;
            }

            // The combo's SelectionChanged handler does not check m_editable, so choosing the
            // stored id here reloads PolynomialBackup from the library and shows it in uc_coefs.
            InitCombo(Parameters.PolynomialId);

            // enable edit
            m_editable = true;
        }

        /// <summary>
        /// Computed line position from Parameters
        /// </summary>
        private void ComputeReferenceLine()
        {
            // Spectrum can be null, so a null DATA may be passed. The second output is discarded
            // and only the pixel position is kept.
            ProcessStepCalibX.ComputeLinePosition(Spectrum?.DATA, Parameters.SearchAreaStart,
                           Parameters.SearchAreaEnd, Parameters.IsEmitive,
                          out m_position_x_pixel, out _);
            // Shown with three decimals, so a position of 512.3456 is displayed as 512.346.
            label_line_position.Content = m_position_x_pixel.ToString("0.000");
        }

        /// <summary>
        /// On spectrum's selection change
        /// </summary>
        private void OnAreaSelectionValuesChanged(object source, AreaChangedEventArgs e)
        {
            try
            {
                if (!m_editable)
                {
                    return;
                }
                // The flag is cleared while the text boxes are rewritten, so their TextChanged
                // handler does not push a rounded area back into the selection. If an exception is
                // thrown before the end, the flag is restored in the catch block, so later edits
                // still apply.
                m_editable = false;

                // The drag direction is normalized so that start is never greater than end.
                // Dragging from 400 back to 250 stores start 250 and end 400.
                if (e.AREA.Left >= e.AREA.Right)
                {
                    Parameters.SearchAreaStart = e.AREA.Right;
                    Parameters.SearchAreaEnd = e.AREA.Left;
                }
                else
                {
                    Parameters.SearchAreaStart = e.AREA.Left;
                    Parameters.SearchAreaEnd = e.AREA.Right;
                }
                textbox_area_x1.Text = Parameters.SearchAreaStart.ToString();
                textbox_area_x2.Text = Parameters.SearchAreaEnd.ToString();

                // The line is recomputed with the new bounds before the flag is restored.
                ComputeReferenceLine();

                m_editable = true;
            }
            catch (Exception ex)
            {
                m_editable = true;
                // A failure is only logged. The dialog stays open, and Parameters may already hold
                // the new area bounds.
                RallazoLogger.LogError(string.Format(RallazoStrings.UC_DispRefPoint_ProcessingNewCoef_Error, ex.Message));
            }
        }

        /// <summary>
        /// On mouse was released
        /// </summary>
        private void OnAreaSelectionEnded(object source, AreaChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Cancel button
        /// </summary>
        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal dialog. Returning false tells the caller to
            // ignore Parameters.
            this.DialogResult = false;
        }

        /// <summary>
        /// Ok button
        /// </summary>
        private void button_validate_Click(object sender, RoutedEventArgs e)
        {
            // Returns true, so the caller keeps the edited Parameters copy.
            this.DialogResult = true;
        }

        /// <summary>
        /// Compute polynomial from parameters
        /// Update polynomial control
        /// </summary>
        private void ComputePolynomial()
        {
            // The set-line parameters are wrapped into single-order parameters with the set_line
            // method, and both spectra are passed whichever of the two is the source.
            if(!ProcessStepCalibX.GetCalibrationCoefficients_SetLine(
                m_spectrum_calibration,
                m_spectrum_object,
                new ProcessStepParams_CalibrationX_SingleOrder(EWavelengthCalibrationMethod.set_line, Parameters, false),
                RallazoLogger.INSTANCE,
                out var coefs, out _, out _))
            {
                // When no coefficients can be computed, both coefficient and calibrated displays
                // keep their previous content.
                return;
            }

            // display polynomial
            uc_coefs_result.SetSource(coefs, double.NaN);

            // create test spectrum and calibrate it using coefs
            var cal_spectrum = new RallazoImageProcess();
            // The chosen spectrum is copied before calibration, so the raw display and the
            // measured spectrum stay uncalibrated.
            cal_spectrum.CopyFrom(Spectrum);
            if(ProcessStepCalibX.CalibrateX(cal_spectrum, coefs, false, RallazoLogger.INSTANCE))
            {
                // The calibrated curve is drawn in slot 1, and only when CalibrateX reports
                // success.
                ucCalibratedSpectrum.SetCurve(1, cal_spectrum, "Calibrated", 2, MilaVio.Common.Units.EAduUnit.Unknown);
                ucCalibratedSpectrum.ShowCurve(1, true);
            }
        }

        /// <summary>
        /// On Open library
        /// </summary>
        private void button_library_Click(object sender, RoutedEventArgs e)
        {
            var win = new Window_PolynomialCalibrationLibrary();
            // The library is modal, so the combo is refilled only after it closes, keeping the
            // current selection by name if it still exists.
            win.ShowDialog();
            InitCombo();
        }

        /// <summary>
        /// Selected item
        /// </summary>
        private void combobox_polynomial_name_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (combobox_polynomial_name.SelectedItem as ComboBoxItem)?.Content as string;
            // An empty selection, which also happens while the combo is being cleared, is ignored.
            if(item == null)
            {
                return;
            }
            // A name no longer in the library is ignored, so Parameters keeps its previous
            // polynomial.
            if(!PolynomialDictionary.INSTANCE.ContainsKey(item))
            {
                return;
            }
            Parameters.PolynomialId = item;
            // The polynomial id and its coefficients are stored together, so the step can use the
            // stored coefficients directly.
            Parameters.PolynomialBackup = PolynomialDictionary.INSTANCE[item];

            uc_coefs.SetSource(Parameters.PolynomialBackup, double.NaN);
        }

        /// <summary>
        /// Point1 changed
        /// </summary>
        private void textbox_area_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!m_editable)
            {
                return;
            }
            
            // Unparseable text is left to RallazoConvert to handle; both edges are read on every
            // keystroke in either box.
            double start = RallazoConvert.StringToDouble(textbox_area_x1.Text);
            // Unparseable text is handled by RallazoConvert, as the comment above says. Both edges
            // are read again on every keystroke in either box.
            double end = RallazoConvert.StringToDouble(textbox_area_x2.Text);

            var area = new RallazoAreaInt();
            double middle = (start + end) / 2;

            // Left receives the midpoint, in line with the middle point SetSource gives the
            // selection. With start 100 and end 301, the midpoint is 200.5, so Left is 200 and
            // Right is 301, because the int casts truncate.
            area.Left = (int)middle;
            area.Right = (int)end;

            m_oxyplot_selection.SetArea(area);
            // The model is updated and the plot invalidated, so the moved selection is redrawn
            // right away.
            ucRawSpectrum.uc_display_curve.OxyplotModel.UpdateModel(true, true);
            ucRawSpectrum.uc_display_curve.OxyplotModel.PlotModel.InvalidatePlot(false);

            ComputeReferenceLine();
        }
        
        /// <summary>
        /// Line tupe changed
        /// </summary>
        private void radiobutton_line_type_Click(object sender, RoutedEventArgs e)
        {
            if (!m_editable)
            {
                return;
            }
            // IsChecked is a nullable bool. Only a checked emission button gives an emission line,
            // and every other state stores absorption.
            if (radiobutton_line_type_emitive.IsChecked.Value == true)
            {
                Parameters.IsEmitive = true;
            }
            else
            {
                Parameters.IsEmitive = false;
            }
        }

        /// <summary>
        /// Wavelength changed
        /// </summary>
        private void textbox_wavelength_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!m_editable)
            {
                return;
            }

            var val = RallazoConvert.StringToDouble(textbox_wavelength.Text);
            // An unchanged parsed value is skipped, so retyping the same number leaves Parameters
            // untouched.
            if (Parameters.ReferenceLineWavelength == val)
            {
                return;
            }
            Parameters.ReferenceLineWavelength = val;
        }

        /// <summary>
        /// Show uncalibrated spectrum
        /// </summary>
        private void Show_uncalibrated_Click(object sender, RoutedEventArgs e)
        {

            ShowSpectrum(false); ;
        }

        /// <summary>
        /// Show calibrated or uncalibrated spectrum
        /// </summary>
        private void ShowSpectrum(bool show_calibrated)
        {
            // The two displays are exclusive: exactly one is visible at any time.
            ucRawSpectrum.Visibility = show_calibrated ? Visibility.Collapsed : Visibility.Visible;
            ucCalibratedSpectrum.Visibility = show_calibrated ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Show calibrated spectrum
        /// </summary>
        private void Show_calibrated_Click(object sender, RoutedEventArgs e)
        {
            // Coefficients are recomputed before the view switches, so the calibrated curve
            // reflects the current Parameters.
            ComputePolynomial();
            ShowSpectrum(true);
        }

        /// <summary>
        /// Cal spectrum as source
        /// </summary>
        private void radiobutton_source_spectrum_calibration_Checked(object sender, RoutedEventArgs e)
        {
            if (!m_editable)
            {
                return;
            }

            // The spectrum is chosen by the new SourceSpectrum's type, so the raw curve in slot 3
            // must be redrawn after the change.
            Parameters.SourceSpectrum = BasketId.Calibration1.Duplicate();
            ucRawSpectrum.SetCurve(3, Spectrum, RallazoStrings.Spectrum, MilaVio.Common.Units.EAduUnit.Unknown);
            ShowSpectrum(false);
        }

        /// <summary>
        /// Object spectrum as source
        /// </summary>
        private void radiobutton_source_spectrum_object_Checked(object sender, RoutedEventArgs e)
        {
            if (!m_editable)
            {
                return;
            }

            // Same flow as for the calibration source. Through the Spectrum property, the Object1
            // id selects m_spectrum_object.
            Parameters.SourceSpectrum = BasketId.Object1.Duplicate();
            ucRawSpectrum.SetCurve(3, Spectrum, RallazoStrings.Spectrum, MilaVio.Common.Units.EAduUnit.Unknown);
            ShowSpectrum(false);
        }
    }
}
