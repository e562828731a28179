/*
 * Holds three colour coefficients (red, green, blue) and lets them be copied, compared, shown as
 * text and saved to or loaded from one XML node. XmlWrite and XmlRead use the same node name and
 * attribute names, so a node written by one can be read back by the other. ToString formats
 * through a localized template, while the XML uses invariant-culture numbers.
 */
#pragma warning disable 1591

using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System;
using System.Globalization;
using System.Xml;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.Color
{
    public class BasketColorParams
    {
        /// <summary>
        /// Name of the XML child node that XmlWrite creates and XmlRead looks up under the given
        /// root.
        /// </summary>
        public static readonly string s_xmlHeaderColorBasketParams = "BasketColorParams";

        public double RED_coef;
        public double GREEN_coef;
        public double BLUE_coef;

        /// <summary>
        /// Each coefficient is rounded to two decimals in the current culture, so 1.234 gives
        /// "1.23" and drops precision that the XML keeps.
        /// </summary>
        public override string ToString()
        {
            return string.Format(RallazoStrings.ProcessStepParams_Colorization, RED_coef.ToString("0.00"), GREEN_coef.ToString("0.00"), BLUE_coef.ToString("0.00"));
        }

        public void Set(double red, double green, double blue)
        {
            RED_coef = red;
            GREEN_coef = green;
            BLUE_coef = blue;
        }

        /// <summary>
        /// Returns a new instance with the same three values; later changes to either object do not
        /// affect the other.
        /// </summary>
        public BasketColorParams Duplicate()
        {
            return new BasketColorParams()
            {
                RED_coef = this.RED_coef,
                GREEN_coef = this.GREEN_coef,
                BLUE_coef = this.BLUE_coef
            };
        }

        /// <summary>
        /// Returns false for null or for any other type; otherwise the three doubles must be
        /// exactly equal, so a NaN coefficient makes the result false even when an object is
        /// compared with itself.
        /// </summary>
        public bool IsEqual(object obj)
        {
            BasketColorParams src = obj as BasketColorParams;
            if (src == null)
            {
                return false;
            }
            if (RED_coef != src.RED_coef || BLUE_coef != src.BLUE_coef || GREEN_coef != src.GREEN_coef)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false when the node cannot be obtained or any step throws; the exception is
        /// logged, not rethrown.
        /// </summary>
        public bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool val = true;

            try
            {
                // création noeud
                XmlNode xmlNode = RallazoXmlTools.FindNode(p_xmlRootNode, BasketColorParams.s_xmlHeaderColorBasketParams, true);
                if (xmlNode == null)
                {
                    return false;
                }
                RallazoXmlTools.SetAttribute(xmlNode, "Version", "1.0", true);
                // Numbers are written with the invariant culture, so 0.5 is stored as "0.5" on
                // every locale.
                RallazoXmlTools.SetAttribute(xmlNode, "Red_coef", RED_coef.ToString(CultureInfo.InvariantCulture), true);
                RallazoXmlTools.SetAttribute(xmlNode, "Green_coef", GREEN_coef.ToString(CultureInfo.InvariantCulture), true);
                RallazoXmlTools.SetAttribute(xmlNode, "Blue_coef", BLUE_coef.ToString(CultureInfo.InvariantCulture), true);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, nameof(BasketColorParams), ex.Message));
                return false;
            }

            return val;
        }

        /// <summary>
        /// Returns true only when all three coefficients were read; a missing coefficient leaves
        /// that field as it was but the others are still read.
        /// </summary>
        public bool XmlRead(XmlNode p_xmlNodeRoot)
        {
            bool val = true;

            try
            {
                // recherche noeud racine
                XmlNode xmlNode = RallazoXmlTools.FindNode(p_xmlNodeRoot, BasketColorParams.s_xmlHeaderColorBasketParams, false);
                if (xmlNode == null)
                {
                    return false;
                }

                RallazoXmlTools.ReadAttribute(xmlNode, "Version", out double vresion);
                // When the version is below 1.0, no coefficient is read and the method still
                // returns true.
                if (vresion >= 1.0)
                {
                    if (RallazoXmlTools.ReadAttribute(xmlNode, "Red_coef", out double coef))
                        RED_coef = coef;
                    else
                        val = false;

                    if (RallazoXmlTools.ReadAttribute(xmlNode, "Green_coef", out coef))
                        GREEN_coef = coef;
                    else
                        val = false;

                    if (RallazoXmlTools.ReadAttribute(xmlNode, "Blue_coef", out coef))
                        BLUE_coef = coef;
                    else
                        val = false;
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcess_XmlRead_error, ex.Message));
                return false;
            }

            return val;
        }

    }
}
