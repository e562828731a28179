/*
 * Event arguments that carry one IAcqResult, given at construction and still replaceable
 * afterwards through the public Results setter.
 */
using System;
using MilaVio.Common;

namespace MilaVio.Acquisition
{
    public class AcqResultEventArgs : EventArgs
    {
        public IAcqResult Results
        {
            get;
            set;
        }

        public AcqResultEventArgs(IAcqResult p_results)
        {
            Results = p_results;
        }
    }
   }
