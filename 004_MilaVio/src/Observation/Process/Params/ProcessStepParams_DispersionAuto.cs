/*
 * Holds the tuning values and reference line list for automatic wavelength calibration, and
 * carries them through copying, comparison, text display and XML. Default() keeps the field
 * initializers for every scalar value and takes the reference lines from the shared
 * AutoCalibrationParams defaults. XmlWrite stores everything under a "DispertionAutoParams" node
 * tagged Version 2.0. XmlRead reads the scalar values back into the fields; for nodes older than
 * version 2 it takes the reference lines from the active session's default wavelength calibration
 * parameters instead of from the XML. The step reports Complete whatever its values are.
 */
using System;
using System.Text;
using System.Xml;
using MilaVio.Observation.Common;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Common.Context;
using MilaVio.Rendering;
using MilaVio.Common.Profiles;
using MilaVio.Common.Tools;
using MilaVio.Spectrum;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Data;

namespace MilaVio.Observation.Process.Params
{
    public class ProcessStepParams_DispersionAuto : ProcessStepParams
    {
        public static ProcessStepParams_DispersionAuto Default()
        {
            // The new instance keeps the initial values of the fields (section 80, background rate
            // 0.5, sigma coef 10, tolerance 1, 7 lines, degree 3, 3 pixels); only the reference
            // lines are taken from the shared defaults.
            ProcessStepParams_DispersionAuto sparams = new ProcessStepParams_DispersionAuto();
 
            // Linespectrum
            sparams.ReferencesLines.NAME = AutoCalibrationParams.INSTANCE.Lines.DefaultLines.ReferencesLines.NAME;
            // The line array is cloned, so editing these wavelengths does not alter the shared
            // default list; the name is a string and is assigned directly.
            sparams.ReferencesLines.LINES = AutoCalibrationParams.INSTANCE.Lines.DefaultLines.ReferencesLines.LINES.Clone() as double[];

            return sparams;
        }

        #region comparison operators

        public override bool IsEqual(object obj)
        {
            ProcessStepParams_DispersionAuto param = obj as ProcessStepParams_DispersionAuto;
            if (param == null)
                return false;

            // Scalar values are compared exactly, including the double background rate, so 0.5 and
            // 0.5000001 count as different.
            if (this.m_sectionSize != param.m_sectionSize ||
                this.m_backgndRate != param.m_backgndRate ||
                this.m_thresholdSigmaCoef != param.m_thresholdSigmaCoef ||
                this.m_residualTolerance_nm != param.m_residualTolerance_nm ||
                this.m_minNbOfIdentifiedLine != param.m_minNbOfIdentifiedLine ||
                this.m_dispPolyomialDegree != param.m_dispPolyomialDegree ||
                this.m_minPixelInLine != param.m_minPixelInLine
                )
                return false;
            // The reference lines are compared last, through LinesSpectrum.Equals, and only when
            // every scalar matches.
            if (!this.m_referenceLines.Equals(param.m_referenceLines))
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        //standard overrides
        public override bool Equals(object obj)
        {
            // The base class check must pass first; IsEqual then adds the comparison of this
            // class's fields.
            if (!base.Equals(obj))
                return false;

            return IsEqual(obj);
        }


        #endregion

        #region Public members

        /// <summary>
        /// Exposes m_sectionSize under this name; XML stores it as "SectionSize".
        /// </summary>
        public int TailleTroncon
        {
            get { return m_sectionSize; }
            set { m_sectionSize = value; }
        }

        public double BackgndRate
        {
            get { return m_backgndRate; }
            set { m_backgndRate = value; }
        }

        public int ThresholdSigmaCoef
        {
            get { return m_thresholdSigmaCoef; }
            set { m_thresholdSigmaCoef = value; }
        }

        /// <summary>
        /// Held as an int, so only whole tolerance values can be set or read back from XML.
        /// </summary>
        public int ResidualTolerance_nm
        {
            get { return m_residualTolerance_nm; }
            set { m_residualTolerance_nm = value; }
        }

        public int MinimalIdendifiedLine
        {
            get { return m_minNbOfIdentifiedLine; }
            set { m_minNbOfIdentifiedLine = value; }
        }

        public int DispersionPolynomialDegree
        {
            get { return m_dispPolyomialDegree; }
            set { m_dispPolyomialDegree = value; }
        }

        public int MinPixelInLine
        {
            get { return m_minPixelInLine; }
            set { m_minPixelInLine = value; }
        }

        public LinesSpectrum ReferencesLines
        {
            get { return m_referenceLines; }
            set { m_referenceLines = value; }
        }

        #endregion

        #region Private members

        private int m_sectionSize = 80; // Taille du troncon sur lequel sont faits les calculs
        private double m_backgndRate = 0.5; // Rapport entre le troncon et le fond - a degager de la detection
        private int m_thresholdSigmaCoef = 10; //Coef de multiplication du sigma fond pour seuiller les valeurs
        private int m_residualTolerance_nm = 1; // Residu pour valider l'indentification de la raie (ecart entre pixel et longueur d'onde)
        private int m_minNbOfIdentifiedLine = 7; // Nombre min de raies trouvees pour lancer les calculs globaux
        private int m_dispPolyomialDegree = 3; //degre d'interpolation polynomiale de dispersion
        private int m_minPixelInLine = 3; // nb min de pixel sur une raie ... 
        private LinesSpectrum m_referenceLines = new LinesSpectrum();
        #endregion

        #region Class constructor

        public ProcessStepParams_DispersionAuto()
        {
        }
        #endregion

        #region Override methods
        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_DispersionAuto();
        }

