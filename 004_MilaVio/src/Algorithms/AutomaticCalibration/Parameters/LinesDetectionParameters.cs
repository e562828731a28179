/*
 * Holds the settings for line detection: the method, the emissivity, and the widths, rates,
 * thresholds and counts used while searching a spectrum. MinPixelInLine is stored in per-mille of
 * the spectrum length, and GetMinPixelCount turns it into a pixel count for a given spectrum.
 * IsEqual, CopyFrom and Duplicate cover all nine values. XmlWrite stamps version 5 on a
 * "LinesDetectionParams" child node. XmlRead reads the four oldest attributes unconditionally and
 * adds later ones only when the stored version is high enough, so older nodes load with the
 * current values for the newer settings.
 */
using System;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;
using MilaVio.Algorithms.AutomaticCalibration.Process.Detection;

namespace MilaVio.Algorithms.AutomaticCalibration.Parameters
{
    public class LinesDetectionParameters
    {
        /// <summary>
        /// Définition de l'algorithme utilisé pour la détection des raies.
        /// </summary>
        public LinesDetectionMethod Method { get; set; } = LinesDetectionMethod.RelativeThreshold;
		
        /// <summary>
        /// ---------------------------------------------------------------------------
        /// Parametres
        /// </summary>
        private LineEmitivity m_emitivity;
        /// <summary>
        /// The section width, background rate, sigma coefficient and minimum line size are always
        /// read by XmlRead. The emissivity has no initializer, so it starts at the enum's zero
        /// value.
        /// </summary>
        private int m_section = 80;
        private double m_backRate = 0.5;
        private int m_nbSigma = 7;
        /// <summary>
        /// In per-mille of the spectrum length, not in pixels. See GetMinPixelCount.
        /// </summary>
        private int m_minPixelInLine = 3;
        private int m_smooth_width_pix = 1;
        private int m_nbCombinationChecked = 120;
        private int m_nbLinesKept = 80;

        /// <summary>
        /// This compares all nine values, including Method. The background rate is a double and is
        /// compared exactly, so values that differ only by rounding are not equal.
        /// </summary>
        public bool IsEqual(Object obj)
        {
            LinesDetectionParameters p = obj as LinesDetectionParameters;
            if (p == null) 
                return false;
            // If p is null or not a LinesDetectionParameters, false was already returned above.
            if (m_emitivity != p.m_emitivity ||
                m_section != p.m_section ||
                m_backRate != p.m_backRate ||
                m_nbSigma != p.m_nbSigma ||
                m_minPixelInLine != p.m_minPixelInLine ||
                m_smooth_width_pix != p.m_smooth_width_pix ||
                m_nbCombinationChecked != p.m_nbCombinationChecked ||
                m_nbLinesKept != p.m_nbLinesKept ||
                Method != p.Method) 
                return false;
            return true;
        }

        /// <summary>
        /// ---------------------------------------------------------------------------
        /// Accesseurs
        /// </summary>
        public LineEmitivity Emitivity
        {
            get { return m_emitivity; }
            set { m_emitivity = value; }
        }

        public int SectionWidth_pixel
        {
            get { return m_section; }
            set { m_section = value; }
        }

        public double BackgroundRate
        {
            get { return m_backRate; }
            set { m_backRate = value; }
        }

        public int ThresholdSigmaCoef
        {
            get { return m_nbSigma; }
            set { m_nbSigma = value; }
        }

        /// <summary>
        /// Paramètre représentant le nombre min. de pixel pour d'une raie, en ‰ de la taille du spectre 
        /// </summary>
        public int MinPixelInLine
        {
            get { return m_minPixelInLine; }
            set { m_minPixelInLine = value; }
        }

        /// <summary>
        /// Retourne le nombre minimal de pixel que doit contenir une raie pour être retenue lors de l'analyse 
        /// </summary>
        /// <param name="spectrum_length"></param>
        /// <returns></returns>
        public int GetMinPixelCount(int spectrum_length)
        {
            // The product is computed as int, then divided by 1000.0 and truncated, with a floor
            // of 1. For example, length 2000 with 3‰ gives 6000/1000.0 = 6 pixels. Length 100 with
            // 3‰ gives 0.3, which truncates to 0 and is raised to 1.
            return Math.Max(1, (int)(spectrum_length * MinPixelInLine / 1000.0));
        }

