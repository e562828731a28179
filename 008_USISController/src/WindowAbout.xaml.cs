/*
 * Builds the About window by setting its icon from an embedded icon resource and filling its text
 * blocks with the assembly version and localized strings. Hyperlinks in the window open in the
 * system's default handler instead of navigating inside the window.
 */
using System;
using System.Windows;
using System.Reflection;
using System.Windows.Navigation;

namespace USIS_Controller
{
    /// <summary>
    /// Logique d'interaction pour WindowAbout.xaml
    /// </summary>
    public partial class WindowAbout : Window
    {
        public WindowAbout()
        {
            this.InitializeComponent();

            // Window.Icon needs a WPF image, so the GDI icon handle is converted; Int32Rect.Empty
            // takes the whole icon.
            this.Icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(Properties.Resources.Usis.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            this.LoadStrings();
        }

        private void LoadStrings()
        {
            // Title and version
            System.Version v = Assembly.GetExecutingAssembly().GetName().Version;
            this.textblock_version.Text = string.Format("Version {0}", v);

            // These strings come from the generated resource class, which resolves them for the UI
            // culture set at startup.
            this.Title = USIS_Controller.Resources.Localization.UsisControllerStrings.About_Title;
            this.textblock_UsisControllerDescription.Text = USIS_Controller.Resources.Localization.UsisControllerStrings.About_Description;
            this.textblock_UsisControllerProtocol.Text = USIS_Controller.Resources.Localization.UsisControllerStrings.About_Protocol;
            this.textblock_UsisControllerUsage.Text = USIS_Controller.Resources.Localization.UsisControllerStrings.About_Usage;
            this.textblock_fc.Text = USIS_Controller.Resources.Localization.UsisControllerStrings.About_SpecifiedBy;
            this.textblock_nd.Text = USIS_Controller.Resources.Localization.UsisControllerStrings.About_DevelopedBy;
            this.label_credit.Content = USIS_Controller.Resources.Localization.UsisControllerStrings.About_Credits;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute is required for a URL to be opened by the default browser rather
            // than run as a program.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // Marking the event handled stops WPF from trying to navigate to the link itself.
            e.Handled = true;
        }
    }
}
