/*
 * Builds an instrument response curve: a source spectrum is divided by a reference spectrum,
 * optionally cut to wavelength bounds and cleared of Balmer and telluric lines, then smoothed with
 * a spline. The source comes from a dropped file or a selector dialog as an
 * IResponseEditorSourceData, which scales spectra, supplies its own control, raises Updated and
 * saves the result. UI changes funnel into Compute, which rebuilds every working spectrum from the
 * scaled inputs and pushes curves to uc_display under ESpectrumId ids. Line markers are pairs of
 * plot lines whose heights come from GetMinMax.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using MilaVio.Config;
using MilaVio.Common.Log;
using MilaVio.Img;
using MilaVio.Observation.Process.Step;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;
using MilaVio.Spectrum.IntensityReference;
using System.Windows.Media;
using MilaVio.Spectrum.Lines;
using MilaVio.Common.Units;
using System.Windows.Input;
using System;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
    public partial class Window_ResponseTool : Window
    {
        /// <summary>
        /// Current spectrum provider, set by SetSource; it is null until then, which the guards in
        /// UpdateReference and Compute check.
        /// </summary>
        private IResponseEditorSourceData m_source_data;

        /// <summary>
        /// They start as fresh instances, not null, so Compute also relies on its Width &lt; 2 test
        /// before working on the source.
        /// </summary>
        RallazoImageProcess m_spectrum_source_scaled = new RallazoImageProcess();
        RallazoImageProcess m_spectrum_reference_scaled = new RallazoImageProcess();

        /// <summary>
        /// Reference as returned by the selection dialog; UpdateReference rescales it whenever the
        /// source changes, and its own wavelength range limits the bounds in Compute.
        /// </summary>
        RallazoImageProcess m_spectrum_reference;

        /// <summary>
        /// Rebuilt on each Compute; m_spectrum_response first holds the source, then source divided
        /// by reference, then the smoothed curve that is saved.
        /// </summary>
        RallazoImageProcess m_spectrum_source_bounded;
        RallazoImageProcess m_spectrum_reference_bounded;
        RallazoImageProcess m_spectrum_response;
        RallazoImageProcess m_spectrum_source_corrected; // source corrigé avec RI

        /// <summary>
        /// While false, Window_Closing turns a close into hiding, so the owner must set it to true
        /// before the window can really close.
        /// </summary>
        public bool CanCloseWindow = false;

        /// <summary>
        /// Raised after a successful save when the user accepts; the sender is the saved file name,
        /// not this window.
        /// </summary>
        public event EventHandler ResponseCurveCreated;

        /// <summary>
        /// Lets the Set buttons drop the LightCoral pending marker set by the bound text handlers.
        /// </summary>
        Brush m_default_button_background;

        /// <summary>
        /// Spline smoothing coefficient; 1 matches coarse 0 and fine 5, for which UpdateCoef gives
        /// exp(0).
        /// </summary>
        double m_coef = 1;

        /// <summary>
        /// Values serve both as curve ids in uc_display and as ids in the profile groups; Source
        /// starts at 1, so the ids run from 1 to 5.
        /// </summary>
        private enum ESpectrumId { Source = 1, Reference, Response, Response_smooth, source_result };

        /// <summary>
        /// Width of the window around each Balmer line, used for removal and for the horizontal
        /// marker bar; the width slider overwrites it.
        /// </summary>
        double m_lineWidth = 30;

        /// <summary>
        /// First UI line index for Balmer markers and for telluric markers; each spectral line
        /// takes two consecutive indices, one vertical line and one bar.
        /// </summary>
        int m_indexBalmer = 10;
        int m_index_telluric_lines = 30;

        // ----------------------------
        // --- CONSTRUCTOR
        // ----------------------------
        public Window_ResponseTool()
        {
            InitializeComponent();
            // Read before any bound text can change, so it is the unmarked button look.
            m_default_button_background = button_boundLow.Background;
            // Syncs the bound controls with the checkbox's initial state; the Compute it triggers
            // returns at once because no source is set yet.
            checkbox_boundsActive_Click(this, null);
            LoadStrings();
            // Curve groups are registered before any curve is pushed.
            SetProfilsGroups();
            uc_display.expander_tools.IsExpanded = true;
        }

        // ----------------------------
        // --- LOAD WINDOW STRINGS
        // ----------------------------
        private void LoadStrings()
        {
            Title = RallazoStrings.Wnd_RiBuilder_title;

            label_headerSource.Content = RallazoStrings.WndRIB_Source;
            label_headerReference.Content = RallazoStrings.WndRIB_Reference;
            label_headerBounds.Content = RallazoStrings.RallazoProcessStep_crop;
            label_headerLines.Content = RallazoStrings.WndRIB_Lines;
            label_headerContinuum.Content = RallazoStrings.WndRIB_Continuum;
            label_headerResponse.Content = RallazoStrings.WndRIB_Response;

            checkbox_boundsActive.Content = RallazoStrings.Camera_UCSettings_buttonActivate;
            label_low.Content = RallazoStrings.WndRIB_Low;
            label_high.Content = RallazoStrings.WndRIB_High;

            button_boundHigh.Content = button_boundLow.Content = RallazoStrings.Camera_UCSettings_buttonSet;

            checkbox_balmer_lines.Content = RallazoStrings.WndRIB_BalmerLines;
            checkbox_show_balmer_lines.Content = RallazoStrings.UCWT_Polarimetry_display;
            checkbox_linesAtmo.Content = RallazoStrings.WndRIB_TelluricBands;
            checkbox_showLinesAtmo.Content = RallazoStrings.UCWT_Polarimetry_display;

            label_headerLinesWidth.Content = RallazoStrings.UCArea_Left;
            label_coarse.Content = RallazoStrings.WndRIB_Coarse;
            label_fine.Content = RallazoStrings.WndRIB_Fine;
            button_createRI.Content = RallazoStrings.PageAcquisition_button_saveFile;
            button_resetContinuum.Content = RallazoStrings.UCThreshold_Reset;
        }

        // ------------------------------------
        // ---- Window events
        // ------------------------------------
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Hiding keeps the loaded source, reference and settings, so showing the window again
            // resumes where it was.
            if( ! CanCloseWindow) {
                e.Cancel = true;
                Visibility = Visibility.Hidden;
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // The casts truncate the position to whole units before it is stored in the shared
            // configuration.
            RallazoConfig.INSTANCE.WindowsRiBuilder_Left = (int)Left;
            RallazoConfig.INSTANCE.WindowsRiBuilder_Top = (int)Top;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RallazoConfig.INSTANCE.WindowsRiBuilder_Width = (int)Width;
            RallazoConfig.INSTANCE.WindowsRiBuilder_Height = (int)Height;
            // The window state is stored together with the size on every resize.
            RallazoConfig.INSTANCE.WindowsRiBuilder_WinState = WindowState;
        }

        // ------------------------------------
        // ---- OPERATIONS
        // ------------------------------------

        private void uc_display_Drop(object sender, DragEventArgs e)
        {
            // Only file drops are handled; other drag data is ignored.
            if( e.Data.GetDataPresent(DataFormats.FileDrop) ) {
                string[] drop = (string[])e.Data.GetData(DataFormats.FileDrop);
                if( 0 == drop.Length) {
                    return;
                }

                IResponseEditorSourceData data;
                // Only the first dropped file is used, wrapped as a file-based source and passed
                // through SetSource like any other source.
                data = new ResponseEditorSource_File(drop[0]);
                SetSource(data);
            }
        }

        /// <summary>
        /// Load source file from file explorer
        /// </summary>
        private void Button_select_source_Click(object sender, RoutedEventArgs e)
        {
            Window_ResponseToolSourceSelector window = new Window_ResponseToolSourceSelector();
            // A cancelled dialog leaves the current source untouched.
            if (! window.ShowDialog().Value) {
                return;
            }

            SetSource(window.SourceData);
        }

        /// <summary>
        /// Set the source of spectrum
        /// </summary>
        public void SetSource(IResponseEditorSourceData source_data)
        {
            m_source_data = source_data;
            // The source supplies its own settings control, shown in control_source.
            control_source.Content = m_source_data.GetUserControl();
            // Updates from that source run Refresh, so a change there rescales and recomputes
            // everything.
            m_source_data.Updated += SourceDataUpdated;
            Refresh();
        }

        private void EnableUI(bool enable)
        {
            // One chained assignment, so every listed control gets the same state; Compute calls
            // this with true once a response is built.
            checkbox_boundsActive.IsEnabled =
            text_boundLow.IsEnabled =
            text_boundHigh.IsEnabled =
            button_boundLow.IsEnabled =
            button_boundHigh.IsEnabled =
            slider_line_width.IsEnabled =
            checkbox_linesAtmo.IsEnabled =
            checkbox_balmer_lines.IsEnabled =
            checkbox_show_balmer_lines.IsEnabled =
            checkbox_showLinesAtmo.IsEnabled =
            slider_coef.IsEnabled =
            slider_coefFine.IsEnabled =
            button_resetContinuum.IsEnabled =
            button_createRI.IsEnabled =
            enable;
        }

        /// <summary>
        /// Refresh source
        /// </summary>
        private void Refresh()
        {
            // Without a spectrum nothing can be scaled, so the controls stay disabled until the
            // source delivers one.
            if( null == m_source_data.Spectrum ) {
                EnableUI(false);
                return;
            }

            m_spectrum_source_scaled = m_source_data.ScaleSpectrum(m_source_data.Spectrum);
            // The bounded source starts from the full scaled source, so the Source curve is
            // visible even before a reference exists.
            m_spectrum_source_bounded = new RallazoImageProcess(m_spectrum_source_scaled);
            SetImage(ESpectrumId.Source, m_spectrum_source_bounded, m_source_data.Name);

            // A missing or too short reference stops here with the controls disabled; choosing a
            // reference later goes on through Compute.
            if (! UpdateReference()) {
                EnableUI(false);
                return;
            }

            Compute();
            // The plot is fitted here after a new or updated source; Compute itself does not call
            // FitToScreen.
            uc_display.uc_display_curve.FitToScreen(true, true, false);
        }

        /// <summary>
        /// Source has received an update
        /// </summary>
        private void SourceDataUpdated(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Select reference
        /// </summary>
        private void button_select_reference_Click(object sender, RoutedEventArgs e)
        {
            Window_ReferenceSpectrumSelection window = new Window_ReferenceSpectrumSelection();
            if( window.ShowDialog().Value ) {
                // The unscaled image is kept; UpdateReference applies the source's scaling to it.
                m_spectrum_reference = window.IMAGE_REFERENCE;
                label_reference.Content = window.REF;
                // Compute runs even when UpdateReference returns false; its own guards then stop
                // it.
                UpdateReference();
                Compute();
            }
        }

        public bool UpdateReference()
        {
            // A reference needs at least two samples; a one-point reference returns false, and
            // Refresh then disables the controls.
            if (null == m_source_data || null == m_source_data.Spectrum || null == m_spectrum_reference || m_spectrum_reference.DATA.Length < 2) {
                return false;
            }

            // The reference goes through the same provider ScaleSpectrum as the source, so a
            // source change rescales both.
            m_spectrum_reference_scaled = m_source_data.ScaleSpectrum(m_spectrum_reference);

            // Update reference spectrum curve
            SetImage(ESpectrumId.Reference, m_spectrum_reference_scaled, label_reference.Content.ToString());

            // Enable/disable Balmer lines
            if( null == m_spectrum_source_scaled || null == m_spectrum_reference_scaled) {
                // Balmer removal is offered only when both scaled spectra exist.
                checkbox_balmer_lines.IsEnabled = false;
            } else {
                checkbox_balmer_lines.IsEnabled = true;
            }

            return true;
        }

        // Show spectrum onscreen
        private void SetImage(ESpectrumId id, RallazoImageProcess spectrum, string legend)
        {
            // The id is passed twice, as curve id and as the following integer argument, so each
            // ESpectrumId keeps one fixed slot in the display.
            uc_display.SetCurve((int)id, spectrum, legend, (int)id, EAduUnit.Unknown);
        }

        private void Compute()
        {
            // These checks run before button_createRI is disabled, so a return here leaves the
            // button as it was.
            if( null == m_source_data || null == m_spectrum_source_scaled || null == m_spectrum_reference) {
                return;
            }

            if( m_spectrum_source_scaled.Width < 2) {
                return;
            }

            // Stays disabled unless the whole chain succeeds; the later returns for an empty
            // reference or a failed division leave it off, so an incomplete curve cannot be saved.
            button_createRI.IsEnabled = false;
            // All three are rebuilt from the scaled inputs on each call, so bounds and line
            // removals never pile up across calls.
            m_spectrum_response = new RallazoImageProcess(m_spectrum_source_scaled);
            m_spectrum_reference_bounded = new RallazoImageProcess(m_spectrum_reference_scaled);
            m_spectrum_source_bounded = new RallazoImageProcess(m_spectrum_source_scaled);

            // Compute using bounds
            if (checkbox_boundsActive.IsChecked.Value)
            {
                double lowBound;
                double highBound;

                // If either text fails to parse, no bounds are applied and the full range is used
                // without any message.
                if (RallazoConvert.TryParse(text_boundLow.Text, out lowBound) && RallazoConvert.TryParse(text_boundHigh.Text, out highBound))
                {
                    // Set real active bounds
                    lowBound = Math.Max(Math.Max(lowBound, m_spectrum_response.PixelLambdaStart_Angstrom), m_spectrum_reference.PixelLambdaStart_Angstrom);
                    // The upper ends are taken at pixel Width of each spectrum. Example: a request
                    // of 3800 to 7500 with the source covering 4000 to 7000 and the reference 3500
                    // to 9000 bounds all three to 4000 to 7000.
                    highBound = Math.Min(Math.Min(highBound, m_spectrum_response.GetWaveLengthForPixel(m_spectrum_response.Width)), m_spectrum_reference.GetWaveLengthForPixel(m_spectrum_reference.Width));

                    m_spectrum_response.Bound(lowBound, highBound);
                    m_spectrum_reference_bounded.Bound(lowBound, highBound);
                    m_spectrum_source_bounded.Bound(lowBound, highBound);
                }
            }

            // Bounded source and reference are shown before line removal, so their curves keep the
            // lines.
            SetImage(ESpectrumId.Reference, m_spectrum_reference_bounded, label_reference.Content.ToString());
            SetImage(ESpectrumId.Source, m_spectrum_source_bounded, m_source_data.Name);

            // Remove Balmer lines
            if (checkbox_balmer_lines.IsChecked.Value)
            {
                // Lines are removed from the response, which still holds the bounded source here,
                // and from the reference, so the division sees neither with these features.
                m_spectrum_response = LinesBalmer.Remove(m_spectrum_response, m_lineWidth);
                m_spectrum_reference_bounded = LinesBalmer.Remove(m_spectrum_reference_bounded, m_lineWidth);
            }

            // Remove atmospheric lines
            if (checkbox_linesAtmo.IsChecked.Value)
            {
                // Telluric removal works on the same two spectra, after the Balmer removal when
                // both boxes are checked.
                m_spectrum_response = LinesTelluric.Remove(m_spectrum_response);
                m_spectrum_reference_bounded = LinesTelluric.Remove(m_spectrum_reference_bounded);
            }
            
            // Check if there is something to compute
            if (0 == m_spectrum_reference_bounded.DATA.Length)
            {
                // Bounds or removals can leave the reference empty; then nothing is divided and
                // the save button stays disabled.
                return;
            }

            // Compute response function
            if (! m_spectrum_response.Divide(m_spectrum_reference_bounded))
            {
                // A failed division logs and stops; curves set by earlier calls are not removed.
                RallazoLogger.LogError(RallazoStrings.Win_IrToolsCompute_Failure, LogLevel.Basic, true);
                return;
            }

            SetImage(ESpectrumId.Response, m_spectrum_response, RallazoStrings.Win_IrTools_RiCurve);

            // Smooth the response function
            m_spectrum_response = m_spectrum_response.Smooth_Spline(m_coef);
            // The smoothed curve replaces the raw division in m_spectrum_response, so it is what
            // GetMinMax, the line markers and the saved file use.
            SetImage(ESpectrumId.Response_smooth, m_spectrum_response, RallazoStrings.Win_IrTools_RiCurveSmoothed);

            // Result: corrected source using response curve
            m_spectrum_source_corrected = new RallazoImageProcess(m_spectrum_source_scaled);
            // The correction is applied to the full scaled source, not the bounded one; when
            // ApplyIR returns false, the old result curve is removed.
            if( ProcessStep_IR.ApplyIR(m_spectrum_source_corrected, m_spectrum_response) ) {
                SetImage(ESpectrumId.source_result, m_spectrum_source_corrected, RallazoStrings.Win_IrTools_SourceCorrected);
            } else {
                uc_display.RemoveCurve((int)ESpectrumId.source_result);
            }

            button_createRI.IsEnabled = true;
            // Controls disabled by Refresh come back once a response exists.
            EnableUI(true);
        }

        // ------------------------------------
        // ---- Profil candidates
        // ------------------------------------
        private void SetProfilsGroups()
        {
            // Group: response
            ProfilGroupDefinition profil_ir = new ProfilGroupDefinition();
            // Group 1 lists the raw and smoothed response curves under one label.
            profil_ir.GroupId = 1;
            profil_ir.Label = RallazoStrings.ProfilGroupIR;
            profil_ir.ProfilIds.Add((int)ESpectrumId.Response);
            profil_ir.ProfilIds.Add((int)ESpectrumId.Response_smooth);
            uc_display.SetCurvesGroup(profil_ir);

            // Group: reference & result
            ProfilGroupDefinition profil_ref_result = new ProfilGroupDefinition();
            // Group 2 lists the reference with the corrected source.
            profil_ref_result.GroupId = 2;
            profil_ref_result.Label = RallazoStrings.ProfilGroupRefResult;
            profil_ref_result.ProfilIds.Add((int)ESpectrumId.Reference);
            profil_ref_result.ProfilIds.Add((int)ESpectrumId.source_result);
            uc_display.SetCurvesGroup(profil_ref_result);
        }

        // ------------------------------------
        // ---- IR
        // ------------------------------------

        private void button_createRI_Click(object sender, RoutedEventArgs e)
        {
            string filename;
            // The provider saves the curve and returns the file name; a false return stops before
            // any prompt.
            if( ! m_source_data.SaveResponse(m_spectrum_response, out filename)) {
                return;
            }

            // Bubble response curve filename if there is a listener
            if( null != ResponseCurveCreated && MessageBoxResult.Yes == MessageBox.Show(RallazoStrings.UC_ResponseTool_SetTheCurve, "", MessageBoxButton.YesNo) ) {
                // The file name is passed as the sender.
                ResponseCurveCreated.Invoke(filename, new EventArgs());
            }
        }

        // ------------------------------------
        // ---- Balmer lines
        // ------------------------------------
        private void checkbox_balmer_lines_Click(object sender, RoutedEventArgs e)
        {
            // Markers are shown only when Balmer removal is on and display is checked.
            DisplayBalmerLines(
                checkbox_balmer_lines.IsChecked.Value && checkbox_show_balmer_lines.IsChecked.Value);

            // The display checkbox is usable only while removal is checked.
            checkbox_show_balmer_lines.IsEnabled = checkbox_balmer_lines.IsChecked.Value;
            Compute();
        }

        /// <summary>
        /// Show Balmer lines in window
        /// </summary>
        private void DisplayBalmerLines(bool show)
        {
            DisplayLines(LinesBalmer.BalmerSpectralLines_air(15), m_indexBalmer, Brushes.OrangeRed, show);
        }

        private void DisplayAtmosphericLines(bool show)
        {
            double bot;
            double top;
            // One vertical span is computed once and used for every telluric marker.
            GetMinMax(out bot, out top);

            // The index is passed by ref, so each call takes two slots and the next line continues
            // after them, starting at m_index_telluric_lines.
            int indexUI = m_index_telluric_lines;
            for( int i = 0; i < LinesTelluric.TELLURIC_LINES.Length; i++) {
                // Half the table width is passed and the overload halves it again, so a table
                // width of 20 gives a bar from the line wavelength minus 5 to plus 5.
                DisplayLines(
                    LinesTelluric.TELLURIC_LINES[i],
                    LinesTelluric.TELLURIC_LINES_WIDTH[i]/2,
                    top,
                    bot,
                    ref indexUI,
                    Brushes.RosyBrown,
                    show);
            }

            // The model is refreshed once after all lines, both when adding and when removing.
            uc_display.uc_display_curve.OxyplotModel.UpdateModel(true, true);
        }

        private void DisplayLines(SpectralLine[] lines, int indexUI, Brush color, bool show)
        {
            // A local counter leaves the base index field unchanged.
            int i = indexUI;

            if(show) {
                double bot;
                double top;
                // The vertical span covers all displayed spectra, so the markers cross every
                // curve.
                GetMinMax(out bot, out top);

                foreach (SpectralLine line in lines) {
                    DisplayLines(line, m_lineWidth, top, bot, ref i, color, show);
                }
                uc_display.uc_display_curve.OxyplotModel.UpdateModel(true, true);
            } else {
                // Remove spectral lines
                foreach (SpectralLine line in lines) {
                    // Two removals per line mirror the two AddLine calls made when showing,
                    // keeping the indices aligned.
                    uc_display.uc_display_curve.RemoveLine(i++);
                    uc_display.uc_display_curve.RemoveLine(i++);
                }
            }
        }

        private void GetMinMax(out double min, out double max)
        {
            // Before any response exists the markers get a fixed span of 0 to 1.
            if (null == m_spectrum_response) {
                min = 0;
                max = 1;
                return;
            }

            // Starting from the opposite extremes lets the first sample set both values.
            min = double.MaxValue;
            max = double.MinValue;

            ComputeMinMax(m_spectrum_response.DATA, ref min, ref max);
            ComputeMinMax(m_spectrum_reference_scaled.DATA, ref min, ref max);
            ComputeMinMax(m_spectrum_reference_bounded.DATA, ref min, ref max);
            ComputeMinMax(m_spectrum_source_bounded.DATA, ref min, ref max);
            // The corrected source stays null until Compute reaches that step, so it is included
            // only after that.
            if (null != m_spectrum_source_corrected) {
                ComputeMinMax(m_spectrum_source_corrected.DATA, ref min, ref max);
            }
        }

        private void ComputeMinMax(double[] spectrum, ref double min, ref double max)
        {
            // A null array is skipped, leaving min and max unchanged.
            if (null == spectrum) {
                return;
            }

            foreach (double pixel in spectrum) {
                if (pixel > max) {
                    max = pixel;
                }
                if (pixel < min) {
                    min = pixel;
                }
            }
        }

        /// <summary>
        /// Show or remove spectral lines
        /// </summary>
        private void DisplayLines(SpectralLine line, double linesWidth, double top, double bottom, ref int indexUI, System.Windows.Media.Brush color, bool show)
        {
            if (show) {
                // The bar is centred on the line: a width of 30 at 6563 spans 6548 to 6578.
                double start = line.Wavelength - linesWidth / 2;
                double stop = line.Wavelength + linesWidth / 2;
                // The bar is drawn at the response value at the line's wavelength, so it sits on
                // the response curve.
                double currentResponse = m_spectrum_response.GetValueForWaveLength(line.Wavelength, 0);

                // The vertical line runs from bottom to top; only the bar carries the line name.
                uc_display.uc_display_curve.AddLine(indexUI++, new PointD(line.Wavelength, bottom), new PointD(line.Wavelength, top), color, 1, "");
                uc_display.uc_display_curve.AddLine(indexUI++, new PointD(start, currentResponse), new PointD(stop, currentResponse), color, 1, line.Name);
            } else {
                // Removal takes the same two indices that showing used.
                uc_display.uc_display_curve.RemoveLine(indexUI++);
                uc_display.uc_display_curve.RemoveLine(indexUI++);
            }
        }

        // ------------------------------------
        // ---- RI Smooth settings changed
        // ------------------------------------

        private void slider_coef_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Value changes only update the coefficient; recomputing waits for mouse or key
            // release, so dragging does not run the smoothing at every step.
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
        /// Update smoothing coefficient from settings
        /// </summary>
        private void UpdateCoef()
        {
            // The coarse slider is a natural-log exponent and fine adds (fine − 5) / 5: coarse 1
            // with fine 10 gives exp(2) ≈ 7.39, and fine 0 gives exp(coarse − 1).
            double coef = Math.Exp(slider_coef.Value + (slider_coefFine.Value - 5) / 5);
            if (m_coef != coef) {
                m_coef = coef;
                // m_coef changes even while the window is hidden; only the label update is
                // skipped.
                if (IsVisible) {
                    label_coef.Content = m_coef.ToString("0.00");
                }
            }
        }

        // ------------------------------------
        // ---- Balmer line settings changed
        // ------------------------------------

        private void slider_line_width_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The Balmer markers are redrawn with the new width before recomputing, whatever the
            // checkbox states.
            DisplayBalmerLines(true);
            Compute();
        }

        private void slider_line_width_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only stores the width and its label; the new width takes effect on mouse or key
            // release.
            m_lineWidth = slider_line_width.Value;
            label_line_Width.Content = m_lineWidth.ToString("0");
        }

        // ------------------------------------
        // ---- Window initialized
        // ------------------------------------

        private void Window_Initialized(object sender, EventArgs e)
        {
            // From here settings are avaiable, first setting the line width
            slider_line_width.Value = m_lineWidth;
        }

        // ------------------------------------
        // ---- Bounds
        // ------------------------------------

        private void checkbox_boundsActive_Click(object sender, RoutedEventArgs e)
        {
            // The bound controls follow the checkbox, and each toggle recomputes with or without
            // bounds.
            label_low.IsEnabled = text_boundLow.IsEnabled = button_boundLow.IsEnabled = label_high.IsEnabled = text_boundHigh.IsEnabled = button_boundHigh.IsEnabled = checkbox_boundsActive.IsChecked.Value;
            Compute();
        }

        private void button_boundLow_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the marker shows that the typed bound is applied by this Compute.
            button_boundLow.Background = m_default_button_background;
            Compute();
        }

        private void button_boundHigh_Click(object sender, RoutedEventArgs e)
        {
            button_boundHigh.Background = m_default_button_background;
            Compute();
        }

        private void checkbox_show_balmer_lines_Click(object sender, RoutedEventArgs e)
        {
            DisplayBalmerLines(checkbox_show_balmer_lines.IsChecked.Value);
            Compute();
        }

        private void button_resetContinuum_Click(object sender, RoutedEventArgs e)
        {
            // Setting the sliders updates the coefficient; the curves are then recomputed.
            slider_coef.Value = 0;
            // Fine 5 cancels the −5 offset, so with coarse 0 the coefficient is exp(0) = 1, the
            // initial m_coef.
            slider_coefFine.Value = 5;
            Compute();
        }

        private void checkbox_linesAtmo_Click(object sender, RoutedEventArgs e)
        {
            // Telluric markers are shown only when removal is on and display is checked; the
            // display checkbox follows removal.
            DisplayAtmosphericLines(checkbox_linesAtmo.IsChecked.Value && checkbox_showLinesAtmo.IsChecked.Value);
            checkbox_showLinesAtmo.IsEnabled = checkbox_linesAtmo.IsChecked.Value;
            Compute();
        }

        private void checkbox_showLinesAtmo_Click(object sender, RoutedEventArgs e)
        {
            // Only the display changes here; the removal setting is left as it is.
            DisplayAtmosphericLines(checkbox_showLinesAtmo.IsChecked.Value);
            Compute();
        }

        private void text_boundLow_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The guard skips text set while the window loads, so the buttons start unmarked.
            if( IsInitialized ) { 
                // LightCoral marks a bound typed but not yet applied with Set; any other Compute
                // also reads the current text.
                button_boundLow.Background = Brushes.LightCoral;
            }
        }

        private void text_boundHigh_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsInitialized) {
                button_boundHigh.Background = Brushes.LightCoral;
            }
        }

        private void slider_coef_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Keyboard changes recompute on key release, as mouse changes do.
            Compute();
        }

        private void slider_coefFine_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            Compute();
        }

        private void slider_line_width_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Reuses the mouse handler, which ignores its event arguments, so passing null is
            // fine.
            slider_line_width_PreviewMouseLeftButtonUp(sender, null);
        }
    }
}
