/*
 * Holds the per-step parameter set for a spectrometry observation. The constructor registers
 * geometry, extraction, wavelength calibration, intensity calibration, normalization and crop
 * entries in the inherited PROCESS_STEP_PARAMS, and typed properties read them back by step key.
 * GetStatus answers from those entries, or from a short list of steps held outside them. XML
 * persistence first delegates to the base class. On save it then writes a version attribute under
 * an Alpy600 node; on load it finds that node, or an older root, and reads each step according to
 * the stored version, using defaults for steps newer than the file.
 */
using System;
using System.Linq;
using System.Xml;
using MilaVio.Alpy; //for classes Alpy600ToolBox
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum;

namespace MilaVio.Observation.Process.Params
{
    public class ProcessParams_Spectrometry : ProcessParams
    {
        #region _events

        /// <summary>
        /// Raised only by NotifyReload so listeners can refresh from these parameters.
        /// </summary>
        public event EventHandler EventReload;

        #endregion _events

        #region _constants

        /// <summary>
        /// Name of the XML child node that holds the spectrometer version and, in files from
        /// version 1 up to below 5, the per-step data.
        /// </summary>
        public static readonly string s_strXmlHeaderAlpy600 = "Alpy600";

        #endregion _constants

        #region _properties

        //Used in 3D plots, represents the index of the pixel along the y axis of the spectrum
        public int Flat_SpectrumPositionY
        {
            // Truncates the extraction area's vertical centre to an int; GetStatus treats 0 as
            // geometry not yet set.
            get { return (int)Extraction.SpectrumArea.GetCenter_Y(); }
        }

        //geometry
        public ProcessStepParams_Geometry Geometry
        {
            // Each accessor casts with as, so an entry of another type yields null.
            get { return (PROCESS_STEP_PARAMS[ERallazoProcessStep.geometry] as ProcessStepParams_Geometry); }
        }

        //cutting
        public ProcessStepParams_Extraction Extraction
        {
            get { return (PROCESS_STEP_PARAMS[ERallazoProcessStep.extraction] as ProcessStepParams_Extraction); }
        }

        //calibration X
        public ProcessStepParams_Dispersion CalibrationX
        {
            get { return (PROCESS_STEP_PARAMS[ERallazoProcessStep.calibWavelength] as ProcessStepParams_Dispersion); }
        }

        //calibration IR
        public ProcessStepParams_Intensity CalibrationIR
        {
            get { return (PROCESS_STEP_PARAMS[ERallazoProcessStep.calibIR] as ProcessStepParams_Intensity); }
        }

        //Normalization to spectral's lamp.
        public ProcessStepParams_Normalization Scale
        {
            get { return (PROCESS_STEP_PARAMS[ERallazoProcessStep.Scale] as ProcessStepParams_Normalization); }
        }

        //crop
        public ProcessStepParams_Crop Crop
        {
            get { return (PROCESS_STEP_PARAMS[ERallazoProcessStep.crop] as ProcessStepParams_Crop); }
        }

        #endregion _properties

        public ProcessParams_Spectrometry()
        {
            // The typed accessors and XmlRead rely on every one of these entries being present.
            PROCESS_STEP_PARAMS.Add(ERallazoProcessStep.geometry, new ProcessStepParams_Geometry());
            PROCESS_STEP_PARAMS.Add(ERallazoProcessStep.extraction, new ProcessStepParams_Extraction());
            PROCESS_STEP_PARAMS.Add(ERallazoProcessStep.calibWavelength, new ProcessStepParams_Dispersion());
            PROCESS_STEP_PARAMS.Add(ERallazoProcessStep.calibIR, new ProcessStepParams_Intensity());
            PROCESS_STEP_PARAMS.Add(ERallazoProcessStep.Scale, new ProcessStepParams_Normalization());
            PROCESS_STEP_PARAMS.Add(ERallazoProcessStep.crop, new ProcessStepParams_Crop());
        }

        //returns a new instance of this
        public override ProcessParams CreateInstance()
        {
            // Returns the concrete spectrometry type, with freshly constructed step entries.
            return new ProcessParams_Spectrometry();
        }

        //copies properties from the given object
        public override ProcessParams Duplicate()
        {
            // The as cast yields null if the base copy is not a ProcessParams_Spectrometry.
            return (base.Duplicate() as ProcessParams_Spectrometry);
        }

        //notifies the UI to update itself
        public void NotifyReload()
        {
            if (EventReload != null)
                EventReload(this, new EventArgs());
        }

        #region _step compute

