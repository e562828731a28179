/*
 * Edits one RallazoCalibration through a checkbox and a note textbox, writing each change directly
 * into that object. It raises OnStatusChanged when an edit can change the calibration's status,
 * and also whenever the note loses focus. SetCalibration replaces the edited object. Refresh
 * copies its values to the checkbox and the note highlight, but only once the control is loaded,
 * so UserControl_Loaded runs it again.
 */
using System;
using System.Windows.Media;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace MilaVio.Observation.Process
{
    /// <summary>
    /// Logique d'interaction pour UserControl_calibration.xaml
    /// </summary>
    public partial class UserControl_calibration : UserControl
    {
        /// <summary>
        /// Starts as a default instance so the handlers have an object to write to before
        /// SetCalibration is called.
        /// </summary>
        protected RallazoCalibration Calibration { get; set; }
        public event EventHandler OnStatusChanged;

        private Brush brushOriginalTextboxBackground { get; set; }
        public UserControl_calibration()
        {
            this.Calibration = new RallazoCalibration();

            InitializeComponent();

            LoadStrings();

            // Captured before any Refresh can paint the box orange, so Refresh can restore it.
            brushOriginalTextboxBackground = this.textbox_note.Background;

        }


        private void LoadStrings()
        {
           
            this.checkbox_useImageBasket.Content = MilaVio.Resources.Localization.RallazoStrings.UCCalibration_Use;

            this.label_note.Content = MilaVio.Resources.Localization.RallazoStrings.UCCalibration_note;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        private void NotifyStatusChanged()
        {
            if (this.OnStatusChanged != null)
                this.OnStatusChanged(this, new EventArgs());
        }

        /// <summary>
        /// Mise à jour de la source des données
        /// </summary>
        /// <param name="p_inCalibration"></param>
        public void SetCalibration(RallazoCalibration p_inCalibration)
        {
            // Reference comparison: passing the object already shown skips the DataContext change
            // and the refresh.
            if (this.Calibration != p_inCalibration)
            {
                this.Calibration = p_inCalibration;
                this.DataContext = this.Calibration;

                this.Refresh();
            }
        }

        /// <summary>
        /// mise à jour de l'affichage
        /// </summary>

        protected void Refresh()
        {
            // The Loaded handler repeats this refresh, so a calibration set before loading is
            // still displayed. A null calibration leaves the display untouched.
            if (this.IsLoaded == true && this.Calibration != null)
            {
                // Setting a different value fires the Checked or Unchecked handler, which finds
                // UseImage already equal and neither prompts nor notifies.
                if (checkbox_useImageBasket.IsChecked != this.Calibration.UseImage)
                    checkbox_useImageBasket.IsChecked = this.Calibration.UseImage;
               

               // The note box turns orange whenever the image is not used, the only case in which
               // Status depends on the note.
               if (this.Calibration.UseImage == false)
                {
                    this.textbox_note.Background = Brushes.Orange;
                }
                else
                    this.textbox_note.Background = this.brushOriginalTextboxBackground;           
            }
        }

        private void checkbox_useImageBasket_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Calibration.UseImage == false)
            {
                this.Calibration.UseImage = true;
                NotifyStatusChanged();
            }
        }

        /// <summary>
        /// Turning the image off needs confirmation. On Cancel the box is re-checked, which runs
        /// the Checked handler; UseImage is still true there, so nothing is notified.
        /// </summary>
        private void checkbox_useImageBasket_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.Calibration.UseImage == true)
            {
                if (MessageBox.Show(MilaVio.Resources.Localization.RallazoStrings.UCCalibration_warn, MilaVio.Resources.Localization.RallazoStrings.UCCalibration_question, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    this.Calibration.UseImage = false;
                    NotifyStatusChanged();
                }
                else
                    checkbox_useImageBasket.IsChecked = true;
            }
        }

        private void textbox_note_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.Calibration.Note != this.textbox_note.Text)
            {
                int iLength = this.Calibration.Note.Length;
                this.Calibration.Note = this.textbox_note.Text;

                // Notifies only when the note crosses between empty and non-empty, the boundary
                // Status uses. "" to "a" notifies, "a" to "ab" does not, and "ab" to "" does.
                if (iLength == 0 || this.textbox_note.Text.Length == 0)
                    NotifyStatusChanged();
            }
        }

        private void textbox_note_LostFocus(object sender, RoutedEventArgs e)
        {
            NotifyStatusChanged();
        }

        private void textbox_note_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // A triple click selects the whole note.
            if (e.ClickCount == 3)
                this.textbox_note.SelectAll();

        }
    }
}
