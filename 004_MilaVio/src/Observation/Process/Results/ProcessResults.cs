/*
 * Holds the state of one processing run: the master offset, dark and flat images, per-basket image
 * arrays, hot pixel indexes and a status tree that tracks steps and baskets. The offset and dark
 * properties read and write through DarkManager, so replacing or resetting it changes them too.
 * InitStatusManager rebuilds the status tree from scratch and is run by the constructor and by
 * Reset. Subclasses override it, CreateInstance, Duplicate and the XML methods to add their own
 * steps and data. SaveDefault and LoadDefault round-trip the object through an XML file by way of
 * XmlWrite and XmlRead.
 */
using MilaVio.Img;
using System;
using System.Collections.Generic;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Status;
using MilaVio.Observation.Basket;
using MilaVio.Resources.Localization;
using MilaVio.Observation.Process.Step.Master;
namespace MilaVio.Observation.Process.Results
{
	public class ProcessResults
	{
		/// <summary>
		/// Stored by InitStatusManager and read back from version 6 XML; subclass overrides use it
		/// to decide whether a CMOS step is added.
		/// </summary>
		public bool HasCmos;

		/// <summary>
		/// Master image OFFSET
		/// </summary>
		public RallazoImageAcq Master_Offset {
			get { return DarkManager.OFFSET; }
			set { DarkManager.OFFSET = value; }
		}

		/// <summary>
		/// Master image DARK
		/// </summary>
		public RallazoImageAcq Master_Dark {
			get { return DarkManager.DARK; }
			set { DarkManager.DARK = value; }
		}


		/// <summary>
		/// Master image FLAT 
		/// </summary>
		public RallazoImageProcess Master_Flat = new RallazoImageProcess();

		public RallazoImageProcess Master_FlatNormalized = new RallazoImageProcess();


		/// <summary>
		/// Dark and Flat master images from raw dark and flat images, hotpixel list
		/// </summary>
		public RallazoDarkMgr DarkManager = new RallazoDarkMgr();

		/// <summary>
		/// Client selected images
		/// Key is basketname, value is a list of images
		/// </summary>
		public Dictionary<BasketId, RallazoImageProcess[]> Images = new Dictionary<BasketId, RallazoImageProcess[]>(1);
	
		/// <summary>
		/// Key and value are the same zero-based pixel index, so the dictionary works as a set, and
		/// Add throws on a repeated index.
		/// </summary>
		public Dictionary<int, int> HotPixelsIndexes = new Dictionary<int, int>();

		public ProcessStatusMgr STATUS_MGR =  new ProcessStatusMgr();
		

		public RallazoLogger TRACER = new RallazoLogger();


		public virtual string DefaultFileName {
			get { return RallazoConfig.UserApplicationDataFolder + @"DefaultsProcessResults.xml"; }
		}

		public static readonly string ProcessResultsHeader = "ProcessResults";

		public ProcessResults()
		{
			// HasCmos is still false here, so the first tree never has a CMOS step; in a subclass
			// this runs its override before its own constructor body.
			InitStatusManager(HasCmos);
		}

		public virtual void InitStatusManager(bool add_cmos_step)
		{
			HasCmos = add_cmos_step;

			// A new manager discards every status recorded so far.
			STATUS_MGR = new ProcessStatusMgr();

			var offset1_leaf = new ProcessStatusLeaf(EProcessStatusType.Basket , BasketId.Offset1);
			var dark1_leaf = new ProcessStatusLeaf(EProcessStatusType.Basket , BasketId.Dark1);
			var flat1_leaf = new ProcessStatusLeaf(EProcessStatusType.Basket , BasketId.Flat1);

			var stp_master = new ProcessStatusNode(EProcessStatusType.Step, ERallazoProcessStep.master);
			stp_master.AddChild(BasketId.Offset1, offset1_leaf);
			stp_master.AddChild(BasketId.Dark1, dark1_leaf);
			stp_master.AddChild(BasketId.Flat1, flat1_leaf);

			STATUS_MGR.Set(ERallazoProcessStep.master, stp_master);

		}


		public virtual ProcessResults Duplicate()
		{
			// CreateInstance is virtual, so a subclass copy has the subclass type; Images, master
			// flats and DarkManager are not copied, and the copy keeps those its constructor made,
			// while TRACER below is shared by reference.
			var a = CreateInstance();
			a.STATUS_MGR = STATUS_MGR.Duplicate();
			a.TRACER = TRACER;
			foreach (int i in HotPixelsIndexes.Values)
			{
				a.HotPixelsIndexes.Add(i, i);
			}

			return a;
		}

		public virtual ProcessResults CreateInstance()
		{
			return new ProcessResults();
		}

