/*
 * Backs a WPF panel that edits the creation parameters of a spectrum chart. SetContext loads a
 * parameter object, an observation and a processed spectrum into the controls, and the handlers
 * then write each control's value back into ChartParameters. Most handlers end in
 * RaiseChangedEvent, which copies each emission line's colour from its chosen label and raises
 * OnChartParametersChanged with a flag marking whether the change was a hard one. A flag set for
 * the length of SetContext silences those events while controls are being filled, and
 * IsInitialized checks keep handlers idle before XAML setup finishes. Emission lines live both in
 * listview_lines and in ChartParameters.Lines_List, and removals reach the parameter list only
 * when the refresh button rebuilds it.
 */
using MilaVio.Common.Context;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation;
using MilaVio.Spectrum.Lines;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using OxyPlot;
using OxyPlot.Wpf;
using MilaVio.Resources.Localization;
using System.Windows.Threading;
using MilaVio.Common.Tools;

namespace MilaVio.Spectrum.ChartCreation
{
    /// <summary>
    /// Logique d'interaction pour UC_ChartSpectrumParameters.xaml
    /// </summary>
    public partial class UC_ChartSpectrumParameters : System.Windows.Controls.UserControl
	{

		/// <summary>
		/// Rendered chart width, supplied by the caller. The setter reruns the width checkbox
		/// handler with a null sender, so the read-only textbox shows the new size when no custom
		/// width is used, and listeners get a change event flagged false, not hard.
		/// </summary>
		public double ActualChartWidth {
			get { return m_chart_width; } 
			set {
				m_chart_width = value;
				checkbox_chart_width_Click(null, null);
			}
		}
		/// <summary>
		/// Rendered chart height, with the same setter behaviour as ActualChartWidth: the height
		/// checkbox handler runs with a null sender, so the event carries a false flag.
		/// </summary>
		public double ActualChartHeight
		{
			get { return m_chart_height; }
			set
			{
				m_chart_height = value;
				checkbox_chart_height_Click(null, null);
			}
		}

		/// <summary>
		/// Raised only by RaiseChangedEvent. The sender argument is the boxed bool
		/// hard_parameters_changed, not this control, so subscribers must cast sender to bool to
		/// read the flag.
		/// </summary>
		public event EventHandler OnChartParametersChanged;


        /// <summary>
        /// Object that the handlers edit in place. SetContext swaps in the caller's instance, so
        /// later edits land directly in that instance.
        /// </summary>
        public SpectrumChartCreationParameters ChartParameters { get; set; } = new SpectrumChartCreationParameters();
		/// <summary>
		/// Used only by SetContext, which reads the default export filename from its Process.
		/// </summary>
		private RallazoObservation Observation { get; set; } = new RallazoObservation();
		/// <summary>
		/// Supplies the wavelength bounds (PixelLambdaStart_Angstrom / PixelLambdaEnd_Angstrom) and
		/// the DATA values that fill the axis range textboxes when automatic ranges are chosen.
		/// </summary>
		private RallazoImageProcess Spectrum { get; set; } = new RallazoImageProcess();
		/// <summary>
		/// True only while SetContext copies parameters into controls; RaiseChangedEvent returns at
		/// once while it is set, so filling the panel raises no change events.
		/// </summary>
		private bool m_is_context_initializing = false;
		/// <summary>
		/// Expanders that act as an accordion: ManageExpander collapses every entry except the one
		/// just expanded.
		/// </summary>
		private List<System.Windows.Controls.Expander> m_list_expander = new List<System.Windows.Controls.Expander>();
		/// <summary>
		/// Export filename shown when no custom filename is used; it is filled by SetContext and
		/// stays empty until then.
		/// </summary>
		public string DefaultFilename = "";
		/// <summary>
		/// Both sizes start at 1 until the caller sets ActualChartWidth / ActualChartHeight.
		/// </summary>
		private double m_chart_width = 1;
		private double m_chart_height = 1;

