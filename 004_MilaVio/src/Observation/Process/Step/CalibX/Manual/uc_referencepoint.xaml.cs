/*
 * Edits one reference line used for manual X calibration: its pixel position, wavelength,
 * absorption or emission type, and whether it is enabled. Init connects the control to a plot
 * selection and registers an edit area under the selection's identifier. SetSource supplies the
 * profile values used to measure the line. Dragging a range on the plot measures the line's pixel
 * and FWHM inside that range. When the drag ends, the user may be asked for a wavelength, and then
 * RangeSelected is raised. Text edits and the enable checkbox write back into the shared
 * LineIdentifierElem and raise ValueModified, so listeners can rebuild the calibration.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MilaVio.Common.Log;
using MilaVio.Img.OxyTools;
using MilaVio.Common.Tools;
using MilaVio.Common.Tools.Isis;
using MilaVio.Img;
using MilaVio.Resources.Localization;
using OxyPlot.Series;

namespace MilaVio.Observation.Process.Step.CalibX.Manual
{
	/// <summary>
	/// Logique d'interaction pour UC_ReferencePoint.xaml
	/// </summary>
	public partial class UC_ReferencePoint : System.Windows.Controls.UserControl
	{
        #region attributes

        /// <summary>
        /// Holds the line data that this control edits in place. Measurements from the plot write
        /// straight into its fields.
        /// </summary>
        private LineIdentifierElem m_LINE_IDENTIFIER = new LineIdentifierElem();
        public LineIdentifierElem LINE_IDENTIFIER
        {
            get { return m_LINE_IDENTIFIER; }
            // Replacing the line data refreshes the displayed fields, but it raises no event.
            set
            { 
                m_LINE_IDENTIFIER = value;
                UpdateUI(); 
            }
        }

        public RallazoOxySelection              OXYSEL          { get; set; }
	    private RallazoOxyPlotModel_spectrum    OXYMODEL        { get; set; }
        /// <summary>
        /// Empty until SetSource is called. The line measurement reads this array.
        /// </summary>
        private double[]                    ProfilValue     { get; set; }
        #endregion

        #region event methods

        public event LineIdEventHandler SelectionActivated;
        public event LineIdEventHandler RangeSelected;
        public event LineValuesEventHandler ValueModified;

        #endregion
		
		#region constructors

		public UC_ReferencePoint()
		{
            // The profile starts as an empty array rather than null, so a selection made before
            // SetSource still passes a real array to the measurement.
            ProfilValue = new double[0];
			this.InitializeComponent();
            LoadString();
        }

        #endregion

        #region private methods

        private void LoadString()
        {
            this.checkbox_line.Content = RallazoStrings.UC_CalibX_RefPoint_labelLine;
            this.button_absorption.Content = RallazoStrings.UC_CalibX_RefPoint_buttonAbsorption;
            this.togglebutton_editArea.Content = RallazoStrings.UC_CalibX_RefPoint_buttonEditArea;
        }

        private void NotifySelectionActivated()
        {
            if(SelectionActivated != null)
                SelectionActivated(this, new LineIdEventArgs(this.m_LINE_IDENTIFIER.ID, this));
        }

        private void NotifyRangeSelected()
        {
            if(RangeSelected != null)
                RangeSelected(this, new LineIdEventArgs(this.m_LINE_IDENTIFIER.ID, this));
        }

        private void NotifyValuesModified()
        {
            if(ValueModified != null)
                ValueModified(this, new LineValuesEventArgs(this.m_LINE_IDENTIFIER.ID, LINE_IDENTIFIER));
        }

        #endregion

        #region public methods

        public void Init(RallazoOxySelection p_oxySel, RallazoOxyPlotModel_spectrum p_oxyModel)
        {
            // The label and the plot's edit area both use the selection's IDENTIFIER, which ties
            // this row to its area on the plot.
            this.label_lineNum.Content = p_oxySel.IDENTIFIER;
            OXYSEL = p_oxySel;

            OXYMODEL = p_oxyModel;
            OXYMODEL.AddEditArea(p_oxySel.IDENTIFIER, OXYSEL);

            // From here on, each change to the selection remeasures the line, and the end of each
            // drag triggers SelectionEnded.
            p_oxySel.ValuesChanged += SelectionChanged;
            p_oxySel.SelectionEnded += SelectionEnded;
        }

        public void SetSource(double[] p_profil)
        {
            ProfilValue = p_profil;
            UpdateUI();
        }

        public void UpdateUI()
        {
            // Skipped before the XAML has loaded, so setting LINE_IDENTIFIER or the source early
            // does not touch controls that don't exist yet.
            if (this.IsInitialized)
            {
                this.button_absorption.Content          = (m_LINE_IDENTIFIER.Absorption ? "Absorption" : "Emission");
                this.textbox_pixel.Text                 = m_LINE_IDENTIFIER.Pixel.ToString();
                this.textbox_waveLenght.Text            = m_LINE_IDENTIFIER.WaveLength.ToString("0.0");
                this.checkbox_line.IsChecked            = m_LINE_IDENTIFIER.Enabled;
            }
        }

        #endregion
        #region event methods
        private void SelectionChanged(object sender, AreaChangedEventArgs args)
        {
            try
            {
                // Empty or reversed ranges are ignored, so the measurement only runs when Left is
                // less than Right.
                if(args.AREA.Left >= args.AREA.Right)
                    return;

                // The line type chooses the measurement routine. The absorption routine is used
                // for dips and line_pos for peaks, and both write FWHM and Pixel into the line
                // data.
                if (m_LINE_IDENTIFIER.Absorption)
                {
                    RallazoIsisProcessing.line_pos_absorption(ProfilValue, args.AREA.Left, args.AREA.Right, out m_LINE_IDENTIFIER.fwhm, out m_LINE_IDENTIFIER.Pixel);
                }
                else
                {
                    RallazoIsisProcessing.line_pos(ProfilValue, args.AREA.Left, args.AREA.Right, out m_LINE_IDENTIFIER.fwhm, out m_LINE_IDENTIFIER.Pixel);
                }

                // Only the pixel box is refreshed, shown to three decimals; no ValueModified is
                // raised for this measurement.
                textbox_pixel.Text = LINE_IDENTIFIER.Pixel.ToString("0.000");
            }
            catch (Exception exc)
            {
                // Measurement errors are logged and shown instead of being thrown, and the line
                // keeps whatever values were written before the failure.
                RallazoLogger.LogError(String.Format(RallazoStrings.UC_DispRefPoint_ProcessingNewCoef_Error, exc.Message), LogLevel.Basic, true);
            }
        }
        private void SelectionEnded(object sender, AreaChangedEventArgs args)
        {
            // The wavelength prompt appears only while the line has no positive wavelength, so
            // lines that already have one just report the new range.
            if (LINE_IDENTIFIER.WaveLength <= 0)
            {
                Window_WaveLength win_wavelen = new Window_WaveLength(m_LINE_IDENTIFIER.Pixel, m_LINE_IDENTIFIER.Absorption);
                win_wavelen.Owner = Window.GetWindow(this);
                System.Windows.Point winloca = Mouse.GetPosition(win_wavelen.Owner);
                // The dialog opens at the mouse but is clamped 250 wide / 150 high inside the
                // owner. For example, with an owner Left of 100, a Width of 800 and mouse X at
                // 750, Left becomes min(850, 650) = 650.
                win_wavelen.Left = Math.Min(win_wavelen.Owner.Left + winloca.X, win_wavelen.Owner.Left + win_wavelen.Owner.Width - 250d);
                win_wavelen.Top = Math.Min(win_wavelen.Owner.Top + winloca.Y, win_wavelen.Owner.Top + win_wavelen.Owner.Height - 150d);
                if (win_wavelen.ShowDialog() == true)
                {
                    textbox_waveLenght.Text = win_wavelen.textbox_wavelength.Text;
                    // Calling the lost-focus handler parses the entered text, stores it and raises
                    // ValueModified, just as typing in the box would.
                    textbox_waveLenght_LostFocus(this, new RoutedEventArgs());
                    // Absorption is first set to the opposite of the radio button, and the toggle
                    // below flips it back. The line therefore ends up matching the dialog's
                    // choice, and the button label is refreshed at the same time.
                    LINE_IDENTIFIER.Absorption = !(bool)win_wavelen.radiobutton_absorption.IsChecked;
                    button_absorption_Click(null, null);
                }
            }
            // Raised after every drag end, whether or not the dialog was shown or accepted.
            NotifyRangeSelected();
        }

        private void button_absorption_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips the stored type and relabels the button. Absorption then selects
            // the absorption routine in the next measurement.
            m_LINE_IDENTIFIER.Absorption = !m_LINE_IDENTIFIER.Absorption;
            if (m_LINE_IDENTIFIER.Absorption)
                button_absorption.Content = RallazoStrings.UC_CalibX_RefPoint_buttonAbsorption;
            else
                button_absorption.Content = RallazoStrings.UC_CalibX_RefPoint_buttonEmission;
        }

        private void togglebutton_editArea_Checked(object sender, RoutedEventArgs e)
        {
            // Activation is handed to listeners, which get this line's ID.
            NotifySelectionActivated();
        }

        private void togglebutton_editArea_Unchecked(object sender, RoutedEventArgs e)
        {
            OXYMODEL.SetEditAreaActivation("");
        }
        
        private void textbox_waveLenght_LostFocus(object sender, RoutedEventArgs e)
        {
            double dWavelen;
            // Unparsable text is replaced by the stored wavelength. ValueModified is still raised,
            // carrying the unchanged value.
            if (!RallazoConvert.TryParse(textbox_waveLenght.Text, out dWavelen))
            {
                textbox_waveLenght.Text = LINE_IDENTIFIER.WaveLength.ToString();
            }
            else
            {
                LINE_IDENTIFIER.WaveLength = dWavelen;
            }
            NotifyValuesModified();
        }

        private void textbox_pixel_LostFocus(object sender, RoutedEventArgs e)
        {
            double dPixel;
            // Works the same way as the wavelength box: bad input is reverted, and the event is
            // raised either way.
            if (!RallazoConvert.TryParse(textbox_pixel.Text, out dPixel))
            {
                textbox_pixel.Text = LINE_IDENTIFIER.Pixel.ToString();
            }
            else
            {
                LINE_IDENTIFIER.Pixel = dPixel;
            }
            NotifyValuesModified();
        }

        private void checkbox_line_Click(object sender, RoutedEventArgs e)
        {
            // A single checkbox enables or disables all the editing controls for this line,
            // together with the line's Enabled flag.
            this.textbox_pixel.IsEnabled = this.textbox_waveLenght.IsEnabled = this.button_absorption.IsEnabled = this.togglebutton_editArea.IsEnabled = this.checkbox_line.IsChecked.Value;
            m_LINE_IDENTIFIER.Enabled    = this.checkbox_line.IsChecked.Value;
            NotifyValuesModified();
        }
        
        private void textbox_pixel_GotFocus(object sender, RoutedEventArgs e)
        {
            // When this control sits directly inside a list item, focusing the pixel box selects
            // that row. In any other parent it does nothing.
            ListBoxItem parentLbItem = Parent as ListBoxItem;
            if (parentLbItem == null)
                return;
            parentLbItem.IsSelected = true;
        }

        #endregion
    }
}
