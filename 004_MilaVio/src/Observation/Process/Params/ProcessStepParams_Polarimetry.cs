/*
 * Holds the positions of two spots, A and B, for the polarimetry step and stores them as child
 * nodes of a Polarimetry XML node. New objects place A at (80, 100) and B at (120, 100), and
 * Rotate turns both about a shared reference point. Equality compares the base state and the four
 * coordinates, and Duplicate gives the copy its own spot values. XML reading and writing go
 * through each spot's own XmlRead and XmlWrite, and a failure on one spot still lets the other be
 * processed.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;
using System;
using System.Xml;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Step polarimetry parameters
    /// </summary>
    public class ProcessStepParams_Polarimetry : ProcessStepParams
    {
        public static readonly string XmlNodeId = "Polarimetry";

        #region Spot A & B positions

        /// <summary>
        /// These are public fields, so callers can edit the spots directly; Rotate and Duplicate
        /// assign new values to them.
        /// </summary>
        public PointD SpotA = new PointD() ;
        public PointD SpotB = new PointD();
        #endregion Spot A & B positions

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessStepParams_Polarimetry()
        {
            SpotA.X = +80;
            SpotA.Y = 100;
            SpotB.X = +120;
            SpotB.Y = 100;
        }
        #endregion Constructor

        #region GetHashCode / Equals
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (base.Equals(obj)==false)
            {
                return false;
            }

            ProcessStepParams_Polarimetry other = obj as ProcessStepParams_Polarimetry;
            if (other == null)
            {
                return false;
            }

            // Coordinates must match exactly under !=, so a NaN coordinate never compares equal.
            if ((this.SpotA.X != other.SpotA.X) ||
                (this.SpotA.Y != other.SpotA.Y) ||
                (this.SpotB.X != other.SpotB.X) ||
                (this.SpotB.Y != other.SpotB.Y))
            {
                return false;
            }
            return true;
        }

        #endregion GetHashCode / Equals
        /// <summary>
        /// Both spots turn by the same angle about the same reference point, and each field is
        /// replaced by the result of its own Rotate.
        /// </summary>
        public void Rotate(PointD reference, double angle)
        {
            SpotA = SpotA.Rotate(reference, angle);
            SpotB = SpotB.Rotate(reference, angle);
        }

        #region GetStatus
        public override ERallazoStatus GetStatus()
        {
            return ERallazoStatus.Complete;
        }
        #endregion GetStatus

        #region CreateInstance / Duplicate
        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_Polarimetry();
        }

        public override ProcessStepParams Duplicate()
        {
            ProcessStepParams_Polarimetry obj = base.Duplicate() as ProcessStepParams_Polarimetry;
            // Each spot field is set from that spot's own Duplicate instead of sharing this
            // object's reference.
            obj.SpotA = SpotA.Duplicate();
            obj.SpotB = SpotB.Duplicate();
            return obj;
        }
        #endregion CreateInstance / Duplicate

        #region XmlWrite

        public override bool XmlWrite(XmlNode p_node)
        {
            bool res = true;
            try
            {
                XmlNode nodeParams = RallazoXmlTools.FindNode(p_node, XmlNodeId, true);
                if (nodeParams == null)
                {
                    return false;
                }

                RallazoXmlTools.SetAttribute(nodeParams, "Version", "1.0", true);

                // A missing or failed spot only clears res, and writing goes on to spot B, so one
                // bad spot does not stop the other.
                XmlNode nodeA = RallazoXmlTools.FindNode(nodeParams, "SpotA", true);
                if (nodeA==null)
                {
                    res = false;
                }
                else
                {
                    if (SpotA.XmlWrite(nodeA)==false)
                    {
                        res = false;
                    }
                }

                XmlNode nodeB = RallazoXmlTools.FindNode(nodeParams, "SpotB", true);
                if (nodeB == null)
                {
                    res = false;
                }
                else
                {
                    if (SpotB.XmlWrite(nodeB) == false)
                    {
                        res = false;
                    }
                }
          
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessStepParams_Polarimetry", ex.Message));
                return false;
            }
            return res;
        }
        #endregion XmlWrite

        #region XmlRead
        public override bool XmlRead(XmlNode p_node)
        {
            bool res = true;
            try
            {
                XmlNode nodeParams = RallazoXmlTools.FindNode(p_node, XmlNodeId);
                if (nodeParams == null)
                {
                    return false;
                }
                // The out argument is what assigns this. Below version 1, neither spot is read and
                // true is returned.
                double version;
                RallazoXmlTools.ReadAttribute(nodeParams, "Version", out version);
                if (version >= 1)
                {
                    XmlNode nodeA = RallazoXmlTools.FindNode(nodeParams, "SpotA");
                    if (nodeA == null)
                    {
                        res = false;
                    }
                    else
                    {
                        // As in writing, a missing or unreadable spot A sets the result to false,
                        // but spot B is still read.
                        if (SpotA.XmlRead(nodeA) == false)
                        {
                            res = false;
                        }
                    }

                    XmlNode nodeB = RallazoXmlTools.FindNode(nodeParams, "SpotB");
                    if (nodeB == null)
                    {
                        res = false;
                    }
                    else
                    {
                        if (SpotB.XmlRead(nodeB) == false)
                        {
                            res = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error, ex.Message));
                return false;
            }
            return res;
        }
        #endregion XmlRead
    }
}
