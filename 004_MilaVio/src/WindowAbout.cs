/*
 * Sets up the About window: it takes the icon from the running context, fills the labels and text
 * blocks with localized strings and the executing assembly's version, and opens links through the
 * shell. InitializeComponent must run before LoadStrings, because the named controls exist only
 * after the XAML loads.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using MilaVio.Resources.Localization;
using MilaVio.Common.Context;

namespace MilaVio
{
    /// <summary> 
    /// Interaction logic for WindowAbout.xaml 
    /// </summary>
    public partial class WindowAbout
    {
        public WindowAbout()
        {
            InitializeComponent();

            //  icone de la fenetre a partir du contexte
            Icon = RallazoRunningContext.IconApp;

            LoadStrings();
        }

        private void LoadStrings()
        {
            //  titre de la fenetre
            Title = RallazoStrings.WindowAbout_Title;

            textblock_version.Text = RallazoStrings.WindowAbout_label_version + @" " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            textblock_fc.Text      = RallazoStrings.WindowAbout_fc;
            textblock_nd.Text      = RallazoStrings.WindowAbout_nd;
            label_credit.Content   = RallazoStrings.WindowAbout_credit;
            label_thanks.Content   = RallazoStrings.WindowAbout_thanks;
            
            textblock_PrivitoDescription.Text = RallazoStrings.WindowAbout_label_MilaVioDescription;
            textblock_cbuil.Text              = RallazoStrings.WindowAbout_label_cbuil;
            textblock_jm.Text                 = RallazoStrings.WindowAbout_label_jm;
            textblock_fb.Text                 = RallazoStrings.WindowAbout_label_fb;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the default handler open the URI rather than running it as a
            // program; Handled stops the hyperlink navigating itself.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void Hyperlink_Request_mailto(object sender, RequestNavigateEventArgs e)
        {
            // Builds "mailto:" plus the link's original string, a fixed "Privito" subject and an
            // empty body.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(string.Format("mailto:{0}?subject={1}&body={2}", e.Uri.OriginalString, "Privito", "")) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
