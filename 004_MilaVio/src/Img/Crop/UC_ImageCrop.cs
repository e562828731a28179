/*
 * Edits one set of crop values (start X and Y, width, height, and separate horizontal and vertical
 * enable flags) through four text boxes and two check boxes. SetCrop loads a parameters object
 * into the fields. Any text edit or check box click runs WarnSetButton, which compares the fields
 * with that object and highlights and enables the set button when they differ. Pressing the button
 * writes the fields back into the same object through UpdateFromUI, resets the button and raises
 * CroppingValuesChanged. Start positions are shown one-based and stored zero-based.
 */
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MilaVio.Img.Crop
{
    /// <summary>
    /// Logique d'interaction pour UC_ImageCrop.xaml
    /// </summary>
    public partial class UC_ImageCrop : UserControl
    {
        /// <summary>
        /// Raised only from a real button click, with the control's own Crop object as argument, so
        /// a handler that keeps the reference sees the changes of later presses unless SetCrop
        /// replaces the object.
        /// </summary>
        public event EventHandler<ImageCroppingParameters> CroppingValuesChanged;

        /// <summary>
        /// Write-only; hiding uses Collapsed, so the button also gives up its layout space.
        /// </summary>
        public Boolean ShowSetButton
        {
            set { button_set.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        private ImageCroppingParameters Crop { get; set; } = new ImageCroppingParameters();

        /// <summary>
        /// Background the set button returns to after its highlight; the constructor captures it
        /// from the button as defined in XAML.
        /// </summary>
        private System.Windows.Media.Brush m_default_background = Brushes.Transparent;

        public UC_ImageCrop()
        {
            InitializeComponent();
            m_default_background = button_set.Background;

            LoadStrings();
        }

        private void LoadStrings()
        {
            checkbox_crop_x.Content = RallazoStrings.WinCamConf_buttonCropHorizontal;
            checkbox_crop_y.Content = RallazoStrings.WinCamConf_buttonCropVertical;
            label_x.Content = RallazoStrings.WinCamConf_label_X;
            label_y.Content = RallazoStrings.WinCamConf_label_Y;
            label_width.Content = RallazoStrings.WinCamConf_label_width;
            label_height.Content = RallazoStrings.WinCamConf_label_height;
        }

        public void SetCrop(ImageCroppingParameters crop)
        {
            // The given object is kept as is, and UpdateFromUI later writes into it.
            Crop = crop;

            if (Crop != null)
            {
                // Stored values are zero-based and shown one-based, so StartX 0 appears as 1.
                textbox_crop_start_x.Text = (Crop.StartX + 1).ToString();
                textbox_crop_start_y.Text = (Crop.StartY + 1).ToString();

                textbox_crop_width.Text = Crop.Width.ToString();
                textbox_crop_height.Text = Crop.Height.ToString();

                checkbox_crop_x.IsChecked = Crop.HorizontalCropEnabled;
                checkbox_crop_y.IsChecked = Crop.VerticalCropEnabled;

                // Each Text assignment above fires a TextChanged handler while the other fields
                // still hold old values, which can light up the button. Calling the click handler
                // with a null sender writes the fields back and resets the button, and the sender
                // check keeps it from raising the event.
                button_set_Click(null, null);
            }
            else
            {
                // With no object, WarnSetButton returns at once, so clearing the fields leaves the
                // button as it was.
                textbox_crop_start_x.Text = "";
                textbox_crop_start_y.Text = "";

                textbox_crop_width.Text = "";
                textbox_crop_height.Text = "";

                checkbox_crop_x.IsChecked = false;
                checkbox_crop_y.IsChecked = false;
            }
        }

        private void UpdateFromUI()
        {
            Crop.Duplicate();

            // A valid entry is shifted back to zero-based, so typing 10 stores 9. Unparsable text,
            // such as an empty box, is overwritten with the stored value, so a bad field keeps its
            // old value.
            if (Int32.TryParse(textbox_crop_start_x.Text, out int start_x))
                Crop.StartX = start_x - 1;
            else
                textbox_crop_start_x.Text = (Crop.StartX + 1).ToString();

            if (Int32.TryParse(textbox_crop_start_y.Text, out int start_y))
                Crop.StartY = start_y - 1;
            else
                textbox_crop_start_y.Text = (Crop.StartY + 1).ToString();

            if (Int32.TryParse(textbox_crop_width.Text, out int width))
                Crop.Width = width;
            else
                textbox_crop_width.Text = Crop.Width.ToString();

            if (Int32.TryParse(textbox_crop_height.Text, out int height))
                Crop.Height = height;
            else
                textbox_crop_height.Text = Crop.Height.ToString();

            // IsChecked is read with .Value, so the check boxes must never be left in the
            // indeterminate (null) state.
            Crop.HorizontalCropEnabled = checkbox_crop_x.IsChecked.Value;
            Crop.VerticalCropEnabled = checkbox_crop_y.IsChecked.Value;
        }

        private void checkbox_crop_x_Click(object sender, RoutedEventArgs e)
        {
            WarnSetButton();
        }

        private void checkbox_crop_y_Click(object sender, RoutedEventArgs e)
        {
            WarnSetButton();
        }

        /// <summary>
        /// Only ever turns the highlight on. It stays on, even if the fields are changed back,
        /// until the set button is pressed or SetCrop runs. Unparsable text counts as no change.
        /// </summary>
        private void WarnSetButton()
        {
            if (Crop == null)
                return;

            Boolean changed = false;

            if (Int32.TryParse(textbox_crop_start_x.Text, out int start_x) && start_x - 1 != Crop.StartX)
                changed = true;

            if (Int32.TryParse(textbox_crop_start_y.Text, out int start_y) && start_y - 1 != Crop.StartY)
                changed = true;

            if (Int32.TryParse(textbox_crop_width.Text, out int width) && width != Crop.Width)
                changed = true;

            if (Int32.TryParse(textbox_crop_height.Text, out int height) && height != Crop.Height)
                changed = true;

            if (Crop.HorizontalCropEnabled != checkbox_crop_x.IsChecked.Value)
                changed = true;

            if (Crop.VerticalCropEnabled != checkbox_crop_y.IsChecked.Value)
                changed = true;

            if (changed)
            {
                button_set.Background = Brushes.LightCoral;
                button_set.IsEnabled = true;
            }
        }

        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            UpdateFromUI();

            button_set.Background = m_default_background;
            button_set.IsEnabled = false;

            // A null sender marks the call from SetCrop, which must not report the just-loaded
            // values as a change.
            if (sender != null)
                CroppingValuesChanged?.Invoke(sender, Crop);
        }

        private void textbox_cropX1_TextChanged(object sender, TextChangedEventArgs e)
        {
            WarnSetButton();
        }

        private void textbox_cropX2_TextChanged(object sender, TextChangedEventArgs e)
        {
            WarnSetButton();
        }

        private void textbox_cropY1_TextChanged(object sender, TextChangedEventArgs e)
        {
            WarnSetButton();
        }

        private void textbox_cropY2_TextChanged(object sender, TextChangedEventArgs e)
        {
            WarnSetButton();
        }
    }
}
