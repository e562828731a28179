/*
 * Keeps an observation's image baskets in a dictionary keyed by BasketId, and answers questions
 * about the set as a whole. Filtered views select baskets by image class: master, pre-process,
 * thermal masters, flat, object, calibration, or neither master nor pre-process. GetDarkMgr and
 * GetFlatMaster turn the thermal and flat baskets into loaded master images. They build the file
 * name from the observation's process and load it through the RallazoImageLibrary singleton. The
 * set can also be deep-copied, report the time span its files cover, and round-trip through XML
 * under a "Baskets" node.
 */
using System;
using System.Collections.Generic;
using MilaVio.Img;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Step.Master;
using MilaVio.Sequence;
using MilaVio.Resources.Localization;
using MilaVio.Common.Log;
using System.Xml;
using MilaVio.Common.Tools;

namespace MilaVio.Observation.Basket
{
    public class RallazoBasketArray : Dictionary<BasketId, RallazoBasket>
    {
        #region Attributes
        /// <summary>
        /// Name of the XML element that holds the baskets; ReadXml also accepts an older "Images"
        /// element when this one is absent.
        /// </summary>
        public static readonly string s_strObBasket = "Baskets";
        #endregion

        #region Constructors
        public RallazoBasketArray() : base()
        {
           
        }

        public RallazoBasketArray(int capacity) : base(capacity)
        {

        }
        #endregion

        #region Public methods
        /// <summary>
        /// An empty array reports Missing rather than Complete, because there is nothing to
        /// aggregate. Otherwise the result starts at Complete and is raised to the worst basket
        /// status found.
        /// </summary>
        public ERallazoStatus Status()
        {
            if (Count == 0)
                return ERallazoStatus.Missing;
            else
            {
                ERallazoStatus status = ERallazoStatus.Complete;
                foreach (RallazoBasket basket in this.Values)
                {
                    // Relies on ERallazoStatus values being ordered so that a larger value is a worse
                    // status.
                    if (basket.Status > status)
                        status = basket.Status;
                }
                return status;
            }
        }

        public List<RallazoBasket> GetBaskets_Master()
        {
            List<RallazoBasket> l_res = new List<RallazoBasket>();
            foreach (BasketId key in this.Keys)
            {
                if (key.RallazoType.IsMaster())
                    l_res.Add(this[key]);
            }
            return l_res;
        }

        public List<RallazoBasket> GetBaskets_PreProcess()
        {
            List<RallazoBasket> l_res = new List<RallazoBasket>();
            foreach (BasketId key in this.Keys)
            {
                if (key.RallazoType.IsPreProcess())
                	l_res.Add(this[key]);
            }
            return l_res;
        }

        /// <summary>
        /// Thermal baskets are master-class baskets other than Flat; GetDarkMgr relies on this list
        /// to find the Dark and Offset masters.
        /// </summary>
        public List<RallazoBasket> GetBaskets_Thermal()
        {
            List<RallazoBasket> l_res = new List<RallazoBasket>();
            foreach (BasketId key in this.Keys)
            {
                if (key.RallazoType.IsMaster() && key.RallazoType.Value != EnumRallazoImageClass.Flat)
                    l_res.Add(this[key]);
            }
            return l_res;
        }

        public List<RallazoBasket> GetBaskets_Flat()
        {
            List<RallazoBasket> l_res = new List<RallazoBasket>();
            foreach (BasketId key in this.Keys)
            {
                if (key.RallazoType.Value == EnumRallazoImageClass.Flat)
                    l_res.Add(this[key]);
            }
            return l_res;
        }

        /// <summary>
        /// Loads the master image of each thermal basket in turn. The method returns false as soon
        /// as any load fails, even for a thermal class that is neither Dark nor Offset. When two
        /// baskets share a class, the later one overwrites the earlier image. The result is true
        /// only when both DARK and OFFSET were set. p_outDarkSource is always a new manager, even
        /// on failure.
        /// </summary>
        public bool GetDarkMgr(RallazoObservation p_obs, out RallazoDarkMgr p_outDarkSource)
        {
            p_outDarkSource = new RallazoDarkMgr();
            foreach (RallazoBasket basket in GetBaskets_Thermal())
            {
                RallazoImageAcq img;
                if (!RallazoImageLibrary.Instance.GetImage(p_obs.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.master), out img))
                    return false;
                switch (basket.Header.Id.RallazoType.Value)
                {
                    case EnumRallazoImageClass.Dark:
                        p_outDarkSource.DARK = img;
                        break;
                    case EnumRallazoImageClass.Offset:
                        p_outDarkSource.OFFSET = img;
                        break;
                }
            }
            return p_outDarkSource.DARK != null && p_outDarkSource.OFFSET != null;
        }

