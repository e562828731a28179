/*
 * Calibration UI contract: set an observation and order, call Run, get RunFinished, then read
 * coefficients and their RMS.
 */
using System;
using MilaVio.Observation;

namespace MilaVio.Spectrum.Calibration
{
	public interface IUI_Calibration
	{
		event EventHandler<Boolean> RunFinished;
		void SetObservation( RallazoObservation observation, Int32 order );
		void Run( );
		Boolean GetCalibrationCoefficients( out double[ ] coefficients, out double rms );
	}
}
