/*
 * Holds the UVEX processing parameters, which always work in single order, as a fixed set of step
 * entries in StepParamsMgr keyed by process step. The typed properties read those entries back by
 * step and cast them to the concrete parameter class. The grating density selects the defaults
 * file and is saved to and restored from a dedicated UVEX node. Reading first loads the base
 * content. It then upgrades older settings in place: automatic wavelength calibration becomes
 * two-pass, and a plain master entry becomes a UVEX master. Only after that does it look for the
 * UVEX node.
 */
using System.Xml;
using System.IO;
using System.Diagnostics;

using MilaVio.Config;

using MilaVio.Img;

using MilaVio.Common;

using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;

using MilaVio.Common.Context;
using System.Windows;
using System;

namespace MilaVio.Observation.Process.Params
{
	/// <summary>
	/// Paramètres pour l'UVEX, les spectres sont toujours en single order.
	/// </summary>
	public class ProcessParams_Uvex : ProcessParams
	{
		/// <summary>
		/// The grating density defaults to 600 lines when the parameterless path is not used. It is
		/// overwritten by the constructor and by XmlRead when the file carries a Grating attribute.
		/// </summary>
		public int GratingDensity { get; set; } = 600;
		protected override FileInfo DefaultFileName
		{
			get
			{
				// Each grating has its own defaults file. For example, a density of 1200 gives
				// DefaultsProcessParams_Uvex_1200.xml in the user application data folder.
				return new FileInfo(RallazoConfig.UserApplicationDataFolder + string.Format("DefaultsProcessParams_Uvex_{0}.xml", GratingDensity));
			}
		}

		/// <summary>
		/// Renvoie les paramètres par défaut pour le réseau indiqué.
		/// </summary>
		/// <param name="grating_density">Densité du réseau</param>
		/// <returns></returns>
		public static ProcessStepParamsDictionary GetDefaultsValues(int grating_density)
		{
			// The defaults dictionary covers only four steps: master, wavelength calibration,
			// scaling and crop. The calibration defaults depend on the grating density, and the
			// crop bounds 3700 and 7500 are passed as-is with false. Geometry, extraction and
			// intensity are not included.
			var result = new ProcessStepParamsDictionary();
			result.Add(ERallazoProcessStep.master, new ProcessStepParams_MasterUvex());
			result.Add(ERallazoProcessStep.calibX, ProcessStepParams_CalibrationX_SingleOrder.DefaultUVEX(grating_density));
			result.Add(ERallazoProcessStep.Scale, ProcessStepParams_Scaling.Default());
			result.Add(ERallazoProcessStep.Crop, new ProcessStepParams_Crop(3700, 7500, false));
			return result;
        }

        public int Flat_SpectrumPositionY(RallazoImage_Characteristics image)
        {
            ProcessStepParams_Extraction extraction_params;
            // Extraction parameters can differ per image, so the ones matching the image's
            // characteristics are fetched first. Their spectrum area's vertical centre is then
            // cast to int, which truncates, so 412.8 gives 412.
            this.Extraction.GetParametersForImage(image, out extraction_params);
            return (int)extraction_params.SpectrumArea.GetCenter_Y();
        }

        public ProcessStepParams_MasterUvex Master
		{
			// Each property looks up its step in StepParamsMgr and casts with as. It returns null
			// if the step entry is missing or holds another parameter class, which is what XmlRead
			// relies on to detect an old master entry.
			get { return this.StepParamsMgr[ERallazoProcessStep.master] as ProcessStepParams_MasterUvex; }
		}

		public ProcessStepParams_Geometry Geometry
		{
			get { return this.StepParamsMgr[ERallazoProcessStep.geometry] as ProcessStepParams_Geometry; }
		}

        public ProcessStepParams_Extraction Extraction
        {
            get { return this.StepParamsMgr[ERallazoProcessStep.extraction] as ProcessStepParams_Extraction; }
        }

