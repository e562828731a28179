/*
 * Extends the imaging parameters with a colorization step and its XML section. The constructor
 * adds the colorization entry on top of whatever the base registers, GetStatus answers for
 * colorization and Final and hands every other step to the base, and the XML methods run the base
 * first and then handle a "ColorizationParams" node, also accepting the older "ColorImagingParams"
 * name when reading.
 */
#region

using MilaVio.Common.Log;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using System;
using System.IO;
using System.Xml;

#endregion

namespace MilaVio.Observation.Process.Params
{
    public class ProcessParams_Color : ProcessParams_Imaging
    {
        public static readonly string s_XmlId = "ColorizationParams";

        /// <summary>
        /// Older node name; XmlRead looks for it only when s_XmlId is absent.
        /// </summary>
        public static readonly string s_oldId = "ColorImagingParams";

        protected override FileInfo DefaultFileName => new FileInfo(
            MilaVio.Config.RallazoConfig.UserApplicationDataFolder + "DefaultsProcessParams_Color.xml");

        /// <summary>
        /// Cast with as, so this is null if the colorization entry is replaced by an object of
        /// another type.
        /// </summary>
        private ProcessStepParams_Colorization COLORIZATION
        {
            get { return StepParamsMgr[ERallazoProcessStep.colorization] as ProcessStepParams_Colorization; }
        }

        public ProcessParams_Color()
        {
            StepParamsMgr.Set(ERallazoProcessStep.colorization, new ProcessStepParams_Colorization());
        }

        public override ProcessParams CreateInstance()
        {
            return new ProcessParams_Color();
        }

        public override ProcessParams Duplicate()
        {
            return base.Duplicate() as ProcessParams_Color;
        }

        /// <summary>
        /// Colorization and Final are reported Complete whatever their values; every other step
        /// defers to ProcessParams_Imaging.
        /// </summary>
        public override ERallazoStatus GetStatus(ERallazoProcessStep step)
        {
            var status = ERallazoStatus.Complete;
            switch (step)
            {
                case ERallazoProcessStep.colorization:
                    status = ERallazoStatus.Complete;
                    break;
                case ERallazoProcessStep.Final:
                    status = ERallazoStatus.Complete;
                    break;
                default:
                    status = base.GetStatus(step);
                    break;
            }
            return status;
        }

        public override bool XmlWrite(XmlNode p_xmlRootNode)
        {
            var flag = true;
            try
            {
                // A base write failure only clears the flag; the version node is still written.
                if (!base.XmlWrite(p_xmlRootNode))
                {
                    flag = false;
                }
                var xmlNode = MilaVio.Common.Tools.RallazoXmlTools.FindNode(p_xmlRootNode, ProcessParams.s_xmlHeader,
                    true);
                if (xmlNode == null)
                {
                    return false;
                }
                var xmlNode2 = MilaVio.Common.Tools.RallazoXmlTools.FindNode(xmlNode, s_XmlId, true);
                if (xmlNode2 == null)
                {
                    return false;
                }
                // XmlRead hands off to the colorization step only when the version reads as
                // exactly 1, so a node written here at 2.0 is not passed to that step by this
                // class's XmlRead.
                MilaVio.Common.Tools.RallazoXmlTools.SetAttribute(xmlNode2, "Version", "2.0", true);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(
                    string.Format(Resources.Localization.RallazoStrings.RallazoProcessData_XmlWrite_error,
                        "ProcessParams_Color", ex.Message));
                return false;
            }
            return flag;
        }

        public override bool XmlRead(ref XmlNode p_xmlNodeRoot)
        {
            var flag = true;
            try
            {
                if (!base.XmlRead(ref p_xmlNodeRoot))
                {
                    return false;
                }
                var xmlNode = MilaVio.Common.Tools.RallazoXmlTools.FindNode(p_xmlNodeRoot, s_XmlId, false);

                // A document with neither node name is treated as having no colorization data and
                // still counts as a successful read.
                if (xmlNode == null)
                {
                    xmlNode = MilaVio.Common.Tools.RallazoXmlTools.FindNode(p_xmlNodeRoot, s_oldId, false);
                    if (xmlNode == null)
                    {
                        return true;
                    }
                }
                double num;
                MilaVio.Common.Tools.RallazoXmlTools.ReadAttribute(xmlNode, "Version", out num);
                // The step reads from the root passed in, not from the node found above, and only
                // a failure of that step clears the flag.
                if (num == 1 &&
                    !COLORIZATION.XmlRead(p_xmlNodeRoot))
                {
                    flag = false;
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RallazoProcess_XmlRead_error, ex.Message));
                return false;
            }
            return flag;
        }
    }
}
