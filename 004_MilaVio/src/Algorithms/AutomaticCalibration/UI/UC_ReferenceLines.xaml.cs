/*
 * Lists the wavelength lines of a LinesSet and lets the user replace them through a modal editor.
 * Accepting the editor swaps in its set, refreshes the list and raises LinesChanged.
 */
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.Lines;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Algorithms.AutomaticCalibration.UI
{
	/// <summary>
	/// Interaction logic for UC_ReferenceLines.xaml
	/// </summary>
	public partial class UC_ReferenceLines : UserControl
	{
		public event EventHandler<LinesSet> LinesChanged;
		public LinesSet LinesSet { get; set; } = new LinesSet();

		public UC_ReferenceLines()
		{
			InitializeComponent();
			LoadStrings();
		}

		private void LoadStrings()
		{
			listview_lines_name.Header = RallazoStrings.UCProcessBaskets_columnName;
			listview_lines_wavelength.Header = RallazoStrings.Wavelength;
			button_edit_lines.Content = RallazoStrings.UCSessionContext_buttonEdit + "...";
		}
		/// <summary>
		/// Rebuilds the list view from scratch, one item per SpectralLine in the set.
		/// </summary>
		public void SetSource(LinesSet line_set)
		{
			LinesSet = line_set;

			listview_lines.Items.Clear();
			foreach (SpectralLine line in LinesSet.Lines)
				listview_lines.Items.Add(line);
		}

		private void button_edit_lines_Click(object sender, RoutedEventArgs e)
		{
			var window = new Window_CalibrationLinesEditor();
			window.SetContext(LinesSet);
			// Cancelling the dialog keeps the current set and raises no event.
			if (window.ShowDialog() == false)
				return;

			// Takes the editor's LinesSet before the list is rebuilt and listeners are told.
			LinesSet = window.LinesSet;
			SetSource(LinesSet);
			LinesChanged?.Invoke(this, LinesSet);
		}
	}
}
