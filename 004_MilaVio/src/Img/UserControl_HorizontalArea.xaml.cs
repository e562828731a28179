/*
 * Edits a span given by integer Top and Bottom values through two text boxes. Assigning Area
 * copies both values into the control's own object and refreshes the boxes, and it raises
 * AreaChanged once if either value changed. Typing a valid integer into a box updates that value
 * in place and also raises AreaChanged. Pressing Return in the top box raises ValueValidated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MilaVio.Resources.Localization;
using MilaVio.Common.Units;

namespace MilaVio.Img
{
    /// <summary>
    /// Logique d'interaction pour UserControl_HorizontalArea.xaml
    /// </summary>
    public partial class UserControl_HorizontalArea : UserControl
    {
        /// <summary>
        /// The control owns this object and never replaces it. The setter copies values into it,
        /// but the getter hands out this same object, so callers who change it directly raise no
        /// event.
        /// </summary>
        private RallazoHorizontalArea<int> m_area = new RallazoHorizontalArea<int> ();
        public event HorizontalAreaChangedEventHandler<int> AreaChanged;
        public event EventHandler ValueValidated;

        /// <summary>
        /// Gets or sets the area.
        /// Setting it causes an update of the displayed area.
        /// </summary>
        /// <value>
        /// The area.
        /// </value>
        public RallazoHorizontalArea<int> Area
        {
            get
            {
                return m_area;
            }
            set 
            {
                bool areaValChanged = false;
                if (m_area.Top != value.Top)
                {
                    m_area.Top = value.Top ;
                    areaValChanged = true;
                }

                if (m_area.Bottom != value.Bottom)
                {
                    m_area.Bottom = value.Bottom;
                    areaValChanged = true;
                }

                // Runs even when nothing changed, so the boxes always show the stored values.
                // After it writes, each box's text matches its value, so the TextChanged handlers
                // do nothing.
                UpdateUI();
                
                if (areaValChanged)
                {
                    //Notify an area change if there was a change
                    NotifyAreaChanged ();
                }
            }
        }        

        public UserControl_HorizontalArea()
        {
            InitializeComponent();
            Loadstrings();
        }

        /// <summary>
        /// Sets the color.
        /// </summary>
        /// <param name="workingToolColors">Is the color a working tool color.</param>
        public void SetColor(bool workingToolColors)        
        {
            // Passing false leaves the current colors unchanged.
            if (workingToolColors)
            {
                textbox_top.Foreground = textbox_bottom.Foreground =  Brushes.Aquamarine;
                textbox_top.Background = textbox_bottom.Background = Brushes.Transparent;
                label_bottom.Foreground = label_top.Foreground = Brushes.White;
            }
        }

        private void Loadstrings()
        {
            label_top.Content = RallazoStrings.UCArea_Top;
            label_bottom.Content = RallazoStrings.UCArea_Bottom;
        }

        private void NotifyAreaChanged()
        {
            if (AreaChanged != null)
            {
                AreaChanged(this, new HorizontalAreaChangedEventArgs<int>(Area));
            }
        }

        private void UpdateUI()
        {
            // Only a box whose text differs is rewritten, so text that already shows the value is
            // kept.
            if (textbox_top.Text != m_area.Top.ToString ())
            {
                textbox_top.Text = m_area.Top.ToString();
            }
            if (textbox_bottom.Text != m_area.Bottom.ToString ())
            {
                textbox_bottom.Text = m_area.Bottom.ToString();
            }
        }

        private void textbox_top_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Workaround: if the text property is set, the event is triggered again. Avoid loop.
            if (textbox_top.Text != m_area.Top.ToString() )
            {
                int newVal;
                // The check above compares text, not numbers. Typing "07" when Top is 7 still
                // parses to 7, stores it and raises AreaChanged. Text that does not parse leaves
                // Top as it was.
                if (int.TryParse(textbox_top.Text, out newVal ) )
                {
                    // Writes through the getter into the owned object, which bypasses the setter
                    // and UpdateUI, so the typed text stays as entered.
                    Area.Top = newVal;
                    NotifyAreaChanged();
                }
            }
        }

        private void textbox_bottom_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Workaround: if the text property is set, the event is triggered again. Avoid loop.
            if (textbox_bottom.Text != m_area.Bottom.ToString())
            {
                int newVal;
                // The same rules apply as for Top, and no check relates Bottom to Top.
                if (int.TryParse(textbox_bottom.Text, out newVal))
                {
                    Area.Bottom = newVal;
                    NotifyAreaChanged();
                }
            }
        }

        private void textbox_top_KeyUp(object sender, KeyEventArgs e)
        {
            // Fires when Return is released, and the key event is passed on as the event data.
            if (e.Key == Key.Return && ValueValidated != null)
            {
                ValueValidated(this, e);
            }
        }
    }
}
