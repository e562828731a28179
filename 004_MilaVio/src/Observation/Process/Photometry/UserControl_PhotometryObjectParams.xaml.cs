/*
 * Shows and edits an X/Y position held as a PointD in the control's DataContext. SetDataContext
 * stores the point and writes its coordinates into two text boxes. Each box's TextChanged handler
 * parses the text back into the point and raises DataUpdated only when the parsed number differs
 * from the stored one. Text that is not empty but does not parse is replaced by the last stored
 * value, while empty text leaves the point unchanged.
 */
using MilaVio.Common.Process;
using MilaVio.Common.Units;
using MilaVio.Img;
using MilaVio.Img.RallazoFilter;
using MilaVio.Resources.Localization;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MilaVio.Observation.Process.Photometry
{
    public partial class UserControl_PhotometryObjectParams : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Null whenever the DataContext is not a PointD; the TextChanged handlers check it before
        /// reading.
        /// </summary>
        private PointD OBJECT_POSITION
        {
            get { return this.DataContext as PointD; }
        }

        public event EventHandler DataUpdated;

        public string ID
        {
            get { return label_id.Content.ToString(); }
            set
            {
                // An empty ID collapses the label, so no blank row is left in the layout.
                label_id.Visibility = value.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
                label_id.Content = value; 
            }
        }

        #region GRAPHIC
        public UserControl_PhotometryObjectParams()
        {
            InitializeComponent();
            LoadStrings();
        }

        void LoadStrings()
        {
            label_header.Content = RallazoStrings.UC_PhotomObjParams_header;
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }


        #endregion

        private void NotifyDataUpdated()
        {
            if (DataUpdated != null)
                DataUpdated(this, new EventArgs());
        }

        public void SetColor(bool workingToolColors)
        {
            // Only the true case restyles the control; passing false leaves whatever colors are
            // already set.
            if (workingToolColors)
            {
                Brush red = Brushes.Aquamarine;
                textbox_posX.Foreground = textbox_posY.Foreground = red;
                label_id.Foreground = label_header.Foreground = label_x.Foreground = label_y.Foreground = Brushes.White;

                textbox_posX.Background = textbox_posY.Background = Brushes.Transparent;
            }
        }

        public void SetDataContext(PointD objectPosition)
        {
            // The DataContext is set first because OBJECT_POSITION reads it back. If the argument
            // is not a PointD, the text boxes keep showing their previous values.
            this.DataContext = objectPosition; 

            if (OBJECT_POSITION == null)
                return;

            // Setting Text raises the TextChanged handlers, which now see the new point. They
            // notify only if the parsed text differs from the value just written.
            textbox_posX.Text = OBJECT_POSITION.X.ToString();
            textbox_posY.Text = OBJECT_POSITION.Y.ToString(); 
        }

        /// <summary>
        /// Returns true and updates value only when the text parses to a different number. For
        /// example, with value 12.5: "13" sets value to 13 and returns true. "12.5a" rewrites the
        /// box to "12.5", which re-enters the handler, parses equal and returns false. "" returns
        /// false and leaves the box empty.
        /// </summary>
        private bool TextboxTextChanged(System.Windows.Controls.TextBox textbox, ref double value)
        {
            double val;

            if (!double.TryParse(textbox.Text, out val))
            {
                // 1 char at least, but not valid : restore value
                if (textbox.Text.Length > 0)
                    textbox.Text = value.ToString();
                return false;
            }

            if (value != val)
            {
                value = val;
                return true;
            }
            return false;
        }

        private void textbox_posX_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (OBJECT_POSITION == null)
                return;
            // The current coordinate is both the fallback written back for invalid text and the
            // baseline used to detect a real change.
            double val = OBJECT_POSITION.X; 
            if (TextboxTextChanged(textbox_posX, ref val))
            {
                OBJECT_POSITION.X = val; 
                NotifyDataUpdated();
            }
        }

        private void textbox_posY_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (OBJECT_POSITION == null)
                return;
            double val = OBJECT_POSITION.Y;
            if (TextboxTextChanged(textbox_posY, ref val))
            {
                OBJECT_POSITION.Y = val;
                NotifyDataUpdated();
            }
        }

    }
}
