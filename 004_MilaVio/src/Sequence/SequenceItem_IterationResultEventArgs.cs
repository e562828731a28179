/*
 * Event arguments that pass one SequenceItem_IterationResult, the outcome of a single iteration,
 * on to handlers.
 */
using System;

namespace MilaVio.Sequence
{
    public class SequenceItem_IterationResultEventArgs : EventArgs
    {
        // Résultats de l'acquisition
        public SequenceItem_IterationResult Results { get; set; }

        public SequenceItem_IterationResultEventArgs(SequenceItem_IterationResult p_results)
        {
            Results = p_results;
        }
    }


}
