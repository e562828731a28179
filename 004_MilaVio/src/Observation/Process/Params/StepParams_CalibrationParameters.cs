/*
 * Holds the generic automatic calibration settings shared by several calibration techniques: line
 * (edge) detection, line correlation, and the percentage of intersected lines to find. Other step
 * parameters embed it and call Write and Read with their own node, and these methods place the
 * settings in a "CalibXAutoParams" child. Reading also accepts the older "DispertionAutoParams"
 * name. For files below version 6, it resets the detection and correlation settings to defaults
 * instead of reading them.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System;
using System.Text;
using System.Xml;

using MilaVio.Resources.Localization;
using MilaVio.Algorithms.AutomaticCalibration.Parameters;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Generic automatic calibration parameters 
    /// used by different techniques
    /// </summary>
    public class StepParams_CalibrationParameters : ProcessStepParams
    {
        #region overrides
        /// <summary>
        /// Takes the nested objects through their Duplicate methods and copies the range; Duplicate
        /// builds on this method.
        /// </summary>
        public void Assign(StepParams_CalibrationParameters o)
        {
            LinesDetectionParameters = o.LinesDetectionParameters.Duplicate();
            LinesCorrelationParameters = o.LinesCorrelationParameters.Duplicate();
            Range_pct = o.Range_pct;
        }

        /// <summary>
        /// The nested settings are compared through their own IsEqual, and the range is compared
        /// exactly.
        /// </summary>
        public override bool IsEqual(object obj)
        {
            StepParams_CalibrationParameters step = obj as StepParams_CalibrationParameters;
            if (step == null) return false;

            if (!LinesDetectionParameters.IsEqual(step.LinesDetectionParameters)) return false;
            if (!LinesCorrelationParameters.IsEqual(step.LinesCorrelationParameters)) return false;
            if (Range_pct != step.Range_pct) return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Requires base equality first, then the same checks as IsEqual.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj)) return false;
            return IsEqual(obj);
        }

        public override ProcessStepParams CreateInstance()
        {
            return new StepParams_CalibrationParameters();
        }

        /// <summary>
        /// Built from CreateInstance plus Assign rather than base.Duplicate, so only the three
        /// settings of this class are carried into the copy.
        /// </summary>
        public override ProcessStepParams Duplicate()
        {
            StepParams_CalibrationParameters step = CreateInstance() as StepParams_CalibrationParameters;
            step.Assign(this);
            return step;
        }
        /// <summary>
        /// With the default range, the text ends with " range[99%]".
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(7);
            sb.Append(LinesDetectionParameters.ToString());
            sb.Append(", ");
            sb.Append(LinesCorrelationParameters.ToString());
            sb.Append(string.Format(" range[{0}%]", Range_pct));
            return sb.ToString();
        
        }

        public bool Write(System.Xml.XmlNode p_node)
        {
            bool bReturn = true;
            try
            {
                XmlNode node = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_CalibX_Auto, true);
                if (node == null) return false;

                // Version 6.0 tells Read that the nested detection and correlation settings are
                // present in the node.
                RallazoXmlTools.SetAttribute(node, "Version", "6.0", true);
                LinesDetectionParameters.XmlWrite(node);
                LinesCorrelationParameters.XmlWrite(node);
                RallazoXmlTools.SetAttribute(node, "Range_percent", Range_pct, true);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "CalibX auto calibration", e.Message));
                return false;
            }

            return bReturn;
        }

        /// <summary>
        /// Returns false when neither node name is found. A failed nested read only turns the
        /// result false, and the range is still read.
        /// </summary>
        public bool Read(System.Xml.XmlNode p_node)
        {
            bool bReturn = true;
            try
            {
                XmlNode node = FindNode(p_node);
                if (node == null)
                    return false;

                double version = 0;
                RallazoXmlTools.ReadAttribute(node, "Version", out version);

                // Before version 6 the nested settings are not read; fresh default objects replace
                // the current ones.
                if (version < 6)
                {
                    LinesCorrelationParameters = new LinesCorrelationParameters();
                    LinesDetectionParameters = new LinesDetectionParameters();
                }
                else
                {
                    if (!LinesDetectionParameters.XmlRead(node))
                        bReturn = false;
                    if (!LinesCorrelationParameters.XmlRead(node))
                        bReturn = false;
                }
                double range;
                // The range is read only from version 5 on. Earlier files, or a missing attribute,
                // keep the current value.
                if (version >= 5 && RallazoXmlTools.ReadAttribute(node, "Range_percent", out range))
                    Range_pct = range;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "calibX auto calibration", e.Message));
                return false;
            }

            return bReturn;
        }

        #endregion

        #region tools
        public static readonly string ArchiveNodeName_CalibX_Auto = "CalibXAutoParams";

        /// <summary>
        /// Recognizes this node by either its current name or the name used by older archives.
        /// </summary>
        public static bool IsNodeName(string s)
        {
            // older archives use the previous node name
            return s == ArchiveNodeName_CalibX_Auto || s == "DispertionAutoParams";
        }

        /// <summary>
        /// Find this child node in parent. If not found, a compatibility search is done for very first archived versions
        /// </summary>
        /// <param name="p_node"></param>
        /// <returns></returns>
        public static XmlNode FindNode(XmlNode p_node)
        {
            // The current name is tried first, and the older name only when the current one is
            // absent.
            XmlNode node = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_CalibX_Auto, false);
            if (node == null)
            {
                // seek compatibility
                node = RallazoXmlTools.FindNode(p_node, "DispertionAutoParams", true);
            }
            return node;

        }
        #endregion

        /// <summary>
        /// Parameters for line detection (more precisely edges detection)
        /// </summary>
        public LinesDetectionParameters LinesDetectionParameters = new LinesDetectionParameters();

        /// <summary>
        /// Parameters for lines correlation
        /// </summary>
        public LinesCorrelationParameters LinesCorrelationParameters = new LinesCorrelationParameters();

        /// <summary>
        /// Number of intersected lines to be found for all orders. If zero all orders are processed but it is 
        /// not reliable. default is 99%
        /// </summary>
        public double Range_pct { get; set; } = 99.0;
    }
}
