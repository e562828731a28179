/*
 * Holds per-image intensity samples for two spots (A and B) and reduces them to basket statistics,
 * alongside a small holder for I, U and Q values; both classes save to and load from XML.
 * PolarimetryBasketResults keeps its samples in IMAGES_SPOTS_RESULTS, and ComputeStackResult turns
 * them into means and population standard deviations stored in BASKET_RESULTS. Its XML form is a
 * "Photometry" node carrying a version attribute, the basket, and an "ImagesSpots" child with one
 * entry per sample. StockesParams stores its three values as attributes of a "Stockes" node. In
 * every XML method an exception is logged and reported as false rather than rethrown.
 */
using System;
using System.Collections.Generic;
using MilaVio.Common.Tools;
using MilaVio.Common.Caches.ImagePixels;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Device.Telescope.LX200.Tools;
using MilaVio.FrameController.Astrometry;
using System.Xml;

namespace MilaVio.Observation.Process.Polarimetry
{
    /// <summary>
    /// Polarimetry basket result
    /// </summary>
    public class PolarimetryBasketResults
    {
        #region DATA
        /// <summary>
        /// Set of images photometry result
        /// </summary>
        public List<SpotsIntensity> IMAGES_SPOTS_RESULTS = new List<SpotsIntensity>();
        /// <summary>
        /// Basket photometry result
        /// </summary>
        public PhotomBasketResults BASKET_RESULTS = new PhotomBasketResults();
        #endregion
        #region DUPLICATE
        /// <summary>
        /// Builds a new list and calls Duplicate on every sample and on the basket, so the copy
        /// shares neither the list nor the sample references with this instance.
        /// </summary>
        public PolarimetryBasketResults Duplicate()
        {
            PolarimetryBasketResults photomCombo = new PolarimetryBasketResults();
            foreach (SpotsIntensity sample in IMAGES_SPOTS_RESULTS)
            {
                photomCombo.IMAGES_SPOTS_RESULTS.Add(sample.Duplicate());
            }
            photomCombo.BASKET_RESULTS = this.BASKET_RESULTS.Duplicate();
            return photomCombo;
        }
        #endregion
        #region COMPUTE STACK
        /// <summary>
        /// Makes two passes over the samples: the first sums and divides to get the means, and the
        /// second sums the squared deviations from those means and divides by the count, which is a
        /// population variance with no n-1. For example, SpotA values 10, 20 and 30 give MEAN1 20,
        /// squared deviations 100 + 0 + 100 = 200, 200 / 3 ≈ 66.67 and a deviation of ≈ 8.16. Reset
        /// comes first because every field is built up with +=.
        /// </summary>
        public void ComputeStackResult()
        {
            BASKET_RESULTS.Reset();
            int count = 0;
            foreach (SpotsIntensity sample in IMAGES_SPOTS_RESULTS)
            {
                BASKET_RESULTS.MEAN1 += sample.SpotA_ADU;
                BASKET_RESULTS.MEAN2 += sample.SpotB_ADU;
                count++;
            }
            // On an empty list both divisions are skipped, so the fields keep the values Reset
            // gave them.
            if (count != 0)
            {
                BASKET_RESULTS.MEAN1 /= count;
                BASKET_RESULTS.MEAN2 /= count;
            }
            count = 0;
            foreach (SpotsIntensity sample in IMAGES_SPOTS_RESULTS)
            {
                BASKET_RESULTS.STANDARD_DEVIATION1 += Math.Pow(sample.SpotA_ADU - BASKET_RESULTS.MEAN1, 2.0);
                BASKET_RESULTS.STANDARD_DEVIATION2 += Math.Pow(sample.SpotB_ADU - BASKET_RESULTS.MEAN2, 2.0);
                count++;
            }
            if (count != 0)
            {
                BASKET_RESULTS.STANDARD_DEVIATION1 /= count;
                BASKET_RESULTS.STANDARD_DEVIATION2 /= count;
            }
            // The square root turns the variance into a deviation. It sits outside the count
            // check, so it also runs when the list is empty.
            BASKET_RESULTS.STANDARD_DEVIATION1 = Math.Sqrt(BASKET_RESULTS.STANDARD_DEVIATION1);
            BASKET_RESULTS.STANDARD_DEVIATION2 = Math.Sqrt(BASKET_RESULTS.STANDARD_DEVIATION2);
        }
        #endregion
        #region RESET RESULTS
        public void ClearResults()
        {
            // A new list is assigned rather than Clear being called, so code still holding the old
            // list keeps its contents.
            IMAGES_SPOTS_RESULTS = new List<SpotsIntensity>();
            BASKET_RESULTS.Reset();
        }
        #endregion
        #region XML LOAD/SAVE
        /// <summary>
        /// Returns false if the Photometry node cannot be added or an exception occurs. A failed
        /// basket write still goes on to write the samples but makes the result false. The return
        /// value of each sample's XmlWrite is not checked.
        /// </summary>
        public bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool boolInterset = true;
            try
            {
                XmlNode xmlnodePhotometry = RallazoXmlTools.AddNode(p_xmlRootNode, "Photometry");
                if (xmlnodePhotometry == null)
                {
                    return false;
                }
                // attribute: version
                RallazoXmlTools.SetAttribute(xmlnodePhotometry, "Version", "1.0");
                // basket
                if (!BASKET_RESULTS.XmlWrite(xmlnodePhotometry))
                {
                    boolInterset = false;
                }
                // images
                XmlNode xmlnodeImagesPhot = RallazoXmlTools.AddNode(xmlnodePhotometry, "ImagesSpots");
                foreach (SpotsIntensity sample in this.IMAGES_SPOTS_RESULTS)
                {
                    sample.XmlWrite(xmlnodeImagesPhot);
                }
            }
            catch (Exception eX)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error + " (PolBasketRes)", eX.Message),
                    LogLevel.Basic, false);
                return false;
            }
            return boolInterset;
        }
        public bool XmlRead(XmlNode p_xmlNodeRoot)
        {
            double dValue;
            bool boolInterset = true;
            try
            {
                // photometry node
                XmlNode xmlNodePhotometry = RallazoXmlTools.FindNode(p_xmlNodeRoot, "Photometry");
                if (xmlNodePhotometry == null)
                {
                    return false;
                }
                RallazoXmlTools.ReadAttribute(xmlNodePhotometry, "Version", out dValue);
                // basket
                BASKET_RESULTS.XmlRead(xmlNodePhotometry);
                // images
                IMAGES_SPOTS_RESULTS.Clear();
                // The list is cleared first, so loaded samples replace the current ones instead of
                // being appended to them. If no ImagesSpots node is found, the list stays empty
                // and the method still returns true.
                XmlNode xmlNodeImagesSpots = RallazoXmlTools.FindNode(xmlNodePhotometry, "ImagesSpots", false);
                if (xmlNodeImagesSpots != null)
                {
                    // Each child node is parsed into a fresh SpotsIntensity, which is kept only
                    // when its XmlRead returns true. Entries that fail are dropped without any
                    // error.
                    foreach (XmlNode xmlnodeSample in xmlNodeImagesSpots)
                    {
                        SpotsIntensity photometrySample = new SpotsIntensity();
                        if (photometrySample.XmlRead(xmlnodeSample))
                        {
                            IMAGES_SPOTS_RESULTS.Add(photometrySample);
                        }
                    }
                }
            }
            catch (Exception eX)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error + " (PolBasketRes)", eX.Message),
                    LogLevel.Basic, false);
                return false;
            }
            return boolInterset;
        }
        #endregion
    }
    /// <summary>
    /// Store Stockes Parameters
    /// </summary>
    public class StockesParams
    {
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
        public StockesParams()
        {
            I = 0.0;
            U = 0.0;
            Q = 0.0;
        }
        #region AUXILLIARY METHODS
        /// <summary>
        /// Only doubles are copied, so the new instance is fully independent of this one.
        /// </summary>
        public StockesParams Duplicate()
        {
            return new StockesParams()
            {
                I = I,
                U = U,
                Q = Q
            };
        }
        #endregion
        #region XML
        /// <summary>
        /// Writes I, Q and U as attributes of the new node. Returns false only if the node cannot
        /// be added or an exception is thrown.
        /// </summary>
        public bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool boolInterset = true;
            try
            {
                XmlNode xmlnodeStockes = RallazoXmlTools.AddNode(p_xmlRootNode, "Stockes");
                if (xmlnodeStockes == null)
                {
                    return false;
                }
                // attribute: version
                RallazoXmlTools.SetAttribute(xmlnodeStockes, "Version", "1.0");
                RallazoXmlTools.SetAttribute(xmlnodeStockes, "I", I);
                RallazoXmlTools.SetAttribute(xmlnodeStockes, "Q", Q);
                RallazoXmlTools.SetAttribute(xmlnodeStockes, "U", U);
            }
            catch (Exception eX)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error + " (Stockes)", eX.Message),
                    LogLevel.Basic, false);
                return false;
            }
            return boolInterset;
        }
        public bool XmlRead(XmlNode p_xmlNodeRoot)
        {
            double dValue;
            bool boolInterset = true;
            try
            {
                // stockes node
                XmlNode xmlNodeStockes = RallazoXmlTools.FindNode(p_xmlNodeRoot, "Stockes");
                if (xmlNodeStockes == null)
                {
                    return false;
                }
                RallazoXmlTools.ReadAttribute(xmlNodeStockes, "Version", out dValue);
                double dStockesValue;
                // Each value is assigned only when its attribute reads successfully, so a missing
                // or unreadable attribute leaves the current value in place, which is zero on a
                // new instance.
                if (RallazoXmlTools.ReadAttribute(xmlNodeStockes, "I", out dStockesValue))
                {
                    I = dStockesValue;
                }
                if (RallazoXmlTools.ReadAttribute(xmlNodeStockes, "Q", out dStockesValue))
                {
                    Q = dStockesValue;
                }
                if (RallazoXmlTools.ReadAttribute(xmlNodeStockes, "U", out dStockesValue))
                {
                    U = dStockesValue;
                }
            }
            catch (Exception eX)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error + " Stockes", eX.Message),
                    LogLevel.Basic, false);
                return false;
            }
            return boolInterset;
        }
        #endregion
    }
}
