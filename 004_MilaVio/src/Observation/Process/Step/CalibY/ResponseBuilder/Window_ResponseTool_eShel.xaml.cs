/*
 * Builds an instrumental response curve for an echelle observation and lets the user tune it
 * interactively. SetSource accepts only an echelle observation with an eShel process, and a
 * reference spectrum is picked separately. Once both exist, Compute works on each order: it
 * divides the source spectrum, scaled through the reference, by the cropped reference. It can then
 * mask Balmer lines and telluric bands, median-filters and spline-smooths the result, applies it
 * back to the source and redraws every curve and annotation. Parameters are kept per order in one
 * ResponseCalculatorParameters object, with key -1 holding the global set, and the Order field
 * selects which entry the controls edit. The save button writes every stored order's response into
 * one FITS file and can raise ResponseCurveCreated.
 */
using FITS;
using OxyPlot;
using OxyPlot.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Step.CalibY.ResponseBuilder.LinesRemoval;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.IntensityReference;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
    public partial class Window_ResponseTool_eShel : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Holds whatever SetSource last accepted and stays null until then; Compute returns early
        /// while it is null.
        /// </summary>
        private IResponseEditorSourceData m_source_data = null;

        /// <summary>
        /// Typed view of m_source_data, null when the source is of another kind; SetSource stores
        /// only echelle sources, so after a successful SetSource this is non-null.
        /// </summary>
        private ResponseEditorSource_ObservationEchelle m_source_echelle
        {
            get
            {
                return m_source_data as ResponseEditorSource_ObservationEchelle;
            }
        }

        /// <summary>
        /// The eShel process behind the current source, or null without a source; it supplies the
        /// order range, the reference order and the extracted order spectra.
        /// </summary>
        private ObsProcess_eShel Process => m_source_echelle?.Observation?.Process as ObsProcess_eShel;

        /// <summary>
        /// Reference spectrum chosen in Window_ReferenceSpectrumSelection; Compute does nothing
        /// while it is null, and it serves both as the divisor for each order and as a displayed
        /// curve.
        /// </summary>
        private RallazoImageProcess m_spectrum_reference = null;

        /// <summary>
        /// Keeps the Balmer column annotations keyed by 1000 plus the line index, so DisplayBalmer
        /// can move existing columns instead of adding duplicates; Compute empties it whenever the
        /// plot is cleared.
        /// </summary>
        private class OxyplotTools
        {
            public Dictionary<int, RectangleAnnotation> Annotations_Balmer = new Dictionary<int, RectangleAnnotation>(10);
        }
        private OxyplotTools OxyplotContent = new OxyplotTools();

        /// <summary>
        /// Per-order results of the computations, keyed by order number; the save button writes one
        /// spectrum per entry.
        /// </summary>
        private ResponseEditorTargetData m_result_data = new ResponseEditorTargetData();

        /// <summary>
        /// While false, closing the window only hides it, so the same instance and its state can be
        /// shown again; a real close happens only once this is true.
        /// </summary>
        public bool CanCloseWindow = false;

        /// <summary>
        /// Raised by the save button with the chosen file name as sender, and only after the user
        /// confirms.
        /// </summary>
        public event EventHandler ResponseCurveCreated;

        private double m_smooth_coefficient = 1;

        /// <summary>
        /// slider_spline and label_spline bind to this through the DataContext set in the
        /// constructor; the setter raises PropertyChanged so both controls follow changes made in
        /// code, such as in InitUI or the continuum reset.
        /// </summary>
        public double SmoothCoefficient
        {
            get { return m_smooth_coefficient; }
            set
            {
                m_smooth_coefficient = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(SmoothCoefficient)));
            }
        }

        /// <summary>
        /// Order being edited, with -1 meaning all orders and the global parameter set. Compute
        /// overwrites it with each order number while looping and puts the selected value back
        /// after the loops, so code reached inside the loops sees that order's entry.
        /// </summary>
        private int Order { get; set; } = -1;

        /// <summary>
        /// Per-order parameters keyed by order number plus -1 for the global set, together with the
        /// Balmer and telluric file names and lists; SetSource resets and loads it for each new
        /// source.
        /// </summary>
        private ResponseCalculatorParameters ResponseCalculatorParameters = new ResponseCalculatorParameters();

        private Brush m_default_button_background;

        /// <summary>
        /// Makes the first Compute that reaches the end fit the plot to the data; it is then
        /// flipped to false so later recomputations keep the user's zoom.
        /// </summary>
        private bool m_fit_to_screen_once = true;

        public Window_ResponseTool_eShel()
        {
            InitializeComponent();

            slider_spline.DataContext = this;
            label_spline.DataContext = this;

            m_default_button_background = button_createRI.Background;

            LoadStrings();

            // Group definitions are registered once, before any curve exists, so the display can
            // attach the response and result curves to their group buttons.
            SetProfilsGroups();

            uc_display.expander_tools.IsExpanded = true;
        }

        private void LoadStrings()
        {
            // Fills every caption from the localized string table.
            Title = RallazoStrings.Wnd_RiBuilder_title;

            label_headerSource.Content = RallazoStrings.WndRIB_Source;
            label_headerReference.Content = RallazoStrings.WndRIB_Reference;
            label_headerLines.Content = RallazoStrings.WndRIB_Lines;
            label_headerContinuum.Content = RallazoStrings.WndRIB_Continuum;
            label_headerResponse.Content = RallazoStrings.WndRIB_Response;
            label_headerOrder.Content = RallazoStrings.UC_ToolCalibX_labelOrder;

            checkbox_balmer_lines.Content = RallazoStrings.WndRIB_BalmerLines;
            checkbox_telluric_bands.Content = RallazoStrings.WndRIB_TelluricBands;
            groupbox_balmer_coefficient.Header = RallazoStrings.WidthCoefficient;
            label_median_label.Content = RallazoStrings.MedianFilter;
            label_spline_label.Content = RallazoStrings.SmoothCoefficient;

            button_createRI.Content = RallazoStrings.PageAcquisition_button_saveFile;

            button_select_range_list.Content = RallazoStrings.RI_Creator_Change;
            button_edit_range_list.Content = RallazoStrings.WndSeqsEditor_Edit;
            button_reset_range_list.Content = RallazoStrings.LinesEditor_Reset;

            button_select_balmer_file.Content = RallazoStrings.RI_Creator_Change;
            button_edit_balmer_file.Content = RallazoStrings.WndSeqsEditor_Edit;
            button_reset_balmer.Content = RallazoStrings.LinesEditor_Reset;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Hiding instead of closing keeps the window and its computed results available for
            // the next time it is shown.
            if (!CanCloseWindow)
            {
                e.Cancel = true;
                Visibility = Visibility.Hidden;
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Position and size are written to the configuration as integers each time they
            // change.
            RallazoConfig.INSTANCE.WindowsRiBuilderEchelle_Left = (int)Left;
            RallazoConfig.INSTANCE.WindowsRiBuilderEchelle_Top = (int)Top;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RallazoConfig.INSTANCE.WindowsRiBuilderEchelle_Width = (int)Width;
            RallazoConfig.INSTANCE.WindowsRiBuilderEchelle_Height = (int)Height;
            RallazoConfig.INSTANCE.WindowsRiBuilderEchelle_WinState = WindowState;
        }

        private void uc_display_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Only the first dropped file is used; it is wrapped as a file source and passed
                // to SetSource, which ignores any source that is not an echelle observation with
                // an eShel process.
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length > 0)
                {
                    IResponseEditorSourceData source_data = new ResponseEditorSource_File(files[0]);
                    SetSource(source_data);
                }
            }
        }

        private void Button_select_source_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Window_ResponseToolSourceSelector();
            // Cancelling the selector leaves the current source unchanged.
            if (!dlg.ShowDialog().Value)
            {
                return;
            }

            SetSource(dlg.SourceData);
        }

        public void SetSource(IResponseEditorSourceData source_data)
        {
            // Sources of any other kind are rejected before any state changes, so the window keeps
            // its previous source and parameters.
            if (((source_data as ResponseEditorSource_ObservationEchelle)?.Observation?.Process as ObsProcess_eShel) == null)
            {
                return;
            }
            m_source_data = source_data;
            m_source_data.Updated += SourceDataUpdated;

            // Parameters are reset for this process's order range, then overwritten from
            // DefaultFilename, the file that button_set_as_default_Click writes.
            ResponseCalculatorParameters.Reset(Process.ParamsEshel.Orders.Min, Process.ParamsEshel.Orders.Max);
            ResponseCalculatorParameters.Load(ResponseCalculatorParameters.DefaultFilename);
            RefreshTelluricFilename();
            RefreshBalmerFilename();

            // Order is set to -1 before the combo box is refilled, so selecting the all-orders
            // item at index 0 is not a change for Combobox_order_SelectionChanged and no extra
            // Compute runs.
            Order = -1;
            combobox_order.Items.Clear();
            combobox_order.SelectedIndex = combobox_order.Items.Add(new ComboBoxItem() { DataContext = -1, Content = RallazoStrings.AllOrder });

            // An item's index equals its order minus Orders.Min plus one, which the previous and
            // next buttons rely on; for orders 30 to 60 the list holds 32 items, with order 30 at
            // index 1 and order 60 at index 31.
            for (int number = Process.ParamsEshel.Orders.Min; number <= Process.ParamsEshel.Orders.Max; number++)
            {
                combobox_order.Items.Add(new ComboBoxItem() { DataContext = number, Content = number });
            }

            // The reference header stays tinted until Compute runs with a reference, signalling
            // that one still has to be chosen.
            button_headerReference.Background = Brushes.LightCoral;
            InitUI();

            uc_source.Init(m_source_echelle);

            // Computes only if a reference was picked earlier; the zoom to full width follows in
            // either case.
            Compute();
            uc_display.Button_ZoomWidth_Click(this, null);
        }

        /// <summary>
        /// Pushes the parameter set that applies to the current Order into the controls and enables
        /// the order navigation buttons to match that Order.
        /// </summary>
        private void InitUI()
        {
            checkbox_show_full_wavelength_range.IsChecked = ResponseCalculatorParameters.ShowFullWavelengthRange;

            // A duplicate is read so that every value assigned below comes from one snapshot, even
            // if control change handlers write back into the live parameters while these
            // assignments run.
            var parameters = GetCurrentCalculatorParameters().Duplicate();

            checkbox_specific_parameters.IsChecked = parameters.UseCustomParameters;
            checkbox_telluric_bands.IsChecked = parameters.RemoveTelluricBands;
            checkbox_balmer_lines.IsChecked = parameters.RemoveBalmerLines;

            slider_median.Value = parameters.FilterSize;
            SmoothCoefficient = parameters.SmoothCoefficient;

            label_median.Content = parameters.FilterSize.ToString("0");

            // Custom parameters exist per order, so the checkbox is disabled in all-orders mode;
            // previous and next are disabled only at the ends of the order range, and both stay
            // enabled at -1.
            checkbox_specific_parameters.IsEnabled = Order != -1;
            button_previous_order.IsEnabled = Order != Process.ParamsEshel.Orders.Min;
            button_next_order.IsEnabled = Order != Process.ParamsEshel.Orders.Max;

            // balmer coefficient
            double coef = parameters.BalmerLinesWidthCoefficient;
            textbox_line_Width.Text = coef.ToString("0.##");
            // Passing the text through the Balmer width handler moves slider_line_width to the
            // matching position.
            button_balmer_width_coef_set_Click(this, null);
        }

        private void EnableUI(bool enable)
        {
            checkbox_balmer_lines.IsEnabled = slider_line_width.IsEnabled =
                checkbox_telluric_bands.IsEnabled =
                    slider_median.IsEnabled =
                        slider_spline.IsEnabled =
                            button_createRI.IsEnabled = enable;
        }

        private void SourceDataUpdated(object sender, EventArgs e)
        {
        }

        private void button_select_reference_Click(object sender, RoutedEventArgs e)
        {
            // On confirmation the reference and its label are replaced and the header tint is
            // cleared before recomputing; cancelling changes nothing.
            var dlg = new Window_ReferenceSpectrumSelection();
            if (dlg.ShowDialog().Value)
            {
                m_spectrum_reference = dlg.IMAGE_REFERENCE;
                label_reference.Content = dlg.REF;
                button_headerReference.Background = button_balmer_width_coef_set.Background;
                Compute();
            }
        }

        private void SetImage(ESpectrumId spectrum_type, int id, RallazoImageProcess spectrum, string legend, int brush_id)
        {
            // A null spectrum removes the curve with this id instead of drawing it.
            if (spectrum != null)
            {
                uc_display.SetCurve(id, spectrum, legend, brush_id, MilaVio.Common.Units.EAduUnit.Unknown);
            }
            else
            {
                uc_display.RemoveCurve(id);
            }
        }

        /// <summary>
        /// Derives the crop range for the current order and copies it into the global entry. It
        /// returns without change unless the window is initialized, the process has results, the
        /// Object1 basket holds both the lowest and the highest order, a reference exists and both
        /// end orders are wavelength calibrated.
        /// </summary>
        private void UpdateProcessParameters()
        {
            if (!IsInitialized)
            {
                return;
            }
            if (Process?.ResultsEshel == null)
            {
                return;
            }
            var dico = Process.ResultsEshel.DicBasketOrderSpectrum;
            // Process and its results are checked before dico is read, so the conditions below
            // can dereference them.
            if (Process == null || !dico.ContainsKey(BasketId.Object1) || !dico[BasketId.Object1].ContainsKey(Process.ParamsEshel.Orders.Min) || !dico[BasketId.Object1].ContainsKey(Process.ParamsEshel.Orders.Max))
            {
                return;
            }
            // Despite the names, spectrum_raw_max is the lowest-numbered order and
            // spectrum_raw_min the highest-numbered one; the low bound comes from the start of the
            // highest order and the high bound from the end of the lowest.
            var spectrum_raw_max = Process?.ResultsEshel?.DicBasketOrderSpectrum[BasketId.Object1][Process.ParamsEshel.Orders.Min];
            var spectrum_raw_min = Process?.ResultsEshel?.DicBasketOrderSpectrum[BasketId.Object1][Process.ParamsEshel.Orders.Max];

            if (m_spectrum_reference == null || !spectrum_raw_max.HasCalibration || !spectrum_raw_min.HasCalibration)
            {
                return;
            }

            // Parameters is indexed directly here, so an entry for the current Order, -1 included,
            // must exist.
            var parameters = ResponseCalculatorParameters.Parameters[Order];

            parameters.Crop = true;
            parameters.CropThresholdLow = spectrum_raw_min.PixelLambdaStart_Angstrom;
            parameters.CropThresholdHigh = spectrum_raw_max.PixelLambdaEnd_Angstrom;

            // The range is then clamped to the reference's coverage: orders spanning 4200 to 7100
            // Å with a reference covering 3800 to 7000 Å give a crop of 4200 to 7000 Å.
            if (parameters.CropThresholdLow < m_spectrum_reference.PixelLambdaStart_Angstrom)
            {
                parameters.CropThresholdLow = m_spectrum_reference.PixelLambdaStart_Angstrom;
            }

            if (parameters.CropThresholdHigh > m_spectrum_reference.PixelLambdaEnd_Angstrom)
            {
                parameters.CropThresholdHigh = m_spectrum_reference.PixelLambdaEnd_Angstrom;
            }

            // update global paramters
            var global_parameters = ResponseCalculatorParameters.Parameters[-1];
            // When Order is -1 both variables refer to the same entry, and these copies change
            // nothing.
            global_parameters.Crop = parameters.Crop;
            global_parameters.CropThresholdLow = parameters.CropThresholdLow;
            global_parameters.CropThresholdHigh = parameters.CropThresholdHigh;
        }

        /// <summary>
        /// Rebuilds the response for the selected order, or for every order when Order is -1, and
        /// redraws the whole plot. The first loop produces each raw response, line masking then
        /// runs once over all results, and the second loop filters, smooths, applies the response
        /// and adds the curves. Plot button toggle states are saved before the plot is cleared and
        /// restored at the end.
        /// </summary>
        private void Compute()
        {
            // A source and a reference are both required; until then the call does nothing.
            if (!IsInitialized || m_source_data == null || m_spectrum_reference == null)
            {
                return;
            }
            button_headerReference.Background = button_balmer_width_coef_set.Background;
            var saved_cursor = Mouse.OverrideCursor;
            // The finally block restores the previous cursor even if a step throws or returns
            // early.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // The crop bounds are refreshed before globalp is read, so the global entry
                // already carries the new range.
                UpdateProcessParameters();

                var globalp = ResponseCalculatorParameters.Parameters[-1];

                ResponseEditorColors.Default.Reset();

                ProcessParams_Echelle process_params = m_source_echelle?.Process.ParamsEshel;
                if (process_params == null)
                {
                    return;
                }

                // Each call records whether a button exists and whether it is checked, so the
                // user's visibility choices survive the RemoveAll below.
                var bstate = uc_display.GetButtonState((int)ESpectrumId.Source, out bool state1);
                var bstate2 = uc_display.GetButtonState((int)ESpectrumId.Reference, out bool state2);
                var bstate3 = uc_display.GetButtonState((int)ESpectrumId.Response, out bool state3);
                var bstate4 = uc_display.GetButtonState((int)ESpectrumId.Response_smooth, out bool state4);
                var bstate5 = uc_display.GetButtonState((int)ESpectrumId.source_result, out bool state5);
                var bstatet = uc_display.GetButtonState((int)ESpectrumId.telluric, out bool statet);
                var bstateb = uc_display.GetButtonState((int)ESpectrumId.balmer, out bool stateb);
                var bstateo = uc_display.GetButtonState((int)ESpectrumId.order, out bool stateo);
                uc_display.RemoveAll();

                // RemoveAll also took the Balmer annotations off the plot, so the cache is emptied
                // and DisplayBalmer creates them anew.
                OxyplotContent.Annotations_Balmer.Clear();


                // dico_order keeps the user's selection while Order follows the loop, and it is
                // written back once drawing is done.
                int dico_order = Order;

                // ---------- first loop where response are computed
                // we need the full response on each order to smooth it before IR correction
                for (int num_order = process_params.Orders.Min; num_order <= process_params.Orders.Max; num_order++)
                {
                    RallazoImageProcess spc;
                    m_source_echelle.GetSpectrum(num_order, out spc);


                    // In single-order mode every other order is skipped.
                    if (dico_order != -1 && dico_order != num_order)
                    {
                        continue;
                    }


                    {
                        int reforder = m_source_echelle.Process.ParamsEshel.Orders.Detection.OrderReference.Order;
                        Order = num_order;
                        bool use_globalp;
                        ResponseCalculatorOrderParameters parameters;
                        // use_globalp tells whether the global set was chosen for this order; in
                        // this method it only selects the curve colours.
                        ResponseCalculatorParameters.GetParameters(num_order, reforder, out use_globalp, out parameters);

                        // A fresh result replaces this order's entry; entries of orders skipped in
                        // single-order mode are not touched here.
                        var result = new ResponseEditorProcessResults();
                        result.ResponseSpectrum.m_header.SetKey("ORDER", num_order);
                        m_result_data.Set(num_order, result);



                        // The scaled source is used three ways: kept unchanged, copied for a
                        // cropped display, and copied into what becomes the response after the
                        // division below.
                        result.m_spectrum_source_scaled = m_spectrum_reference.Scale(spc);
                        result.m_spectrum_source_bounded = new RallazoImageProcess(result.m_spectrum_source_scaled);
                        result.m_spectrum_response = new RallazoImageProcess(result.m_spectrum_source_scaled);
                        // The reference is assigned, not copied; only its bounded copy is cropped.
                        result.m_spectrum_reference_scaled = m_spectrum_reference;
                        result.m_spectrum_reference_bounded = new RallazoImageProcess(result.m_spectrum_reference_scaled);

                        if (parameters.Crop)
                        {
                            // The bounds are the intersection of the configured crop, the response
                            // and the reference, with the reference's upper limit taken at pixel
                            // index Width. Example: a crop of 4200 to 7000 Å on an order covering
                            // 5000 to 5100 Å yields 5000 to 5100 Å.
                            double minbound = Math.Max(Math.Max(parameters.CropThresholdLow, result.m_spectrum_response.PixelLambdaStart_Angstrom), m_spectrum_reference.PixelLambdaStart_Angstrom);
                            double maxbound = Math.Min(Math.Min(parameters.CropThresholdHigh, result.m_spectrum_response.PixelLambdaEnd_Angstrom), m_spectrum_reference.GetWaveLengthForPixel(m_spectrum_reference.Width));

                            // Test widths (ie crop)
                            result.m_spectrum_response.Bound(minbound, maxbound);
                            result.m_spectrum_reference_bounded.Bound(minbound, maxbound);
                            result.m_spectrum_source_bounded.Bound(minbound, maxbound);
                        }

                        // Divide
                        if (result.m_spectrum_reference_bounded.Width != 0 && result.m_spectrum_response.Width != 0 && !result.m_spectrum_response.Divide(result.m_spectrum_reference_bounded))
                        {
                            RallazoLogger.LogError(RallazoStrings.Win_IrToolsCompute_Failure, LogLevel.Basic, true);
                        }
                    }

                }


                // removal of lines and atmospheric bands
                if (globalp.RemoveBalmerLines)
                {
                    // Line and band removal works on the raw responses of all computed orders
                    // together, before any smoothing, and only the global flags decide whether it
                    // runs.
                    ResponseCalculator.RemoveBandsOnResponse(dico_order, m_result_data, ResponseCalculatorParameters, ResponseCalculatorParameters.BalmerSpectralRanges);
                }

                if (globalp.RemoveTelluricBands)
                {
                    // The telluric list is reloaded from its file on every run, so edits made in
                    // the external editor reach the next Compute.
                    ResponseCalculatorParameters.TelluricRangesDef.Load(ResponseCalculatorParameters.TelluricRangesFilename);
                    ResponseCalculator.RemoveBandsOnResponse(dico_order, m_result_data, ResponseCalculatorParameters, ResponseCalculatorParameters.TelluricRangesDef);
                }

                // --------- second loop where smoothing and IR correction are done.

                for (int num_order = process_params.Orders.Min; num_order <= process_params.Orders.Max; num_order++)
                {
                    RallazoImageProcess spc;
                    m_source_echelle.GetSpectrum(num_order, out spc);
                    if (dico_order != -1 && dico_order != num_order)
                    {
                        continue;
                    }
                    {
                        // Even orders get the alternate colour and an order column; odd orders get
                        // neither.
                        bool order_alt = ((num_order % 2) == 0);

                        int reforder = m_source_echelle.Process.ParamsEshel.Orders.Detection.OrderReference.Order;
                        Order = num_order;
                        bool use_globalp;
                        ResponseCalculatorOrderParameters parameters;
                        ResponseCalculatorParameters.GetParameters(num_order, reforder, out use_globalp, out parameters);

                        ResponseEditorProcessResults result;
                        if (m_result_data.Get(num_order, out result))
                        {
                            // Filter
                            if (parameters.FilterSize > 1)
                            {
                                result.ResponseSpectrum = result.m_spectrum_response.Filter_Median(parameters.FilterSize);
                            }
                            else
                            {
                                result.ResponseSpectrum = result.m_spectrum_response;
                            }

                            // Smooth
                            if (parameters.SmoothCoefficient > 1 && result.ResponseSpectrum.Width > 0)
                            {
                                result.ResponseSpectrum = result.ResponseSpectrum.Smooth_Spline(Math.Exp(parameters.SmoothCoefficient));
                            }

                            // Apply_IR
                            result.m_spectrum_source_corrected = new RallazoImageProcess(result.m_spectrum_source_scaled);
                            // An order's curves are drawn only when applying the response
                            // succeeds; their ids are 100, 200, 300 and 400 plus the order number
                            // for source, raw response, smoothed response and corrected source.
                            if (ProcessStep_IR.ApplyIR(result.m_spectrum_source_corrected, result.ResponseSpectrum))
                            {
                                // The header key is set again because ResponseSpectrum may now be
                                // a new filtered or smoothed spectrum that lacks the key set in
                                // the first loop.
                                result.ResponseSpectrum.m_header.SetKey("ORDER", num_order);
                                m_result_data.Set(num_order, result);

                                Brush brsh = ResponseEditorColors.Default.Get(ESpectrumId.Source, order_alt, use_globalp);
                                uc_display.SetGroupedSpectrum((int)ESpectrumId.Source, 100 + num_order, result.m_spectrum_source_bounded, m_source_data.Name, MilaVio.Common.Units.EAduUnit.Unknown, brsh);

                                uc_display.CreateSpectrumButton((int)ESpectrumId.Reference, label_reference.Content.ToString());

                                brsh = ResponseEditorColors.Default.Get(ESpectrumId.Response, order_alt, use_globalp);
                                uc_display.SetGroupedSpectrum((int)ESpectrumId.Response, 200 + num_order, result.m_spectrum_response, RallazoStrings.Win_IrTools_RiCurve, MilaVio.Common.Units.EAduUnit.Unknown, brsh);

                                brsh = ResponseEditorColors.Default.Get(ESpectrumId.Response_smooth, order_alt, use_globalp);
                                uc_display.SetGroupedSpectrum((int)ESpectrumId.Response_smooth, 300 + num_order, result.ResponseSpectrum, RallazoStrings.Win_IrTools_RiCurveSmoothed, MilaVio.Common.Units.EAduUnit.Unknown, brsh);

                                brsh = ResponseEditorColors.Default.Get(ESpectrumId.source_result, order_alt, use_globalp);
                                uc_display.SetGroupedSpectrum((int)ESpectrumId.source_result, 400 + num_order, result.m_spectrum_source_corrected, RallazoStrings.Win_IrTools_SourceCorrected, MilaVio.Common.Units.EAduUnit.Unknown, brsh);
                            }

                            // The annotation buttons follow the checkboxes, which InitUI sets from
                            // the parameter set that applies.
                            if (checkbox_telluric_bands.IsChecked.Value)
                            {
                                uc_display.ManageAnnotationButton((int)ESpectrumId.telluric, RallazoStrings.WndRIB_TelluricBands, -1);
                            }

                            if (checkbox_balmer_lines.IsChecked.Value)
                            {
                                uc_display.ManageAnnotationButton((int)ESpectrumId.balmer, RallazoStrings.WndRIB_BalmerLines, -1);
                            }

                            if (order_alt)
                            {
                                DisplayOrderColumn(num_order, spc, order_alt, uc_display);
                            }
                        }
                    }
                }

                // Telluric columns are drawn from the reloaded list with ids of 2000 plus the
                // range index; a range from 6860 to 6890 Å gives a column centred on 6875 Å and 30
                // Å wide.
                if (globalp.RemoveTelluricBands)
                {
                    if (!ResponseCalculatorParameters.TelluricRangesDef.Load(ResponseCalculatorParameters.TelluricRangesFilename))
                    {
                        RallazoLogger.LogError("Failed to load atmospheric correction ranges definition file.", LogLevel.Basic, true);
                    }
                    else
                    {
                        for (int i = 0; i < ResponseCalculatorParameters.TelluricRangesDef.RANGES.Count; i++)
                        {
                            var rang = ResponseCalculatorParameters.TelluricRangesDef.RANGES[i];
                            var str = "Telluric";
                            var mid = (rang.X1 + rang.X2) / 2;
                            var len = Math.Abs(rang.X2 - rang.X1);
                            var ann = uc_display.SetAnnotationColumn((int)ESpectrumId.telluric, 2000 + i, mid, len, str, str, 270, Brushes.Ivory);
                            ann.TextVerticalAlignment = OxyPlot.VerticalAlignment.Bottom;
                            ann.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Right;
                            ann.Selectable = false;
                            ann.Stroke = OxyColors.Transparent;
                            var color = OxyColors.Wheat;
                            // An alpha of 125 out of 255 leaves the spectra visible behind the
                            // bands.
                            ann.Fill = OxyColor.FromArgb(125, color.R, color.G, color.B);
                        }
                    }
                }
                if (globalp.RemoveBalmerLines)
                {
                    // DisplayBalmer reads the width coefficient through Order, which at this point
                    // still holds the last order processed by the loops.
                    DisplayBalmer();
                }

                // The reference is drawn once for all orders, after the per-order curves.
                DisplayReferenceSpectrum();

                // Saved toggle states are reapplied only to buttons that existed before RemoveAll
                // and exist again now.
                if (bstate && uc_display.GetButton((int)ESpectrumId.Source, out ToggleButton button_) == true)
                {
                    button_.IsChecked = state1;
                }
                if (bstate2 && uc_display.GetButton((int)ESpectrumId.Reference, out ToggleButton button2) == true)
                {
                    button2.IsChecked = state2;
                }
                if (bstate3 && uc_display.GetButton((int)ESpectrumId.Response, out ToggleButton button3) == true)
                {
                    button3.IsChecked = state3;
                }
                if (bstate4 && uc_display.GetButton((int)ESpectrumId.Response_smooth, out ToggleButton button4) == true)
                {
                    button4.IsChecked = state4;
                }
                if (bstate5 && uc_display.GetButton((int)ESpectrumId.source_result, out ToggleButton button5) == true)
                {
                    button5.IsChecked = state5;
                }

                if (bstatet && uc_display.GetButton((int)ESpectrumId.telluric, out ToggleButton buttont) == true)
                {
                    buttont.IsChecked = statet;
                }
                if (bstateb && uc_display.GetButton((int)ESpectrumId.balmer, out ToggleButton buttonb) == true)
                {
                    buttonb.IsChecked = stateb;
                }
                if (bstateo && uc_display.GetButton((int)ESpectrumId.order, out ToggleButton buttonor) == true)
                {
                    buttonor.IsChecked = stateo;
                }
                // Restores the selection that the loops overwrote.
                Order = dico_order;
                button_createRI.IsEnabled = true;

                EnableUI(true);

                if (m_fit_to_screen_once)
                {
                    uc_display.uc_display_curve.FitToScreen(true, true, false);
                    m_fit_to_screen_once = !m_fit_to_screen_once;
                }
            }
            finally
            {
                Mouse.OverrideCursor = saved_cursor;
            }
        }

        /// <summary>
        /// Shades the wavelength span of one order with id 3000 plus the order, and adds a vertical
        /// line at its centre with id 3500 plus the order, labelled with the order number. Example:
        /// an order from 6500 to 6600 Å gives a 100 Å wide column centred on 6550 Å.
        /// </summary>
        public static void DisplayOrderColumn(int order, RallazoImageProcess spectrum, bool brush_alternance, UserControl_WorkshopProfil uc_display)
        {
            var ldeb = spectrum.PixelLambdaStart_Angstrom;
            var lfin = spectrum.PixelLambdaEnd_Angstrom;
            var mid = (ldeb + lfin) / 2.0;
            var len = lfin - ldeb;
            var ann = uc_display.SetAnnotationColumn((int)ESpectrumId.order, 3000 + order, mid, len, RallazoStrings.OrderNumber, "", 0, Brushes.Silver);
            OxyColor color = OxyColors.Silver;
            ann.Fill = OxyColor.FromArgb(100, color.R, color.G, color.B);            
            ann.Stroke = OxyColors.Transparent;

            // The line is silver only when brush_alternance is true; otherwise it is drawn with a
            // transparent brush.
            var label = uc_display.SetAnnotationAxialLine((int)ESpectrumId.order, 3500 + order, true, mid, 1, (LineStyle)11, false, RallazoStrings.OrderNumber, $"#{order}", false, brush_alternance? Brushes.Silver : Brushes.Transparent);
            // The label sits at 85 percent of the way along the line.
            label.TextLinePosition = 0.85;
            label.TextVerticalAlignment = OxyPlot.VerticalAlignment.Middle;
            label.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Center;
            label.TextOrientation = AnnotationTextOrientation.Horizontal;
            label.FontSize = 14;
        }

        /// <summary>
        /// Reloads the Balmer list from its file and draws one column per line, keyed by 1000 plus
        /// the line index, whose width is the line's WIDTH times the current width coefficient;
        /// existing columns are only moved. Example: a line at 6563 Å with WIDTH 20 and coefficient
        /// 1.5 spans 6548 to 6578 Å.
        /// </summary>
        private void DisplayBalmer()
        {
            ResponseCalculatorParameters.BalmerLines.Load(ResponseCalculatorParameters.BalmerLinesFilename);
            // draw balmer annotation
            int i = 0;
            for (int line_index = 0; line_index < ResponseCalculatorParameters.BalmerLines.LINES.Count; line_index++)
            {
                Balmer.LineDefinition line_def = ResponseCalculatorParameters.BalmerLines.LINES[line_index];
                double width = line_def.WIDTH * GetCurrentCalculatorParameters().BalmerLinesWidthCoefficient;
                var key = 1000 + i++;
                if (!OxyplotContent.Annotations_Balmer.ContainsKey(key))
                {
                    string name = line_def.NAME;
                    Brush brush = ResponseEditorColors.C(125, 160, 238, 160);
                    var ann = uc_display.SetAnnotationColumn((int)ESpectrumId.balmer, key, line_def.LINE, width, "Balmer", name, 270.0, brush);
                    ann.TextVerticalAlignment = OxyPlot.VerticalAlignment.Top;
                    ann.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Right;
                    ann.Selectable = false;
                    OxyplotContent.Annotations_Balmer.Add(key, ann);
                    ann.Stroke = OxyColors.Transparent;
                }
                else
                {
                    // This branch is taken when columns already exist, as when the width slider
                    // calls this; only the X bounds change, and the caller redraws the plot.
                    var ann = OxyplotContent.Annotations_Balmer[key];
                    ann.MinimumX = line_def.LINE - width / 2;
                    ann.MaximumX = line_def.LINE + width / 2;
                }
            }
        }

        private void DisplayReferenceSpectrum()
        {
            // Bounding a copy keeps the stored reference at full range; unless the full-range
            // option is set, the copy is cut to the global crop bounds.
            RallazoImageProcess ref_spc = new RallazoImageProcess(m_spectrum_reference);

            if (!ResponseCalculatorParameters.ShowFullWavelengthRange)
            {
                ref_spc.Bound(ResponseCalculatorParameters.Parameters[-1].CropThresholdLow, ResponseCalculatorParameters.Parameters[-1].CropThresholdHigh);
            }
            uc_display.SetGroupedSpectrum((int)ESpectrumId.Reference, 500, ref_spc, label_reference.Content.ToString(), MilaVio.Common.Units.EAduUnit.Unknown, ResponseEditorColors.C(10, 10, 10));
        }
        
        /// <summary>
        /// creates groups of profils with respective buttons
        /// </summary>
        private void SetProfilsGroups()
        {
            // Group 1 pairs the raw and the smoothed response, and group 2 pairs the reference
            // with the corrected source.
            var gp0 = new ProfilGroupDefinition();
            gp0.GroupId = 1;
            gp0.Label = RallazoStrings.ProfilGroupIR;
            gp0.ProfilIds.Add((int)ESpectrumId.Response);
            gp0.ProfilIds.Add((int)ESpectrumId.Response_smooth);
            uc_display.SetCurvesGroup(gp0);

            var gp1 = new ProfilGroupDefinition();
            gp1.GroupId = 2;
            gp1.Label = RallazoStrings.ProfilGroupRefResult;
            gp1.ProfilIds.Add((int)ESpectrumId.Reference);
            gp1.ProfilIds.Add((int)ESpectrumId.source_result);
            uc_display.SetCurvesGroup(gp1);
        }

        /// <summary>
        /// Writes one response spectrum per stored order into the chosen FITS file, then optionally
        /// announces the file.
        /// </summary>
        private void button_createRI_Click(object sender, RoutedEventArgs e)
        {
            // The proposed file lies in the session folder and is named after the observation.
            string name = $"{RallazoRunningContext.Instance.Session.Folder}\\{m_source_echelle.Observation.Name}_response.fit";

            FileInfo fi;
            if (!RallazoFileDlg.ShowDialog(false, RallazoFileDlg.Filter_FITS, true, name, out fi))
            {
                return;
            }

            // Only the file name without its folder is kept, and it is later passed as the sender
            // of ResponseCurveCreated.
            name = fi.Name;

            // An existing file is deleted first, so the writes below, one per order into the same
            // path, do not build on its previous content.
            if (File.Exists(fi.FullName))
            {
                File.Delete(fi.FullName);
            }

            foreach (int num_order in m_result_data.ProcessData.Keys)
            {
                var info = m_result_data.ProcessData[num_order];
                {
                    // Each ResponseSpectrum carries the ORDER header key set during Compute.
                    RallazoImageProcess ip = info.ResponseSpectrum;
                    FitsWriter.Write(fi.FullName, ip.m_header, ip.DATA, true);
                }
            }
            // The question is asked only when something listens to ResponseCurveCreated.
            if (ResponseCurveCreated != null)
            {
                if (MessageBox.Show(RallazoStrings.UC_ResponseTool_SetTheCurve, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ResponseCurveCreated(name, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Returns the current Order's entry when it exists and uses custom parameters, otherwise
        /// the global entry under -1, or null if neither exists; with Order at -1 the global entry
        /// is returned in both branches.
        /// </summary>
        private ResponseCalculatorOrderParameters GetCurrentCalculatorParameters()
        {
            ResponseCalculatorOrderParameters parameters = null;

            if (ResponseCalculatorParameters.Parameters.ContainsKey(Order))
            {
                parameters = ResponseCalculatorParameters.Parameters[Order];
                if (!parameters.UseCustomParameters)
                {
                    parameters = null;
                }
            }

            if (parameters == null)
            {
                if (ResponseCalculatorParameters.Parameters.ContainsKey(-1))
                {
                    parameters = ResponseCalculatorParameters.Parameters[-1];
                }
            }

            return parameters;
        }

        private void checkbox_balmer_lines_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox value goes into whichever set applies, which is the global one unless
            // this order uses custom parameters.
            bool use_custom_order = checkbox_balmer_lines.IsChecked.Value;
            GetCurrentCalculatorParameters().RemoveBalmerLines = use_custom_order;
            Compute();
        }

        private void slider_coef_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Value changes only update the parameters; recomputing waits for mouse-up or key-up
            // so that dragging does not rerun Compute at every step.
            UpdateCoef();
        }

        private void slider_coef_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Compute();
        }

        private void slider_coefFine_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateCoef();
        }

        private void slider_coefFine_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Compute();
        }

        /// <summary>
        /// Copies the median slider value and SmoothCoefficient into the applicable parameter set;
        /// it does nothing before initialization or when no set exists.
        /// </summary>
        private void UpdateCoef()
        {
            if (!IsInitialized)
            {
                return;
            }
            var parameters = GetCurrentCalculatorParameters();
            if (parameters == null)
            {
                return;
            }

            if (parameters.FilterSize != slider_median.Value)
            {
                parameters.FilterSize = slider_median.Value;
                // The label is refreshed only while the window is visible.
                if (IsVisible)
                {
                    label_median.Content = parameters.FilterSize.ToString("0");
                }
            }
              
            if (parameters.SmoothCoefficient != SmoothCoefficient)
            {
                parameters.SmoothCoefficient = SmoothCoefficient;
            }
        }

        private void slider_line_width_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void slider_line_width_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsInitialized)
            {
                return;
            }
            var parameters = GetCurrentCalculatorParameters();
            if (parameters == null)
            {
                return;
            }

            double coef = slider_line_width.Value;   // from -inf to 0 and 0 to +inf
            // Slider position 0 means a coefficient of 1; negative positions shrink the
            // coefficient towards 0 and positive ones grow it linearly: -1 gives 0.5, -3 gives
            // 0.25 and 2 gives 3. button_balmer_width_coef_set_Click applies the inverse mapping.
            if (coef < 0)
            {
                coef = -1.0 / (coef - 1);
            }
            else
            {
                coef = coef + 1;
            }

            // Changes under 0.01 are ignored. Only the Balmer columns are moved and the plot
            // redrawn; the response itself is recomputed later, by an action that calls Compute.
            if (Math.Abs(parameters.BalmerLinesWidthCoefficient - coef) > 0.01)
            {
                parameters.BalmerLinesWidthCoefficient = coef;
                textbox_line_Width.Text = GetCurrentCalculatorParameters().BalmerLinesWidthCoefficient.ToString("0.##");
                DisplayBalmer();
                uc_display.uc_display_curve.OxyplotModel.PlotModel.InvalidatePlot(false);
            }
        }

        private void button_resetContinuum_Click(object sender, RoutedEventArgs e)
        {
            // A median size of 1 and a smoothing coefficient of 1 both fall at or below the
            // thresholds in Compute, which turns filtering and smoothing off; no recomputation
            // starts here.
            slider_median.Value = 1;
            SmoothCoefficient = 1;
        }

        private void slider_coef_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            Compute();
        }

        private void slider_coefFine_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            Compute();
        }

        private void slider_line_width_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        private void Combobox_order_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int num = -1;
            ComboBoxItem cbItem = combobox_order.SelectedItem as ComboBoxItem;
            if (cbItem != null)
            {
                num = (int)cbItem.DataContext;
            }

            // Only a real change of order switches the controls to that order's parameters and
            // recomputes.
            if (cbItem != null && Order != num)
            {
                Order = (int)(combobox_order.SelectedItem as ComboBoxItem)?.DataContext;
                InitUI();
                Compute();
            }
        }

        private void checkbox_specific_parameters_Click(object sender, RoutedEventArgs e)
        {
            if (m_source_echelle == null)
            {
                return;
            }
            bool use_custom_order = checkbox_specific_parameters.IsChecked.Value;
            // Indexed directly; InitUI disables this checkbox while Order is -1.
            var parameters = ResponseCalculatorParameters.Parameters[Order];
            if (parameters.UseCustomParameters != use_custom_order)
            {
                parameters.UseCustomParameters = use_custom_order;
                // The controls are reloaded because the parameter set that applies has changed.
                InitUI();
                Compute();
            }
        }

        private void button_previous_order_Click(object sender, RoutedEventArgs e)
        {
            // From all-orders mode, previous jumps to the highest order at the last index and next
            // jumps to the lowest order at index 1.
            if (Order == -1)
            {
                combobox_order.SelectedIndex = combobox_order.Items.Count - 1;
            }
            else
            {
                combobox_order.SelectedIndex--;
            }
        }

        private void button_next_order_Click(object sender, RoutedEventArgs e)
        {
            if (Order == -1)
            {
                combobox_order.SelectedIndex = 1;
            }
            else
            {
                combobox_order.SelectedIndex++;
            }
        }

        private void Show_orders(bool show)
        {
            if (IsInitialized == false)
                return;

            // The order-column button's checked state is set only when the button exists.
            if (uc_display.GetButton((int)ESpectrumId.order, out ToggleButton button_or) == true)
            {
                button_or.IsChecked = show;
            }
        }

        private void button_select_range_list_Click(object sender, RoutedEventArgs e)
        {
            FileInfo fi;
            if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_CSV, false, ResponseCalculatorParameters.TelluricRangesFilename, out fi))
            {
                return;
            }

            // Picking the file already in use changes nothing.
            if (ResponseCalculatorParameters.TelluricRangesFilename == fi.FullName)
            {
                return;
            }

            ResponseCalculatorParameters.TelluricRangesFilename = fi.FullName;
            RefreshTelluricFilename();
            Compute();
        }

        private void RefreshTelluricFilename()
        {
            UpdateTextBox_CaretToEnd(textbox_telluric_filename, ResponseCalculatorParameters.TelluricRangesFilename);
        }

        private void UpdateTextBox_CaretToEnd(TextBox textbox, string text)
        {
            // Moving the caret to the end keeps the tail of a long path, the file name, in view;
            // the box is focused before the caret is set.
            textbox.Text = text;
            textbox.ToolTip = text;
            textbox.Focus();
            textbox.CaretIndex = textbox.Text.Length; // show tail of text            
        }

        private void RefreshBalmerFilename()
        {
            UpdateTextBox_CaretToEnd(textbox_balmer_filename, ResponseCalculatorParameters.BalmerLinesFilename);
        }

        private void button_edit_range_list_Click(object sender, RoutedEventArgs e)
        {
            // A missing file is first created from an empty list so the shell has something to
            // open.
            if (!File.Exists(ResponseCalculatorParameters.TelluricRangesFilename))
            {
                SpectralRanges ranges = new SpectralRanges();
                ranges.Save(ResponseCalculatorParameters.TelluricRangesFilename);
            }
            RallazoUiTools.ShellOpenFile(ResponseCalculatorParameters.TelluricRangesFilename);
        }

        private void button_reset_range_list_Click(object sender, RoutedEventArgs e)
        {
            // An existing file is deleted only after the user confirms; the list is then reset and
            // the plot recomputed.
            if (File.Exists(ResponseCalculatorParameters.TelluricRangesFilename))
            {
                if (MessageBox.Show(RallazoStrings.TelluricFileResetWarning, RallazoStrings.Warning, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return;
                }
                File.Delete(ResponseCalculatorParameters.TelluricRangesFilename);
            }

            ResponseCalculatorParameters.ResetTelluricList();
            Compute();
        }

        private void button_reset_parameters_Click(object sender, RoutedEventArgs e)
        {
            // Resets every order to default values for this process's order range without reading
            // the default file, then refreshes the controls and the plot.
            ResponseCalculatorParameters.Reset(Process.ParamsEshel.Orders.Min, Process.ParamsEshel.Orders.Max);
            InitUI();
            Compute();
        }

        private void button_set_as_default_Click(object sender, RoutedEventArgs e)
        {
            // SetSource loads the file written here for the next source.
            ResponseCalculatorParameters.Save(ResponseCalculatorParameters.DefaultFilename);
        }

        private void button_select_balmer_file_Click(object sender, RoutedEventArgs e)
        {
            FileInfo fi;
            if (!RallazoFileDlg.ShowDialog(true, RallazoFileDlg.Filter_CSV, false, ResponseCalculatorParameters.BalmerLinesFilename, out fi))
            {
                return;
            }

            if (ResponseCalculatorParameters.BalmerLinesFilename == fi.FullName)
            {
                return;
            }

            ResponseCalculatorParameters.BalmerLinesFilename = fi.FullName;
            RefreshBalmerFilename();
            Compute();
        }

        private void button_edit_balmer_file_Click(object sender, RoutedEventArgs e)
        {
            if (!File.Exists(ResponseCalculatorParameters.BalmerLinesFilename))
            {
                Balmer ranges = new Balmer();
                ranges.Save(ResponseCalculatorParameters.BalmerLinesFilename);
            }
            RallazoUiTools.ShellOpenFile(ResponseCalculatorParameters.BalmerLinesFilename);
        }

        private void button_reset_balmer_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(ResponseCalculatorParameters.BalmerLinesFilename))
            {
                if (MessageBox.Show(RallazoStrings.BalmerFileResetWarning, RallazoStrings.Warning, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return;
                }
                File.Delete(ResponseCalculatorParameters.BalmerLinesFilename);
            }

            ResponseCalculatorParameters.ResetBalmerLines();
            Compute();
        }

        private void checkbox_show_full_wavelength_range_Click(object sender, RoutedEventArgs e)
        {
            // This flag affects only the reference display: DisplayReferenceSpectrum crops to the
            // global bounds unless it is set.
            ResponseCalculatorParameters.ShowFullWavelengthRange = checkbox_show_full_wavelength_range.IsChecked.Value;
            Compute();
        }

        private void checkbox_telluric_bands_Click(object sender, RoutedEventArgs e)
        {
            // The value is stored in the applicable set, but Compute reads the telluric flag from
            // the global set only.
            GetCurrentCalculatorParameters().RemoveTelluricBands = checkbox_telluric_bands.IsChecked.Value;
            Compute();
        }

        private void button_refresh_Click(object sender, RoutedEventArgs e)
        {
            Compute();
        }

        /// <summary>
        /// Parses the typed coefficient, rewrites it with up to two decimals and moves
        /// slider_line_width to the inverse of the slider mapping: 0.5 gives -1, 1 gives 0 and 3
        /// gives 2. Text that cannot be parsed leaves everything unchanged.
        /// </summary>
        private void button_balmer_width_coef_set_Click(object sender, RoutedEventArgs e)
        {
            double v;
            if (!RallazoConvert.TryParse(textbox_line_Width.Text, out v))
            {
                return;
            }
            double taleur = v;
            textbox_line_Width.Text = taleur.ToString("0.##");

            if (taleur < 1.0)
            {
                taleur = -1.0 / taleur + 1.0;
            }
            else
            {
                taleur = taleur - 1.0;
            }
            slider_line_width.Value = taleur;
        }
    }
}
