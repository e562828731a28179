using System;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    //Content of Xml node "Processing/Steps/MasterCreation" for all cameras
    /// </summary>
    public class ProcessStepParams_Master : ProcessStepParams
    {
        /// <summary>
        /// Constant containing the exact name of the Xml node to identify the children of current element
        /// </summary>
        public static readonly string XmlNodeId = "Master";

        /// <summary>
        /// Method to test if given Xml node is storing params for this task
        /// </summary>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static bool IsNodeName(string nodeName)
        {
            if(nodeName == XmlNodeId) return true;
            return false;
        }

        /// <summary>
        /// Number of standard deviations past which a pixel counts as hot; defaults to 7.
        /// </summary>
        public int HotPixelNbSigmaThreshold { get; set; } = 7;

        /// <summary>
        /// Factory method to create an instanec of the structure
        /// </summary>
        /// <returns></returns>
        public override ProcessStepParams CreateInstance() { return new ProcessStepParams_Master(); }

        /// <summary>
        /// Creates an instance with default values
        /// </summary>
        public ProcessStepParams_Master() { }

        /// <summary>
        /// Constructed with a particular value
        /// </summary>
        /// <param name="hot_pixel_nb_sigma"></param>
        public ProcessStepParams_Master(int hot_pixel_nb_sigma):this()
        {
            HotPixelNbSigmaThreshold = hot_pixel_nb_sigma;
        }

        /// <summary>
        /// Copy values from another same type structure
        /// </summary>
        /// <param name="parameters"></param>
        public void CopyFrom(ProcessStepParams_Master parameters)
        {
            // Copies into this instance, unlike Duplicate which builds a new one.
            HotPixelNbSigmaThreshold = parameters.HotPixelNbSigmaThreshold;
        }
        /// <summary>
        /// Comparison test
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>True is all values in the structure all equal</returns>
        public override bool IsEqual(Object obj)
        {
            var o = obj as ProcessStepParams_Master;
            if (o == null) return false;
            // Unlike the other steps here, this comparison does not call base.IsEqual.
            if (o.HotPixelNbSigmaThreshold != this.HotPixelNbSigmaThreshold) return false;

            return true;
        }

        public override int GetHashCode()
        {
            // The hash stays the base one, so instances that IsEqual treats as equal may still
            // have different hashes.
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            // Equals holds only when the base Equals and the field comparison both agree.
            if (!base.Equals(obj)) return false;
            return IsEqual(obj);
        }


        /// <summary>
        /// Displayed form of values
        /// </summary>
        /// <returns></returns>
        public override string ToString() { return String.Format(RallazoStrings.ProcessStepParams_HotPixels, this.HotPixelNbSigmaThreshold); }

        /// <summary>
        /// Duplicate current value for independant copy
        /// </summary>
        /// <returns></returns>
        public override ProcessStepParams Duplicate()
        {

            var copy = base.Duplicate() as ProcessStepParams_Master;
            copy.HotPixelNbSigmaThreshold = this.HotPixelNbSigmaThreshold;
            
            return copy;
        }


        /// <summary>
        /// Always complete
        /// </summary>
        /// <returns></returns>
        public  override ERallazoStatus GetStatus() { return  ERallazoStatus.Complete; }

        public override bool XmlWrite(XmlNode node)
        {
            bool result = true;
            try
            {
                //Create or go to this node
                //Write the values in the child
                var subnode = RallazoXmlTools.FindNode(node, ProcessStepParams_Master.XmlNodeId, true);
                // The check is made on the parent node, not on the node just found.
                if (node == null) return false;

                // Save the version just in case
                RallazoXmlTools.SetAttribute(node, "Version", "1", true);

                RallazoXmlTools.SetAttribute(subnode, "HotPixelNbSigmaThreshold", this.HotPixelNbSigmaThreshold, true);
            }
            catch (Exception err)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "Master", err.Message),LogLevel.Basic);
                return false;
            }
            return result;
        }

        public override bool XmlRead(XmlNode node)
        {
            bool result = true;
            try
            {
                var subnode = RallazoXmlTools.FindNode(node, ProcessStepParams_Master.XmlNodeId, false);
                if (subnode == null) return false;

                // Read the version just in case
                double version = 0;
                RallazoXmlTools.ReadAttribute(subnode, "Version", out version);

                int h;
                // An absent threshold attribute keeps the current value and does not fail the
                // read.
                if (RallazoXmlTools.ReadAttribute(subnode, "HotPixelNbSigmaThreshold", out h))
                {
                    this.HotPixelNbSigmaThreshold = h;
                }
            }
            catch (Exception err)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "Master", err.Message),LogLevel.Basic);
                return false;
            }
            return result;
        }




    }

}
