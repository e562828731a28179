/*
 * Applies the language chosen in the user configuration to the running thread and to WPF at
 * startup, so formatting and localized resources follow that choice; any failure is reported in a
 * message box.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Threading;
using System.Globalization;

namespace USIS_Controller
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // Override default UI culture per user settings
                Thread.CurrentThread.CurrentCulture = UsisControllerConfig.Instance.Language;
                // The UI culture is matched to the formatting culture so localized resource
                // lookups use the same language.
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
                // WPF elements otherwise default to en-US for formatting, whatever the thread
                // culture is.
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
            }
            catch (Exception ex)
            {
                MessageBox.Show("USIS Controller failed to start: " + ex.Message);
            }
        }
    }
}
