/*
 * Builds the LISA processing job as an Alpy600 process under the Lisa identifier, with parameters
 * taken from the running context's LISA set.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step;

namespace MilaVio.Observation.Process
{
    public class ObsProcess_LISA : ObsProcess_Alpy600
    {
        public ObsProcess_LISA(RallazoObservation observation) 
            : base(observation, RallazoProcessId.Lisa)
        {
            // Params becomes null if Duplicate() does not return a ProcessParams_Lisa, because as
            // gives null on a type mismatch.
            Params = RallazoRunningContext.Instance.PARAMS_LISA.Duplicate() as ProcessParams_Lisa;
        }

        public override ObsProcess CreateInstance()
        {
            return new ObsProcess_LISA(OBSERVATION);
        }
    }
}
