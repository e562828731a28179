/*
 * Shows up to five polynomial coefficients in text boxes and lets the user edit them. SetSource
 * stores the caller's array and fills the boxes. When a box loses focus, its text is parsed and
 * written into the array at that box's index, and CoefficientChanged is raised with the array.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MilaVio.Common.Tools;

namespace MilaVio.Observation.Process.Dispersion
{
    public partial class UC_Polynomial : UserControl
    {
        /// <summary>
        /// Built in the constructor from s_numberDisplayPrecisionDigit. With 2 digits the simple
        /// format is "0.##" and the scientific one is "0.##e+0".
        /// </summary>
        private static string s_NumberFormatSimple;
        private static string s_NumberFormatScientific;
        private static readonly int s_numberDisplayPrecisionDigit = 2;
        /// <summary>
        /// GetCoefUiString switches to scientific form below this threshold. With 2 digits it is
        /// 10^-2 = 0.01.
        /// </summary>
        private static double s_numberDisplayPrecision = Math.Pow(10, -s_numberDisplayPrecisionDigit);

        /// <summary>
        /// Background of the first coefficient box, captured after InitializeComponent. It is used
        /// to clear the error color on every box.
        /// </summary>
        private Brush m_brushBackground;

        public UC_Polynomial()
        {
            s_NumberFormatSimple = "0.";
            for (int i = 0; i < s_numberDisplayPrecisionDigit; i++)
            {
                s_NumberFormatSimple += "#";
            }
            s_NumberFormatScientific = s_NumberFormatSimple + "e+0";

            InitializeComponent();
            m_brushBackground = textbox_coef0.Background;
        }

        private double[] Coefs { get; set; }
        public event CalibXCoefChangedEventHandler CoefficientChanged;
        public void SetSource(double[] p_calibX)
        {
            // The array reference is kept, not copied, so edits within its length write into the
            // caller's array.
            Coefs = p_calibX;
            UpdateCalibText();
        }
        private void NotifyCoefficientChanged()
        {
            CoefficientChanged?.Invoke(this, new CalibXCoefChangedEventArgs(Coefs));
        }

        public void UpdateCalibText()
        {
            // Skipped until the control is initialized. A null array, or an index past its end,
            // leaves that box empty.
            if (!this.IsInitialized) { return; }
            textbox_coef0.Text = GetCoefUiString(0);
            textbox_coef0.ToolTip = GetCoefToolTipString(0);

            textbox_coef1.Text = GetCoefUiString(1);
            textbox_coef1.ToolTip = GetCoefToolTipString(1);

            textbox_coef2.Text = GetCoefUiString(2);
            textbox_coef2.ToolTip = GetCoefToolTipString(2);

            textbox_coef3.Text = GetCoefUiString(3);
            textbox_coef3.ToolTip = GetCoefToolTipString(3);

            textbox_coef4.Text = GetCoefUiString(4);
            textbox_coef4.ToolTip = GetCoefToolTipString(4);
        }
        private string GetCoefUiString(int index)
        {
            if (Coefs == null || Coefs.Length <= index)
            {
                return "";
            }
            string toStr = s_NumberFormatSimple;
            // Any value under 0.01, negatives included, uses scientific form. For example, 0.0034
            // shows as "3.4e-3" and -5 as "-5e+0", while 1.237 shows as "1.24".
            if (Coefs[index] < s_numberDisplayPrecision)
            {
                toStr = s_NumberFormatScientific;
            }
            return Coefs[index].ToString(toStr);
        }
        private string GetCoefToolTipString(int index)
        {
            if (Coefs == null || Coefs.Length <= index)
            {
                return "";
            }
            // The tooltip gives the full "G" value because the box text is rounded.
            return Coefs[index].ToString("G");
        }
        private bool textbox_coefChanged(TextBox source, int coefIndex)
        {
            // UI -> null
            if (source.Text.Length == 0)
            {
                return false;
            }

            // The array grows to coefIndex + 1 before parsing, with zeros past the old values, so
            // even a bad entry lengthens it. A new array also stops sharing with the one passed to
            // SetSource.
            if (Coefs == null || coefIndex >= Coefs.Length)
            {
                double[] tempArray = new double[coefIndex + 1];
                if (Coefs != null)
                {
                    Coefs.CopyTo(tempArray, 0);
                }
                Coefs = tempArray;
            }

            // UI -> bad
            if (!RallazoConvert.TryParse(source.Text, out double newValue) || double.IsNaN(newValue))
            {
                if (m_brushBackground != null)
                {
                    source.Background = Brushes.LightCoral;
                }
                return false;
            }
            // UI -> valid
            if (GetCoefUiString(coefIndex) != source.Text)
            {
                // new UI val
                Coefs[coefIndex] = newValue;
                NotifyCoefficientChanged();

                if (m_brushBackground != null)
                {
                    source.Background = m_brushBackground;
                }
            }

            return true;
        }

        /// <summary>
        /// Each box's focus loss calls textbox_coefChanged with that box's coefficient index, from
        /// 0 to 4.
        /// </summary>
        private void textbox_coef0_LostFocus(object sender, RoutedEventArgs e)
        {
            textbox_coefChanged(textbox_coef0, 0);
        }

        private void textbox_coef1_LostFocus(object sender, RoutedEventArgs e)
        {
            textbox_coefChanged(textbox_coef1, 1);
        }

        private void textbox_coef2_LostFocus(object sender, RoutedEventArgs e)
        {
            textbox_coefChanged(textbox_coef2, 2);
        }

        private void textbox_coef3_LostFocus(object sender, RoutedEventArgs e)
        {
            textbox_coefChanged(textbox_coef3, 3);
        }

        private void textbox_coef4_LostFocus(object sender, RoutedEventArgs e)
        {
            textbox_coefChanged(textbox_coef4, 4);
        }
    }

}
