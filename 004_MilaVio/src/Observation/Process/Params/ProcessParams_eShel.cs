using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using System;
using System.Xml;

namespace MilaVio.Observation.Process.Params
{
    #region ProcessParamsClass

    /// <summary>
    /// Processing parameters of eShel instrument
    /// </summary>
    public class ProcessParams_eShel : ProcessParams
    {
        /// <summary>
        /// Name of the child node, under the common process params node, that holds the eShel
        /// version attribute. XmlRead also accepts files without this child if the root has the old
        /// header name.
        /// </summary>
        public static readonly string s_XmlHeaderEshel = "eShel";

        /// <summary>
        /// Raised only through NotifyReload, so listeners hear of a reload only when a caller
        /// invokes it.
        /// </summary>
        public event EventHandler EventReload = null;

        /// <summary>
        /// Accès à la position Y du spectre (par le slit)
        /// N'a de sens que dans le cas d'une étape de la flat correctement éxecutée.
        /// </summary>
        public int Flat_SpectrumPositionY
        {
            get
            {
                // The extraction area's center Y, truncated to int. A center below 1 gives 0,
                // which GetStatus treats as "flat not done" for the master step.
                return (int)Extraction.SpectrumArea.GetCenter_Y();
            }
        }

        /// <summary>
        /// Geometry spectrum processing params accessor
        /// </summary>
        public ProcessStepParams_Geometry Geometry
        {
            get { return PROCESS_STEP_PARAMS[ERallazoProcessStep.geometry] as ProcessStepParams_Geometry; }
        }

        /// <summary>
        /// Extraction process params accessor
        /// </summary>
        public ProcessStepParams_Extraction Extraction
        {
            get { return PROCESS_STEP_PARAMS[ERallazoProcessStep.extraction] as ProcessStepParams_Extraction; }
        }

        /// <summary>
        /// Wavelength calibration param accessor
        /// </summary>
        public ProcessStepParams_Dispersion CalibrationX
        {
            get { return PROCESS_STEP_PARAMS[ERallazoProcessStep.calibWavelength] as ProcessStepParams_Dispersion; }
        }

        /// <summary>
        /// Intensity calibration param accessor
        /// </summary>
        public ProcessStepParams_Intensity CalibrationIR
        {
            get { return PROCESS_STEP_PARAMS[ERallazoProcessStep.calibIR] as ProcessStepParams_Intensity; }
        }

        /// <summary>
        /// Normalization process params accessor
        /// </summary>
        public ProcessStepParams_Normalization Scale
        {
            get { return PROCESS_STEP_PARAMS[ERallazoProcessStep.Scale] as ProcessStepParams_Normalization; }
        }

        /// <summary>
        /// Crop process params accessor
        /// </summary>
        public ProcessStepParams_Crop Crop
        {
            get { return PROCESS_STEP_PARAMS[ERallazoProcessStep.crop] as ProcessStepParams_Crop; }
        }

        /// <summary>
        /// ProcessParamsClass constructor
        /// Instanciate step one by one, without using polymorphism with a unique list of
        /// CProcessStepParams because it is useful to acces directy the value in code. So, if we
        /// use a collection, we have to perform dynamic cast in the code wich is ugly and confusing
        /// </summary>
        public ProcessParams_eShel()
            : base()
        {
            // The typed accessors look up these keys and cast with 'as', so a missing entry or an
            // entry of another type makes that accessor return null.
            PROCESS_STEP_PARAMS.Add(ERallazoProcessStep.geometry, new ProcessStepParams_Geometry());
            PROCESS_STEP_PARAMS.Add(ERallazoProcessStep.extraction, new ProcessStepParams_Extraction());
            PROCESS_STEP_PARAMS.Add(ERallazoProcessStep.calibWavelength, new ProcessStepParams_Dispersion());
            PROCESS_STEP_PARAMS.Add(ERallazoProcessStep.calibIR, new ProcessStepParams_Intensity());
            PROCESS_STEP_PARAMS.Add(ERallazoProcessStep.Scale, new ProcessStepParams_Normalization());
            PROCESS_STEP_PARAMS.Add(ERallazoProcessStep.crop, new ProcessStepParams_Crop());
        }

        //override
        public override ProcessParams CreateInstance()
        {
            return new ProcessParams_eShel();
        }

        public override ProcessParams Duplicate()
        {
            // The cast yields null unless base.Duplicate returns a ProcessParams_eShel.
            // CreateInstance is overridden above to build that type.
            return base.Duplicate() as ProcessParams_eShel;
        }

        public void NotifyReload()
        {
            if (this.EventReload != null)
            {
                this.EventReload(this, new EventArgs());
            }
        }