        //standard overrides
        public override ProcessStepParams Duplicate()
        {
            // Every field that IsEqual compares is copied, and the reference lines are duplicated
            // rather than assigned, so the copy does not hold the same line object as the source.
            ProcessStepParams_DispersionAuto sparams = base.Duplicate() as ProcessStepParams_DispersionAuto;

            sparams.m_sectionSize = this.m_sectionSize;
            sparams.m_backgndRate = this.m_backgndRate;
            sparams.m_thresholdSigmaCoef = this.m_thresholdSigmaCoef;
            sparams.m_residualTolerance_nm = this.m_residualTolerance_nm;
            sparams.m_minNbOfIdentifiedLine = this.m_minNbOfIdentifiedLine;
            sparams.m_dispPolyomialDegree = this.m_dispPolyomialDegree;
            sparams.m_minPixelInLine = this.m_minPixelInLine;
            sparams.m_referenceLines = this.m_referenceLines.Duplicate();

            return sparams;
        }

        public override string ToString()
        {
            // The 7 is only an initial capacity and the builder grows as the eight parts are
            // appended. The background rate keeps at most three decimals, so 0.12345 prints as
            // "0.123".
            StringBuilder sb = new StringBuilder(7);
            sb.Append("SectionSize: " + m_sectionSize.ToString());
            sb.Append(" Background rate:" + m_backgndRate.ToString("0.###"));
            sb.Append(" Threshold sigma coef: " + m_thresholdSigmaCoef.ToString());
            sb.Append(" Residual tolerance: " + m_residualTolerance_nm.ToString());
            sb.Append(" Min. nb of identified line: " + m_minNbOfIdentifiedLine.ToString());
            sb.Append(" Polynomial degree: " + m_dispPolyomialDegree.ToString());
            sb.Append(" Min nb pixel in line: " + m_minPixelInLine.ToString());
            sb.Append(" Ref. lines: " + m_referenceLines.ToString());

            return sb.ToString();
        }

        public override ERallazoStatus GetStatus()
        {
            // No field is checked, so this step never reports missing or incomplete parameters.
            return ERallazoStatus.Complete;
        }

        #endregion

        #region IO

        public override bool XmlWrite(XmlNode p_node)
        {
            bool bSuccess = true;

            try
            {
                // XmlRead looks for the same node spelling, so the two names must change together.
                XmlNode xmlNodeProcessStep = RallazoXmlTools.FindNode(p_node, "DispertionAutoParams", true);
                if (xmlNodeProcessStep == null)
                {
                    return false;
                }

                // Version 2.0 tells XmlRead that a ReferenceLines child is present; nodes below
                // version 2 get their lines from the session defaults instead.
                RallazoXmlTools.SetAttribute(xmlNodeProcessStep, "Version", "2.0"); // version
                RallazoXmlTools.SetAttribute(xmlNodeProcessStep, "SectionSize", m_sectionSize); // taille du troncon
                RallazoXmlTools.SetAttribute(xmlNodeProcessStep, "BackgroundRate", m_backgndRate); // rapport troncon / background
                RallazoXmlTools.SetAttribute(xmlNodeProcessStep, "ThresholdSigmaCoef", m_thresholdSigmaCoef); // coef de seuillage
                RallazoXmlTools.SetAttribute(xmlNodeProcessStep, "ResidualTolerance", m_residualTolerance_nm); // Residu max de precision (en lambda) sur l'identification du pixel de la raie
                RallazoXmlTools.SetAttribute(xmlNodeProcessStep, "MinNbIdLines", m_minNbOfIdentifiedLine); // Nb min de raies identifiees pour valider le fit de dispersion
                RallazoXmlTools.SetAttribute(xmlNodeProcessStep, "Degree", m_dispPolyomialDegree); // degre de la dispersion polynomiale
                RallazoXmlTools.SetAttribute(xmlNodeProcessStep, "MinPixelInLine", m_minPixelInLine); // nb min de pixel sur une raie ...

                XmlNode xmlNode = RallazoXmlTools.FindNode(xmlNodeProcessStep, "ReferenceLines", true);
                m_referenceLines.WriteXml(xmlNode);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("Error while writing auto calibration parameters data: " + ex.Message, LogLevel.Basic);
                return false;
            }

            return bSuccess;
        }

