/*
 * Small dialog that asks for one wavelength value and returns it in LINE when closed with OK.
 */
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MilaVio.Spectrum.Lines
{
    public partial class Window_CreateLine : Window
    {
        /// <summary>
        /// This default is returned if the text never parses; after that, LINE holds the last value
        /// that parsed, even while the current text is invalid.
        /// </summary>
        public double LINE { get; set; } = 1000.0;

        public Window_CreateLine()
        {
            InitializeComponent();

            this.Title = RallazoStrings.Window_CreateLine_Title;
            label_new_line.Content = RallazoStrings.Window_CreateLine_NewLine;
            button_ok.Content = RallazoStrings.Window_CreateLine_Ok;
            button_cancel.Content = RallazoStrings.Window_CreateLine_Cancel;
        }

        private void textbox_line_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skips events raised while the XAML is still loading, before all the controls are set
            // up.
            if (!this.IsInitialized)
                return;

            if (RallazoConvert.TryParse(textbox_line.Text, out double value))
            {
                LINE = value;

                button_ok.IsEnabled = true;
            }
            else { button_ok.IsEnabled = false; }
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Return acts as OK only while the text parses; Escape always cancels.
                case Key.Return: if (button_ok.IsEnabled) button_ok_Click(sender, e); break;
                case Key.Escape: button_cancel_Click(sender, e); break;
            }
        }
    }
}
