/*
 * Edits the hot-pixel step's sigma count through a text box and a Set button, raising
 * ParamsChanged only when a new whole number is applied. SetSource stores the result of Duplicate
 * and refreshes the text. The TextChanged handler then re-checks the text, and because it equals
 * NB_SIGMA the Set button is turned off. Typing enables Set, tinted light coral, only when the
 * text parses and differs from NB_SIGMA. Clicking Set writes NB_SIGMA, notifies listeners and
 * disables the button again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.Master
{
    /// <summary>
    /// Logique d'interaction pour UC_ParamsHotPixels.xaml
    /// </summary>
    public partial class UC_ParamsHotPixels : UserControl
    {
        public ProcessStepParams_HotPixels PARAMS_HOT_PIXELS
        {
            get; private set;
        }

        public event EventHandler ParamsChanged;

        /// <summary>
        /// Replaced after InitializeComponent by the text box's own background, which is then used
        /// to restore both the box and the Set button.
        /// </summary>
        Brush m_default_background = Brushes.Transparent;

        public UC_ParamsHotPixels()
        {
            PARAMS_HOT_PIXELS = new ProcessStepParams_HotPixels();

            InitializeComponent();
            m_default_background = textbox_nbSigma.Background;

            LoadStrings();
        }

        private void LoadStrings()
        {
            label_header.Content = RallazoStrings.ParamsHotPixelsHeader + " " + RallazoStrings.ParamsHotPixelsNbSigma;
        }

        void NotifyParamsChanged()
        {
            // Skipped when nothing is subscribed; the sender is this control, so handlers can read
            // PARAMS_HOT_PIXELS from it.
            if (ParamsChanged != null)
                ParamsChanged(this, new EventArgs());
        }

        public void SetSource(ProcessStepParams_HotPixels paramHotPixels)
        {
            // PARAMS_HOT_PIXELS is assigned before the text is touched so that the TextChanged
            // handler compares against the new value; the text is written only when it differs.
            PARAMS_HOT_PIXELS = paramHotPixels.Duplicate() as ProcessStepParams_HotPixels;

            // Update display
            if (textbox_nbSigma.Text != PARAMS_HOT_PIXELS.NB_SIGMA.ToString())
                textbox_nbSigma.Text = PARAMS_HOT_PIXELS.NB_SIGMA.ToString();
        }

        private void textbox_nbSigma_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignores events raised while InitializeComponent builds the control, when button_set
            // and the saved background may not be set yet.
            if (!IsInitialized) return;

            // Is valid value ?
            bool valid = true;
            int nbSigma = 0;

            if (!Int32.TryParse(textbox_nbSigma.Text, out nbSigma))
            {
                textbox_nbSigma.Background = Brushes.Coral;
                valid = false;
            }
            else
                textbox_nbSigma.Background = m_default_background;

            // Is different from current value ?
            if (valid && nbSigma == PARAMS_HOT_PIXELS.NB_SIGMA) valid = false;

            // Update GUI
            button_set.IsEnabled = valid;
            // With NB_SIGMA 3, the text "5" enables Set in light coral, "3" disables it, and "x"
            // disables it and also turns the box coral.
            button_set.Background = valid ? Brushes.LightCoral : m_default_background;
        }

        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            // Is valid value ?
            bool valid = true;
            int nbSigma = 0;

            if (!Int32.TryParse(textbox_nbSigma.Text, out nbSigma))
            {
                textbox_nbSigma.Background = Brushes.Coral;
                valid = false;
            }

            // Update hot pixels params
            if (valid)
            {
                // valid is reused to mean "value changed", so applying the number already stored
                // sends no notification.
                valid = false;
                if (PARAMS_HOT_PIXELS.NB_SIGMA != nbSigma)
                {
                    PARAMS_HOT_PIXELS.NB_SIGMA = nbSigma;
                    valid = true;
                }
            }

            // Notify change if any
            if (valid)
                NotifyParamsChanged();

            // Update GUI
            button_set.IsEnabled = false;
            button_set.Background = m_default_background;
        }

        private void textbox_nbSigma_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int nbSigma;
            // Each typed chunk must parse as an int on its own, so letters, a decimal point and a
            // lone minus sign are refused.
            e.Handled = !int.TryParse(e.Text, out nbSigma);
        }
    }
}