        public ProcessStepParams_CalibrationX_SingleOrder CalibrationX
		{
			get { return this.StepParamsMgr[ERallazoProcessStep.calibX] as ProcessStepParams_CalibrationX_SingleOrder; }
		}

		public ProcessStepParams_Intensity CalibrationIR
		{
			get { return this.StepParamsMgr[ERallazoProcessStep.calibIR] as ProcessStepParams_Intensity; }
		}

		public ProcessStepParams_Scaling Scale
		{
			get { return this.StepParamsMgr[ERallazoProcessStep.Scale] as ProcessStepParams_Scaling; }
		}

		public ProcessStepParams_Crop Crop
		{
			get { return this.StepParamsMgr[ERallazoProcessStep.Crop] as ProcessStepParams_Crop; }
		}

		#region Constructeurs
		public ProcessParams_Uvex(int grating_density)
		{
			this.GratingDensity = grating_density;
			// The constructor fills all seven steps with fresh parameter objects. Properties and
			// GetStatus can then find an entry for each of these steps before anything is loaded.
			this.StepParamsMgr.Set(ERallazoProcessStep.master, new ProcessStepParams_MasterUvex());
			this.StepParamsMgr.Set(ERallazoProcessStep.geometry, new ProcessStepParams_Geometry());
            this.StepParamsMgr.Set(ERallazoProcessStep.extraction, new ProcessStepParams_Extraction());
            this.StepParamsMgr.Set(ERallazoProcessStep.calibX, new ProcessStepParams_CalibrationX_SingleOrder());
			this.StepParamsMgr.Set(ERallazoProcessStep.calibIR, new ProcessStepParams_Intensity());
			this.StepParamsMgr.Set(ERallazoProcessStep.Scale, new ProcessStepParams_Scaling());
			this.StepParamsMgr.Set(ERallazoProcessStep.Crop, new ProcessStepParams_Crop());
		}
		public override ProcessParams CreateInstance()
		{
			// The grating density is carried over, so a copy made through CreateInstance keeps the
			// same defaults file name.
			return new ProcessParams_Uvex(this.GratingDensity);
		}
		#endregion
		#region Méthodes
		public override ProcessParams Duplicate()
		{
			return base.Duplicate() as ProcessParams_Uvex;
		}

		/// <summary>
		/// Statuts des paramètres par etape
		/// </summary>
		/// <param name="step"><see cref="ERallazoProcessStep"/></param>
		/// <param name="order">Ordre</param>
		/// <returns></returns>
		public override ERallazoStatus GetStatus(ERallazoProcessStep step, int order)
		{
			// same single-order
			return this.GetStatus(step);
		}

		/// <summary>
		/// Statuts des paramètres par etape
		/// </summary>
		/// <param name="step"><see cref="ERallazoProcessStep"/></param>
		/// <returns></returns>
		public override ERallazoStatus GetStatus(ERallazoProcessStep step)
		{
			// A step that has stored parameters reports that object's own status. The switch below
			// only handles steps with no entry, such as preprocess, stack and Final, which count
			// as complete, and anything unlisted, which is Unknown.
			if (this.StepParamsMgr.ContainsKey(step)) return this.StepParamsMgr[step].GetStatus();
			ERallazoStatus status = ERallazoStatus.Complete;
			switch (step)
			{
				case ERallazoProcessStep.master:
                    // When master has no entry of its own, it is reported Missing as long as the
                    // extraction spectrum area is centred at Y = 0, which is treated as a spectrum
                    // position that was never set.
                    if (this.Extraction.SpectrumArea.GetCenter_Y() == 0)
                    {
                        status = ERallazoStatus.Missing;
                    }
					break;
				case ERallazoProcessStep.preprocess:
					status = ERallazoStatus.Complete;
					break;
				case ERallazoProcessStep.stack:
					status = ERallazoStatus.Complete;
					break;
				case ERallazoProcessStep.Final:
					status = ERallazoStatus.Complete;
					break;
				default:
					status = ERallazoStatus.Unknown;
					break;
			}
			return status;
		}

