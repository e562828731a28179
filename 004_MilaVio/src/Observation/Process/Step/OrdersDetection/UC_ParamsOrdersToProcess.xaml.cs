/*
 * Order-range editor. SetSource fills the min and max boxes, and typing or the up/down buttons
 * change m_order_min and m_order_max at once, while turning the set button coral as a
 * pending-change cue. Listeners learn of the new range through DataChanged only when the set
 * button is pressed. That press also restores the button's colour and disables it until the next
 * edit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MilaVio.Resources;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.OrdersDetection
{
	/// <summary>
	/// Logique d'interaction pour UC_ParamsOrdersToProcess.xaml
	/// </summary>
	public partial class UC_ParamsOrdersToProcess : System.Windows.Controls.UserControl
	{
		private int m_order_min;
		private int m_order_max;
		/// <summary>
		/// Captured after InitializeComponent so that button_set_Click can restore the button's
		/// original brush.
		/// </summary>
		private System.Windows.Media.Brush m_default_background;
		/// <summary>
		/// Raised only from button_set_Click, never on each edit.
		/// </summary>
		public event System.EventHandler DataChanged;


		/// <summary>
		/// Gets the order min value.
		/// </summary>
		public int OrderMin { get => m_order_min; }
		/// <summary>
		/// Gets the order max value.
		/// </summary>
		public int OrderMax { get => m_order_max; }

		/// <summary>
		/// True puts the set button in column 1 with no left margin; false puts it in column 4 with
		/// a left margin of 5.
		/// </summary>
		public bool Left
		{
			set
			{
				Grid.SetColumn(this.button_set, value ? 1 : 4);
				this.button_set.Margin = new Thickness(value ? 0 : 5, 0, 0, 0);
			}
		}

		/// <summary>
		/// Constructor method.
		/// </summary>
		public UC_ParamsOrdersToProcess()
		{
			this.InitializeComponent();
			this.m_default_background = this.button_set.Background;
			this.LoadStrings();
		}

		private void LoadStrings()
		{
			this.label_header.Content = RallazoStrings.OrderRange;
			this.label_order_min.Content = RallazoStrings.From;
			this.label_order_max.Content = RallazoStrings.To;
		}

		/// <summary>
		/// Data changed notification.
		/// </summary>
		private void NotifyDataUpdated()
		{
			if (DataChanged != null) DataChanged(this, new System.EventArgs());
		}

		/// <summary>
		/// Sets the order values.
		/// </summary>
		/// <param name="order_min">The order min value.</param>
		/// <param name="order_max">The order max value.</param>
		public void SetSource(int order_min, int order_max)
		{
			// The fields are set before the text, so the TextChanged handlers find equal values
			// and return without marking a pending change.
			m_order_min = order_min;
			m_order_max = order_max;
			this.textbox_order_min.Text = order_min + "";
			this.textbox_order_max.Text = order_max + "";
		}

		private void WarnDataUpdated()
		{
			// Skipped until the control is initialised, so text set during loading does not colour
			// the button.
			if (!this.IsInitialized) return;
			if (!this.button_set.IsEnabled) this.button_set.IsEnabled = true;
			this.button_set.Background = System.Windows.Media.Brushes.LightCoral;
		}

		/// <summary>
		/// Test if input is a digit.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void textbox_order_min_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
		{
			int test;
			// Each typed chunk must parse as an int; for example "a" or a lone "-" is marked
			// handled and never reaches the box.
			e.Handled = !int.TryParse(e.Text, out test);
		}

		private void textbox_order_min_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			int order_min;
			// Unparsable text, such as an empty box, leaves m_order_min unchanged.
			if (!int.TryParse(this.textbox_order_min.Text, out order_min)) return;
			if (m_order_min == order_min) return;
			m_order_min = order_min;
			WarnDataUpdated();
		}

		private void button_order_min_up_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// No upper bound is applied. The down button is re-enabled because it may have been
			// disabled at zero.
			m_order_min++;
			this.button_order_min_down.IsEnabled = true;
			// Setting Text raises TextChanged, which parses the same value and returns early.
			this.textbox_order_min.Text = m_order_min + "";
			WarnDataUpdated();
		}

		private void button_order_min_down_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// This button never takes the value below 0: from 1 it steps to 0 and disables itself,
			// and at 0 or below it returns unchanged.
			if (m_order_min <= 0) return;
			m_order_min--;
			if (m_order_min <= 0) this.button_order_min_down.IsEnabled = false;
			this.textbox_order_min.Text = m_order_min + "";
			WarnDataUpdated();
		}

		private void textbox_order_max_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			int order_max;
			if (!int.TryParse(this.textbox_order_max.Text, out order_max)) return;
			if (m_order_max == order_max) return;
			m_order_max = order_max;
			WarnDataUpdated();
		}

		private void button_order_max_up_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			m_order_max++;
			this.button_order_max_down.IsEnabled = true;
			this.textbox_order_max.Text = m_order_max + "";
			WarnDataUpdated();
		}

		private void button_order_max_down_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Same floor at 0 as the min down button: from 1 it goes to 0 and disables itself.
			if (m_order_max <= 0) return;
			m_order_max--;
			if (m_order_max <= 0) this.button_order_max_down.IsEnabled = false;
			this.textbox_order_max.Text = m_order_max + "";
			WarnDataUpdated();
		}

		/// <summary>
		/// Test if input is a digit.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void textbox_int_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
		{
			// Same rule as for the min box: a typed chunk that does not parse as an int is
			// rejected.
			int test;
			e.Handled = !int.TryParse(e.Text, out test);
		}

		private void button_set_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// The stored values were already updated while editing; this step only publishes them
			// and clears the pending-change cue.
			this.button_set.Background = this.m_default_background;
			NotifyDataUpdated();
			this.button_set.IsEnabled = false;
		}
	}
}
