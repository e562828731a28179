/*
 * Event arguments that pass a whole SequenceItem_result on to handlers of sequence item events.
 */
using System;

namespace MilaVio.Sequence
{
    public class SequenceItem_resultEventArgs : EventArgs
    {
        // Résultats de l'acquisition
        public SequenceItem_result Results { get; set; }

        public SequenceItem_resultEventArgs(SequenceItem_result p_results)
        {
            Results = p_results;
        }
    }
}
