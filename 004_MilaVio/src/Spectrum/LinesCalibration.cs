/*
 * Holds the known reference line sets keyed by name, loads and saves them as XML, and picks the
 * set to use by default. ReadXml merges sets from a CalibrationParams node, or the older Lines
 * node, into DIC_LINES. WriteXml writes every set back out. DefaultLines reads the active
 * session's calibration step settings to choose a key. DefaultLines needs DIC_LINES to already
 * hold that key, and in this class only ReadXml fills the dictionary.
 */
using System;
using System.Collections.Generic;
using MilaVio.Resources.Localization;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System.Xml;
using MilaVio.Common.Context;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;

namespace MilaVio.Spectrum
{
    public class LinesCalibration
    {
        /// <summary>
        /// Starts empty; keys are each set's ReferencesLines.NAME, as ReadXml inserts them.
        /// </summary>
        public Dictionary<string, LinesReference> DIC_LINES = new Dictionary<string, LinesReference>()
        {
        };

        public LinesReference DefaultLines
        {
            get
            {
                // Uses the reference set named in the automatic wavelength-calibration parameters
                // when that step has defaults and its method is automatic; in every other case it
                // falls back to the ALPY_ang set. A name absent from DIC_LINES makes the indexer
                // throw KeyNotFoundException.
                if (RallazoRunningContext.Instance.ActiveSession.Context.Process.ProcessStepDefaultParams.ContainsKey(ERallazoProcessStep.calibWavelength))
                {
                    ProcessStepParams_Dispersion param = RallazoRunningContext.Instance.ActiveSession.Context.Process.ProcessStepDefaultParams[ERallazoProcessStep.calibWavelength] as ProcessStepParams_Dispersion;
                    if (param.Method == ProcessStepParams_Dispersion.EMethod_CalibCoef.automatic)
                    {
                        ProcessStepParams_DispersionAuto dispersionParams = param.MethodParams as ProcessStepParams_DispersionAuto;
                        return DIC_LINES[dispersionParams.ReferencesLines.NAME];
                    }
                }
                return DIC_LINES[LinesSpectrum.ALPY_ang];
            }
        }

        public bool WriteXml(XmlNode nodeRoot)
        {
            bool ok = true;
            // Each set is written as its own CalibrationParam child; a failing set makes the
            // result false, but the loop still writes the rest.
            XmlNode nodeLines = RallazoXmlTools.AddElemWithAttribute(nodeRoot, "CalibrationParams", "Version", "2.0");

            foreach (LinesReference lines in DIC_LINES.Values)
            {
                XmlNode nodeLinesRef = RallazoXmlTools.AddNode(nodeLines, "CalibrationParam");
                if (lines.XmlWrite(nodeLinesRef) == false)
                {
                    ok = false;
                }
            }
           
            return ok;
        }

        public bool ReadXml(XmlNode nodeRoot)
        {
            try
            {
                bool ok = true;
                XmlNode nodeLines = RallazoXmlTools.FindNode(nodeRoot, "CalibrationParams", false);

                if (nodeLines == null)
                {
                    // Ancien nommage des noeuds
                    nodeLines = RallazoXmlTools.FindNode(nodeRoot, "Lines", false);
                }

                // Neither node name was found, so nothing is loaded and DIC_LINES is left as it
                // was.
                if (nodeLines == null)
                {
                    RallazoLogger.LogError(RallazoStrings.LineCalib_LoadError);
                    return false;
                }

                double version;
                RallazoXmlTools.ReadAttribute(nodeLines, "Version", out version);

                //====================================================================
                // Récupération des raies de références connues
                //====================================================================
                foreach (XmlNode node in nodeLines.ChildNodes)
                {
                    // A child that fails to parse only marks the load as failed; the remaining
                    // children are still read.
                    LinesReference lines = new LinesReference();
                    if (lines.XmlRead(node) == false)
                    {
                        ok = false;
                    }
                    else
                    {
                        // Sets are merged by name: a new name is added, and an existing one is
                        // replaced, including an earlier child with the same name. Sets absent
                        // from the XML are kept.
                        if (!DIC_LINES.ContainsKey(lines.ReferencesLines.NAME))
                            DIC_LINES.Add(lines.ReferencesLines.NAME, lines);
                        else
                            DIC_LINES[lines.ReferencesLines.NAME] = lines;
                    }
                }

                if (ok)
                    RallazoLogger.LogInfo(RallazoStrings.LineCalib_LoadOk, LogLevel.Expert, false);
                return ok;
            }
            catch (Exception exp)
            {
                // An exception thrown while reading is logged and reported as false; sets merged
                // before it stay in DIC_LINES.
                RallazoLogger.LogError(string.Format(RallazoStrings.LineCalib_SaveError, exp.Message), LogLevel.Basic, false);
                return false;
            }
        }
    }
}
