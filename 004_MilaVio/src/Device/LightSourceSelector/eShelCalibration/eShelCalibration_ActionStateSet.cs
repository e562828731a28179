using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Xml;

namespace MilaVio.Device.LightSourceSelector.eShelCalibration
{
    /// <summary>
    /// A dictionary of calibration actions and their on/off state.
    /// </summary>
    public class eShelCalibration_ActionStateSet : Dictionary<EnumEshelCalibration_Action, bool>
    {
        /// <summary>
        /// Write the eShel calibration lamp status to an XML node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool WriteXml(XmlNode node)
        {
            try
            {
                // Write version
                RallazoXmlTools.SetAttribute(node, "Version", 1, true);

                // Each action becomes one attribute named by its invariant name with value 1 or 0,
                // for example Thorium="1", next to Version="1".
                foreach (EnumEshelCalibration_Action key in this.Keys)
                {
                    RallazoXmlTools.SetAttribute(node, (new eshelCalibration_Action(key)).InvariantName(), this[key] ? 1 : 0, true);
                }

                return true;
            }
            catch (Exception exception)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlWrite_Error, "eShelCalibrator_actionStateSet", exception.Message));
            }
            return false;
        }

        /// <summary>
        /// Read the eShel calibration lamp status from an XML node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool ReadXml(XmlNode node)
        {
            try
            {
                double version;
                // Version is read but not used to change how the attributes are parsed.
                RallazoXmlTools.ReadAttribute(node, "Version", out version);

                // The set is cleared first, so actions missing from the node are absent rather
                // than off.
                this.Clear();

                foreach (XmlNode child in node.Attributes)
                {
                    // Any attribute that is not an action name, Version included, is skipped.
                    if (eshelCalibration_Action.FromInvariantName(child.Name, out EnumEshelCalibration_Action key))
                    {
                        // A value that is not an integer throws; the error is logged and the set
                        // is left with only the entries read so far. Any value other than 1 means
                        // off.
                        var val = int.Parse(child.Value);
                        this.Add(key, val == 1);
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlWrite_Error, "eShelCalibrator", exception.Message));
            }
            return false;
        }
    }
}
