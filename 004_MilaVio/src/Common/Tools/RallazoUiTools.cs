using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Text.RegularExpressions;

namespace MilaVio.Common.Tools
{
	/// <summary>
	/// Providing n usefull functions related to the UI
	/// </summary>
	static class RallazoUiTools
	{

		#region FUNCTIONS

		//
		// METHODS
		//

		/// <summary>
		/// Click on a Button
		/// </summary>
		public static void ClickButton(Button button)
		{
			ButtonAutomationPeer peer = new ButtonAutomationPeer(button);
			IInvokeProvider provider = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
			// Invoke goes through UI Automation, so the normal Click event is raised just as if a
			// user clicked.
			provider.Invoke();
		}

		/// <summary>
		/// Check a MenuItem
		/// </summary>
		public static void CheckElement(MenuItem element)
		{
			MenuItemAutomationPeer peer = new MenuItemAutomationPeer(element);
			peer.GetPattern(PatternInterface.Invoke);
			IInvokeProvider provider = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
			provider.Invoke();
		}

		/// <summary>
		/// Escape "_"
		/// </summary>
		public static string TxtToLabel(this string input)
		{
			// WPF treats a single underscore in a label as an access-key marker, so it is doubled
			// to show it literally.
			if (input == null)
				return "";
			return input.Replace("_", "__");
		}

		/// <summary>
		/// Remove "_"
		/// </summary>
		public static string LabelToTxt(this string input)
		{
			if (input == null)
				return "";
			return input.Replace("__", "_");
		}

		/// <summary>
		/// Check FITS header value for ascii value only (ASCII contents from character position 9 up to position 80 shall be limited to the defined graphics characters. This corresponds to 7-bit ASCII excluding the control characters. )
		/// </summary>
		public static bool IsAscii32_126(string text)
		{
			// Despite the name, this returns true when the text holds at least one character
			// outside the range space to tilde, that is, when it is not pure printable ASCII.
			Regex regex = new Regex(@"[^ -~]+");
			return regex.IsMatch(text);
		}

		/// <summary>
		/// Gets a list of controls contained within the specified parent control.
		/// </summary>
		public static void GetChildList(System.Windows.DependencyObject src, ref List<System.Windows.Controls.Control> lstCtrl)
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(src); i++)
			{
				System.Windows.DependencyObject child = VisualTreeHelper.GetChild(src, i);
				if (
					child is TextBox
					|| child is Button
					|| child is CheckBox
					)
				{
					// Only TextBox, Button and CheckBox are collected, but the walk still goes
					// down into every child.
					lstCtrl.Add(child as System.Windows.Controls.Control);
				}

				GetChildList(child, ref lstCtrl);
			}
		}

		/// <summary>
		/// Check wether one of the child control is focused
		/// </summary>
		public static bool IsChildFocused(System.Collections.Generic.List<System.Windows.Controls.Control> lstControl)
		{
			foreach (System.Windows.Controls.Control ctrl in lstControl)
			{
				if (ctrl.IsFocused)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Compute PathGeometry from double array to draw 
		/// </summary>
		public static PathGeometry ComputePathGeometry(double[] p_arData, double minCurveValue, int range, double viewWidth, double viewHeight, out double p_outMinValue, out double p_outMaxValue)
		{
			PathGeometry pathGeometry = new PathGeometry();

			p_outMinValue = Double.NaN;
			p_outMaxValue = Double.NaN;

			if (p_arData.Length != 0)
			{
				p_outMinValue = Double.MaxValue;
				// The maximum starts at 0, so data that is all negative reports a maximum of 0.
				// Values equal to Double.MaxValue or NaN mark slots that have not been set.
				p_outMaxValue = 0.0;
				double viewMaxH = viewHeight;
				double viewMaxW = viewWidth;

				// Compute Max and Min curve values
				foreach (double d in p_arData)
				{
					if (p_outMaxValue < d && d < Double.MaxValue && !Double.IsNaN(d))
						p_outMaxValue = d;
					if (p_outMinValue > d)
						p_outMinValue = d;
				}

				// Compute curve from last values
				PolyLineSegment segment = new PolyLineSegment();

				double curveMinValue = Double.IsNaN(minCurveValue) ? p_outMinValue : minCurveValue;

				// If every plotted value equals the minimum, this divides by zero and the points
				// become NaN.
				double multiplierH = viewMaxH / (p_outMaxValue - curveMinValue);

				double multiplierW = viewMaxW / range;

				// Add maximum "range" values
				int actual_range = Math.Min(p_arData.Length, range);
				for (int i = 0; i < actual_range; i++)
				{
					// Only the last actual_range samples are drawn, mapped from left to right.
					// Example: 10 samples with a range of 4 draw indices 6 to 9 at x = 0 to 3.
					int index = (p_arData.Length - 1) - (actual_range - 1) + i;			// Index inside p_arData
					if (!Double.IsNaN(p_arData[index]) && p_arData[index] < Double.MaxValue) // do not add unassigned values
					{
						Point p = new Point(i * multiplierW, viewMaxH - ((p_arData[index] - curveMinValue) * multiplierH)); // point inside the canvas
						segment.Points.Add(p); // add point in path segment
					}
				}

				// Add segment to figure and pathGeometry
				if (segment.Points.Count > 0)
				{
					PathFigure f = new PathFigure();
					f.StartPoint = segment.Points[0];
					f.Segments.Add(segment);
					pathGeometry.Figures.Add(f);
				}
			}
			return pathGeometry;
		}

		/// <summary>
		/// Convert double array to text
		/// </summary>
		public static string DoubleArrayToTxt(double[] arValue)
		{
			System.Text.StringBuilder oBuilder = new System.Text.StringBuilder(arValue.Length * 2);

			for (int i = 0; i < arValue.Length; i++)
			{
				oBuilder.Append(arValue[i]);
				if (i < arValue.Length - 1)
					oBuilder.Append(" ");
			}

			return oBuilder.ToString();
		}

		/// <summary>
		/// Launch file in shell compatible mode
		/// </summary>
		public static void ShellOpenFile(string filename)
		{
			if (!System.IO.File.Exists(filename))
			{
				MessageBox.Show(string.Format(Resources.Localization.RallazoStrings.FileNotExist, filename));
				return;
			}

			try
			{
				System.Diagnostics.Process process = new System.Diagnostics.Process();
				process.StartInfo.UseShellExecute = true;
				process.StartInfo.FileName = filename;
				process.Start();
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format(Resources.Localization.RallazoStrings.Error_With_Info, ex.Message));
			}
		}

		/// <summary>
		/// Ensure that the value is not too low and calculations will not az to infinite
		/// </summary>
		public static double BoundValue(double value, int decimal_precision = 2)
		{
			// Example: a precision of 2 gives a floor of 0.01. Negative values are raised to that
			// floor too.
			double epsilon = 1 / Math.Pow(10, decimal_precision);
			if (value < epsilon)
				return epsilon;
			return value;
		}

		#endregion FUNCTIONS
	}
}
