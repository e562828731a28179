/*
 * Event data for an observation selection, telling handlers whether the selected observation was
 * just created; the default is false.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Observation;
using System;
using System.Windows;

namespace MilaVio.Session
{
	public class SelectedObservationEventArgs : EventArgs
	{
		public Boolean IsNewObservation { get; set; }

		public SelectedObservationEventArgs()
		{
			IsNewObservation = false;
		}

		public SelectedObservationEventArgs( Boolean p_inIsNewOBservation )
		{
			IsNewObservation = p_inIsNewOBservation;
		}
	}
}