		public override ProcessStepParams GetStep(int order, ERallazoProcessStep step, bool create)
		{
			return GetProcessStepParameters(order, RallazoProcessId.Uvex_600, step, create);
		}
		#endregion

		#region Méthodes XML
		public static readonly string XmlHeader_UVEX = "UVEX";

		public override bool XmlWrite(XmlNode p_xmlRootNode)
		{
			bool result = true;

			try
			{

				// Base content is written before the UVEX node is located, and a base failure only
				// marks the result false without stopping the UVEX attributes from being written.
				if (base.XmlWrite(p_xmlRootNode) == false) result = false;

				// les parametres spécifiques UVEX
				XmlNode rootNode = MilaVio.Common.Tools.RallazoXmlTools.FindNode(p_xmlRootNode, ProcessParams.s_xmlHeader, true);
				if (rootNode == null) return false;

				XmlNode

				uvexNode = MilaVio.Common.Tools.RallazoXmlTools.FindNode(rootNode, ProcessParams_Uvex.XmlHeader_UVEX, true);
				if (uvexNode == null) return false;

				MilaVio.Common.Tools.RallazoXmlTools.SetAttribute(uvexNode, "Version", "1.0", true);
				MilaVio.Common.Tools.RallazoXmlTools.SetAttribute(uvexNode, "Grating", this.GratingDensity, true);
			}
			catch (System.Exception ex)
			{
				RallazoLogger.LogError(string.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessParams_UVEX", ex.Message));
				return false;
			}

			return result;
		}

		public override bool XmlRead(ref XmlNode p_xmlNodeRoot)
		{
			bool result = true;

			try
			{

				// The base read must complete first because the migration steps below inspect the
				// calibration and master entries it has just loaded.
				if (base.XmlRead(ref p_xmlNodeRoot) == false) return false;

				// la calibration automatique passe en deux passes
				if (this.CalibrationX.Method == EWavelengthCalibrationMethod.automatic)
				{
					// Automatic calibration is switched to two-pass with brand-new two-pass
					// parameters, so any method parameters loaded for the old automatic method are
					// replaced, not converted.
					this.CalibrationX.Method = EWavelengthCalibrationMethod.automatic_two_pass;
					this.CalibrationX.MethodParams = new ProcessStepParams_CalibrationX_TwoPass();
				}

				// include former Master params in Master Uvex
				if (this.Master == null && this.StepParamsMgr[ERallazoProcessStep.master] is ProcessStepParams_Master)
				{
					var copied_params = this.StepParamsMgr[ERallazoProcessStep.master] as ProcessStepParams_Master;
					var new_params = new ProcessStepParams_MasterUvex(copied_params.HotPixelNbSigmaThreshold, 1000);
					this.StepParamsMgr[ERallazoProcessStep.master] = new_params;
				}

				XmlNode uvexNode = MilaVio.Common.Tools.RallazoXmlTools.FindNode(p_xmlNodeRoot, ProcessParams_Uvex.XmlHeader_UVEX, false);
				// The migrations above have already been applied to this object when a missing
				// UVEX node makes the read return false.
				if (uvexNode == null) return false;

				double version = 0;
				MilaVio.Common.Tools.RallazoXmlTools.ReadAttribute(uvexNode, "Version", out version);

				int grating;
				// The version is read but not used. The grating density changes only when the
				// Grating attribute can be read, so it otherwise keeps its current value.
				if (MilaVio.Common.Tools.RallazoXmlTools.ReadAttribute(uvexNode, "Grating", out grating))
					this.GratingDensity = grating;
			}
			catch (System.Exception ex)
			{
				RallazoLogger.LogError(string.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoProcess_XmlRead_error, ex.Message));
				return false;
			}
			return result;
		}
		#endregion
	} // ProcessParams_Uvex
}
