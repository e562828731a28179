/*
 * Holds the processing parameters for the LISA spectrograph as a subclass of the Alpy parameter
 * set, changing only the defaults file and the XML round trip. When writing, it stamps a LISA
 * version marker on the shared process-parameters node and then lets the base class write
 * everything else. When reading, it lets the base class load first. If the marker is absent and
 * the calibration method is automatic, it then lowers the number of kept detection lines to 140.
 * Files without the marker therefore get this adjustment, while files written by this class keep
 * what they stored.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using MilaVio.Common;

using MilaVio.Common.Tools;
using MilaVio.Common.Log;

using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
namespace MilaVio.Observation.Process.Params
{
	/// <summary>
	/// Paramètres de la calibration automatique pour le spectro LISA.
	/// </summary>
    public class ProcessParams_Lisa : ProcessParams_Alpy
	{
        #region Propriétés
        /// <summary>
        /// Fichier par défaut
        /// </summary>
        protected override System.IO.FileInfo DefaultFileName
        {
            get
            {
                // The defaults file sits in the user application data folder under a fixed name,
                // so it stays apart from the Alpy and UVEX defaults files.
                return new System.IO.FileInfo(MilaVio.Config.RallazoConfig.UserApplicationDataFolder + "DefaultsProcessParams_Lisa.xml");
            } // get
        }
        #endregion

        #region Constructeurs

        public ProcessParams_Lisa()
        {
            
        }

        public override ProcessParams CreateInstance()
        {
            return new ProcessParams_Lisa();
        }
        #endregion
        #region Méthodes

        public override ProcessParams Duplicate()
        {
            // The base copy is built through CreateInstance, which returns a ProcessParams_Lisa,
            // so the cast here yields the copy rather than null.
            return base.Duplicate() as ProcessParams_Lisa;
        }
        #endregion

        #region Méthodes XML

        public override bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool result = true;

            try
            {
                // process params
                XmlNode processParamsNode = RallazoXmlTools.FindNode(p_xmlRootNode, ProcessParams.s_xmlHeader, true);
                if (processParamsNode == null) return false;

                // The marker is written before the base content and is always 1, so every file
                // saved from here counts as current when it is read back. A failed base write
                // still leaves the marker in place.
                RallazoXmlTools.SetAttribute(processParamsNode, "LISA_Version", 1, false);

                if (base.XmlWrite(p_xmlRootNode) == false) result = false;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessParams_LISA", ex.Message));
                return false;
            }
            return result;
        }

        public override bool XmlRead(ref XmlNode p_xmlNodeRoot)
		{
			bool result = true;

			try
			{
                // The base read must run first because the inherited CalibrationX only reflects
                // the file's contents after it; the adjustment below would otherwise be
                // overwritten.
                if (base.XmlRead(ref p_xmlNodeRoot) == false) return false;

                // process params
                XmlNode processParamsNode = RallazoXmlTools.FindNode(p_xmlNodeRoot, ProcessParams.s_xmlHeader, true);
                if (processParamsNode == null) return false;

                double version = 0;
                // A missing LISA_Version attribute is the only trigger. If the attribute is
                // present, the version value is read but not used further, and the stored line
                // count is kept as is.
                if (RallazoXmlTools.ReadAttribute(processParamsNode, "LISA_Version", out version) == false)
                {
                    // Lisa auto calibration v1 : peut mieux faire d'où l'utilisation avec un autre paramétrage si on a à la fois l'Uvex et le Lisa
                    if (this.CalibrationX.Method == EWavelengthCalibrationMethod.automatic)
                    {
                        (this.CalibrationX.MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto).AutoDetection.LinesDetectionParameters.NbLinesKept = 140;
                    }
                }
			}
			catch (Exception ex)
			{
				RallazoLogger.LogError(string.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoProcess_XmlRead_error, ex.Message));
				return false;
			}
			return result;
		}

		#endregion 
	} // ProcessParams_Lisa
}
