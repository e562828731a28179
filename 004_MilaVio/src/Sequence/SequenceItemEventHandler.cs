/*
 * Handler signature for sequence item events carrying SequenceItemEventArgs.
 */
namespace MilaVio.Sequence
{
	public delegate void SequenceItemEventHandler( object sender, SequenceItemEventArgs args );
}
