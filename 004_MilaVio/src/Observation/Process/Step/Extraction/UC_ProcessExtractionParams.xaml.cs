/*
 * Lets the user edit a private copy of the extraction step parameters, which currently hold only
 * the 2D spectrum recording flag. SetSource takes a duplicate of the given parameters, or fresh
 * defaults, and syncs the checkbox to it. Clicking the checkbox highlights and enables the set
 * button. Clicking set copies the checkbox into PARAMS_EXTRACTION, raises ParamsChanged only if
 * the value really changed, and returns the button to its idle look.
 */
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MilaVio.Observation.Process.Step.Extraction
{
    /// <summary>
    /// Logique d'interaction pour UC_ProcessExtractionParams.xaml
    /// </summary>
    public partial class UC_ProcessExtractionParams : UserControl
    {
		#region memebers & properties
		public Params.ProcessStepParams_Extraction PARAMS_EXTRACTION { get; set; } = new Params.ProcessStepParams_Extraction();

		/// <summary>
		/// Placeholder only: the constructor overwrites it with the button's XAML background, so
		/// Refresh(false) restores the original look rather than this salmon colour.
		/// </summary>
		private Brush m_brushBackground	= Brushes.LightSalmon;
		#endregion
		#region events
		public event EventHandler		ParamsChanged;
		#endregion

        public UC_ProcessExtractionParams()
        {
            InitializeComponent();
			// Must come after InitializeComponent, because button_set only exists once the XAML
			// has been loaded.
			m_brushBackground			 = button_set.Background;

			LoadStrings();
        } // ctor

		private void LoadStrings()
		{
			label_save_2d_spectrum.Content		= RallazoStrings.UC_ProcessExtraction_Save2dSpectrum_short;
			label_save_2d_spectrum.ToolTip		= RallazoStrings.UC_ProcessExtraction_Save2dSpectrum_tooltip;
			checkbox_save_2d_spectrum.ToolTip	= RallazoStrings.UC_ProcessExtraction_Save2dSpectrum_tooltip;
		} // LoadStrings()

		private void NotifyParamsChanged()
		{
			ParamsChanged?.Invoke(this, new EventArgs());
		} // NotifyParamsChanged()

		public void SetSource(Params.ProcessStepParams_Extraction parameters)
		{
			// Later edits go to the object that Duplicate returns, not to the argument, so the
			// caller sees changes only through PARAMS_EXTRACTION and ParamsChanged.
			if (parameters is null)		PARAMS_EXTRACTION						= new Params.ProcessStepParams_Extraction();
			else						PARAMS_EXTRACTION						= parameters.Duplicate() as Params.ProcessStepParams_Extraction;

			// Assumes the checkbox is never indeterminate, since .Value throws on a null
			// IsChecked; the set button's state is left as it was.
			if (checkbox_save_2d_spectrum.IsChecked.Value != PARAMS_EXTRACTION.Record2dSpectrum)
				checkbox_save_2d_spectrum.IsChecked			= PARAMS_EXTRACTION.Record2dSpectrum;
		} // SetSource()

		public void SetHeader(string text)
		{
			label_header.Content				= text;
			label_header.Visibility			= Visibility.Visible;
		} // SetHeader()

		#region Interface
		public void Refresh()
		{
			// Keeps the current enabled state and only reapplies the matching brush.
			Refresh(button_set.IsEnabled);
		} // Refresh()

		private void Refresh(bool modified)
		{
			button_set.IsEnabled			= modified;
			button_set.Background			= modified ? Brushes.LightCoral : m_brushBackground;
		} // Refresh()

		private void checkbox_save_2d_spectrum_Click(object sender, RoutedEventArgs e)
		{
			Refresh					(true);
		} // checkbox_save_2d_spectrum_Click()

		private void button_set_Click(object sender, RoutedEventArgs e)
		{
			bool update				= false;

			bool record2dSpectrum	= checkbox_save_2d_spectrum.IsChecked.Value;
			// Compared against the stored value, so toggling the box twice and pressing set raises
			// no event but still resets the button.
			if (PARAMS_EXTRACTION.Record2dSpectrum		!= record2dSpectrum)
			{
				PARAMS_EXTRACTION.Record2dSpectrum		= record2dSpectrum;
				update								= true;
			}

			if (update)				NotifyParamsChanged();

			Refresh					(false);
		} // button_set_Click()
		#endregion
	}
}