		public UC_ChartSpectrumParameters()
		{
			// InitializeComponent creates the named controls, so it must run before LoadString and
			// before the combos are filled below.
			InitializeComponent();
			LoadString();
            // Only these five expanders take part in the accordion behaviour of ManageExpander.
            m_list_expander.Add(expander_2d_spectrum);
            m_list_expander.Add(expander_lines);
            m_list_expander.Add(expander_axis);
            m_list_expander.Add(expander_title);
            m_list_expander.Add(expander_miscellaneous);

            // Each LineStyle value goes into all four grid-line combos. DataContext holds the enum
            // value, which InitLineStyleCombo matches against and the SelectionChanged handlers
            // cast back.
            foreach (LineStyle line_style in Enum.GetValues(typeof(LineStyle)))
            {
                combo_y_axis_major_lines.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = line_style, DataContext = line_style });
                combo_y_axis_minor_lines.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = line_style, DataContext = line_style });
                combo_x_axis_minor_lines.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = line_style, DataContext = line_style });
                combo_x_axis_major_lines.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = line_style, DataContext = line_style });
            }
            // Each brush from the line definition list becomes an item that shows a 125-wide label
            // with the colour name on that brush. The converted OxyColor is stored as DataContext,
            // so SetContext and combobox_spectrum_color_SelectionChanged can compare and store
            // colours by name.
            foreach (System.Windows.Media.Brush brush in SpectrumChartCreationLineDefinition.GetBrushesList())
            {
                OxyColor color = brush.ToOxyColor();
                System.Windows.Controls.ComboBoxItem newItem = new System.Windows.Controls.ComboBoxItem
                {
                    Content = new System.Windows.Controls.Label { Width = 125, Content = color.GetColorName(), Background = brush },
                    DataContext = color
                };
                combobox_spectrum_color.Items.Add(newItem);
            }

            // Only BlackAndWhite and HumanVision get an item; any other enum value reaches the
            // default branch and is skipped by continue, so it has no entry in the combo.
            Combo_color_model.Items.Clear();
            foreach (Spectrum2dColorType color_type in Enum.GetValues(typeof(Spectrum2dColorType)))
            {
                string type_string = "";
                switch (color_type)
                {
                    case Spectrum2dColorType.BlackAndWhite:
                        type_string = RallazoStrings.ChartSpectrumColorType_BlackAndWhite;
                        break;
                    case Spectrum2dColorType.HumanVision:
                        type_string = RallazoStrings.ChartSpectrumColorType_HumanVision;
                        break;
                    default:
                        continue;
                }
                System.Windows.Controls.ComboBoxItem newItem = new System.Windows.Controls.ComboBoxItem
                {
                    Content = type_string,
                    DataContext = color_type
                };
                Combo_color_model.Items.Add(newItem);
            }
        }
        /// <summary>
        /// Puts the localized strings on the headers, labels and buttons; it runs once, from the
        /// constructor.
        /// </summary>
        private void LoadString() {
            groupbox_spectrum.Header = RallazoStrings.ChartSpectrumParams_Spectrum;
            label_spectrum_color.Content = RallazoStrings.ChartSpectrumParams_Color;
            checkbox_show_title.Content = RallazoStrings.ChartSpectrumParams_Title;
            radiobutton_title_default.Content = RallazoStrings.ChartSpectrumParams_Default;
            radiobutton_title_custom.Content = RallazoStrings.ChartSpectrumParams_Custom;
            expander_axis.Header = RallazoStrings.ChartSpectrumParams_Axis;
            label_axis_header_x.Content = RallazoStrings.ChartSpectrumParams_AxisX;
            label_axis_header_y.Content = RallazoStrings.ChartSpectrumParams_AxisY;
            label_axis_range.Content = RallazoStrings.ChartSpectrumParams_Range;
            label_axis_major_grid_lines.Content = RallazoStrings.ChartSpectrumParams_MajorGridLines;
            label_axis_minor_grid_lines.Content = RallazoStrings.ChartSpectrumParams_MinorGridLines;
            label_axis_title.Content = RallazoStrings.ChartSpectrumParams_AxisName;
            label_axis_units.Content = RallazoStrings.ChartSpectrumParams_AxisUnit;
            checkbox_show_lines.Content = RallazoStrings.ChartSpectrumParams_Lines;
            gv_header_wavelength.Header = RallazoStrings.ChartSpectrumParams_Wavelength;
            gv_header_legend.Header = RallazoStrings.ChartSpectrumParams_Legend;
            gv_header_color.Header = RallazoStrings.ChartSpectrumParams_Color;
            gv_header_choice.Header = RallazoStrings.ChartSpectrumParams_ColorChoice;
            button_add.Content = RallazoStrings.ChartSpectrumParams_Add;
            button_load.Content = RallazoStrings.PageAcquisition_button_loadFile;
            button_remove_line.Content = RallazoStrings.ChartSpectrumParams_Remove;
            button_refresh_lines.Content = RallazoStrings.ChartSpectrumParams_Refresh;
            checkbox_show_2d_spectrum.Content = RallazoStrings.ChartSpectrumParams_2d_Spectrum;
            label_2d_spectrum_color.Content = RallazoStrings.ChartSpectrumParams_Color;
            label_opacity.Content = RallazoStrings.ChartParameters_Opacity;
            label_2d_spectrum_intensity_accentuation.Content = RallazoStrings.ChartSpectrumParams_2d_IntensityAccentuation;
            label_2d_spectrum_thickness.Content = RallazoStrings.ChartSpectrumParams_2d_Thickness;
            label_vertical_height.Content = RallazoStrings.ChartSpectrumParams_2d_VerticalPosition;
            label_2d_spectrum_location.Content = RallazoStrings.ChartParameters_Location;
            radiobutton_2dspectrum_is_bottom.Content = RallazoStrings.Bottom;
            radiobutton_2dspectrum_is_background.Content = RallazoStrings.ChartParameters_Background;
            expander_miscellaneous.Header = RallazoStrings.ChartSpectrumParams_Misc;
            label_misc_privito_signature.Content = RallazoStrings.ChartSpectrumParams_Misc_Signature;
            label_misc_png_background.Content = RallazoStrings.ChartSpectrumParams_Misc_PngBackground;
            checkbox_is_png_background_transparent.Content = RallazoStrings.ChartSpectrumParams_Misc_Transparent;
            groupbox_export.Header = RallazoStrings.ChartSpectrumParams_Export_header;
            label_filename.Content = RallazoStrings.ChartSpectrumParams_Export_Filename;
            label_chart_width.Content = RallazoStrings.ChartSpectrumParams_Export_ChartWidth;
            label_chart_height.Content = RallazoStrings.ChartSpectrumParams_Export_ChartHeight;
        }

		/// <summary>
		/// Central notifier called at the end of most handlers. It returns without touching
		/// anything while SetContext is running. Otherwise it refreshes every line in Lines_List
		/// from the label picked in its list view row: Brush from the label background, then Color
		/// and ColorName derived from that brush. The default true marks a hard change.
		/// </summary>
		private void RaiseChangedEvent(bool hard_parameters_changed = true) {
			if (m_is_context_initializing)
				return;
            // The order matters: Color is converted from the freshly copied Brush, and ColorName
            // is derived from that Color, so all three describe the same colour.
            foreach(SpectrumChartCreationLineDefinition line_definition in ChartParameters.Lines_List) {
                line_definition.Brush = line_definition.SelectedLabel.Background;
                line_definition.Color = line_definition.Brush.ToOxyColor();
                line_definition.ColorName = line_definition.Color.GetColorName();
            }
			// With no subscriber this does nothing; the flag itself is passed as sender.
			if (OnChartParametersChanged != null)
				OnChartParametersChanged(hard_parameters_changed, new EventArgs());
		}

		/// <summary>
		/// Loads a parameter set into the controls and makes it the object that later edits write
		/// to. Call it before relying on the panel, because the observation, spectrum and default
		/// filename are only set here. order is passed on to pick the processed file whose name
		/// becomes the default filename.
		/// </summary>
		public void SetContext(SpectrumChartCreationParameters chart_parameters, RallazoObservation observation, RallazoImageProcess spectrum, int order)
		{
			// Setting controls below fires their handlers, which still write into ChartParameters
			// (they only check IsInitialized), but this flag keeps RaiseChangedEvent from
			// notifying listeners until the end.
			m_is_context_initializing = true;
			ChartParameters = chart_parameters;
			Observation = observation;
			Spectrum = spectrum;
			// DEFAULT FILENAME
			System.IO.FileInfo spectrum_file;
			// The processed file for this order supplies the base of the default export name.
			Observation.Process.GetFinalFilename(order, out spectrum_file);
			// Strips the extension from the file name: for "star_spectrum.fits", Name has length
			// 18 and Extension ".fits" has length 5, so the first 13 characters "star_spectrum"
			// remain. A file without an extension keeps its whole name.
			DefaultFilename = spectrum_file.Name.Substring(0, spectrum_file.Name.Length - spectrum_file.Extension.Length);
			// SPECTRUM PARAMETERS
			checkbox_show_title.IsChecked = ChartParameters.Title_Show;
			// Only one radio button is set, and the WPF group clears the other one.
			if (ChartParameters.Title_Default)
				radiobutton_title_default.IsChecked = true;
			else
				radiobutton_title_custom.IsChecked = true;
			checkbox_add_date_to_title.IsChecked = ChartParameters.Title_Date;
			textbox_date_format.Text = ChartParameters.Title_DateFormat;
			checkbox_show_observer.IsChecked = ChartParameters.Title_Observer;
			checkbox_show_device.IsChecked = ChartParameters.Title_Instrument;
			textbox_user_title.Text = ChartParameters.Title_Custom;
			// LINE STYLE
			InitLineStyleCombo(combo_x_axis_major_lines, ChartParameters.HorizontalAxis_MajorLinesStyle);
			InitLineStyleCombo(combo_x_axis_minor_lines, ChartParameters.HorizontalAxis_MinorLinesStyle);
			InitLineStyleCombo(combo_y_axis_major_lines, ChartParameters.VerticalAxis_MajorLinesStyle);
			InitLineStyleCombo(combo_y_axis_minor_lines, ChartParameters.VerticalAxis_MinorLinesStyle);
			checkbox_show_lines.IsChecked = ChartParameters.Lines_Show;
            // The list view is rebuilt from the parameters. add_line_to_parameters is false so
            // that lines already in Lines_List are not appended a second time. Lines with the same
            // nonzero wavelength collapse into one row.
            listview_lines.Items.Clear();
            foreach (SpectrumChartCreationLineDefinition line_def in ChartParameters.Lines_List) {
                AddLineToListView(line_def, add_line_to_parameters: false);
            }
			// Picks the spectrum colour by comparing colour names. If no item's name matches, the
			// current selection is left as it was.
			foreach (System.Windows.Controls.ComboBoxItem cbo_item in combobox_spectrum_color.Items) {
				OxyColor color = (OxyColor)cbo_item.DataContext;
				if (color.GetColorName() == ChartParameters.Spectrum_ColorName) {
					combobox_spectrum_color.SelectedItem = cbo_item;
					break;
				}
			}
			// The slider works in percent while the parameter is a fraction: an opacity of 0.35
			// shows as 35.
			slider_2d_spectrum_opacity.Value = ChartParameters.Spectrum2D_Opacity * 100;
			if (ChartParameters.Spectrum2D_IsBackground)
				radiobutton_2dspectrum_is_background.IsChecked = true;
			else
				radiobutton_2dspectrum_is_bottom.IsChecked = true;
			slider_2d_spectrum_height.Value = ChartParameters.Spectrum2D_Height;
			slider_2d_spectrum_y.Value = ChartParameters.Spectrum2D_VerticalPosition;
			slider_intensity_multiplier.Value = ChartParameters.Spectrum2D_IntensityAccentuation;
			// Range texts are written before the range checkboxes and their handlers, so a checked
			// box then re-shows the stored custom value, and an unchecked one replaces it with the
			// spectrum's own bound.
			textbox_x_min_range.Text = ChartParameters.HorizontalAxisRange_CustomMin.ToString();
			textbox_x_max_range.Text = ChartParameters.HorizontalAxisRange_CustomMax.ToString();
			textbox_y_min_range.Text = ChartParameters.VerticalAxisRange_CustomMin.ToString();
			textbox_y_max_range.Text = ChartParameters.VerticalAxisRange_CustomMax.ToString();
			checkbox_x_axis_min_range.IsChecked = ChartParameters.HorizontalAxisRange_IsCustomMin;
			checkbox_x_axis_max_range.IsChecked = ChartParameters.HorizontalAxisRange_IsCustomMax;
			checkbox_y_axis_min_range.IsChecked = ChartParameters.VerticalAxisRange_IsCustomMin;
			checkbox_y_axis_max_range.IsChecked = ChartParameters.VerticalAxisRange_IsCustomMax;
			// Setting IsChecked from code does not raise Click in WPF, so each range handler is
			// called directly to enable or disable its textbox and fill in the automatic value.
			checkbox_x_axis_min_range_Click(null, null);
			checkbox_x_axis_max_range_Click(null, null);
			checkbox_y_axis_min_range_Click(null, null);
			checkbox_y_axis_max_range_Click(null, null);
			textbox_y_axis_legend.Text = ChartParameters.VerticalAxis_Legend;
			textbox_x_axis_legend.Text = ChartParameters.HorizontalAxis_Legend;
			checkbox_x_axis_tick_visibible.IsChecked = ChartParameters.HorizontalAxis_AreTickesVisible;
			checkbox_y_axis_tick_visibible.IsChecked = ChartParameters.VerticalAxis_AreTickesVisible;
			// The selected index is the enum's integer value, which picks the right item only when
			// the items added in the constructor sit at positions equal to their enum values.
			Combo_color_model.SelectedIndex = (int)ChartParameters.Spectrum2d_ColorType;
			checkbox_chart_width.IsChecked = ChartParameters.Export_UseCustomChartWidth;
			checkbox_chart_height.IsChecked = ChartParameters.Export_UseCustomChartHeight;
			// Called with null senders, so any event they would raise is both silenced by the
			// initializing flag and flagged as not hard.
			checkbox_chart_width_Click(null, null);
			checkbox_chart_height_Click(null, null);
			checkbox_show_privito_signature.IsChecked = ChartParameters.Miscellaneous_ShowSignature;
			checkbox_is_png_background_transparent.IsChecked = ChartParameters.Miscellaneous_TransparentPngBackground;
			checkbox_custom_filename.IsChecked = ChartParameters.Export_UseCustomFilename;
			// Shows either the stored custom filename or DefaultFilename, which was computed
			// above, so the filename step must come after it.
			checkbox_custom_filename_Click(null, null);
			checkbox_type_png.IsChecked = ChartParameters.Export_Format_PNG;
			checkbox_type_svg.IsChecked = ChartParameters.Export_Format_SVG;
			checkbox_type_pdf.IsChecked = ChartParameters.Export_Format_PDF;
			// From here on, control changes notify listeners again.
			m_is_context_initializing = false;
		}

		/// <summary>
		/// Selects the first item whose DataContext equals line_style. When none matches, the combo
		/// keeps its current selection.
		/// </summary>
		private void InitLineStyleCombo(System.Windows.Controls.ComboBox combo, LineStyle line_style) {
			foreach (System.Windows.Controls.ComboBoxItem line_item in combo.Items) {
				if ((LineStyle)line_item.DataContext == line_style) {
					combo.SelectedItem = line_item;
					break;
				}
			}
		}

		/// <summary>
		/// Walks up from the session folder to the nearest folder that exists. If none exists, it
		/// falls back to the user's documents folder, then moves to that folder's parent when there
		/// is one, and finally raises a hard change event.
		/// </summary>
		private void button_folder_Click(object sender, RoutedEventArgs e)
		{
			DirectoryInfo folder = RallazoRunningContext.Instance.Session.Folder;
			// Each pass steps to the parent, so the loop ends at the first existing folder or at
			// null past the root.
			for (; folder != null; folder = folder.Parent)
				if (folder.Exists)
					break;
			if (folder == null)
				folder = new DirectoryInfo(RallazoConfig.UserDocumentFolder);
			if (folder.Parent != null)
				folder = folder.Parent;
			RaiseChangedEvent(true);
		}

		/// <summary>
		/// Returns the date pattern typed by the user if it can be used, otherwise a fixed sortable
		/// date-time pattern.
		/// </summary>
		private string GetDateFormat() {
			string parameters_transmitted_by_user = "yyyy-MM-ddTHH:mm:ss";
			try {
				string sTest = textbox_date_format.Text;
				// The pattern is validated by formatting the current time: a pattern that makes
				// DateTime.ToString throw a FormatException lands in the catch and returns the
				// fixed pattern.
				System.DateTime.Now.ToString(sTest);
				return sTest;
			}
			catch {
				return parameters_transmitted_by_user;
			}
		}

		/// <summary>
		/// Copies the accentuation factor from the slider and shows it in the label with at most
		/// two decimals.
		/// </summary>
		private void slider_intensity_multiplier_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Spectrum2D_IntensityAccentuation = slider_intensity_multiplier.Value;
			// With the "0.##" format, 1.256 shows as "1.26" and 2 shows as "2".
			label_intensity_multiplier.Content = ChartParameters.Spectrum2D_IntensityAccentuation.ToString("0.##");
			RaiseChangedEvent();
		}


		/// <summary>
		/// Custom minimum wavelength toggle. Checked: the textbox is enabled and shows the stored
		/// custom minimum. Unchecked: the text typed so far is kept as the custom minimum, and the
		/// textbox, now disabled, shows the spectrum's start wavelength instead.
		/// </summary>
		private void checkbox_x_axis_min_range_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			if (checkbox_x_axis_min_range.IsChecked.Value) {
				ChartParameters.HorizontalAxisRange_IsCustomMin = true;
				textbox_x_min_range.Text = ChartParameters.HorizontalAxisRange_CustomMin.ToString();
				textbox_x_min_range.IsEnabled = true;
			}
			else {
				ChartParameters.HorizontalAxisRange_IsCustomMin = false;
				// The text is parsed into the custom minimum before being overwritten, so a value
				// typed while custom mode was on survives being switched off and back on. If the
				// parse fails, the text and the enabled state stay unchanged.
				if (RallazoConvert.TryParse(textbox_x_min_range.Text, out ChartParameters.HorizontalAxisRange_CustomMin)) {
					// Rounded down so the automatic range covers the whole spectrum: a start of
					// 3801.7 Å shows "3801".
					textbox_x_min_range.Text = Math.Floor(Spectrum.PixelLambdaStart_Angstrom).ToString();
					textbox_x_min_range.IsEnabled = false;
				}
			}
			RaiseChangedEvent();
		}
		/// <summary>
		/// Same scheme as the minimum, applied to the custom maximum wavelength.
		/// </summary>
		private void checkbox_x_axis_max_range_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			if (checkbox_x_axis_max_range.IsChecked.Value) {
				ChartParameters.HorizontalAxisRange_IsCustomMax = true;
				textbox_x_max_range.Text = ChartParameters.HorizontalAxisRange_CustomMax.ToString();
				textbox_x_max_range.IsEnabled = true;
			}
			else {
				ChartParameters.HorizontalAxisRange_IsCustomMax = false;
				if (RallazoConvert.TryParse(textbox_x_max_range.Text, out ChartParameters.HorizontalAxisRange_CustomMax)) {
					// Rounded up so the last pixel stays inside the range: an end of 7203.2 Å
					// shows "7204".
					textbox_x_max_range.Text = Math.Ceiling(Spectrum.PixelLambdaEnd_Angstrom).ToString();
					textbox_x_max_range.IsEnabled = false;
				}
			}
			RaiseChangedEvent();
		}

		/// <summary>
		/// Same scheme for the vertical minimum, except that the automatic value comes from the
		/// spectrum's intensity data.
		/// </summary>
		private void checkbox_y_axis_min_range_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			if (checkbox_y_axis_min_range.IsChecked.Value) {
				ChartParameters.VerticalAxisRange_IsCustomMin = true;
				textbox_y_min_range.Text = ChartParameters.VerticalAxisRange_CustomMin.ToString();
				textbox_y_min_range.IsEnabled = true;
			}
			else {
				ChartParameters.VerticalAxisRange_IsCustomMin = false;
				if (RallazoConvert.TryParse(textbox_y_min_range.Text, out ChartParameters.VerticalAxisRange_CustomMin)) {
					// LINQ Min throws on an empty sequence, so with no data the textbox keeps its
					// text and stays enabled.
					if (Spectrum.DATA.Length > 0) {
						// Rounded down, so a lowest value of -12.4 shows "-13".
						textbox_y_min_range.Text = Math.Floor(Spectrum.DATA.Min()).ToString();
						textbox_y_min_range.IsEnabled = false;
					}
				}
			}
			RaiseChangedEvent();
		}
		/// <summary>
		/// Same scheme for the vertical maximum, using the largest intensity in the data.
		/// </summary>
		private void checkbox_y_axis_max_range_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			if (checkbox_y_axis_max_range.IsChecked.Value) {
				ChartParameters.VerticalAxisRange_IsCustomMax = true;
				textbox_y_max_range.Text = ChartParameters.VerticalAxisRange_CustomMax.ToString();
				textbox_y_max_range.IsEnabled = true;
			}
			else {
				ChartParameters.VerticalAxisRange_IsCustomMax = false;
				if (RallazoConvert.TryParse(textbox_y_max_range.Text, out ChartParameters.VerticalAxisRange_CustomMax)) {
					if (Spectrum.DATA.Length > 0) {
						// Rounded up, so a highest value of 980.2 shows "981"; an empty DATA array
						// skips this, as for the minimum.
						textbox_y_max_range.Text = Math.Ceiling(Spectrum.DATA.Max()).ToString();
						textbox_y_max_range.IsEnabled = false;
					}
				}
			}
			RaiseChangedEvent();
		}


		/// <summary>
		/// Adds one list entry per line returned by BalmerSpectralLines_air(15), each drawn in
		/// BlueViolet. Brush, Color and ColorName are set together so the three fields agree before
		/// a label is picked.
		/// </summary>
		private void button_lines_add_balmer_Click(object sender, RoutedEventArgs e)
		{
            foreach(SpectralLine spectral_line in LinesBalmer.BalmerSpectralLines_air(15)) {
                SpectrumChartCreationLineDefinition line_def = new SpectrumChartCreationLineDefinition {
                    Wavelength = spectral_line.Wavelength,
                    Legend = spectral_line.Name,
                    Brush = System.Windows.Media.Brushes.BlueViolet,
                    Color = OxyPlot.OxyColors.BlueViolet,
                    ColorName = "BlueViolet"
                };
                // Lines whose wavelength is already listed are skipped by AddLineToListView, so
                // pressing the button twice adds nothing the second time.
                AddLineToListView(line_def, add_line_to_parameters: true);
            }
            RaiseChangedEvent();
        }

        /// <summary>
        /// Adds a line to the list view and, unless told not to, to Lines_List. A nonzero
        /// wavelength that already appears in the list view is rejected silently, with nothing
        /// added anywhere. A line with Wavelength 0 skips the check, so several such lines can
        /// coexist.
        /// </summary>
        private void AddLineToListView(SpectrumChartCreationLineDefinition new_line, bool add_line_to_parameters = true) {
            if (new_line.Wavelength != 0) {
                foreach (SpectrumChartCreationLineDefinition line_def in listview_lines.Items) {
                    // si on trouve cette raie d'emission, on sort de la fonction
                    if (line_def.Wavelength == new_line.Wavelength)
                        return;
                }
            }
            // SetContext passes false here because it is mirroring Lines_List into the view, and
            // adding the line again would duplicate it.
            if (add_line_to_parameters)
                ChartParameters.Lines_List.Add(new_line);
            listview_lines.Items.Add(new_line);
        }


        /// <summary>
        /// Appends a new default line definition to both the view and the parameters, then raises a
        /// hard change.
        /// </summary>
        private void button_add_Click(object sender, RoutedEventArgs e)
		{
			SpectrumChartCreationLineDefinition line_def = new SpectrumChartCreationLineDefinition();
			AddLineToListView(line_def);
			RaiseChangedEvent();
		}
		/// <summary>
		/// Behaves exactly like button_add_Click: it appends a new default line definition and
		/// raises a change.
		/// </summary>
		private void button_load_Click(object sender, RoutedEventArgs e) {
			SpectrumChartCreationLineDefinition line_def = new SpectrumChartCreationLineDefinition();
			AddLineToListView(line_def);
			RaiseChangedEvent();
		}  
		/// <summary>
		/// Remove is enabled only while at least one row is selected.
		/// </summary>
		private void listview_lines_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
			if (!IsInitialized)
				return;
			button_remove_line.IsEnabled = listview_lines.SelectedItems.Count > 0;
		}
		/// <summary>
		/// Removes the selected rows from the list view only. Lines_List keeps them until
		/// button_refresh_lines_Click rebuilds it from the view.
		/// </summary>
		private void button_remove_line_Click(object sender, RoutedEventArgs e)
		{
			// The selection is copied first, because removing items while enumerating
			// SelectedItems would change that collection during the loop.
			List<SpectrumChartCreationLineDefinition> list_line_def = new List<SpectrumChartCreationLineDefinition>();
			foreach (SpectrumChartCreationLineDefinition line_def in listview_lines.SelectedItems) {
				list_line_def.Add(line_def);
			}
			foreach (SpectrumChartCreationLineDefinition line_def in list_line_def) {
				listview_lines.Items.Remove(line_def);
			}
			// Nothing stays selected after removal, so the button is disabled directly.
			button_remove_line.IsEnabled = false;
			RaiseChangedEvent();
		}

		/// <summary>
		/// Accordion behaviour: every registered expander whose Name differs from the one just
		/// opened is collapsed. The sender itself is left untouched.
		/// </summary>
		private void ManageExpander(System.Windows.Controls.Expander expander) {
			if (!IsInitialized || expander == null)
				return;
			foreach (System.Windows.Controls.Expander exp in m_list_expander) {
				if (expander.Name != exp.Name)
					exp.IsExpanded = false;
			}
		}

		/// <summary>
		/// A sender that is not an Expander becomes null and is ignored by ManageExpander.
		/// </summary>
		private void expander_Expanded(object sender, RoutedEventArgs e)
		{
			var my_expander = (sender as System.Windows.Controls.Expander);
			ManageExpander(my_expander);
		}



		/// <summary>
		/// Switches between a user-typed export name and DefaultFilename. The textbox is editable
		/// only in custom mode, and its text is stored back on LostFocus.
		/// </summary>
		private void checkbox_custom_filename_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Export_UseCustomFilename = checkbox_custom_filename.IsChecked.Value;
			if (ChartParameters.Export_UseCustomFilename) {
				textbox_filename.Text = ChartParameters.Export_CustomFilename;
				textbox_filename.IsEnabled = true;
			}
			else {
				// In default mode the textbox only displays DefaultFilename, and
				// Export_CustomFilename is left untouched.
				textbox_filename.Text = DefaultFilename;
				textbox_filename.IsEnabled = false;
			}
			RaiseChangedEvent();
		}

		/// <summary>
		/// Custom export width toggle. Checked: the textbox is enabled and shows the stored custom
		/// width. Unchecked: it shows the rendered width rounded down, read-only.
		/// </summary>
		private void checkbox_chart_width_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			if (checkbox_chart_width.IsChecked.Value) {
				ChartParameters.Export_UseCustomChartWidth = true;
				textbox_chart_width.Text = ChartParameters.Export_CustomChartWidth.ToString();
				textbox_chart_width.IsEnabled = true;
			}
			else {
				ChartParameters.Export_UseCustomChartWidth = false;
				// A rendered width of 812.6 shows "812".
				textbox_chart_width.Text = Math.Floor(ActualChartWidth).ToString();
				textbox_chart_width.IsEnabled = false;
			}
			// A real click has a non-null sender and counts as a hard change. Calls made from code
			// (the ActualChartWidth setter, SetContext) pass null and report false.
			RaiseChangedEvent(sender != null);
		}

		/// <summary>
		/// Same scheme as the width toggle, for the export height.
		/// </summary>
		private void checkbox_chart_height_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			if (checkbox_chart_height.IsChecked.Value) {
				ChartParameters.Export_UseCustomChartHeight = true;
				textbox_chart_height.Text = ChartParameters.Export_CustomChartHeight.ToString();
				textbox_chart_height.IsEnabled = true;
			}
			else {
				ChartParameters.Export_UseCustomChartHeight = false;
				// Here the rendered height is rounded up instead, so 455.2 shows "456".
				textbox_chart_height.Text = Math.Ceiling(ActualChartHeight).ToString();
				textbox_chart_height.IsEnabled = false;
			}
			RaiseChangedEvent(sender != null);
		}


		/// <summary>
		/// Stores the spectrum colour by name. When the selection is cleared, the name of
		/// transparent is stored instead.
		/// </summary>
		private void combobox_spectrum_color_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
			if (!IsInitialized)
				return;
			System.Windows.Controls.ComboBoxItem cbo_item = combobox_spectrum_color.SelectedItem as System.Windows.Controls.ComboBoxItem;
			if (cbo_item == null) {
				ChartParameters.Spectrum_ColorName = OxyColors.Transparent.GetColorName();
			}
			else {
				OxyColor color = (OxyColor)cbo_item.DataContext;
				ChartParameters.Spectrum_ColorName = color.GetColorName();
			}
			RaiseChangedEvent();
		}
		/// <summary>
		/// The title handlers from here on each copy one control's state into its ChartParameters
		/// field and raise a hard change.
		/// </summary>
		private void checkbox_show_title_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Title_Show = checkbox_show_title.IsChecked.Value;
			RaiseChangedEvent();
		}
		/// <summary>
		/// Runs on the Checked event of both title radio buttons. The event is raised only when the
		/// default/custom state actually changes, so the same state is never reported twice.
		/// </summary>
		private void radiobutton_title_Checked(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			if (ChartParameters.Title_Default !=  radiobutton_title_default.IsChecked.Value) {
				ChartParameters.Title_Default = radiobutton_title_default.IsChecked.Value;
				RaiseChangedEvent();
			}
		}
		private void checkbox_add_date_to_title_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Title_Date = checkbox_add_date_to_title.IsChecked.Value;
			RaiseChangedEvent();
		}
		/// <summary>
		/// The raw text is stored as typed. GetDateFormat's check against DateTime formatting is
		/// not applied here.
		/// </summary>
		private void textbox_date_format_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Title_DateFormat = textbox_date_format.Text;
			RaiseChangedEvent();
		}
		private void checkbox_show_observer_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Title_Observer = checkbox_show_observer.IsChecked.Value;
			RaiseChangedEvent();
		}
		private void checkbox_show_device_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Title_Instrument = checkbox_show_device.IsChecked.Value;
			RaiseChangedEvent();
		}
		private void textbox_user_title_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Title_Custom = textbox_user_title.Text;
			RaiseChangedEvent();
		}
		/// <summary>
		/// The four grid-line combos store the LineStyle kept in the selected item's DataContext.
		/// </summary>
		private void combo_x_axis_major_lines_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			System.Windows.Controls.ComboBoxItem cbo_item = combo_x_axis_major_lines.SelectedItem as System.Windows.Controls.ComboBoxItem;
			ChartParameters.HorizontalAxis_MajorLinesStyle = (LineStyle)cbo_item.DataContext;
			RaiseChangedEvent();
		}
		private void combo_y_axis_major_lines_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			System.Windows.Controls.ComboBoxItem cbo_item = combo_y_axis_major_lines.SelectedItem as System.Windows.Controls.ComboBoxItem;
			ChartParameters.VerticalAxis_MajorLinesStyle = (LineStyle)cbo_item.DataContext;
			RaiseChangedEvent();
		}
		private void combo_x_axis_minor_lines_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			System.Windows.Controls.ComboBoxItem cbo_item = combo_x_axis_minor_lines.SelectedItem as System.Windows.Controls.ComboBoxItem;
			ChartParameters.HorizontalAxis_MinorLinesStyle = (LineStyle)cbo_item.DataContext;
			RaiseChangedEvent();
		}
		private void combo_y_axis_minor_lines_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			System.Windows.Controls.ComboBoxItem cbo_item = combo_y_axis_minor_lines.SelectedItem as System.Windows.Controls.ComboBoxItem;
			ChartParameters.VerticalAxis_MinorLinesStyle = (LineStyle)cbo_item.DataContext;
			RaiseChangedEvent();
		}
		/// <summary>
		/// The axis visibility, tick, legend and unit handlers that follow each copy one control
		/// value into ChartParameters and raise a hard change.
		/// </summary>
		private void checkbox_x_axis_visibible_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.HorizontalAxis_IsVisible = checkbox_x_axis_visibible.IsChecked.Value;
			RaiseChangedEvent();
		}
		private void checkbox_y_axis_visibible_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.VerticalAxis_IsVisible = checkbox_y_axis_visibible.IsChecked.Value;
			RaiseChangedEvent();
		}
		private void checkbox_x_axis_tick_visibible_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.HorizontalAxis_AreTickesVisible = checkbox_x_axis_tick_visibible.IsChecked.Value;
			RaiseChangedEvent();
		}
		private void checkbox_y_axis_tick_visibible_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.VerticalAxis_AreTickesVisible = checkbox_y_axis_tick_visibible.IsChecked.Value;
			RaiseChangedEvent();
		}
		private void textbox_x_axis_legend_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.HorizontalAxis_Legend = textbox_x_axis_legend.Text;
			RaiseChangedEvent();
		}
		private void textbox_y_axis_legend_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.VerticalAxis_Legend = textbox_y_axis_legend.Text;
			RaiseChangedEvent();
		}
		private void textbox_x_axis_unit_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.HorizontalAxis_Units = textbox_x_axis_unit.Text;
			RaiseChangedEvent();
		}
		private void textbox_y_axis_unit_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.VerticalAxis_Units = textbox_y_axis_unit.Text;
			RaiseChangedEvent();
		}

		/// <summary>
		/// Rebuilds Lines_List from the list view in its current order. This is how removals from
		/// the view reach the parameters, and how the parameters come to match the view again.
		/// </summary>
		private void button_refresh_lines_Click(object sender, RoutedEventArgs e) {
			ChartParameters.Lines_List.Clear();

            foreach(SpectrumChartCreationLineDefinition item in listview_lines.Items) {
                ChartParameters.Lines_List.Add(item);
            }
            RaiseChangedEvent();
		}
		/// <summary>
		/// A cleared selection returns without storing anything or raising an event.
		/// </summary>
		private void Combo_color_model_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			System.Windows.Controls.ComboBoxItem cbo_item = Combo_color_model.SelectedItem as System.Windows.Controls.ComboBoxItem;
			if (cbo_item == null)
				return;
			ChartParameters.Spectrum2d_ColorType = (Spectrum2dColorType)cbo_item.DataContext;
			RaiseChangedEvent();
		}
		/// <summary>
		/// Height and vertical position are copied from their sliders unchanged, with no scaling.
		/// </summary>
		private void slider_2d_spectrum_height_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Spectrum2D_Height = slider_2d_spectrum_height.Value;
			RaiseChangedEvent();
		}
		private void slider_2d_spectrum_y_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Spectrum2D_VerticalPosition = slider_2d_spectrum_y.Value;
			RaiseChangedEvent();
		}
		private void checkbox_show_2d_spectrum_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Spectrum2d_Show = checkbox_show_2d_spectrum.IsChecked.Value;
			RaiseChangedEvent();
		}
		private void checkbox_show_lines_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Lines_Show = checkbox_show_lines.IsChecked.Value;
			RaiseChangedEvent();
		}
		private void checkbox_show_privito_signature_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Miscellaneous_ShowSignature = checkbox_show_privito_signature.IsChecked.Value;
			RaiseChangedEvent();
		}
		/// <summary>
		/// The typed name is stored only in custom mode. The change event is raised on every focus
		/// loss, even when nothing was stored.
		/// </summary>
		private void textbox_filename_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			if (ChartParameters.Export_UseCustomFilename) {
				ChartParameters.Export_CustomFilename = textbox_filename.Text;
			}
			RaiseChangedEvent();
		}
		/// <summary>
		/// These three line-row handlers write no parameter themselves. The event they raise makes
		/// RaiseChangedEvent refresh every line's colour from its selected label.
		/// </summary>
		private void line_wavelength_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
            RaiseChangedEvent();
        }
		private void line_legend_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			RaiseChangedEvent();
		}
		private void comboline_color_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			RaiseChangedEvent();
		}
		/// <summary>
		/// The custom width is read when the textbox loses focus, and only while custom width is
		/// on. Text that is not a whole number, such as "800.5", is ignored: no value is stored and
		/// no event is raised.
		/// </summary>
		private void textbox_chart_width_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			if (!checkbox_chart_width.IsChecked.Value)
				return;
			int width;
			if (int.TryParse(textbox_chart_width.Text, out width)) {
				ChartParameters.Export_CustomChartWidth = width;
				RaiseChangedEvent();
			}
		}
		/// <summary>
		/// Same rule as the width: only whole-number text entered in custom height mode is stored
		/// and announced.
		/// </summary>
		private void textbox_chart_height_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			if (!checkbox_chart_height.IsChecked.Value)
				return;
			int height;
			if (int.TryParse(textbox_chart_height.Text, out height)) {
				ChartParameters.Export_CustomChartHeight = height;
				RaiseChangedEvent();
			}
		}

		/// <summary>
		/// The PNG, SVG and PDF checkboxes are independent, so any combination of export formats,
		/// including none, can be stored.
		/// </summary>
		private void checkbox_type_png_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Export_Format_PNG = checkbox_type_png.IsChecked.Value;
			RaiseChangedEvent();
		}
		private void checkbox_type_svg_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Export_Format_SVG = checkbox_type_svg.IsChecked.Value;
			RaiseChangedEvent();
		}
		private void checkbox_type_pdf_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Export_Format_PDF = checkbox_type_pdf.IsChecked.Value;
			RaiseChangedEvent();
		}
		/// <summary>
		/// Stores whether PNG exports get a transparent background, then raises a hard change.
		/// </summary>
		private void checkbox_is_png_background_transparent_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Miscellaneous_TransparentPngBackground = checkbox_is_png_background_transparent.IsChecked.Value;
			RaiseChangedEvent();
		}
		/// <summary>
		/// Range textboxes parse into the custom bound as the user types but raise no change event.
		/// The KeyUp handler below raises it when Return is pressed in the minimum wavelength box.
		/// </summary>
		private void textbox_x_min_range_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			RallazoConvert.TryParse(textbox_x_min_range.Text, out ChartParameters.HorizontalAxisRange_CustomMin);
		}
		private void textbox_y_min_range_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			RallazoConvert.TryParse(textbox_y_min_range.Text, out ChartParameters.VerticalAxisRange_CustomMin);
		}
		private void textbox_y_max_range_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			RallazoConvert.TryParse(textbox_y_max_range.Text, out ChartParameters.VerticalAxisRange_CustomMax);
		}
		private void textbox_x_max_range_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (!IsInitialized)
				return;
			RallazoConvert.TryParse(textbox_x_max_range.Text, out ChartParameters.HorizontalAxisRange_CustomMax);
		}

		/// <summary>
		/// Converts the percent slider back to a fraction: 35 becomes 0.35, the inverse of the
		/// scaling done in SetContext.
		/// </summary>
		private void slider_2d_spectrum_opacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Spectrum2D_Opacity = slider_2d_spectrum_opacity.Value / 100;
			RaiseChangedEvent();
		}

		/// <summary>
		/// The two location radio buttons share one flag: bottom checked means
		/// Spectrum2D_IsBackground is false, and bottom unchecked means true.
		/// </summary>
		private void radiobutton_2dspectrum_is_bottom_Click(object sender, RoutedEventArgs e)
		{
			if (!IsInitialized)
				return;
			ChartParameters.Spectrum2D_IsBackground = !radiobutton_2dspectrum_is_bottom.IsChecked.Value;
			RaiseChangedEvent();
		}

        /// <summary>
        /// Pressing Return publishes the custom minimum that textbox_x_min_range_TextChanged
        /// already parsed; any other key does nothing.
        /// </summary>
        private void textbox_x_min_range_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
			if (e.Key != System.Windows.Input.Key.Return)
				return;
			RaiseChangedEvent();
		}

    }
}
