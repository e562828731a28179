/*
 * Holds the settings for one wavelength-calibration step that fixes a chosen reference line: the
 * source spectrum, a polynomial id, a pixel search window, the line type and its wavelength, plus
 * a backup of polynomial coefficients. XmlWrite adds three sibling nodes under the given parent,
 * and XmlRead finds them again under that same parent. XmlRead also accepts the older
 * "CalibX_Offset" node name and reads the source spectrum only from version 2.0 or later.
 * Duplicate deep-copies the spectrum id and the coefficient array. GetStatus tells a caller
 * whether the required values have been filled in.
 */
using System;
using System.Text;
using System.Xml;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Step parameters that store their settings under the "CalibX_SetLine" node and read either
    /// that node or "CalibX_Offset".
    /// </summary>
    public class ProcessStepParams_CalibrationX_SetLine : ProcessStepParams
    {
        public static readonly string ArchiveNodeName_CalibX_SetLine = "CalibX_SetLine";
        /// <summary>
        /// Both names match so that archives using the older "CalibX_Offset" node are still taken
        /// as this step; XmlRead tries the two names in the same order.
        /// </summary>
        public static bool IsNodeName(string node_name) { return ArchiveNodeName_CalibX_SetLine == node_name || "CalibX_Offset" == node_name; }

        /// <summary>
        /// Spectre utilise ponr la calibration
        /// </summary>
        public BasketId SourceSpectrum { get; set; } = BasketId.Calibration1.Duplicate();

        /// <summary>
        /// Id of the polynominal fit to the left of the node
        /// Set to empty for no polynome
        /// </summary>
        public string PolynomialId { get; set; } = "";

        /// <summary>
        /// Bounds of the pixel search window; GetStatus treats Start and End both at 0 as not set.
        /// </summary>
        public int SearchAreaStart { get; set; }
        public int SearchAreaEnd { get; set; }

        /// <summary>
        /// Flag raised is line of interest is an emission line
        /// Set to false for an absorption line
        /// </summary>
        public bool IsEmitive { get; set; } = true;

        /// <summary>
        /// The observed value of the reference line choosed by calibration
        /// </summary>
        public double ReferenceLineWavelength { get; set; }

        /// <summary>
        /// Backup of polynomial pixel->wavelength before setting offset
        /// </summary>
        public double[] PolynomialBackup = new double[0];


        /// <summary>
        /// Comparison test
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>True is all values in the structure all equal</returns>
        public override bool IsEqual(Object obj)
        {
            // A wrong type or null gives false before any field is read; after the base check,
            // every field except PolynomialBackup must match.
            var other = obj as ProcessStepParams_CalibrationX_SetLine;
            if (other == null) return false;
            if (!base.IsEqual(obj)) return false;
            if (!this.SourceSpectrum.Equals(other.SourceSpectrum)) return false;
            if (this.IsEmitive != other.IsEmitive) return false;
            if (this.PolynomialId != other.PolynomialId) return false;
            if (this.SearchAreaStart != other.SearchAreaStart) return false;
            if (this.SearchAreaEnd != other.SearchAreaEnd) return false;
            if (this.ReferenceLineWavelength != other.ReferenceLineWavelength) return false;
            return true;
        }



        /// <summary>
        /// Factory method to create an instanec of the structure
        /// </summary>
        /// <returns></returns>
        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_CalibrationX_SetLine();
        }


        /// <summary>
        /// Builds the copy through base.Duplicate, then copies each field of this class onto it.
        /// </summary>
        public override ProcessStepParams Duplicate()
        {

            var copy = base.Duplicate() as ProcessStepParams_CalibrationX_SetLine;
            copy.SourceSpectrum = this.SourceSpectrum.Duplicate();
            copy.PolynomialId = this.PolynomialId;
            copy.SearchAreaStart = this.SearchAreaStart;
            copy.SearchAreaEnd = this.SearchAreaEnd;
            copy.IsEmitive = this.IsEmitive;
            copy.ReferenceLineWavelength = this.ReferenceLineWavelength;

            // The coefficient array is cloned so that the copy and the original never share it; an
            // empty array stays empty.
            copy.PolynomialBackup = this.PolynomialBackup.Clone() as double[];
                                    
            return copy;
        }


        /// <summary>
        /// String format for display
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new StringBuilder(4);
            sb.Append(" Sr: " + this.SourceSpectrum.ToString());
            sb.Append(" Id: " + this.PolynomialId);
            sb.Append(" St: " + this.SearchAreaStart.ToString());
            sb.Append(" Ed: " + this.SearchAreaEnd.ToString());
            sb.Append(" em: " + this.IsEmitive.ToString());
            // The "#.#" format keeps at most one decimal, so 6562.81 shows as "6562.8" and 0 shows
            // as an empty string.
            sb.Append(" Wl: " + this.ReferenceLineWavelength.ToString("#.#"));
            return sb.ToString();
        }

        /// <summary>
        /// Missing comes from the first unset value found: an empty PolynomialId, a search window
        /// with Start and End both at 0, or a zero wavelength; for example Start 0 and End 500
        /// still counts as set.
        /// </summary>
        public override ERallazoStatus GetStatus()
        {
            if (this.PolynomialId.Length == 0) return ERallazoStatus.Missing;
            if (this.SearchAreaStart == 0 && this.SearchAreaEnd ==0) return ERallazoStatus.Missing;
            if (this.ReferenceLineWavelength == 0) return ERallazoStatus.Missing;
            return ERallazoStatus.Complete;
        }

        public override bool XmlWrite(XmlNode p_node)
        {
            try
            {
                // AddNode is used here, unlike the FindNode-with-create calls of the other steps,
                // and the three nodes go directly under p_node as siblings, not nested.
                var params_node = RallazoXmlTools.AddNode(p_node, ArchiveNodeName_CalibX_SetLine);
                // Version "2.0" tells XmlRead that a SourceSpectrum node exists; a missing or
                // lower version skips that read.
                RallazoXmlTools.SetAttribute(params_node, "Version", "2.0", true);
                RallazoXmlTools.SetAttribute(params_node, "PolynomialName", this.PolynomialId, true);
                RallazoXmlTools.SetAttribute(params_node, "SearchAreaStart", this.SearchAreaStart, true);
                RallazoXmlTools.SetAttribute(params_node, "SearchAreaEnd", this.SearchAreaEnd, true);
                RallazoXmlTools.SetAttribute(params_node, "IsEmitive", this.IsEmitive, true);
                RallazoXmlTools.SetAttribute(params_node, "LineWavelength", this.ReferenceLineWavelength, true);

                var spectrum = RallazoXmlTools.AddNode(p_node, "SourceSpectrum");
                this.SourceSpectrum.WriteXml(spectrum);

                // One attribute per coefficient, named from its index: a three-term backup gives
                // A0, A1 and A2, and an empty backup gives a node with no attributes.
                var poly_node = RallazoXmlTools.AddNode(p_node, "PolynomialBackup");
                for (int n = 0; n < this.PolynomialBackup.Length; n++)
                {
                    RallazoXmlTools.SetAttribute(poly_node, string.Format("A{0}", n), this.PolynomialBackup[n], true);
                }
            }
            catch (Exception err)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "CalibX set line parameters", err.Message),LogLevel.Basic);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every value is read on its own, so a missing attribute keeps that property's current
        /// value, sets the result to false, and reading goes on.
        /// </summary>
        public override bool XmlRead(XmlNode p_node)
        {
            var context = RallazoRunningContext.Instance;
            var result = true;
            try
            {
                // The current node name is tried first and the older name second; with neither
                // present the method returns false without changing anything.
                var parameterNode = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_CalibX_SetLine, false)
                                    ?? RallazoXmlTools.FindNode(p_node, "CalibX_Offset", false);
                if (parameterNode == null) return false;

                double version= 0;
                RallazoXmlTools.ReadAttribute(parameterNode, "Version", out version);

                string psz;
                if (RallazoXmlTools.ReadAttribute(parameterNode, "PolynomialName", out psz)) this.PolynomialId = psz;
                else result = false;

                int nI;
                if (RallazoXmlTools.ReadAttribute(parameterNode, "SearchAreaStart", out nI)) this.SearchAreaStart = nI;
                else result = false;
                if (RallazoXmlTools.ReadAttribute(parameterNode, "SearchAreaEnd", out nI)) this.SearchAreaEnd = nI;
                else result = false;

                bool bI;
                if (RallazoXmlTools.ReadAttribute(parameterNode, "IsEmitive", out bI)) this.IsEmitive = bI;
                else result = false;
                double d;
                if (RallazoXmlTools.ReadAttribute(parameterNode, "LineWavelength", out d)) this.ReferenceLineWavelength = d;
                else result = false;

                // A missing backup node clears the array; a malformed one is logged by the inner
                // catch and does not stop the rest of the read.
                var poly_node = RallazoXmlTools.FindNode(p_node, "PolynomialBackup", false);
                if (poly_node == null)
                {
                    this.PolynomialBackup = new double[0];
                }
                else try
                {
                    // The array length equals the attribute count, and each attribute's name after
                    // its first character gives its index: A0, A1 and A2 give a length of 3, with
                    // each value stored at its index.
                    var order = poly_node.Attributes.Count-1;
                    this.PolynomialBackup = new double[order+1];
                    foreach(XmlNode attibute in poly_node.Attributes)
                    {
                        // A name whose tail is not an integer throws here and goes to the inner
                        // catch, which keeps the coefficients already stored.
                        var n = System.Int32.Parse(attibute.Name.Substring(1));
                        double coefficient;
                        if (RallazoXmlTools.ReadAttribute(poly_node, attibute.Name, out coefficient)) this.PolynomialBackup[n] = coefficient;
                    }
                }
                catch(Exception) { RallazoLogger.LogError(string.Format(RallazoStrings.XmlReadAttribute_Error, "Calibration set line polynomials backup"),LogLevel.Basic);   }

                // Archives older than 2.0 have no SourceSpectrum node, so SourceSpectrum keeps its
                // default copy of Calibration1.
                if (version >= 2.0)
                {
                    var spectrum_node = RallazoXmlTools.FindNode(p_node, "SourceSpectrum", false);
                    if (!this.SourceSpectrum.ReadXml(spectrum_node))
                    {
                        result = false;
                    }
                }

            }
            catch (Exception err)
            {
                // Any exception outside the coefficient block ends the read with false after it is
                // logged, even if some properties were already set.
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "CalibX set line parameters", err.Message),LogLevel.Basic);
                return false;
            }
            return result;
        }

    }
}
