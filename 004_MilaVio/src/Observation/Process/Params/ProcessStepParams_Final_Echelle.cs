using System;
using System.Xml;
using System.Xml.Serialization;

using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;

using MilaVio.Common.Log;
namespace MilaVio.Observation.Process.Params
{
	/// <summary>
	/// Paramètres des échelles
	/// </summary>
	public class ProcessStepParams_Final_Echelle : ProcessStepParams
    {
        public static readonly string XmlNodeId = "Final_Echelle";
		public static bool IsNodeName(string nodeName)
		{
			// Exact, case-sensitive match against the XML node name.
			if (nodeName == XmlNodeId) return true;
			return false;
		}

		#region Propriétés

		/// <summary>
		/// Si true, on fusionne les ordres
		/// </summary>
		public bool Merge { get; set; } = true;
		#endregion

		#region Constructeurs
		/// <summary>
		/// Constructeur
		/// </summary>
		public ProcessStepParams_Final_Echelle() { }
		#endregion

		#region Méthodes
		public override ProcessStepParams CreateInstance()
		{
			return new ProcessStepParams_Final_Echelle();
		}
		/// <summary>
		/// Constructeur
		/// </summary>
		public ProcessStepParams_Final_Echelle(bool merge) : this()
		{
			this.Merge = merge;
		}

		/// <summary>
		/// Test compare
		/// </summary>
		/// <param name="obj">objet</param>
		/// <returns>true si concordance totale</returns>
		public override bool IsEqual(object obj)
		{
			// Unlike MasterUvex, base fields are not compared, only Merge.
			ProcessStepParams_Final_Echelle other = obj as ProcessStepParams_Final_Echelle;
			if (other == null) return false;
			if (this.Merge != other.Merge) return false;
			return true;
		}

		/// <summary>
		/// Renvoi une structure avec les valeurs par défaut
		/// </summary>
		/// <returns>structure contenant les valeurs par défaut</returns>
		public static ProcessStepParams_Final_Echelle Default()
		{
			return new ProcessStepParams_Final_Echelle(true);
		}

		/// <summary>
		/// Renvoi une chaîne affichable, représentant les paramètres
		/// </summary>
		/// <returns>Chaîne de caractères</returns>
		public override string ToString()
		{
			return string.Format(MilaVio.Resources.Localization.RallazoStrings.ProcessStepParams_Merge, this.Merge);
		}
		public override ProcessStepParams Duplicate()
		{
			ProcessStepParams_Final_Echelle copy = base.Duplicate() as ProcessStepParams_Final_Echelle;
			// Relies on base.Duplicate building the copy through CreateInstance; a null cast would
			// throw here.
			copy.Merge = this.Merge;
			return copy;
		}
		/// <summary>
		/// Statut de ces paramètres pour le traitement complet
		/// </summary>
		/// <returns>Incomplete, Missing, Complete</returns>
		public override ERallazoStatus GetStatus()
		{
			// Final is always complete
			return ERallazoStatus.Complete;
		}
		#endregion

		#region Méthodes Xml

		/// <summary>
		/// Ecriture XML
		/// </summary>
		/// <param name="node">noeud à compléter</param>
		/// <returns>true si ok, false si problème</returns>
		public override bool XmlWrite(XmlNode node)
		{
			bool result = true;

			try
			{
				XmlNode nodeParam = MilaVio.Common.Tools.RallazoXmlTools.FindNode(node, ProcessStepParams_Final_Echelle.XmlNodeId, true);
				if (nodeParam == null) return false;

				MilaVio.Common.Tools.RallazoXmlTools.SetAttribute(nodeParam, "Version", "1.0", true);
				// Merge sits on a child "OrderMerging" node, created if missing, not on the step
				// node itself.
				MilaVio.Common.Tools.RallazoXmlTools.SetAttribute(MilaVio.Common.Tools.RallazoXmlTools.FindNode(nodeParam, "OrderMerging", true), "Merge", this.Merge, true);
			}
			catch (Exception ex)
			{
				RallazoLogger.LogError(string.Format(MilaVio.Resources.Localization.RallazoStrings.ProcessStepParam_XmlWrite_Error, "Final Echelle", ex.Message));
				return false;
			}

			return result;
		}

		/// <summary>
		/// Lecture XML
		/// </summary>
		/// <param name="node">noeud à lire</param>
		/// <returns>true si ok, false si problème</returns>
		public override bool XmlRead(XmlNode node)
		{
			bool result = true;
			try
			{
				XmlNode nodeParam = RallazoXmlTools.FindNode(node, ProcessStepParams_Final_Echelle.XmlNodeId);
				if (nodeParam == null) return false;

				double version = 0;
				RallazoXmlTools.ReadAttribute(nodeParam, "Version", out version);

				bool merge;
				// If OrderMerging is absent, FindNode's result goes straight to ReadAttribute and
				// the outcome rests on that call; a failed read keeps the current Merge.
				if (RallazoXmlTools.ReadAttribute(RallazoXmlTools.FindNode(nodeParam, "OrderMerging"), "Merge", out merge))
					this.Merge = merge;
			}
			catch (Exception ex)
			{
				RallazoLogger.LogError(string.Format(MilaVio.Resources.Localization.RallazoStrings.ProcessStepParam_XmlRead_Error, "Final Echelle", ex.Message));
				return false;
			}
			return result;
		}
		#endregion
	} // ProcessStepParams_Final_Echelle
}
