/*
 * Edits the photometry aperture settings of a ProcessStepParams_Photometry object: the object
 * circle diameter, the inner and outer ring diameters and an integer oversampling factor.
 * SetDataContext stores the object as the DataContext and fills four text boxes with its values.
 * Each box's TextChanged handler parses the text and writes the result straight into the matching
 * field of that object by ref. DataUpdated is raised only when the stored value changes.
 * Unparsable text is replaced by the stored value, while an empty box is left alone. The handlers
 * dereference PHOTOMETRY_DATA, so a data context of this type has to be set before the boxes are
 * edited.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using MilaVio.Resources.Localization;
using MilaVio.Observation.Process.Params;

namespace MilaVio.Observation.Process.Step.Photometry
{
    /// <summary>
    /// Logique d'interaction pour UserControl_PhotometryData.xaml
    /// </summary>
    public partial class UserControl_PhotometryData : UserControl
    {
        /// <summary>
        /// Raised only after a parsed value differs from the stored one and has been written into
        /// the data object, never for reverted or unchanged text.
        /// </summary>
        public event EventHandler DataUpdated;
        
        /// <summary>
        /// Read from DataContext on every access; null when no context is set or it is of another
        /// type.
        /// </summary>
        private ProcessStepParams_Photometry PHOTOMETRY_DATA
        {
            get { return this.DataContext as ProcessStepParams_Photometry; }
        }

        public UserControl_PhotometryData()
        {
            InitializeComponent();

            label_object.Content = RallazoStrings.UC_PhotometryDataObjDiameter;
            label_crownInner.Content = RallazoStrings.UC_PhotometryDataCrownInnerDiam;
            label_crownOuter.Content = RallazoStrings.UC_PhotometryDataCrownOuterDiam;
            label_oversampling.Content = RallazoStrings.UCPolPhotometryData_oversampling;
        }

        private void NotifyDataUpdated()
        {
            if (DataUpdated != null)
                DataUpdated(this, new EventArgs());
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Passing false leaves the current colours untouched; there is no path back to other
        /// colours here.
        /// </summary>
        public void SetColor(bool workingToolColors)
        {
            if (workingToolColors)
            {
                this.label_oversampling.Foreground = this.label_crownInner.Foreground = this.label_crownInnerUnit.Foreground = this.label_crownOuter.Foreground = this.label_crownOuterUnit.Foreground = this.label_object.Foreground = this.label_objectUnit.Foreground = Brushes.White;
                this.textbox_oversampling.Foreground = this.textbox_objCircleDiameter.Foreground = this.textbox_ringExternalDiameter.Foreground = this.textbox_ringInternalDiameter.Foreground = Brushes.Aquamarine;
                this.textbox_oversampling.Background = this.textbox_objCircleDiameter.Background = this.textbox_ringExternalDiameter.Background = this.textbox_ringInternalDiameter.Background = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Setting each Text raises TextChanged, but the text parses back to the stored value, so
        /// no DataUpdated follows; for example a Circle of 12.5 is written as "12.5", read as 12.5
        /// and compared equal.
        /// </summary>
        public void SetDataContext(ProcessStepParams_Photometry source)
        {
            this.DataContext = source;
            // A null source or one of another type leaves the boxes showing whatever they held
            // before.
            if (PHOTOMETRY_DATA == null)
                return;
            textbox_objCircleDiameter.Text = PHOTOMETRY_DATA.Circle.ToString(CultureInfo.InvariantCulture);
            textbox_ringInternalDiameter.Text = PHOTOMETRY_DATA.RingInner.ToString(CultureInfo.InvariantCulture);
            textbox_ringExternalDiameter.Text = PHOTOMETRY_DATA.RingOuter.ToString(CultureInfo.InvariantCulture);
            textbox_oversampling.Text = PHOTOMETRY_DATA.OversamplingFactor.ToString();
        }

        /// <summary>
        /// The ref parameter lets one routine update whichever of the three double fields a handler
        /// passes. Invalid text such as "abc" over a stored 8 is reset to "8". That raises
        /// TextChanged once more, this time parsing to an equal value and stopping. An empty box
        /// fails both parses and is kept empty.
        /// </summary>
        void TextboxTextChanged(TextBox textbox, ref double photometryData)
        {
            double s;
            // Parses with the invariant culture, matching the text the boxes are filled with, and
            // falls back to the current culture for text typed with its decimal separator.
            if (double.TryParse(textbox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out s) || double.TryParse(textbox.Text, out s))
            {
                // Exact comparison: retyping the same number, or the reverted text, neither writes
                // nor notifies.
                if (photometryData != s)
                {
                    photometryData = s;
                    NotifyDataUpdated();
                }
            }
            else if (textbox.Text.Length > 0)
                textbox.Text = photometryData.ToString(CultureInfo.InvariantCulture);
        }

        private void textbox_objCircleDiameter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Passing the field by ref makes the edit land directly in the shared params object
            // held as DataContext.
            TextboxTextChanged(this.textbox_objCircleDiameter, ref PHOTOMETRY_DATA.Circle);
        }

        private void textbox_ringInternalDiameter_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextboxTextChanged(this.textbox_ringInternalDiameter, ref PHOTOMETRY_DATA.RingInner);
        }
        
        private void textbox_ringExternalDiameter_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextboxTextChanged(this.textbox_ringExternalDiameter, ref PHOTOMETRY_DATA.RingOuter);
        }

        /// <summary>
        /// Oversampling is an int parsed with the current culture, so text like "2.5" fails and is
        /// reverted to the stored factor, while an empty box is left as is.
        /// </summary>
        private void textbox_c_TextChanged(object sender, TextChangedEventArgs e)
        {
            int i;
            if (int.TryParse(textbox_oversampling.Text, out i))
            {
                if (PHOTOMETRY_DATA.OversamplingFactor != i)
                {
                    PHOTOMETRY_DATA.OversamplingFactor = i;
                    NotifyDataUpdated();
                }
            }
            else if (textbox_oversampling.Text.Length > 0)
                textbox_oversampling.Text = PHOTOMETRY_DATA.OversamplingFactor.ToString(CultureInfo.InvariantCulture);

        }
    }
}
