/*
 * A WPF control that edits a scaling parameter set: the active flag and the low and high bounds.
 * It works on a private copy, PARAMS_BOUNDARIES, which SetSource replaces. Typing checks both
 * texts, marks values that fail to parse in coral, and enables the Set button only when the values
 * differ from the copy. Set writes the parsed values and the checkbox into the copy, and raises
 * ParamsChanged only if something actually changed. The owner reads PARAMS_BOUNDARIES in its
 * handler.
 */
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MilaVio.Observation.Process.Step.Scaling
{
	public partial class UC_ParamsScaleBoundaries : System.Windows.Controls.UserControl
	{

		public UC_ParamsScaleBoundaries()
		{
			PARAMS_BOUNDARIES = new ProcessStepParams_Scaling();

			InitializeComponent();

			// The original background is kept so it can be restored after a coral highlight.
			m_brushBackground = text_boundHigh.Background;

			// The header stays hidden until SetHeader is called.
			label_header.Visibility = System.Windows.Visibility.Hidden;
			LoadStrings();
		}

		private void LoadStrings()
		{
			label_low.Content = RallazoStrings.Low;
			label_high.Content = RallazoStrings.High;
		}



		public event EventHandler ParamsChanged;

		private void NotifyParamsChanged()
		{
			if (ParamsChanged != null)
				ParamsChanged.Invoke(this, new EventArgs());
		}


		public ProcessStepParams_Scaling PARAMS_BOUNDARIES { get; private set; }


		public void SetSource(MilaVio.Observation.Process.Params.ProcessStepParams_Scaling paramNorm)
		{
			// A null source gives default parameters. Otherwise a duplicate is used, so edits
			// reach the caller's object only when it copies them back.
			if (paramNorm == null)
				PARAMS_BOUNDARIES = new ProcessStepParams_Scaling();
			else
				PARAMS_BOUNDARIES = paramNorm.Duplicate() as ProcessStepParams_Scaling;

			// PARAMS_BOUNDARIES is already replaced here. When the text assignments below trigger
			// text_bound_TextChanged, the parsed values equal the stored ones and Set stays
			// disabled.
			if (checkbox_boundsActive.IsChecked.Value != PARAMS_BOUNDARIES.ACTIVE)
				checkbox_boundsActive.IsChecked = PARAMS_BOUNDARIES.ACTIVE;

			if (text_boundLow.Text != PARAMS_BOUNDARIES.BOUND_LOW.ToString())
				text_boundLow.Text = PARAMS_BOUNDARIES.BOUND_LOW.ToString();

			if (text_boundHigh.Text != PARAMS_BOUNDARIES.BOUND_HIGH.ToString())
				text_boundHigh.Text = PARAMS_BOUNDARIES.BOUND_HIGH.ToString();

		}



		/// <summary>
		/// true puts the Set button in column 1 with no left margin. false puts it in column 4 with
		/// a 5-unit margin.
		/// </summary>
		public bool Left
		{
			set
			{
				Grid.SetColumn(button_set, value ? 1 : 4);
				button_set.Margin = new Thickness(value ? 0 : 5, 0, 0, 0);
			}
		}





		public void SetHeader(string text)
		{
			label_header.Content = text;
			label_header.Visibility = System.Windows.Visibility.Visible;
		}




		// Current norm active checkbox
		private void checkbox_boundsActive_Click(object sender, RoutedEventArgs e)
		{
			// A click only enables Set when the box differs from ACTIVE. The flag itself changes
			// only when Set is pressed.
			if (PARAMS_BOUNDARIES.ACTIVE != checkbox_boundsActive.IsChecked.Value)
				UpdateUI(true);
		}

		private void button_set_Click(object sender, RoutedEventArgs e)
		{
			// If either text fails to parse, nothing is committed, including the checkbox state.
			bool modified = true;

			double low;
			if (!MilaVio.Common.Tools.RallazoConvert.TryParse(text_boundLow.Text, out low))
			{
				text_boundLow.Background = Brushes.Coral;
				modified = false;
			}
			double high;
			if (!MilaVio.Common.Tools.RallazoConvert.TryParse(text_boundHigh.Text, out high))
			{
				text_boundHigh.Background = Brushes.Coral;
				modified = false;
			}
			if (modified)
			{
				// From here on, modified means that a stored value really changed, so
				// ParamsChanged is not raised when everything is equal.
				modified = false;
				if (PARAMS_BOUNDARIES.BOUND_LOW != low)
				{
					PARAMS_BOUNDARIES.BOUND_LOW = low;
					modified = true;
				}
				if (PARAMS_BOUNDARIES.BOUND_HIGH != high)
				{
					PARAMS_BOUNDARIES.BOUND_HIGH = high;
					modified = true;
				}

				if (checkbox_boundsActive.IsChecked.Value != PARAMS_BOUNDARIES.ACTIVE)
				{
					PARAMS_BOUNDARIES.ACTIVE = checkbox_boundsActive.IsChecked.Value;
					modified = true;
				}
			}

			if (modified)
				NotifyParamsChanged();

			// After Set the button is disabled in every case, and the next text edit re-evaluates
			// it.
			UpdateUI(false);
			button_set.IsEnabled = false;
		}

		private Brush m_brushBackground;

		private void text_bound_TextChanged(object sender, TextChangedEventArgs e)
		{
			// TextChanged can fire while InitializeComponent is still building the control, before
			// the other text box and the button exist.
			if (!IsInitialized)
				return;

			bool modified = true;
			double low;
			if (!MilaVio.Common.Tools.RallazoConvert.TryParse(text_boundLow.Text, out low))
			{
				text_boundLow.Background = Brushes.Coral;
				modified = false;
			}
			else
				text_boundLow.Background = m_brushBackground;
			double high;
			if (!MilaVio.Common.Tools.RallazoConvert.TryParse(text_boundHigh.Text, out high))
			{
				text_boundHigh.Background = Brushes.Coral;
				modified = false;
			}
			else
				text_boundHigh.Background = m_brushBackground;

			// Values that parse but equal the stored bounds leave nothing to commit.
			if (modified && high == PARAMS_BOUNDARIES.BOUND_HIGH && low == PARAMS_BOUNDARIES.BOUND_LOW)
				modified = false;

			UpdateUI(modified);
		}


		private void UpdateUI(bool modified)
		{
			button_set.IsEnabled = modified;
			button_set.Background = modified ? System.Windows.Media.Brushes.LightCoral : m_brushBackground;
		}
	}
}
