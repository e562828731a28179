/*
 * Holds the intensity-correction setting: either neutral, meaning no correction, or the name of a
 * response-curve image looked up in the current session folder. Status checks that file on disk,
 * equality and copying cover both fields, and the XML methods write an
 * "IntensityCorrectionParameters" node with a "ResponseCurve" child, while reading also accepts
 * two older node names.
 */
using System;
using System.IO;
using System.Xml;

// Logging
using MilaVio.Common.Log;

// Observation
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;

namespace MilaVio.Observation.Process.Params
{
	public class ProcessStepParams_Intensity : ProcessStepParams
	{
        public static readonly string XmlNodeIdOld1 = "ProcessCalibrationRI";
        public static readonly string XmlNodeIdOld = "CorrectionRI";
		public static readonly string XmlNodeId = "IntensityCorrectionParameters";

		/// <summary>
		/// A bare file name, joined to the session folder in GetStatus; GetStatus and ToString
		/// ignore it while NEUTRAL is true.
		/// </summary>
		public string IMAGENAME = "";
		public bool NEUTRAL = true;

        // Convenience methods

        public static bool IsNodeName(string nodeName)
        {
            // Exact, case-sensitive match against the current name and both older names XmlRead
            // accepts.
            if (nodeName == XmlNodeId || nodeName == XmlNodeIdOld  || nodeName == XmlNodeIdOld1)
            {
                return true;
            }

            return false;
        }

        public override string ToString()
		{
			if (NEUTRAL)
			{
                return RallazoStrings.IntensityParameters_NoCorrection;
			}
			return IMAGENAME;
		}

        // Methods

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            var other = obj as ProcessStepParams_Intensity;
            if (other == null)
            {
                return false;
            }

            // Both fields must match; IMAGENAME is compared even when NEUTRAL is true, so two
            // neutral settings with different leftover names are not equal.
            if (IMAGENAME != other.IMAGENAME || NEUTRAL != other.NEUTRAL)
            {
                return false;
            }

            return true;
        }

        public override ERallazoStatus GetStatus()
		{
			if (NEUTRAL)
			{
				return ERallazoStatus.Complete;
			}

			// Any exception while building the path or probing the file yields Incomplete instead
			// of propagating.
			try
			{
				var file = new FileInfo(RallazoRunningContext.Instance.Session.Folder.FullName + @"\" + IMAGENAME);
				if (file.Exists)
				{
					return ERallazoStatus.Complete;
				}
				else
				{
					return ERallazoStatus.Missing;
				}
			}
			catch
			{
				return ERallazoStatus.Incomplete;
			}
		}

		public override ProcessStepParams CreateInstance()
		{
			return new ProcessStepParams_Intensity();
		}

		public override ProcessStepParams Duplicate()
		{
			var duplicateProcessIR = base.Duplicate() as ProcessStepParams_Intensity;

			duplicateProcessIR.Copy(this);

			return duplicateProcessIR;
		}

		public void Copy(ProcessStepParams_Intensity source)
		{
			// string.Clone returns the same instance, so this acts as a plain assignment; a null
			// IMAGENAME in the source throws here and the copy is left half-done.
			IMAGENAME = source.IMAGENAME.Clone() as string;
            NEUTRAL = source.NEUTRAL;
        }


		// IO
		public override bool XmlWrite(XmlNode p_node)
		{
			bool valOut = true;

			try
			{
				XmlNode l_xmlIRNode = p_node.FindNode(XmlNodeId, true);

				if (l_xmlIRNode == null)
				{
					return false;
				}

				l_xmlIRNode.SetAttribute("Version", "2.0", true);

				XmlNode l_xmlNode_ResponseCurve = l_xmlIRNode.FindNode("ResponseCurve", true);

				l_xmlNode_ResponseCurve.SetAttribute("Filename", IMAGENAME, true);
				// On reading, NEUTRAL becomes true only when UseNeutral's text is exactly "1"; any
				// other text gives false.
				l_xmlNode_ResponseCurve.SetAttribute("UseNeutral", NEUTRAL, true);
			}
			catch (Exception e)
			{
                RallazoLogger.LogError($"error while writing IR calibrationdata: {e.Message}");
                return false;
			}

			return valOut;
		}

		public override bool XmlRead(XmlNode p_node)
		{
			var valOut = true;

			try
			{
				XmlNode l_xmlIRNode = p_node.FindNode(XmlNodeId, false);

				// Backward compatibility with SRLv3.0
				if (l_xmlIRNode == null)
				{
					l_xmlIRNode = p_node.FindNode(XmlNodeIdOld, false);
				}
                if (l_xmlIRNode == null)
                {
                    l_xmlIRNode = p_node.FindNode(XmlNodeIdOld1, false);
                }


                // None of the three names found means the read fails without touching either
                // field.
                if (l_xmlIRNode == null)
                {
                    return false;
                }

                double version = 0;

                l_xmlIRNode.ReadAttribute("Version", out version);

                if (version >= 1)
                {
                

                    // A missing ResponseCurve child leaves both fields as they were and still
                    // returns true.
                    XmlNode l_xmlNode_ResponseCurve = l_xmlIRNode.FindNode("ResponseCurve", false);

                    if (l_xmlNode_ResponseCurve != null)
                    {
                        foreach (XmlAttribute l_xmlAttribute in l_xmlNode_ResponseCurve.Attributes)
                        {
                            // The filename attribute matches in any letter case, UseNeutral only
                            // with this exact casing.
                            if (l_xmlAttribute.Name.ToLower() == "filename")
                            {
                                IMAGENAME = l_xmlAttribute.Value;
                            }
                            else if (l_xmlAttribute.Name == "UseNeutral")
                            {
                                NEUTRAL = l_xmlAttribute.Value == "1";
                            }
                        }
                    }
                }
            }
			catch (Exception e)
			{
                RallazoLogger.LogError($"Error while loading IR data: {e.Message}");
                return false;
			}


			return valOut;
		}
	}
}
