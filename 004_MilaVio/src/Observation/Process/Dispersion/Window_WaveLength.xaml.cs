/*
 * Modal dialog that asks for the wavelength of a given pixel, showing the pixel with three
 * decimals and preselecting emission or absorption. The text is reparsed on every change: a number
 * is stored in WaveLength_angstrom and enables Validate, while anything else turns the box light
 * coral. Validate and Cancel close the dialog with a true or false result, and Enter validates
 * only when the text parses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Dispersion
{
    /// <summary>
    /// Logique d'interaction pour Window_WaveLength.xaml
    /// </summary>
    public partial class Window_WaveLength : Window
    {
        /// <summary>
        /// The default TextBox background is captured once and restored whenever the text becomes a
        /// valid number again.
        /// </summary>
        private static System.Windows.Media.Brush m_standardBackground = new TextBox().Background;

        public double WaveLength_angstrom { get; set; }

        public Window_WaveLength(double p_pixel, bool p_absorption)
        {
            // Stays 0 until a number has been typed.
            WaveLength_angstrom = 0;

            InitializeComponent();

            textbox_pixel.Text = p_pixel.ToString("0.000");

            if (p_absorption)
                radiobutton_absorption.IsChecked = true;
            else
                radiobutton_emission.IsChecked = true;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            LoadStrings();

            // The placeholder is selected so that the first keystroke replaces it.
            textbox_wavelength.Text = "-";
            textbox_wavelength.SelectAll();
            textbox_wavelength.Focus();
        }

        private void LoadStrings()
        {
            Title                       = RallazoStrings.Win_Wavelength_Title;
            label_pixel.Content         = RallazoStrings.Win_Wavelength_labelPixel;
            label_wavelength.Content    = RallazoStrings.Win_Wavelength_labelWavelength;
            label_unit.Content          = RallazoStrings.Win_Wavelength_labelUnit;
            button_cancel.Content       = RallazoStrings.Win_Wavelength_buttonCancel;
            button_validate.Content     = RallazoStrings.Win_Wavelength_buttonValidate;
            label_type.Content          = RallazoStrings.Win_Wavelength_Type;
            radiobutton_emission.Content= RallazoStrings.UC_DispersionRefPoint_buttonEmission;
            radiobutton_absorption.Content = RallazoStrings.UC_DispersionRefPoint_buttonAbsorption;
        }

        /// <summary>
        /// Parsing uses the current culture, unlike the invariant format of the coefficient files.
        /// Invalid text keeps the last valid value in WaveLength_angstrom, and before
        /// initialization it only changes the background.
        /// </summary>
        private void textbox_wavelength_TextChanged(object sender, TextChangedEventArgs e)
        {
            double dWL;
            if (double.TryParse(textbox_wavelength.Text, out dWL))
            {
                WaveLength_angstrom = dWL;
                textbox_wavelength.Background = m_standardBackground;
                button_validate.IsEnabled = true;
            }
            else
            {
                textbox_wavelength.Background = System.Windows.Media.Brushes.LightCoral;
                if (this.IsInitialized)
                    button_validate.IsEnabled = false;
            }
        }

        private void button_validate_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns this value
            // to the caller.
            DialogResult = true;
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Enter with text that does not parse keeps the dialog open and returns focus to the
        /// wavelength box.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                double dWL;
                if (double.TryParse(textbox_wavelength.Text, out dWL))
                    button_validate_Click(this, new RoutedEventArgs());
                else
                    textbox_wavelength.Focus();
            }
        }
    }
}
