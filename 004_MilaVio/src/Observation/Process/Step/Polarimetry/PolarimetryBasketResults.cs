/*
 * Stores the spot A and spot B intensities measured on each image of a basket, together with a
 * basket-level summary of their means and standard deviations. It can deep-copy itself, rebuild
 * the summary from the per-image list, and save or load both parts as XML. ComputeStackResult must
 * run again after IMAGES_SPOTS_RESULTS changes, or BASKET_RESULTS no longer matches the list.
 * XmlWrite places the summary and an "ImagesSpots" child under a "Photometry" node. XmlRead reads
 * that layout back and takes the summary from the XML rather than recomputing it.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Xml;

namespace MilaVio.Observation.Process.Step.Polarimetry
{
	public class PolarimetryBasketResults 
	{
		/// <summary>
		/// Returns a deep copy of this instance, whose elements can be changed without damaging the current instance
		/// </summary>
		/// <returns>the deep copy</returns>
		public PolarimetryBasketResults Duplicate()
		{
			PolarimetryBasketResults result = new PolarimetryBasketResults();

			// Each element is duplicated, so editing an item of the copy leaves this instance's
			// items as they are.
			foreach (SpotsIntensity stackResult in IMAGES_SPOTS_RESULTS)
				result.IMAGES_SPOTS_RESULTS.Add(stackResult.Duplicate());

			result.BASKET_RESULTS = this.BASKET_RESULTS.Duplicate();
			
			return result;
		}


		public void ComputeStackResult()
		{
			// The loops below add into the mean and deviation fields with +=, so they depend on
			// Reset clearing them first.
			this.BASKET_RESULTS.Reset();

			int count = 0;
			foreach (SpotsIntensity stackResult in IMAGES_SPOTS_RESULTS)
			{
				this.BASKET_RESULTS.MEAN1 += stackResult.SpotA_ADU;
				this.BASKET_RESULTS.MEAN2 += stackResult.SpotB_ADU;
				count++;
			}

			// With an empty list the means keep the values Reset gave them, and the division by
			// zero is skipped.
			if (count != 0)
			{
				this.BASKET_RESULTS.MEAN1 /= count;
				this.BASKET_RESULTS.MEAN2 /= count;
			}

			count = 0;
			// The second pass needs the finished means, so it cannot share the first loop. The sum
			// is divided by n, not n-1. Example: spot A values 10 and 14 give mean 12, squared
			// deviations 4 + 4 = 8, 8 / 2 = 4, deviation 2.
			foreach (SpotsIntensity stackResult in IMAGES_SPOTS_RESULTS)
			{
				this.BASKET_RESULTS.STANDARD_DEVIATION1 += Math.Pow(stackResult.SpotA_ADU - this.BASKET_RESULTS.MEAN1, 2);
				this.BASKET_RESULTS.STANDARD_DEVIATION2 += Math.Pow(stackResult.SpotB_ADU - this.BASKET_RESULTS.MEAN2, 2);
				count++;
			}
			if (count != 0)
			{
				this.BASKET_RESULTS.STANDARD_DEVIATION1 /= count;
				this.BASKET_RESULTS.STANDARD_DEVIATION2 /= count;
			}
			// The square root is taken even when the list is empty.
			this.BASKET_RESULTS.STANDARD_DEVIATION1 = Math.Sqrt(this.BASKET_RESULTS.STANDARD_DEVIATION1);
			this.BASKET_RESULTS.STANDARD_DEVIATION2 = Math.Sqrt(this.BASKET_RESULTS.STANDARD_DEVIATION2);
		}

		public List<SpotsIntensity> IMAGES_SPOTS_RESULTS = new List<SpotsIntensity>();
		public PhotomBasketResults BASKET_RESULTS = new PhotomBasketResults();

		public void ClearResults()
		{
			// The list is replaced rather than cleared, so references taken earlier keep their
			// items.
			IMAGES_SPOTS_RESULTS = new List<SpotsIntensity>();
			BASKET_RESULTS.Reset();
		}

		/// <summary>
		/// XML Output
		/// </summary>
		public bool XmlWrite(XmlNode p_xmlRootNode)
		{
			// Only the summary write decides the result; the return values of the per-image writes
			// are not checked.
			bool success = false;
			try
			{
				XmlNode xmlNodePhotometry = RallazoXmlTools.AddNode(p_xmlRootNode, "Photometry");
				if (xmlNodePhotometry == null)
					return false;

				RallazoXmlTools.SetAttribute(xmlNodePhotometry, "Version", "1.0", true);

				if (BASKET_RESULTS.XmlWrite(xmlNodePhotometry))
					success = true;

				XmlNode xmlImagesSpot = RallazoXmlTools.AddNode(xmlNodePhotometry, "ImagesSpots");
				foreach (var res in IMAGES_SPOTS_RESULTS)
					res.XmlWrite(xmlImagesSpot);
				
			}
			catch (Exception exc)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "PolBasketRes", exc.Message), LogLevel.Basic, false);
				return false;
			}

			return success;
		}

		/// <summary>
		/// XML Input
		/// </summary>
		public bool XmlRead(XmlNode p_xmlNodeRoot)
		{
			double outVersion;
			// The version attribute is read but not compared, and the summary read does not change
			// success. Only a missing "Photometry" node or an exception returns false.
			bool success = true;
			try
			{
				XmlNode xmlNodePhotometry = RallazoXmlTools.FindNode(p_xmlNodeRoot, "Photometry");
				if (xmlNodePhotometry == null)
					return false;

				RallazoXmlTools.ReadAttribute(xmlNodePhotometry, "Version", out outVersion);

				BASKET_RESULTS.XmlRead(xmlNodePhotometry);

				// The list is cleared before loading, so old entries do not mix with the loaded
				// ones.
				IMAGES_SPOTS_RESULTS.Clear();

				XmlNode xmlImagesSpot = RallazoXmlTools.FindNode(xmlNodePhotometry, "ImagesSpots");
				if (xmlImagesSpot != null)
				{
					foreach (XmlNode xmlNodeImage in xmlImagesSpot)
					{
						SpotsIntensity photometryResults = new SpotsIntensity();
						// Child nodes that fail to parse are skipped, and the rest still load.
						if (photometryResults.XmlRead(xmlNodeImage))
							IMAGES_SPOTS_RESULTS.Add(photometryResults);
					}
				}
			}
			catch (Exception exc)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcess_XmlRead_error + " (PolBasketRes)", exc.Message), LogLevel.Basic, false);
				return false;
			}

			return success;
		}
	}
}
