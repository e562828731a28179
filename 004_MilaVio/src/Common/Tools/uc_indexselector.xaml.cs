using System;
using System.Linq;
using System.Windows;
using	System.Windows.Controls;

namespace MilaVio.Common.Tools
{
	/// <summary>
	/// Interaction logic for UC_IndexSelector.xaml
	/// </summary>
	public partial class UC_IndexSelector : UserControl
	{
		//
		// FIELDS
		//

		private Int32 m_index = -1;
		/// <summary>
		/// Current Index
		/// </summary>
		public void SetIndex(Int32 index)
		{
			INDEX = index;
		}
		public Int32 INDEX
		{
			get { return m_index; }
			set
			{
				Int32 val = value;
				if (m_index != val)
				{
					// When MAXIMUM is -1, a value is first clamped to -1 and then raised to 0. The
					// clamp is to 0, not to MINIMUM.
					if (val > MAXIMUM)
						val = MAXIMUM;
					if (val < 0)
						val = 0;
					m_index = val;
					this.RefreshUI();
				}
			}
		}
		/// <summary>
		/// Minimum value of the index
		/// </summary>
		private Int32 m_minimum;
		public Int32 MINIMUM
		{
			get { return m_minimum; }
			set { m_minimum = value; RefreshUI(); }
		}

		private Int32 m_maximum = -1;
		public Int32 MAXIMUM
		{
			get { return m_maximum; }
			set { m_maximum = value; RefreshUI(); }
		}

		//
		// EVENTS
		//

		public event IndexChangedEventHandler IndexChanged;

		//
		// CONSTRUCTOR & DESTRUCTOR
		//

		public UC_IndexSelector()
		{
			InitializeComponent();
		}

		//
		// METHODS
		//

		private void RaiseIndexChangedEvent()
		{
			if (this.IndexChanged != null)
				IndexChanged(this, new IndexChangedEventArgs(m_index));
		}

		/// <summary>
		/// Update the current index and the index in the UI
		/// </summary>
		public void RefreshUI()
		{
			if (this.IsInitialized)
			{
				// An empty text marks an unset range or index, such as the initial INDEX -1.
				if (this.MAXIMUM < this.MINIMUM || this.INDEX < this.MINIMUM)		// invalid index
				{
					textbox_index.Text = String.Empty;
				}
				else		// Valid index
				{
					textbox_index.Text = m_index.ToString();

				}
			}
			// The button states are updated even before initialization, so the named buttons must
			// already exist.
			if (m_index >= this.MAXIMUM)
				button_imgNext.IsEnabled = false;
			else
				button_imgNext.IsEnabled = true;

			if (m_index <= this.MINIMUM)
				button_imgPrev.IsEnabled = false;
			else
				button_imgPrev.IsEnabled = true;
		}

		/// <summary>
		/// Event handler meant to handle previous image button's click event.
		/// Decrement the displayed image index.
		/// </summary>
		private void button_imgPrev_Click(object sender, RoutedEventArgs e)
		{
			Int32 previousIndex = this.INDEX;
			// Events are raised only when the clamp actually changed the index, so there is no
			// event at the limits.
			this.INDEX--;
			if (previousIndex != this.INDEX)
				this.RaiseIndexChangedEvent();
		}

		/// <summary>
		/// Event handler meant to handle next image button's click event.
		/// Increment the displayed image index.
		/// </summary>
		private void button_imgNext_Click(object sender, RoutedEventArgs e)
		{
			Int32 previousIndex = this.INDEX;
			this.INDEX++;
			if (previousIndex != this.INDEX)
				this.RaiseIndexChangedEvent();
		}

		/// <summary>
		/// Event handler meant to handle textbox's lost focus event.
		/// Checks if the typed index is valid and update the displayed image.
		/// </summary>
		private void label_extractImgNumber_LostFocus(object sender, RoutedEventArgs e)
		{
			Int32 ret;
			if (Int32.TryParse(textbox_index.Text, out ret))	//Test if the content can be parsed into Int32
			{
				// The text is read as the index that RefreshUI shows.
				if (ret < this.MINIMUM)
					ret = MINIMUM;
				else if (ret > this.MAXIMUM)
					ret = MAXIMUM;
				if (INDEX != ret)
				{
					this.INDEX = ret;				//Update current index
					this.RaiseIndexChangedEvent();			// Raise an event
				}
			}
		}
	}
}
