/*
 * Hosts one child UserControl inside frame_client under an optional title label, and the user can
 * empty it by pressing Escape.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MilaVio.Resources.Localization;

namespace MilaVio.Common.Tools
{
    /// <summary>
    /// Logique d'interaction pour UserControl_FreeDesk.xaml
    /// </summary>
    public partial class UserControl_FreeDesk : UserControl
    {

        /// <summary>
        /// Hides the base Content property. Assigning it goes through SetContent with the title
        /// "test", and any value that is not a UserControl arrives as null, which empties the
        /// frame. Reading it returns base.Content.
        /// </summary>
        public new object Content
        {
            get
            {
                return base.Content;
            }
            set
            {
                SetContent((value as UserControl), "test");
            }
        }

        public UserControl_FreeDesk()
        {
            InitializeComponent();
        }


        private void UserControl_Initialized(object sender, EventArgs e)
        {
            LoadStrings();
        }

        private void LoadStrings()
        {

        }

        public void SetTitle(string title)
        {
            label_legend.Content = RallazoUiTools.TxtToLabel(title);
            // An empty title collapses the label so that it takes no space.
            label_legend.Visibility = title.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        }


        public void SetContent(UserControl control, string title)
        {
            SetTitle(title);
            frame_client.Content = control;
        }


        public object GetContent()
        {
            return frame_client.Content;
        }


        private void frame_client_KeyUp(object sender, KeyEventArgs e)
        {
            if ( e.Key == Key.Escape )
            {
                // Escape empties the frame and, because the title is empty, collapses the title
                // label.
                SetContent(null, "");
            }
        }
    }
}
