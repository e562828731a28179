/*
 * Hosts a caller-supplied control in a dialog next to a name box, and keeps Text in step with that
 * box. Create and Cancel, or Return and Escape, set DialogResult to true or false, which closes a
 * window opened with ShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;

namespace MilaVio.Device.Software
{
    /// <summary>
    /// Logique d'interaction pour Window_NewDevice.xaml
    /// </summary>
    public partial class Window_NewDevice : Window
    {
        public string Text { get; set; }

        public Window_NewDevice(object p_inControl, string p_inTitle)
        {
            // Starts empty, so a caller that reads Text when nothing was typed gets an empty
            // string, not null.
            Text = "";
            InitializeComponent();
            // Any object can be hosted here; the frame shows it as its content.
            frame_object.Content = p_inControl;
            Title = p_inTitle;
        }

        private void LoadStrings()
        {
            label_name.Content = RallazoStrings.WinNewDevice_name;
            button_CANCEL.Content = RallazoStrings.WinNewDevice_cancel;
            button_CREATE.Content = RallazoStrings.WinNewDevice_create;
        }

        private void button_CREATE_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void button_CANCEL_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


        private void ucName_TextChanged(object sender, EventArgs e)
        {
            Text = ucName.Text;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            // Initialized fires once the XAML has been loaded, so the labels and buttons exist
            // when their localized text is set.
            LoadStrings();
        }

        private void ucName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = RallazoUiTools.IsAscii32_126(e.Text);
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    // Passes the KeyEventArgs along; the click handler does not use its arguments.
                    button_CREATE_Click(sender, e);
                    break;
                case Key.Escape:
                    button_CANCEL_Click(sender, e);
                    break;
            }
        }
    }
}
