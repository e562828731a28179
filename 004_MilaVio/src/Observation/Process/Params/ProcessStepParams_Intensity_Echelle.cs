/*
 * Holds the intensity calibration parameters for echelle spectra: either a neutral correction or a
 * reference image named relative to the session folder. Status depends on that choice. Neutral is
 * always complete, and otherwise the named file must exist in the current session folder. XML
 * reading accepts this class's own node. It also accepts a node of the single-order intensity
 * class, from which it takes only the image name and the neutral flag. Equality, duplication and
 * copying all carry those same two fields on top of the base class.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;

using MilaVio.Common.Tools;
using MilaVio.Common.Context;

using MilaVio.Common.Log;
namespace MilaVio.Observation.Process.Params
{
	/// <summary>
	/// Paramètres pour la calibration intensité des échelles, spécifique aux ordres affichés individuellement
	/// Remplace les valeurs pour tous les ordres, si elles sont définies (order element)
	/// </summary>
	public class ProcessStepParams_Intensity_Echelle : ProcessStepParams
	{
        /// <summary>
        /// The image name is a file name relative to the session folder, not a full path. It only
        /// matters when NEUTRAL is false.
        /// </summary>
        public string IMAGENAME = "";
        public bool NEUTRAL = true;

        public static readonly string XmlNodeId = "EchelleIntensityCorrectionParameters";
		public static bool IsNodeName(string nodeName)
		{
			if (nodeName == XmlNodeId) return true;
			return false;
		}

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Two objects are equal only if the base comparison succeeds and both the image name and
        /// the neutral flag match. The hash code stays the base one.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj)) return false;
            var o = obj as ProcessStepParams_Intensity_Echelle;
            if (o == null) return false;
            if (IMAGENAME != o.IMAGENAME || NEUTRAL != o.NEUTRAL) return false;
            return true;
        }

        public override ERallazoStatus GetStatus()
        {
            if (NEUTRAL == true) return ERallazoStatus.Complete;
            try
            {
                // The path is built by joining the session folder, a directory separator and
                // IMAGENAME. Any exception while building or checking it is reported as Incomplete
                // instead of being thrown.
                var file = new System.IO.FileInfo(RallazoRunningContext.Instance.Session.Folder.FullName + System.IO.Path.DirectorySeparatorChar + IMAGENAME);
                return file.Exists ? ERallazoStatus.Complete : ERallazoStatus.Missing;
            }
            catch { return ERallazoStatus.Incomplete; }
        }

        #region Constructeurs

        public ProcessStepParams_Intensity_Echelle() { }
		#endregion

		#region Méthodes
		public override ProcessStepParams CreateInstance()
		{
			return new ProcessStepParams_Intensity_Echelle();
		}
		public override ProcessStepParams Duplicate()
		{
			ProcessStepParams_Intensity_Echelle copy = base.Duplicate() as ProcessStepParams_Intensity_Echelle;
			// The base copy only covers base state, so the image name and neutral flag are copied
			// explicitly afterwards.
			copy.Copy(this);
			return copy;
		}
		public void Copy(ProcessStepParams_Intensity_Echelle source)
        {
            this.IMAGENAME = source.IMAGENAME.Clone() as string;
            this.NEUTRAL = source.NEUTRAL;
        }

        #endregion

        #region Méthodes Xml

        /// <summary>
        /// Ecriture XML
        /// </summary>
        /// <param name="p_node">noeud à compléter</param>
        /// <returns>true si ok, false si problème</returns>
        public override bool XmlWrite(XmlNode p_node)
		{
			bool result = true;

			try
			{
                XmlNode nodeParam = MilaVio.Common.Tools.RallazoXmlTools.FindNode(p_node, ProcessStepParams_Intensity_Echelle.XmlNodeId, true);
                if (nodeParam == null) return false;

                // Writes use version 2.0, which the reader accepts because it only requires a
                // version of at least 1.
                RallazoXmlTools.SetAttribute(nodeParam, "Version", "2.0", true);
                RallazoXmlTools.SetAttribute(nodeParam, "Filename", this.IMAGENAME, true);
                RallazoXmlTools.SetAttribute(nodeParam, "UseNeutral", this.NEUTRAL, true);
            }
			catch (Exception ex)
			{
                RallazoLogger.LogError(String.Format("error while writing IR calibrationdata: {0}", ex.Message));
                return false;
			}

			return result;
		}

		/// <summary>
		/// Lecture XML
		/// </summary>
		/// <param name="p_node">noeud à lire</param>
		/// <returns>true si ok, false si problème</returns>
		public override bool XmlRead(XmlNode p_node)
		{
			bool result = true;
			try
			{
                XmlNode nodeParam = RallazoXmlTools.FindNode(p_node, ProcessStepParams_Intensity_Echelle.XmlNodeId);
                // If the echelle node is absent, the given node itself must be a single-order
                // intensity node. It is then read by that class and only its image name and
                // neutral flag are kept. Any other node makes the read fail.
                if (nodeParam == null)
                {
                    if (!ProcessStepParams_Intensity.IsNodeName(p_node.Name)) return false;
                    var copied_params = new ProcessStepParams_Intensity();
                    if (!copied_params.XmlRead(p_node)) return false;
                    this.IMAGENAME = copied_params.IMAGENAME;
                    this.NEUTRAL = copied_params.NEUTRAL;
                    return true;
                }
                
				double version = 0;
                RallazoXmlTools.ReadAttribute(nodeParam, "Version", out version);
                // Below version 1 no attribute is read, so both fields keep their current values.
                // At version 1 or above, only the exact text 1 sets NEUTRAL true and any other
                // value sets it false.
                if(version >= 1)
                {
                    foreach (XmlAttribute att in nodeParam.Attributes)
                    {
                        if (string.Compare(att.Name, "Filename") == 0) this.IMAGENAME = att.Value;
                        else if (att.Name == "UseNeutral") this.NEUTRAL = att.Value == "1";
                    }
                }
			}
			catch (Exception ex)
			{
                RallazoLogger.LogError(string.Format("Error while loading IR data: {0}", ex.Message));
                return false;
			}
			return result;
		}
		#endregion
	} // ProcessStepParams_Intensity_Echelle
}
