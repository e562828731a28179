using System;
using System.Text;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Results
{
    /// <summary>
    /// All data associated to determining the horizontal interval between orders
    /// in calibration pass.
    /// </summary>
    public class ProcessStepResults_EchelleCalibrationDetection
    {
        /// <summary>
        /// Gets or sets the horizontal offset (in pixels) for next order on the right 
        /// in search for calibration lines.
        /// </summary>
        public double HorizontalPixelOffsetPerVerticalPixel;

        /// <summary>
        /// Gets the result of first calibration pass
        /// </summary>
        public ProcessStepResults_CalibrationPass Primary = new ProcessStepResults_CalibrationPass();

        /// <summary>
        /// Gets the result of second calibration pass
        /// </summary>
        public ProcessStepResults_CalibrationPass Secondary = new ProcessStepResults_CalibrationPass();

        /// <summary>
        /// Primary and Secondary are rebuilt through their own Copy calls, so the new objects share
        /// no range data with the source.
        /// </summary>
        public ProcessStepResults_EchelleCalibrationDetection Copy(ProcessStepResults_EchelleCalibrationDetection source)
        {
            HorizontalPixelOffsetPerVerticalPixel = source.HorizontalPixelOffsetPerVerticalPixel;
            Primary = source.Primary.Copy(source.Primary);
            Secondary = source.Secondary.Copy(source.Primary);
            return (this);
        }

        /// <summary>
        /// A standard ToString() override
        /// </summary>
        /// <returns>A description of the instance members content</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(1);
            // Only the offset is shown; neither pass appears in this text.
            sb.Append(" OrderLambdaOffset:" + HorizontalPixelOffsetPerVerticalPixel);
            return (sb.ToString());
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
                // Created when absent; the null check covers a FindNode that cannot create the
                // node.
                XmlNode calibDetectionNode = RallazoXmlTools.FindNode(p_node, "CalibrationDetection", true);
                if (calibDetectionNode == null)
                    return false;

                RallazoXmlTools.SetAttribute(calibDetectionNode, "Version", "1.0");
                // Stored as Offset; XmlRead reads the same attribute name, so the two names must
                // change together.
                RallazoXmlTools.SetAttribute(calibDetectionNode, "Offset", HorizontalPixelOffsetPerVerticalPixel);
                XmlNode primary = RallazoXmlTools.FindNode(calibDetectionNode, "Primary", true);
                Primary.XmlWrite(primary);
                
                XmlNode secondary = RallazoXmlTools.FindNode(calibDetectionNode, "Secondary", true);
                Secondary.XmlWrite(secondary);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "CalibrationDetection", e.Message), LogLevel.Basic);
                return (false);
            }
            return (bRes);
        }

        /// <summary>
        /// Reads the instance members from the XmlNode passed
        /// </summary>
        /// <param name="p_node">The XmlNode in which to read</param>
        /// <returns>true if success, false otherwise</returns>
        public bool XmlRead(XmlNode p_node)
        {
            bool bRes = true;
            
            try
            {
                XmlNode calibDetectionNode = RallazoXmlTools.FindNode(p_node, "CalibrationDetection");
                if (calibDetectionNode == null)
                    return false;

                //Possible tests on the version here for future compatibility
                double readVersion;
                RallazoXmlTools.ReadAttribute(calibDetectionNode, "Version", out readVersion);

                // A missing or unreadable offset marks the read false, but both passes are still
                // read.
                if (!RallazoXmlTools.ReadAttribute(calibDetectionNode, "Offset", out HorizontalPixelOffsetPerVerticalPixel))
                    bRes = false;
                // Each pass writes its own CalibrationDetermination child, so Primary and
                // Secondary need separate parent nodes.
                XmlNode primary = RallazoXmlTools.FindNode(calibDetectionNode, "Primary");
                if (!Primary.XmlRead(primary))
                    bRes = false;
                
                XmlNode secondary = RallazoXmlTools.FindNode(calibDetectionNode, "Secondary", true);
                // A failure in either pass gives false overall without stopping the other read.
                if (!Secondary.XmlRead(secondary))
                    bRes = false;
            }
            catch (Exception e)
            {
                // Exceptions are logged and turned into false; values read before the failure stay
                // in place.
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcess_XmlRead_error, "CalibrationDetection", e.Message), LogLevel.Basic);
                return (false);
            }
            return (bRes);
        }
    }
}
