/*
 * Edits one object's position, a PointD held as the DataContext, through X and Y text boxes, with
 * an optional id label above them. SetDataContext writes both coordinates with the current
 * culture. Each TextChanged handler passes a local copy of its coordinate to TextboxTextChanged.
 * When a changed value comes back, the handler writes it into the PointD and raises DataUpdated.
 * Unparsable text reverts to the stored coordinate in the same culture, and an empty box is left
 * for the user to retype.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using MilaVio.Resources.Localization;
using MilaVio.Common.Units;

namespace MilaVio.Observation.Process.Step.Photometry
{
    /// <summary>
    /// Logique d'interaction pour UserControl_PhotometryObjectParams.xaml
    /// </summary>
    public partial class UserControl_PhotometryObjectParams : UserControl
    {
        public event EventHandler DataUpdated;
        
        /// <summary>
        /// Setting an empty string collapses the label, so an unnamed object takes no space; the
        /// getter returns the label content as text.
        /// </summary>
        public string ID
        {
            get
            {
                return label_id.Content.ToString();
            }
            set
            {
                label_id.Visibility = (value.Length == 0) ? Visibility.Collapsed : Visibility.Visible;
                label_id.Content = value;
            }
        }

        /// <summary>
        /// Null when the DataContext is not a PointD; the text handlers assume it is set.
        /// </summary>
        private PointD OBJECT_POSITION
        {
            get { return this.DataContext as PointD; }
        }

        public UserControl_PhotometryObjectParams()
        {
            InitializeComponent();

            LoadStrings();
        }

        private void LoadStrings()
        {
            label_header.Content = RallazoStrings.UC_PhotomObjParams_header;
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        private void NotifyDataUpdated()
        {
            if (DataUpdated != null)
                DataUpdated(this, new EventArgs());
        }
        
        /// <summary>
        /// Only true recolours, to white labels and aquamarine text on transparent boxes; false
        /// keeps the existing look.
        /// </summary>
        public void SetColor(bool workingToolColors)
        {
            if (workingToolColors)
            {
                label_id.Foreground = label_header.Foreground = label_x.Foreground = label_y.Foreground = Brushes.White;
                textbox_posX.Foreground = textbox_posY.Foreground = Brushes.Aquamarine;
                textbox_posX.Background = textbox_posY.Background = Brushes.Transparent;
            }
        }

        /// <summary>
        /// The Text assignments below raise TextChanged, but the values parse back equal, so no
        /// DataUpdated is sent.
        /// </summary>
        public void SetDataContext(PointD objectPosition)
        {
            this.DataContext = objectPosition;
            if (OBJECT_POSITION == null)
                return;

            // Written with the current culture, as is reverted text.
            textbox_posX.Text = OBJECT_POSITION.X.ToString();
            textbox_posY.Text = OBJECT_POSITION.Y.ToString();
        }

        /// <summary>
        /// Returns true only when the text parses with the current culture and differs from value,
        /// leaving the write-back and notification to the caller. With 3.5 stored and "x" typed,
        /// the box is reset to 3.5 in the current culture and false is returned. Empty text returns
        /// false unchanged.
        /// </summary>
        bool TextboxTextChanged(TextBox textbox, ref double value)
        {
            double s;
            if (double.TryParse(textbox.Text, out s))
            {
                if (value != s)
                {
                    value = s;
                    return true;
                }
            }

            else if (textbox.Text.Length > 0)
                textbox.Text = value.ToString(CultureInfo.CurrentCulture);

            return false;
        }

        private void textbox_posX_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The coordinate goes through a local for the ref call and is stored on the PointD
            // only when the helper reports a change.
            double d = this.OBJECT_POSITION.X;
            if (TextboxTextChanged(this.textbox_posX, ref d))
            {
                this.OBJECT_POSITION.X = d;
                NotifyDataUpdated();
            }
        }

        private void textbox_posY_TextChanged(object sender, TextChangedEventArgs e)
        {
            double d = this.OBJECT_POSITION.Y;
            if (TextboxTextChanged(this.textbox_posY, ref d))
            {
                this.OBJECT_POSITION.Y = d;
                NotifyDataUpdated();
            }
        }
    }
}
