/*
 * Acquisition source bound to an observation; NotifyObservationUpdated pairs with the
 * OnObservationUpdated event.
 */
using System;
using MilaVio.Device.Camera;
using MilaVio.Observation;

namespace MilaVio.Sequence.Observation
{
	interface IAcqSource_Obs
	{
		RallazoObservation OBSERVATION { get; set; }
		event EventHandler OnObservationUpdated;
		void NotifyObservationUpdated( );
	}
}
