/*
 * Displays where an order was first detected, reading the X and Y of an order detection result set
 * as the control's DataContext.
 */
using MilaVio.Observation.Process.Results;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Observation.Process.Step.OrdersDetection
{
	/// <summary>
	/// Interaction logic for UC_OrderPosition.xaml
	/// </summary>
	public partial class UC_OrderPosition : UserControl
	{
		/// <summary>
		/// Re-reads the DataContext on every access and gives null for any other type.
		/// </summary>
		ProcessStepResults_OrderDetection RESULTS { get { return this.DataContext as ProcessStepResults_OrderDetection; } }

		public UC_OrderPosition()
		{
			InitializeComponent();
			label_position.Content = MilaVio.Resources.Localization.RallazoStrings.UC_OrderDetectionResult_position;
		}

		private void UserControl_Initialized(object sender, EventArgs e)
		{

		}

		public void SetDataContext(ProcessStepResults_OrderDetection data)
		{
			this.DataContext = data;
			// A null result leaves the labels showing their previous values.
			if (RESULTS == null) { return; }
			// The "0.##" format shows at most two decimals. For example, 1234.567 becomes
			// "1234.57" and 12.0 becomes "12".
			label_positionX.Content = RESULTS.VerticalPosition_X.ToString("0.##");
			label_positionY.Content = RESULTS.VerticalPosition_Y.ToString("0.##");
		}

	}
}
