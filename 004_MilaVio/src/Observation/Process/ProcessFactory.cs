/*
 * Builds a ready-to-run processing job for an observation and lists the wavelength calibration
 * methods each process type offers. Create picks the concrete job class from the identifier's
 * type, sets the Uvex grating density from the subtype, adds CMOS step parameters, then copies the
 * inventory definition's per-index step defaults into the job's step parameter manager. It then
 * initialises status tracking and image counts from the observation's baskets. For Echelle
 * identifiers it also sets up per-order results between the configured minimum and maximum order.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using MilaVio.Common.Context;
using MilaVio.Common.Tools;

using MilaVio.Observation.Definition.Context;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;

namespace MilaVio.Observation.Process
{
    public class ProcessFactory
    {
        /// <summary>
        /// Create new Process
        /// </summary>
        /// <param name="process_identifier">the process identifier</param>
        public static ObsProcess Create(RallazoObservation observation, RallazoProcessId process_identifier)
        {
            // The inventory lookup may give null; Uvex and the step defaults below are guarded.
            ProcessReference process = RallazoRunningContext.Instance.ProcessInventory[process_identifier];

            ObsProcess process_inst;

            // Dispatch uses only Type. Only Polarimetry and Uvex receive the full identifier, so
            // the other subtypes of a type all get the same class.
            switch (process_identifier.Type)
            {
                case ERallazoProcessType.Alpy600:
                    process_inst = new ObsProcess_Alpy600(observation);
                    break;

                case ERallazoProcessType.Lisa:
                    process_inst = new ObsProcess_LISA(observation);
                    break;

                case ERallazoProcessType.Whoppshel:
                    process_inst = new ObsProcess_WhoppShel(observation);
                    break;

                case ERallazoProcessType.eShel:
                    process_inst = new ObsProcess_eShel(observation);
                    break;

                case ERallazoProcessType.Image:
                    process_inst = new ObsProcess_Imaging(observation);
                    break;

                case ERallazoProcessType.ImageColor:
                    process_inst = new ObsProcess_ImagingColor(observation);
                    break;

                case ERallazoProcessType.Polarimetry:
                    process_inst = new ObsProcess_Polarimetry(observation, process_identifier);
                    break;

                case ERallazoProcessType.Uvex:
                    // The subtype's own parameters; the inventory identifier travels with the job.
                    process_inst = new ObsProcess_Uvex(observation, process_identifier);
                    // Replaces the job's identifier with the Duplicate() of the inventory
                    // definition's ID; without an inventory entry the job keeps whatever
                    // identifier its constructor set.
                    if (process != null)
                        process_inst.ProcessIdentifier = process.Definition.ID.Duplicate();

                    //initialize the default density
                    ObsProcess_Uvex process_uvex = (ObsProcess_Uvex)process_inst;
                    // Uses the argument's subtype, not the replaced ID. Subtypes 1 to 5 map to
                    // grating densities 150, 300, 600, 1200 and 1800; for example subtype 3 gives
                    // 600. Any other subtype leaves GratingDensity as the parameters already held
                    // it.
                    switch(process_identifier.Subtype)
                    {
                        case 1:
                            process_uvex.ParamsUVEX.GratingDensity = 150;
                            break;
                        case 2:
                            process_uvex.ParamsUVEX.GratingDensity = 300;
                            break;
                        case 3:
                            process_uvex.ParamsUVEX.GratingDensity = 600;
                            break;
                        case 4:
                            process_uvex.ParamsUVEX.GratingDensity = 1200;
                            break;
                        case 5:
                            process_uvex.ParamsUVEX.GratingDensity = 1800;
                            break;
                    }
                    break;

                // Unrecognised types fall back to a plain ObsProcess with the Unknown identifier,
                // so the CMOS, defaults and status steps below still run on it.
                default: process_inst = new ObsProcess(observation, RallazoProcessId.Unknown); break;
            }

            // If CMOS registered, set the CMOS step parameters
            if (process_inst.IsCMOS)
                process_inst.Params.StepParamsMgr.Set(Common.ERallazoProcessStep.CMOS, 
                    new ProcessStepParams_CMOS());

            // Definition defaults are applied after the CMOS entry, so a CMOS default in the
            // definition reaches Set after the new ProcessStepParams_CMOS. With a null inventory
            // entry the job keeps only its constructor parameters.
            if (process != null)
            {
                // Outer keys are indices passed as the third argument to Set and inner keys are
                // steps, so each step and index pair in the definition is passed to Set once.
                foreach (int ndx in process.Definition.ProcessStepDefaultParams.Keys)
                {
                    foreach (ERallazoProcessStep step in process.Definition.ProcessStepDefaultParams[ndx].Keys)
                    {
                        process_inst.Params.StepParamsMgr.Set(step, process.Definition.ProcessStepDefaultParams[ndx][step], ndx);
                    }
                }
            }

            // Associate ObsProcessStatus to ObsProcess
            process_inst.Results.InitStatusManager(process_inst.IsCMOS);

            // nombre d'images total de toutes les baskets pour initialiser la barre de progression
            process_inst.Results.InitStatusImageCount(observation.Baskets);
            
            //Setting Echelle order range if process_id is Echelle
            if (process_inst.ProcessIdentifier.IsEchelle())
            {
                // The direct cast throws InvalidCastException unless the job derives from
                // ObsProcess_eShel, which the eShel and WhoppShel cases produce. The check above
                // reads the identifier that may have been replaced for Uvex, not the argument.
                ObsProcess_eShel process_echelle = (ObsProcess_eShel)process_inst;
                process_echelle.ResultsEshel.InitResults_Orders(process_echelle.ParamsEshel.Orders.Min,
                                                                process_echelle.ParamsEshel.Orders.Max,
                                                                observation.Baskets);
            }

            return process_inst;
        }

        /// <summary>
        /// Get usable spectro wavelength calibration methods, for a given Process type.
        /// </summary>
        /// <param name="process_id"></param>
        public static List<EWavelengthCalibrationMethod> GetProcessCalibrationMethodAvailable(RallazoProcessId process_id)
        {
            EWavelengthCalibrationMethod[] the_methods;

            // Alpy600 and Lisa share one list through case fall-through, as do eShel and
            // Whoppshel. Image, ImageColor, Polarimetry and unknown types get an empty list, not
            // null.
            switch (process_id.Type)
            {
                case ERallazoProcessType.Alpy600: 
                case ERallazoProcessType.Lisa:
                    the_methods = new EWavelengthCalibrationMethod[] 
                    { 
                        EWavelengthCalibrationMethod.manual, 
                        EWavelengthCalibrationMethod.automatic
                    };
                    break;

                case ERallazoProcessType.Uvex:
                    the_methods = new EWavelengthCalibrationMethod[]
                    {
                        EWavelengthCalibrationMethod.manual,
                        EWavelengthCalibrationMethod.set_line,
                        EWavelengthCalibrationMethod.automatic_two_pass
                    };
                    break;

                case ERallazoProcessType.eShel: 
                case ERallazoProcessType.Whoppshel:
                    the_methods = new EWavelengthCalibrationMethod[] 
                    {
                        EWavelengthCalibrationMethod.automatic_two_pass
                    };
                    break;

                default: 
                    the_methods = new EWavelengthCalibrationMethod[] { }; break;
            }

            // A new array and list are built on every call, so a caller changing the result does
            // not affect later calls.
            return the_methods.ToList();
        }
    }
}
