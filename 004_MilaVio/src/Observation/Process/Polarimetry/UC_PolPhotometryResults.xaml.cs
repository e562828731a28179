/*
 * Shows the two spot intensities of one SpotsIntensity with two decimals; SetDataContext stores
 * the object in DataContext and fills the labels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System.Windows.Threading;
using MilaVio.Config;
using MilaVio.Common.Context;
using MilaVio.Resources.Localization;
using MathNet.Numerics.LinearAlgebra.Double;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;


namespace MilaVio.Observation.Process.Polarimetry
{
	public partial class UC_PolPhotometryResults : UserControl
	{
    	// results
		private SpotsIntensity RESULTS{ get { return DataContext as SpotsIntensity; } }

		//
		public UC_PolPhotometryResults()
		{
			InitializeComponent();
			label_intensity.Content = RallazoStrings.UC_PolPhotometryResults;
		}

		private void UserControl_Initialized(object sender, EventArgs e)
		{
		}


		public void SetDataContext(SpotsIntensity phRes)
		{
			DataContext = phRes;

			// A null or non-SpotsIntensity context leaves the labels showing whatever values they
			// held before.
			if (RESULTS == null)
			{
				return;
			}

			label_intensity1.Content = RESULTS.SpotA_ADU.ToString("0.00");
			label_intensity2.Content = RESULTS.SpotB_ADU.ToString("0.00");
		}
	}
}
