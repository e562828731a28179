/*
 * Dialog that wraps the UC_Site control to create an observation site. Site passes straight
 * through to the control's Site object, so every edit in the control lands on it. After each
 * change the control reports, the name is checked against RallazoRunningContext.ObservationSites
 * to enable Create. Create stores the site under its name and closes with a true result.
 */
using MilaVio.Common.Context;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MilaVio.Observation.Definition.Context
{
    /// <summary>
    /// Logique d'interaction pour Window_NewSite.xaml
    /// </summary>
    public partial class Window_NewSite : Window
    {
        /// <summary>
        /// Assigning here replaces the control's object but does not copy its values into the boxes
        /// the way UC_Site.SetSource does.
        /// </summary>
        public RallazoSite Site {
            get
            {
                return ucSite.Site;
            }

            set 
            {
                ucSite.Site = value;
            }
        }

        public Window_NewSite()
        {
            InitializeComponent();
            LoadStrings();
        }

        private void LoadStrings()
        {
            Title = MilaVio.Resources.Localization.RallazoStrings.WinNewSite_title;
            button_CANCEL.Content = MilaVio.Resources.Localization.RallazoStrings.WinNewSite_cancel;
            button_CREATE.Content = MilaVio.Resources.Localization.RallazoStrings.WinNewSite_create;
        }

        private void button_CREATE_Click(object sender, RoutedEventArgs e)
        {
            // The site is registered under its current Name before DialogResult closes the window.
            RallazoRunningContext.Instance.ObservationSites[Site.Name] = Site;
            DialogResult = true;
        }

        private void button_CANCEL_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                button_CANCEL_Click(this, null);
            }
        }

        private void ucSite_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // This handler calls Create only when the site name is not already registered.
                if (!RallazoRunningContext.Instance.ObservationSites.Exists(Site.Name))
                {
                    button_CREATE_Click(this, null);
                }
            }
        }

        private void ucSite_OnDataUpdated(object sender, EventArgs e)
        {
            // This runs only when the control raises OnDataUpdated, so Create stays in its markup
            // state until the first notified edit.
            if (RallazoRunningContext.Instance.ObservationSites.Exists(Site.Name))
            {
                button_CREATE.IsEnabled = false;
            }
            else
            {
                button_CREATE.IsEnabled = true;
            }
        }
    }
}
