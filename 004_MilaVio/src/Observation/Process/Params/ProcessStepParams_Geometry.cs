/*
 * Holds the image geometry settings: a tilt angle in degrees, and a smile given by a reference row
 * and a radius in pixels. XmlWrite stores them as attributes on "Tilt" and "Smile" children of a
 * version 1.0 node. XmlRead accepts the current or legacy node name and parses each attribute with
 * the invariant culture, reading the children only when the version is at least 1. Status,
 * equality, duplication and ToString all use these same three values.
 */
using System;
using MilaVio.Common;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
using System.Xml;

namespace MilaVio.Observation.Process.Params
{
    public class ProcessStepParams_Geometry : ProcessStepParams
    {
        #region xml Node names
        public static readonly string XmlNodeId = "Geometry";
        public static readonly string XmlNodeIdOld = "ProcessGeometryData"; // keep for backward compatibility
        public static bool IsNodeName(string nodeName)
        {
            if (nodeName == XmlNodeId ||
                nodeName == XmlNodeIdOld
                )
            {
                return true;
            }
            return false;
        }
        #endregion

        #region parameters_LC
        /// <summary>
        /// Tilt angle in degrees, stored as the "Angle_dg" attribute of the Tilt child.
        /// </summary>
        public double Tilt_dg = 0;

        /// <summary>
        /// Smile reference row, stored as "Y0". A zero radius, stored as "Radius", makes GetStatus
        /// report Incomplete.
        /// </summary>
        public int Smile_y0_px = 0;
        public double Smile_radius_px = 0;
        #endregion

        /// <summary>
        /// step parameters summary
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Tilt and radius are formatted with at most two decimals; for example, 0.12345 shows
            // as "0.12" and 3.0 as "3".
            return string.Format("Tilt={0}, Smile: y={1}, radius={2}" ,
                Tilt_dg.ToString("0.##") , Smile_y0_px, Smile_radius_px.ToString("0.##")
                );
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// After base equality, all three values must match exactly, with no tolerance on the
        /// doubles.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }
            ProcessStepParams_Geometry objCasted = obj as ProcessStepParams_Geometry;
            if (objCasted == null)
            {
                return false;
            }

