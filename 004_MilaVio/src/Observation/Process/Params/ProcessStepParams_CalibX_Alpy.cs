/*
 * Holds the settings of the wavelength (X) calibration step: a method choice (manual or
 * automatic), a spline flag, and a method-specific ProcessStepParams object that does most of the
 * work. Equality, status, duplication and XML writing each delegate to that object after handling
 * the two simple fields. XmlRead rebuilds the object, picking its concrete type from the node's
 * Version attribute, the Method attribute or the name of its first child node, so the type of
 * MethodParams after a read depends on the stored format.
 */
using MilaVio.Spectrum.Lines;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using MilaVio.Common.Tools;
using MilaVio.Common.Log;
using MilaVio.Observation;
using MilaVio.Observation.Common;
using MilaVio.Spectrum;

namespace MilaVio.Observation.Process.Params
{
  public class ProcessStepParams_CalibX_Alpy : ProcessStepParams
  {
    /// <summary>
    /// XmlWrite stores these values as their integer, and XmlRead casts the integer back, so the
    /// numbers must stay stable.
    /// </summary>
    public enum EMethod_CalibCoef
    {
      [Description("Manual calibration: empirical setting of coefficients")]
      manual        =1,
      [Description("Automatic calibration: coefficients computed with parabola fitting")]
      automatic     =2
    }
    /// <summary>
    /// A fresh instance starts as automatic with an Alpy_Auto parameter object.
    /// </summary>
    public EMethod_CalibCoef Method = EMethod_CalibCoef.automatic;
    public bool UseSpline;
    public ProcessStepParams MethodParams = new ProcessStepParams_CalibX_Alpy_Auto();

    /// <summary>
    /// Both the current and the legacy node names are accepted, matching the fallback in XmlRead.
    /// </summary>
    static public bool IsNodeName(string nodeName)
    {
      if (nodeName == XmlNodeId || nodeName == XmlNodeIdOld)
        return true;
      return false;
    }

    #region Constructors
    public ProcessStepParams_CalibX_Alpy() { }
    public ProcessStepParams_CalibX_Alpy(EMethod_CalibCoef method, ProcessStepParams methodParams, bool spline)
    {
      Method = method;
      MethodParams = methodParams;
      UseSpline = spline;
    }

    #region Comparison and equality
    /// <summary>
    /// Returns false for null or any other type, and otherwise compares method, spline flag and
    /// MethodParams through its Equals.
    /// </summary>
    public override bool IsEqual(Object obj)
    {
      ProcessStepParams_CalibX_Alpy p = obj as ProcessStepParams_CalibX_Alpy;
      if (ReferenceEquals(p, null))
        return false;
      if (Method != p.Method || !MethodParams.Equals(p.MethodParams) || this.UseSpline != p.UseSpline)
        return false;
      return true;
    }
    /// <summary>
    /// Uses only the base hash, so the fields compared in Equals play no part in it.
    /// </summary>
    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
    /// <summary>
    /// Base equality must hold first, and only then are this class's fields compared.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (!base.Equals(obj))
        return false;
      return IsEqual(obj);
    }
    #endregion
    #region Defaults
    public static ProcessStepParams_CalibX_Alpy Default()
    {
      return new ProcessStepParams_CalibX_Alpy(EMethod_CalibCoef.automatic, ProcessStepParams_CalibX_Alpy_Auto.Default(), true);
    }
    /// <summary>
    /// Starts from Default, then tightens line detection and uses a degree 4 polynomial. The cast
    /// holds because Default builds an Alpy_Auto. Reference lines are copied from the shared table
    /// only when it has a LISA entry; otherwise the default lines stay.
    /// </summary>
    public static ProcessStepParams_CalibX_Alpy DefaultLISA()
    {
      ProcessStepParams_CalibX_Alpy calib = new ProcessStepParams_CalibX_Alpy(EMethod_CalibCoef.automatic, ProcessStepParams_CalibX_Alpy_Auto.Default(), true);
      ProcessStepParams_CalibX_Alpy_Auto auto = calib.MethodParams as ProcessStepParams_CalibX_Alpy_Auto;
      auto.AutoDetection.LinesDetectionParameters.ThresholdSigmaCoef = 5;
      auto.AutoDetection.LinesDetectionParameters.MinPixelInLine = 2;
      auto.AutoDetection.LinesDetectionParameters.NbLinesKept = 120;
      auto.AutoDetection.LinesCorrelationParameters.CalibXPolynomialDegree = 4;
      if (AutoCalibrationParams.INSTANCE.ContainsKey(AutoCalibrationParams.LISA))
      {
        auto.ReferencesLines = AutoCalibrationParams.INSTANCE[AutoCalibrationParams.LISA].Duplicate();
      }
      return calib;
    }
    #endregion
    #endregion

