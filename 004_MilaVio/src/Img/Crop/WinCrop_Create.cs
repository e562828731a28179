/*
 * Asks for a name for a new crop library entry and closes with true only for a name the shared
 * cropping library does not already hold. Every text change copies the text into CropName and
 * checks it against the library keys; a taken name disables Create and tints the box. Enter
 * creates only while Create is enabled, and Escape cancels.
 */
using MilaVio.Common.Context;
using MilaVio.Resources.Localization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MilaVio.Img.Crop
{
    /// <summary>
    /// Logique d'interaction pour WinCrop_Create.xaml
    /// </summary>
    public partial class WinCrop_Create : Window
    {
        public string CropName { get; set; } = "";

        private System.Windows.Media.Brush m_background = Brushes.Transparent;

        public WinCrop_Create()
        {
            InitializeComponent();

            LoadStrings();

            // Kept so the box can return to its normal look once the text no longer matches a
            // taken name.
            m_background = text_name.Background;

            text_name.Focus();
        }

        private void LoadStrings()
        {
            Title = RallazoStrings.NewCropLibraryItem;

            label_name.Content = RallazoStrings.WinNewObserver_name;
            button_cancel.Content = RallazoStrings.WinNewObserver_cancel;
            button_create.Content = RallazoStrings.WinNewObserver_create;
        }

        private void text_name_TextChanged(object sender, TextChangedEventArgs e)
        {
            CropName = text_name.Text;

            if (RallazoRunningContext.Instance.CroppingInventory.CroppingLibrary.ContainsKey(CropName))
            {
                button_create.IsEnabled = false;
                text_name.Background = Brushes.LightCoral;
            }
            else
            {
                button_create.IsEnabled = true;
                text_name.Background = m_background;
            }
        }

        private void text_observerName_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A triple click selects the whole name, beyond the single word a double click
            // selects.
            if (e.ClickCount == 3)
                text_name.SelectAll();
        }

        private void text_observerName_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && button_create.IsEnabled)
                button_create_Click(this, null);
        }
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                button_cancel_Click(this, null);
        }
        private void button_create_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window opened with ShowDialog, and the caller then
            // reads CropName.
            DialogResult = true;
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
