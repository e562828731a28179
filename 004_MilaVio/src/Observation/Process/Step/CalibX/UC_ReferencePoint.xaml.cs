/*
 * Edits one calibration reference line shown as a row in the panel: its pixel position,
 * wavelength, emission or absorption type, and whether it is used. Init links the row to a
 * selection area in the spectrum plot. SetSource supplies the profile that area is measured on.
 * Dragging the area recomputes the line's pixel centre and width. Ending a drag asks for a
 * wavelength if none is set. Edits are reported through ValueModified, and the edit-area toggle
 * through SelectionActivated or SetEditAreaActivation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows.Threading;

using MilaVio.Common.Tools;
using MilaVio.Common.Log;

using MilaVio.Img;
using MilaVio.Spectrum;
using MilaVio.Img.OxyTools;
using MilaVio.Common.Tools.Isis;
using MilaVio.Resources.Localization;


namespace MilaVio.Observation.Process.Step.CalibX
{
	public partial class UC_ReferencePoint : UserControl
    {
		private LineIdentifierElem m_LINE_IDENTIFIER = new LineIdentifierElem();
		/// <summary>
		/// Replacing the whole element refreshes the controls; changes to its members made
		/// elsewhere do not, and UpdateUI must then be called.
		/// </summary>
		public LineIdentifierElem LINE_IDENTIFIER
		{
			get
			{
				return m_LINE_IDENTIFIER;
			}
			set
			{
				m_LINE_IDENTIFIER = value;
				this.UpdateUI();
			}
		}

		public RallazoOxySelection OXYSEL { get; set; }
		private RallazoOxyPlotModel_spectrum OXYMODEL { get; set; }
		/// <summary>
		/// Starts as an empty array, so selection changes before SetSource have no profile to
		/// measure.
		/// </summary>
		private double[] ProfilValue { get; set; }

		public event LineIdEventHandler SelectionActivated;
		public event LineIdEventHandler RangeSelected;
        public event LineValuesEventHandler ValueModified;

		#region API
		public UC_ReferencePoint()
        {
			ProfilValue = new double[] {};
			this.InitializeComponent();
			this.LoadString();
		}
		#endregion

		#region UTILITY
		private void LoadString()
		{
			this.checkbox_line.Content = RallazoStrings.UC_CalibX_RefPoint_labelLine;
			this.button_absorption.Content = RallazoStrings.UC_CalibX_RefPoint_buttonAbsorption;
			this.togglebutton_editArea.Content = RallazoStrings.UC_CalibX_RefPoint_buttonEditArea;
		}
		
		//------------------------------------------------------------
		private void NotifySelectionActivated()
		{
			if (this.SelectionActivated != null)
			{
				this.SelectionActivated(this, new LineIdEventArgs(m_LINE_IDENTIFIER.ID, this));
			}
		}
		private void NotifyRangeSelected()
		{
			if (this.RangeSelected != null)
			{
				this.RangeSelected(this, new LineIdEventArgs(m_LINE_IDENTIFIER.ID, this));
			}
		}
        private void NotifyValuesModified()
        {
            if (this.ValueModified != null)
            {
                this.ValueModified(this, new LineValuesEventArgs(m_LINE_IDENTIFIER.ID, this.LINE_IDENTIFIER));
            }
        }
		/// <summary>
		/// Registers the selection in the plot model under the selection's identifier and
		/// subscribes to its events; this must happen before any drag can update the line.
		/// </summary>
		public void Init(RallazoOxySelection p_oxySel, RallazoOxyPlotModel_spectrum p_oxyModel)
		{
			this.label_lineNum.Content = p_oxySel.IDENTIFIER;
			
			// Create the selection in the graph
			OXYSEL = p_oxySel;
			OXYMODEL = p_oxyModel;
			OXYMODEL.AddEditArea(p_oxySel.IDENTIFIER, OXYSEL);
			
			// Init call back
			p_oxySel.ValuesChanged += this.SelectionChanged;
			p_oxySel.SelectionEnded += this.SelectionEnded;
		}

		public void SetSource(double[] p_profil)
		{
			ProfilValue = p_profil;
			this.UpdateUI();
		}

		public void UpdateUI()
		{
			// Skips updates made before the XAML controls exist.
			if (!this.IsInitialized)
			{
				return;
			}

			this.button_absorption.Content = m_LINE_IDENTIFIER.Absorption ? "Absorption" : "Emission";
			this.textbox_pixel.Text = m_LINE_IDENTIFIER.Pixel.ToString();
			this.textbox_waveLenght.Text = m_LINE_IDENTIFIER.WaveLength.ToString("0.0");
			this.checkbox_line.IsChecked = m_LINE_IDENTIFIER.Enabled;
		}

		private void SelectionChanged(object sender, AreaChangedEventArgs args)
		{
			try
			{
				// An empty or inverted area (Left >= Right) is ignored and leaves the previous
				// pixel value.
				if (args.AREA.Left >= args.AREA.Right)
                {
					return;
                }

				// The line type selects the measuring routine. Both write the width and the pixel
				// centre straight into the element's fields.
				if (m_LINE_IDENTIFIER.Absorption)
				{
					RallazoIsisProcessing.line_pos_absorption(ProfilValue, args.AREA.Left, args.AREA.Right, out m_LINE_IDENTIFIER.fwhm, out m_LINE_IDENTIFIER.Pixel);
				}
				else
				{
					RallazoIsisProcessing.line_pos(ProfilValue, args.AREA.Left, args.AREA.Right, out m_LINE_IDENTIFIER.fwhm, out m_LINE_IDENTIFIER.Pixel);
				}
				this.textbox_pixel.Text = this.LINE_IDENTIFIER.Pixel.ToString("0.000");
			}
			catch(Exception e)
			{
				// Measuring errors are logged rather than thrown, so a bad area leaves the
				// previous values in place.
				RallazoLogger.LogError(string.Format(RallazoStrings.UC_DispRefPoint_ProcessingNewCoef_Error, e.Message), LogLevel.Basic, true);
			}
		}

		private void SelectionEnded(object sender, AreaChangedEventArgs args)
		{
			// A wavelength of zero or less counts as unset and opens the input dialog at the mouse
			// position relative to the owner window.
			if (this.LINE_IDENTIFIER.WaveLength <= 0)
			{
				Window_WaveLength window = new Window_WaveLength(this.m_LINE_IDENTIFIER.Pixel, this.m_LINE_IDENTIFIER.Absorption);
				window.Owner = Window.GetWindow(this);
				Point p = Mouse.GetPosition(window.Owner);
				window.Left = window.Owner.Left + p.X;
				window.Top = window.Owner.Top + p.Y;
				if (window.ShowDialog().Value)
				{
					this.textbox_waveLenght.Text = window.textbox_wavelength.Text;
					// Runs the same parse-and-notify path as leaving the text box.
					this.textbox_waveLenght_LostFocus(this, new RoutedEventArgs());
					// The type is set to the opposite of the dialog choice because the click
					// handler below toggles it back. If absorption is checked, the type becomes
					// false and the toggle makes it true again, with the label updated.
					this.LINE_IDENTIFIER.Absorption = ! (bool) window.radiobutton_absorption.IsChecked;
					this.button_absorption_Click(null, null);
				}
			}
			// Listeners are told about the finished range whether or not the dialog was shown.
			this.NotifyRangeSelected();
		}
		#endregion

		#region INTERFACE EVENT
		private void button_absorption_Click(object sender, RoutedEventArgs e)
		{
			this.LINE_IDENTIFIER.Absorption = ! this.LINE_IDENTIFIER.Absorption;
			if (this.LINE_IDENTIFIER.Absorption)
			{
				this.button_absorption.Content = RallazoStrings.UC_CalibX_RefPoint_buttonAbsorption;
			}
			else
			{
				this.button_absorption.Content = RallazoStrings.UC_CalibX_RefPoint_buttonEmission;
			}
		}
		
		private void togglebutton_editArea_Checked(object sender, RoutedEventArgs e)
		{
			this.NotifySelectionActivated();
		}

		/// <summary>
		/// An empty identifier is passed to the plot model when the edit-area toggle is released.
		/// </summary>
		private void togglebutton_editArea_Unchecked(object sender, RoutedEventArgs e)
		{
			this.OXYMODEL.SetEditAreaActivation("");
		}

		private void textbox_waveLenght_LostFocus(object sender, RoutedEventArgs e)
		{
			double l;
			// Text that does not parse is replaced by the current wavelength. Listeners are
			// notified in both cases.
			if (!RallazoConvert.TryParse(this.textbox_waveLenght.Text, out l))
			{
				textbox_waveLenght.Text = this.LINE_IDENTIFIER.WaveLength.ToString();
			}
			else
			{
				this.LINE_IDENTIFIER.WaveLength = l;
			}
            this.NotifyValuesModified();
        }

		private void textbox_pixel_LostFocus(object sender, RoutedEventArgs e)
		{
			double l;
			// Text that does not parse is replaced by the current pixel value.
			if (!RallazoConvert.TryParse(this.textbox_pixel.Text, out l))
			{
				this.textbox_pixel.Text = this.LINE_IDENTIFIER.Pixel.ToString();
			}
			else
			{
				this.LINE_IDENTIFIER.Pixel = l;
			}
            this.NotifyValuesModified();
        }

		private void checkbox_line_Click(object sender, RoutedEventArgs e)
		{
			// The check box enables or disables all of the row's inputs together and mirrors its
			// state into the element's Enabled flag.
			this.textbox_pixel.IsEnabled =
				this.textbox_waveLenght.IsEnabled =
				this.button_absorption.IsEnabled = this.togglebutton_editArea.IsEnabled = (bool) this.checkbox_line.IsChecked;

			this.m_LINE_IDENTIFIER.Enabled = (bool) this.checkbox_line.IsChecked;
            this.NotifyValuesModified();
        }
		#endregion

	}
}
