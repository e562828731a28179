using System;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    //Content of Xml node "Processing/Steps/Final" for all cameras
    /// </summary>
    public class ProcessStepParams_Final : ProcessStepParams
    {
        /// <summary>
        /// Constant containing the exact name of the Xml node to identify the children of current element
        /// </summary>
        public static readonly string XmlNodeId = "Final";

        /// <summary>
        /// Method to test if given Xml node is storing params for this task
        /// </summary>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static bool IsNodeName(string nodeName)
        {
            // Node names are matched exactly, case included.
            if(nodeName== XmlNodeId) return true;
            return false;
        }

        /// <summary>
        /// Factory method to create an instanec of the structure
        /// </summary>
        /// <returns></returns>
        public override ProcessStepParams CreateInstance() { return new ProcessStepParams_Final(); }

        /// <summary>
        /// Do we carry out the final ROS merging
        /// Only false for test and debug purpose
        /// </summary>
        public bool Merge{ get; set; } = true;

        /// <summary>
        /// Creates a data structure with no information specified
        /// </summary>
        public ProcessStepParams_Final()
        {}
        /// <summary>
        /// Any two instances of this type are equal; Merge is not compared.
        /// </summary>
        public override bool IsEqual(Object obj)
        {
            if (!(obj is ProcessStepParams_Final)) return false;
            return true;
        }

        /// <summary>
        /// Gives a default set of values
        /// </summary>
        /// <returns></returns>
        public static ProcessStepParams_Final Default()
        {
            return new ProcessStepParams_Final();
        }

        /// <summary>
        /// Displayed form of values
        /// </summary>
        /// <returns></returns>
        public override string ToString() { return ""; }

        /// <summary>
        /// Duplicate current value for independant copy
        /// </summary>
        /// <returns></returns>
        public override ProcessStepParams Duplicate()
        {

            var copy = base.Duplicate() as ProcessStepParams_Final;
            // Merge is carried over by Duplicate although it is not saved.
            copy.Merge = this.Merge;
            return copy;
        }


        /// <summary>
        /// CHECK IF PARAMS ARE MEANINGFUL
        /// </summary>
        /// <returns></returns>
        public  override ERallazoStatus GetStatus()
        { return  ERallazoStatus.Complete; }

        public override bool XmlWrite(XmlNode node)
        {
            bool result = true;
            try
            {
                //Create or go to this node
                //Write the values in the child
                var subnode = RallazoXmlTools.FindNode(node, ProcessStepParams_Final.XmlNodeId, true);
                // FindNode with true creates the node when absent.
                if (subnode == null) return false;

                // Save the version just in case
                RallazoXmlTools.SetAttribute(subnode, "Version", "1.0", true);
            }
            catch(Exception err)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "Final", err.Message),LogLevel.Basic);
                return false;
            }
            return result;
        }

        public override bool XmlRead(XmlNode node)
        {
            bool result = true;
            try
            {
                var subnode = RallazoXmlTools.FindNode(node, ProcessStepParams_Final.XmlNodeId, false);
                // The read fails only when the Final node is missing; nothing in it is applied.
                if (subnode == null) return false;

                // Read the version just in case
                double version = 0;
                RallazoXmlTools.ReadAttribute(subnode, "Version", out version);

            }
            catch (Exception err)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "Final", err.Message),LogLevel.Basic);
                return false;
            }
            return result;
        }
    }
}
