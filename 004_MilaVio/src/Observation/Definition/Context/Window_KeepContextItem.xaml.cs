using System.Windows;
using System.Windows.Input;

using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Definition.Context
{
    /// <summary>
    /// Logique d'interaction pour Window_KeepContextItem.xaml
    /// </summary>
    public partial class Window_KeepContextItem : Window
    {
        public Window_KeepContextItem()
        {
            InitializeComponent();

            Title = RallazoStrings.UCCalibration_question;
            button_cancel.Content = RallazoStrings.Win_Wavelength_buttonCancel;
            button_ok.Content = RallazoStrings.Win_KeepObserver_Continue;
        }
        /// <summary>
        /// Init the messages with the item name
        /// </summary>
        /// <param name="name">Item whose context is asking to be kept</param>
        /// <param name="warning_message">warning text format</param>
        /// <param name="keep_message">keep option text format</param>
        public void Init(string name, string warning_message, string keep_message)
        {
            checkbox_save_old_user.Content = string.Format(keep_message, name);
            label_warning_message.Content = string.Format(warning_message, name);
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window only when it was opened with ShowDialog.
            DialogResult = true;
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Acts on key release. Keys other than Return and Escape are ignored.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    button_ok_Click(sender, e);
                    break;
                case Key.Escape:
                    button_cancel_Click(sender, e);
                    break;
            }
        }
    }
}
