/*
 * Asks for a single numeric line value, parsing it with RallazoConvert.TryParse on every edit. OK
 * stays enabled only while the text parses, and LINE holds the last value that did. Return accepts
 * while OK is enabled and Escape cancels, each closing the dialog through DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Spectrum
{
    /// <summary>
    /// Logique d'interaction pour Window_CreateLine.xaml
    /// </summary>
    public partial class Window_CreateLine : Window
    {
        /// <summary>
        /// Keeps 1000 if the text never parses; an invalid edit leaves the previous valid value in
        /// place rather than clearing it.
        /// </summary>
        public double LINE { get; set; } = 1000;

        public Window_CreateLine()
        {
            InitializeComponent();
            Title = RallazoStrings.Window_CreateLine_Title;
            this.label_new_line.Content = RallazoStrings.Window_CreateLine_NewLine;
            this.button_ok.Content = RallazoStrings.Window_CreateLine_Ok;
            this.button_cancel.Content = RallazoStrings.Window_CreateLine_Cancel;
        }

        private void textbox_line_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignores TextChanged raised during InitializeComponent, when button_ok may not be set
            // yet.
            if (!IsInitialized) return;

            double val;
            if (RallazoConvert.TryParse(textbox_line.Text, out val))
            {
                LINE = val;
                button_ok.IsEnabled = true;
            }
            else
            {
                button_ok.IsEnabled = false;
            }
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    // Return accepts only while OK is enabled.
                    if (this.button_ok.IsEnabled)
                        button_ok_Click(sender, e);
                    break;
                case Key.Escape:
                    button_cancel_Click(sender, e);
                    break;
            }
        }
    }
}
