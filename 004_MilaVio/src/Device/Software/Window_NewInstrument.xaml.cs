/*
 * Dialog that builds a new RallazoInstrument. The constructor hands a fresh instrument to
 * ucInstrument, the name box writes straight into that object on every change, and GetInstrument
 * returns the same object. Create and Cancel, or Return and Escape, only set DialogResult. The
 * caller uses that result to decide whether to keep what GetInstrument returns.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;

namespace MilaVio.Device.Software
{
    /// <summary>
    /// Logique d'interaction pour Window_NewInstrument.xaml
    /// </summary>
    public partial class Window_NewInstrument : Window
    {
        public Window_NewInstrument()
        {
            InitializeComponent();
            LoadStrings();
            // Each dialog starts from a fresh RallazoInstrument, so nothing carries over from an
            // earlier one.
            ucInstrument.SetInstrument(new RallazoInstrument());
        }

        private void LoadStrings()
        {
            Title = RallazoStrings.UCInstrument_title;
            label_name.Content = RallazoStrings.UCInstrument_name;
            button_CREATE.Content = RallazoStrings.UCInstrument_buttonCreate;
            button_CANCEL.Content = RallazoStrings.UCInstrument_buttonCancel;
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
            // Writes into the instrument held by ucInstrument, so the name is already current when
            // GetInstrument is called.
            ucInstrument.Instrument.Name = ucName.Text;
        }

        public RallazoInstrument GetInstrument()
        {
            return ucInstrument.Instrument;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape is checked before Return. Null is passed as the event arguments because
            // neither click handler reads them.
            if (e.Key == Key.Escape)
            {
                button_CANCEL_Click(this, null);
                return;
            }
            if (e.Key == Key.Return)
            {
                button_CREATE_Click(this, null);
                return;
            }
        }

        private void ucName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text is dropped whenever IsAscii32_126 returns true, because the handled event
            // never reaches the name box.
            e.Handled = RallazoUiTools.IsAscii32_126(e.Text);
        }
    }
}
