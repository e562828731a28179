/*
 * Handler signature for observation selection carrying SelectedObservationEventArgs.
 */
namespace MilaVio.Session
{
	public delegate void SelectedObservationEventHandler( object sender, SelectedObservationEventArgs args );
}
