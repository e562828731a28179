/*
 * WPF control that edits the NB_SIGMA value of a hot-pixel parameter object. SetSource replaces
 * PARAMS_HOT_PIXELS with paramHotPixels.Duplicate() and shows its value. Typing is limited to text
 * that parses as an int, and the box turns coral when its content does not parse. The Set button
 * is enabled only for a parsed value that differs from the stored one. A click stores that value
 * and raises ParamsChanged, but only when it actually changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.Master
{
    /// <summary>
    /// Logique d'interaction pour UC_ParamsHotPixels_default.xaml
    /// </summary>
    public partial class UC_ParamsHotPixels_default : System.Windows.Controls.UserControl
    {
        public event EventHandler ParamsChanged;

        public ProcessStepParams_HotPixels PARAMS_HOT_PIXELS { get; private set; }

        private Brush m_default_background = Brushes.Transparent;

        public UC_ParamsHotPixels_default()
        {
            PARAMS_HOT_PIXELS = new ProcessStepParams_HotPixels();

            InitializeComponent();

            // The box's background after InitializeComponent is kept so valid input can restore it
            // after a coral error highlight.
            m_default_background = textbox_nbSigma.Background;

            LoadStrings();
        }

        private void LoadStrings()
        {
            label_header.Content = RallazoStrings.ParamsHotPixelsHeader;
            label_threshold.Content = RallazoStrings.ParamsHotPixelsThreshold;
            label_nbSigma.Content = RallazoStrings.ParamsHotPixelsNbSigma;
        }

        private void NotifyParamsChanged()
        {
            if (ParamsChanged != null)
                ParamsChanged(this, new EventArgs());
        }

        public void SetSource(ProcessStepParams_HotPixels paramHotPixels)
        {
            PARAMS_HOT_PIXELS = paramHotPixels.Duplicate() as ProcessStepParams_HotPixels;

            // The text is written only when it differs, so the box is not reset to the same
            // content.
            if (textbox_nbSigma.Text != PARAMS_HOT_PIXELS.NB_SIGMA.ToString())
                textbox_nbSigma.Text = PARAMS_HOT_PIXELS.NB_SIGMA.ToString();
        }

        private void textbox_nbSigma_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool l_parse = true;
            int l_val;
            if (!int.TryParse(textbox_nbSigma.Text, out l_val))
            {
                textbox_nbSigma.Background = Brushes.Coral;
                l_parse = false;
            }
            else
                textbox_nbSigma.Background = m_default_background;

            // A value equal to the stored one is not a change, so Set stays disabled.
            if (l_parse && l_val == PARAMS_HOT_PIXELS.NB_SIGMA)
                l_parse = false;

            button_set.IsEnabled = l_parse;
            button_set.Background = l_parse ? Brushes.LightCoral : m_default_background;
        }

        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            bool l_doIt = true;
            int l_val;
            if (!int.TryParse(textbox_nbSigma.Text, out l_val))
            {
                textbox_nbSigma.Background = Brushes.Coral;
                l_doIt = false;
            }

            if (l_doIt)
            {
                l_doIt = false;
                if (PARAMS_HOT_PIXELS.NB_SIGMA != l_val)
                {
                    PARAMS_HOT_PIXELS.NB_SIGMA = l_val;
                    l_doIt = true;
                }
            }

            if (l_doIt)
                NotifyParamsChanged();

            // After a click Set is disabled and its highlight cleared, whether or not the event
            // fired.
            button_set.IsEnabled = false;
            button_set.Background = m_default_background;

        }

        private void textbox_nbSigma_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int l_val;
            // Each typed chunk must parse as an int on its own, so letters are rejected.
            e.Handled = !int.TryParse(e.Text, out l_val);
        }
    }
}
