/*
 * Builds the parameters object that matches a registered process id. GetProcessParameters switches
 * on the id's Type and returns a new instance of the matching ProcessParams subclass, so each call
 * gives the caller its own object. Unmanaged types throw instead of returning null.
 */
using MilaVio.Common.Tools;
using System;
using System.Linq;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// A factory for process parameters
    /// </summary>
    public class ProcessParamsFactory
    {
        /// <summary>
        /// Get param objet from registered process id
        /// </summary>
        /// <returns></returns>
        static public ProcessParams GetProcessParameters(RallazoProcessId process_id)
        {
            // Starts as null, but every handled case assigns it and the default case throws, so a
            // null is never returned.
            ProcessParams pp = null;
            switch (process_id.Type)
            {
                case ERallazoProcessType.Lisa:
                    pp = new ProcessParams_Lisa();
                    break;
                case ERallazoProcessType.Alpy600:
                    pp = new ProcessParams_Alpy();
                    break;
                case ERallazoProcessType.Polarimetry:
                    pp = new ProcessParams_Polarimetry();
                    break;
                case ERallazoProcessType.eShel:
                    pp = new ProcessParams_Echelle();
                    break;
                case ERallazoProcessType.Whoppshel:
                    pp = new ProcessParams_Whoppshel();
                    break;
                case ERallazoProcessType.Image:
                    pp = new ProcessParams_Imaging();
                    break;
                case ERallazoProcessType.ImageColor:
                    pp = new ProcessParams_Color();
                    break;
                // The Uvex subtypes 1 to 5 are the gratings whose density is their resolving power
                // (150 to 1800 lines/mm), as the inventory names them.
                case ERallazoProcessType.Uvex:
                    // Only the Uvex parameters take a constructor argument: the typical resolving
                    // power is read from the process id itself.
                    pp = new ProcessParams_Uvex(process_id.GetInstrumentTypicalResolvingPower());
                    break;
                default:
                    // Any process type without a case lands here, and the message names it through
                    // its enum name.
                    throw new NotImplementedException($"Process parameters factory does not manage " +
                        $"{RallazoEnum<ERallazoProcessType>.GetEnumName(process_id.Type)} process");
            }

            // Holds a freshly created object on every call, so changing it never affects other
            // callers.
            return pp;
        }
    }
}