        //returns the status of the given step
        public override ERallazoStatus GetStatus(ERallazoProcessStep step)
        {
            //check the basic steps, not implemented into the local params object
            if (PROCESS_STEP_PARAMS.ContainsKey(step))
                return PROCESS_STEP_PARAMS[step].GetStatus();
            else
            {
                ERallazoStatus res = ERallazoStatus.Complete;
                // Example: for master, an extraction area centred at y=0.6 truncates to 0 and
                // reports Missing; any step neither in the dictionary nor listed here reports
                // Unknown.
                switch (step)
                {
                    //stack of master flat : check that the spectrum area is set in the geometry section
                    case ERallazoProcessStep.master:
                        if (Flat_SpectrumPositionY == 0)//no geometry has been set
                            res = ERallazoStatus.Missing;
                        break;

                    //preprocess step
                    case ERallazoProcessStep.preprocess:
                        res = ERallazoStatus.Complete;
                        break;

                    case ERallazoProcessStep.stacked:
                        res = ERallazoStatus.Complete;
                        break;

                    default:
                        res = ERallazoStatus.Unknown;
                        break;
                }
                return res;
            }
        }

        #endregion _step compute

        #region _xml file

        //use the given xml node to save program states
        public override bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool bResult = true;
            try
            {
                // A failed base write is remembered, but the version node is still written.
                if (!base.XmlWrite(p_xmlRootNode))
                    bResult = false;


                //find the node for spectrometric observation
                XmlNode xmlHeader = RallazoXmlTools.FindNode(p_xmlRootNode, s_xmlHeader, true);
                // An early return here reports false regardless of the base result.
                if (xmlHeader == null)
                    return false;

                //spectrometer version
                XmlNode xmlVersion = RallazoXmlTools.FindNode(xmlHeader, s_strXmlHeaderAlpy600, true);
                if (xmlVersion == null)
                    return false;
                // XmlRead reads step data only for versions 1 up to below 5, so a file written
                // here with 5.0 skips that branch.
                RallazoXmlTools.SetAttribute(xmlVersion, "Version", "5.0", true);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and reported as false rather than propagated.
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, ex.Message), LogLevel.Basic, false);
                return false;
            }
            return bResult;
        }

        //use the given xml node to load program states
        public override bool XmlRead(ref XmlNode p_xmlNodeRoot)
        {
            bool bResult = true;
            try
            {
                //read the default process data
                if (!base.XmlRead(ref p_xmlNodeRoot))
                    return false;

                //find the node for spectrometric observation
                XmlNode xmlNodeRoot = RallazoXmlTools.FindNode(p_xmlNodeRoot, s_strXmlHeaderAlpy600, false);
                // A file without an Alpy600 child is accepted only when the root itself carries
                // the older header name, in which case the root holds the step data.
                if (xmlNodeRoot == null)
                {
                    if (p_xmlNodeRoot.Name == s_xmlHeaderOld)
                        xmlNodeRoot = p_xmlNodeRoot;
                    else
                        return false;
                }

                //spectrometer version
                double version = 0;
                RallazoXmlTools.ReadAttribute(xmlNodeRoot, "Version", out version);
                // Only versions from 1 up to below 5 read step data here; other values leave the
                // steps as they are. A failing step sets the result to false, but the remaining
                // steps still load.
                if (version >= 1 && version < 5)
                {
                    //geometry
                    if (!Geometry.XmlRead(xmlNodeRoot))
                        bResult = false;

                    //cutting
                    if (!Extraction.XmlRead(xmlNodeRoot))
                        bResult = false;

                    //calibration X
                    if (!CalibrationX.XmlRead(xmlNodeRoot))
                        bResult = false;

                    //calibration IR
                    if (!CalibrationIR.XmlRead(xmlNodeRoot))
                        bResult = false;

                    //crop
                    if (version >= 3)
                    {
                        // Crop is read only from version 3 on; older files get
                        // ProcessStepParams_Crop.Default() in its slot.
                        if (!Crop.XmlRead(xmlNodeRoot))
                            bResult = false;
                    }
                    else
                        PROCESS_STEP_PARAMS[ERallazoProcessStep.crop] = ProcessStepParams_Crop.Default();

                    //normalization
                    if (version >= 4)
                    {
                        // Example: a 3.5 file reads crop, but its normalization entry is reset to
                        // ProcessStepParams_Normalization.Default().
                        if (!Scale.XmlRead(xmlNodeRoot))
                            bResult = false;
                    }
                    else
                        PROCESS_STEP_PARAMS[ERallazoProcessStep.Scale] = ProcessStepParams_Normalization.Default();
                }
            }
            catch (Exception ex)
            {
                // Any exception aborts the remaining steps and returns false after logging.
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error, ex.Message), LogLevel.Basic, false);
                return false;
            }

            return bResult;
        }

        #endregion _xml file
    }
}
