/*
 * A tab item whose header is a UserControl_TabItemHeader showing text beside a filled rectangle,
 * and whose body is a user control wrapped in a vertically scrolling viewer. HeaderText and
 * HeaderBackground only forward to that header control. CreateTabItem builds the wrapped tab and
 * GetContent unwraps it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MilaVio.Resources.Style
{
    internal class RallazoTabItem : TabItem
    {
        public string HeaderText
        {
            get { return this.ucHeader.HeaderText; }
            set { this.ucHeader.HeaderText = value; }
        }

        public System.Windows.Media.Brush HeaderBackground
        {
            get { return this.ucHeader.HeaderBackground; }
            set { this.ucHeader.HeaderBackground = value; }
        }

        public UserControl_TabItemHeader ucHeader = new UserControl_TabItemHeader();

        public RallazoTabItem()
        {
            // On remplace le header classique par notre UC de type TabItemHeader
            Header = ucHeader;
            MinHeight = 45;
        }

        public static RallazoTabItem CreateTabItem(string p_inHeaderName, Brush p_inHeaderBrush, object p_inUserControl)
        {
            // The header values go through the forwarding properties into ucHeader, which holds
            // them until it loads.
            RallazoTabItem stabitem = new RallazoTabItem()
            {
                HeaderText = p_inHeaderName,
                HeaderBackground = p_inHeaderBrush
            };

            ScrollViewer scroller = new ScrollViewer();
            scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            scroller.Content = p_inUserControl;
            stabitem.Content = scroller;
            stabitem.BorderThickness = new Thickness(1, 0, 1, 0);
            return stabitem;
        }

        public object GetContent()
        {
            if (Content != null)
            {
                // This assumes Content was set by CreateTabItem. Any non-null content that is not
                // a ScrollViewer makes this cast throw.
                ScrollViewer sv = (ScrollViewer)Content;
                return sv.Content;
            }
            return null;
        }
    }
}
