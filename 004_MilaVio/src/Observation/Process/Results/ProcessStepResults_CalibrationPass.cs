using System;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Results
{
    /// <summary>
    /// Holds the results of one calibration pass
    /// </summary>
    public class ProcessStepResults_CalibrationPass
    {
        /// <summary>
        /// The results for the limited range
        /// </summary>
        public ProcessStepResults_CalibrationX_SingleOrder LimitedRange = new ProcessStepResults_CalibrationX_SingleOrder();

        /// <summary>
        /// The results for the full range
        /// </summary>
        public ProcessStepResults_CalibrationX_SingleOrder FullRange = new ProcessStepResults_CalibrationX_SingleOrder();

        /// <summary>
        /// Builds a new pass whose two ranges are duplicates of this instance's ranges, so later
        /// changes to either object do not reach the other.
        /// </summary>
        public ProcessStepResults_CalibrationPass Copy(ProcessStepResults_CalibrationPass source)
        {
            return new ProcessStepResults_CalibrationPass()
            {
                LimitedRange = LimitedRange.Duplicate(),
                FullRange = FullRange.Duplicate(),
            };
        }

        /// <summary>
        /// Writes the current instance to the XmlNode passed
        /// </summary>
        /// <param name="p_node">The XmlNode in which to save</param>
        /// <returns>true if success, false otherwise</returns>
        public bool XmlWrite(XmlNode p_node)
        {
            bool bRes = true;
            try
            {
                // The true flag creates the node when absent, so writing into an empty parent
                // still succeeds.
                XmlNode calibDeterminationNode = RallazoXmlTools.FindNode(p_node, "CalibrationDetermination", true);
                if (calibDeterminationNode == null)
                    return false;

                // Written as text; readers parse it back as a double.
                RallazoXmlTools.SetAttribute(calibDeterminationNode, "Version", "1.0");

                // Each range gets its own child node because both ranges write a node of the same
                // name beneath the node passed.
                XmlNode limited = RallazoXmlTools.FindNode(calibDeterminationNode, "LimitedRange", true);
                LimitedRange.XmlWrite(limited);
                XmlNode full = RallazoXmlTools.FindNode(calibDeterminationNode, "FullRange", true);
                FullRange.XmlWrite(full);
            }
            catch (Exception e)
            {
                // Any exception while writing is logged and reported as false rather than
                // propagated.
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "CalibrationPass", e.Message), LogLevel.Basic);
                return (false);
            }
            return (bRes);
        }

        /// <summary>
        /// Reads the current instance members from the XmlNode passed
        /// </summary>
        /// <param name="node">The XmlNode in which to read</param>
        /// <returns>true if success, false otherwise</returns>
        public bool XmlRead(XmlNode node)
        {
            bool bRes = true;

            try
            {
                // Files written by this class use CalibrationDetermination; older files use
                // CalibrationPass and must still load.
                XmlNode calibDeterminationNode = RallazoXmlTools.FindNode(node, "CalibrationDetermination");
                if (calibDeterminationNode == null)
                {
                    //Before 5.3.0
                    calibDeterminationNode = RallazoXmlTools.FindNode(node, "CalibrationPass");
                }

                if (calibDeterminationNode == null)
                    return false;

                //Possible tests on the version here for future compatibility
                double currentVersion;
                // The version is read but not used yet; a missing attribute does not fail the
                // read.
                RallazoXmlTools.ReadAttribute(calibDeterminationNode, "Version", out currentVersion);

                // In the older layout the limited range was stored as FirstPass directly under the
                // parent node, not under the pass node.
                XmlNode limitedRangeNode = RallazoXmlTools.FindNode(calibDeterminationNode, "LimitedRange");
                if (limitedRangeNode == null)
                {
                    //Before 5.3.0
                    limitedRangeNode = RallazoXmlTools.FindNode(node, "FirstPass");
                }
                // A failed range read marks the result false but does not stop the other range
                // from being read.
                if (!LimitedRange.XmlRead(limitedRangeNode)) 
                    bRes = false;

                XmlNode fullRangeNode = RallazoXmlTools.FindNode(calibDeterminationNode, "FullRange");
                if (fullRangeNode == null)
                {
                    //Before 5.3.0
                    fullRangeNode = RallazoXmlTools.FindNode(node, "FullRange");
                }
                if (!FullRange.XmlRead(fullRangeNode))
                    bRes = false;
            }
            catch (Exception e)
            {
                // Exceptions end the read with false; members already read keep their new values.
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error, "CalibrationPass", e.Message), LogLevel.Basic);
                return (false);
            }
            return (bRes);
        }
    }
}
