/*
 * Extends the master-building step parameters for UVEX with one extra value, a flat noise
 * threshold in pixels along X. Everything else is delegated to ProcessStepParams_Master, which
 * covers copying, comparison, display, duplication and XML. The UVEX node is written first with
 * its own attributes. The base class then writes its content inside that node, and reading mirrors
 * this by handing the same node to the base reader.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using MilaVio.Common;

using MilaVio.Common.Tools;
using MilaVio.Observation.Process.Common;

using MilaVio.Common.Log;
namespace MilaVio.Observation.Process.Params
{
	/// <summary>
	/// Paramètres de l'étape de création du super master (UVEX).
	/// </summary>
	public class ProcessStepParams_MasterUvex : ProcessStepParams_Master
	{
		public static readonly string XmlNodeId = "MasterUvex";
		public static bool IsNodeName(string nodeName)
		{
			if (nodeName == XmlNodeId) return true;
			return false;
		}

		#region Propriétés des paramètres

		/// <summary>
		/// Seuil de détection des blooming des images flats en X
		/// </summary>
		public int FlatNoiseXThreshold_pixel { get; set; }
		#endregion
		#region Constructeurs
		public override ProcessStepParams CreateInstance()
		{
			return new ProcessStepParams_MasterUvex();
		}
		public ProcessStepParams_MasterUvex() : base()
		{
		}

		/// <summary>
		/// The hot pixel sigma threshold goes to the base class. ProcessParams_Uvex uses this
		/// constructor to migrate an old master entry with a flat noise threshold of 1000.
		/// </summary>
		public ProcessStepParams_MasterUvex(int hot_pixel_nb_sigma, int flat_noise_threshold)
			: base(hot_pixel_nb_sigma)
		{
			FlatNoiseXThreshold_pixel = flat_noise_threshold;
		}


		/// <summary>
		/// Copie les données vers this (copie profonde)
		/// </summary>
		/// <param name="parameters"></param>
		public void CopyFrom(ProcessStepParams_MasterUvex parameters)
		{
			base.CopyFrom(parameters);
			FlatNoiseXThreshold_pixel = parameters.FlatNoiseXThreshold_pixel;
		}
		#endregion
		#region Méthodes (public)

		/// <summary>
		/// Test compare
		/// </summary>
		/// <param name="obj">objet</param>
		/// <returns>true si concordance totale</returns>
		public override bool IsEqual(object obj)
		{
			// The base comparison runs first, so a mismatch in the inherited fields fails before
			// the type check and the flat noise comparison.
			if (base.IsEqual(obj) == false) return false;
			ProcessStepParams_MasterUvex other = obj as ProcessStepParams_MasterUvex;
			if (other == null) return false;
			if (FlatNoiseXThreshold_pixel != other.FlatNoiseXThreshold_pixel) return false;
			return true;
		}
		/// <summary>
		/// chaine représentant les paramètres
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return base.ToString() + " " + string.Format(MilaVio.Resources.Localization.RallazoStrings.ProcessStepParams_MasterUvex, FlatNoiseXThreshold_pixel);
		}

		public override ProcessStepParams Duplicate()
		{
			ProcessStepParams_MasterUvex copy = base.Duplicate() as ProcessStepParams_MasterUvex;
			copy.FlatNoiseXThreshold_pixel = this.FlatNoiseXThreshold_pixel;
			return copy;
		}
		#endregion
		#region Méthodes Xml

		public override bool XmlWrite(XmlNode node)
		{
			bool result = true;

			try
			{
				XmlNode nodeParam = MilaVio.Common.Tools.RallazoXmlTools.FindNode(node, XmlNodeId, true);
				if (node == null) return false;

				MilaVio.Common.Tools.RallazoXmlTools.SetAttribute(nodeParam, "Version", "1", true);
				// The UVEX attributes are set before the base content is written into the same
				// node. The base write's return value is ignored, so only an exception makes this
				// method return false.
				MilaVio.Common.Tools.RallazoXmlTools.SetAttribute(nodeParam, "FlatNoiseThreshold", FlatNoiseXThreshold_pixel, true);

				base.XmlWrite(nodeParam);
			}
			catch (Exception ex)
			{
				RallazoLogger.LogError(string.Format(MilaVio.Resources.Localization.RallazoStrings.ProcessStepParam_XmlWrite_Error, "MasterUVEX", ex.Message));
				return false;
			}

			return result;
		}

		public override bool XmlRead(XmlNode node)
		{
			bool result = true;
			try
			{
				XmlNode nodeParam = RallazoXmlTools.FindNode(node, XmlNodeId);
				if (nodeParam == null) return false;

				double version = 0;
				RallazoXmlTools.ReadAttribute(nodeParam, "Version", out version);
				int flat_noise_threshold;
				// The threshold is changed only when the attribute can be read as an integer, so
				// older nodes without it keep the current value. The version is read but not used.
				if (RallazoXmlTools.ReadAttribute(nodeParam, "FlatNoiseThreshold", out flat_noise_threshold)) this.FlatNoiseXThreshold_pixel = flat_noise_threshold;

				// The base class reads its fields from inside the MasterUvex node. A base failure
				// makes the result false, but the threshold assigned above stays in place.
				if (base.XmlRead(nodeParam) == false) result = false;
			}
			catch (Exception ex)
			{
				RallazoLogger.LogError(string.Format(MilaVio.Resources.Localization.RallazoStrings.ProcessStepParam_XmlRead_Error, "MasterUVEX", ex.Message));
				return false;
			}
			return result;
		}
		#endregion
	} // ProcessStepParams_MasterUvex
}
