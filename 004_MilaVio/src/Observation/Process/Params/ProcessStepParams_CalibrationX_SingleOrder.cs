/*
 * Holds the wavelength-calibration settings for a single-order spectrum: a calibration method, a
 * nested parameter object specific to that method, and a spline flag. The factory methods build
 * presets by starting from default auto-detection parameters and tuning them. XmlWrite stores the
 * method as an integer attribute and has the nested parameters write themselves under the same
 * node. XmlRead reverses this, picking the nested parameter type from the stored method and, for
 * older files, from the version number and the first child's node name. Status comes entirely from
 * the nested parameters, while equality and duplication cover all three fields.
 */
using System;
using MilaVio.Common;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
using System.Collections.Generic;
using System.Xml;

namespace MilaVio.Observation.Process.Params
{
    public class ProcessStepParams_CalibrationX_SingleOrder : ProcessStepParams
    {
        #region xml Node names

        public static readonly string XmlNodeIdOld = "ProcessCalibrationX"; // keep for backward compatibility
        public static readonly string XmlNodeId = "CalibrationX";
        /// <summary>
        /// Accepts either the current or the legacy node name, so callers recognise files written
        /// under either one.
        /// </summary>
        public static bool IsNodeName(string nodeName)
        {
            if (nodeName == XmlNodeId ||
                nodeName == XmlNodeIdOld
                )
            {
                return true;
            }
            return false;
        }

        #endregion

        #region parameters for method

        /// <summary>
        /// Method and MethodParams must agree. XmlRead chooses the concrete MethodParams type from
        /// Method, and ToString names the method from Method while printing MethodParams.
        /// </summary>
        public EWavelengthCalibrationMethod Method = EWavelengthCalibrationMethod.automatic;
        /// <summary>
        /// Starts as an auto parameter set, so a default-constructed instance matches the default
        /// automatic Method.
        /// </summary>
        public ProcessStepParams MethodParams = new ProcessStepParams_CalibrationX_SingleOrder_Auto();
        #endregion

        #region called independently of method

        /// <summary>
        /// Version 2 and later files store this as a "UseSpline" attribute. Version 1 files store
        /// it as the "Use" attribute of a "Spline" child.
        /// </summary>
        public bool UseSpline;

        #endregion

        #region parameterised constructor/ Factory

        public ProcessStepParams_CalibrationX_SingleOrder() { }

        /// <summary>
        /// methodParams is stored by reference, not copied, so a caller that keeps and edits the
        /// same object changes this instance too.
        /// </summary>
        public ProcessStepParams_CalibrationX_SingleOrder(EWavelengthCalibrationMethod method,  ProcessStepParams methodParams,
            bool spline)
        {
            Method = method;
            MethodParams = methodParams;
            UseSpline = spline;
        }

        #endregion

        #region comparison operators

        /// <summary>
        /// Checks the type first, then Method and MethodParams, then UseSpline. Any difference, or
        /// an object of another type, gives false.
        /// </summary>
        public override bool  IsEqual(object obj)
        {
            ProcessStepParams_CalibrationX_SingleOrder objCasted = obj as ProcessStepParams_CalibrationX_SingleOrder;
            if (objCasted == null)
            {
                return false;
            }

            // The nested comparison uses the nested type's own Equals, so which of its fields
            // count is decided there.
            if (Method != objCasted.Method || ! MethodParams.Equals(objCasted.MethodParams))
            {
                return false;
            }
            if (UseSpline != objCasted.UseSpline)
            {
                return false;
            }

            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Base equality must hold first. IsEqual then checks the fields specific to this class.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            return IsEqual(obj);
        }
        #endregion


        /// <summary>
        /// Standard preset: single-pass automatic calibration with default auto parameters and the
        /// spline enabled.
        /// </summary>
        public static ProcessStepParams_CalibrationX_SingleOrder Default()
        {
            return new ProcessStepParams_CalibrationX_SingleOrder(EWavelengthCalibrationMethod.automatic,
                ProcessStepParams_CalibrationX_SingleOrder_Auto.Default(), true);
        }