    #region toString

    public override string ToString()
    {
      return string.Format("{0}: {1}", Method, MethodParams);
    }

    #endregion

    #region Status

    /// <summary>
    /// The status comes entirely from the method parameters.
    /// </summary>
    public override ERallazoStatus GetStatus()
    {
      return MethodParams.GetStatus();
    }

    #endregion
    
    public override ProcessStepParams CreateInstance()
    {
      return new ProcessStepParams_CalibX_Alpy();
    }

    /// <summary>
    /// The base copy is cast to this type, and MethodParams is copied through its own Duplicate
    /// rather than shared.
    /// </summary>
    public override ProcessStepParams Duplicate()
    {
      ProcessStepParams_CalibX_Alpy res = base.Duplicate() as ProcessStepParams_CalibX_Alpy;

      res.Method = Method;
      res.MethodParams = MethodParams.Duplicate();
      res.UseSpline = UseSpline;
      return res;
    }
    #region Xml save/load

    static public readonly string XmlNodeId = "CalibrationX";
    static public readonly string XmlNodeIdOld = "ProcessCalibrationX";

    /// <summary>
    /// Writes Version 3.0 and the numeric method, then lets MethodParams write its own content
    /// under the same node. A failure in that call or any exception gives false, and an exception
    /// is also logged.
    /// </summary>
    public override bool XmlWrite(XmlNode p_node)
    {
      bool res = true;
      try
      {
        XmlNode xmlNodeParentThis = RallazoXmlTools.FindNode(p_node, XmlNodeId, true);
        if (xmlNodeParentThis == null)
          return false;

        RallazoXmlTools.SetAttribute(xmlNodeParentThis, "Version", "3.0", true);

        RallazoXmlTools.SetAttribute(xmlNodeParentThis, "Method", ((int)Method).ToString(), true);
        if (!MethodParams.XmlWrite(xmlNodeParentThis))
        {
          return false;
        }
      }
      catch (Exception e)
      {
        RallazoLogger.LogError(string.Format("Error while writing wavelength calibration data: {0}", e.Message));
        return false;
      }

      return res;
    }

