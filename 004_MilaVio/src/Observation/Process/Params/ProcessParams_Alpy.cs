/*
 * Holds the per-step processing parameters for the Alpy 600 spectroscopy flow and moves them to
 * and from XML. The constructor registers one parameter object per step in StepParamsMgr, and the
 * typed properties read those entries back with as, giving null if an entry was replaced by
 * another type. XmlRead and XmlWrite call the base first, then work under an "Alpy600" node, and
 * XmlRead resets the crop and scaling steps to defaults when the stored version predates them.
 * GetStatus answers registered steps through their own objects and uses a fixed table for the
 * rest.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using System;
using System.IO;
using System.Xml;

namespace MilaVio.Observation.Process.Params
{
    public class ProcessParams_Alpy : ProcessParams
    {
        /// <summary>
        /// Child node under the params header that carries this class's version attribute; XmlRead
        /// can also use the root itself when it has the old header name.
        /// </summary>
        public static readonly string s_strXmlHeaderAlpy600 = "Alpy600";

        protected override FileInfo DefaultFileName => new FileInfo(
            RallazoConfig.UserApplicationDataFolder + "DefaultsProcessParams_Alpy.xml");

        /// <summary>
        /// Asks the extraction step for the parameters that apply to this image, then returns the
        /// vertical centre of their spectrum area truncated toward zero, e.g. a centre Y of 512.8
        /// gives 512.
        /// </summary>
        public int Flat_SpectrumPositionY(RallazoImage_Characteristics image)
        {
            ProcessStepParams_Extraction extraction;
            Extraction.GetParametersForImage(image, out extraction);

            return (int)extraction.SpectrumArea.GetCenter_Y();
        }

        public ProcessStepParams_Geometry Geometry => StepParamsMgr[ERallazoProcessStep.geometry] as ProcessStepParams_Geometry;

        public ProcessStepParams_Extraction Extraction
        {
            get => StepParamsMgr[ERallazoProcessStep.extraction] as ProcessStepParams_Extraction;
            set => StepParamsMgr[ERallazoProcessStep.extraction] = value;
        }

        public ProcessStepParams_CalibrationX_SingleOrder CalibrationX => StepParamsMgr[ERallazoProcessStep.calibX] as ProcessStepParams_CalibrationX_SingleOrder;

        public ProcessStepParams_Intensity CalibrationIR => StepParamsMgr[ERallazoProcessStep.calibIR] as ProcessStepParams_Intensity;

        public ProcessStepParams_Scaling Scale
        {
            get => StepParamsMgr[ERallazoProcessStep.Scale] as ProcessStepParams_Scaling;
        }

        public ProcessStepParams_Crop Crop => StepParamsMgr[ERallazoProcessStep.Crop] as ProcessStepParams_Crop;

        /// <summary>
        /// The step properties read these entries, so each one must be registered with the type its
        /// property casts to, or that property returns null.
        /// </summary>
        public ProcessParams_Alpy()
        {
            StepParamsMgr.Set(ERallazoProcessStep.master, new ProcessStepParams_Master());
            StepParamsMgr.Set(ERallazoProcessStep.geometry, new ProcessStepParams_Geometry());
            StepParamsMgr.Set(ERallazoProcessStep.extraction, new ProcessStepParams_Extraction());
            StepParamsMgr.Set(ERallazoProcessStep.calibX, new ProcessStepParams_CalibrationX_SingleOrder());
            StepParamsMgr.Set(ERallazoProcessStep.calibIR, new ProcessStepParams_Intensity());
            StepParamsMgr.Set(ERallazoProcessStep.Scale, new ProcessStepParams_Scaling());
            StepParamsMgr.Set(ERallazoProcessStep.Crop, new ProcessStepParams_Crop());
        }

        public override ProcessParams CreateInstance()
        {
            return new ProcessParams_Alpy();
        }

        public override ProcessParams Duplicate()
        {
            return base.Duplicate() as ProcessParams_Alpy;
        }

        /// <summary>
        /// The order argument is ignored, so every order of a step shares one status.
        /// </summary>
        public override ERallazoStatus GetStatus(ERallazoProcessStep step, int order)
        {
            return GetStatus(step);
        }

        public override ERallazoStatus GetStatus(ERallazoProcessStep step)
        {
            // Steps registered in the constructor answer through their own parameter object; only
            // other steps reach the switch.
            if (StepParamsMgr.ContainsKey(step))
            {
                return StepParamsMgr[step].GetStatus();
            }

            var status = ERallazoStatus.Complete;
            switch (step)
            {
                case ERallazoProcessStep.master:
                    if ((int)Extraction.SpectrumArea.GetCenter_Y() == 0)
                    {
                        status = ERallazoStatus.Missing;
                    }
                    break;
                case ERallazoProcessStep.preprocess:
                    status = ERallazoStatus.Complete;
                    break;
                case ERallazoProcessStep.stack:
                    status = ERallazoStatus.Complete;
                    break;
                case ERallazoProcessStep.Final:
                    status = ERallazoStatus.Complete;
                    break;
                // Steps this flow does not list report Unknown rather than Complete.
                default:
                    status = ERallazoStatus.Unknown;
                    break;
            }
            return status;
        }

        public override bool XmlWrite(XmlNode p_xmlRootNode)
        {
            // A base write failure only clears the flag, so this node's version is still written;
            // a missing node or an exception returns false at once.
            var flag = true;
            try
            {
                if (!base.XmlWrite(p_xmlRootNode))
                {
                    flag = false;
                }
                var xmlNode = p_xmlRootNode.FindNode(s_xmlHeader, true);
                if (xmlNode == null)
                {
                    return false;
                }
                var xmlNode2 = xmlNode.FindNode(s_strXmlHeaderAlpy600, true);
                if (xmlNode2 == null)
                {
                    return false;
                }
                // XmlRead's step-reading branch only covers versions from 1 up to, but not
                // including, 5, so a node at 5.0 has none of its steps read back by this method.
                xmlNode2.SetAttribute("Version", "5.0", true);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RallazoProcessData_XmlWrite_error,
                    "ProcessParams_Spectrometry", ex.Message));
                return false;
            }
            return flag;
        }

        public override bool XmlRead(ref XmlNode p_xmlNodeRoot)
        {
            var flag = true;
            try
            {
                // Unlike XmlWrite, a base read failure stops here before any step is touched.
                if (!base.XmlRead(ref p_xmlNodeRoot))
                {
                    return false;
                }
                var xmlNode = p_xmlNodeRoot.FindNode(s_strXmlHeaderAlpy600);

                if (xmlNode == null)
                {
                    // With no "Alpy600" child, a root carrying the old header name is itself taken
                    // as the node holding the version and step data; any other root fails the
                    // read.
                    if (p_xmlNodeRoot.Name == ProcessParams.s_xmlHeaderOld)
                    {
                        xmlNode = p_xmlNodeRoot;
                    }
                    else
                    {
                        return false;
                    }
                }

                double version = 0;
                RallazoXmlTools.ReadAttribute(xmlNode, "Version", out version);

                // Trace: version 2 reads geometry, extraction, wavelength and intensity
                // calibration, then resets crop and scale to defaults; version 3 also reads crop;
                // version 4 reads crop and scale. Version 5 or more skips the block and returns
                // the flag as it stands.
                if (version >= 1 && version < 5)
                {
                    // A step read failure only clears the flag, so the later steps still load.
                    if (!Geometry.XmlRead(xmlNode))
                    {
                        flag = false;
                    }
                    if (!Extraction.XmlRead(xmlNode))
                    {
                        flag = false;
                    }
                    if (!CalibrationX.XmlRead(xmlNode))
                    {
                        flag = false;
                    }
                    if (!CalibrationIR.XmlRead(xmlNode))
                    {
                        flag = false;
                    }
                    if (version >= 3)
                    {
                        if (!Crop.XmlRead(xmlNode))
                        {
                            flag = false;
                        }
                    }
                    else
                    {
                        // Versions before 3 carry no crop data, so the crop entry is replaced by a
                        // fresh default instead of keeping what it held.
                        StepParamsMgr[ERallazoProcessStep.Crop] = ProcessStepParams_Crop.Default();
                    }
                    if (version >= 4)
                    {
                        if (!Scale.XmlRead(xmlNode))
                        {
                            flag = false;
                        }
                    }
                    else
                    {
                        // Likewise, versions before 4 have no scaling data, so the scale entry is
                        // reset to its default.
                        StepParamsMgr[ERallazoProcessStep.Scale] = ProcessStepParams_Scaling.Default();
                    }
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RallazoProcess_XmlRead_error,
                    ex.Message));
                return false;
            }
            return flag;
        }
    }
}
