/*
 * Lets the user edit a vertical band, held as a top and a bottom value, through two text boxes
 * that show its center and its height. The Area setter copies the top and bottom values into the
 * private area and refreshes the boxes. It raises AreaChanged only when one of those values
 * differed. Typing a number in either box rebuilds top and bottom around the other quantity and
 * raises AreaChanged, while text that does not parse is replaced by the current value. Pressing
 * Return in the center box raises ValueValidated.
 */
using MilaVio.Common.Units;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MilaVio.Img
{
    public partial class UC_HorizontalAreaMiddleHeight : UserControl
    {
        #region basic events

        /// <summary>Event to track value changed by the user interface</summary>
        public event HorizontalAreaChangedEventHandler<double> AreaChanged;

        /// <summary>Event raised when text box value are changed by the user and validated by the user (Key RETURN).</summary>
        public event EventHandler ValueValidated;
        #endregion



        #region properties

        public RallazoHorizontalArea<double> Area
        {
            get { return m_area; }
            set
            {
                // Only Top and Bottom are copied from the given value, not the object itself; the
                // boxes are refreshed every time, but listeners are told only if a bound moved.
                bool notify = false;
                if (m_area.Top != value.Top)
                {
                    m_area.Top = value.Top;
                    notify = true;
                }

                if (m_area.Bottom != value.Bottom)
                {
                    m_area.Bottom = value.Bottom;
                    notify = true;
                }

                UpdateUI();

                if (notify)
                {
                    NotifyAreaChanged();
                }

            }
        }
        #endregion



        #region private members
        RallazoHorizontalArea<double> m_area = new RallazoHorizontalArea<double>();
        #endregion



        #region contructors
        /// <summary>constructor</summary>
        public UC_HorizontalAreaMiddleHeight()
        {
            InitializeComponent();

            Loadstrings();
        }

        #endregion



        #region public methods

        public void SetColor(bool workingToolColors)
        {
            // When false nothing changes, so the colors set in markup stay.
            if (workingToolColors)
            {
                textbox_center.Foreground = textbox_height.Foreground = Brushes.Aquamarine;
                textbox_center.Background = textbox_height.Background = Brushes.Transparent;
                label_center.Foreground = label_height.Foreground = Brushes.White;
            }
        }


        #endregion



        #region private methods
        void Loadstrings()
        {
            label_center.Content =  MilaVio.Resources.Localization.RallazoStrings.UCArea_Center;
            label_height.Content =  MilaVio.Resources.Localization.RallazoStrings.UCArea_Height;
        }

        void NotifyAreaChanged()
        {
            if (AreaChanged != null)
                AreaChanged(this, new HorizontalAreaChangedEventArgs<double>(Area));
        }

        /// <summary>
        /// A box is rewritten only when its text fails to parse or differs from the area's value;
        /// setting Text raises TextChanged, and the handlers then find matching values and change
        /// nothing.
        /// </summary>
        void UpdateUI()
        {
            double v;

            if (!double.TryParse(textbox_center.Text, out v))
                textbox_center.Text = m_area.GetCenter_Y().ToString();
            else
            if (v.CompareTo(m_area.GetCenter_Y()) != 0)
                textbox_center.Text = m_area.GetCenter_Y().ToString();


            if (!double.TryParse(textbox_height.Text, out v))
                textbox_height.Text = m_area.Height.ToString();
            else
            if (v.CompareTo(m_area.Height) != 0)
                textbox_height.Text = m_area.Height.ToString();

        }

        #endregion


        #region UI events

        private void textbox_center_TextChanged(object sender, TextChangedEventArgs e)
        {
            double v;
            // Text that does not parse, an empty box included, is overwritten with the current
            // center by UpdateUI.
            if (!double.TryParse(textbox_center.Text, out v))
                UpdateUI();
            else
            if (v.CompareTo(m_area.GetCenter_Y()) != 0)
            {
                // The height is kept and the band is centered on the typed value: with height 4
                // and a new center of 10, Top becomes 12 and Bottom 8.
                double d = Area.Height / 2.0;
                Area.Top = v + d;
                Area.Bottom = v - d;
                NotifyAreaChanged();
            }
        }

        private void textbox_height_TextChanged(object sender, TextChangedEventArgs e)
        {
            double v;
            if (!double.TryParse(textbox_height.Text, out v))
                UpdateUI();
            else
            if (v.CompareTo(m_area.Height) != 0)
            {
                // The center is read before either bound changes; with center 10 and a typed
                // height of 6, Top becomes 13 and Bottom 7.
                double c = m_area.GetCenter_Y();
                v /= 2.0;
                Area.Top = c + v;
                Area.Bottom = c - v;
                NotifyAreaChanged();
            }
        }


        private void textbox_center_KeyUp(object sender, KeyEventArgs e)
        {
            // Only the Return key counts as validation, and the key event arguments are passed on
            // as the event's data.
            if (e.Key == Key.Return && ValueValidated != null)
            {
                if (ValueValidated != null) ValueValidated(this, e);
            }
        }


        #endregion
    }
}
