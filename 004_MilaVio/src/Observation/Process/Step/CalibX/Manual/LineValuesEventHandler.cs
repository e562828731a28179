/*
 * Handler signature for line value events carrying LineValuesEventArgs.
 */
namespace MilaVio.Observation.Process.Step.CalibX.Manual
{
	public delegate void LineValuesEventHandler( object sender, LineValuesEventArgs args );
}
