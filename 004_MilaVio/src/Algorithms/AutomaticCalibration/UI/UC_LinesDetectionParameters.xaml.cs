/*
 * Shows the automatic-calibration line-detection settings as a combo box and text boxes, and
 * raises ParametersChanged when the user enters a value that parses and differs from the stored
 * one. SetSource fills the controls from a LinesDetectionParameters object and keeps events muted
 * while doing so. GetParameters writes every parsable box back into the Parameters property and
 * returns it. The TextChanged handlers and the Parameters property share state: each handler
 * compares against Parameters, which only changes through SetSource and GetParameters. Callers
 * should therefore call SetSource before typing is possible, then call GetParameters after each
 * notification.
 */
using MilaVio.Algorithms.AutomaticCalibration.Parameters;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MilaVio.Algorithms.AutomaticCalibration.UI
{
	/// <summary>
	/// Interaction logic for UC_LinesDetectionParameters.xaml
	/// </summary>
	public partial class UC_LinesDetectionParameters : UserControl
	{
		/// <summary>
		/// Carries no data; listeners call GetParameters to read the new values.
		/// </summary>
		public event EventHandler ParametersChanged;

		/// <summary>
		/// Cleared by SetSource while it writes the text boxes, so that its own writes do not fire
		/// ParametersChanged.
		/// </summary>
		private bool m_allow_event = true;
		/// <summary>
		/// Background the text boxes get back once their text parses again, after being painted
		/// Coral for invalid input.
		/// </summary>
		private Brush m_default_background;
		#region Properties

		/// <summary>
		/// Starts as a default instance, then holds what SetSource stored, and GetParameters
		/// updates it in place.
		/// </summary>
		public LinesDetectionParameters Parameters { get; private set; }
		#endregion

		#region Constructor

		public UC_LinesDetectionParameters()
		{
			Parameters = new LinesDetectionParameters();

			this.InitializeComponent();

			// The back-rate box's background is taken as the normal background for all the
			// validated boxes.
			this.m_default_background = textbox_backRate.Background;

			this.LoadString();

			// Order matters: index 0 is Emission and index 1 is Absorption, the mapping SetSource
			// uses when it picks SelectedIndex.
			combobox_emitivity.Items.Add(new ComboBoxItem()
			{
				Content = LineEmitivity.Emission,
				DataContext = LineEmitivity.Emission
			});
			combobox_emitivity.Items.Add(new ComboBoxItem()
			{
				Content = LineEmitivity.Absorption,
				DataContext = LineEmitivity.Absorption
			});
		}
		#endregion

		#region Public

		/// <summary>
		/// When true, collapses these eight labels and boxes, leaving the emitivity, smoothing,
		/// threshold and minimum-pixel rows visible; false shows them again.
		/// </summary>
		public bool ShowMinimalInterface
		{
			set
			{
				this.label_section.Visibility = this.textbox_section.Visibility =
				this.label_nb_combinaison_fine.Visibility = this.textbox_nb_lines_kept.Visibility =
				this.label_max_lines.Visibility = this.textbox_nb_combinaison_fine.Visibility =
				this.label_back_rate.Visibility = this.textbox_backRate.Visibility =
					value ? Visibility.Collapsed : Visibility.Visible;
			}
		}
		/// <summary>
		/// Applies one brush to the six listed text boxes and another to the six listed labels.
		/// </summary>
		public void SetTextBrush(Brush label, Brush text)
		{
			this.textbox_section.Foreground = this.textbox_thresholdSigmaCoref.Foreground =
				this.textbox_MinNbPixelInLine.Foreground = this.textbox_backRate.Foreground =
				this.textbox_nb_combinaison_fine.Foreground = this.textbox_nb_lines_kept.Foreground = text;

			this.label_line_threshold.Foreground = this.label_min_pixel.Foreground =
				this.label_back_rate.Foreground = this.label_section.Foreground =
				this.label_nb_combinaison_fine.Foreground = this.label_max_lines.Foreground = label;
		}
		#endregion

		#region Private

		private void LoadString()
		{
			label_emitivity.Content = RallazoStrings.Win_Wavelength_Type;

			label_section.Content = RallazoStrings.UcCalibXeShelParam_Section;
			label_section.ToolTip = RallazoStrings.UcCalibXeShelParamTip_Section;

			label_smooth_width.Content = RallazoStrings.UcCalibXSmoothWidth;
			label_smooth_width.ToolTip = RallazoStrings.UcLinesDetectionParametersSmoothWidth_Tooltip;

			label_max_lines.Content = RallazoStrings.UcCalibXeShelParam_NbLinesKept;
			label_max_lines.ToolTip = RallazoStrings.UcCalibXeShelTooltip_NbLinesKept;

			label_nb_combinaison_fine.Content = RallazoStrings.UcCalibXeShelParam_NbCombination;
			label_nb_combinaison_fine.ToolTip = RallazoStrings.UcCalibXeShelParamTip_NbCombination;

			label_back_rate.Content = RallazoStrings.UcCalibXeShelParam_BackRate;
			label_back_rate.ToolTip = RallazoStrings.UcCalibXeShelParamTip_BackRate;

			label_line_threshold.Content = RallazoStrings.UcCalibXeShelParam_LinesThreshold;
			label_line_threshold.ToolTip = RallazoStrings.UcCalibXeShelParamTip_LinesThreshold;

			label_min_pixel.Content = RallazoStrings.UcCalibXeShelParam_minimum_pixels;
			label_min_pixel.ToolTip = RallazoStrings.UcCalibXeShelParamTip_minimum_lines;
		}
		private void NotifyParamsChanged()
		{
			// Stays silent while SetSource is running and before WPF has finished initializing the
			// control.
			if (m_allow_event == false || IsInitialized == false)
				return;

			if (ParametersChanged != null)
				ParametersChanged(this, new EventArgs());
		}
		#endregion

		#region Source

		/// <summary>
		/// A null argument leaves Parameters null and clears every text box.
		/// </summary>
		public void SetSource(LinesDetectionParameters paramDispAuto)
		{
			// Writing Text below runs the TextChanged handlers synchronously, and this flag makes
			// them skip the event.
			m_allow_event = false;

			// Stores what Duplicate returns, not the passed object.
			Parameters = paramDispAuto?.Duplicate();

			if (Parameters != null)
			{
				// Any value other than Emission selects index 1 (Absorption).
				combobox_emitivity.SelectedIndex = Parameters.Emitivity == LineEmitivity.Emission ? 0 : 1;

				textbox_nb_combinaison_fine.Text = Parameters.NbCombinationChecked.ToString();
				// Shows at most three decimals, e.g. 0.12345 appears as "0.123" and 2 as "2".
				textbox_backRate.Text = Parameters.BackgroundRate.ToString("0.###");
				textbox_section.Text = Parameters.SectionWidth_pixel.ToString();
				textbox_thresholdSigmaCoref.Text = Parameters.ThresholdSigmaCoef.ToString();
				textbox_MinNbPixelInLine.Text = Parameters.MinPixelInLine.ToString();
				textbox_nb_lines_kept.Text = Parameters.NbLinesKept.ToString();
				textbox_smooth_level.Text = Parameters.SmoothWidth.ToString();
			}
			else
			{
				textbox_nb_combinaison_fine.Text = "";
				textbox_backRate.Text = "";
				textbox_section.Text = "";
				textbox_thresholdSigmaCoref.Text = "";
				textbox_MinNbPixelInLine.Text = "";
				textbox_nb_lines_kept.Text = "";
				textbox_smooth_level.Text = "";
			}

			// Re-enabled only after all boxes are written, so one SetSource call raises no
			// ParametersChanged at all.
			m_allow_event = true;
		}
		#endregion

		/// <summary>
		/// A box whose text does not parse leaves the matching property at its previous value, so
		/// an empty or Coral box does not change that property.
		/// </summary>
		public LinesDetectionParameters GetParameters()
		{
			int intValue;
			double dblValue;

			// Reads the enum back from the DataContext set on each ComboBoxItem in the
			// constructor.
			var emitivity = (LineEmitivity)((ComboBoxItem)combobox_emitivity.SelectedItem).DataContext;
			Parameters.Emitivity = emitivity;

			// Back rate is the only field parsed as a double, through RallazoConvert rather than
			// double.TryParse.
			if (RallazoConvert.TryParse(textbox_backRate.Text, out dblValue))
				Parameters.BackgroundRate = dblValue;

			if (int.TryParse(textbox_section.Text, out intValue))
				Parameters.SectionWidth_pixel = intValue;

			if (int.TryParse(textbox_thresholdSigmaCoref.Text, out intValue))
				Parameters.ThresholdSigmaCoef = intValue;

			if (int.TryParse(textbox_smooth_level.Text, out intValue))
				Parameters.SmoothWidth = intValue;

			if (int.TryParse(textbox_MinNbPixelInLine.Text, out intValue))
				Parameters.MinPixelInLine = intValue;

			if (int.TryParse(textbox_nb_combinaison_fine.Text, out intValue))
				Parameters.NbCombinationChecked = intValue;

			if (int.TryParse(textbox_nb_lines_kept.Text, out intValue))
				Parameters.NbLinesKept = intValue;

			return Parameters;
		}

		#region TextBox


		/// <summary>
		/// Handles each typed chunk on its own: a character that is not an integer by itself, such
		/// as "-" or ".", is refused before it reaches the box.
		/// </summary>
		private void textbox_int_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			int intTemp;
			e.Handled = !(int.TryParse(e.Text, out intTemp));
		}
		/// <summary>
		/// Same filter as the integer version, but the test is RallazoConvert.TryParse for a
		/// double.
		/// </summary>
		private void textbox_double_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			double doubleTemp;
			e.Handled = !(RallazoConvert.TryParse(e.Text, out doubleTemp));
		}

		// Fine =====================================================
		private void textbox_nb_combinaison_fine_TextChanged(object sender, TextChangedEventArgs e)
		{
			bool doEvent = true;
			int value;
			// Invalid text, including an empty box, turns the box Coral and sends no event.
			if (!int.TryParse(textbox_nb_combinaison_fine.Text, out value))
			{
				textbox_nb_combinaison_fine.Background = Brushes.Coral;
				doEvent = false;
			}
			else
				textbox_nb_combinaison_fine.Background = m_default_background;

			// Matching the stored value sends no event: after SetSource with 4 combinations,
			// typing "5" notifies, and going back to "4" does not.
			if (doEvent && value == this.Parameters.NbCombinationChecked)
				doEvent = false;

			if (doEvent)
				NotifyParamsChanged();
		}
		private void textbox_MinNbPixelInLine_TextChanged(object sender, TextChangedEventArgs e)
		{
			bool doEvent = true;
			int size;
			if (!int.TryParse(textbox_MinNbPixelInLine.Text, out size))
			{
				textbox_MinNbPixelInLine.Background = Brushes.Coral;
				doEvent = false;
			}
			else
				textbox_MinNbPixelInLine.Background = m_default_background;

			if (doEvent && size == this.Parameters.MinPixelInLine)
				doEvent = false;

			if (doEvent)
				NotifyParamsChanged();
		}
		private void textbox_section_TextChanged(object sender, TextChangedEventArgs e)
		{
			bool doEvent = true;
			int size;
			if (!int.TryParse(textbox_section.Text, out size))
			{
				textbox_section.Background = Brushes.Coral;
				doEvent = false;
			}
			else
				textbox_section.Background = m_default_background;

			if (doEvent && size == this.Parameters.SectionWidth_pixel)
				doEvent = false;

			if (doEvent)
				NotifyParamsChanged();
		}
		private void textbox_backRate_TextChanged(object sender, TextChangedEventArgs e)
		{
			bool doEvent = true;
			double dblValue;
			if (!RallazoConvert.TryParse(this.textbox_backRate.Text, out dblValue))
			{
				this.textbox_backRate.Background = Brushes.Coral;
				doEvent = false;
			}
			else
				this.textbox_backRate.Background = this.m_default_background;

			if (doEvent && dblValue == this.Parameters.BackgroundRate)
				doEvent = false;

			if (doEvent)
				NotifyParamsChanged();
		}
		private void textbox_thresholdSigmaCoref_TextChanged(object sender, TextChangedEventArgs e)
		{
			bool doEvent = true;
			int size;
			if (!int.TryParse(textbox_thresholdSigmaCoref.Text, out size))
			{
				textbox_thresholdSigmaCoref.Background = Brushes.Coral;
				doEvent = false;
			}
			else
				textbox_thresholdSigmaCoref.Background = m_default_background;

			if (doEvent && size == this.Parameters.ThresholdSigmaCoef)
				doEvent = false;

			if (doEvent)
				NotifyParamsChanged();
		}
		private void Textbox_max_lines_TextChanged(object sender, TextChangedEventArgs e)
		{
			bool doEvent = true;
			int value;
			if (!int.TryParse(textbox_nb_lines_kept.Text, out value))
			{
				textbox_nb_lines_kept.Background = Brushes.Coral;
				doEvent = false;
			}
			else
				textbox_nb_lines_kept.Background = m_default_background;

			if (doEvent && value == this.Parameters.NbLinesKept)
				doEvent = false;

			if (doEvent)
				NotifyParamsChanged();
		}
		#endregion

		#region ComboBox
		/// <summary>
		/// SelectedItem is null before SetSource picks an index, so that case is ignored.
		/// </summary>
		private void combobox_emitivity_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (combobox_emitivity.SelectedItem == null)
				return;

			var emitivity = (LineEmitivity)((ComboBoxItem)combobox_emitivity.SelectedItem).DataContext;
			// Compares with the stored Parameters, so picking the already stored emitivity sends
			// nothing.
			if (Parameters.Emitivity != emitivity)
				NotifyParamsChanged();
		}
		#endregion

		/// <summary>
		/// Same check and notify pattern as the other integer boxes, applied to SmoothWidth.
		/// </summary>
		private void textbox_smooth_level_TextChanged(object sender, TextChangedEventArgs e)
		{
			bool doEvent = true;
			int value;
			if (!int.TryParse(textbox_smooth_level.Text, out value))
			{
				textbox_smooth_level.Background = Brushes.Coral;
				doEvent = false;
			}
			else
				textbox_smooth_level.Background = m_default_background;

			if (doEvent && value == this.Parameters.SmoothWidth)
				doEvent = false;

			if (doEvent)
				NotifyParamsChanged();
		}
	}
}
