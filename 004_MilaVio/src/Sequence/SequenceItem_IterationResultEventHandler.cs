/*
 * Handler signature for iteration results carrying SequenceItem_IterationResultEventArgs.
 */
using MilaVio.Device;

namespace MilaVio.Sequence
{
	public delegate void SequenceItem_IterationResultEventHandler( object sender, SequenceItem_IterationResultEventArgs args );
}
