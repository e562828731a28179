/*
 * Holds three integer settings for matching detected lines against a reference spectrum: a
 * residual tolerance in nm, a minimal count of identified lines, and the dispersion polynomial
 * degree, with defaults of 1, 7 and 3. It supports field-by-field comparison, copying into a fresh
 * instance, text display, and XML storage in a child node named LinesCorrelationParams tagged
 * version 1.0. It has no base class. The calibration auto-detection parameters call IsEqual,
 * Duplicate, XmlWrite and XmlRead on the instance they hold.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;

using MilaVio.Resources.Localization;
using MilaVio.Observation.Common;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Parameters used for correlation of detected lines against a reference spectrum
    /// </summary>
    public class ProcessStepParams_LinesCorrelation
    {
        /// <summary>Residual tolerance in wavelength [nm] </summary>
        private int m_residualTolerance_nm = 1;

        /// <summary>Minimal identified lines count for considering result as significant</summary>
        private int m_minIdentifiedLinesCount = 7;

        /// <summary>Dispersion polynomial degree </summary>
        private int m_dispPolyomialDegree = 3;

        /// <summary>Residual tolerance in wavelength [nm] </summary>
        public int ResidualTolerance_nm { get { return this.m_residualTolerance_nm; } set { this.m_residualTolerance_nm = value; } }

        /// <summary>Minimal identified lines count for considering result as significant</summary>
        public int MinimalIdendifiedLineCount { get { return this.m_minIdentifiedLinesCount; } set { this.m_minIdentifiedLinesCount = value; } }

        /// <summary>Dispersion polynomial degree </summary>
        public int CalibXPolynomialDegree { get { return this.m_dispPolyomialDegree; } set { this.m_dispPolyomialDegree = value; } }

        #region Equality
        /// <summary>
        /// Returns false for null or another type, and otherwise true only when all three integers
        /// match.
        /// </summary>
        public bool IsEqual(object obj)
        {
            ProcessStepParams_LinesCorrelation other_params = obj as ProcessStepParams_LinesCorrelation;
            if (other_params == null)
                return false;

            if (this.m_residualTolerance_nm != other_params.m_residualTolerance_nm ||
                this.m_minIdentifiedLinesCount != other_params.m_minIdentifiedLinesCount ||
                this.m_dispPolyomialDegree != other_params.m_dispPolyomialDegree)
                return false;

            return true;
        }
        #endregion

        /// <summary>Copy values </summary>
        /// <param name="lines_correlation_parameters"></param>
        internal void CopyFrom(ProcessStepParams_LinesCorrelation lines_correlation_parameters)
        {
            // Copies all three fields, so this instance ends up with the same values as the
            // source.
            this.m_residualTolerance_nm = lines_correlation_parameters.m_residualTolerance_nm;
            this.m_minIdentifiedLinesCount = lines_correlation_parameters.m_minIdentifiedLinesCount;
            this.m_dispPolyomialDegree = lines_correlation_parameters.m_dispPolyomialDegree;
        }

        /// <summary>Create a new clone of this instance </summary>
        /// <returns></returns>
        public ProcessStepParams_LinesCorrelation Duplicate()
        {
            // A new instance filled by CopyFrom, so the copy and this instance can be edited
            // independently.
            ProcessStepParams_LinesCorrelation o = new ProcessStepParams_LinesCorrelation();
            o.CopyFrom(this);
            return o;
        }

        #region Methods required by parent

        public override string ToString()
        {
            StringBuilder oSB = new StringBuilder(3);
            // With the defaults, the full text is "ResidualTolerance: 1, min. identified lines
            // count:7, dispersion polynomial degree: 3".
            oSB.Append("ResidualTolerance: " + this.m_residualTolerance_nm.ToString("0.###"));
            oSB.Append(", min. identified lines count:" + this.m_minIdentifiedLinesCount.ToString());
            oSB.Append(", dispersion polynomial degree: " + this.m_dispPolyomialDegree.ToString());
            return oSB.ToString();
        }

        public ERallazoStatus GetStatus()
        {
            // Always reports Complete, whatever the values.
            return ERallazoStatus.Complete;
        }

        public bool XmlWrite(XmlNode p_node)
        {
            bool result = true;

            try
            {
                XmlNode the_node = RallazoXmlTools.FindNode(p_node, "LinesCorrelationParams", true); if (the_node == null) return false;

                //	Version
                RallazoXmlTools.SetAttribute(the_node, "Version", "1.0", true);

                RallazoXmlTools.SetAttribute(the_node, "ResidualTolerance", this.m_residualTolerance_nm, true);
                RallazoXmlTools.SetAttribute(the_node, "MinIdentifiedLinesCount", this.m_minIdentifiedLinesCount, true);
                // These three attribute names must match the ones XmlRead looks for, or saved
                // values are not found on reading.
                RallazoXmlTools.SetAttribute(the_node, "DispersionPolynomialDegree", this.CalibXPolynomialDegree, true);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "LinesCorrelation", e.Message));
                return false;
            }

            return result;
        }

        public bool XmlRead(XmlNode p_node)
        {
            bool result = true;

            try
            {
                XmlNode the_node = RallazoXmlTools.FindNode(p_node, "LinesCorrelationParams", false); if (the_node == null) return false;

                // The version is read, but nothing branches on it; every version is expected to
                // hold all three attributes.
                double version = 0;
                RallazoXmlTools.ReadAttribute(the_node, "Version", out version);

                // Each call writes straight into its field through out, so the field takes
                // whatever value the call assigns even when it reports failure. Reading continues
                // after a failure, and result becomes false.
                if (!RallazoXmlTools.ReadAttribute(the_node, "ResidualTolerance", out this.m_residualTolerance_nm)) result = false;
                if (!RallazoXmlTools.ReadAttribute(the_node, "MinIdentifiedLinesCount", out this.m_minIdentifiedLinesCount)) result = false;
                if (!RallazoXmlTools.ReadAttribute(the_node, "DispersionPolynomialDegree", out this.m_dispPolyomialDegree)) result = false;
            }
            catch (Exception e)
            {
                // Fields read before the exception keep their new values, and the method reports
                // false.
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "LinesCorrelation", e.Message));
                return false;
            }

            return result;
        }

        #endregion
    }
}
