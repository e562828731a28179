/*
 * Tracks a focus score for successive images over a rectangular working area and plots its history
 * as a curve. Once activated, each ImageChanged event computes one score, either from contrast
 * statistics or from the full width at half maximum along X or Y. The score is appended to a
 * history list and the curve is redrawn. The working area follows the free-area selection tool of
 * the linked display, so Link must run before OnActivated. Changing method or pressing clear
 * discards the history and the running minimum.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using MilaVio.Common.Tools;

namespace MilaVio.Img.WorkingTools
{
	/// <summary>
	/// Logique d'interaction pour UserControlWT_Focus.xaml
	/// </summary>
	public partial class UserControlWT_Focus : System.Windows.Controls.UserControl, IRallazoWorkingTools
	{
		#region ENUM

		/// <summary>
		/// Scoring methods. Contrast is the first member, so m_focus_method starts as contrast.
		/// </summary>
		private enum focus_method
		{
			contrast,
			fwhm_x,
			fwhm_y
		}


		#endregion // ENUM

		#region INTERFACE IRallazoWorkingTools

		public bool RequestMouseMoveEvent { get { return false; } }

		public void OnMouseMove(Point pt, System.Windows.Input.MouseEventArgs e) { }


		#endregion

		#region ATTRIBUTS

		private MilaVio.Common.Units.RallazoAreaInt m_WorkingArea = new MilaVio.Common.Units.RallazoAreaInt();

		/// <summary>
		/// Setting this also pushes the area into the ucWorkingArea control, so the displayed
		/// coordinates stay in step with the measured ones.
		/// </summary>
		private MilaVio.Common.Units.RallazoAreaInt WorkingArea
		{
			get
			{ return m_WorkingArea; }
			set
			{
				m_WorkingArea = value;
				ucWorkingArea.Area = value;
			}
		}

		//Contrôle zoom optique pour afficher l'image
		private UserControl_DisplayImage Display { get; set; }

		/// <summary>
		/// The delegates are kept in fields so that OnDesactivated can remove the same instances
		/// from the events.
		/// </summary>
		private RallazoImageEventHandler m_eventHandlerImage;
		private System.EventHandler m_eventHandlerSelectedAreaChanged;
		private MilaVio.Img.GraphicalInterface.RallazoUCImage_Area m_toolArea;

		private System.Windows.Controls.Primitives.ToggleButton m_menuButton;
		/// <summary>
		/// Smallest score added since the last reset, taken over raw values rather than averaged
		/// ones. NaN means nothing has been added yet.
		/// </summary>
		private double m_focusValueMin = double.NaN;

		/// <summary>
		/// Passed to the curve geometry as its display range. The range buttons step it by 10, with
		/// a floor of 4.
		/// </summary>
		private int m_displayRange = 100;
		private focus_method m_focus_method;

		private List<double> m_lstFocusValue;

		private System.Windows.Controls.MenuItem m_menuItem;

		#endregion // ATTRIBUTS

		#region PUBLIC METHODES

		public UserControlWT_Focus()
		{
			// The menu item and toggle are built before InitializeComponent. OnActivated and
			// OnDesactivated keep their check state matching the visibility.
			m_menuItem = new System.Windows.Controls.MenuItem() { Header = GetToolName(), IsCheckable = true };
			m_menuButton = new System.Windows.Controls.Primitives.ToggleButton() { Content = GetToolName() };
			m_eventHandlerImage = new RallazoImageEventHandler(OnImageChanged);
			m_eventHandlerSelectedAreaChanged = new System.EventHandler(OnWorkingAreaChanged);

			InitializeComponent();


			LoadStrings();

			this.Visibility = System.Windows.Visibility.Collapsed;

			// On first run the list is still null, so this creates it with capacity 1 and draws an
			// empty curve.
			button_clear_Click(this, null);
		}

		private void LoadStrings()
		{
			expander_workingArea.Header = MilaVio.Resources.Localization.RallazoStrings.UCWTFocus_workingArea;
			label_focus.Content = MilaVio.Resources.Localization.RallazoStrings.UCWTFocus_title;
			label_max.Content = MilaVio.Resources.Localization.RallazoStrings.UCWTFocus_max;
			label_min.Content = MilaVio.Resources.Localization.RallazoStrings.UCWTFocus_min;

			button_clear.Content = MilaVio.Resources.Localization.RallazoStrings.UCWTFocus_clear;
			button_updateWorkingArea.Content = MilaVio.Resources.Localization.RallazoStrings.UCWTFocus_updateWorkingArea;
			button_incRange.Content = MilaVio.Resources.Localization.RallazoStrings.UCWTFocus_rangeInc;
			button_decRange.Content = MilaVio.Resources.Localization.RallazoStrings.UCWTFocus_rangeDec;

			radiobutton_contrast.Content = MilaVio.Resources.Localization.RallazoStrings.Contrast;
		}

		public void Init(int p_inBufferSize)
		{
			// Replaces the history with an empty list. The size is only an initial capacity, not a
			// limit on how many scores are kept.
			m_lstFocusValue = new List<double>(p_inBufferSize);
			m_focusValueMin = double.NaN;
		}


		public bool UseToggleButton()
		{
			return true;
		}

		public string GetToolName()
		{
			return MilaVio.Resources.Localization.RallazoStrings.UCWTFocus_toolName;
		}


		public void Link(MilaVio.Common.Units.RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
		{
			WorkingArea = p_WorkingArea;

			Display = p_inDisplay;

			//Le repositionnement n'est pas automatique
			p_inDisplay.RegisterWorkingTool(this, false);
		}

		public void Unlink(UserControl_DisplayImage p_inDisplay)
		{
			p_inDisplay.UnregisterTool(this);
		}

		public void OnActivated(object sender, RoutedEventArgs args)
		{

			// When the free-area tool exists, its reversed selection becomes the working area and
			// later selection changes are followed. Otherwise the area given to Link is kept.
			if (Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out m_toolArea))
			{
				WorkingArea = m_toolArea.GetReversedSelectionArea();
				m_toolArea.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
			}

			Display.ImageChanged += m_eventHandlerImage;

			this.Visibility = Visibility.Visible;
			m_menuButton.IsChecked = m_menuItem.IsChecked = (this.Visibility == Visibility.Visible);
		}

		public void OnDesactivated(object sender, RoutedEventArgs args)
		{
			Display.ImageChanged -= m_eventHandlerImage;

			if (m_toolArea != null)
			{
				m_toolArea.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;
			}

			this.Visibility = Visibility.Collapsed;
			m_menuButton.IsChecked = m_menuItem.IsChecked = (this.Visibility == Visibility.Visible);
		}


		public void OnImageChanged(object sender, RallazoImageEventArgs args)
		{
			// A 1 by 1 area is treated as no selection yet and is replaced by the current
			// selection before measuring.
			if (WorkingArea.Width == 1 && WorkingArea.Height == 1)
			{
				WorkingArea = m_toolArea.GetReversedSelectionArea();
			}

			double focusValue = 0;

			switch (m_focus_method)
			{
				case focus_method.contrast:

					RallazoImageStats<int> imgStats = new RallazoImageStats<int>(Display.CurrentImage, WorkingArea);
					focusValue = imgStats.ComputeFocus();

					break;

				case focus_method.fwhm_x:
				case focus_method.fwhm_y:

					RallazoFWHM rallazoFWHM = new RallazoFWHM();
					rallazoFWHM.Compute(Display.CurrentImage, WorkingArea);

					// One FWHM computation yields both axes, and the chosen method picks which one
					// is recorded.
					focusValue = (m_focus_method == focus_method.fwhm_x) ? rallazoFWHM.X : rallazoFWHM.Y;

					break;
			}

			AddValue(focusValue);

			RefreshCurve();
		}


		public void OnWorkingAreaChanged(object sender, System.EventArgs args)
		{
			WorkingArea = WorkingArea = m_toolArea.GetReversedSelectionArea();
		}

		public void AddValue(double p_inFocusValue)
		{
			// NaN scores are dropped, so they neither enter the history nor change the minimum.
			if (double.IsNaN(p_inFocusValue))
			{
				return;
			}
			m_lstFocusValue.Add(p_inFocusValue);

			if (double.IsNaN(m_focusValueMin) || m_focusValueMin > p_inFocusValue)
			{
				m_focusValueMin = p_inFocusValue;
			}
		}


		public int DisplayRange
		{
			get { return m_displayRange; }
			set
			{
				// Redraws immediately so the new range shows without waiting for the next image.
				m_displayRange = value;
				RefreshCurve();
			}
		}

		public double[] ComputeFocusValues()
		{
			//Moyenne glissante
			int windowSize = 3;

			// The windows do not overlap: values are grouped in consecutive blocks of 3 and each
			// block is averaged. With 7 values, samples is 2, giving the means of values 0 to 2
			// and 3 to 5. The seventh value is left out until two more arrive.
			int samples = m_lstFocusValue.Count / windowSize;

			List<double> valuesAveraged = new List<double>(samples);

			for (int n = 0; n < samples; n++)
			{
				valuesAveraged.Add(0);

				int val = 0;
				for (int i = 0; i < windowSize; i++)
				{
					int index = n * windowSize + i;
					if (index < m_lstFocusValue.Count)
					{
						valuesAveraged[n] += m_lstFocusValue[index];
						val++;
					}
				}

				if (val > 0)
				{
					valuesAveraged[n] = valuesAveraged[n] / val;
				}
			}

			return valuesAveraged.ToArray();
		}

		public void RefreshCurve()
		{
            double minValue;
            double maxValue;
            double[] values = ComputeFocusValues();

            // The curve is built from averaged values but scaled with the minimum of the raw
            // values, together with the range and the current size of grid_curves. The helper
            // returns the minimum and maximum used for the labels.
            path_curve.Data = RallazoUiTools.ComputePathGeometry(values, m_focusValueMin, m_displayRange, this.grid_curves.ActualWidth, this.grid_curves.ActualHeight, out minValue, out maxValue);

            if (values.Length > 0)
            {
                // The label shows the latest averaged block, not the latest raw score, so it
                // changes only after every third new score.
                label_focusValue.Content = values[values.Length - 1].ToString("0.00");
            }
            else
            {
                label_focusValue.Content = double.NaN.ToString("0.00");
            }

            label_focusMin.Content = minValue.ToString("0.00");
            label_focusMax.Content = maxValue.ToString("0.00");
        }


        #endregion // PUBLIC METHODES

        #region CALLBACKS

        #endregion // CALLBACKS

        #region HANDLERS

        private void button_clear_Click(object sender, RoutedEventArgs e)
		{
			if (m_lstFocusValue != null)
			{
				// Reuses the capacity of the previous list, so clearing keeps the buffer size
				// given to Init.
				Init(m_lstFocusValue.Capacity);
			}
			else
			{
				Init(1);
			}
			m_focusValueMin = double.NaN;
			RefreshCurve();
		}

		private void button_decRange_Click(object sender, RoutedEventArgs e)
		{
			// Going down, 15 becomes 5, while any value of 10 or less becomes 4.
			if (DisplayRange < 11)
			{
				DisplayRange = 4;
			}
			else
			{
				DisplayRange -= 10;
			}
		}

		private void button_incRange_Click(object sender, RoutedEventArgs e)
		{
			// Going up, 4 becomes 10, and 10 then becomes 20, 30 and so on.
			if (DisplayRange < 10)
			{
				DisplayRange = 10;
			}
			else
			{
				DisplayRange += 10;
			}
		}

		private void button_updateWorkingArea_Click(object sender, RoutedEventArgs e)
		{
			// Copies the current selection on demand, which requires the free-area tool found in
			// OnActivated.
			WorkingArea = m_toolArea.GetReversedSelectionArea();
		}

		public System.Windows.Controls.MenuItem GetMenuItem()
		{
			return m_menuItem;
		}

		public System.Windows.Controls.Primitives.ButtonBase GetMenuButton()
		{
			return m_menuButton;
		}


		private void Radiobutton_contrast_Click(object sender, RoutedEventArgs e)
		{
			focus_method foc = focus_method.contrast;
			// The method is read from the radio buttons: contrast when that button is checked,
			// otherwise FWHM X or Y depending on which of those is checked.
			if (radiobutton_contrast.IsChecked.Value == false)
			{
				foc = radiobutton_fwhm_x.IsChecked.Value ? focus_method.fwhm_x : focus_method.fwhm_y;
			}

			// Clicking the active method again keeps the history. A real change clears it, so
			// scores from different methods are not drawn on one curve.
			if (foc == m_focus_method)
			{
				return;
			}

			m_focus_method = foc;
			button_clear_Click(sender, e);
		}
		#endregion // HANDLERS

		#region HANDLERS ANNEXES

		#endregion // HANDLERS ANNEXES

	}
}
