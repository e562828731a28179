/*
 * Keeps per-basket photometry results and the final polarimetry result for a polarimetry process,
 * with a status tree whose baskets depend on the process subtype. The process id is set in the
 * constructor and passed on by CreateInstance, so Duplicate and Reset keep the same subtype.
 * RequestPhotometry tells whether stored spot results cover the given baskets,
 * NormalizedPhotometryResults derives scaled copies of them, and the XML methods add both result
 * kinds under the ProcessResults node.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Status;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Resources.Localization;
using MilaVio.Observation.Process.Step.Polarimetry;
namespace MilaVio.Observation.Process.Results
{
	public class ProcessResults_Polarimetry : ProcessResults
	{

        public override Results.ProcessResults CreateInstance()
        {
            // Passing m_processId keeps the subtype in copies made by the base Duplicate.
            return new ProcessResults_Polarimetry(m_processId);
        }

        /// <summary>
        /// Returns a copy of the photometry results where every spot intensity is
        /// normalized by the mean spot A + spot B intensity over all images of all baskets.
        /// </summary>
        /// <returns></returns>
        public Dictionary<BasketId, PolarimetryBasketResults> NormalizedPhotometryResults()
        {
            var res = new Dictionary<BasketId, PolarimetryBasketResults>(this.DIC_PHOTOMETRY_RESULTS.Count);
 
            // Example: two images with A=100, B=300 and A=200, B=200 give (400+400)/2 = 400, and
            // each spot is normalized by 400. With no spot results this is 0/0, which is NaN, but
            // then no Normalize call is made.
            double denormal = 0;
            int count = 0;
            foreach (var pbr in this.DIC_PHOTOMETRY_RESULTS.Values)
            {
                foreach (var sr in pbr.IMAGES_SPOTS_RESULTS)
                {
                   denormal += sr.SpotA_ADU + sr.SpotB_ADU;
                   count++;
                }
            }

            denormal /= count;

            foreach (var pbr in this.DIC_PHOTOMETRY_RESULTS.Keys)
            {
                // Works on a Duplicate so the stored results are left as they are; the stack
                // result is then recomputed from the normalized spots.
                var photo = this.DIC_PHOTOMETRY_RESULTS[pbr].Duplicate();
                foreach (var sr in photo.IMAGES_SPOTS_RESULTS)
                {
                    sr.Normalize(denormal);
                }
                photo.ComputeStackResult();

                res.Add(pbr, photo);
            }

            return res;

        }


		public Dictionary<BasketId, PolarimetryBasketResults> DIC_PHOTOMETRY_RESULTS = new Dictionary<BasketId, PolarimetryBasketResults>();
		public PolarimetryResult POLARIMETRY_RESULTS = new PolarimetryResult();

		/// <summary>
		/// Field initializers run before the base constructor, so its InitStatusManager call
		/// already sees this default subtype 1.
		/// </summary>
		private RallazoProcessId m_processId = new RallazoProcessId(ERallazoProcessType.Polarimetry , 1);

        public ProcessResults_Polarimetry(RallazoProcessId pid)
		{

            m_processId = pid;
            // Builds the status a second time, now with the given id; the base constructor's run
            // used the default id and HasCmos false.
            InitStatusManager(HasCmos);


		}

        public override void InitStatusManager(bool add_cmos)
        {

            base.InitStatusManager(add_cmos);

            var stp_photo_calc = new ProcessStatusNode(EProcessStatusType.Step, ERallazoProcessStep.master);

            stp_photo_calc.AddChild(BasketId.Object1, ProcessStatusNode.CreateImageNode(1));
            stp_photo_calc.AddChild(BasketId.Object2, ProcessStatusNode.CreateImageNode(1));
            // Subtype 2 tracks four object baskets; any other subtype tracks Object1 and Object2
            // only.
            if (m_processId.Subtype == 2)
            {
                stp_photo_calc.AddChild(BasketId.Object3, ProcessStatusNode.CreateImageNode(1));
                stp_photo_calc.AddChild(BasketId.Object4, ProcessStatusNode.CreateImageNode(1));
            }

            // Each step gets its own relabelled clone of the template; CMOS is added only when
            // HasCmos, which the base call has just set from add_cmos.
            STATUS_MGR.Set(ERallazoProcessStep.preprocess, stp_photo_calc.Clone(ERallazoProcessStep.preprocess));
            if (HasCmos)
            {STATUS_MGR.Set(ERallazoProcessStep.CMOS, stp_photo_calc.Clone(ERallazoProcessStep.CMOS));}
            STATUS_MGR.Set(ERallazoProcessStep.photometry, stp_photo_calc.Clone(ERallazoProcessStep.photometry));
            STATUS_MGR.Set(ERallazoProcessStep.polarimetry, new ProcessStatusLeaf(EProcessStatusType.Step, ERallazoProcessStep.polarimetry));

        }

        public override ProcessResults Duplicate()
		{
			
			var res = (Results.ProcessResults_Polarimetry)base.Duplicate();

			// A new dictionary of per-basket Duplicate results, so the copy and the original do
			// not share the dictionary.
			res.DIC_PHOTOMETRY_RESULTS = new Dictionary<BasketId, PolarimetryBasketResults>();

			foreach (var pb in DIC_PHOTOMETRY_RESULTS.Keys)
			{
				res.DIC_PHOTOMETRY_RESULTS.Add(pb,
					this.DIC_PHOTOMETRY_RESULTS[pb].Duplicate());
			}

			res.POLARIMETRY_RESULTS = this.POLARIMETRY_RESULTS.Duplicate();

			return res;

		}

		public override void Reset()
		{
			// base.Reset rebuilds the status through this override, keeping m_processId and with
			// it the subtype.
			base.Reset();
			DIC_PHOTOMETRY_RESULTS.Clear();
			POLARIMETRY_RESULTS = new PolarimetryResult();
		}


		public bool RequestPhotometry(List<RallazoBasket> p_lstBasket)
		{
			// True means photometry still has to run. Example: three baskets and two stored
			// results stop here with true; otherwise each basket needs an entry with at least as
			// many spot results as it has images, and each of its first basket.Count spots needs
			// nonzero A and B ADU.
			if (DIC_PHOTOMETRY_RESULTS.Count < p_lstBasket.Count) {
				return true;
			}

			foreach (RallazoBasket basket in p_lstBasket) {
				if (!DIC_PHOTOMETRY_RESULTS.ContainsKey(basket.Header.Id))
					return true;

				var spots_intensity = DIC_PHOTOMETRY_RESULTS[basket.Header.Id].IMAGES_SPOTS_RESULTS;

				if (spots_intensity.Count < basket.Count) {
					return true;
				}

				for (int i = 0; i < basket.Count; i++) {
					if (spots_intensity [i].SpotA_ADU == 0) {
						return true;
					}

					if (spots_intensity [i].SpotB_ADU == 0) {
						return true;
					}
				}
			}

			return false;
		}

		#region writeandread

		public override bool XmlWrite(XmlNode p_xmlRootNode)
		{

			// The base result is held in b and is the return value unless a step below throws.
			bool b = base.XmlWrite(p_xmlRootNode);

			try {
				// Uses the ProcessResults node the base class found or created, and keeps its
				// Version; reading finds the first with that name.
				XmlNode processResultsNode = RallazoXmlTools.FindNode(p_xmlRootNode, ProcessResults.ProcessResultsHeader, false) ?? RallazoXmlTools.AddNode(p_xmlRootNode, ProcessResults.ProcessResultsHeader);
				if (processResultsNode == null)
					return false;

				// One Basket child per dictionary entry, holding the basket id followed by its
				// results; XmlRead reads both back from that same node.
				XmlNode photometryResults = RallazoXmlTools.AddNode(processResultsNode, "PhotometryResults");

				foreach (var pb in DIC_PHOTOMETRY_RESULTS.Keys) {
					XmlNode basketNode = RallazoXmlTools.AddNode(photometryResults, "Basket");

					pb.WriteXml(basketNode);
					DIC_PHOTOMETRY_RESULTS [pb].XmlWrite(basketNode);
				}


				// Polarimetry results go directly under the ProcessResults node, beside
				// PhotometryResults.
				POLARIMETRY_RESULTS.XmlWrite(processResultsNode);


			} catch (Exception ex) {
				RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessResults_Polarimetry", ex.Message), LogLevel.Basic, false);
				return false;
			}
 
			return b;
		}

		public override bool XmlRead(XmlNode p_xmlNodeRoot)
		{


			base.XmlRead(p_xmlNodeRoot);

			try {
				double version;
				XmlNode processResultsNode = RallazoXmlTools.FindNode(p_xmlNodeRoot, ProcessResults.ProcessResultsHeader, false);

				if (processResultsNode == null)
					return false;

				RallazoXmlTools.ReadAttribute(processResultsNode, "Version", out version);

				XmlNode photometryResults = RallazoXmlTools.FindNode(processResultsNode, "PhotometryResults", false);
				// Earlier entries are dropped for what the file holds. A missing PhotometryResults
				// node makes ChildNodes throw, which the catch logs and turns into false; a
				// repeated basket id makes Add throw the same way.
				DIC_PHOTOMETRY_RESULTS = new Dictionary<BasketId, PolarimetryBasketResults>();
				foreach (XmlNode node in photometryResults.ChildNodes) {
					var bid = new BasketId();
					// Children whose basket id or results fail to read are skipped.
					if (bid.ReadXml(node)) {
						var basketResult = new PolarimetryBasketResults();
						if (basketResult.XmlRead(node)) {
							DIC_PHOTOMETRY_RESULTS.Add(bid, basketResult);
							DIC_PHOTOMETRY_RESULTS [bid].XmlRead(node);
						}
					}
				}
					
				POLARIMETRY_RESULTS.XmlRead(processResultsNode);

            } catch (Exception ex) {
				RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error, ex.Message), LogLevel.Basic, false);
				return false;
			}

			return true;
		}

		#endregion
	}
}
