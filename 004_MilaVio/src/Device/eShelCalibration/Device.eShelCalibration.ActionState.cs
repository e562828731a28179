/*
 * Records a true/false state per eShel calibration action and saves it to or loads it from
 * attributes on an XML element. WriteXml writes a Version attribute and then one attribute per
 * key, named by the action's invariant name and holding 1 or 0. ReadXml clears the set and
 * rebuilds it from whichever attributes parse as action names. Both methods log any exception and
 * return false instead of throwing.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Xml;

namespace MilaVio.Device.eShelCalibration
{
    public class eShelCalibration_ActionStateSet : Dictionary<EnumEshelCalibration_Action, bool>
    {

        /// <summary>
        /// Example: {ActionA: true, ActionB: false} gives Version="1" plus one attribute per
        /// action, ActionA="1" and ActionB="0". Attributes already on the node with other names are
        /// left in place.
        /// </summary>
        public bool WriteXml(XmlNode node)
        {
            try
            {
                node.SetAttribute("Version", 1);

                foreach (var key in Keys)
                {
                    node.SetAttribute(new eshelCalibration_Action(key).InvariantName(), this[key] ? 1 : 0);
                }

                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlWrite_Error, "eShelCalibrator_actionStateSet", ex.Message));
            }
            return false;
        }

        /// <summary>
        /// The Version attribute is read but its value does not change how the other attributes are
        /// parsed.
        /// </summary>
        public bool ReadXml(XmlNode node)
        {
            try
            {
                double xml_version;
                var bVersion = RallazoXmlTools.ReadAttribute(node, "Version", out xml_version);

                // Clearing first means the result reflects only the node's attributes, so a node
                // with no matching attributes leaves the set empty.
                this.Clear();
                foreach (XmlAttribute attr in node.Attributes)
                {
                    EnumEshelCalibration_Action action;
                    if (eshelCalibration_Action.FromInvariantName(attr.Name, out action))
                    {
                        // Any integer other than 1 (for example 0 or 2) gives false. A non-integer
                        // value throws and the method returns false, and any entries added before
                        // that attribute stay in the set.
                        int i = int.Parse(attr.Value);
                        this.Add(action, i == 1);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlWrite_Error, "eShelCalibrator", ex.Message));
            }
            return false;
        }
    }
}
