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
    /// Parameters used during for detection of emission lines
    /// </summary>
    public class ProcessStepParams_LinesDetection
    {
        /// <summary>Section size used to detect emission lines </summary>
        private int m_section = 80;

        /// <summary>Background rate used to detect emission lines </summary>
        private double m_backRate = 0.5;

        /// <summary>Number of sigma used to threhold background and lines </summary>
        private int m_nbSigma = 7;

        /// <summary>Min pixel in line </summary>
        private int m_minPixelInLine = 3;


        /// <summary>Number of checks allowed in the sequential deduction algorithm </summary>
        private int m_nbCombinationChecked = 120;
        /// <summary>Number of lines kept for the sequential deduction algorithm </summary>
        private int m_nbLinesKept = 80;

        #region Equality
        /// <summary>
        /// Section, background rate, sigma count, min pixels, NbLinesKept and NbCombinationChecked
        /// are compared.
        /// </summary>
        public bool IsEqual(object obj)
        {
            ProcessStepParams_LinesDetection other_params = obj as ProcessStepParams_LinesDetection;
            if (other_params == null)
                return false;

            if (this.m_section != other_params.m_section ||
                this.m_backRate != other_params.m_backRate ||
                this.m_nbSigma != other_params.m_nbSigma ||
                this.m_minPixelInLine != other_params.m_minPixelInLine ||
                this.m_nbCombinationChecked != other_params.m_nbCombinationChecked ||
                this.m_nbLinesKept != other_params.m_nbLinesKept)
                return false;

            return true;
        }
        #endregion

        /// <summary>Section size used to detect emission lines </summary>
        public int SectionWidth_pixel { get { return this.m_section; } set { this.m_section = value; } }

        /// <summary>Background rate used to detect emission lines </summary>
        public double BackgroundRate { get { return this.m_backRate; } set { this.m_backRate = value; } }

        /// <summary>Number of sigma used to threhold background and lines </summary>
        public int ThresholdSigmaCoef { get { return this.m_nbSigma; } set { this.m_nbSigma = value; } }

        /// <summary>Min pixel in line </summary>
        public int MinPixelInLine { get { return this.m_minPixelInLine; } set { this.m_minPixelInLine = value; } }

        /// <summary> Compute min pixel count </summary>
        public int GetMinPixelCount(int spectrum_length) { return Math.Max(1, (int)(spectrum_length * this.MinPixelInLine / 1000.0)); }

        /// <summary>Number of lines kept for the sequential deduction algorithm </summary>
        public int NbLinesKept { get { return this.m_nbLinesKept; } set { this.m_nbLinesKept = value; } }

        /// <summary>Number of combination checked in the sequential deduction algorithm </summary>
        public int NbCombinationChecked { get { return this.m_nbCombinationChecked; } set { this.m_nbCombinationChecked = value; } }

        /// <summary>Copy values </summary>
        /// <param name="lines_detection_parameters"></param>
        public void CopyFrom(ProcessStepParams_LinesDetection lines_detection_parameters)
        {
            this.m_section = lines_detection_parameters.m_section;
            this.m_backRate = lines_detection_parameters.m_backRate;
            this.m_nbSigma = lines_detection_parameters.m_nbSigma;
            this.m_minPixelInLine = lines_detection_parameters.m_minPixelInLine;
            // Unlike IsEqual, the copy includes the two sequential-deduction settings.
            this.m_nbCombinationChecked = lines_detection_parameters.m_nbCombinationChecked;
            this.m_nbLinesKept = lines_detection_parameters.m_nbLinesKept;
        }

        /// <summary>Create a new clone of this instance </summary>
        /// <returns></returns>
        public ProcessStepParams_LinesDetection Duplicate()
        {
            ProcessStepParams_LinesDetection o = new ProcessStepParams_LinesDetection();
            o.CopyFrom(this);
            return o;
        }

        #region Methods required by parent

        public override string ToString()
        {
            StringBuilder oSB = new StringBuilder(7);
            oSB.Append("SectionSize: " + this.m_section.ToString());
            oSB.Append(" Background rate:" + this.m_backRate.ToString("0.###"));
            oSB.Append(" Threshold sigma coef: " + this.m_nbSigma.ToString());
            oSB.Append(" Min nb pixel in line: " + this.m_minPixelInLine.ToString());
            oSB.Append(string.Format(" Nb lines kept: {0}", this.NbLinesKept));
            oSB.Append(string.Format(" Nb combination checked: {0}", this.NbCombinationChecked));
            return oSB.ToString();
        }

        public ERallazoStatus GetStatus()
        {
            return ERallazoStatus.Complete;
        }

        public bool XmlWrite(XmlNode p_node)
        {
            bool result = true;

            try
            {
                // Creates the "LinesDetectionParams" child if absent; version 2.0 marks that the
                // two sequential-deduction attributes are present.
                XmlNode the_node = RallazoXmlTools.FindNode(p_node, "LinesDetectionParams", true); if (the_node == null) return false;

                //	Version
                RallazoXmlTools.SetAttribute(the_node, "Version", "2.0", true);

                RallazoXmlTools.SetAttribute(the_node, "SectionSize", this.m_section, true);
                RallazoXmlTools.SetAttribute(the_node, "BackgroundRate", this.m_backRate, true);
                RallazoXmlTools.SetAttribute(the_node, "ThresholdSigmaCoef", this.m_nbSigma, true);
                RallazoXmlTools.SetAttribute(the_node, "MinPixelInLine", this.m_minPixelInLine, true);
                RallazoXmlTools.SetAttribute(the_node, "NbLinesKept", this.NbLinesKept, true);
                RallazoXmlTools.SetAttribute(the_node, "NbCombinationChecked", this.NbCombinationChecked, true);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "LinesDetection", e.Message));
                return false;
            }

            return result;
        }

        public bool XmlRead(XmlNode p_node)
        {
            bool result = true;

            try
            {
                // Reading never creates the node; if it is absent the method returns false and no
                // field changes.
                XmlNode the_node = RallazoXmlTools.FindNode(p_node, "LinesDetectionParams", false); if (the_node == null) return false;

                double version = 0;
                RallazoXmlTools.ReadAttribute(the_node, "Version", out version);

                // Each attribute goes straight into its field; a missing one makes the result
                // false while the others are still read.
                if (!RallazoXmlTools.ReadAttribute(the_node, "SectionSize", out this.m_section)) result = false;
                if (!RallazoXmlTools.ReadAttribute(the_node, "BackgroundRate", out this.m_backRate)) result = false;
                if (!RallazoXmlTools.ReadAttribute(the_node, "ThresholdSigmaCoef", out this.m_nbSigma)) result = false;
                if (!RallazoXmlTools.ReadAttribute(the_node, "MinPixelInLine", out this.m_minPixelInLine)) result = false;
                // Version 1 archives do not contain these two attributes, so they keep their
                // current values, which are the defaults of 80 and 120 on a new instance.
                if (version >= 2)
                {
                    if (!RallazoXmlTools.ReadAttribute(the_node, "NbLinesKept", out this.m_nbLinesKept)) result = false;
                    if (!RallazoXmlTools.ReadAttribute(the_node, "NbCombinationChecked", out this.m_nbCombinationChecked)) result = false;
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "LinesDetection", e.Message));
                return false;
            }

            return result;
        }

        #endregion
    }
}