        public int NbLinesKept
        {
            get { return m_nbLinesKept; }
            set { m_nbLinesKept = value; }
        }

        public int NbCombinationChecked
        {
            get { return m_nbCombinationChecked; }
            set { m_nbCombinationChecked = value; }
        }

        public int SmoothWidth
        {
            get { return m_smooth_width_pix; }
            set { m_smooth_width_pix = value;  }
        }

        //-------------------------------------------------------------------------------

        /// <summary>
        /// Copie des paramètres d'une instance vers l'instance courante
        /// </summary>
        /// <param name="lines_detection_parameters"></param>
        public void CopyFrom(LinesDetectionParameters lines_detection_parameters)
        {
            // All nine values are copied, so a duplicate compares equal under IsEqual.
            m_emitivity = lines_detection_parameters.m_emitivity;
            m_section = lines_detection_parameters.m_section;
            m_backRate = lines_detection_parameters.m_backRate;
            m_nbSigma = lines_detection_parameters.m_nbSigma;
            m_minPixelInLine = lines_detection_parameters.m_minPixelInLine;
            m_nbCombinationChecked = lines_detection_parameters.m_nbCombinationChecked;
            m_nbLinesKept = lines_detection_parameters.m_nbLinesKept;
            Method = lines_detection_parameters.Method;
            m_smooth_width_pix = lines_detection_parameters.m_smooth_width_pix;
        }

        /// <summary>
        /// Création d'une instance de l'objet copiée sur l'instance courante
        /// </summary>
        /// <returns></returns>
        public LinesDetectionParameters Duplicate()
        {
            // The new instance starts from the defaults, which CopyFrom then fully replaces.
            LinesDetectionParameters lines_detection_parameters = new LinesDetectionParameters();
            lines_detection_parameters.CopyFrom(this);
            return lines_detection_parameters;
        }

        /// <summary>
        /// Default ToString Function
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The values are appended in a fixed order: method, emissivity, smoothing width,
            // section size, then the numeric thresholds and counts.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(7);
            sb.Append("Method: " + Method.ToString());
            sb.Append("Emitivity: " + m_emitivity.ToString());
            sb.Append ("Smooth width: " + m_smooth_width_pix.ToString());
            sb.Append("SectionSize: " + m_section.ToString());
            sb.Append (" Background rate:" + m_backRate.ToString ("0.###"));
            sb.Append(" Threshold sigma coef: " + m_nbSigma.ToString());
            sb.Append(" Min nb pixel in line: " + m_minPixelInLine.ToString());
            sb.Append(string.Format(" Nb lines kept: {0}", m_nbLinesKept));
            sb.Append(string.Format(" Nb combination checked: {0}", m_nbCombinationChecked));
            return sb.ToString();
        }

