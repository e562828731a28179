/*
 * Lets the user edit a private copy of normalization settings: an active flag plus low and high
 * bounds. SetSource copies the given parameters and pushes them into the checkbox and text boxes.
 * Toggling the checkbox applies at once and raises ParamsChanged. Typing in a bound box only
 * checks that the text parses and highlights pending edits, enabling the Set button when both
 * bounds parse and at least one differs from the stored value. Pressing Set stores the changed
 * bounds and raises ParamsChanged once. The header label stays hidden until SetHeader is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MilaVio.Observation.Process.Params;
using MilaVio.Common.Tools;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Interface.UserRights;

namespace MilaVio.Observation.Process.Scaling
{
    public partial class UC_ParamsScaleBoundaries : UserControl
    {
        #region EVENT
        public event System.EventHandler ParamsChanged;
        #endregion
        #region MEMBERS
        /// <summary>
        /// Re-normalization parameters
        /// </summary>
        public ProcessStepParams_Normalization PARAMS_BOUNDARIES { get; private set; }
        /// <summary>
        /// LightSalmon acts as a "not yet captured" marker: the first UpdateUI call replaces it
        /// with text_boundLow's current background, and later calls restore that background when
        /// nothing is pending.
        /// </summary>
        private Brush m_brushBackground = Brushes.LightSalmon;
        #endregion
        #region INIT
        public UC_ParamsScaleBoundaries()
        {
            // Created before InitializeComponent, so PARAMS_BOUNDARIES is never null, even before
            // SetSource is called.
            PARAMS_BOUNDARIES = new ProcessStepParams_Normalization();
            this.InitializeComponent();
            label_header.Visibility = Visibility.Hidden;
        }
        #endregion
        #region NOTIFICATION
        private void NotifyParamsChanged()
        {
            // Raised only from the checkbox and Set handlers, and only after a stored value has
            // really changed.
            if (ParamsChanged != null)
            {
                ParamsChanged(this, new EventArgs());
            }
        }
        #endregion
        #region SET
        public void SetSource(ProcessStepParams_Normalization paramNorm)
        {
            // Stores a duplicate, so edits made here do not touch the caller's object.
            // PARAMS_BOUNDARIES is replaced before the text boxes are updated, so TextChanged
            // compares the new text against the new values, and once both boxes are set it leaves
            // Set disabled. Setting IsChecked from code raises no Click, so no ParamsChanged is
            // sent.
            PARAMS_BOUNDARIES = paramNorm.Duplicate() as ProcessStepParams_Normalization;
            // update ui
            if (checkbox_boundsActive.IsChecked.Value != PARAMS_BOUNDARIES.ACTIVE)
            {
                checkbox_boundsActive.IsChecked = paramNorm.ACTIVE;
            }
            if (text_boundLow.Text != PARAMS_BOUNDARIES.BOUND_LOW.ToString())
            {
                text_boundLow.Text = PARAMS_BOUNDARIES.BOUND_LOW.ToString();
            }
            if (text_boundHigh.Text != PARAMS_BOUNDARIES.BOUND_HIGH.ToString())
            {
                text_boundHigh.Text = PARAMS_BOUNDARIES.BOUND_HIGH.ToString();
            }
        }
        public void SetHeader(string text)
        {
            label_header.Content = text;
            label_header.Visibility = Visibility.Visible;
        }
        #endregion
        #region UI
        private void checkbox_boundsActive_Click(object sender, RoutedEventArgs e)
        {
            if (PARAMS_BOUNDARIES.ACTIVE != checkbox_boundsActive.IsChecked.Value)
            {
                PARAMS_BOUNDARIES.ACTIVE = checkbox_boundsActive.IsChecked.Value;
                // notify
                NotifyParamsChanged();
            }
        }
        /// <summary>
        /// A bound that does not parse turns its box Coral, and nothing is stored. After both
        /// parse, boolCanSet is reused to mean "something changed". For example, changing the low
        /// bound from 0 to 5 with the high bound unchanged stores 5 and notifies once.
        /// UpdateUI(false) then restores the boxes' background and disables Set.
        /// </summary>
        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            bool boolCanSet = true;
            // check bounds
            double boundLow;
            if (!RallazoConvert.TryParse(text_boundLow.Text, out boundLow))
            {
                text_boundLow.Background = Brushes.Coral;
                boolCanSet = false;
            }
            double boundHigh;
            if (!RallazoConvert.TryParse(text_boundHigh.Text, out boundHigh))
            {
                text_boundHigh.Background = Brushes.Coral;
                boolCanSet = false;
            }
            // if possible set
            if (boolCanSet)
            {
                boolCanSet = false;
                if (PARAMS_BOUNDARIES.BOUND_LOW != boundLow)
                {
                    PARAMS_BOUNDARIES.BOUND_LOW = boundLow;
                    boolCanSet = true;
                }
                if (PARAMS_BOUNDARIES.BOUND_HIGH != boundHigh)
                {
                    PARAMS_BOUNDARIES.BOUND_HIGH = boundHigh;
                    boolCanSet = true;
                }
            }
            if (boolCanSet)
            {
                NotifyParamsChanged();
            }
            UpdateUI(false);
            this.button_set.IsEnabled = false;
        }
        private void text_bound_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire while InitializeComponent is still building the controls, so
            // the handler does nothing until initialization has finished.
            if (!IsInitialized)
            {
                return;
            }
            bool boolCanSet = true;
            // check bounds
            double boundLow;
            if (!RallazoConvert.TryParse(text_boundLow.Text, out boundLow))
            {
                text_boundLow.Background = Brushes.Coral;
                boolCanSet = false;
            }
            else
            {
                text_boundLow.Background = textbox_default.Background;
            }
            double boundHigh;
            if (!RallazoConvert.TryParse(text_boundHigh.Text, out boundHigh))
            {
                text_boundHigh.Background = Brushes.Coral;
                boolCanSet = false;
            }
            else
            {
                text_boundHigh.Background = textbox_default.Background;
            }
            // if possible set
            if (boolCanSet && boundHigh == PARAMS_BOUNDARIES.BOUND_HIGH && boundLow == PARAMS_BOUNDARIES.BOUND_LOW)
            {
                boolCanSet = false;
            }
            UpdateUI(boolCanSet);
        }
        #endregion
        #region UI VALIDATION
        /// <summary>
        /// LightCoral marks unsaved edits in both boxes. Otherwise the boxes get the background
        /// captured on the first call.
        /// </summary>
        private void UpdateUI(bool modifyied)
        {
            if (m_brushBackground == Brushes.LightSalmon)
            {
                m_brushBackground = text_boundLow.Background;
            }
            button_set.IsEnabled = modifyied;
            text_boundHigh.Background = text_boundLow.Background = modifyied ? Brushes.LightCoral : m_brushBackground;
        }
        #endregion
    }
}