        /// <summary>
        /// Starts from the same preset as Default. It then sets line detection to a 5-sigma
        /// threshold, at least 2 pixels per line and 140 lines kept, and raises the polynomial
        /// degree to 4.
        /// </summary>
        public static ProcessStepParams_CalibrationX_SingleOrder DefaultLISA()
        {
            ProcessStepParams_CalibrationX_SingleOrder defaultParams = new ProcessStepParams_CalibrationX_SingleOrder(EWavelengthCalibrationMethod.automatic,
                ProcessStepParams_CalibrationX_SingleOrder_Auto.Default(), true);

            // The cast succeeds because the constructor call above was given an auto parameter
            // set.
            ProcessStepParams_CalibrationX_SingleOrder_Auto methodParams = defaultParams.MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto;
            methodParams.AutoDetection.LinesDetectionParameters.ThresholdSigmaCoef = 5;
            methodParams.AutoDetection.LinesDetectionParameters.MinPixelInLine = 2;
            methodParams.AutoDetection.LinesDetectionParameters.NbLinesKept = 140;
            methodParams.AutoDetection.LinesCorrelationParameters.CalibXPolynomialDegree = 4;

            // Reference lines are replaced only when the shared calibration table has a LISA
            // entry. A duplicate is stored, so later edits here do not change the shared table.
            if (Spectrum.Lines.AutoCalibrationParams.INSTANCE.ContainsKey(Spectrum.Lines.AutoCalibrationParams.LISA))
            {
                methodParams.ReferenceLines = Spectrum.Lines.AutoCalibrationParams.INSTANCE[Spectrum.Lines.AutoCalibrationParams.LISA].Duplicate();
            }

            return defaultParams;

        }

        /// <summary>
        /// Builds a two-pass automatic preset where grating_density selects line detection. Below
        /// 800 it keeps 140 lines at 5 sigma; 800 or above keeps 80 lines at 7 sigma. For example,
        /// 600 gives 140 and 5, and 1200 gives 80 and 7.
        /// </summary>
        public static ProcessStepParams_CalibrationX_SingleOrder DefaultUVEX(int grating_density)
        {
            ProcessStepParams_CalibrationX_TwoPass twoPasses = ProcessStepParams_CalibrationX_TwoPass.Default();

            twoPasses.AutoDetection.LinesCorrelationParameters.MinimalIdendifiedLineCount = 4;
            twoPasses.AutoDetection.LinesDetectionParameters.SmoothWidth = 7;


            if (grating_density < 800)
            {
                twoPasses.AutoDetection.LinesDetectionParameters.NbLinesKept = 140;
                twoPasses.AutoDetection.LinesDetectionParameters.ThresholdSigmaCoef = 5;
            }
            else
            {
                twoPasses.AutoDetection.LinesDetectionParameters.NbLinesKept = 80;
                twoPasses.AutoDetection.LinesDetectionParameters.ThresholdSigmaCoef = 7;
            }
            // These settings apply to both branches: a 1 nm residual tolerance, a degree-3
            // polynomial and Range_pct of 99.
            twoPasses.AutoDetection.LinesCorrelationParameters.ResidualTolerance_nm = 1;
            twoPasses.AutoDetection.LinesCorrelationParameters.CalibXPolynomialDegree = 3;
            twoPasses.AutoDetection.Range_pct = 99;

            return new ProcessStepParams_CalibrationX_SingleOrder(EWavelengthCalibrationMethod.automatic_two_pass,
                twoPasses, true);
        }

        #region infos, titles...