		public virtual void Reset()
		{
			Master_Flat = new RallazoImageProcess();
			Master_FlatNormalized = new RallazoImageProcess();
			DarkManager.Reset();
			Images.Clear();
			// Rebuilds the status tree with the current HasCmos, so the CMOS choice survives a
			// reset.
			InitStatusManager(HasCmos);
			HotPixelsIndexes.Clear();
		}


		public virtual void InitStatusImageCount(RallazoBasketArray basket_array)
		{
		}


		#region read and write results 

		public virtual bool XmlWrite(XmlNode p_xmlRootNode)
		{

			bool isGood = true;

			try {

				XmlNode processResultsNode = RallazoXmlTools.FindNode(p_xmlRootNode, ProcessResultsHeader, true);
				if (processResultsNode == null)
					return false;

				// Version 6 is written, so XmlRead takes the status and HasCmos branches but not
				// the version 3 to 4 hot pixel branch; hot pixels are not written here.
				RallazoXmlTools.SetAttribute(processResultsNode, "Version", "6", true);

				if (!STATUS_MGR.XmlWrite(processResultsNode))
					return false;

                RallazoXmlTools.SetAttribute(processResultsNode, "HasCmos", this.HasCmos, true);

			} catch (Exception ex) {
				RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessResults", ex.Message), LogLevel.Basic, false);
				return false;
			}

			return isGood;
		}



		public virtual bool XmlRead(XmlNode p_xmlNodeRoot)
		{

			try {

				XmlNode processResultsNode = RallazoXmlTools.FindNode(p_xmlNodeRoot, ProcessResultsHeader, false);
				if (processResultsNode == null)
					return false;


				double version;
				RallazoXmlTools.ReadAttribute(processResultsNode, "Version", out version);

                // Status is read only from version 2 on; Alpy600 results pass an Alpy600 process
                // type, all others pass null.
                if (version >= 2)
                {
                    //Result class depending param
                    if (this is ProcessResults_Alpy600)
                    {
                        this.STATUS_MGR.XmlRead(processResultsNode, new RallazoProcessType(ERallazoProcessType.Alpy600));
                    }
                    else
                    {
                        this.STATUS_MGR.XmlRead(processResultsNode, null);
                    }
                }

                // Only versions 3 and 4 hold hot pixels, and a missing HotPixels node fails the
                // whole read. The file stores 1-based indexes, so index 5 becomes key 4; a
                // repeated index makes Add throw, which the catch turns into false.
                if (version >= 3 && version < 5)
                {
                    XmlNode hotPixelsNode = RallazoXmlTools.FindNode(processResultsNode, "HotPixels", false);
                    if (hotPixelsNode == null)
                        return false;
             
                    foreach (XmlNode node in hotPixelsNode.ChildNodes)
                    {
                        if (node.Name == "Pixel")
                        {
                            int i;
                            if (RallazoXmlTools.ReadAttribute(node, "index", out i))
                            {
                                HotPixelsIndexes.Add(i - 1, i - 1);
                            }
                        }
                    }

                }

                // From version 6 the HasCmos attribute is required; the status tree is not rebuilt
                // here, so the new value takes effect at the next InitStatusManager or Reset.
                if (version >= 6)
                {
                    bool hasCmos;
                    if (RallazoXmlTools.ReadAttribute(processResultsNode, "HasCmos", out hasCmos))
                    {
                        HasCmos = hasCmos;
                    }
                    else
                    {
                        return false;
                    }
                }

            } catch (Exception ex) {
				RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error, ex.Message), LogLevel.Basic, false);
				return false;
			}

			return true;
		}

		public bool SaveDefault()
		{
			try {
				// The old file is deleted first, so if XmlWrite fails the method returns false and
				// no default file remains.
				if (System.IO.File.Exists(DefaultFileName))
					System.IO.File.Delete(DefaultFileName);

				var doc = RallazoXmlTools.CreateXmlDoc();
				XmlNode rootNode = doc;

				if (this.XmlWrite(rootNode)) {

					doc.Save(this.DefaultFileName);
					return true;
				}
			} catch (Exception ex) {
				RallazoLogger.LogError(string.Format(RallazoStrings.ProcessResults_SaveDefaultError, DefaultFileName, ex.Message), LogLevel.Basic, true);
			}
			return false;
		}

		public bool LoadDefault()
		{
			try {
				// A missing file returns false without logging.
				if (System.IO.File.Exists(DefaultFileName)) {
					XmlDocument doc = RallazoXmlTools.CreateXmlDoc();
					doc.Load(DefaultFileName);

					XmlNode rootNode = RallazoXmlTools.FindNode(doc, ProcessResultsHeader, false);
					return this.XmlRead(rootNode);
				}
			} catch (Exception ex) {
				RallazoLogger.LogError(string.Format(RallazoStrings.ProcessResults_LoadDefaultError, DefaultFileName, ex.Message), LogLevel.Basic, true);
			}

			return false;
		}

		#endregion

	}
}
