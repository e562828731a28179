/*
 * Code-behind for a WPF control that lets the user pick a low and a high threshold with two
 * sliders, bounded by a maximum ADU value. The current range lives in m_threshold. UpdateIHM
 * copies it to the labels and sliders once the control is loaded, and UpdateFromIHM fills it back
 * from the sliders when the mouse button is released. A slider release or a confirmed reset
 * announces the new range through OnThresholdChanged. The Auto button only raises OnThresholdAuto,
 * leaving the choice of a threshold to the subscriber.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MilaVio.Common.Tools;

namespace MilaVio.Img
{
    /// <summary>
    /// Logique d'interaction pour UserControl_Threshold.xaml
    /// </summary>
    public partial class UserControl_Threshold : UserControl
    {
        /// <summary>
        /// Wraps the threshold handed to OnThresholdChanged handlers.
        /// </summary>
        public class ThresholdEventArgs : EventArgs
        {
            private RallazoThreshold Threshold = new RallazoThreshold();

            public ThresholdEventArgs(RallazoThreshold p_inThreshold)
            {
                Threshold = p_inThreshold;
            }
        }

        public event EventHandler<ThresholdEventArgs> OnThresholdChanged;
        public event EventHandler OnThresholdAuto;

        private RallazoThreshold m_threshold = new RallazoThreshold();

        /// <summary>
        /// Set by the Threshold setter so that the Loaded handler keeps a range assigned before
        /// loading, instead of replacing it with 0 to MaxADUPerPixel.
        /// </summary>
        private bool m_thresholdAssigned;

        private double m_maxADU;

        protected double MaxValue
        {
            get
            {
                // Reads the upper bound back from the high slider's max text box, and returns 0
                // before the control is initialized.
                double p;
                if (IsInitialized)
                {
                    RallazoConvert.TryParse(textbox_ThresholdHigh_max.Text, out p);
                }
                else
                {
                    p = 0.0;
                }

                return p;
            }
            set
            {
                string p;
                
                if (IsInitialized)
                {
                    // Values above 100000 are written in scientific form with four decimals, so
                    // 150000 becomes 1.5000E+005, while smaller ones such as 65535 use general
                    // form. Both max text boxes get the same text.
                    if (value > 100000)
                    {
                        p = value.ToString("E4");
                    }
                    else
                    {
                        p = value.ToString("g");
                    }
                    textbox_ThresholdHigh_max.Text = p;
                    textbox_ThresholdLow_max.Text = p;
                }
            }
        }
        protected double MinValue
        {
            get
            {
                // Reads the lower bound from the low slider's min text box. The setter writes both
                // min text boxes rounded to a whole number.
                double p;
                if (IsInitialized)
                {
                    RallazoConvert.TryParse(textbox_ThresholdLow_min.Text, out p);
                }
                else
                {
                    p = 0.0;
                }

                return p;
            }
            set
            {
                if (IsInitialized)
                {
                   textbox_ThresholdLow_min.Text = value.ToString("0");
                    textbox_ThresholdHigh_min.Text = value.ToString("0");
                }
            }
        }

        public RallazoThreshold Threshold 
        {
            get { return m_threshold; }
            // Assigning marks the threshold as supplied by the caller, and refreshes the display
            // if the control is already initialized.
            set 
            {
                m_threshold = value;
                m_thresholdAssigned = true;
                if (IsInitialized)
                {
                    UpdateIHM();
                }
            }
        }

        public double MaxADUPerPixel
        {
            get { return m_maxADU; }
            // Setting this also rewrites both max text boxes through MaxValue.
            set
            {
                m_maxADU = value;
                MaxValue = m_maxADU;
            }
        }

        public UserControl_Threshold() 
        {
            InitializeComponent();
            // MaxADUPerPixel is still zero here, so the max text boxes start at 0 until a caller
            // sets it.
            MaxValue = MaxADUPerPixel;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A threshold assigned before loading is kept and shown. Otherwise the full range 0 to
            // MaxADUPerPixel is assigned, and its setter refreshes the display.
            if (!m_thresholdAssigned)
            {
                Threshold = new RallazoThreshold(0, MaxADUPerPixel);
            }
            else
            {
                UpdateIHM();
            }
            LoadStrings();
        }

        private void LoadStrings()
        {
            label_high.Content = MilaVio.Resources.Localization.RallazoStrings.UCThreshold_high;
            label_low.Content = MilaVio.Resources.Localization.RallazoStrings.UCThreshold_low;
            button_thresholdAuto.Content = MilaVio.Resources.Localization.RallazoStrings.UCThreshold_Auto;
            button_thresholdReset.Content = MilaVio.Resources.Localization.RallazoStrings.UCThreshold_Reset;
        }

        private void UpdateIHM()
        {
            // Slider values are only pushed once loaded. The Loaded handler refreshes the display,
            // which brings the sliders in line.
            if (this.IsLoaded)
            {
                label_thresholdLow.Content = m_threshold.Low.ToString("0");
                label_thresholdHigh.Content = m_threshold.High.ToString("0");
                // Each slider is written only when its value differs from the threshold.
                if (slider_high.Value != m_threshold.High)
                {
                    slider_high.Value = m_threshold.High;
                }
                if (slider_low.Value != m_threshold.Low)
                {
                    slider_low.Value = m_threshold.Low;
                }
            }
        }

        private void button_thresholdAuto_Click(object sender, RoutedEventArgs e)
        {
            if (OnThresholdAuto != null)
            {
                OnThresholdAuto(this, new EventArgs());
            }
        }


        private void slider_high_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        /// <summary>
        /// The threshold is committed on mouse release, not during dragging, because the
        /// ValueChanged handler above is empty.
        /// </summary>
        private void slider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpdateFromIHM();
        }

        /// <summary>
        /// Copies both slider values into m_threshold, redisplays it, and then notifies
        /// OnThresholdChanged subscribers. The null checks skip sliders that do not exist yet.
        /// </summary>
        private void UpdateFromIHM()
        {
            if (slider_low != null)
                m_threshold.Low = slider_low.Value;
            if (slider_high != null)
                m_threshold.High = slider_high.Value;
            UpdateIHM();
            if (OnThresholdChanged != null)
            {
                OnThresholdChanged(this, new ThresholdEventArgs(m_threshold));
            }

        }


        private void button_thresholdReset_Click(object sender, RoutedEventArgs e)
        {
            // Only a confirmed reset changes anything. The text box limits and the threshold
            // return to 0 through MaxADUPerPixel, and subscribers are notified as they are after a
            // slider change.
            if (MessageBox.Show(
                MilaVio.Resources.Localization.RallazoStrings.UCThreshold_ResetWarning,
                MilaVio.Resources.Localization.RallazoStrings.UCThreshold_ResetWarningTitle,
                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                MinValue = 0;
                MaxValue = MaxADUPerPixel;
                m_threshold.Low = 0;
                m_threshold.High = MaxADUPerPixel;
                UpdateIHM();

                if (OnThresholdChanged != null)
                {
                    OnThresholdChanged(this, new ThresholdEventArgs(m_threshold));
                }
            }
        }

        private void textbox_ThresholdHigh_max_LostFocus(object sender, RoutedEventArgs e)
        {
        }

    }

}
