/*
 * WPF user control for editing crop bounds: a checkbox turns the crop step on or off, and two text
 * boxes hold the low and high bounds. SetSource loads a duplicate of the given parameters into
 * PARAMS_BOUNDARIES, so edits never touch the caller's object. Typing only validates and recolours
 * the boxes, enabling the set button when the parsed values differ from the stored ones. Clicking
 * the button writes the bounds and raises ParamsChanged only if something changed, so listeners
 * should read PARAMS_BOUNDARIES when the event fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Crop
{
    /// <summary>
    /// Interaction logic for UC_ParamsDomainBoundaries.xaml
    /// </summary>
    public partial class UC_ParamsDomainBoundaries : UserControl
    {
        #region _properties

        /// <summary>
        /// SetSource replaces this object, so subscribers should re-read the property rather than
        /// keep a reference.
        /// </summary>
        public ProcessStepParams_Crop PARAMS_BOUNDARIES { get; private set; }

        #endregion

        #region _events

        public event EventHandler ParamsChanged;

        private void NotifyParamsChanged()
        {
            if (ParamsChanged != null)
                ParamsChanged(this, new EventArgs());
        }

        #endregion

        #region _data

        /// <summary>
        /// Acts as an unset marker: while it is still LightSalmon, UpdateUI replaces it with the
        /// low box's current background, which then serves as the normal colour.
        /// </summary>
        Brush m_brushBackground = Brushes.LightSalmon;

        #endregion

        #region _init

        public UC_ParamsDomainBoundaries()
        {
            PARAMS_BOUNDARIES = new ProcessStepParams_Crop();

            InitializeComponent();

            // The header stays hidden until SetHeader supplies text.
            label_header.Visibility = System.Windows.Visibility.Collapsed;
        }

        #endregion

        public void SetSource(ProcessStepParams_Crop paramCrop)
        {
            // The as cast yields null if Duplicate returns another type; otherwise the control
            // edits its own copy.
            PARAMS_BOUNDARIES = paramCrop.Duplicate() as ProcessStepParams_Crop;

            if (this.checkbox_boundsActive.IsChecked.Value != PARAMS_BOUNDARIES.ACTIVE)
                this.checkbox_boundsActive.IsChecked = paramCrop.ACTIVE;
            if (text_boundLow.Text != PARAMS_BOUNDARIES.BOUND_LOW.ToString())
                text_boundLow.Text = PARAMS_BOUNDARIES.BOUND_LOW.ToString();
            if (text_boundHigh.Text != PARAMS_BOUNDARIES.BOUND_HIGH.ToString())
                text_boundHigh.Text = PARAMS_BOUNDARIES.BOUND_HIGH.ToString();
        }

        public void SetHeader(string text)
        {
            this.label_header.Content = text;
            this.label_header.Visibility = System.Windows.Visibility.Visible;
        }

        //user clicked on the active crop button
        private void checkbox_boundsActive_Click(object sender, RoutedEventArgs e)
        {
            // ParamsChanged is raised only on a real change of state.
            if (PARAMS_BOUNDARIES.ACTIVE != checkbox_boundsActive.IsChecked.Value)
            {
                PARAMS_BOUNDARIES.ACTIVE = checkbox_boundsActive.IsChecked.Value;
                NotifyParamsChanged();
            }
        }

        //user clicked on the update process params button
        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            // bApply first means both boxes parsed, then is reused to mean at least one bound
            // changed.
            bool bApply = true;

            //read the low bound value
            double fLowBound;
            if (!RallazoConvert.TryParse(text_boundLow.Text, out fLowBound))
            {
                text_boundLow.Background = Brushes.Coral;
                bApply = false;
            }

            //read the high bound value
            double fHighBound;
            if (!RallazoConvert.TryParse(text_boundHigh.Text, out fHighBound))
            {
                text_boundHigh.Background = Brushes.Coral;
                bApply = false;
            }

            //update the process params value
            if (bApply)
            {
                bApply = false;
                // Example: stored bounds 10 and 200 with boxes 10 and 250 write only BOUND_HIGH,
                // and the event fires once.
                if (PARAMS_BOUNDARIES.BOUND_LOW != fLowBound)
                {
                    PARAMS_BOUNDARIES.BOUND_LOW = fLowBound;
                    bApply = true;
                }

                if (PARAMS_BOUNDARIES.BOUND_HIGH != fHighBound)
                {
                    PARAMS_BOUNDARIES.BOUND_HIGH = fHighBound;
                    bApply = true;
                }
            }

            if (bApply)
                NotifyParamsChanged();

            // After a click the set button is disabled and both boxes take the normal background.
            UpdateUI(false);
        }

        //user modifyied the textbox values for low and high bounds
        private void text_bound_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire while InitializeComponent is still building the controls,
            // before the other box and textbox_default exist.
            if (!IsInitialized)
                return;

            bool bValuesValid = true;

            //read the low bound value
            double fLowBound;
            if (!RallazoConvert.TryParse(text_boundLow.Text, out fLowBound))
            {
                text_boundLow.Background = Brushes.Coral;
                bValuesValid = false;
            }
            else
                text_boundLow.Background = textbox_default.Background;

            //read the high bound value
            double fHighBound;
            if (!RallazoConvert.TryParse(text_boundHigh.Text, out fHighBound))
            {
                text_boundHigh.Background = Brushes.Coral;
                bValuesValid = false;
            }
            else
                text_boundHigh.Background = textbox_default.Background;

            //check if update is needed
            if (bValuesValid && fHighBound == PARAMS_BOUNDARIES.BOUND_HIGH && fLowBound == PARAMS_BOUNDARIES.BOUND_LOW)
                bValuesValid = false;

            UpdateUI(bValuesValid);
        }

        //update the button depending on the editing of values
        private void UpdateUI(bool modifyied)
        {
            // Brushes compare by reference, and Brushes.LightSalmon returns a shared cached
            // instance, so this holds until the first capture.
            if (m_brushBackground == Brushes.LightSalmon)
                m_brushBackground = text_boundLow.Background;

            button_set.IsEnabled = modifyied;
            // Both boxes share one colour: LightCoral flags pending edits; otherwise they take the
            // captured normal background.
            text_boundHigh.Background = text_boundLow.Background = modifyied ? Brushes.LightCoral : m_brushBackground;
        }
    }
}
