/*
 * A WPF control that edits the sigma count used for hot pixel removal, working on a private copy
 * of the parameters. SetSource loads a copy and shows its value. Typing marks unparsable text and
 * enables the set button only for a valid number that differs from the stored one. Clicking the
 * button stores the number and raises ParamsChanged only when the value actually changed, so
 * listeners then read the new value from PARAMS_HOT_PIXELS.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Control to set parameters used for hot pixels removal
    /// </summary>
    public partial class UC_ParamsHotPixels : UserControl
    {
        /// <summary>
        /// SetSource replaces this with a duplicate, so edits made here never change the caller's
        /// object; listeners must read the result from this property.
        /// </summary>
        public ProcessStepParams_HotPixels PARAMS_HOT_PIXELS { get; private set; }

        private System.Windows.Media.Brush m_default_background = System.Windows.Media.Brushes.Transparent;

        public event EventHandler ParamsChanged;

        #region Initialization

        public UC_ParamsHotPixels()
            : base()
        {
            this.PARAMS_HOT_PIXELS = new ProcessStepParams_HotPixels();

            this.InitializeComponent();

            // Captured after InitializeComponent, because the text box exists only from then on;
            // it restores the normal color once the text parses again.
            this.m_default_background = this.textbox_nbSigma.Background;

            LoadStrings();
        }

        /// <summary>Load GUI strings </summary>
        private void LoadStrings()
        {
            this.label_header.Content = RallazoStrings.ParamsHotPixelsHeader;
            this.label_threshold.Content = RallazoStrings.ParamsHotPixelsThreshold;
            this.label_nbSigma.Content = RallazoStrings.ParamsHotPixelsNbSigma;
        }
        #endregion

        /// <summary>Invoke parameters changed event </summary>
        private void NotifyParamsChanged()
        {
            // With no handlers attached, nothing is raised.
            if (this.ParamsChanged != null)
                this.ParamsChanged(this, new EventArgs());
        }

        /// <summary>Update parameters </summary>
        /// <param name="paramHotPixels"></param>
        public void SetSource(ProcessStepParams_HotPixels paramHotPixels)
        {
            // If the text is then changed, TextChanged compares it against the new stored value,
            // so the button ends up disabled, e.g. a stored NB_SIGMA of 5 shown as "5".
            this.PARAMS_HOT_PIXELS = (paramHotPixels.Duplicate()) as ProcessStepParams_HotPixels;

            if (this.textbox_nbSigma.Text != this.PARAMS_HOT_PIXELS.NB_SIGMA.ToString())
                this.textbox_nbSigma.Text = this.PARAMS_HOT_PIXELS.NB_SIGMA.ToString();
        }

        private void textbox_nbSigma_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool enable_button = true;

            int nb_sigma = 0;
            // With a stored value of 5: "7" enables the button, "5" disables it, and "" or "abc"
            // turns the box coral and disables it.
            if (!int.TryParse(this.textbox_nbSigma.Text, out nb_sigma))
            {
                this.textbox_nbSigma.Background = Brushes.Coral;
                enable_button = false;
            }
            else
                this.textbox_nbSigma.Background = this.m_default_background;

            if (enable_button && (nb_sigma == this.PARAMS_HOT_PIXELS.NB_SIGMA))
                enable_button = false;

            this.button_set.IsEnabled = enable_button;
        }

        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            bool notify = true;

            int nb_sigma = 0;
            // Parsed again on the click; unparsable text marks the box and raises nothing.
            if (!int.TryParse(this.textbox_nbSigma.Text, out nb_sigma))
            {
                this.textbox_nbSigma.Background = Brushes.Coral;
                notify = false;
            }

            if (notify)
            {
                notify = false;
                // The event is raised only when the stored value actually changes.
                if (this.PARAMS_HOT_PIXELS.NB_SIGMA != nb_sigma)
                {
                    this.PARAMS_HOT_PIXELS.NB_SIGMA = nb_sigma;
                    notify = true;
                }
            }

            if (notify)
                this.NotifyParamsChanged();

            // The button is disabled after every click, valid or not, until the next text change
            // re-evaluates it.
            this.button_set.IsEnabled = false;
        }

        private void textbox_nbSigma_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int integer_value = 0;
            // Rejects each typed chunk that does not parse as an int, so digits pass while
            // letters, "." or a lone "-" are blocked.
            e.Handled = !(int.TryParse(e.Text, out integer_value));
        }
    }
}
