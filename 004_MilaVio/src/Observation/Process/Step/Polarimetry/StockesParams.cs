/*
 * Holds three double values, I, U and Q, which start at zero. It can copy them into a new object
 * and save them to or load them from a child XML node named "Stockes". The node also carries a
 * Version attribute. Neither XML method throws: each logs any exception and reports failure by
 * returning false.
 */
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System;
using System.Xml;
using MilaVio.Common.Log;

namespace MilaVio.Observation.Process.Step.Polarimetry
    {
    public class StockesParams
        {
        #region attributes & properties
        public double I
            {
            get;
            set;
            }

        public double U
            {
            get;
            set;
            }

        public double Q
            {
            get;
            set;
            }
        #endregion

        #region constructors
        public StockesParams ()
            {
            I = 0.0;
            U = 0.0;
            Q = 0.0;
            }

        /// <summary>
        /// Returns a separate object holding the same three values. Because they are plain doubles,
        /// later changes to either object never affect the other.
        /// </summary>
        public StockesParams Duplicate ()
            {
            StockesParams newParams = new StockesParams ()
                {
                I = I,
                U = U,
                Q = Q
                };
            return newParams;
            }
        #endregion

        #region XML
        /// <summary>
        /// Adds a "Stockes" child under the given node and writes Version, then I, Q and U, as
        /// attributes. Returns false if the child could not be created or if any call throws; in
        /// the second case the error is logged with the node name.
        /// </summary>
        public bool XmlWrite (System.Xml.XmlNode p_xmlRootNode)
            {
            bool retour = true;
            XmlNode eStockes;
            try
                {
                eStockes = RallazoXmlTools.AddNode (p_xmlRootNode, "Stockes");
                if (eStockes == null)
                    return false;
                RallazoXmlTools.SetAttribute (eStockes, "Version", "1.0", true);
                RallazoXmlTools.SetAttribute (eStockes, "I", I, true);
                RallazoXmlTools.SetAttribute (eStockes, "Q", Q, true);
                RallazoXmlTools.SetAttribute (eStockes, "U", U, true);
                }
            catch (Exception e)
                {
                RallazoLogger.LogError (String.Format (RallazoStrings.RallazoProcessData_XmlWrite_error, "Stockes", e.Message), LogLevel.Basic, false);
                return false;
                }
            return retour;
            }

        /// <summary>
        /// Looks for a "Stockes" child under the given node. If there is none, it returns false and
        /// leaves all three values as they were.
        /// </summary>
        public bool XmlRead (System.Xml.XmlNode p_xmlNodeRoot)
            {
            double dTemp;
            bool retour = true;
            XmlNode eStockes;
            try
                {
                // Read object node
                eStockes = RallazoXmlTools.FindNode (p_xmlNodeRoot, "Stockes", false);
                if (eStockes == null)
                    return false;
                // Read attributes
                RallazoXmlTools.ReadAttribute (eStockes, "Version", out dTemp);
                // Read datas
                if (RallazoXmlTools.ReadAttribute (eStockes, "I", out double temp))
                    I = temp;
                // A value is replaced only when its attribute was read successfully. A missing or
                // unreadable attribute keeps the value held before the call, for example the zero
                // set by the constructor.
                if (RallazoXmlTools.ReadAttribute (eStockes, "Q", out temp))
                    Q = temp;
                if (RallazoXmlTools.ReadAttribute (eStockes, "U", out temp))
                    U = temp;
                }
            catch (Exception e)
                {
                // The node name is appended to the resource format string itself, and the
                // exception message fills its placeholder.
                RallazoLogger.LogError (String.Format (RallazoStrings.RallazoProcess_XmlRead_error + " Stockes", e.Message), LogLevel.Basic, false);
                return false;
                }
            return retour;
            }
        #endregion
        }
    }
