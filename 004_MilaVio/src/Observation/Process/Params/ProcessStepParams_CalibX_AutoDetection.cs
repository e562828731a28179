/*
 * Holds the settings for automatic wavelength calibration: one object for lines detection, one for
 * lines correlation against a reference spectrum, and an integrated flux range in percent. The
 * pass-through properties let a caller edit fields of the two held objects as if they were its
 * own, so those edits land on whichever instances are held at that moment. Assign and Duplicate
 * replace the held objects with fresh copies, so two parameter sets never share them. XmlWrite
 * stores everything under one node tagged version 6.0, with the two child nodes inside. XmlRead
 * accepts either node name and older versions.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;

using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Params
{
    public class ProcessStepParams_CalibX_AutoDetection : ProcessStepParams
    {
        /// <summary>
        /// XmlWrite uses this node name, while reads still accept the older "DispertionAutoParams"
        /// name through IsNodeName and FindNode.
        /// </summary>
        public static readonly string ArchiveNodeName_CalibX_Auto = "CalibXAutoParams";
        public static bool IsNodeName(string s)
        {
            // True for either name, so callers also recognize archives written under the older
            // node name.
            return (s == ArchiveNodeName_CalibX_Auto) || (s == "DispertionAutoParams");
        }

        /// <summary>Seek dispertion params xml node </summary>
        /// <param name="p_node"></param>
        /// <returns></returns>
        public static XmlNode FindNode(XmlNode p_node)
        {
            // The current name is tried first and the older name only when the current one is not
            // found, so a parent holding both yields the current one.
            XmlNode result = RallazoXmlTools.FindNode(p_node,ArchiveNodeName_CalibX_Auto,false);
            if (result == null)
                result = RallazoXmlTools.FindNode(p_node, "DispertionAutoParams", true);
            return result;
        }

        /// <summary>Parameters for lines detection </summary>
        public ProcessStepParams_LinesDetection LinesDetectionParameters = new ProcessStepParams_LinesDetection();

        /// <summary>Parameters for lines correlation against reference spectrum </summary>
        public ProcessStepParams_LinesCorrelation LinesCorrelationParameters = new ProcessStepParams_LinesCorrelation();

        /// <summary>Integrated Flux range </summary>
        public double Range_pct { get; set; } = 99;


        /// <summary>Hack for modification into UC_Dispersion_Auto</summary>
        public int SectionWidth_pixel { get { return this.LinesDetectionParameters.SectionWidth_pixel; } set { this.LinesDetectionParameters.SectionWidth_pixel = value; } }

        /// <summary>Hack for modification into UC_Dispersion_Auto</summary>
        public double BackgroundRate { get { return this.LinesDetectionParameters.BackgroundRate; } set { this.LinesDetectionParameters.BackgroundRate = value; } }

        /// <summary>Hack for modification into UC_Dispersion_Auto</summary>
        public int ThresholdSigmaCoef { get { return this.LinesDetectionParameters.ThresholdSigmaCoef; } set { this.LinesDetectionParameters.ThresholdSigmaCoef = value; } }

        /// <summary>Hack for modification into UC_Dispersion_Auto</summary>
        public int ResidualTolerance_nm { get { return this.LinesCorrelationParameters.ResidualTolerance_nm; } set { this.LinesCorrelationParameters.ResidualTolerance_nm = value; } }
        /// <summary>Hack for modification into UC_Dispersion_Auto</summary>
        public int MinimalIdendifiedLineCount { get { return this.LinesCorrelationParameters.MinimalIdendifiedLineCount; } set { this.LinesCorrelationParameters.MinimalIdendifiedLineCount = value; } }
        /// <summary>Hack for modification into UC_Dispersion_Auto</summary>
        public int CalibXPolynomialDegree { get { return this.LinesCorrelationParameters.CalibXPolynomialDegree; } set { this.LinesCorrelationParameters.CalibXPolynomialDegree = value; } }
        /// <summary>Hack for modification into UC_Dispersion_Auto</summary>
        public int LinesMinimalWidth_pixel { get { return this.LinesDetectionParameters.MinPixelInLine ; } set { this.LinesDetectionParameters.MinPixelInLine = value ; } }


        /// <summary>Default constructor </summary>
        public ProcessStepParams_CalibX_AutoDetection()
            : base()
        {
        }

        /// <summary>Assignment operator </summary>
        /// <param name="o"></param>
        public void Assign(ProcessStepParams_CalibX_AutoDetection o)
        {
            // Duplicate gives new instances, so later edits through the pass-through properties of
            // either object never reach the other's sub-parameters; only these three values are
            // copied here.
            this.LinesDetectionParameters = o.LinesDetectionParameters.Duplicate();
            this.LinesCorrelationParameters = o.LinesCorrelationParameters.Duplicate();
            this.Range_pct = o.Range_pct;
        }

        #region Override of ProcessStepParams

        public override bool IsEqual(object obj)
        {
            ProcessStepParams_CalibX_AutoDetection other_params = obj as ProcessStepParams_CalibX_AutoDetection;
            if (other_params == null)
                return false;

            // Equal only when both sub-parameter objects match field by field and the range
            // matches exactly; a null or other-typed obj has already returned false above.
            if (!this.LinesDetectionParameters.IsEqual(other_params.LinesDetectionParameters) ||
                !this.LinesCorrelationParameters.IsEqual(other_params.LinesCorrelationParameters) ||
                this.Range_pct != other_params.Range_pct)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Both base.Equals and IsEqual must pass for the objects to count as equal.
            if (!base.Equals(obj))
                return false;
            return this.IsEqual(obj);
        }

        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_CalibX_AutoDetection();
        }

        public override ProcessStepParams Duplicate()
        {
            // The cast expects base.Duplicate to produce an instance of this class, which
            // CreateInstance returns; Assign then fills it with copies of the sub-parameters and
            // the range.
            ProcessStepParams_CalibX_AutoDetection o = base.Duplicate() as ProcessStepParams_CalibX_AutoDetection;
            o.Assign(this);
            return o;
        }

        public override string ToString()
        {
            StringBuilder oSB = new StringBuilder(7);
            oSB.Append(this.LinesDetectionParameters.ToString());
            oSB.Append(", ");
            oSB.Append(this.LinesCorrelationParameters.ToString());
            // For example, a Range_pct of 99 appends " range[99%]" after the two sub-parameter
            // texts.
            oSB.Append(string.Format(" range[{0}%]", this.Range_pct));
            return oSB.ToString();
        }

        public override ERallazoStatus GetStatus()
        {
            // These parameters always report Complete, whatever their values.
            return ERallazoStatus.Complete;
        }

        public override bool XmlWrite(XmlNode p_node)
        {
            bool result = true;

            try
            {
                // Writes only under the current node name, never the older one.
                XmlNode the_node = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_CalibX_Auto, true); if (the_node == null) return false;
                RallazoXmlTools.SetAttribute(the_node, "Version", "6.0", true);

                // The return values of the child writes are not checked; only a missing node or an
                // exception makes this method return false, after logging below.
                this.LinesDetectionParameters.XmlWrite(the_node);
                this.LinesCorrelationParameters.XmlWrite(the_node);
                RallazoXmlTools.SetAttribute(the_node, "Range_percent", this.Range_pct, true);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "CalibX auto calibration", e.Message));
                return false;
            }

            return result;
        }

        public override bool XmlRead(XmlNode p_node)
        {
            bool result = true;

            try
            {
                // FindNode falls back to the older node name when the current one is absent.
                XmlNode the_node = FindNode(p_node); if (the_node == null) return false;

                double version = 0;
                RallazoXmlTools.ReadAttribute(the_node, "Version", out version);
                // Nodes below version 6 carry no child nodes that this class reads, so the
                // sub-parameters are reset to fresh defaults instead, e.g. section 80 and
                // background rate 0.5 for detection, and tolerance 1 nm, 7 lines and degree 3 for
                // correlation.
                if (version < 6)
                {
                    this.LinesCorrelationParameters = new ProcessStepParams_LinesCorrelation();
                    this.LinesDetectionParameters = new ProcessStepParams_LinesDetection();
                }
                else
                {
                    // A failed child read sets result to false, but reading continues, so the
                    // range is still loaded.
                    if (!this.LinesDetectionParameters.XmlRead(the_node)) result = false;
                    if (!this.LinesCorrelationParameters.XmlRead(the_node)) result = false;
                }
                // The range is read from version 5 on, which includes the 6.0 written by XmlWrite;
                // when the attribute is missing, Range_pct keeps its current value and result is
                // not affected.
                if (version >= 5)
                {
                    double range = 0;
                    if (RallazoXmlTools.ReadAttribute(the_node, "Range_percent", out range))
                        this.Range_pct = range;
                }
            }
            catch (Exception e)
            {
                // Values read before the exception keep their new values, and the method reports
                // false.
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "calibX auto calibration", e.Message));
                return false;
            }

            return result;
        }

        #endregion
    }
}
