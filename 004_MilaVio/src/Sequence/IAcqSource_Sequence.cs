/*
 * Acquisition source bound to a sequence and its selected item.
 */
using MilaVio.Acquisition;
using MilaVio.Session;

namespace MilaVio.Sequence
{
	public interface IAcqSource_Sequence : IAcqSource
	{
		RallazoSequence SEQUENCE { get; set; }
		SequenceItem SelectedItem { get; set; }
	}
}