        /// <summary>
        /// step parameters summary
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Gives the method's display name, then the nested parameters' own ToString text.
            return string.Format("{0}: {1}",  new WavelengthCalibrationMethod(Method).Name(), MethodParams);
        }
        /// <summary>
        /// Method and UseSpline have no effect on the status.
        /// </summary>
        public override ERallazoStatus GetStatus()
        {
            return MethodParams.GetStatus();
        }

        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_CalibrationX_SingleOrder();
        }
        /// <summary>
        /// MethodParams is deep-copied through its own Duplicate, so the copy can be edited without
        /// touching this instance.
        /// </summary>
        public override ProcessStepParams Duplicate()
        {
            // The cast relies on base.Duplicate returning an object of this class.
            ProcessStepParams_CalibrationX_SingleOrder copy = ((ProcessStepParams_CalibrationX_SingleOrder)(base.Duplicate()));
            copy.Method = Method;
            copy.MethodParams = MethodParams.Duplicate();
            copy.UseSpline = UseSpline;

            return copy;
        }


        #endregion

        #region XML restore/recapture

        /// <summary>
        /// Finds or creates the node under the current name; the legacy name is never written. It
        /// sets Version, Method and UseSpline, then has MethodParams write its content inside that
        /// node. Exceptions are logged and return false.
        /// </summary>
        public override bool XmlWrite(XmlNode p_node)
        {
            bool bRes = true;
            try
            {
                // Node Level -1
                XmlNode node_params = RallazoXmlTools.FindNode(p_node, XmlNodeId, true);
                if (node_params == null)
                {
                    return false;
                }
                // Version 4 is written, so the reader takes the branch for version 2 and above.
                // UseSpline is written as an attribute of this node.
                RallazoXmlTools.SetAttribute(node_params, "Version", "4");
                // The method is stored as its integer value, so reading back depends on the enum
                // members keeping their numbers.
                RallazoXmlTools.SetAttribute(node_params, "Method", (int)Method);
                RallazoXmlTools.SetAttribute(node_params, "UseSpline", UseSpline.ToString());

                // The nested parameters write under the same node, which is where XmlRead looks
                // for them. In version 3 and later automatic mode, XmlRead identifies them by the
                // node's first child.
                if (!MethodParams.XmlWrite(node_params))
                {
                    return false;
                }
                
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format("Error while writing wavelength calibration data: {0}", ex.Message), LogLevel.Basic);
                return false;
            }
            return bRes;
        }

        /// <summary>
        /// Finds the node under the current or legacy name and reads Version. It then takes either
        /// the version 1 path (manual coefficients) or the later path (Method attribute plus nested
        /// parameters). A failed piece sets the result to false but reading continues, while an
        /// exception returns false.
        /// </summary>
        public override bool XmlRead(XmlNode p_node)
        {
            bool bRes = true;
            try
            {
                XmlNode node_params = RallazoXmlTools.FindNode(p_node, XmlNodeId, false);
                if (node_params == null)
                {
                    // check if using old config file in this case
                    node_params = RallazoXmlTools.FindNode(p_node, XmlNodeIdOld, false); // keep for backward compatibility
                    if (node_params == null)
                    {
                        return false;
                    }
                }

                double version = 0;
                // The return value is ignored. Whatever version holds afterwards picks the branch,
                // and any value other than 1 takes the later-version path.
                RallazoXmlTools.ReadAttribute(node_params, "Version", out version);

                // Version 1 files always map to manual calibration with explicit polynomial
                // coefficients.
                if (version == 1)
                {   // version 1.0: calib_x = cste + k*x + reject + residual

                    ProcessStepParams_CalibX_manual manMethodParams = new ProcessStepParams_CalibX_manual();
                    Method = EWavelengthCalibrationMethod.manual;
                    MethodParams = manMethodParams;

                    double current_value;

                    // Coefficients are gathered by index before being copied into the fixed-size
                    // array. This way attribute order does not matter, and only the first value
                    // seen for an index is kept.
                    Dictionary<int, double> coefsAccumulationByIndex = new Dictionary<int, double>(5);

                    XmlNode node_coefs = RallazoXmlTools.FindNode(node_params, "Coefficients", false);
                    if (node_coefs != null)
                    {
                        int finalCoefsNb = 0;
                        foreach (XmlAttribute node_att in node_coefs.Attributes)
                        {
                            if (node_att.Name != "Count")
                            {
                                // The text after the first 'A' in the attribute name is parsed as
                                // the index. For example, "A2" splits into "" and "2", giving
                                // index 2. Names without an 'A' or with a non-numeric suffix are
                                // skipped.
                                string[] coefRank = node_att.Name.Split('A');
                                if (coefRank.Length > 1)
                                {
                                    int index;
                                    if (int.TryParse(coefRank[1], out index))
                                    {
                                        if (RallazoConvert.TryParse(node_att.Value, out current_value))
                                        {
                                            if (finalCoefsNb < index)
                                            {
                                                finalCoefsNb = index;
                                            }
                                            if (!coefsAccumulationByIndex.ContainsKey(index))
                                            {
                                                coefsAccumulationByIndex.Add(index, current_value);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Every coefficient is cleared first, so any slot missing from the file
                        // ends up as zero.
                        for (var i = 0; i < manMethodParams.CalibCoef.Length; i++)
                        {
                            manMethodParams.CalibCoef[i] = 0;
                        }
                        foreach (int index in coefsAccumulationByIndex.Keys)
                        {
                            // An index beyond the array length is logged and marks the read as
                            // failed, but the other coefficients are still applied.
                            if (manMethodParams.CalibCoef.Length > index)
                            {
                                manMethodParams.CalibCoef[index] = coefsAccumulationByIndex[index];
                            }
                            else
                            {
                                RallazoLogger.LogError("too much calib coef for " + node_params.BaseURI);
                                bRes = false;
                            }
                        }
                    }

                    XmlNode node_spline = RallazoXmlTools.FindNode(node_params, "Spline", false);
                    if (node_spline != null)
                    {
                        bool bCurrentValue;
                        foreach (XmlAttribute node_att in node_spline.Attributes)
                        {
                            if (node_att.Name == "Use" &&
                                bool.TryParse(node_att.Value, out bCurrentValue))
                            {
                                UseSpline = bCurrentValue;
                            }
                        }
                    }

                    // Coefficients that fail validation are replaced by {0, 1, 0, 0, 0}. Under the
                    // cste + k*x layout noted above, that is a constant of 0 and a slope of 1.
                    if (!manMethodParams.AreCoefsValid())
                    {
                        manMethodParams.CalibCoef = new double[5] { 0, 1, 0, 0, 0 };
                    }
                }
                else
                {   // version 2.0 01/02/2011: calib_x = cste + k*x ...
                    // version 3.0 17/03/2011: marqueurs de coefs, type modulation, methode basee sur une comparison entre cast de pos neg...

                    XmlAttribute att_spline = node_params.Attributes["UseSpline"];
                    bool bSpline;
                    // UseSpline changes only when the attribute exists and parses as a bool;
                    // otherwise the current value is kept.
                    if (att_spline != null && bool.TryParse(att_spline.Value, out bSpline))
                    {
                        UseSpline = bSpline;
                    }

                    // wavelength calibration method
                    int method;
                    // A missing Method attribute marks the read as failed, yet the switch below
                    // still runs on the previous Method value.
                    if (!RallazoXmlTools.ReadAttribute(node_params, "Method", out method))
                    {
                        bRes = false;
                    }
                    else
                    {
                        Method = (EWavelengthCalibrationMethod)method;
                    }

                    // Each case swaps in a fresh MethodParams of the type matching Method, which
                    // then reads itself from the same node.
                    switch (Method)
                    {
                        case EWavelengthCalibrationMethod.manual:
                            MethodParams = new ProcessStepParams_CalibX_manual();
                            bRes = MethodParams.XmlRead(node_params);
                            break;
                        case EWavelengthCalibrationMethod.automatic:
                            {
                                // Files before version 3 hold no auto settings. Instead, the auto
                                // parameters of the calibX step default registered for the Alpy600
                                // process with id 1, under key -1, are used.
                                if (version < 3)
                                {
                                    // the auto config does not exist in the file
                                    ProcessStepParams_CalibrationX_SingleOrder_Auto autoMethodParams = ((ProcessStepParams_CalibrationX_SingleOrder)
                                                                                    RallazoRunningContext.Instance.ProcessInventory.GetProcess(
                                                                                    new RallazoProcessId(ERallazoProcessType.Alpy600, 1))
                                                                                    .ProcessStepDefaultParams[-1][ERallazoProcessStep.calibX])
                                                                                    .MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto;


                                    // The default is duplicated so later edits do not change the
                                    // shared default. The break leaves this case without reading
                                    // anything further from the file.
                                    MethodParams = autoMethodParams.Duplicate();
                                    break;
                                }
                                // From version 3 on, the first child's name tells which nested
                                // type was written. This relies on the nested parameters being the
                                // node's first child.
                                string version3nodeName = node_params.FirstChild.Name;
                                bool bReadDone = false;
                                // The nested type is picked by node name, and the legacy
                                // StepParams_CalibrationParameters name is still accepted.
                                if (ProcessStepParams_CalibrationX_SingleOrder_Auto.IsNodeName(version3nodeName))
                                {
                                    MethodParams = new ProcessStepParams_CalibrationX_SingleOrder_Auto();
                                }
                                else if (StepParams_CalibrationParameters.IsNodeName(version3nodeName)) // keep for backward compatibility
                                {
                                    MethodParams = new StepParams_CalibrationParameters();
                                }
                                else if(ProcessStepParams_CalibX_Echelle_Auto.IsNode(version3nodeName))
                                {
                                    // An echelle auto node is read into its own wrapper and only
                                    // its AutoDetection part is kept. bReadDone then stops it from
                                    // being read a second time below.
                                    ProcessStepParams_CalibX_Echelle_Auto autoDetectionECHEMLE = new ProcessStepParams_CalibX_Echelle_Auto();
                                    if (!autoDetectionECHEMLE.XmlRead(node_params))
                                    {
                                        bRes = false;
                                    }
                                    else
                                    { 
                                        MethodParams = autoDetectionECHEMLE.AutoDetection;
                                        bReadDone = true;
                                    }
                                   
                                }

                                if (MethodParams == null)
                                {
                                    // version does not exists
                                    RallazoLogger.LogError(String.Format(RallazoStrings.ProcessStepParam_XmlRead_Error,
                                        "wavelength calibration", "unknown method" + version3nodeName), LogLevel.Basic);
                                    bRes = false;
                                }

                                // Types chosen by name above still need their content read; the
                                // echelle case has already been read.
                                if (!bReadDone && !MethodParams.XmlRead(node_params))
                                {
                                    bRes = false;
                                }
                            }
                            break;
                        // For the two-pass and set-line methods, the nested read's result becomes
                        // the overall result.
                        case EWavelengthCalibrationMethod.automatic_two_pass:
                            MethodParams = new ProcessStepParams_CalibrationX_TwoPass();
                            bRes = MethodParams.XmlRead(node_params);
                            break;
                        case EWavelengthCalibrationMethod.set_line:
                            MethodParams = new ProcessStepParams_CalibrationX_SetLine();
                            bRes = MethodParams.XmlRead(node_params);
                            break;

                        // An unknown method value, including an integer outside the enum, fails
                        // the read and leaves MethodParams unchanged.
                        default:
                            bRes = false;
                            break;
                    }


                }
            }
            catch (Exception e)
            {
                // Any exception is logged with the localised read-error message and returns false.
                // Fields set before the exception keep their new values.
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error,
                   "wavelength calibration", e.Message), LogLevel.Basic);
                return false;
            }
            return bRes;
        }
        #endregion
    }
}
