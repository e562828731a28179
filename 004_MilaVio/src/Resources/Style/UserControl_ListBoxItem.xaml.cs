/*
 * List box entry control whose label shows formatted text of ContentUI, while Data carries an
 * arbitrary object for the caller. SetBackgroundBrush and SetForegroungBrush restyle the item, and
 * the latter also switches its text border on or off. ToString reports the content's text.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using MilaVio.Common.Tools;

using MilaVio.Observation.Common;

namespace MilaVio.Resources.Style
{
    /// <summary>
    /// Logique d'interaction pour UserControl_ListBoxItem.xaml
    /// </summary>
    public partial class UserControl_ListBoxItem : UserControl , IPrivitoListBoxItem
    {
        private object m_content;

        public object ContentUI 
        { 
            get
            {
                return m_content;
            }
            set
            {
                m_content = value;
                if (label_text != null)
                {
                    label_text.Content = RallazoUiTools.TxtToLabel(value.ToString());
                }
            }
        }        

        public void SetBackgroundBrush(Brush p_inBrush)
        {
            dockpanel_global.Background = p_inBrush;
        }

        public void SetForegroungBrush(Color p_inBrush, bool border)
        {
            
            label_text.Foreground = new SolidColorBrush(p_inBrush);
            if (border)
            {
                border_text.BorderBrush =RallazoStatus.GetBrush(p_inBrush, true);
                // Thickness is only toggled between 0 and 1. A border already at 2 stays 2 here
                // and in the off branch, which only clears a thickness of exactly 1.
                if (border_text.BorderThickness.Top == 0.0)
                {
                    border_text.BorderThickness = new Thickness(1);
                }
            }
            else
            {
                border_text.BorderBrush = Brushes.Transparent;
                if (border_text.BorderThickness.Top == 1.0)
                {
                    border_text.BorderThickness = new Thickness(0);
                }
            }
        }

        public object Data { get; set; }

        public UserControl_ListBoxItem()
        {
            // This runs before InitializeComponent, when label_text is still null. Only the field
            // is set, and the label keeps its initial content until ContentUI is assigned again.
            ContentUI = "item";

            InitializeComponent();

        }
        public override string ToString()
        {
            if (m_content != null)
            {
                return m_content.ToString();
            }
            else
            {
                return base.ToString();
            }

        }
        
    }
}
