/*
 * Handler signature for sequence results carrying SequenceResultEventArgs.
 */
namespace MilaVio.Sequence
{
	public delegate void SequenceResultEventHandler( object sender, SequenceResultEventArgs args );
}
