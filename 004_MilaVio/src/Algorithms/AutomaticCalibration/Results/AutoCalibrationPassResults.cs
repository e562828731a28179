/*
 * Holds the results of one pass of the two-pass calibration. It adds the theoretical lines the
 * pass was matched against to the base results. Copying and duplication clone that array on top of
 * the base copy. The XML write and read put the base results inside an AutoCalibrationPassResults
 * element, alongside a TheoreticalLines element whose attributes hold the line values.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Algorithms.AutomaticCalibration.Results
{
    // 2-Pass Auto Calibration Results
    public class AutoCalibrationPassResults : AutoCalibrationResults
    {
        /// <summary>
        /// These are the reference wavelengths chosen for this pass, which stay empty until the
        /// process assigns them.
        /// </summary>
        public double[] TheoreticalLines = new double[0];
        #region Methods
        /// <summary>
        /// This method hides the base CopyFrom instead of overriding it, so a call through an
        /// AutoCalibrationResults-typed reference copies only the base fields and leaves
        /// TheoreticalLines untouched.
        /// </summary>
        public new void CopyFrom(AutoCalibrationPassResults results)
        {
            base.CopyFrom(results);

            // The array is cloned so that later changes to the source lines do not show up in this
            // copy.
            this.TheoreticalLines = (double[])results.TheoreticalLines.Clone();
        }

        public new AutoCalibrationPassResults Duplicate()
        {
            AutoCalibrationPassResults res = new AutoCalibrationPassResults();

            res.CopyFrom(this);

            return res;
        }


        /// <summary>
        /// Exporte les résultats d'une passe de calibration
        /// </summary>
        public override bool XmlWrite(System.Xml.XmlNode node)
        {
            bool ret = true;

            try
            {
                XmlNode prNode = RallazoXmlTools.FindNode(node, "AutoCalibrationPassResults", true);
                RallazoXmlTools.SetAttribute(prNode, "Version", "1.0", true);
                base.XmlWrite(prNode);

                XmlNode linesNode = RallazoXmlTools.FindNode(prNode, "TheoreticalLines", true);
                // Attribute names run from l1 to lN, one-based, so three lines are written as l1,
                // l2 and l3.
                for (int i = 1; i <= this.TheoreticalLines.Length; i++)
                {
                    RallazoXmlTools.SetAttribute(linesNode, string.Format("l{0}", i), this.TheoreticalLines[i - 1], true);
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessResults_CalibX_Order", e.Message), LogLevel.Basic);
                return false;
            }

            return ret;
        }

        /// <summary>
        /// Lis les paramètres dans le fichier process
        /// </summary>
        public override bool XmlRead(System.Xml.XmlNode node)
        {
            bool ret = true;

            try
            {
                XmlNode prNode = RallazoXmlTools.FindNode(node, "AutoCalibrationPassResults", false);
                if (prNode == null)
                {
                    return false;
                }

                // A failed base read marks the result as false, but the theoretical lines are
                // still read.
                if (!base.XmlRead(prNode))
                {
                    ret = false;
                }

                double version;
                RallazoXmlTools.ReadAttribute(prNode, "Version", out version);

                XmlNode linesNode = RallazoXmlTools.FindNode(prNode, "TheoreticalLines", false);
                List<double> lines = new List<double>();
                // Every attribute of TheoreticalLines is parsed in document order regardless of
                // its name, and values that fail to parse are skipped without any error.
                foreach(XmlNode node2 in linesNode.Attributes)
                {
                    double val;
                    if(RallazoConvert.TryParse(node2.Value, out val))
                    {
                        lines.Add(val);
                    }
                }

                this.TheoreticalLines = lines.ToArray();

                return ret;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error, e.Message), LogLevel.Basic);
                return false;
            }
        }
        #endregion
    }

}
