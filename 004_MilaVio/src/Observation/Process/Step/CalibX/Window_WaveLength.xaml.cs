/*
 * Small modal dialog that asks for the wavelength, in angstroms, of one pixel position. The pixel
 * and the absorption/emission choice come in through the constructor. Each edit of the wavelength
 * box is parsed right away: a valid number is stored in WaveLength_angstrom and enables
 * validation, while invalid text colours the box and disables the button. Validate, or Return when
 * the text parses, closes with DialogResult true, and the caller then reads WaveLength_angstrom.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MilaVio.Resources.Localization;

#pragma warning disable CS1591

namespace MilaVio.Observation.Process.Step.CalibX
{
    /// <summary>
    /// Logique d'interaction pour Window_WaveLength.xaml
    /// </summary>
    public partial class Window_WaveLength : Window
    {
        //**********************************************************************
        public double WaveLength_angstrom { get; set; }

        //**********************************************************************
        public Window_WaveLength(double p_pixel, bool p_absorption)
        {
            // Zero is the "not set" value, as in LineIdentifierElem.IsValid.
            WaveLength_angstrom = 0;

            InitializeComponent();

            // The pixel is shown with three decimals and is not parsed back.
            textbox_pixel.Text = p_pixel.ToString("0.000");
            if (p_absorption)
            {
                radiobutton_absorption.IsChecked = true;
            }
            else
            {
                radiobutton_emission.IsChecked = true;
            }
        }

        //**********************************************************************
        private void Window_Initialized(object sender, EventArgs e)
        {
            LoadStrings();

            // "-" does not parse as a double, so the box starts out flagged as invalid and the
            // user is invited to type over the selection.
            textbox_wavelength.Text =  "-";
            textbox_wavelength.SelectAll();
            textbox_wavelength.Focus();
        }

        //**********************************************************************
        private void LoadStrings()
        {
            Title = RallazoStrings.Win_Wavelength_Title;
            label_pixel.Content = RallazoStrings.Win_Wavelength_labelPixel;
            label_wavelength.Content = RallazoStrings.Win_Wavelength_labelWavelength;
            label_unit.Content = RallazoStrings.Win_Wavelength_labelUnit;
            button_cancel.Content = RallazoStrings.Win_Wavelength_buttonCancel;
            button_validate.Content = RallazoStrings.Win_Wavelength_buttonValidate;
            label_type.Content = RallazoStrings.Win_Wavelength_Type;

            radiobutton_emission.Content = RallazoStrings.UC_CalibX_RefPoint_buttonEmission;
            radiobutton_absorption.Content = RallazoStrings.UC_CalibX_RefPoint_buttonAbsorption;
        }

        //**********************************************************************
        //**********************************************************************
        private static Brush m_standardBackground = new TextBox().Background;
        //**********************************************************************
        private void textbox_wavelength_TextChanged(object sender, TextChangedEventArgs e)
        {
            double val;
            // Parsing uses the current culture. WaveLength_angstrom keeps the last value that
            // parsed, so a later invalid edit does not reset it.
            if (double.TryParse(textbox_wavelength.Text, out val))
            {
                WaveLength_angstrom = val;
                textbox_wavelength.Background = m_standardBackground;
                button_validate.IsEnabled = true;
            }
            else
            {
                textbox_wavelength.Background = Brushes.LightCoral;
                // TextChanged can fire while the window is still initializing. The IsInitialized
                // test keeps the button from being disabled at that point.
                if (IsInitialized) button_validate.IsEnabled = false;
            }
        }

        //**********************************************************************
        private void button_validate_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        //**********************************************************************
        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        //**********************************************************************
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Return validates the same way as the button, and only when the text parses.
            // Otherwise focus goes back to the wavelength box and the dialog stays open.
            if (e.Key == Key.Return)
            {
                double val;
                if (double.TryParse(textbox_wavelength.Text, out val))
                {
                    button_validate_Click(this,new RoutedEventArgs());
                }
                else
                {
                    textbox_wavelength.Focus();
                }
            }
        }
    }

}
