/*
 * Dialog that collects a new observer's name. Each edit copies the text into Observer and checks
 * it against the observer list in RallazoRunningContext. A clash disables Create and tints the
 * box; otherwise the box's default background is restored. Create and Cancel only set
 * DialogResult, so the caller reads Observer after a true result. Return and Escape reuse those
 * two handlers.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MilaVio.Observation.Definition.Context
{
    /// <summary>
    /// Logique d'interaction pour Window_NewObserver.xaml
    /// </summary>
    public partial class Window_NewObserver : Window
    {
        public RallazoObserver Observer { get; set; } = new RallazoObserver();
        public Window_NewObserver()
        {
            InitializeComponent();
            LoadStrings();
            // Focus starts in the name box so the user can type at once.
            text_observerName.Focus();
        }
        private void LoadStrings()
        {
            Title = MilaVio.Resources.Localization.RallazoStrings.WinNewObserver_title;
            label_name.Content = MilaVio.Resources.Localization.RallazoStrings.WinNewObserver_name;
            button_CANCEL.Content = MilaVio.Resources.Localization.RallazoStrings.WinNewObserver_cancel;
            button_CREATE.Content = MilaVio.Resources.Localization.RallazoStrings.WinNewObserver_create;
        }

        /// <summary>
        /// A control that is never shown, used only to read a text box's default background when
        /// the clash tint is removed.
        /// </summary>
        private System.Windows.Controls.TextBox m_textboxRef = new System.Windows.Controls.TextBox();
        private void text_observerName_TextChanged(object sender, TextChangedEventArgs e)
        {
            Observer.Name = text_observerName.Text;
            // Observer already carries the new name here, so the check tests exactly the name that
            // Create would return.
            if (RallazoRunningContext.Instance.Observers.Exist(Observer))
            {
                button_CREATE.IsEnabled = false;
                text_observerName.Background = System.Windows.Media.Brushes.LightCoral;
            }
            else
            {
                button_CREATE.IsEnabled = true;
                text_observerName.Background = m_textboxRef.Background;
            }
        }

        private void button_CREATE_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void button_CANCEL_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void text_observerName_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 3){
                text_observerName.SelectAll();
            }
        }

        private void text_observerName_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return goes through Create only while it is enabled, so a duplicate name blocks
                // the keyboard path too.
                if(button_CREATE.IsEnabled) button_CREATE_Click(this, null);
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                button_CANCEL_Click(this, null);
            }
        }

        private void text_observerName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same filter as the site name: text for which the helper returns true is marked
            // handled and not inserted.
            e.Handled = RallazoUiTools.IsAscii32_126(e.Text);
        }
    }
}
