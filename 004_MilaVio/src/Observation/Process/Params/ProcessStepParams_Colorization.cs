/*
 * Holds colour weights for three baskets named RED, GREEN and BLUE and persists them under a
 * Colorization XML node with Red, Green and Blue children. The constructor gives each basket a
 * single nonzero component, in a different position for each, and Default returns an instance with
 * those values. Equality, duplication, text and XML all treat the three baskets the same way, and
 * the status is fixed at Complete.
 */
using System;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Step.Color;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Params
{
    public class ProcessStepParams_Colorization : ProcessStepParams
    {
        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_Colorization();
        }

        /// <summary>
        /// XmlWrite always uses XmlNodeId, while XmlRead falls back to XmlOldNodeId when that node
        /// is missing, so files using either name load.
        /// </summary>
        public static readonly string XmlNodeId = "Colorization";
        public static readonly string XmlOldNodeId = "ColorImagingParams";


        // Color ?
        public BasketColorParams BLUE = new BasketColorParams();
        public BasketColorParams GREEN = new BasketColorParams();
        public BasketColorParams RED = new BasketColorParams();

        public ProcessStepParams_Colorization()
        {
            BLUE.Set(0.0, 0.0, 2.8);
            RED.Set(3.0, 0.0, 0.0);
            GREEN.Set(0.0, 2.4, 0.0);
        }

        /// <summary>
        /// Compares only the three baskets through BasketColorParams.IsEqual; null or an argument
        /// of another type gives false.
        /// </summary>
        public override bool IsEqual(object obj)
        {
            ProcessStepParams_Colorization arg = obj as ProcessStepParams_Colorization;
            if (arg == null)
                return false;
            if (BLUE.IsEqual(arg.BLUE) == false || RED.IsEqual(arg.RED) == false || GREEN.IsEqual(arg.GREEN) == false)
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Both the base Equals and the basket comparison must succeed.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (base.Equals(obj) == false)
                return false;
            return IsEqual(obj);
        }

        public static ProcessStepParams_Colorization  Default()
        {
            return new ProcessStepParams_Colorization();
        }

        public override string ToString()
        {
            return string.Format(RallazoStrings.ProcessStepParams_Colorization, RED.ToString(), GREEN.ToString(), BLUE.ToString());
        }
        /// <summary>
        /// The base copy must be a ProcessStepParams_Colorization, or dup is null and the next line
        /// throws; each basket field is then set to the result of that basket's own Duplicate.
        /// </summary>
        public override ProcessStepParams Duplicate()
        {
            ProcessStepParams_Colorization dup = base.Duplicate() as ProcessStepParams_Colorization;
            dup.BLUE    = BLUE.Duplicate();
            dup.RED     = RED.Duplicate();
            dup.GREEN   = GREEN.Duplicate();
            return dup;
        }

        /// <summary>
        /// The status does not depend on the basket values.
        /// </summary>
        public override ERallazoStatus GetStatus()
        {
            return ERallazoStatus.Complete;
        }

        
        // Persistence
        public override bool            XmlWrite(XmlNode p_node)
        {
            bool res = true;
            try
            {
                // The write passes true to FindNode for the Colorization node and for each channel
                // node. A missing channel node or a failed channel write marks the result false,
                // but the other channels are still written.
                XmlNode nodeSelf = RallazoXmlTools.FindNode(p_node, XmlNodeId, true);
                if (nodeSelf == null)
                    return false;
                RallazoXmlTools.SetAttribute(nodeSelf, "Version", "1.0", true);
                
                // Red
                XmlNode node = RallazoXmlTools.FindNode(nodeSelf, "Red", true);
                if (node == null)
                    res = false;
                else if (RED.XmlWrite(node) == false)
                    res = false;

                // Green
                node = RallazoXmlTools.FindNode(nodeSelf, "Green", true);
                if (node == null)
                    res = false;
                else if (GREEN.XmlWrite(node) == false)
                    res = false;

                // Blue
                node = RallazoXmlTools.FindNode(nodeSelf, "Blue", true);
                if (node == null)
                    res = false;
                else if (BLUE.XmlWrite(node) == false)
                    res = false;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "Colorization", e.Message), LogLevel.Basic, false);
                return false;
            }
            return res;
        }
        public override bool            XmlRead(XmlNode p_node)
        {
            bool res = true;
            try
            {
                XmlNode nodeSelf = RallazoXmlTools.FindNode(p_node, XmlNodeId, false);
                if (nodeSelf == null)
                {
                    nodeSelf = RallazoXmlTools.FindNode(p_node, XmlOldNodeId, false);
                    if (nodeSelf == null)
                        return false;
                }

                double version = 0;
                RallazoXmlTools.ReadAttribute(nodeSelf, "Version", out version);
                // Channels are read only for version 1 or higher; otherwise the call returns true
                // and the baskets keep their current values, such as the constructor defaults.
                if (version >= 1)
                {
                    // Red
                    XmlNode node = RallazoXmlTools.FindNode(nodeSelf, "Red", false);
                    // Each missing or unreadable channel marks the result false while the
                    // remaining channels are still read, so a partial load can leave some baskets
                    // updated and others unchanged.
                    if (node == null)
                    {
                        res = false;
                    }
                    else if (RED.XmlRead(node) == false)
                    {
                        res = false;
                    }

                    // Green
                    node = RallazoXmlTools.FindNode(nodeSelf, "Green", false);
                    if (node == null)
                    {
                        res = false;
                    }
                    else if (GREEN.XmlRead(node) == false)
                    {
                        res = false;
                    }
                    // Blue
                    node = RallazoXmlTools.FindNode(nodeSelf, "Blue", false);
                    if (node == null)
                    {
                        res = false;
                    }
                    else if (BLUE.XmlRead(node) == false)
                    {
                        res = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and reported as false; baskets read before the exception
                // keep their new values.
                RallazoLogger.LogError(String.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "Colorization", e.Message), LogLevel.Basic, false);
                return false;
            }
            return res;
        }

    }
}
