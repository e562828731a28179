/*
 * Holds the settings for automatic wavelength calibration of echelle spectra and stores them in an
 * archive XML tree. The nested StepParams_CalibrationParameters carries the line detection and
 * correlation settings. This class adds an optional center wavelength set by the user and the
 * percentage of intersected lines to seek. XmlWrite always emits the current node name and version
 * 2.0. XmlRead accepts either node name, and skips the range percentage for files of version 1 or
 * with no version.
 */
using MilaVio.Resources.Localization; 
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using System.Text;
using System;
using System.Xml;

namespace MilaVio.Observation.Process.Params
{ 
    /// <summary>
    /// Status of wavelengths calibration on a eShel type archive (orders are non continuous)
    /// </summary>
    public class ProcessStepParams_CalibX_Echelle_Auto : ProcessStepParams
    {
        /// <summary>
        /// Older archives used this node name; it is only looked up when reading, never written.
        /// </summary>
        public static readonly string ArchiveNodeName_CalibX_Echelle_old = "CalibrationX_eShel_auto";
        public static readonly string ArchiveNodeName_CalibX_Echelle = "EchelleCalibrationX_Auto";

        /// <summary>
        /// Matches a child node against both the current and the older name, so archives written
        /// under either name are recognized as this step.
        /// </summary>
        public static bool IsNode(string name)
        {
            if (name == ArchiveNodeName_CalibX_Echelle ||
                name == ArchiveNodeName_CalibX_Echelle_old)
                return true;
            return false;
        }
        #region parameters
        /// <summary>
        /// Specific parameters for the automatic detection
        /// </summary>
        public StepParams_CalibrationParameters AutoDetection { get; set; }
        /// <summary>
        /// Set true when the user has set the center Lambda, false when we automatically find the lambda from auto detection
        /// </summary>
        public bool IsCenterLambdaSet { get; set; }
        /// <summary>
        /// Angstrom lambda at the reference wavelength (orderWave0)
        /// </summary>
        public double CenterLambda_ang { get; set; }
        /// <summary>
        /// Range of intersected lines found. It is a percentage between 0 (unsuccessful) and 100
        /// 99.99 -> Assume that all intersected lines for each orders is found
        /// </summary>
        public double OrderRange_pct { get; set; } = 99.0;
        #endregion

        #region singleton

        /// <summary>
        /// AutoDetection is created here so that Duplicate, ToString and the XML methods can use it
        /// on a fresh instance without a null check.
        /// </summary>
        public ProcessStepParams_CalibX_Echelle_Auto()
        {
            AutoDetection = new StepParams_CalibrationParameters();
        }

        public static ProcessStepParams_CalibX_Echelle_Auto Default() { return new ProcessStepParams_CalibX_Echelle_Auto(); }

        /// <summary>
        /// Create an instance of the class
        /// </summary>
        /// <returns></returns>
        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_CalibX_Echelle_Auto();
        }
        #endregion

        #region override

        /// <summary>
        /// Starts from the base copy and then fills the fields of this class; AutoDetection is
        /// taken through its own Duplicate rather than by assigning the reference.
        /// </summary>
        public override ProcessStepParams Duplicate()
        {
            ProcessStepParams_CalibX_Echelle_Auto step = base.Duplicate() as ProcessStepParams_CalibX_Echelle_Auto;
            step.AutoDetection = AutoDetection.Duplicate() as StepParams_CalibrationParameters;
            step.IsCenterLambdaSet = IsCenterLambdaSet;
            step.CenterLambda_ang = CenterLambda_ang;
            step.OrderRange_pct = OrderRange_pct;
            return step;
        }

        /// <summary>
        /// Builds a one-line summary. For example, a center of 5500.12345 shows as " Center
        /// lambda:5500.123", since "0.###" keeps at most three decimals. The range and the nested
        /// detection summary follow.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(7);
            sb.Append("eShel calibX:");
            if (IsCenterLambdaSet)
                sb.Append(string.Format(" Center lambda:{0} ", this.CenterLambda_ang.ToString("0.###")));
            else
                sb.Append(string.Format(" No center lambda "));

            sb.Append(string.Format(" range[{0}%]", this.OrderRange_pct));

            sb.Append(AutoDetection.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// These settings need no required input, so the step reports complete whatever the field
        /// values are.
        /// </summary>
        public override ERallazoStatus GetStatus()
        {
            return ERallazoStatus.Complete;
        }

        /// <summary>
        /// Returns false only if the node can't be found or created, or if a write throws, in which
        /// case the error is logged.
        /// </summary>
        public override bool XmlWrite(System.Xml.XmlNode p_node)
        {
            bool bReturn = true;
            try
            {
                XmlNode node = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_CalibX_Echelle, true);
                if (node == null) return false;

                // Version 2.0 is the marker XmlRead uses to decide whether OrderRange_pct is
                // present.
                RallazoXmlTools.SetAttribute(node, "Version", "2.0", true);
                this.AutoDetection.Write(node);
                RallazoXmlTools.SetAttribute(node, "IsCenterLambdaSet", this.IsCenterLambdaSet, true);
                RallazoXmlTools.SetAttribute(node, "CenterLambda_ang", this.CenterLambda_ang, true);
                RallazoXmlTools.SetAttribute(node, "OrderRange_pct", OrderRange_pct, true);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "eShel auto calibration parameters", e.Message));
                return false;
            }

            return bReturn;
        }

        /// <summary>
        /// Missing attributes leave the current values in place. A failed nested read turns the
        /// result false, but the remaining attributes are still read.
        /// </summary>
        public override bool XmlRead(System.Xml.XmlNode p_node)
        {
            bool bReturn = true;
            try
            {
                // The current name is tried first, then the old one; neither lookup asks for the
                // node to be created.
                XmlNode node = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_CalibX_Echelle, false);
                if (node == null)
                    node = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_CalibX_Echelle_old, false);

                if (node == null)
                    return false;

                double version = 0;
                RallazoXmlTools.ReadAttribute(node, "Version", out version);
                if (!this.AutoDetection.Read(node))
                    bReturn = false;
                bool locked;
                double value;
                if (RallazoXmlTools.ReadAttribute(node, "IsCenterLambdaSet", out locked))
                {
                    this.IsCenterLambdaSet = locked;
                    // The stored center wavelength is only taken when the flag read from the file
                    // is true, so a false flag keeps whatever CenterLambda_ang already holds.
                    if (this.IsCenterLambdaSet)
                        if (RallazoXmlTools.ReadAttribute(node, "CenterLambda_ang", out value))
                            CenterLambda_ang = value;
                }
                // Files of version 1 and files with no Version attribute (read as 0) skip this
                // attribute, so the default 99.0 stays.
                if (version > 1 && RallazoXmlTools.ReadAttribute(node, "OrderRange_pct", out value))
                    OrderRange_pct = value;
            }
            catch (Exception e)
            {
                // Exceptions are logged and reported as false instead of propagating to the
                // caller.
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "eShel wavelength calibration", e.Message));
                return false;
            }

            return bReturn;
        }
        #endregion
    }
}
