
/*
 * Handler signature for coefficient changes carrying CalibXCoefChangedEventArgs.
 */
namespace MilaVio.Observation.Process.Step.CalibX.Manual
{
	public delegate void PolynomialCoefChangedEventHandler( object sender, CalibXCoefChangedEventArgs args);

}
