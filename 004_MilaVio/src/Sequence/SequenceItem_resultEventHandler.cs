/*
 * Handler signature for item results carrying SequenceItem_resultEventArgs.
 */
namespace MilaVio.Sequence
{
	public delegate void SequenceItem_resultEventHandler( object sender, SequenceItem_resultEventArgs args );
}
