/*
 * Edits a copy of crop parameters: an active flag plus low and high bounds. SetSource loads a copy
 * into PARAMS_BOUNDARIES and the controls, and typing or toggling only highlights invalid input
 * and enables the Set button. Set parses both bounds, commits any change together with the
 * checkbox state, and raises ParamsChanged only when something really changed. Callers read the
 * new values from PARAMS_BOUNDARIES after the event.
 */
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Process.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MilaVio.Resources.Localization;
using MilaVio.Config;
using MilaVio.Observation.Process.Params;

namespace MilaVio.Observation.Process.Step.Crop
{
    /// <summary>
    /// Logique d'interaction pour UC_ParamsDomain.xaml
    /// </summary>
    public partial class UC_ParamsDomain : UserControl
    {
        /// <summary>
        /// Owned by this control; SetSource stores a duplicate, so edits here do not reach the
        /// caller's object.
        /// </summary>
        public ProcessStepParams_Crop PARAMS_BOUNDARIES { get; private set; } = new ProcessStepParams_Crop();

        public event EventHandler ParamsChanged;

        /// <summary>
        /// Write-only layout switch that puts the Set button in grid column 1 with no left margin,
        /// or in column 4 with a 5-unit margin.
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
        /// LightSalmon acts as a marker for "not yet captured"; the first Refresh replaces it with
        /// the low-bound text box background, which is later used for the Set button when nothing
        /// is pending.
        /// </summary>
        private Brush m_brushBackground = Brushes.LightSalmon;

        public UC_ParamsDomain()
        {
            InitializeComponent();

            this.label_header.Visibility = Visibility.Collapsed;

            LoadStrings();
        }

        void LoadStrings()
        {
            this.label_low.Content = RallazoStrings.CalibrationLambdaMin;
            this.label_high.Content = RallazoStrings.CalibrationLambdaMax;
        }

        private void NotifyParamsChanged()
        {
            if (ParamsChanged != null)
            {
                ParamsChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// A null argument resets to default parameters. PARAMS_BOUNDARIES is assigned before the
        /// texts change, so the TextChanged handlers compare against the new values. Texts are set
        /// only when they differ, which avoids needless TextChanged events.
        /// </summary>
        public void SetSource(ProcessStepParams_Crop paramCrop)
        {
            if (paramCrop == null)
            {
                PARAMS_BOUNDARIES = new ProcessStepParams_Crop();
            }
            else
            {
                PARAMS_BOUNDARIES = (ProcessStepParams_Crop)paramCrop.Duplicate();
            }

            if (this.checkbox_boundsActive.IsChecked.Value != PARAMS_BOUNDARIES.ACTIVE)
            {
                this.checkbox_boundsActive.IsChecked = PARAMS_BOUNDARIES.ACTIVE;
            }
            if (this.text_boundLow.Text != PARAMS_BOUNDARIES.BOUND_LOW.ToString())
            {
                this.text_boundLow.Text = PARAMS_BOUNDARIES.BOUND_LOW.ToString();
            }
            if (this.text_boundHigh.Text != PARAMS_BOUNDARIES.BOUND_HIGH.ToString())
            {
                this.text_boundHigh.Text = PARAMS_BOUNDARIES.BOUND_HIGH.ToString();
            }
        }

        /// <summary>
        /// The header is collapsed by the constructor and becomes visible only through this method.
        /// </summary>
        public void SetHeader(string text)
        {
            this.label_header.Content = text;
            this.label_header.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The click does not change ACTIVE; it only enables Set when the box differs from the
        /// stored flag, and Set commits it.
        /// </summary>
        private void checkbox_boundsActive_Click(object sender, RoutedEventArgs e)
        {
            if (PARAMS_BOUNDARIES.ACTIVE != checkbox_boundsActive.IsChecked.Value)
            {
                Refresh(true);
            }
        }

        /// <summary>
        /// ok first records whether both bounds parse, then whether any value changed. When either
        /// text is invalid, nothing is committed and no event is raised. Refresh(false) always
        /// disables Set afterwards.
        /// </summary>
        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            bool ok = true;

            if (!RallazoConvert.TryParse(this.text_boundLow.Text, out double bl))
            {
                this.text_boundLow.Background = Brushes.Coral;
                ok = false;
            }
            if (!RallazoConvert.TryParse(this.text_boundHigh.Text, out double bh))
            {
                this.text_boundHigh.Background = Brushes.Coral;
                ok = false;
            }
            if (ok)
            {
                ok = false;
                if (this.PARAMS_BOUNDARIES.BOUND_LOW != bl)
                {
                    this.PARAMS_BOUNDARIES.BOUND_LOW = bl;
                    ok = true;
                }
                if (this.PARAMS_BOUNDARIES.BOUND_HIGH != bh)
                {
                    this.PARAMS_BOUNDARIES.BOUND_HIGH = bh;
                    ok = true;
                }
                if (this.checkbox_boundsActive.IsChecked.Value != this.PARAMS_BOUNDARIES.ACTIVE)
                {
                    this.PARAMS_BOUNDARIES.ACTIVE = this.checkbox_boundsActive.IsChecked.Value;
                    ok = true;
                }
            }

            if (ok)
            {
                NotifyParamsChanged();
            }

            Refresh(false);
        }

        /// <summary>
        /// The guard skips events raised while the XAML is still loading. Valid text gets back the
        /// default text box background. Set is enabled only when both parse and one bound differs,
        /// e.g. stored 400/700 with "450" typed; the checkbox is not considered here.
        /// </summary>
        private void text_bound_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!this.IsInitialized)
            {
                return;
            }

            bool modified = true;
            if (!RallazoConvert.TryParse(this.text_boundLow.Text, out double bl))
            {
                this.text_boundLow.Background = Brushes.Coral;
                modified = false;
            }
            else
            {
                this.text_boundLow.Background = this.textbox_default.Background;
            }
            if (!RallazoConvert.TryParse(this.text_boundHigh.Text, out double bh))
            {
                this.text_boundHigh.Background = Brushes.Coral;
                modified = false;
            }
            else
            {
                this.text_boundHigh.Background = this.textbox_default.Background;
            }
            if (modified && (bh == this.PARAMS_BOUNDARIES.BOUND_HIGH && bl == this.PARAMS_BOUNDARIES.BOUND_LOW))
            {
                modified = false;
            }
            Refresh(modified);
        }

        /// <summary>
        /// Re-applies the current enabled state, which also captures the default background on
        /// first use.
        /// </summary>
        public void Refresh()
        {
            Refresh(this.button_set.IsEnabled);
        }

        private void Refresh(bool modified)
        {
            if (this.m_brushBackground == Brushes.LightSalmon)
            {
                this.m_brushBackground = this.text_boundLow.Background;
            }
            this.button_set.IsEnabled = modified;
            this.button_set.Background = modified ? Brushes.LightCoral : this.m_brushBackground;
        }
    }
}
