/*
 * Holds one red, one green and one blue coefficient, and handles their display, copying, exact
 * comparison and storage as attributes of a single named XML element. XmlWrite stores a "Version"
 * attribute and the three coefficients in invariant culture. XmlRead finds the same element and
 * only reads the coefficients when that version is at least 1.0, so the two methods must keep the
 * same element and attribute names.
 */
using System;
using System.Linq;
using System.Xml;

using MilaVio.Resources.Localization;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System.Globalization;

namespace MilaVio.Observation.Process.Color
{
    public class BasketColorParams
    {
        #region Public atributs
        /// <summary>
        /// Public fields with no range check: any double, including negative values or NaN, is
        /// accepted and written as is.
        /// </summary>
        public double RED_coef;
        public double GREEN_coef;
        public double BLUE_coef;
        #endregion

        #region Properties

        /// <summary>
        /// Name of the XML element that both XmlWrite and XmlRead look up under the node they are
        /// given, so renaming it breaks reading of files written earlier.
        /// </summary>
        public static readonly string s_xmlHeaderColorBasketParams = "BasketColorParams";
        #endregion

        #region Accessors
        public override string ToString()
        {
            // Rounds each coefficient to two decimals in the current culture for display only,
            // e.g. 0.456 gives "0.46"; the stored value keeps full precision.
            return string.Format(RallazoStrings.ProcessStepParams_Colorization, RED_coef.ToString("0.00"), GREEN_coef.ToString("0.00"), BLUE_coef.ToString("0.00"));
        }

        public void Set(double red, double green, double blue)
        {
            RED_coef = red;
            GREEN_coef = green;
            BLUE_coef = blue;
        }

        public BasketColorParams Duplicate()
        {
           // Builds a separate instance, so later Set calls on either object leave the other
           // unchanged.
           BasketColorParams p_clone = new BasketColorParams();
            p_clone.RED_coef = this.RED_coef;
            p_clone.GREEN_coef = this.GREEN_coef;
            p_clone.BLUE_coef = this.BLUE_coef;

            return p_clone;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Compares the three values with exact double equality and returns false when obj is null
        /// or not a BasketColorParams; a NaN coefficient makes the result false even against
        /// itself, since NaN != NaN.
        /// </summary>
        public bool IsEqual(object obj)
        {
            BasketColorParams colorSecond = obj as BasketColorParams;

            if (colorSecond == null)
            {
                return false;
            }

            if (this.RED_coef != colorSecond.RED_coef || this.BLUE_coef != colorSecond.BLUE_coef || this.GREEN_coef != colorSecond.GREEN_coef)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Xml read / write

        /// <summary>
        /// Description : writes current basket color parameters in xml form
        /// </summary>
        /// <param name="p_xmlRootNode">xml root node where to wtite info</param>
        /// <returns></returns>
        public bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool ok = true;

            try
            {
                // Called with true here and with false in XmlRead; if no node comes back, the
                // method returns false without logging.
                XmlNode nodeLgd = RallazoXmlTools.FindNode(p_xmlRootNode, s_xmlHeaderColorBasketParams, true);

                if (nodeLgd == null)
                {
                    return false;
                }

                // Version "1.0" is what lets XmlRead pass its version >= 1.0 test and read the
                // coefficients.
                RallazoXmlTools.SetAttribute(nodeLgd, "Version", "1.0");
                // Invariant culture keeps "0.5" as "0.5" on machines whose culture writes "0,5",
                // so the file reads back the same anywhere.
                RallazoXmlTools.SetAttribute(nodeLgd, "Red_coef", this.RED_coef.ToString(CultureInfo.InvariantCulture));
                RallazoXmlTools.SetAttribute(nodeLgd, "Green_coef", this.GREEN_coef.ToString(CultureInfo.InvariantCulture));
                RallazoXmlTools.SetAttribute(nodeLgd, "Blue_coef", this.BLUE_coef.ToString(CultureInfo.InvariantCulture));

            }
            catch (Exception w_e)
            {
                // Any exception is logged and reported as false rather than passed on to the
                // caller.
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, w_e.Message), LogLevel.Basic);
                return false;
            }

            return ok;
        }

        /// <summary>
        /// Description : reads basket color parameter from xml node
        /// </summary>
        /// <param name="p_xmlNodeRoot">xml root node where to read.</param>
        /// <returns></returns>
        public bool XmlRead(XmlNode p_xmlNodeRoot)
        {
            bool ok = true;

            try
            {
                XmlNode nodeLgd = RallazoXmlTools.FindNode(p_xmlNodeRoot, s_xmlHeaderColorBasketParams, false);

                if (nodeLgd == null)
                {
                    return false;
                }

                double version;
                RallazoXmlTools.ReadAttribute(nodeLgd, "Version", out version);

                // If the version is below 1.0, no coefficient is read, the fields keep their
                // values, and the method still returns true.
                if (version >= 1.0)
                {
                    double doubleVal;
                    // Each coefficient is read on its own: a missing or unreadable one leaves its
                    // field unchanged and sets ok to false, but the rest are still read, so a
                    // false result can come with some fields already updated.
                    if (RallazoXmlTools.ReadAttribute(nodeLgd, "Red_coef", out doubleVal))
                    {
                        this.RED_coef = doubleVal;
                    }
                    else
                    {
                        ok = false;
                    }

                    if (RallazoXmlTools.ReadAttribute(nodeLgd, "Green_coef", out doubleVal))
                    {
                        this.GREEN_coef = doubleVal;
                    }
                    else
                    {
                        ok = false;
                    }

                    if (RallazoXmlTools.ReadAttribute(nodeLgd, "Blue_coef", out doubleVal))
                    {
                        this.BLUE_coef = doubleVal;
                    }
                    else
                    {
                        ok = false;
                    }
                }
            }
            catch (Exception w_e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error, w_e.Message), LogLevel.Basic);
                return false;
            }

            return ok;
        }

        #endregion

    }
}
