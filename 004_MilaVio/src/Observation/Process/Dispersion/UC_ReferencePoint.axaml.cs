/*
 * Edits one LineIdentifierElem: its pixel, wavelength, absorption or emission type, and enabled
 * state. Init binds the control to a plot selection and registers an edit area on the plot model.
 * As the selected area changes, the line's pixel and width are computed from the profile given to
 * SetSource. When the selection ends, a dialog may ask for the wavelength, and then RangeSelected
 * is raised. Text and checkbox edits write into the same element and raise ValueModified. Checking
 * the edit toggle raises SelectionActivated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Tools.Isis;
using MilaVio.Img;
using MilaVio.Img.OxyTools;

namespace MilaVio.Observation.Process.Dispersion
{
    public partial class UC_ReferencePoint : UserControl
    {
        public UC_ReferencePoint()
        {
            // Set before InitializeComponent, so a selection arriving before SetSource passes an
            // empty profile rather than null.
            ProfilValue = new double[0];
            InitializeComponent();
            LoadString();
        }

        private void LoadString()
        {
            checkbox_line.Content = MilaVio.Resources.Localization.RallazoStrings.UC_DispersionRefPoint_labelLine;
            button_absorption.Content = MilaVio.Resources.Localization.RallazoStrings.UC_DispersionRefPoint_buttonAbsorption;
            togglebutton_editArea.Content = MilaVio.Resources.Localization.RallazoStrings.UC_DispersionRefPoint_buttonEditArea;
        }

        public LineIdentifierElem LINE_IDENTIFIER
        {
            get { return m_LINE_IDENTIFIER; }
            // Assigning a new element refreshes the boxes. Later edits then modify that same
            // object.
            set { m_LINE_IDENTIFIER = value; UpdateUI(); }
        }
        private LineIdentifierElem m_LINE_IDENTIFIER = new LineIdentifierElem();

        public event LineIdEventHandler SelectionActivated;
        public event LineIdEventHandler RangeSelected;
        public event LineValuesEventHandler ValueModified;

        private void NotifySelectionActivated()
        {
            SelectionActivated?.Invoke(this, new LineIdEventArgs(m_LINE_IDENTIFIER.ID, this));
        }
        private void NotifyRangeSelected()
        {
            RangeSelected?.Invoke(this, new LineIdEventArgs(m_LINE_IDENTIFIER.ID, this));
        }
        private void NotifyValuesModified()
        {
            // Sends the element itself, not a copy, so handlers see all later edits too.
            ValueModified?.Invoke(this, new LineValuesEventArgs(m_LINE_IDENTIFIER.ID, LINE_IDENTIFIER));
        }

        private RallazoOxySelection OXYSEL { get; set; }
        private RallazoOxyPlotModel_spectrum OXYMODEL { get; set; }
        public void Init(RallazoOxySelection p_oxySel, RallazoOxyPlotModel_spectrum p_oxyModel)
        {
            label_lineNum.Content = p_oxySel.IDENTIFIER;
            OXYSEL = p_oxySel;
            OXYMODEL = p_oxyModel;
            // The edit area is keyed by the selection's IDENTIFIER, which is also shown as the
            // line number. Handlers are attached on each call.
            OXYMODEL.AddEditArea(p_oxySel.IDENTIFIER, OXYSEL);
            p_oxySel.ValuesChanged += SelectionChanged;
            p_oxySel.SelectionEnded += SelectionEnded;
        }

        private double[] ProfilValue { get; set; }
        public void SetSource(double[] p_profil)
        {
            ProfilValue = p_profil;
            UpdateUI();
        }
        public void UpdateUI()
        {
            if (this.IsInitialized)
            {
                // This writes fixed English labels and shows the wavelength to one decimal, so
                // 0.6563 appears as "0.7".
                button_absorption.Content = LINE_IDENTIFIER.Absorption ? "Absorption" : "Emission";
                textbox_pixel.Text = m_LINE_IDENTIFIER.Pixel.ToString();
                textbox_waveLenght.Text = m_LINE_IDENTIFIER.WaveLength_µm.ToString("0.0");
            }
        }
        private void SelectionChanged(object sender, AreaChangedEventArgs args)
        {
            try
            {
                // An empty or reversed area is ignored.
                if (args.AREA.Left >= args.AREA.Right)
                    return;
                if (m_LINE_IDENTIFIER.Absorption)
                {
                    // The chosen routine depends on the line type. Its results go straight into
                    // the element's fwhm and Pixel, with no event raised until the selection ends.
                    RallazoIsisProcessing.line_pos_absorption(ProfilValue, args.AREA.Left, args.AREA.Right, out m_LINE_IDENTIFIER.fwhm, out m_LINE_IDENTIFIER.Pixel);
                }
                else
                {
                    RallazoIsisProcessing.line_pos(ProfilValue, args.AREA.Left, args.AREA.Right, out m_LINE_IDENTIFIER.fwhm, out m_LINE_IDENTIFIER.Pixel);
                }
                textbox_pixel.Text = LINE_IDENTIFIER.Pixel.ToString("0.000");
            }
            catch (Exception err)
            {
                // Processing errors are logged rather than thrown, and they leave the pixel text
                // as it was.
                RallazoLogger.LogError(string.Format(MilaVio.Resources.Localization.RallazoStrings.UC_DispRefPoint_ProcessingNewCoef_Error, err.Message), LogLevel.Basic, true);
            }
        }

        private void SelectionEnded(object sender, AreaChangedEventArgs args)
        {
            // The dialog is only shown while no positive wavelength is set. It is pre-filled with
            // the pixel just computed.
            if (LINE_IDENTIFIER.WaveLength_µm <= 0)
            {
                Window_WaveLength dial = new Window_WaveLength(m_LINE_IDENTIFIER.Pixel, m_LINE_IDENTIFIER.Absorption);

                dial.Owner = Window.GetWindow(this);
                Point p = Mouse.GetPosition(dial.Owner);
                // Places the dialog at the mouse position within the owner window.
                dial.Left = dial.Owner.Left + p.X;
                dial.Top = dial.Owner.Top + p.Y;

                if (dial.ShowDialog().Value)
                {
                    textbox_waveLenght.Text = dial.textbox_wavelength.Text;
                    // Reuses the focus-loss handler so the typed wavelength is parsed, stored and
                    // reported like a manual edit.
                    textbox_waveLenght_LostFocus(this, new RoutedEventArgs());

                    // Set to the opposite of the radio choice because the click handler then flips
                    // it back and refreshes the label. For example, with absorption checked,
                    // Absorption becomes false, then the click sets it to true.
                    LINE_IDENTIFIER.Absorption = !(dial.radiobutton_absorption.IsChecked.Value);
                    button_absorption_Click(null, null);
                }
            }
            NotifyRangeSelected();
        }

        private void button_absorption_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips the type and shows the matching localized label. It raises no
            // ValueModified.
            m_LINE_IDENTIFIER.Absorption = !m_LINE_IDENTIFIER.Absorption;
            if (m_LINE_IDENTIFIER.Absorption)
            {
                button_absorption.Content = MilaVio.Resources.Localization.RallazoStrings.UC_DispersionRefPoint_buttonAbsorption;
            }
            else
            {
                button_absorption.Content = MilaVio.Resources.Localization.RallazoStrings.UC_DispersionRefPoint_buttonEmission;
            }
        }

        private void togglebutton_editArea_Checked(object sender, RoutedEventArgs e)
        {
            NotifySelectionActivated();
        }

        private void togglebutton_editArea_Unchecked(object sender, RoutedEventArgs e)
        {
            // Uses OXYMODEL, so Init must have run first.
            OXYMODEL.SetEditAreaActivation("");
        }

        private void textbox_waveLenght_LostFocus(object sender, RoutedEventArgs e)
        {
            // Unparsable text is replaced by the stored value. ValueModified is raised in either
            // case.
            if (!RallazoConvert.TryParse(textbox_waveLenght.Text, out double newValue))
            {
                textbox_waveLenght.Text = m_LINE_IDENTIFIER.WaveLength_µm.ToString();
            }
            else
            {
                m_LINE_IDENTIFIER.WaveLength_µm = newValue;
            }
            NotifyValuesModified();
        }
        private void textbox_pixel_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!RallazoConvert.TryParse(textbox_pixel.Text, out double newValue))
            {
                textbox_pixel.Text = m_LINE_IDENTIFIER.Pixel.ToString();
            }
            else
            {
                m_LINE_IDENTIFIER.Pixel = newValue;
            }
            NotifyValuesModified();
        }

        private void checkbox_line_Click(object sender, RoutedEventArgs e)
        {
            // Enables or disables all editors of the line together. Enabled also feeds
            // LineIdentifierElem.IsValid.
            textbox_pixel.IsEnabled = textbox_waveLenght.IsEnabled = button_absorption.IsEnabled = togglebutton_editArea.IsEnabled = checkbox_line.IsChecked.Value;
            m_LINE_IDENTIFIER.Enabled = checkbox_line.IsChecked.Value;
            NotifyValuesModified();
        }
    }

    /// <summary>
    /// Carries the line ID and the control that raised the event, so a handler can act on that
    /// control.
    /// </summary>
    public class LineIdEventArgs : EventArgs
    {
        public int ID { get; set; }
        public UC_ReferencePoint UC { get; set; }
        public LineIdEventArgs(int p_id, UC_ReferencePoint p_uc)
        {
            ID = p_id;
            UC = p_uc;
        }
    }
    /// <summary>
    /// VALUE is the control's live element, so changing it in a handler changes the line.
    /// </summary>
    public class LineValuesEventArgs : EventArgs
    {
        public int ID { get; set; }
        public LineIdentifierElem VALUE { get; set; }

        public LineValuesEventArgs(int p_id, LineIdentifierElem p_values)
        {
            ID = p_id;
            VALUE = p_values;
        }
    }
}