        /// <summary>
        /// Fonction de retour du status de l'étape de détection des raies
        /// </summary>
        /// <returns></returns>
        public ERallazoStatus GetStatus()
        {
            // The status is always Complete, whatever the settings hold.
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
                // A null node makes the method return false before any attribute is written.
                XmlNode linesDetectionParams_node = RallazoXmlTools.FindNode(p_node, "LinesDetectionParams", true);
                if (linesDetectionParams_node == null) return false;

                //
                // Write version 
                //
                RallazoXmlTools.SetAttribute(linesDetectionParams_node, "Version", 5, true);
                // Write algo parameters specifics attributes
                RallazoXmlTools.SetAttribute(linesDetectionParams_node, "Emitivity", (int)Emitivity, true);
                // Enums are stored as their int values, and XmlRead casts them back.
                RallazoXmlTools.SetAttribute(linesDetectionParams_node, "Method", (int)Method, true);
                RallazoXmlTools.SetAttribute(linesDetectionParams_node, "SectionSize", m_section, true);
                RallazoXmlTools.SetAttribute(linesDetectionParams_node, "BackgroundRate", m_backRate, true);
                RallazoXmlTools.SetAttribute(linesDetectionParams_node, "ThresholdSigmaCoef", m_nbSigma, true);
                RallazoXmlTools.SetAttribute(linesDetectionParams_node, "MinPixelInLine", m_minPixelInLine, true);
                RallazoXmlTools.SetAttribute(linesDetectionParams_node, "NbLinesKept", m_nbLinesKept, true);
                RallazoXmlTools.SetAttribute(linesDetectionParams_node, "NbCombinationChecked", m_nbCombinationChecked, true);
                // SmoothWidth_pixel belongs to version 5, which is the version stamped above, so a
                // node written here is read back in full.
                RallazoXmlTools.SetAttribute(linesDetectionParams_node, "SmoothWidth_pixel", m_smooth_width_pix, true);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error,
                    "LinesDetection",
                    ex.Message),
                    LogLevel.Basic);
                // If an exception is thrown, the error is logged and false is returned. Attributes
                // set before the exception stay on the node.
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
                XmlNode linesDetectionParams_node = RallazoXmlTools.FindNode(p_node, "LinesDetectionParams", false);
                // If the child node is absent, false is returned and nothing is changed.
                if (linesDetectionParams_node == null) return false;

                //
                // Read version
                //
                double version = 0.0;
                // The success of this read is ignored. The resulting version decides which of the
                // later attributes are expected.
                RallazoXmlTools.ReadAttribute(linesDetectionParams_node, "Version", out version);
                // Read algo parameters specifics attributes
                if (!RallazoXmlTools.ReadAttribute(linesDetectionParams_node, "SectionSize", out m_section)) breadok = false; 
                // These reads write straight into the fields through out, so a field takes
                // whatever ReadAttribute assigns even on failure. Reading continues after a failed
                // attribute.
                if (!RallazoXmlTools.ReadAttribute(linesDetectionParams_node, "BackgroundRate", out m_backRate)) breadok = false;
                if (!RallazoXmlTools.ReadAttribute(linesDetectionParams_node, "ThresholdSigmaCoef", out m_nbSigma)) breadok = false;
                if (!RallazoXmlTools.ReadAttribute(linesDetectionParams_node, "MinPixelInLine", out m_minPixelInLine)) breadok = false;
                // From version 2, the lines-kept and combinations-checked counts are also
                // required.
                if (version >= 2.0)
                {
                    if (!RallazoXmlTools.ReadAttribute(linesDetectionParams_node, "NbLinesKept", out m_nbLinesKept)) breadok = false;
                    if (!RallazoXmlTools.ReadAttribute(linesDetectionParams_node, "NbCombinationChecked", out m_nbCombinationChecked)) breadok = false;
                }
                // Method goes through a local variable and is assigned only on success, so a
                // failed read keeps the previous Method.
                if (version>=3.0)
                {
                    int method;
                    if (!RallazoXmlTools.ReadAttribute (linesDetectionParams_node, "Method", out method))
                        breadok = false;
                    else
                        Method = (LinesDetectionMethod)method;
                }
                // From version 4, Emitivity is read the same way and is kept unchanged if the read
                // fails.
                if (version>=4.0)
                {
                    int emitivity;
                    if (!RallazoXmlTools.ReadAttribute(linesDetectionParams_node, "Emitivity", out emitivity))
                        breadok = false;
                    else
                        Emitivity = (LineEmitivity)emitivity;
                }

                // For example, a version 3 node loads Method but leaves Emitivity and the
                // smoothing width at their current values without clearing breadok.
                if (version >= 5.0)
                    if (!RallazoXmlTools.ReadAttribute(linesDetectionParams_node, "SmoothWidth_pixel", out m_smooth_width_pix))
                        breadok = false;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error,
                                        "LinesDetection",
                                         ex.Message),
                                        LogLevel.Basic);
                // If an exception is thrown, the error is logged and false is returned. Fields
                // assigned before the exception keep their new values.
                return false;
            }
            // The result is false if any attribute expected for the stored version failed to read.
            return breadok;
        }
    }
}
