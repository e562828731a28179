/*
 * Builds the WhoppShel processing job as an eShel process under the Whoppshel identifier. It
 * replaces the inherited parameters with the Duplicate() result of the running context's WhoppShel
 * set, cast with as, so a mismatched type yields null.
 */
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Params;

using MilaVio.Img;

using FITS;
using MilaVio.Common.Tools;
using MilaVio.Common.Context;
using MilaVio.Observation.Process.Step;

namespace MilaVio.Observation.Process
{
    public class ObsProcess_WhoppShel : ObsProcess_eShel
    {
        #region C-Tors

        public ObsProcess_WhoppShel(RallazoObservation observation) : base(observation, RallazoProcessId.Whoppshel)
        {
            Params = RallazoRunningContext.Instance.PARAMS_WHOPPSHEL.Duplicate() as ProcessParams_Whoppshel;
        }

        #endregion
    }
} 
