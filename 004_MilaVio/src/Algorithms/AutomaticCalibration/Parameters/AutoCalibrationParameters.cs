using System;
using System.Xml;
using MilaVio.Algorithms.AutomaticCalibration.Process.Detection;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Algorithms.AutomaticCalibration.Parameters
{
    /// <summary>
    /// Gather all the parameters of the automatic calibration
    /// </summary>
    public class AutoCalibrationParameters
    {
        /// <summary>
        /// Parameters of the lines detection.
        /// </summary>
        public LinesDetectionParameters LinesDetectionParameters  = new LinesDetectionParameters();
        /// <summary>
        /// Parameters of the dispersion function calculation.
        /// </summary>
        public LinesCorrelationParameters LinesCorrelationParameters = new LinesCorrelationParameters();
        /// <summary>
        /// Percentage of the range, 100 by default. It is saved and loaded as the "Range_percent"
        /// attribute.
        /// </summary>
        public double Range_pct { get; set; } = 100.0;

        /// <summary>
        /// Affect all the values of « o » (model) to the current instance
        /// </summary>
        /// <param name="o">Model</param>
        public void Assign (AutoCalibrationParameters o)
        {
            // Each sub-parameter object is duplicated rather than shared, so later edits to the
            // model do not change this instance. A null model throws here.
            LinesDetectionParameters = o.LinesDetectionParameters.Duplicate();
            LinesCorrelationParameters = o.LinesCorrelationParameters.Duplicate();
            Range_pct = o.Range_pct;
        }

        /// <summary>
        /// Return « true » if the current instance is completly identical to « obj »
        /// </summary>
        /// <param name="obj">Instance to compare</param>
        /// <returns>Are instance completly identicals</returns>
        public bool IsEqual(Object obj)
        {
            // Any object that is null or not an AutoCalibrationParameters compares as not equal.
            AutoCalibrationParameters p = obj as AutoCalibrationParameters;
            if (p == null) return false;
            // Equal only when both sub-parameter sets match by their own IsEqual and the range
            // percentage is exactly the same double.
            if (!LinesDetectionParameters.IsEqual(p.LinesDetectionParameters) || 
                !LinesCorrelationParameters.IsEqual (p.LinesCorrelationParameters)|| 
                Range_pct != p.Range_pct) return false;
            return true;
        }

        /// <summary>
        /// Create a new instance of « AutoCalibrationParameters »
        /// and affect all his members with the values of the current
        /// </summary>
        /// <returns>A new instance with copied values of the current one</returns>
        public AutoCalibrationParameters Duplicate()
        {
            AutoCalibrationParameters o = new AutoCalibrationParameters();
            // Assign duplicates the sub-objects, so the returned copy shares no parameter object
            // with this one.
            o.Assign(this);
            return o;
        }

        /// <summary>
        /// Returns a string that represents the automatic wavelength calibration parameters
        /// </summary>
        /// <returns>String that represents the automatic wavelength calibration parameters</returns>
        public override string ToString()
        {
            // The capacity of 7 is only a starting size, and the builder grows as text is
            // appended.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(7);
            sb.Append(LinesDetectionParameters.ToString());
            sb.Append(", ");
            sb.Append(LinesCorrelationParameters.ToString());
            sb.Append (string.Format(" range[{0}%]", Range_pct));
            return sb.ToString();
        }

        /// <summary>
        /// This function write the current instance to xml node
        /// </summary>
        /// <param name="node">Node to write in</param>
        /// <returns>Return false if there is an error</returns>
        public virtual bool Write(XmlNode node)
        {
            bool bwriteok = true;
            try
            {
                // Write passes true to FindNode and Read passes false. If no node comes back, the
                // method returns false and writes nothing.
                XmlNode auto_calibration_params_node = RallazoXmlTools.FindNode(node, "AutoCalibrationParameters", true);
                if (auto_calibration_params_node == null) return false;

                // Write version
                RallazoXmlTools.SetAttribute(auto_calibration_params_node, "Version", "1.0", true);
                // Both sub-parameter sets write their own child nodes under this node, and Read
                // looks for them under the same node. Moving them breaks reading.
                LinesDetectionParameters.XmlWrite(auto_calibration_params_node);
                LinesCorrelationParameters.XmlWrite(auto_calibration_params_node);
                RallazoXmlTools.SetAttribute(auto_calibration_params_node, "Range_percent", Range_pct, true);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error,
                    "AutomaticWavelengthCalibrationParameters",
                    ex.Message),
                     LogLevel.Basic);
                return false;
            }
            return bwriteok;
        }

        /// <summary>
        /// This function read the current instance from xml node
        /// </summary>
        /// <param name="node">Node to read in</param>
        /// <returns>Return false if there is an error</returns>
        public virtual bool Read(XmlNode node)
        {
            bool breadok = true;
            try
            {
                XmlNode auto_calibration_params_node = RallazoXmlTools.FindNode (node, "AutoCalibrationParameters", false);
                if (auto_calibration_params_node == null) return false;

                // The version is read, but no attribute in this method depends on it.
                double version = 0.0;
                RallazoXmlTools.ReadAttribute(auto_calibration_params_node, "Version", out version);
                
                // A failed sub-read only clears the result flag. Reading goes on, so the other set
                // and the range still load.
                if (LinesDetectionParameters.XmlRead (auto_calibration_params_node) == false) breadok = false;
                if (LinesCorrelationParameters.XmlRead(auto_calibration_params_node) == false) breadok = false;

                double range_pct;
                // If Range_percent is missing, the current value is kept and the result is not
                // marked as failed.
                if (RallazoXmlTools.ReadAttribute(auto_calibration_params_node, "Range_percent", out range_pct))
                    Range_pct = range_pct;
            }
            catch (Exception ex)
            {
                // An exception is logged and returns false. Any values already read before the
                // exception stay in place.
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error,
                                        "Automatic calibration parameters",
                                         ex.Message),
                                        LogLevel.Basic);
                return false;
            }
            return breadok;
        }
    }
}
