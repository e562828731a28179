/*
 * Shows five polynomial coefficients and an RMS value in text boxes and lets the user edit the
 * coefficients. SetSource stores the array and RMS, then UpdateCoefficients_Text formats each
 * coefficient by its size, with a full-precision tooltip, or shows "-" where the array has no
 * entry. When a coefficient box loses focus, textbox_coefChanged parses it and writes the value
 * into Coefs. It then raises CoefficientChanged with the current Coefs and RMS.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using MilaVio.Algorithms;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;

namespace MilaVio.Observation.Process.Step.CalibX
{
    /// <summary>
    /// Logique d'interaction pour UC_Polynomial.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public partial class UC_Polynomial : UserControl
    {
        // ----------------------------------------------------------------------------------------------------------------------
        // Constants
        /// <summary>Precision in UI display for numbers</summary>
        private static readonly int s_numberDisplayPrecisionDigit = 2; // base 10 exponent (3->1.e-3), INT!
        /// <summary>Power of 10 from s_numberDisplayPrecisionDigit</summary>
        private static double s_numberDisplayPrecision = Math.Pow(10, -s_numberDisplayPrecisionDigit);
        /// <summary>Standard number format</summary>
        private static string s_NumberFormatSimple;
        /// <summary>Scientific number format</summary>
        private static string s_NumberFormatScientific;

        // ----------------------------------------------------------------------------------------------------------------------
        // Events
        /// <summary>Coefficients have been updated by the use</summary>
        public event Manual.PolynomialCoefChangedEventHandler CoefficientChanged;

        // ----------------------------------------------------------------------------------------------------------------------
        // Fields
        private Brush m_brushBackground;

        // ----------------------------------------------------------------------------------------------------------------------
        // Properties
        /// <summary>Polynomial coefficients</summary>
        public double[] Coefs { get; private set; }

        /// <summary>Root Mean Square (deviation)</summary>
        private double RMS { get; set; }

        // ----------------------------------------------------------------------------------------------------------------------
        // Constructor(s)
        public UC_Polynomial()
        {
            // With a precision of 2 digits this builds "0.##" and "0.##e+0"; the static fields are
            // rebuilt by every instance but always get the same strings.
            s_NumberFormatSimple = "0.";
            for (int i = 0; i < s_numberDisplayPrecisionDigit; i++)
            {
                s_NumberFormatSimple += "#";
            }
            s_NumberFormatScientific = s_NumberFormatSimple + "e+0";

            // The background is read after InitializeComponent because textbox_coef0 exists only
            // from then on; the same brush restores all five boxes.
            InitializeComponent();

            this.m_brushBackground = textbox_coef0.Background;
        }

        // ----------------------------------------------------------------------------------------------------------------------
        // Public methods

        public bool ShowRMS
        {
            set
            {
                // Passing true shows the RMS panel and false collapses it.
                this.panel_rms.Visibility = (value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            }
        }

        public void SetSource(double[] coefficients, double rms)
        {
            // Stores the caller's array by reference, so later edits write into that array until
            // textbox_coefChanged has to replace it with a longer one.
            Coefs = coefficients;
            RMS = rms;
            UpdateCoefficients_Text();
        }


        private void NotifyCoefficientChanged()
        {
            // Sends the current Coefs array and RMS, not only the value that changed.
            if (CoefficientChanged != null) { CoefficientChanged(this, new Manual.CalibXCoefChangedEventArgs(Coefs, RMS)); }
        }

        // ----------------------------------------------------------------------------------------------------------------------
        // Private methods

        public void UpdateCoefficients_Text()
        {
            // Returns without doing anything before initialization, because the text boxes are not
            // created yet.
            if (!IsInitialized) { return; }

            this.textbox_coef0.Text = GetCoefUiString(0);
            this.textbox_coef0.ToolTip = GetCoefToolTipString(0);
            this.textbox_coef1.Text = GetCoefUiString(1);
            this.textbox_coef1.ToolTip = GetCoefToolTipString(1);
            this.textbox_coef2.Text = GetCoefUiString(2);
            this.textbox_coef2.ToolTip = GetCoefToolTipString(2);
            this.textbox_coef3.Text = GetCoefUiString(3);
            this.textbox_coef3.ToolTip = GetCoefToolTipString(3);
            this.textbox_coef4.Text = GetCoefUiString(4);
            this.textbox_coef4.ToolTip = GetCoefToolTipString(4);

            // NaN and exactly 0 both show "-". Values above 0.0005 use three decimals, e.g.
            // 0.01234 shows "0.012". Smaller ones use scientific form, e.g. 0.0002 shows "2e-4",
            // so they do not round to "0".
            if (double.IsNaN(RMS) || RMS == 0) { this.label_rms_value.Content = "-"; }
            else if (RMS > 0.0005) { this.label_rms_value.Content = RMS.ToString("0.###"); }
            else { this.label_rms_value.Content = RMS.ToString("0.e0"); }
        }

        private string GetCoefUiString(int index)
        {
            // Missing entries show "-", so a three-element array leaves boxes 3 and 4 as "-".
            if (Coefs == null || Coefs.Length <= index) { return "-"; }
            double val = Coefs[index];
            string strFormat = "0";

            // Values of at least 0.01 in magnitude use "0.##", e.g. 12.3456 shows "12.35". Smaller
            // non-zero values switch to scientific form, e.g. 0.004 shows "4e-3".
            if (val == 0) { strFormat = "0"; }
            else if (Math.Abs(val) >= s_numberDisplayPrecision) { strFormat = s_NumberFormatSimple; }
            else { strFormat = s_NumberFormatScientific; }

            return val.ToString(strFormat);
        }
        private string GetCoefToolTipString(int index)
        {
            // The tooltip shows the unrounded value, so the precision hidden by the box text stays
            // visible.
            if (Coefs == null || Coefs.Length <= index) { return ""; }
            return Coefs[index].ToString();
        }

        /// <summary> set theis.coeff[coefIndex] if value of textbox is valid (or set color error)</summary>
        /// <param name="source">textbox ui</param>
        /// <param name="coefIndex">coeff index</param>
        /// <returns>True if data is valid</returns>
        private bool textbox_coefChanged(TextBox source, int coefIndex)
        {
            // Empty text returns false without changing the background or the array.
            if (source.Text.Length == 0) { return false; }
            double val;

            // Grows the array to fit the index, copying the existing values and filling the rest
            // with zero. For example, length 2 and index 4 give length 5. This happens before
            // parsing, so invalid text still leaves the array enlarged.
            if(Coefs == null || coefIndex >= Coefs.Length)
            {
                var dTemp = new double[coefIndex + 1];
                if (Coefs != null) { Coefs.CopyTo(dTemp, 0); }
                Coefs = dTemp;
            }

            // Text that fails to parse, or parses to NaN, is marked light coral and leaves Coefs
            // unchanged.
            if (!RallazoConvert.TryParse(source.Text, out val) || double.IsNaN(val))
            {
                if (this.m_brushBackground != null) { source.Background = Brushes.LightCoral; }
                return false;
            }
            else
            {
                // Compared with the rounded display string so that leaving a box untouched keeps
                // full precision. If 12.3456 is shown as "12.35" and focus leaves without an edit,
                // nothing is written and no event fires.
                if (GetCoefUiString(coefIndex) != source.Text)
                {
                    Coefs[coefIndex] = val;
                    NotifyCoefficientChanged();
                }
                // Valid text clears any earlier coral marking, whether or not a new value was
                // stored.
                if (this.m_brushBackground != null) { source.Background = this.m_brushBackground; }
                return true;
            }
        }

        /// <summary>
        /// Each of the five LostFocus handlers passes its own box and fixed index 0 to 4, so
        /// editing takes effect only when focus leaves, not on each keystroke.
        /// </summary>
        private void textbox_coef0_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            textbox_coefChanged(this.textbox_coef0, 0);
        }
        private void textbox_coef1_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            textbox_coefChanged(this.textbox_coef1, 1);
        }
        private void textbox_coef2_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            textbox_coefChanged(this.textbox_coef2, 2);
        }
        private void textbox_coef3_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            textbox_coefChanged(this.textbox_coef3, 3);
        }
        private void textbox_coef4_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            textbox_coefChanged(this.textbox_coef4, 4);
        }
    }
}
