/*
 * Stores wavelength-calibration settings: the coefficient method, its method-specific parameter
 * object, and a spline flag. Status, equality and duplication defer to the held method parameters,
 * and Duplicate copies them through their own Duplicate. XmlWrite produces a version 3.0 node with
 * the method number, a Spline child and the method parameters. XmlRead accepts the current or the
 * older node name and rebuilds the method parameters according to the stored version, turning
 * version 1 coefficient attributes into a manual method.
 */
using System;
using System.Collections.Generic;using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Spectrum;

namespace MilaVio.Observation.Process.Params
{
	/// <summary>
	/// Class to store a parameter for spectral calibration: the polynomial function transforming pixels into wavelengths
	/// Read/write parameters from/to local xml files
	/// </summary>
	public class ProcessStepParams_Dispersion : ProcessStepParams
	{
		#region _constants

		/// <summary>
		/// Still accepted by XmlRead and IsNodeName, but XmlWrite uses XmlNodeId.
		/// </summary>
		public static readonly string XmlNodeIdOld = "ProcessCalibrationX";
		public static readonly string XmlNodeId = "CalibrationX";

		/// <summary>
		/// These integers are written to and read from the Method attribute, so their values must
		/// stay stable.
		/// </summary>
		public enum EMethod_CalibCoef
		{
			manual=1,
			automatic=2
		}

		#endregion

		#region _data
		
		#region _method
		/// <summary>
		/// By default the automatic method is paired with automatic parameters.
		/// </summary>
		public EMethod_CalibCoef Method = EMethod_CalibCoef.automatic;
		public ProcessStepParams MethodParams = new ProcessStepParams_DispersionAuto();
        #endregion

        public static bool IsNodeName(string nodeName)
        {
            if (nodeName == ProcessStepParams_Dispersion.XmlNodeId || nodeName == ProcessStepParams_Dispersion.XmlNodeIdOld)
                return true;

            return false;
        }

        public bool UseSpline = false;

		#endregion

		#region _computing_

        /// <summary>
        /// Compares the method, the method parameters by their Equals, and the spline flag; any
        /// other type gives false.
        /// </summary>
        public override bool IsEqual(object obj)
        {
            ProcessStepParams_Dispersion obj2 = obj as ProcessStepParams_Dispersion;

            if (obj2 == null)
                return false;

            if (this.Method != obj2.Method)
                return false;

            if (!MethodParams.Equals(obj2.MethodParams))
                return false;

            if (this.UseSpline != obj2.UseSpline)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Both the base comparison and the local fields must match.
            if (!base.Equals(obj))
                return false;

            return IsEqual(obj);
        }

		#endregion

		#region _construction

		public static ProcessStepParams_Dispersion Default()
		{
			// Unlike the parameterless constructor, which leaves UseSpline false, Default turns
			// splines on.
			return new ProcessStepParams_Dispersion(EMethod_CalibCoef.automatic, ProcessStepParams_DispersionAuto.Default(), true);
		}

        public ProcessStepParams_Dispersion()
        {
        }

        public ProcessStepParams_Dispersion(EMethod_CalibCoef method, ProcessStepParams methodParams, bool spline)
		{
            Method = method;
            MethodParams = methodParams;
            UseSpline = spline;
		}

		public override ERallazoStatus GetStatus()
		{
			// Status comes entirely from the method parameters.
			return MethodParams.GetStatus();
		}

		//returns a new instance of this
		public override ProcessStepParams CreateInstance()
		{
			return new ProcessStepParams_Dispersion();
		}

		//copies properties from the given object
		public override ProcessStepParams Duplicate()
		{
			// MethodParams is duplicated rather than shared, so the copy gets its own parameter
			// object.
			ProcessStepParams_Dispersion instance = (base.Duplicate() as ProcessStepParams_Dispersion);
			instance.Method = Method;
			instance.MethodParams = MethodParams.Duplicate();
            instance.UseSpline = this.UseSpline;
			return instance;
		}

		#endregion

		#region _xml files

		//use the given xml node to save program states
		public override bool XmlWrite(XmlNode p_node)
		{
			bool bResult = true;
			try
			{
                //calibration left node
                XmlNode xmlCalibLeftNode = RallazoXmlTools.FindNode(p_node, XmlNodeId, true);
                if (xmlCalibLeftNode == null)
                return false;

                //version
                RallazoXmlTools.SetAttribute(xmlCalibLeftNode, "Version", "3.0", true);

                //method
                RallazoXmlTools.SetAttribute(xmlCalibLeftNode, "Method", ((int)Method).ToString(), true);

                //spline
                XmlNode xmlSpline = RallazoXmlTools.FindNode(xmlCalibLeftNode, "Spline", true);
                if (xmlSpline == null)
                    return false;
                // bool.ToString gives True or False, which bool.TryParse in XmlRead accepts.
                RallazoXmlTools.SetAttribute(xmlSpline, "Use", UseSpline.ToString(), true);

                //data
                if (!MethodParams.XmlWrite(xmlCalibLeftNode))
                    return false;
            }
			catch (Exception ex)
			{
                RallazoLogger.LogError(string.Format("Error while writing wavelength calibration data: {0}", ex.Message));
				return false;
			}
			return bResult;
		}

