/*
 * Settings for the registration step: an on/off switch, the registration mode, a lesser-square
 * refinement with its delta and oversampling, and a crop flag. They are written as attributes of a
 * Registration node with a LesserSquare child, and read back from that node or from the older
 * ProcessRegistrationData name. Duplicate copies all six fields onto the base copy, and Equals
 * compares those same six after the base comparison.
 */
using System;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Step.Registration;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Params
{
    public class ProcessStepParams_Registration : ProcessStepParams
    {
        public bool Activated = true;
        public ERegistrationType Mode = ERegistrationType.Intercorrelation;

        public bool UseLesserSquare = false;
        public double LesserSquare_DELTA = 10;
        public int LesserSquare_OVERSAMPLING = 10;

        public bool Crop = true;

        /// <summary>
        /// Returns a fresh object with the field defaults: enabled, intercorrelation mode, lesser
        /// square off with delta 10 and oversampling 10, crop on.
        /// </summary>
        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_Registration();
        }

        public override ProcessStepParams Duplicate()
        {
            // The as cast gives null unless the base copy is a ProcessStepParams_Registration, and
            // the assignments below would then throw.
            ProcessStepParams_Registration ret = base.Duplicate() as ProcessStepParams_Registration;

            // UseLesserSquare is copied along with the other fields, as Equals compares it.
            ret.UseLesserSquare = this.UseLesserSquare;
            ret.LesserSquare_DELTA = this.LesserSquare_DELTA;
            ret.LesserSquare_OVERSAMPLING = this.LesserSquare_OVERSAMPLING;
            ret.Mode = this.Mode;
            ret.Activated = this.Activated;
            ret.Crop = this.Crop;
            return ret;
        }

        /// <summary>
        /// Reports Complete whatever the field values are.
        /// </summary>
        public override ERallazoStatus GetStatus()
        {
            return ERallazoStatus.Complete;
        }

        public override bool XmlWrite(XmlNode p_node)
        {
            bool ret = true;

            try
            {
                XmlNode nodeRegistration = RallazoXmlTools.FindNode(p_node, ProcessStepParams_Registration.XmlNodeId, true);
                if (nodeRegistration == null)
                {
                    return false;
                }

                // Booleans are stored as "1" or "0"; with the defaults the node gets Mode
                // "Intercorrelation", Enabled "1" and Crop "1".
                RallazoXmlTools.SetAttribute(nodeRegistration, "Version", "1.1", true);
                RallazoXmlTools.SetAttribute(nodeRegistration, "Mode", Mode.ToString(), true);
                RallazoXmlTools.SetAttribute(nodeRegistration, "Enabled", Activated ? "1" : "0", true);
                RallazoXmlTools.SetAttribute(nodeRegistration, "Crop", Crop ? "1" : "0", true);

                XmlNode nodeLS = RallazoXmlTools.FindNode(nodeRegistration, "LesserSquare", true);
                if (nodeLS == null)
                {
                    return false;
                }

                RallazoXmlTools.SetAttribute(nodeLS, "Version", "2.0", true);
                RallazoXmlTools.SetAttribute(nodeLS, "Enabled", UseLesserSquare ? "1" : "0", true);
                // Both numbers are turned to text by ToString with the current culture.
                RallazoXmlTools.SetAttribute(nodeLS, "Delta", LesserSquare_DELTA.ToString(), true);
                RallazoXmlTools.SetAttribute(nodeLS, "Oversampling", LesserSquare_OVERSAMPLING.ToString(), true);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoRegistrationData_XmlWrite_error, ex.Message), LogLevel.Basic, false);
                return false;
            }
            return ret;
        }

        public override bool XmlRead(XmlNode p_node)
        {
            bool ret = true;

            try
            {
                // The current node name is tried first, then the old one; when neither is present
                // the method returns false with no field changed.
                XmlNode nodeRegistration = RallazoXmlTools.FindNode(p_node, ProcessStepParams_Registration.XmlNodeId, false);
                if (nodeRegistration == null)
                {
                    nodeRegistration = RallazoXmlTools.FindNode(p_node, ProcessStepParams_Registration.XmlNodeIdOld, false);
                    if (nodeRegistration == null)
                    {
                        return false;
                    }
                }

                double versionIP;
                RallazoXmlTools.ReadAttribute(nodeRegistration, "Version", out versionIP);

                // Only the attributes present are applied, so a missing one keeps the current
                // value. Enabled and Crop treat every value except "0" as true, so "false" turns
                // them on. When Mode fails to parse, Enum.TryParse leaves the enum's default value
                // in Mode and the result becomes false.
                foreach (XmlAttribute att in nodeRegistration.Attributes)
                {
                    switch (att.Name)
                    {
                        case "Mode":
                            if (!Enum.TryParse(att.Value, out Mode))
                            {
                                ret = false;
                            }
                            break;
                        case "Enabled":
                            Activated = (att.Value != "0");
                            break;
                        case "Crop":
                            Crop = (att.Value != "0");
                            break;
                        default:
                            break;
                    }
                }

                // A missing LesserSquare child returns false after the main attributes above have
                // already been applied.
                XmlNode nodeLS = RallazoXmlTools.FindNode(nodeRegistration, "LesserSquare", false);
                if (nodeLS == null)
                {
                    return false;
                }

                int iTmp;
                // The lesser-square Enabled must parse as an integer, any nonzero one meaning on:
                // "2" enables, "0" disables, and "yes" marks failure and keeps the old value.
                // Oversampling is parsed straight into its field, so text that isn't an integer
                // leaves 0 there and gives false.
                foreach (XmlAttribute att in nodeLS.Attributes)
                {
                    switch (att.Name)
                    {
                        case "Version":
                            if (!RallazoConvert.TryParse(att.Value, out versionIP))
                            {
                                ret = false;
                            }
                            break;
                        case "Enabled":
                            if (!int.TryParse(att.Value, out iTmp))
                            {
                                ret = false;
                            }
                            else
                            {
                                UseLesserSquare = (iTmp != 0);
                            }
                            break;
                        case "Delta":
                            if (!RallazoConvert.TryParse(att.Value, out LesserSquare_DELTA))
                            {
                                ret = false;
                            }
                            break;
                        case "Oversampling":
                            if (!int.TryParse(att.Value, out LesserSquare_OVERSAMPLING))
                            {
                                ret = false;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoRegistrationData_XmlRead_error, ex.Message), LogLevel.Basic, false);
                return false;
            }
            return ret;
        }

        public static readonly String XmlNodeIdOld = "ProcessRegistrationData";
        public static readonly String XmlNodeId = "Registration";

        /// <summary>
        /// Either node name counts, matching the two names XmlRead accepts.
        /// </summary>
        public static bool IsNodeName(string nodeName)
        {
            if ((nodeName == ProcessStepParams_Registration.XmlNodeId) || (nodeName == ProcessStepParams_Registration.XmlNodeIdOld))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Delegates to the base, so the registration fields play no part in the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Equal only when the base comparison holds, obj is a ProcessStepParams_Registration and
        /// all six fields match; the delta is compared as an exact double, so 10 and 10.0000001
        /// differ.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            ProcessStepParams_Registration p = obj as ProcessStepParams_Registration;
            if (p == null)
            {
                return false;
            }

            if (this.Activated != p.Activated
                || this.Mode != p.Mode
                    || this.UseLesserSquare != p.UseLesserSquare
                    || this.LesserSquare_DELTA != p.LesserSquare_DELTA
                    || this.LesserSquare_OVERSAMPLING != p.LesserSquare_OVERSAMPLING
                    || this.Crop != p.Crop)
            {
                return false;
            }

            return true;
        }
    }
}
