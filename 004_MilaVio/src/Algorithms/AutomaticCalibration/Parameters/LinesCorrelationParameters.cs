/*
 * Holds the settings that govern how detected lines are matched and fitted: a residual tolerance,
 * a minimum count of identified lines, a polynomial degree and a flag for filtering poor lines,
 * with defaults of 1, 7, 3 and true. IsEqual compares instances field by field, and CopyFrom and
 * Duplicate make copies that share no state with the source. XmlWrite stores the values as
 * attributes of a "LinesCorrelationParams" child of a given node and stamps it "2.0". XmlRead
 * reads them back and uses that version to decide whether FilterPoorLines is expected.
 */
using System;
using System.Xml;
using MilaVio.Algorithms.AutomaticCalibration.Process.Detection;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Algorithms.AutomaticCalibration.Parameters
{
    public class LinesCorrelationParameters
    {
        /// <summary>
        /// ---------------------------------------------------------------------------
        /// Parametres
        /// </summary>
        private bool m_filter_poor_lines = true;
        /// <summary>
        /// This is an int, so the "0.###" format in ToString always prints a whole number, for
        /// example "1".
        /// </summary>
        private int m_residualTolerance_nm = 1;
        private int m_minIdentifiedLinesCount = 7;
        private int m_dispPolyomialDegree = 3;

        /// <summary>
        /// ---------------------------------------------------------------------------
        /// Accesseurs
        /// </summary>
        public int ResidualTolerance_nm
        {
            get { return m_residualTolerance_nm; }
            set { m_residualTolerance_nm = value; }
        }
		
		public bool FilterPoorLines
		{
			get { return m_filter_poor_lines; }
			set { m_filter_poor_lines = value; }
		}

        public int MinimalIdendifiedLineCount
        {
            get { return m_minIdentifiedLinesCount; }
            set { m_minIdentifiedLinesCount = value; }
        }

        public int CalibXPolynomialDegree
        {
            get { return m_dispPolyomialDegree; }
            set { m_dispPolyomialDegree = value; }
        }

        //-------------------------------------------------------------------------------

        public bool IsEqual(Object obj)
        {
            LinesCorrelationParameters p = obj as LinesCorrelationParameters;
            if (p == null) return false;
            // All four settings take part in the comparison. Equals is not overridden, so
            // collections and Equals still use reference identity rather than this method.
            if (m_residualTolerance_nm != p.m_residualTolerance_nm ||
                m_minIdentifiedLinesCount != p.m_minIdentifiedLinesCount ||
                m_dispPolyomialDegree != p.m_dispPolyomialDegree ||
                FilterPoorLines != p.FilterPoorLines) return false;
            return true;
        }

        /// <summary>
        /// Copie des param√®tres d'une instance vers l'instance courante
        /// </summary>
        /// <param name="lines_correlation_parameters"></param>
        internal void CopyFrom(LinesCorrelationParameters lines_correlation_parameters)
        {
            // Every field is overwritten, so after the copy nothing depends on this instance's
            // earlier values.
            m_residualTolerance_nm = lines_correlation_parameters.m_residualTolerance_nm;
            m_minIdentifiedLinesCount = lines_correlation_parameters.m_minIdentifiedLinesCount;
            m_dispPolyomialDegree = lines_correlation_parameters.m_dispPolyomialDegree;
            FilterPoorLines = lines_correlation_parameters.FilterPoorLines;
        }

        /// <summary>
        /// Cr√©ation d'une instance de l'objet copi√©e sur l'instance courante
        /// </summary>
        /// <returns></returns>
        public LinesCorrelationParameters Duplicate()
        {
            // The new instance starts from the field defaults, and CopyFrom then replaces all four
            // of them, so no default survives into the copy.
            LinesCorrelationParameters lines_correlation_parameters = new LinesCorrelationParameters();
            lines_correlation_parameters.CopyFrom(this);
            return lines_correlation_parameters;
        }

        /// <summary>
        /// Default ToString Function
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(3);
            sb.Append("ResidualTolerance: " + m_residualTolerance_nm.ToString("0.###"));
            sb.Append(", min. identified lines count:" + m_minIdentifiedLinesCount.ToString());
            sb.Append(", dispersion polynomial degree: " + m_dispPolyomialDegree.ToString());
            sb.Append(", filter poor lines: " + FilterPoorLines.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// Fonction de retour du status de l'étape des caractéristiques de lignes
        /// </summary>
        /// <returns></returns>
        public ERallazoStatus GetStatus()
        {
            // The status is Complete whatever the current values are, so no setting is validated
            // here.
            return ERallazoStatus.Complete;
        }

        /// <summary>
        /// These function allow to write Linestimation parameters on a given xml node
        /// </summary>
        /// <param name="p_node"></param>
        /// <returns></returns>
        public bool XmlWrite(XmlNode p_node)
        {
            bool bwriteok = true;
            try
            {
                // FindNode gets true here and false in XmlRead. In both methods a null result
                // returns false before any attribute is touched.
                XmlNode linesCorrelationParams_node = RallazoXmlTools.FindNode(p_node, "LinesCorrelationParams", true);
                if (linesCorrelationParams_node == null) return false;

                //
                // Write version 
                //
                RallazoXmlTools.SetAttribute(linesCorrelationParams_node, "Version", "2.0", true);
                // Write algo parameters specifics attributes
                RallazoXmlTools.SetAttribute(linesCorrelationParams_node, "ResidualTolerance", m_residualTolerance_nm, true);
                RallazoXmlTools.SetAttribute(linesCorrelationParams_node, "MinIdentifiedLinesCount", m_minIdentifiedLinesCount, true);
                RallazoXmlTools.SetAttribute(linesCorrelationParams_node, "DispersionPolynomialDegree", m_dispPolyomialDegree, true);
                // FilterPoorLines is written because the version stamped above is "2.0", which is
                // the threshold XmlRead uses to read it back.
                RallazoXmlTools.SetAttribute(linesCorrelationParams_node, "FilterPoorLines", m_filter_poor_lines, true);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error,
                    "LinesCorrelation",
                    ex.Message),
                    LogLevel.Basic);
                // If an exception is thrown, the error is logged and false is returned. Any
                // attributes already set on the node stay there.
                return false;
            }
            return bwriteok;
        }

        /// <summary>
        /// These function allow to read Linestimation parameters from a given xml node
        /// </summary>
        /// <param name="p_node"></param>
        /// <returns></returns>
        public bool XmlRead(XmlNode p_node)
        {
            bool breadok = true;
            try
            {
                XmlNode linesCorrelationParams_node = RallazoXmlTools.FindNode(p_node, "LinesCorrelationParams", false);
                // If the child node is absent, false is returned and all fields keep their current
                // values.
                if (linesCorrelationParams_node == null) return false;

                //
                // Read version
                //
                double version = 0.0;
                // The success of this read is ignored. The resulting version only decides whether
                // the version-gated attribute below is read.
                RallazoXmlTools.ReadAttribute(linesCorrelationParams_node, "Version", out version);
                // Read algo parameters specifics attributes
                if (!RallazoXmlTools.ReadAttribute(linesCorrelationParams_node, "ResidualTolerance", out m_residualTolerance_nm)) breadok = false;
                // Each read writes straight into its field through out, so the field takes
                // whatever ReadAttribute assigns even when the read fails. A failure clears
                // breadok, but the remaining attributes are still read.
                if (!RallazoXmlTools.ReadAttribute(linesCorrelationParams_node, "MinIdentifiedLinesCount", out m_minIdentifiedLinesCount)) breadok = false;
                if (!RallazoXmlTools.ReadAttribute(linesCorrelationParams_node, "DispersionPolynomialDegree", out m_dispPolyomialDegree)) breadok = false;
                // For example, a node stamped "1.0" skips FilterPoorLines, so the flag keeps its
                // current value (true on a fresh instance) and breadok is not affected.
                if (version >= 2.0)
                    if (!RallazoXmlTools.ReadAttribute(linesCorrelationParams_node, "FilterPoorLines", out m_filter_poor_lines)) breadok = false;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error,
                                        "LinesDetection",
                                         ex.Message),
                                        LogLevel.Basic);
                return false;
            }
            // The result is true only when the node exists and every attribute expected for its
            // version was read without an exception.
            return breadok;
        }
    }
}