    public override bool XmlRead(XmlNode p_node)
    {
      bool res = true;

      try
      {
        // The current node name is tried first, then the legacy one, and if neither is found
        // nothing is changed.
        XmlNode xmlNodeParentThis = RallazoXmlTools.FindNode(p_node, XmlNodeId, false);
        if (xmlNodeParentThis == null)
        {
          xmlNodeParentThis = RallazoXmlTools.FindNode(p_node, XmlNodeIdOld, false);
          if (xmlNodeParentThis == null)
            return false;
        }

        double version = 0;
        RallazoXmlTools.ReadAttribute(xmlNodeParentThis, "Version", out version);
        // Version 1 stored manual coefficients as attributes named A<index>. Splitting on 'A'
        // turns "A2" into index 2, "Count" is skipped, and for a repeated index the first value
        // wins.
        if (version == 1)
        {
          ProcessStepParams_CalibX_manual manual = new ProcessStepParams_CalibX_manual();
          Method = EMethod_CalibCoef.manual;
          MethodParams = manual;

          double val;
          Dictionary<int, double> pix = new Dictionary<int, double>(5);
          XmlNode xmlNodeCoefs = RallazoXmlTools.FindNode(xmlNodeParentThis, "Coefficients", false);
          if (xmlNodeCoefs != null)
          {
            int count = 0;
            foreach (XmlAttribute attr in xmlNodeCoefs.Attributes)
            {
              if (attr.Name == "Count")
                continue;
              string[] tok = attr.Name.Split('A');
              int ind;
              if (tok.Length > 1 && int.TryParse(tok[1], out ind) && RallazoConvert.TryParse(attr.Value, out val))
              {
                if (count < ind)
                  count = ind;
                if (!pix.ContainsKey(ind))
                {
                  pix.Add(ind, val);
                }
              }
            }
            // All coefficients are zeroed first, so an index that is not stored reads as 0. An
            // index beyond the array is logged and makes the read fail, but the remaining
            // coefficients are still applied.
            for (int i = 0; i < manual.CalibCoef.Length; ++i)
              manual.CalibCoef[i] = 0;
            foreach (int i in pix.Keys)
            {
              if (manual.CalibCoef.Length > i)
                manual.CalibCoef[i] = pix[i];
              else
              {
                RallazoLogger.LogError("too much calib coef for " + xmlNodeParentThis.BaseURI);
                res = false;
              }
            }
          }

          bool b;
          XmlNode xmlNodeSpline = RallazoXmlTools.FindNode(xmlNodeParentThis, "Spline", false);
          if (xmlNodeSpline != null)
          {
            foreach (XmlAttribute attr in xmlNodeSpline.Attributes)
            {
              if (attr.Name == "Use" && bool.TryParse(attr.Value, out b))
                UseSpline = b;
            }
          }

          // Invalid coefficients are replaced by the fixed set {0, 1, 0, 0, 0}.
          if (!manual.AreCoefsValid())
          {
            manual.CalibCoef = new double[5] { 0, 1.0, 0, 0, 0 };
          }
        }
        else
        {
          int m;
          // A missing Method attribute fails the read, but Method keeps its current value and the
          // switch still runs on it.
          if (!RallazoXmlTools.ReadAttribute(xmlNodeParentThis, "Method", out m))
            res = false;
          else
            Method = (EMethod_CalibCoef) m;

          switch (Method)
          {
            case EMethod_CalibCoef.manual:
              {
                MethodParams = new ProcessStepParams_CalibX_manual();
                if (!MethodParams.XmlRead(xmlNodeParentThis))
                  res = false;
              }
              break;
            case EMethod_CalibCoef.automatic:
              {
                // Automatic settings before version 3 are not read from the node. A copy of the
                // Alpy600 process's default calibX parameters (table key -1) is used instead.
                if (version < 3)
                {
                  ProcessStepParams_CalibX_Alpy_Auto inst = (MilaVio.Common.Context.RallazoRunningContext.Instance.ProcessInventory.GetProcess(new RallazoProcessId(ERallazoProcessType.Alpy600, 1)).ProcessStepDefaultParams[-1][Process.Common.ERallazoProcessStep.calibX] as ProcessStepParams_CalibX_Alpy).MethodParams as ProcessStepParams_CalibX_Alpy_Auto;
                  MethodParams = inst.Duplicate();
                }
                else
                {
                  // The first child's name picks the parameter type. For an echelle node the whole
                  // echelle block is read and only its AutoDetection is kept, and avoid stops it
                  // from being read a second time below.
                  string name = xmlNodeParentThis.FirstChild.Name;
                  bool avoid = false;

                  if (ProcessStepParams_CalibX_Alpy_Auto.IsNodeName(name))
                  {
                    MethodParams = new ProcessStepParams_CalibX_Alpy_Auto();
                  }
                  else if (ProcessStepParams_CalibX_AutoDetection.IsNodeName(name))
                  {
                    MethodParams = new ProcessStepParams_CalibX_AutoDetection();
                  }
                  else if (ProcessStepParams_CalibX_Echelle_Auto.IsNode(name))
                  {
                    ProcessStepParams_CalibX_Echelle_Auto auto = new ProcessStepParams_CalibX_Echelle_Auto();
                    if (!auto.XmlRead(xmlNodeParentThis))
                      res = false;
                    else
                    {
                      MethodParams = auto.AutoDetection;
                      avoid = true;
                    }
                  }
                  // When the name matches no type, MethodParams keeps its current object, which
                  // then reads the node at 631.
                  if (MethodParams == null)
                  {
                    RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.ProcessStepParam_XmlRead_Error, "wavelength calibration", "unknown method" + name));
                    res = false;
                  }
                  if (!avoid && !MethodParams.XmlRead(xmlNodeParentThis))
                    res = false;
                }
              }
          break;
          // Any other Method value fails the read.
          default:
          {
            res = false;
          }
          break;
          }
        }
      }
      catch (Exception e)
      {
        // Any exception is logged with the localized message and makes the read return false.
        RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.ProcessStepParam_XmlRead_Error, "wavelength calibration", e.Message));
        return false;
      }

      return res;
    }
    #endregion

  }
}
