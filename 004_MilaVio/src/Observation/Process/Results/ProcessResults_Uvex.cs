/*
 * Holds the process results for a UVEX pipeline built on one object basket and one calibration
 * basket: calibration images kept in the shared Images dictionary, calibration-X pass results and
 * a few processed images. InitStatusManager registers a status tree for each processing step, and
 * InitStatusImageCount later sizes the per-image parts of those trees from the real basket counts,
 * so it relies on the trees having been registered first. Reset, Duplicate and the XML methods
 * each call the base class and then handle the UVEX-specific members, with CalibrationX the only
 * one of them written to XML.
 */
using System;
using System.Xml;
using MilaVio.Algorithms.AutomaticCalibration.Results;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Status;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Results
{
	public class ProcessResults_Uvex : ProcessResults
	{
		/// <summary>
		/// The getter returns null instead of throwing when Images has no Calibration1 entry, and
		/// the setter adds the entry or replaces it.
		/// </summary>
		public RallazoImageProcess[] ImagesCalibration
		{
			get
			{
				if (!this.Images.ContainsKey(BasketId.Calibration1))
				{
					return null;
				}
				return this.Images[BasketId.Calibration1];
			}
			set
			{
				if (this.Images.ContainsKey(BasketId.Calibration1))
				{
					this.Images[BasketId.Calibration1] = value;
					return;
				}
				this.Images.Add(BasketId.Calibration1, value);
			}
		}

		/// <summary>
		/// CalibrationX results
		/// </summary>
		public AutoCalibrationPassResults CalibrationX = new AutoCalibrationPassResults();

        /// <summary>
        /// Reset replaces each of these with a new empty image.
        /// </summary>
        public RallazoImageProcess CalibrationIR = new RallazoImageProcess();
        public RallazoImageProcess SpectrumObject = new RallazoImageProcess();
        public RallazoImageProcess SpectrumCalibration = new RallazoImageProcess();

        public ProcessResults_Uvex()
        {
        }

        public override void InitStatusManager(bool add_cmos_step)
		{
			// The base setup runs first, and HasCmos, read below, decides whether a CMOS step is
			// registered.
			base.InitStatusManager(add_cmos_step);

            // One image leaf acts as the template, and the calibration branch receives a duplicate
            // of it instead of the same instance.
            ProcessStatusNode img_leaf = ProcessStatusNode.CreateImageNode(1);

            //master nodes
            ProcessStatusNode preps_obj = new ProcessStatusNode(EProcessStatusType.Basket, BasketId.Object1, EProcessStatusType.Image, img_leaf);
            ProcessStatusNode preps_calib = new ProcessStatusNode(EProcessStatusType.Basket, BasketId.Calibration1, EProcessStatusType.Image, img_leaf.Duplicate(true));
            ProcessStatusNode preps_master = new ProcessStatusNode(EProcessStatusType.Step, ERallazoProcessStep.master);
            preps_master.AddChild(BasketId.Object1, preps_obj);
            // The clone is taken before the calibration child is added, so preps_master keeps only
            // the object basket while preps holds both baskets.
            ProcessStatusNode preps = preps_master.Clone();
            preps.AddChild(BasketId.Calibration1, preps_calib);

            // Each step receives its own clone tagged with that step, so preprocess, geometry and
            // extraction each track both baskets down to image nodes.
            STATUS_MGR.Set(ERallazoProcessStep.preprocess, preps.Clone(ERallazoProcessStep.preprocess));
            if (HasCmos)
                STATUS_MGR.Set(ERallazoProcessStep.CMOS, preps.Clone(ERallazoProcessStep.CMOS));
            STATUS_MGR.Set(ERallazoProcessStep.geometry, preps.Clone(ERallazoProcessStep.geometry));
            STATUS_MGR.Set(ERallazoProcessStep.extraction, preps.Clone(ERallazoProcessStep.extraction));            


            //stack
            ProcessStatusLeaf stack_obj_leaf = new ProcessStatusLeaf(EProcessStatusType.Basket, BasketId.Object1);
            ProcessStatusNode stack_obj_calib_master = new ProcessStatusNode(EProcessStatusType.Step, ERallazoProcessStep.master);
            stack_obj_calib_master.AddChild(BasketId.Object1, stack_obj_leaf);

            // This clone is taken after Object1 was added, so stack_calib_obj_master ends up with
            // both baskets while stack_obj_calib_master keeps only the object basket.
            ProcessStatusNode stack_calib_obj_master = stack_obj_calib_master.Clone();
            ProcessStatusLeaf stack_calib_obj_leaf = new ProcessStatusLeaf(EProcessStatusType.Basket, BasketId.Calibration1);
            stack_calib_obj_master.AddChild(BasketId.Calibration1, stack_calib_obj_leaf);

            // stack covers both baskets, while calibX, calibIR, Scale, Crop and Final track only
            // the object basket, as a plain basket leaf with no per-image children.
            STATUS_MGR.Set(ERallazoProcessStep.stack, stack_calib_obj_master.Clone(ERallazoProcessStep.stack));

            STATUS_MGR.Set(ERallazoProcessStep.calibX, stack_obj_calib_master.Clone(ERallazoProcessStep.calibX));
            STATUS_MGR.Set(ERallazoProcessStep.calibIR, stack_obj_calib_master.Clone(ERallazoProcessStep.calibIR));

            STATUS_MGR.Set(ERallazoProcessStep.Scale, stack_obj_calib_master.Clone(ERallazoProcessStep.Scale));
            STATUS_MGR.Set(ERallazoProcessStep.Crop, stack_obj_calib_master.Clone(ERallazoProcessStep.Crop));

            STATUS_MGR.Set(ERallazoProcessStep.Final, stack_obj_calib_master.Clone(ERallazoProcessStep.Final));
        }

        /// <summary>
        /// Initializes the number of images in the basket specified steps
        /// </summary>
        /// <param name="basket_array"></param>
        public override void InitStatusImageCount(RallazoBasketArray basket_array)
        {
            base.InitStatusImageCount(basket_array);

            //Basket-controlled steps
            ProcessStatusNode[] steps = new ProcessStatusNode[]{
                STATUS_MGR.Get(ERallazoProcessStep.preprocess), //master node 
                STATUS_MGR.Get(ERallazoProcessStep.CMOS), //master node
                STATUS_MGR.Get(ERallazoProcessStep.geometry), //master node
                STATUS_MGR.Get(ERallazoProcessStep.extraction), //master node
            };

            // Only the four steps whose trees have per-basket image nodes are sized here, and null
            // entries are skipped.
            foreach (ProcessStatusNode step in steps)
            {
                if (step == null)
                    continue;
                // The try wraps each step separately, so an exception in one step is logged and
                // the remaining steps are still sized.
                try
                {
                    foreach (BasketId basketId in step.Children.Keys)
                    {
                        // Baskets missing from basket_array are left unsized; for example a
                        // Calibration1 basket of 12 images passes 12 to its node.
                        if (!basket_array.ContainsKey(basketId))
                            continue;
                        ProcessStatusNode node = step[basketId] as ProcessStatusNode;
                        if (node != null)
                        {
                            node.FillBasketWithImages(basket_array[basketId].Count);
                        }
                    }
                }
                catch (Exception e)
                {
                    RallazoLogger.LogError(e.Message);
                }
            }
        }
        
		/// <summary>
		/// Creates a stack with the relevant class-type
		/// </summary>
		/// <returns></returns>
		public override ProcessResults CreateInstance()
		{
            return new ProcessResults_Uvex();
		}

        public override ProcessResults Duplicate()
        {
            // The base copy is cast to this type, and CalibrationX is then replaced with its own
            // duplicate so the copy does not share the instance.
            ProcessResults_Uvex duplicate = (ProcessResults_Uvex)base.Duplicate();
            duplicate.CalibrationX = this.CalibrationX.Duplicate();
            return duplicate;
        }


        /// <summary>
		/// Resets the stack
		/// </summary>
		public override void Reset()
		{
			base.Reset();
            // The empty array is assigned through the property, so Images holds a Calibration1
            // entry after every Reset.
            ImagesCalibration = new RallazoImageProcess[0];

            CalibrationX = new AutoCalibrationPassResults();
			CalibrationIR = new RallazoImageProcess();
			SpectrumObject = new RallazoImageProcess();
			SpectrumCalibration = new RallazoImageProcess();
		}

		/// <summary>
		/// Writes the stack to Xml
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public override bool XmlWrite(XmlNode node)
		{
			bool res = true;
			// A base write failure is remembered but the UVEX part is still written, while a
			// failure inside the UVEX part returns false at once.
			if (!base.XmlWrite(node)) res = false;
            
            try
            {
                // Get the relevant node for the specific process results
                XmlNode node_results = RallazoXmlTools.FindNode(node, ProcessResultsHeader, true);
                if (node_results == null)
                    return false;

                XmlNode node_results_uvex = RallazoXmlTools.FindNode(node_results, "UVEX", true);
                if (node_results_uvex == null)
                    return false;
                //Set the version
                RallazoXmlTools.SetAttribute(node_results_uvex, "Version", "1.0", true);
                //Write the calibration data
                if (!CalibrationX.XmlWrite(node_results_uvex)) return false;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, e.Message), LogLevel.Basic, false);
                return false;
            }

			return res;
		}

        /// <summary>
        /// Reads the stack results from an XmlNode
        /// </summary>
        /// <param name="p_xmlNodeRoot"></param>
        /// <returns></returns>
        public override bool XmlRead(XmlNode p_xmlNodeRoot)
        {
            bool res = true;
            if (!base.XmlRead(p_xmlNodeRoot)) res = false;

            try
            {
                // Get the relevant node for the specific process results
                XmlNode node_results = RallazoXmlTools.FindNode(p_xmlNodeRoot, ProcessResultsHeader, false);
                // A missing results header marks the read as failed but does not stop the UVEX
                // lookup.
                if (node_results == null) res = false;
                XmlNode node_results_uvex = RallazoXmlTools.FindNode(node_results, "UVEX", false);
                // Without a UVEX node CalibrationX keeps its current values and the result does
                // not change.
                if (node_results_uvex != null)
                {
                    double version_number;
                    RallazoXmlTools.ReadAttribute(node_results_uvex, "Version", out version_number);

                    if (!CalibrationX.XmlRead(node_results_uvex)) res = false;
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, e.Message), LogLevel.Basic, false);
                // Any exception returns false, whatever the base read returned.
                return false;
            }

            return res;
        }
    }
}
