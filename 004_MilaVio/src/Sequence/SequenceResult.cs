/*
 * Defines an empty acquisition result for sequences and an EventArgs that carries one, so sequence
 * results fit the IAcqResult contract and standard .NET events.
 */
#region

using System;
using MilaVio.Acquisition;

#endregion

namespace MilaVio.Sequence
{
    public class SequenceResult : IAcqResult
    {
        public SequenceResult()
        {
        }
    }

    public class SequenceResultEventArgs : EventArgs
    {
        public SequenceResultEventArgs(SequenceResult p_results)
        {
            Results = p_results;
        }

        public SequenceResult Results
        {
            get;
            set;
        }
    }
}
