using System;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    //Content of Xml node "Processing/Steps/DarkCreation" for CMOS cameras
    /// </summary>
    public class ProcessStepParams_CMOS : ProcessStepParams
    {
        /// <summary>
        /// Constant containing the exact name of the Xml node to identify the children of current element
        /// </summary>
        public static readonly string XmlNodeId = "CMOS";

        /// <summary>
        /// Method to test if given Xml node is storing params for this task
        /// </summary>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static bool IsNodeName(string nodeName)
        {
            // Node names are matched exactly, case included.
            if( nodeName == XmlNodeId) return true;
            return false;
        }

        #region Attributs
        /// <summary>
        /// Enumerated list of possible methods to correct vertical stripes artifact pattern due to CMOS sensor
        /// </summary>
        public enum CmosSensorCorrectionMethod
        {
            /// <summary>
            /// No correction of CMOS sensor artifact pattern
            /// </summary>
            None,
            /// <summary>
            /// Per column correction based on differences
            /// </summary>
            CMED,
            /// <summary>
            /// Per or row correction based on median value
            /// </summary>
            Median,
            /// <summary>
            /// Per or row correction based on stdev value
            /// </summary>
            SigmaMap,
            /// <summary>
            /// Local per column correction based on stdev value
            /// </summary>
            SigmaNoise
        };
        /// <summary>
        /// Current correction method to be used to contract CMOS sensor artifact pattern
        /// </summary>
        public CmosSensorCorrectionMethod CorrectionMethod { get; set; } = CmosSensorCorrectionMethod.CMED;

        /// <summary>
        /// Is binning activated
        /// </summary>
        public bool BinningActive { get; set; }

        /// <summary>
        /// Size of the binning to number of pixels represented by 1 pixel
        /// 1: no action, 2: 2x2 pixels become 1 pixel
        /// </summary>
        public int Binning { get; set; } = 1;

        #endregion Attributes

        /// <summary>
        /// Factory method to create an instanec of the structure
        /// </summary>
        /// <returns></returns>
        public override ProcessStepParams CreateInstance() { return new ProcessStepParams_CMOS(); }

        #region Constructors

        /// <summary>
        /// Defaults are CMED correction, binning off and a binning size of 1.
        /// </summary>
        public ProcessStepParams_CMOS()
        {}

        /// <summary>
        /// Constructed with particular values
        /// </summary>
        /// <param name="correction"></param>
        /// <param name="binning_active"></param>
        /// <param name="binning"></param>
        public ProcessStepParams_CMOS(CmosSensorCorrectionMethod correction, bool binning_active, int binning) : this()
        {
            CorrectionMethod = correction;
            BinningActive = binning_active;
            Binning = binning;
        }
        #endregion constructors

        /// <summary>
        /// Copy values from another same type structure
        /// </summary>
        /// <param name="parameters"></param>
        public void CopyFrom(ProcessStepParams_CMOS parameters)
        {
            // Copies into this instance, unlike Duplicate which builds a new one.
            CorrectionMethod = parameters.CorrectionMethod;
            BinningActive = parameters.BinningActive;
            Binning= parameters.Binning;
        }

        /// <summary>
        /// Comparison test
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>True is all values in the structure all equal</returns>
        public override bool IsEqual(Object obj)
        {
            var o = obj as ProcessStepParams_CMOS;
            if (o == null) return false;

            // Unlike the other step parameter classes here, this comparison does not call
            // base.IsEqual.
            if (this.CorrectionMethod != o.CorrectionMethod || this.Binning != o.Binning || this.BinningActive != o.BinningActive)
            { return false; }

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
        /// Gives a default set of values
        /// </summary>
        /// <returns></returns>
        public static ProcessStepParams_CMOS Default()
        {
            // The default turns binning on, unlike a plain constructed instance, but with a size
            // of 1.
            var p = new ProcessStepParams_CMOS(CmosSensorCorrectionMethod.CMED,true,1);

            return p;
        }

        /// <summary>
        /// Displayed form of values
        /// </summary>
        /// <returns></returns>
        public override string ToString() { return string.Format(RallazoStrings.ProcessStepParams_CMOS, this.CorrectionMethod, (this.BinningActive? "1":"0"), this.Binning); }

        /// <summary>
        /// Duplicate current value for independant copy
        /// </summary>
        /// <returns></returns>
        public override ProcessStepParams Duplicate()
        {

           var copy = base.Duplicate() as ProcessStepParams_CMOS;
           copy.CorrectionMethod = this.CorrectionMethod;
           copy.Binning = this.Binning;
           copy.BinningActive = this.BinningActive;
           return copy;
        }

        /// <summary>
        /// Always complete
        /// </summary>
        /// <returns></returns>
        public override ERallazoStatus GetStatus() { return ERallazoStatus.Complete; }

        public override bool XmlWrite(XmlNode p_node)
        {
            bool result = true;
            try
            {
                //Create or go to this node
                //Write the values in the child
                var node = RallazoXmlTools.FindNode(p_node, ProcessStepParams_CMOS.XmlNodeId, true);
                if (node == null) return false;

                // Save the version just in case
                string correction = "";
                // Each method is written under a fixed name so the file does not depend on enum
                // numbering; an unknown value writes an empty string.
                switch (this.CorrectionMethod)
                {
                    case CmosSensorCorrectionMethod.None: correction = "None"; break;
                    case CmosSensorCorrectionMethod.CMED: correction = "CMED"; break;
                    case CmosSensorCorrectionMethod.Median: correction = "Median"; break;
                    case CmosSensorCorrectionMethod.SigmaMap: correction = "SigmaMap"; break;
                    case CmosSensorCorrectionMethod.SigmaNoise: correction = "SigmaNoise"; break;
                }

                RallazoXmlTools.SetAttribute(node, "Version", "1", true);
                RallazoXmlTools.SetAttribute(node, "Correction", correction, true);

                // Binning settings go in a child node, created when absent.
                var subnode = RallazoXmlTools.FindNode(node, "Binning", true);
                RallazoXmlTools.SetAttribute(subnode, "Active", this.BinningActive, true);
                RallazoXmlTools.SetAttribute(subnode, "Size", this.Binning, true);
            }
            catch(Exception err)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "CMOS", err.Message),LogLevel.Basic);
                return false;
            }
            return result;
        }

        public override bool XmlRead(XmlNode p_node)
        {
            bool result = true;
            try
            {
                var node = RallazoXmlTools.FindNode(p_node, ProcessStepParams_CMOS.XmlNodeId, false);
                if (node == null) return false;

                // Read the version just in case
                double version = 0;
                // The version is read but does not change how the node is parsed.
                RallazoXmlTools.ReadAttribute(node, "Version", out version);

                string correction;
                // An absent or unknown correction name keeps the current method rather than
                // failing the read.
                if (RallazoXmlTools.ReadAttribute(node, "Correction", out correction))
                {
                    if (correction == "None") { this.CorrectionMethod = CmosSensorCorrectionMethod.None; }
                    else if (correction == "CMED") { this.CorrectionMethod = CmosSensorCorrectionMethod.CMED; }
                    else if (correction == "Median") { this.CorrectionMethod = CmosSensorCorrectionMethod.Median; }
                    else if (correction == "SigmaMap") { this.CorrectionMethod = CmosSensorCorrectionMethod.SigmaMap; }
                    else if (correction == "SigmaNoise") { this.CorrectionMethod = CmosSensorCorrectionMethod.SigmaNoise; }
                }

                XmlNode subnode; 
                // Without a Binning node, or without either attribute, the current binning values
                // stay as they were.
                if (RallazoXmlTools.FindNode(node, "Binning", false,out subnode))
                {
                    bool b;
                    if (RallazoXmlTools.ReadAttribute(subnode, "Active", out b))
                    {
                        this.BinningActive = b;
                    }

                    int i;
                    if (RallazoXmlTools.ReadAttribute(subnode, "Size", out i))
                    {
                        this.Binning = i;
                    }
                }


            }
            catch (Exception err)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "CMOS", err.Message),LogLevel.Basic);
                return false;
            }
            return result;
        }

    }
}
