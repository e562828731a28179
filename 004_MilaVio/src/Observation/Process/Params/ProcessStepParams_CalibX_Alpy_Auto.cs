/*
 * Holds the settings for automatic Alpy wavelength calibration: an auto-detection settings object
 * and the set of reference lines to match. Default fills the lines from the shared
 * AutoCalibrationParams table. XmlWrite stores both parts under a "CalibX_Alpy" node. XmlRead
 * accepts either that layout or an older one where the auto-detection node sits directly in the
 * parent. When the older layout lacks reference lines, XmlRead rebuilds them from process default
 * parameters or from Default.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Observation.Definition.Context;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum;
using MilaVio.Spectrum.Lines;
using System;
using System.Text;
using System.Xml;

namespace MilaVio.Observation.Process.Params
{
	public class ProcessStepParams_CalibX_Alpy_Auto : ProcessStepParams
	{
		public static readonly string ArchiveNodeName_CalibX_Alpy = "CalibX_Alpy";

		/// <summary>
		/// Accepts both this class's own node name and any name the auto-detection settings accept,
		/// so nodes in the older layout are also routed here.
		/// </summary>
		public static new bool IsNodeName(string s)
		{
			bool posType = (s == ProcessStepParams_CalibX_Alpy_Auto.ArchiveNodeName_CalibX_Alpy);
            return posType ? posType : ProcessStepParams_CalibX_AutoDetection.IsNodeName(s);
		}
		//---------------------------------------
		// instancied members
		//---------------------------------------
		public LinesSet       ReferencesLines { get; set; }        // list of lines for calibration

		/// <summary>
		/// Settings for the detection of lines in the spectrum; written and read as the
		/// "AutoDetection" child node.
		/// </summary>
		public ProcessStepParams_CalibX_AutoDetection AutoDetection    { get; set; }

		/// <summary>
		/// set default values to parameters
		/// </summary>
		public static ProcessStepParams_CalibX_Alpy_Auto Default()
        {
			// Prefers the ALPY_ABSOLUTE_THRESHOLD entry, then the ALPY entry; with neither key
			// present the lines stay the empty set made by the constructor. The chosen entry is
			// taken through Duplicate rather than assigned directly.
			ProcessStepParams_CalibX_Alpy_Auto p = new ProcessStepParams_CalibX_Alpy_Auto();
			if (AutoCalibrationParams.INSTANCE.ContainsKey(AutoCalibrationParams.ALPY_ABSOLUTE_THRESHOLD))
            {
				p.ReferencesLines = AutoCalibrationParams.INSTANCE[AutoCalibrationParams.ALPY_ABSOLUTE_THRESHOLD].Duplicate();
			}
			else if (AutoCalibrationParams.INSTANCE.ContainsKey(AutoCalibrationParams.ALPY))
			{
				p.ReferencesLines = AutoCalibrationParams.INSTANCE[AutoCalibrationParams.ALPY].Duplicate();
			}
			return p;
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		public ProcessStepParams_CalibX_Alpy_Auto()
		{
			this.ReferencesLines = new LinesSet();
			this.AutoDetection = new ProcessStepParams_CalibX_AutoDetection();
		}

		/// <summary>
		/// Return true if the 2 instances are equivalent
		/// </summary>
		public override bool IsEqual(object obj)
		{
			// A non-null result of the type test is needed before any member comparison; a null or
			// differently typed object gives false.
			ProcessStepParams_CalibX_Alpy_Auto params2 = obj as ProcessStepParams_CalibX_Alpy_Auto;
			if (params2 == null)
			{
				return false;
			}
			if (!base.IsEqual(obj))
			{
				return false;
			}
			// Members are compared with Equals, after the base comparison has passed.
			if (!this.AutoDetection.Equals(params2.AutoDetection))
			{
				return false;
			}
			if (!this.ReferencesLines.Equals(params2.ReferencesLines))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Create an instance of this class
		/// </summary>
		/// <returns></returns>
		public override ProcessStepParams CreateInstance()
		{
			return new ProcessStepParams_CalibX_Alpy_Auto();
		}
		/// <summary>
		/// Create a copy of this instance
		/// </summary>
		public override ProcessStepParams Duplicate()
		{
			// The cast result is used without a null check, so base.Duplicate must return an
			// instance of this class; both members are then replaced by their own duplicates.
			ProcessStepParams_CalibX_Alpy_Auto result = base.Duplicate() as ProcessStepParams_CalibX_Alpy_Auto;
			result.ReferencesLines = this.ReferencesLines.Duplicate();
			result.AutoDetection = this.AutoDetection.Duplicate() as ProcessStepParams_CalibX_AutoDetection;
			return result;
		}
		/// <summary>
		/// export current parameters in a string
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder(7);
			result.Append(" AutoDetection: " + this.AutoDetection.ToString());
			result.Append(" Ref. lines: " + this.ReferencesLines.ToString());
			return result.ToString();
		}
		/// <summary>
		/// Always complete
		/// </summary>
		public override ERallazoStatus GetStatus()
		{
			// No parameter here can make the step incomplete, so the status is fixed.
			return ERallazoStatus.Complete;
		}

		/// <summary>
		/// write parameters in parent node
		/// </summary>
		public override bool XmlWrite(XmlNode p_node)
		{
			try
			{
				// Layout written: a CalibX_Alpy node with Version "1.0", holding an AutoDetection
				// child and a ReferenceLines child. A null node stops the write with false.
				XmlNode node_processParams = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_CalibX_Alpy, true);
				if (node_processParams == null)
				{
					return false;
				}
				RallazoXmlTools.SetAttribute(node_processParams, "Version", "1.0", true);

				XmlNode node_detect = RallazoXmlTools.FindNode(node_processParams, "AutoDetection", true);
				this.AutoDetection.XmlWrite(node_detect);

				XmlNode node_refLines = RallazoXmlTools.FindNode(node_processParams, "ReferenceLines", true);
				this.ReferencesLines.WriteXml(node_refLines);
			}
			catch (Exception exception)
			{
				// Any exception is logged and reported as false, so a partly written node can
				// remain.
				RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "Alpy calibX auto parameters", exception.Message), LogLevel.Basic, false);
				return false;
			}
			return true;
		}
		/// <summary>
		/// read parameters in parent node
		/// </summary>
		public override bool XmlRead(XmlNode p_node)
		{
			bool result = true;
			try
			{
				// Passing false here, unlike XmlWrite, makes a missing node come back as null,
				// which selects the older-layout branch.
				XmlNode node_processParams = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_CalibX_Alpy, false);
				if (node_processParams == null)
				{
					// Search for the oldest version of xml storage
					XmlNode node_detect = ProcessStepParams_CalibX_AutoDetection.FindNode(p_node);
					if (node_detect == null)
					{
						return false;
					}
					// AutoDetection reads from the parent node, while reference lines are looked
					// for inside the detection node.
					if (!this.AutoDetection.XmlRead(p_node))
					{
						return false;
					}
					bool refLinesFound = false;
					XmlNode node_refLines = RallazoXmlTools.FindNode(node_detect, "ReferenceLines", false);
					if (node_refLines != null && this.ReferencesLines.ReadXml(node_refLines))
					{
						refLinesFound = true;
					}
					if (! refLinesFound)
					{
						// With no stored reference lines, the lines are taken from the Alpy600
						// process defaults for order key -1 and the calibX step, falling back to
						// Default at each missing level.
						if (RallazoRunningContext.Instance.ProcessInventory.ContainsKey(RallazoProcessId.Alpy600)) 
						{
							ProcessReference processRef = RallazoRunningContext.Instance.ProcessInventory[RallazoProcessId.Alpy600];
							if (processRef == null)
							{
								this.ReferencesLines = ProcessStepParams_CalibX_Alpy_Auto.Default().ReferencesLines.Duplicate();
							}
							else
							{
								ProcessStepParamsOrderDictionary processParamsDico = processRef.Definition.ProcessStepDefaultParams;
								if (processParamsDico.ContainsKey(-1)
									&& processParamsDico[-1].ContainsKey(ERallazoProcessStep.calibX))
								{										
									ProcessStepParams_CalibX_Alpy alpy_params = processParamsDico[-1][ERallazoProcessStep.calibX] as ProcessStepParams_CalibX_Alpy;
									if (alpy_params != null)
									{
										ProcessStepParams_CalibX_Alpy_Auto alpy_auto = (alpy_params.MethodParams as ProcessStepParams_CalibX_Alpy_Auto);
										if (alpy_auto == null)
										{
											this.ReferencesLines = ProcessStepParams_CalibX_Alpy_Auto.Default().ReferencesLines.Duplicate();
										}
										else if (AutoCalibrationParams.INSTANCE.ContainsKey(alpy_auto.ReferencesLines.Name))
										{
											 this.ReferencesLines = AutoCalibrationParams.INSTANCE[alpy_auto.ReferencesLines.Name].Duplicate();
										}
										else
										{
											this.ReferencesLines = alpy_auto.ReferencesLines.Duplicate();
										}
									}
									else
									{
										this.ReferencesLines = ProcessStepParams_CalibX_Alpy_Auto.Default().ReferencesLines.Duplicate();
									}
								}
								else
								{
									this.ReferencesLines = ProcessStepParams_CalibX_Alpy_Auto.Default().ReferencesLines.Duplicate();
								}
							}
						}
						// Whatever the Alpy600 block chose, this block then sets ReferencesLines
						// again, from the current session's process defaults when they hold a
						// calibX entry, otherwise from Default.
						if (RallazoRunningContext.Instance.ProcessInventory.GetProcess(RallazoRunningContext.Instance.Session.ProcessId).ProcessStepDefaultParams[-1].ContainsKey(ERallazoProcessStep.calibX))
						{
							ProcessStepParams_CalibX_Alpy plotParams = RallazoRunningContext.Instance.ProcessInventory.GetProcess(RallazoRunningContext.Instance.Session.ProcessId).ProcessStepDefaultParams[-1][ERallazoProcessStep.calibX] as ProcessStepParams_CalibX_Alpy;
							ProcessStepParams_CalibX_Alpy_Auto plotAutoParams = plotParams.MethodParams as ProcessStepParams_CalibX_Alpy_Auto;
							this.ReferencesLines = plotAutoParams.ReferencesLines.Duplicate();
						}
						else
						{
							this.ReferencesLines = ProcessStepParams_CalibX_Alpy_Auto.Default().ReferencesLines.Duplicate();
						}
					}
					// The older layout returns true even when the lines had to be rebuilt.
					return true;
				}
				double version;
				RallazoXmlTools.ReadAttribute(node_processParams, "Version", out version);
				XmlNode node_detect2 = RallazoXmlTools.FindNode(node_processParams, "AutoDetection", false);
				// The result of the auto-detection read does not affect the return value; only a
				// failed reference-line read turns the result false.
				this.AutoDetection.XmlRead(node_detect2);

				XmlNode node_refLines2 = RallazoXmlTools.FindNode(node_processParams, "ReferenceLines", false);
				if (!this.ReferencesLines.ReadXml(node_refLines2))
				{
					result = false;
				}
			}
			catch (Exception exception)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "Alpy calibX auto parameters", exception.Message), LogLevel.Basic, false);
				return false;
			}
			return result;
		}
	}
}