            if (
                this.Tilt_dg != objCasted.Tilt_dg
                || this.Smile_y0_px != objCasted.Smile_y0_px
                || this.Smile_radius_px != objCasted.Smile_radius_px
                )
            {
                return false;
            }
            return true;
        }

        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_Geometry();
        }
        public override ProcessStepParams Duplicate()
        {
            // The cast relies on base.Duplicate returning an object of this class.
            ProcessStepParams_Geometry copy = (ProcessStepParams_Geometry)(base.Duplicate());
            copy.Tilt_dg = Tilt_dg;
            copy.Smile_radius_px = Smile_radius_px;
            copy.Smile_y0_px = Smile_y0_px;

            return copy;
        }

        /// <summary>
        /// Complete only when both tilt and smile radius are non-zero. A tilt of exactly 0
        /// therefore gives Incomplete even when a radius is set.
        /// </summary>
        public override ERallazoStatus GetStatus()
        {
            if (Tilt_dg != 0 && Smile_radius_px != 0)
            {
                return ERallazoStatus.Complete;
            }
            return ERallazoStatus.Incomplete;
        }

        #region XML restore/recapture

        /// <summary>
        /// Child node names shared by XmlWrite and XmlRead.
        /// </summary>
        public static readonly string s_strXmlHeader_Tilt = "Tilt";
        public static readonly string s_strXmlHeader_Smile = "Smile";


        /// <summary>
        /// Finds or creates the node and its two children and sets their attributes. Exceptions are
        /// logged with the localised write-error message and return false.
        /// </summary>
        public override bool XmlWrite(XmlNode p_node)
        {
            bool bRes = true;
            try
            {

                // Node Level -1
                XmlNode node_data = RallazoXmlTools.FindNode(p_node, XmlNodeId, true);
                if (node_data == null)
                {
                    return false;
                }
                RallazoXmlTools.SetAttribute(node_data, "Version", "1.0");

                // If a child cannot be found or created, its values are skipped without failing
                // the write.
                XmlNode node_Tilt = RallazoXmlTools.FindNode(node_data, s_strXmlHeader_Tilt, true);
                if (node_Tilt != null)
                {
                    RallazoXmlTools.SetAttribute(node_Tilt, "Angle_dg", Tilt_dg, true);
                }

                XmlNode node_Smile = RallazoXmlTools.FindNode(node_data, s_strXmlHeader_Smile, true);
                if (node_Smile != null)
                {
                    RallazoXmlTools.SetAttribute(node_Smile, "Y0", Smile_y0_px, true);
                    RallazoXmlTools.SetAttribute(node_Smile, "Radius", Smile_radius_px, true);
                }
            }
            catch (Exception ex)
            {
                // Problème développeur
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoGeometryData_XmlWrite_error, ex.Message),
                    LogLevel.Basic);
                return false;
            }
            return bRes;
        }

        public override bool XmlRead(XmlNode p_node)
        {
            bool bRes = true;
            try
            {
                XmlNode node_data = RallazoXmlTools.FindNode(p_node, XmlNodeId, false);
                if (node_data == null)
                {
                    // check if using old config file in this case
                    node_data = RallazoXmlTools.FindNode(p_node, XmlNodeIdOld, false); // keep for backward compatibility
                    if (node_data == null)
                    {
                        return false;
                    }
                }

                double version = 0;
                // Version is found by scanning the attributes. An unparseable value marks the read
                // as failed. With no Version attribute the value stays 0, so no child is read.
                foreach (XmlAttribute node_att in node_data.Attributes)
                {
                    if (node_att.Name == "Version")
                    {
                        if (!RallazoConvert.TryParse(node_att.Value, out version))
                        {
                            bRes = false;
                        }
                    }
                }

                if (version >= 1)
                {
                    double val;
                    XmlNode node_Tilt = RallazoXmlTools.FindNode(node_data, s_strXmlHeader_Tilt, false);
                    if (node_Tilt != null)
                    {
                        foreach (XmlAttribute node_att in node_Tilt.Attributes)
                        {
                            if (node_att.Name == "Angle_dg")
                            {
                                // The invariant culture makes "1.5" parse the same on every
                                // locale. A bad value fails the read and keeps the current tilt.
                                if (Double.TryParse(node_att.Value, System.Globalization.NumberStyles.Any,
                                    System.Globalization.CultureInfo.InvariantCulture,
                                    out val))
                                {
                                    Tilt_dg = val;
                                }
                                else
                                {
                                    bRes = false;
                                }
                            }
                        }
                    }
                    XmlNode node_Smile = RallazoXmlTools.FindNode(node_data, s_strXmlHeader_Smile, false);
                    if (node_Smile != null)
                    {
                        int tmpInt;
                        foreach (XmlAttribute node_att in node_Smile.Attributes)
                        {
                            // Unknown attributes on Smile are ignored. Each known one is parsed on
                            // its own, so one bad value does not block the other.
                            switch (node_att.Name)
                            {
                                case "Y0":
                                    if (int.TryParse(node_att.Value, System.Globalization.NumberStyles.Any,
                                    System.Globalization.CultureInfo.InvariantCulture,
                                    out tmpInt))
                                    {
                                        Smile_y0_px = tmpInt;
                                    }
                                    else
                                    { bRes = false; }
                                    break;
                                case "Radius":
                                    if (Double.TryParse(node_att.Value, System.Globalization.NumberStyles.Any,
                                    System.Globalization.CultureInfo.InvariantCulture,
                                    out val))
                                    {
                                        Smile_radius_px = val;
                                    }
                                    else { bRes = false; }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Problème développeur
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoGeometryData_XmlRead_error, ex.Message),
                    LogLevel.Basic);
                return false;
            }
            return bRes;
        }
        #endregion
    }
}
