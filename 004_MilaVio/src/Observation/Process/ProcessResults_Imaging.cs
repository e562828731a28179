#region Using
using System;
using System.Collections.Generic;
using System.Xml;

using MilaVio.Div;
using MilaVio.Img;
using MilaVio.Common.Queries;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Plugins.Offset;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
#endregion

namespace MilaVio.Observation.Process
{
    /// <summary>
    /// This object is the container for every result from processes that are used by the imaging.
    /// 
    /// It inherits from ProcessResults some members contributing to the processing results at every stages of the processes.
    /// It must manage :
    /// - images from acquisition
    ///	- master images
    ///	- intermediate results, extracted images
    /// - progress status
    /// - ...
    /// </summary>
    public class ProcessResults_Imaging : ProcessResults
    {
        #region public members

        /// <summary>
        /// Child element of the ProcessResults node that holds the imaging-only data.
        /// </summary>
        public static readonly string s_xmlHeader_procDataImg = "ProcessResults_Imaging";

        /// <summary>
        /// Stacks by basket
        /// </summary>
        public Dictionary<BasketId, ProcessResults_Stack> Stack = new Dictionary<BasketId, ProcessResults_Stack>();

        /// <summary>
        /// Image and count of one stacked basket. Duplicate copies the Img reference, so the copy
        /// and the original share the same image object.
        /// </summary>
        public class ProcessResults_Stack
        {
            public ProcessResults_Stack Duplicate()
            {
                return new ProcessResults_Stack() { Img = Img, Count = Count };
            }

            public RallazoImageProcess Img = new RallazoImageProcess();
            public int Count=0;
        }

        /// <summary>
        /// Image offsets for registration, computed at first image for MONO/LUM, or per channel for RGB
        /// </summary>
        public RallazoAreaInt RegistrationOffset = new RallazoAreaInt();
        #endregion

        /// <summary>
        /// Constructor that presets process step status for the luminance basket
        /// </summary>
        public ProcessResults_Imaging()
            : base()
        {
            // Object1 is the luminance stack; ProcessResults_ImagingColor adds Object2 to Object4.
            Stack.Add(BasketId.Object1, new ProcessResults_Stack());

            // all LUMINANCE processes
            ProcessStatus_Step prepStep = new ProcessStatus_Step();
            prepStep.Add(BasketId.Object1, new ProcessStatus_Basket());

            // The first step takes prepStep itself and the later ones get duplicates, so no two
            // steps share basket status objects.
            STATUS_MGR.Add(ERallazoProcessStep.preprocess, prepStep);
            STATUS_MGR.Add(ERallazoProcessStep.registration, prepStep.Duplicate());
            STATUS_MGR.Add(ERallazoProcessStep.stacked, prepStep.Duplicate());
        }

        /// <summary>
        /// CreateInstance
        /// </summary>
        /// <returns></returns>
        public override ProcessResults CreateInstance()
        {
            return new ProcessResults_Imaging();
        }

        /// <summary>
        /// Duplicate
        /// </summary>
        /// <returns>An independant copy of the current object</returns>
        public override ProcessResults Duplicate()
        {
            // The cast holds because CreateInstance is overridden to return this type or a
            // subclass.
            var newObj = (ProcessResults_Imaging)base.Duplicate();

            newObj.RegistrationOffset = RegistrationOffset.Duplicate();
            foreach (var kv in Stack)
            {
                newObj.Stack[kv.Key] = kv.Value.Duplicate();
            }

            return newObj;
        }

        /// <summary>
        /// On reset, clear all status and set processes to NOT_STARTED
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            RegistrationOffset = new RallazoAreaInt();
            // Each basket keeps its entry, with an empty stack, so no count outlives the reset.
            foreach (var bid in new List<BasketId>(Stack.Keys))
            {
                Stack[bid] = new ProcessResults_Stack();
            }
        }

        /// <summary>
        /// Saves to Xml
        /// </summary>
        /// <param name="p_xmlRootNode"></param>
        /// <returns></returns>
        public override bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool bRet = true;

            // First manage all basic inheritance
            if (!base.XmlWrite(p_xmlRootNode))
            {
                return false;
            }
            try
            {
                // The base write has already run, so this looks up the same ProcessResults node
                // and nests the imaging node inside it.
                XmlNode pRootNode = RallazoXmlTools.FindNode(p_xmlRootNode, ProcessResults.s_strXmlHeader, true);

                if (pRootNode == null)
                {
                    return false;
                }

                // extra informations
                XmlNode pUserNode = RallazoXmlTools.FindNode(pRootNode, s_xmlHeader_procDataImg, true);

                if (pUserNode == null)
                {
                    return false;
                }

                RallazoXmlTools.SetAttribute(pUserNode, "Version", "1.0", true);

                XmlNode pOffsetNode = RallazoXmlTools.AddNode(pUserNode, "RegistrationOffset");
                if (!RegistrationOffset.XmlWrite(ref pOffsetNode, "RegistrationOffset"))
                {
                    bRet = false;
                }

                // Counts are written as attributes of one Stack element, each named by a basket's
                // id string. For example, a count of 12 for Object1 becomes an attribute named by
                // Object1's id string with value "12".
                XmlNode pStackNode = RallazoXmlTools.AddElemWithAttribute(pUserNode, "Stack", "Version", "1.0");
                foreach (var stackBid in Stack.Keys)
                {
                    RallazoXmlTools.SetAttribute(pStackNode, stackBid.ToIdString(),
                        Stack[stackBid].Count.ToString(), true);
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
        public override bool XmlRead(XmlNode p_xmlNodeRoot)
        {
            // The base read runs first and resets this object through the virtual Reset when it
            // finds its root node.
            base.XmlRead(p_xmlNodeRoot);

            try
            {

                XmlNode pRootNode = RallazoXmlTools.FindNode(p_xmlNodeRoot, ProcessResults.s_strXmlHeader, false);

                if (pRootNode == null)
                {
                    return false;
                }

                // extra informations
                XmlNode pUserNode = RallazoXmlTools.FindNode(pRootNode, s_xmlHeader_procDataImg, false);

                if (pUserNode == null)
                {
                    return false;
                }

                double dVal;
                RallazoXmlTools.ReadAttribute(pUserNode, "Version", out dVal);

                XmlNode pOffsetNode = RallazoXmlTools.FindNode(pUserNode, "RegistrationOffset",false);
                if (pOffsetNode != null)
                {
                    RegistrationOffset.XmlRead(pOffsetNode, "RegistrationOffset");
                }

                XmlNode pStackNode = RallazoXmlTools.FindNode(pUserNode, "Stack",false);
                if (pStackNode != null)
                {
                    double dStckVal;
                    RallazoXmlTools.ReadAttribute(pStackNode, "Version", out dStckVal);
                    // Every attribute is visited, Version included; names that give no basket id
                    // are skipped.
                    foreach (XmlNode node in pStackNode.Attributes)
                    {
                        var bid = BasketId.FromIdString(node.Name);
                        if (bid != null)
                        {
                            // Baskets found in the file but not preset here are added, so their
                            // counts are kept.
                            if (!Stack.ContainsKey(bid))
                            {
                                Stack.Add(bid, new ProcessResults_Stack());
                            }
                            // Writing through out works because ProcessResults_Stack is a class;
                            // an unparsable value sets Count to 0.
                            int.TryParse(node.Value, out Stack[bid].Count);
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