        public override bool XmlRead(XmlNode p_node)
        {
            bool bSuccess = true;

            try
            {
                XmlNode xNode = RallazoXmlTools.FindNode(p_node, "DispertionAutoParams", false);

                if (xNode == null)
                    return false;
                
                double dVersion = 0.0;

                RallazoXmlTools.ReadAttribute(xNode, "Version", out dVersion);

                // Each attribute is read straight into its field through out, so the field takes
                // whatever the read assigns even when it fails; a failure marks the result false,
                // but reading goes on with the next attribute.
                if (!RallazoXmlTools.ReadAttribute(xNode, "SectionSize", out m_sectionSize)) // taille du troncon
                    bSuccess = false;

                if (!RallazoXmlTools.ReadAttribute(xNode, "BackgroundRate", out m_backgndRate)) // rapport troncon / background
                    bSuccess = false;

                if (!RallazoXmlTools.ReadAttribute(xNode, "ThresholdSigmaCoef", out m_thresholdSigmaCoef)) // coef de seuillage
                    bSuccess = false;

                if (!RallazoXmlTools.ReadAttribute(xNode, "ResidualTolerance", out m_residualTolerance_nm)) // Residu max de precision (en lambda) sur l'identification du pixel de la raie
                    bSuccess = false;

                if (!RallazoXmlTools.ReadAttribute(xNode, "MinNbIdLines", out m_minNbOfIdentifiedLine)) // Nb min de raies identifiees pour valider le fit de dispersion
                    bSuccess = false;

                if (!RallazoXmlTools.ReadAttribute(xNode, "Degree", out m_dispPolyomialDegree)) // degre de la dispersion polynomiale
                    bSuccess = false;

                if (!RallazoXmlTools.ReadAttribute(xNode, "MinPixelInLine", out m_minPixelInLine)) // nb min de pixel sur une raie ...
                    bSuccess = false;

                // Example: a node written with Version "1.0" gives dVersion 1 and takes this
                // branch, while one written by XmlWrite above gives 2 and reads the ReferenceLines
                // child.
                if (dVersion < 2)// older versions: read from param template
                {
                    // This needs a running context with an active session; any exception from this
                    // lookup is caught below and makes the method return false.
                    if (RallazoRunningContext.Instance.ActiveSession.Context.Process.ProcessStepDefaultParams.ContainsKey(ERallazoProcessStep.calibWavelength))
                    {
                        ProcessStepParams_Dispersion paramsDispersion = RallazoRunningContext.Instance.ActiveSession.Context.Process.ProcessStepDefaultParams[ERallazoProcessStep.calibWavelength] as ProcessStepParams_Dispersion;
                        ProcessStepParams_DispersionAuto paramsDispersionAuto = paramsDispersion.MethodParams as ProcessStepParams_DispersionAuto;

                        // Duplicated, so these parameters do not hold the session's default line
                        // object.
                        this.m_referenceLines = paramsDispersionAuto.m_referenceLines.Duplicate();
                    }
                    else
                    {
                        // Without session defaults, the lines come from Default(), which takes
                        // them from the AutoCalibrationParams defaults.
                        m_referenceLines = ProcessStepParams_DispersionAuto.Default().ReferencesLines.Duplicate();
                    }
                }
                else
                {
                    XmlNode xmlNode = RallazoXmlTools.FindNode(xNode, "ReferenceLines", false);
                    // If reading the lines fails the result is false, but the scalar values
                    // already read are kept.
                    if (!m_referenceLines.ReadXml(xmlNode))
                    {
                        bSuccess = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any field read before the exception keeps its new value.
                RallazoLogger.LogError("Error while reading auto calibration parameters data: " + ex.Message, LogLevel.Basic);
                return false;
            }

            // True when the node was found, all seven values were read and, for version 2 or more,
            // the lines were read.
            return bSuccess;
        }

        #endregion
    }
}
