/*
 * Shows up to five polynomial coefficients (indices 0 to 4) in text boxes, short-formatted in the
 * box with the full value in the tooltip. SetSource stores the array and refreshes the text. When
 * a box loses focus, its text is parsed back into the array, which grows if needed, and
 * CoefficientChanged is raised with the array.
 */
using MilaVio.Common.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MilaVio.Algorithms.AutomaticCalibration.UI
{
	/// <summary>
	/// Interaction logic for UC_Polynomial.xaml
	/// </summary>
	public partial class UC_Polynomial : UserControl
	{
		private static readonly int s_numberDisplayPrecisionDigit = 2;
		/// <summary>
		/// With 2 digits this is 0.01, the smallest value shown in plain notation.
		/// </summary>
		private static double s_numberDisplayPrecision = Math.Pow(10, -s_numberDisplayPrecisionDigit);
		private static string s_NumberFormatSimple;
		private static string s_NumberFormatScientific;

		public event EventHandler<double[]> CoefficientChanged;
		public double[] Coefficients { get; set; }

		public bool IsReadOnly
		{
			// Reports read-only before initialization, since the text boxes do not exist yet.
			get { return !IsInitialized || textbox_coef0.IsReadOnly; }
			set
			{
				textbox_coef0.IsReadOnly = textbox_coef1.IsReadOnly = textbox_coef2.IsReadOnly = textbox_coef3.IsReadOnly =
					textbox_coef4.IsReadOnly = value;
			}
		}

		private Brush m_brushBackground;

		public UC_Polynomial()
		{
			// Builds "0.##" and "0.##e+0" on every construction, then reuses them in the static
			// fields.
			s_NumberFormatSimple = "0.";
			for (int i = 0; i < s_numberDisplayPrecisionDigit; i++)
				s_NumberFormatSimple += "#";
			s_NumberFormatScientific = s_NumberFormatSimple + "e+0";
			InitializeComponent();
			// Kept from coef0 for the other coefficient boxes as well.
			m_brushBackground = textbox_coef0.Background;
		}
		public void SetSource(double[] coefficients)
		{
			Coefficients = coefficients;
			UpdateCoefficients_Text();
		}
		private void NotifyCoefficientChanged()
		{
			if (CoefficientChanged != null)
				CoefficientChanged(this, Coefficients);
		}
		public void UpdateCoefficients_Text()
		{
			// Setting the array before InitializeComponent has run is possible through SetSource,
			// and the text is then left alone.
			if (IsInitialized == false)
				return;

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

		/// <summary>
		/// A missing index shows "-". Zero gives "0". Values of 0.01 or more use "0.##", so 1.23456
		/// gives "1.23". Smaller values, including every negative one, use "0.##e+0", so 0.001
		/// gives "1e-3".
		/// </summary>
		private string GetCoefUiString(int index)
		{
			if (Coefficients == null || Coefficients.Length <= index)
				return "-";

			double coef = Coefficients[index];
			string format = "0";
			if (coef == 0)
				format = "0";
			else if (coef >= s_numberDisplayPrecision)
				format = s_NumberFormatSimple;
			else
				format = s_NumberFormatScientific;
			return coef.ToString(format);
		}
		private string GetCoefToolTipString(int index)
		{
			if (Coefficients == null || Coefficients.Length <= index)
				return "";
			return Coefficients[index].ToString("G");
		}

		/// <summary>
		/// Returns false for an empty box or text that does not parse or gives NaN, and true
		/// otherwise.
		/// </summary>
		private bool textbox_coefChanged(TextBox source, int coefIndex)
		{
			if (source.Text.Length == 0)
				return false;

			double temp;
			// Pad new coefs
			if (Coefficients == null || coefIndex >= Coefficients.Length)
			{
				// For example, a null array and index 3 give a new array of four zeros. An
				// existing array of length 2 has its two values copied in first.
				double[] newCoef = new double[coefIndex + 1];

				if (Coefficients != null)
					Coefficients.CopyTo(newCoef, 0);

				Coefficients = newCoef;
			}

			if (!RallazoConvert.TryParse(source.Text, out temp) || double.IsNaN(temp))
				return false;
			// Text equal to the current display string counts as unedited: a stored 1.23456 shown
			// as "1.23" is not rounded to 1.23 when focus leaves.
			if (GetCoefUiString(coefIndex) != source.Text)
			{
				Coefficients[coefIndex] = temp;
				NotifyCoefficientChanged();
			}
			return true;
		}

		/// <summary>
		/// Each box commits only on focus loss, not on every keystroke.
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