        public override ERallazoStatus GetStatus(ERallazoProcessStep step)
        {
            // Steps with their own params report their own status. Steps without params are
            // decided by the switch below.
            if (this.PROCESS_STEP_PARAMS.ContainsKey(step))
            {
                return this.PROCESS_STEP_PARAMS[step].GetStatus();
            }
            else
            {
                ERallazoStatus status = ERallazoStatus.Complete;
                switch (step)
                {
                    case ERallazoProcessStep.master:
                        // The master step counts as missing while the flat spectrum position is 0.
                        if (this.Flat_SpectrumPositionY == 0)
                        {
                            status = ERallazoStatus.Missing;
                        }
                        break;
                    case ERallazoProcessStep.preprocess:
                        status = ERallazoStatus.Complete;
                        break;
                    case ERallazoProcessStep.stacked:
                        status = ERallazoStatus.Complete;
                        break;
                    default:
                        // Any other step that has no params entry is Unknown rather than Complete.
                        status = ERallazoStatus.Unknown;
                        break;
                }

                return status;
            }
        }

        #region Xml_Common
        /// <summary>
        /// Xml writing (eShel process params)
        /// </summary>
        /// <param name="p_xmlRootNode">process params node ('s_xmlHeader') or a
        /// node which includes one ('s_xmlHeader')</param>
        /// <returns>true if params have been successfully written</returns>
        public override bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool bSuccess = true;

            try
            {
                // A base failure only lowers the result. The eShel node is still written
                // afterwards.
                if (!base.XmlWrite(p_xmlRootNode))
                {
                    bSuccess = false;
                }

                XmlNode xmlParams = RallazoXmlTools.FindNode(p_xmlRootNode, ProcessParams.s_xmlHeader, true);
                if (xmlParams == null)
                    return false;

                XmlNode xmlNode = RallazoXmlTools.FindNode(xmlParams, s_XmlHeaderEshel, true);
                if (xmlNode == null)
                    return false;

                // Only the version attribute is set here. XmlRead uses it to decide which step
                // nodes to read.
                RallazoXmlTools.SetAttribute(xmlNode, "Version", "4.0");
            }
            catch (Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoProcessData_XmlWrite_error, e.Message), MilaVio.Common.Log.LogLevel.Basic);
                return false;
            }

            return bSuccess;
        }

        //method
        /// <summary>
        /// Xml reading (common spectral process params)
        /// </summary>
        /// <param name="p_xmlNodeRoot">xml node where are stored common spectral process params (or xml root multifich)</param>
        /// <returns>true if params have been successfully read [if not, params
        /// values are set to default values + hard disk backup of the xml]</returns>
        public override bool XmlRead(ref XmlNode p_xmlNodeRoot)
        {
            bool bSuccess = true;

            try
            {
                // A base failure aborts before any step is touched, so every step keeps its
                // current values.
                if (!base.XmlRead(ref p_xmlNodeRoot))
                    return false;

                XmlNode xNode = RallazoXmlTools.FindNode(p_xmlNodeRoot, s_XmlHeaderEshel, false);

                if (xNode == null)
                {
                    // Older files have no eShel child. There the root itself, named with the old
                    // header, holds the step nodes.
                    if (p_xmlNodeRoot.Name == s_xmlHeaderOld)
                    {
                        xNode = p_xmlNodeRoot;
                    }
                    else
                    {
                        return false;
                    }
                }

                double dVersion = 0;
                RallazoXmlTools.ReadAttribute(xNode, "Version", out dVersion);

                // Versions outside [1, 5) read no step, and the method still returns true.
                if (dVersion >= 1 && dVersion < 5)
                {
                    // Each step is read independently. One failure does not stop the others; it
                    // only makes the result false.
                    if (!Geometry.XmlRead(xNode)) 
                        bSuccess = false;

                    if (!Extraction.XmlRead(xNode))
                        bSuccess = false;

                    if (!CalibrationX.XmlRead(xNode))
                        bSuccess = false;

                    if (!CalibrationIR.XmlRead(xNode)) 
                        bSuccess = false;

                    if (dVersion >= 3)
                    {
                        if (!Crop.XmlRead(xNode))
                            bSuccess = false;
                    }
                    else
                    {
                        // Files below version 3 have no crop node. The entry is replaced by a new
                        // default object, so anything still holding the previous Crop instance no
                        // longer sees the stored params.
                        PROCESS_STEP_PARAMS[ERallazoProcessStep.crop] = ProcessStepParams_Crop.Default();
                    }

                    if (dVersion >= 4)
                    {
                        if (!Scale.XmlRead(xNode))
                            bSuccess = false;
                    }
                    else
                    {
                        // Files below version 4 have no scale node, so the default is used: 6650
                        // to 6700, active.
                        PROCESS_STEP_PARAMS[ERallazoProcessStep.Scale] = ProcessStepParams_Normalization.Default();
                    }
                }
            }
            catch (Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoProcess_XmlRead_error, e.Message), MilaVio.Common.Log.LogLevel.Basic);
                return false;
            }

            return bSuccess;
        }
        #endregion

    }

    #endregion
}
