/*
 * Holds the results of a polarimetry run on top of the shared process results: photometry spot
 * intensities for each basket and the polarimetry result computed from them. The process id given
 * to the constructor decides which baskets each process step tracks, and CreateInstance passes it
 * on so that Duplicate builds a copy with the same layout. NormalizedPhotometryResults returns
 * normalized copies and leaves the stored photometry as it is. RequestPhotometry checks the stored
 * photometry against the baskets to be processed. XmlWrite and XmlRead call the base first and
 * then handle their own section under a node named by s_strXmlHeader.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Xml;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Polarimetry;
using MilaVio.Resources.Localization;
#endregion

namespace MilaVio.Observation.Process
{
    public class ProcessResults_Polarimetry : ProcessResults
    {
        #region ProcessResults members

        public override ProcessResults CreateInstance()
        {
            // The base Duplicate gets its new object from here, so passing m_processId gives the
            // copy the same step baskets (Object3 and Object4 only when Id is 2).
            return new ProcessResults_Polarimetry(m_processId);
        }
        #endregion

        /// <summary>
        /// Photometry results, one per basket
        /// </summary>
        public Dictionary<BasketId, PolarimetryBasketResults> DIC_PHOTOMETRY_RESULTS = new Dictionary<BasketId, PolarimetryBasketResults>();

        /// <summary>
        /// Computed polarimetry results
        /// </summary>
        public PolarimetryResult POLARIMETRY_RESULTS = new PolarimetryResult();

        /// <summary>
        /// Process id
        /// </summary>
        private RallazoProcessId m_processId = new RallazoProcessId(ERallazoProcessType.Polarimetry, 1, "");

        /// <summary>
        /// Returns photometry data normalized to global intensity over the run
        /// </summary>
        /// <returns></returns>
        public Dictionary<BasketId, PolarimetryBasketResults> NormalizedPhotometryResults()
        {
            var retDict = new Dictionary<BasketId, PolarimetryBasketResults>(DIC_PHOTOMETRY_RESULTS.Count);

            // evaluate mean of all spot A and B estimates
            double normVal = 0;
            int count = 0;
            foreach (PolarimetryBasketResults pBasket in DIC_PHOTOMETRY_RESULTS.Values)
            {
                // normVal sums SpotA + SpotB for each image, so it becomes the mean of the
                // per-image pair total, not of single spots. Example: pairs (100,120), (110,90),
                // (105,95), (95,105) give 220+200+200+200 = 820 over count 4, so normVal = 205.
                foreach (SpotsIntensity spotRes in pBasket.IMAGES_SPOTS_RESULTS)
                {
                    normVal += spotRes.SpotA_ADU + spotRes.SpotB_ADU;
                    ++count;
                }
            }
            normVal /= count;

            // normalize to that value
            foreach (BasketId key in DIC_PHOTOMETRY_RESULTS.Keys)
            {
                // Normalize and ComputeStackResult run on a duplicate, not on the entry stored in
                // DIC_PHOTOMETRY_RESULTS.
                PolarimetryBasketResults pRes = DIC_PHOTOMETRY_RESULTS[key].Duplicate();
                foreach (SpotsIntensity spotRes in pRes.IMAGES_SPOTS_RESULTS)
                {
                    spotRes.Normalize(normVal);
                }

                // The stack result is computed again from the normalized spots, so it matches them
                // in the returned copy.
                pRes.ComputeStackResult();

                retDict.Add(key, pRes);
            }

            return retDict;
        }



        /// <summary>
        /// Specific constructor that preset process step status depending on Polarimetry version
        /// </summary>
        /// <param name="pid">Process id</param>
        public ProcessResults_Polarimetry(RallazoProcessId pid)
            : base()
        {
            // The id is stored before the steps are built because CreateInstance reads it later to
            // rebuild the same layout.
            m_processId = pid;

            // PREPROCESS, REGISTRATION and STACK of object3 and 4 applies only on polarimetry multinebulosity 
            ProcessStatus_Step prepStep = new ProcessStatus_Step();
            prepStep.Add(BasketId.Object2, new ProcessStatus_Basket());
            // Id 2 adds Object3 and Object4 to this step, and to the photometry step below, so
            // those baskets are tracked only in that case.
            if (pid.Id == 2)
            {
                prepStep.Add(BasketId.Object3, new ProcessStatus_Basket());
                prepStep.Add(BasketId.Object4, new ProcessStatus_Basket());
            }
            // A duplicate is added and prepStep is then replaced by a new step, so each process
            // step keeps its own basket statuses.
            STATUS_MGR.Add(ERallazoProcessStep.preprocess, prepStep.Duplicate());

            // photometry
            prepStep = new ProcessStatus_Step();
            prepStep.Add(BasketId.Object1, new ProcessStatus_Basket());
            prepStep.Add(BasketId.Object2, new ProcessStatus_Basket());
            if (pid.Id == 2)
            {
                prepStep.Add(BasketId.Object3, new ProcessStatus_Basket());
                prepStep.Add(BasketId.Object4, new ProcessStatus_Basket());
            }
            STATUS_MGR.Add(ERallazoProcessStep.photometry, prepStep.Duplicate());

            // polarimetry
            prepStep = new ProcessStatus_Step();
            prepStep.Add(BasketId.Object1, new ProcessStatus_Basket());

            STATUS_MGR.Add(ERallazoProcessStep.polarimetry, prepStep.Duplicate());
        }


        /// <summary>
        /// Duplicate
        /// </summary>
        /// <returns>An independant copy of the current object</returns>
        public override ProcessResults Duplicate()
        {
            // The cast holds because base.Duplicate builds the object through the CreateInstance
            // override, which copies the status and hot pixels along with the process id.
            ProcessResults_Polarimetry newRet = (ProcessResults_Polarimetry)base.Duplicate();

            // one results per photometric basket
            newRet.DIC_PHOTOMETRY_RESULTS = new Dictionary<BasketId, PolarimetryBasketResults>();
            foreach (BasketId key in DIC_PHOTOMETRY_RESULTS.Keys)
            {
                newRet.DIC_PHOTOMETRY_RESULTS.Add(key, DIC_PHOTOMETRY_RESULTS[key].Duplicate());
            }

            // one results per photometric basket
            newRet.POLARIMETRY_RESULTS = POLARIMETRY_RESULTS.Duplicate();

            return newRet;
        }

        /// <summary>
        /// On reset, clear all status and set processes to NOT_STARTED
        /// </summary>
        public override void Reset()
        {
            // The base clears the masters, hot pixels and status. The photometry and the
            // polarimetry result are emptied here.
            base.Reset();

            DIC_PHOTOMETRY_RESULTS.Clear();
            POLARIMETRY_RESULTS = new PolarimetryResult();
        }

        /// <summary>
        /// Returns true if one can or should use the photometric data already acquired for you to compute polarimetry
        /// </summary>
        /// <param name="p_lstBasket">List of baskets to process</param>
        /// <returns></returns>
        public bool RequestPhotometry(List<RallazoBasket> p_lstBasket)
        {
            // Fewer stored results than baskets already means new photometry is needed. Example:
            // three baskets and two results returns true.
            if (DIC_PHOTOMETRY_RESULTS.Count < p_lstBasket.Count)
            {
                // at least one basket has been lost !
                return true;
            }

            foreach (var bsk in p_lstBasket)
            {
                if (!DIC_PHOTOMETRY_RESULTS.ContainsKey(bsk.Header.Id))
                {
                    return true;
                }

                var lstRes = DIC_PHOTOMETRY_RESULTS[bsk.Header.Id].IMAGES_SPOTS_RESULTS;
                // A basket with 5 images but only 4 spot results returns true.
                if (lstRes.Count < bsk.Count)
                {
                    return true;
                }

                // check that all values are valid (not zero is OK)
                for (int i = 0; i < bsk.Count; ++i)
                {
                    // Only the first bsk.Count entries are checked. A zero in either spot marks
                    // that image as not yet measured.
                    if (lstRes[i].SpotA_ADU == 0)
                    {
                        return true;
                    }
                    if (lstRes[i].SpotB_ADU == 0)
                    {
                        return true;
                    }
                }
            }

            // Reached only when every basket has a result for each image with both spots nonzero.
            return false;
        }

        /// <summary>
        /// Saves to Xml
        /// </summary>
        /// <param name="p_xmlRootNode"></param>
        /// <returns></returns>
        public override bool XmlWrite(XmlNode p_xmlRootNode)
        {
            // The base result is kept in bRet while the polarimetry section is still written. An
            // exception below returns false whatever the base gave.
            bool bRet = base.XmlWrite(p_xmlRootNode);
            try
            {
                XmlNode pRootNode = RallazoXmlTools.AddNode(p_xmlRootNode, s_strXmlHeader);

                if (pRootNode == null)
                {
                    return false;
                }
                RallazoXmlTools.SetAttribute(pRootNode, "Version", "1.0", true);

                // extra informations
                XmlNode pUserNode = RallazoXmlTools.AddNode(pRootNode, "PhotometryResults");
                foreach (BasketId key in DIC_PHOTOMETRY_RESULTS.Keys)
                {
                    XmlNode pPhotNode = RallazoXmlTools.AddNode(pUserNode, "Basket");
                    // Each Basket node holds the basket id and then its results, and XmlRead
                    // parses both back from that same child node.
                    key.WriteXml(pPhotNode);
                    DIC_PHOTOMETRY_RESULTS[key].XmlWrite(pPhotNode);
                }

                // polarimetry results
                POLARIMETRY_RESULTS.XmlWrite(pRootNode);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, ex.Message), LogLevel.Basic, false);
                return false;
            }

            return bRet;
        }

        
        /// <summary>
        /// Loads from Xml
        /// </summary>
        /// <param name="p_xmlNodeRoot"></param>
        /// <returns></returns>
        public override bool XmlRead(XmlNode p_xmlNodeRoot)
        {
            // The base return value is ignored here. The base also calls Reset, which clears the
            // photometry before it is read back.
            base.XmlRead(p_xmlNodeRoot);
            try
            {
                XmlNode pRootNode = RallazoXmlTools.FindNode(p_xmlNodeRoot, s_strXmlHeader, false);
                if (pRootNode == null)
                {
                    return false;
                }
                double dVal;
                RallazoXmlTools.ReadAttribute(pRootNode, "Version", out dVal);

                // extra informations
                XmlNode pUserNode = RallazoXmlTools.FindNode(pRootNode, "PhotometryResults", false);
                DIC_PHOTOMETRY_RESULTS = new Dictionary<BasketId, PolarimetryBasketResults>();
                foreach (XmlNode child in pUserNode.ChildNodes)
                {
                    BasketId photId = new BasketId();
                    if (photId.ReadXml(child))
                    {
                        PolarimetryBasketResults photRes = new PolarimetryBasketResults();
                        // A basket is kept only when both its id and its results parse from the
                        // child node.
                        if(photRes.XmlRead(child))
                        {
                            DIC_PHOTOMETRY_RESULTS.Add(photId, photRes);
                            DIC_PHOTOMETRY_RESULTS[photId].XmlRead(child);
                        }
                    }
                }

                // read the basket's results
                POLARIMETRY_RESULTS.XmlRead(pRootNode);                
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error, ex.Message), LogLevel.Basic, false);
                return false;
            }

            return true;
        }
    }
}
