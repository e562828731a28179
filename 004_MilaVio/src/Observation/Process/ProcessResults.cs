#region Using
using System;
using System.Collections.Generic;
using System.Xml;

using MilaVio.Common.Log;
using MilaVio.Common.Queries;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Img.FitsLib;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Master;
using MilaVio.Resources.Localization;
#endregion


namespace MilaVio.Observation.Process
{
    /// <summary>
    /// This object is the container for all process results that are used during one run.
    /// It must manage :
    /// - images from acquisition
    ///	- master images
    ///	- intermediate images
    /// - progress status
    /// - ...
    /// </summary>
    public class ProcessResults
    {
        #region public members

        /// <summary>
        /// Element name shared by this class and its subclasses; ProcessResults_Imaging nests its
        /// own node inside it.
        /// </summary>
        public static readonly string s_strXmlHeader = "ProcessResults";

        /// <summary>
        /// Processing master darks
        /// </summary>
        public RallazoDarkMgr DarkManager = new RallazoDarkMgr();

        /// <summary>
        /// Master offset
        /// </summary>
        public RallazoImageAcq Master_Offset { get { return DarkManager.OFFSET; } set { DarkManager.OFFSET = value; } }

        /// <summary>
        /// Master dark
        /// </summary>
        public RallazoImageAcq Master_Dark { get { return DarkManager.DARK; } set { DarkManager.DARK = value; } }

        /// <summary>
        /// Master flat
        /// </summary>
        public RallazoImageProcess Master_Flat = new RallazoImageProcess();

        /// <summary>
        /// True if flat has been normalized
        /// </summary>
        public bool IsFlatNormalized = false;

        /// <summary>
        /// Stored processed master objects, index = camera number
        /// </summary>
        public Dictionary<BasketId, RallazoImageProcess[]> MasterObject = new Dictionary<BasketId, RallazoImageProcess[]>(1);      // all NB (single or multiple NB case)

        /// <summary>
        /// Indexes of known hot pixels
        /// </summary>
        public List<int> HotPixelsIndexes = new List<int>();

        /// <summary>
        /// Status of RALLAZO processes are handled through that structure
        /// </summary>
        public ProcessStatusMgr STATUS_MGR = new ProcessStatusMgr();

        /// <summary>
        /// Log object
        /// </summary>
        public RallazoLogger TRACER = new RallazoLogger();
        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        public ProcessResults()
        {
            // all LUMINANCE processes
            ProcessStatus_Step prepStep = new ProcessStatus_Step();
            prepStep.Add(BasketId.GetId(EnumRallazoImageClass.Offset), new ProcessStatus_Basket());
            prepStep.Add(BasketId.GetId(EnumRallazoImageClass.Dark), new ProcessStatus_Basket());
            prepStep.Add(BasketId.GetId(EnumRallazoImageClass.Flat), new ProcessStatus_Basket());

            STATUS_MGR.Add(ERallazoProcessStep.master, prepStep);
        }

        /// <summary>
        /// Duplicate itself
        /// </summary>
        /// <returns></returns>
        public virtual ProcessResults Duplicate()
        {
            // CreateInstance is virtual, so the copy has the subclass type and its preset steps;
            // subclass Duplicate overrides cast the result.
            ProcessResults newRet = CreateInstance();
            newRet.STATUS_MGR = STATUS_MGR.Duplicate();
            // The logger is shared by reference between the original and the copy.
            newRet.TRACER = TRACER;

            // Hot pixels go into the copy's own list, so clearing one list leaves the other
            // intact.
            foreach (int idx in HotPixelsIndexes)
            {
                newRet.HotPixelsIndexes.Add(idx);
            }

            return newRet;
        }

        /// <summary>
        /// Creates an empty instance that is the same type as instance
        /// </summary>
        /// <returns></returns>
        public virtual ProcessResults CreateInstance()
        {
            return new ProcessResults();
        }
        
        /// <summary>
        /// Resets the master images, hot pixels and all status
        /// </summary>
        public virtual void Reset()
        {
            // Called by XmlRead before loading, and virtual, so subclass fields are reset there
            // too.
            this.Master_Flat            = new RallazoImageProcess();
            this.IsFlatNormalized       = false;

            this.DarkManager.Reset();

            this.MasterObject.Clear();

            this.STATUS_MGR.Reset();

            this.HotPixelsIndexes.Clear();
        }

        /// <summary>
        /// Saves to Xml
        /// </summary>
        /// <param name="p_xmlRootNode"></param>
        /// <returns></returns>
        public virtual bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool bRet = true;
            try
            {
                XmlNode pRootNode = RallazoXmlTools.FindNode(p_xmlRootNode, ProcessResults.s_strXmlHeader, true);

                if (pRootNode == null)
                {
                    return false;
                }

                // Base, always the latest version (process status included in that it)
                RallazoXmlTools.SetAttribute(pRootNode, "Version", "3.0", true);

                // statuses
                if (!STATUS_MGR.XmlWrite(pRootNode))
                {
                    return false;
                }

                // hot pixels managed in that layer as there's no need to
                XmlNode pHotPixelsNode = RallazoXmlTools.FindNode(pRootNode, "HotPixels", true);

                foreach (int hPx in HotPixelsIndexes)
                {
                    // Written one-based and read back with hPx - 1. For example, index 0 is saved
                    // as "1".
                    RallazoXmlTools.AddElemWithAttribute(pHotPixelsNode, "Pixel", "index", (hPx + 1).ToString());
                }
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
        public virtual bool XmlRead(XmlNode p_xmlNodeRoot)
        {
            try
            {
                XmlNode pRootNode = RallazoXmlTools.FindNode(p_xmlNodeRoot, s_strXmlHeader, false);
                if (pRootNode == null)
                {
                    return false;
                }

                // Reset happens only after the root node is found, so a missing node leaves the
                // current data untouched.
                this.Reset();

                double dVal;
                RallazoXmlTools.ReadAttribute(pRootNode, "Version", out dVal);

                // new name for status since 2.0, previously name was ProcessResults
                if (dVal >= 2.0)
                {
                    STATUS_MGR.XmlRead(pRootNode);
                }

                if (dVal >= 3.0)
                {
                    // hot pixels managed in that layer as there's no need to
                    XmlNode pHotPixelsNode = RallazoXmlTools.FindNode(pRootNode, "HotPixels", false);

                    if (pHotPixelsNode == null)
                    {
                        // With version 3.0 or more, a missing HotPixels node fails the read even
                        // though the statuses are already loaded.
                        return false;
                    }
                    foreach (XmlNode xmlPx in pHotPixelsNode.ChildNodes)
                    {
                        int hPx;
                        // Children that are not Pixel elements, or that lack a readable index, are
                        // skipped.
                        if (xmlPx.Name == "Pixel" && RallazoXmlTools.ReadAttribute(xmlPx, "index", out hPx))
                        {
                            HotPixelsIndexes.Add(hPx - 1);
                        }
                    }
                }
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
