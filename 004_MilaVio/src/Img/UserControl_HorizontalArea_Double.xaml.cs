/*
 * Two-way editor for the Top and Bottom values of a RallazoHorizontalArea<double>, shown in two
 * text boxes. Values pushed in through Area are copied into the owned m_area and shown in the
 * boxes, while parsed typing writes back into m_area directly; both paths raise AreaChanged.
 * UpdateUI and the TextChanged handlers each compare the text to m_area's ToString form, so
 * showing a value does not re-enter the change path. Pressing Return raises ValueValidated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Units;
using System.Windows.Input;
using System.Windows.Media;

namespace MilaVio.Img
{
    public partial class UserControl_HorizontalArea_Double : UserControl
    {
        #region Owns

        /// <summary>
        /// Owned instance that the setter and typing change in place; the Area getter hands out
        /// this same object, so a caller holding it sees later edits.
        /// </summary>
        RallazoHorizontalArea<double> m_area = new RallazoHorizontalArea<double>();
        public RallazoHorizontalArea<double> Area
        {
            get { return m_area; }
            // Copies the fields rather than keeping value, so value must be non-null. The boxes
            // are refreshed on every set, but AreaChanged fires only when Top or Bottom actually
            // differ: setting a Top of 5 over a Top of 5 raises nothing.
            set
            {
                bool r_modif = false;
                if (m_area.Top != value.Top)
                {
                    m_area.Top = value.Top;
                    r_modif = true;
                }
                if (m_area.Bottom != value.Bottom)
                {
                    m_area.Bottom = value.Bottom;
                    r_modif = true;
                }
                UpdateUI();
                if (r_modif)
                {
                    NotifyAreaChanged();
                }
            }
        }
        public event HorizontalAreaChangedEventHandler<double> AreaChanged;
        public event EventHandler ValueValidated;

        #endregion Owns

        #region Constructors

        public UserControl_HorizontalArea_Double()
        {
            InitializeComponent();
            Loadstrings();
        }

        #endregion Constructors

        #region methods

        /// <summary>
        /// Only true restyles the boxes and labels; false leaves whatever colors are already set.
        /// </summary>
        public void SetColor(bool workingToolColors)
        {
            if (workingToolColors)
            {
                this.textbox_top.Foreground = Brushes.Aquamarine;
                this.textbox_bottom.Foreground = Brushes.Aquamarine;
                this.textbox_top.Background = Brushes.Transparent;
                this.textbox_bottom.Background = Brushes.Transparent;

                this.label_top.Foreground = Brushes.White;
                this.label_bottom.Foreground = Brushes.White;
            }
        }

        void Loadstrings()
        {
            this.label_top.Content = MilaVio.Resources.Localization.RallazoStrings.UCArea_Top;
            this.label_bottom.Content = MilaVio.Resources.Localization.RallazoStrings.UCArea_Bottom;
        }

        void NotifyAreaChanged()
        {
            if (AreaChanged != null)
            {
                AreaChanged(this, new HorizontalAreaChangedEventArgs<double>(this.Area));
            }
        }
        /// <summary>
        /// Writes only when the text differs, so a box the user is typing in is not overwritten
        /// with the same number and TextChanged is not raised for nothing.
        /// </summary>
        void UpdateUI()
        {
            if (this.textbox_top.Text != m_area.Top.ToString())
            {
                this.textbox_top.Text = m_area.Top.ToString();
            }

            if (this.textbox_bottom.Text != m_area.Bottom.ToString())
            {
                this.textbox_bottom.Text = m_area.Bottom.ToString();
            }
        }

        #endregion methods

        #region evènements

        /// <summary>
        /// Unparsable text such as a lone "-" leaves Top unchanged and raises nothing; typing "12"
        /// over a Top of 10 sets Top to 12 and raises AreaChanged. Assigning through the getter
        /// bypasses the setter, so NotifyAreaChanged is called here explicitly.
        /// </summary>
        private void textbox_top_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((this.textbox_top.Text != m_area.Top.ToString()))
            {
                double val;
                if (double.TryParse(this.textbox_top.Text, out val))
                {
                    this.Area.Top = val;
                    NotifyAreaChanged();
                }
            }
        }

        private void textbox_bottom_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((this.textbox_bottom.Text != m_area.Bottom.ToString()))
            {
                double val;
                if (double.TryParse(this.textbox_bottom.Text, out val))
                {
                    this.Area.Bottom = val;
                    NotifyAreaChanged();
                }
            }
        }

        /// <summary>
        /// Return raises ValueValidated with the key event args as its EventArgs, whether or not
        /// the text parsed.
        /// </summary>
        private void textbox_top_KeyUp(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Return) && (ValueValidated != null))
            {
                ValueValidated(this, e);
            }
        }

        #endregion evènements
    }
}