		//use the given xml node to load program states
		public override bool XmlRead(XmlNode p_node)
		{
			bool bResult = true;
			try
			{
                //calibration left node
                XmlNode xmlCalibLeftNode = RallazoXmlTools.FindNode(p_node, XmlNodeId, false);
                // Falls back to the older node name; if neither exists, nothing is read and the
                // result is false.
                if (xmlCalibLeftNode == null)
                {
                    xmlCalibLeftNode = RallazoXmlTools.FindNode(p_node, XmlNodeIdOld, false);
                    if (xmlCalibLeftNode == null)
                        return false;
                }
                 
                //version
                double version = 0;
                RallazoXmlTools.ReadAttribute(xmlCalibLeftNode, "Version", out version);

				//spline
				XmlNode xmlSpline = RallazoXmlTools.FindNode(xmlCalibLeftNode, "Spline", false);
				if (xmlSpline != null)
					foreach (XmlAttribute attr in xmlSpline.Attributes)
					{
						bool attrValBool;
						// Spline use is read from the Use attribute of the Spline node, in every version.
						if ((attr.Name == "Use") && bool.TryParse(attr.Value, out attrValBool))
							this.UseSpline = attrValBool;
					}

				// Version 1 stored raw polynomial coefficients; loading turns them into a manual
				// method.
				if (version == 1) //svn 261
				{
					ProcessStepParams_DispersionManual manualMethod = new ProcessStepParams_DispersionManual();
					Method = EMethod_CalibCoef.manual;
					MethodParams = manualMethod;

					Dictionary<int, double> coefs = new Dictionary<int, double>(5);

					XmlNode xmlCoefs = RallazoXmlTools.FindNode(xmlCalibLeftNode, "Coefficients", false);
					if (xmlCoefs != null)
					{
						int maxIndex = 0;
						foreach (XmlAttribute attr in xmlCoefs.Attributes)
						{
							if (attr.Name != "Count")
							{
								// The index is the text after the first 'A'. For example, A2="0.5"
								// sets coefficient 2 to 0.5, while Count and names without a
								// parsable index are skipped. The first occurrence of an index
								// wins.
								string[] arrAttr = attr.Name.Split('A');
								int iAttrIndex;
								double fAttrVal;
								if (arrAttr.Length > 1)
								{
									if (int.TryParse(arrAttr[1], out iAttrIndex))
									{
										//check if attr value is well defined
										if (RallazoConvert.TryParse(attr.Value, out fAttrVal))
										{
											//coefs may not be in the right order
											if (maxIndex < iAttrIndex)
												maxIndex = iAttrIndex;

											//load coefs		
											if (!coefs.ContainsKey(iAttrIndex))
												coefs.Add(iAttrIndex, fAttrVal);
										}
									}
								}
							}
						}

						//reset fit coefs
						for (int i = 0; i < manualMethod.CalibCoef.Length; i++)
							manualMethod.CalibCoef[i] = 0;


						//copy the given coefs
						foreach (int index in coefs.Keys)
						{
							// An index beyond the array is logged and marks the read as partly
							// failed; with five slots, for example, A5 is rejected.
							if (manualMethod.CalibCoef.Length > index)
								manualMethod.CalibCoef[index] = coefs[index];
							else
							{
								RallazoLogger.LogError("too much calib coef for " + xmlCalibLeftNode.BaseURI.ToString());
								bResult = false;
							}
						}
					}

					// If the loaded coefficients fail AreCoefsValid, they are replaced by {0, 1,
					// 0, 0, 0}.
					if (!manualMethod.AreCoefsValid())
						manualMethod.CalibCoef = new double[] { 0, 1, 0, 0, 0 };
				}
				else
				{
					int iMethod;
                    // If the attribute is missing, the current Method is kept and the switch still
                    // runs on it, but the result is false.
                    if (!RallazoXmlTools.ReadAttribute(xmlCalibLeftNode, "Method", out iMethod))
					{
						bResult = false;
					}
					else
						this.Method = (EMethod_CalibCoef)iMethod;

					switch (Method)
					{
						#region _manual
						case EMethod_CalibCoef.manual:
						MethodParams = new ProcessStepParams_DispersionManual();
						if (!MethodParams.XmlRead(xmlCalibLeftNode))
							bResult = false;
						break;
						#endregion

						#region _automatic
						case EMethod_CalibCoef.automatic:
						// Automatic parameters from files before version 3 are not read; a copy of
						// the default lines from AutoCalibrationParams takes their place.
						if (version < 3)
							MethodParams = AutoCalibrationParams.INSTANCE.Lines.DefaultLines.Duplicate();
						else
						{
							MethodParams = new ProcessStepParams_DispersionAuto();
							if (!MethodParams.XmlRead(xmlCalibLeftNode))
								bResult = false;
						}
						break;
						#endregion

						// Any integer outside the enum lands here; the read is marked failed and
						// MethodParams stays unchanged.
						default:
						bResult = false;
						break;
					}
				}
            }
			catch (Exception ex)
			{
                // Exceptions are logged and turned into a false result.
                RallazoLogger.LogError(string.Format("Error while loading X calibration data: {0}", ex.Message));
				return false;
			}
			return bResult;
		}

		#endregion
	}
}