        /// <summary>
        /// Returns true once a Flat basket is found and its master image is loaded by GetImage.
        /// </summary>
        public bool GetFlatMaster(RallazoObservation p_obs, out RallazoImageAcq p_outFlat)
        {
            bool bFlatComputed = false;
            p_outFlat = new RallazoImageAcq();
            RallazoDarkMgr darkManager = new RallazoDarkMgr();
            foreach (RallazoBasket basket in GetBaskets_Flat())
            {
                if (basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Flat)
                {
                    // Only the first flat basket is tried; the loop stops after it whether or not
                    // GetImage succeeded, and p_outFlat then holds whatever GetImage returned.
                    bFlatComputed = RallazoImageLibrary.Instance.GetImage(p_obs.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.master), out p_outFlat);
                    break;
                }
            }
            return bFlatComputed;
        }

        /// <summary>
        /// Returns the first Object basket in key enumeration order, or null if none exists;
        /// Dictionary order is unspecified, so with several Object baskets the choice is not
        /// guaranteed.
        /// </summary>
        public RallazoBasket GetBasket_MainObject()
        {
            foreach (BasketId key in Keys)
            {
                if (key.RallazoType.Value == EnumRallazoImageClass.Object)
                    return this[key];
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetBasket_MainObject, but for the Calibration class; null when absent.
        /// </summary>
        public RallazoBasket GetBasket_CalibObject()
        {
            foreach (BasketId key in Keys)
            {
                if (key.RallazoType.Value == EnumRallazoImageClass.Calibration)
                    return this[key];
            }
            return null;
        }

        public List<RallazoBasket> GetBasket_NotMaster_NotPreProcess()
        {
            List<RallazoBasket> l_res = new List<RallazoBasket>();
            foreach (BasketId key in this.Keys)
            {
                if (!key.RallazoType.IsPreProcess() && !key.RallazoType.IsMaster())
                    l_res.Add(this[key]);
            }
            return l_res;
        }

        /// <summary>
        /// Each basket is copied through its own Duplicate, while the BasketId keys themselves are
        /// reused as-is in the new array.
        /// </summary>
        public RallazoBasketArray Duplicate()
        {
            RallazoBasketArray set = new RallazoBasketArray(Count);
            foreach (BasketId key in Keys)
            {
                RallazoBasket basket = this[key].Duplicate();
                set.Add(key, basket);
            }
            return set;
        }

        /// <summary>
        /// Merges the file time spans of every non-empty basket whose type must match the session
        /// period. For example, spans T1..T3 and T0..T2 with T0 &lt; T1 &lt; T2 &lt; T3 give
        /// T0..T3. If any basket fails, the method returns false with the outputs only partly
        /// merged. It also returns false when no basket contributed, since the MaxValue/MinValue
        /// start values are then left unchanged.
        /// </summary>
        public bool GetFilesPeriod(string folder, out DateTime p_inStart, out DateTime p_inEnd)
        {
            p_inStart = DateTime.MaxValue;
            p_inEnd = DateTime.MinValue;
            foreach (RallazoBasket basket in this.Values)
            {
                if (basket.Header.Id.RallazoType.ShouldMatchSessionPeriod() && basket.Count > 0)
                {
                    DateTime dtA, dtB;
                    if (!basket.GetFilesPeriod(folder, out dtA, out dtB))
                        return false;
                    else
                    {
                        if (p_inStart > dtA)
                            p_inStart = dtA;
                        if (p_inEnd < dtB)
                            p_inEnd = dtB;
                    }
                }
            }
            return (p_inStart != DateTime.MaxValue && p_inEnd != DateTime.MinValue);
        }

        /// <summary>
        /// FindNode is called with true here, whereas ReadXml passes false. A null node still makes
        /// the write fail. Each basket then appends itself under that node. Any exception is logged
        /// and reported as false.
        /// </summary>
        public bool XmlWrite(ref XmlNode p_xmlObservation)
        {
            try
            {
                XmlNode node = RallazoXmlTools.FindNode(p_xmlObservation, RallazoBasketArray.s_strObBasket, true);
                if (node == null)
                    return false;

                // Append version
                RallazoXmlTools.SetAttribute(node, "Version", "1");

                foreach (RallazoBasket basket in this.Values)
                    basket.WriteXml(ref node);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoObservationImageBasketSet_XmlWrite_error, e.Message), LogLevel.Basic);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds to the existing contents without clearing them. Each child node is parsed into a
        /// fresh basket keyed by its Header.Id. A child that fails to parse, or whose Id is already
        /// present, is skipped and makes the result false. Reading still continues through the
        /// remaining children.
        /// </summary>
        public bool ReadXml(XmlNode p_xmlNodeRoot)
        {
            bool bOk = true;
            try
            {
                XmlNode node = RallazoXmlTools.FindNode(p_xmlNodeRoot, RallazoBasketArray.s_strObBasket, false);
                if (node == null)
                    node = RallazoXmlTools.FindNode(p_xmlNodeRoot, "Images", false);
                if (node == null)
                    return false;

                // Baskets already added stay in the array even if a later child fails or an
                // exception aborts the loop.
                foreach (XmlNode child in node.ChildNodes)
                {
                    RallazoBasket basket = new RallazoBasket();
                    if (basket.ReadXml(child))
                    {
                        if (!ContainsKey(basket.Header.Id))
                            Add(basket.Header.Id, basket);
                        else
                            bOk = false;
                    }
                    else
                        bOk = false;
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoObservationImageBasketSet_XmlRead_error, e.Message), LogLevel.Basic);
                return false;
            }
            return bOk;
        }

        /// <summary>
        /// Matches the first key whose RallazoType equals the class value. On a miss, the out
        /// basket is a new empty one rather than null, so callers must check the return value.
        /// </summary>
        public bool GetImageBasket(ERallazoImageClass p_inImgType, out RallazoBasket p_outBasket)
        {
            foreach (BasketId key in Keys)
            {
                if (key.RallazoType == p_inImgType.Value)
                {
                    p_outBasket = this[key];
                    return true;
                }
            }
            p_outBasket = new RallazoBasket();
            return false;
        }

        public bool GetImageBasket(BasketId p_basketId, out RallazoBasket p_outBasket)
        {
            // As with the class lookup, a missing id yields false plus a new empty basket, not
            // null.
            if (ContainsKey(p_basketId))
            {
                p_outBasket = this[p_basketId];
                return true;
            }
            else
            {
                p_outBasket = new RallazoBasket();
                return false;
            }
        }
        #endregion
    }
}
