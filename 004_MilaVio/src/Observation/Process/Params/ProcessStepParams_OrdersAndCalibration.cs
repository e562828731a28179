/*
 * Holds the parameter objects for echelle and single-order wavelength calibration steps, plus a
 * dictionary of step parameters keyed by order number, where key -1 stands apart from the numbered
 * orders. Each parameter class can create, duplicate, and describe itself, and report a status.
 * Each one saves itself under its own XML node. When reading, it also accepts older node names and
 * uses a version attribute to pick the layout it parses. XmlWrite and XmlRead catch exceptions,
 * log them and return false; a partial read sets the return value to false but keeps the values
 * already read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Observation.Definition.Context;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.Lines;
using System.Xml.Serialization;
using MilaVio.Observation.Process.Common;

namespace MilaVio.Observation.Process.Params
{
  /// <summary>
  /// Maps an order number to the step parameters for that order. Key -1 is skipped by SetRange and
  /// is the key used to look up a process's default step parameters.
  /// </summary>
  public class ProcessStepParamsOrderDictionary
  {

    /// <summary>
    /// Public field, so callers can reach the underlying dictionary directly as well as through the
    /// wrapper members.
    /// </summary>
    public Dictionary<int, ProcessStepParamsDictionary> m_dicOrder = new Dictionary<int, ProcessStepParamsDictionary>();
#region functions necessary to use Add by [] notation 
    public Dictionary<int, ProcessStepParamsDictionary>.KeyCollection Keys
    {
      get
      {
        return m_dicOrder.Keys;
      }

    }
    public Dictionary<int, ProcessStepParamsDictionary>.ValueCollection Values
    {
      get
      {
        return m_dicOrder.Values;
      }

    }
    /// <summary>
    /// Dictionary.Add throws ArgumentException on a key that already exists, while the indexer
    /// setter overwrites it.
    /// </summary>
    public void Add(int key, ProcessStepParamsDictionary value)
    {
      m_dicOrder.Add(key, value);
    }
    public void Remove(int key)
    {
      m_dicOrder.Remove(key);
    }
    public void Clear()
    {
      m_dicOrder.Clear();
    }
    public bool TryGetValue(int key, out ProcessStepParamsDictionary value)
    {
      return m_dicOrder.TryGetValue(key, out value);
    }
    public ProcessStepParamsDictionary this[int key]
    {
      get
      {
        // Throws KeyNotFoundException when no entry exists for the order.
        return m_dicOrder[key];
      }
      set
      {
        m_dicOrder[key] = value;
      }
    }
    public bool ContainsKey(int key)
    {
      return m_dicOrder.ContainsKey(key);
    }
    public int Count
    {
      get { return m_dicOrder.Count; }
    }
#endregion

    public override string ToString()
    {
      // Dictionary does not override ToString, so this returns its type name rather than the
      // orders it holds.
      return m_dicOrder.ToString();
    }

    /// <summary>
    /// Extend or crop parameters dictionary, when defining Orders by Max/Min
    /// </summary>
    public void SetRange(int xmin, int xmax)
    {
      // Finds the lowest and highest numbered orders, ignoring -1; the steps below read
      // this[minRef] and this[maxRef], so at least one order other than -1 must exist.
      int minRef = Int32.MaxValue;
      int maxRef = Int32.MinValue;;
      foreach (int k in Keys)
      {
        if (k != -1)
        {
          if(minRef > k) minRef = k;
          if(maxRef < k) maxRef = k;
        }
      }

      int o;

      o = minRef;
      // Below the range, each new order gets its own duplicate of the lowest order's parameters;
      // above the lower bound, orders are removed instead. With orders 30..40, xmin 28 adds 29 and
      // 28 as copies of 30, while xmin 33 removes 30, 31 and 32.
      if (xmin < minRef)
      {
        for (int k = minRef-1; k >= xmin; k--)
        {
          Add(k, this[o].Duplicate());
        }
      }
      else
      {
        for (int k = minRef; k < xmin; k++)
        {
          Remove(k);           
        }
      }

      o = maxRef;
      // The upper end works the same way. With highest order 40, xmax 42 adds 41 and 42 as copies
      // of 40, and xmax 37 removes 40, 39 and 38; removing a key that is absent does nothing.
      if (xmax > maxRef)
      {
        for (int k = maxRef+1; k <= xmax; k++)
        {
          Add(k, this[o].Duplicate());
        }
      }
      else
      {
        for (int k = maxRef; k > xmax; k--)
        {
          Remove(k);              
        }
      }
    }
  }

  /// <summary>
  /// parameters class for search of calibration arcs for eShel
  /// </summary>
  public class ProcessStepParams_CalibrationDetection_eShel : ProcessStepParams
  {
    #region static properties
    
    /// <summary>
    /// The current name is used for writing; the older name is only recognised when reading.
    /// </summary>
    public static readonly string ArchiveNodeName_CalibrationDetection_eShel = "CalibrationDetection";
    public static readonly string ArchiveNodeName_CalibXRefOldName = "CalibX_Reference";

    public static bool IsNodeName(string nodeName)
    {
      return nodeName == ArchiveNodeName_CalibrationDetection_eShel || nodeName == ArchiveNodeName_CalibXRefOldName;
    }

    #endregion

    #region properties

    public LinesSet ReferencesLines { get; set; } = new LinesSet();

    /// <summary>
    /// Default reference orders for eShel: 34 as primary and 50 as secondary.
    /// </summary>
    public ReferenceOrderDefinition Primary = new ReferenceOrderDefinition(34/*Reference order*/, ERallazoProcessType.eShel);

    public ReferenceOrderDefinition Secondary = new ReferenceOrderDefinition(50/*Reference order*/, ERallazoProcessType.eShel);

    #endregion

    /// <summary>
    /// Uses the Secondary definition only when order equals Secondary.Order. The window runs from
    /// the order's central wavelength out by Range_pct/2 of the gap to each neighbouring order's
    /// centre. With centres 6000, 5800 and 5600 for order-1, order and order+1 and Range_pct 50, y0
    /// = 5800+50 = 5850 and y1 = 5800-50 = 5750, so the bounds are 5750 and 5850. Min and Max make
    /// this work whichever way wavelength runs with order number. The method returns the reference
    /// lines inside the bounds, edges included, in list order.
    /// </summary>
    public double[] GetBesideOrdersBounds(int order, out double low_bound, out double high_bound)
    {
      ReferenceOrderDefinition order_param = Primary;
      if (order == Secondary.Order) order_param = Secondary;
      double x0 = order_param.OrderCentralLambda_ang(order-1);
      double x1 = order_param.OrderCentralLambda_ang(order);
      double x2 = order_param.OrderCentralLambda_ang(order+1);
      double r = GetAutoDetectionParameters(order).Range_pct/100.0;
      double y0 = x1 - (x1-x0)*r/2;
      double y1 = x1 + (x2-x1)*r/2;
      double yMin = Math.Min(y0, y1);
      double yMax = Math.Max(y0, y1);
      low_bound = yMin;
      high_bound = yMax;
      List<double> refs = new List<double>();
      foreach (SpectralLine line in ReferencesLines.Lines)
      {
        if (line.Wavelength >= yMin && line.Wavelength <= yMax)
          refs.Add(line.Wavelength);
      }
      return refs.ToArray();
    }

    /// <summary>
    /// build default values
    /// </summary>
    public static ProcessStepParams_CalibrationDetection_eShel Default()
    {
      ProcessStepParams_CalibrationDetection_eShel nr = new ProcessStepParams_CalibrationDetection_eShel();
      // Without an ESHEL entry in the shared calibration parameters, the reference line set stays
      // empty.
      if (AutoCalibrationParams.INSTANCE.ContainsKey(AutoCalibrationParams.ESHEL))
      {
        nr.ReferencesLines.Name = AutoCalibrationParams.ESHEL;
        nr.ReferencesLines.Lines = AutoCalibrationParams.INSTANCE[AutoCalibrationParams.ESHEL].Lines;
      }
      return nr;
    }

    public StepParams_CalibrationParameters GetAutoDetectionParameters(int order)
    {
      // Only the exact secondary order gets the secondary detection settings; every other order,
      // including neighbours of the secondary, uses the primary ones.
      if(order == Secondary.Order)
        return Secondary.ParamsAutoDetection;
      return Primary.ParamsAutoDetection;
    }

    public override ProcessStepParams CreateInstance()
    {
      return new ProcessStepParams_CalibrationDetection_eShel();
    }

    /// <summary>
    /// Primary and Secondary are updated in place through their own Copy methods, while the line
    /// set is replaced by a duplicate of the source's.
    /// </summary>
    public void Copy(ProcessStepParams_CalibrationDetection_eShel source)
    {
      Primary.Copy(source.Primary);
      Secondary.Copy(source.Secondary);

      ReferencesLines = source.ReferencesLines.Duplicate();
    }

    public override ProcessStepParams Duplicate()
    {
      // The base result is cast to this type and then filled from this object, so the duplicate
      // gets its own orders and lines.
      ProcessStepParams_CalibrationDetection_eShel nr = base.Duplicate() as ProcessStepParams_CalibrationDetection_eShel;
      nr.Copy(this);

      return nr;
    }

    public override string ToString()
    {
      // 5 is only the starting capacity; the builder grows as text is appended.
      System.Text.StringBuilder sb = new System.Text.StringBuilder(5);

      sb.Append("eShel calib detection:");

      sb.Append(" Primary:" + Primary.ToString());
      sb.Append(" Secondary:" + Secondary.ToString());

      sb.Append(" Lines:" + ReferencesLines.Name);

      return sb.ToString();
    }

    public override ERallazoStatus GetStatus()
    {
      return ERallazoStatus.Complete;
    }

    public override bool XmlWrite(XmlNode p_node)
    {
      bool b_ret = true;
      try
      {
        XmlNode nodeMethod = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_CalibrationDetection_eShel, true);
        if (nodeMethod == null)
        {
          return false;
        }
        // Version 3.0 is the layout read by the final branch of XmlRead, with the two orders under
        // PrimaryOrder and SecondaryOrder.
        RallazoXmlTools.SetAttribute(nodeMethod, "Version", "3.0", true);
        XmlNode nodeRef = RallazoXmlTools.FindNode(nodeMethod, "PrimaryOrder", true);
        Primary.XmlWrite(nodeRef);
        nodeRef = RallazoXmlTools.FindNode(nodeMethod, "SecondaryOrder", true);
        Secondary.XmlWrite(nodeRef);

        // The lines are written straight under the method node, which is where XmlRead looks for
        // them for every version.
        ReferencesLines.WriteXml(nodeMethod);
      }
      catch (Exception exc)
      {
        RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "eShel calibration detection parameters", exc.Message), LogLevel.Basic);
        return false;
      }
      return b_ret;
    }

    public override bool XmlRead(XmlNode p_node)
    {
      bool b_ret = true;
      try
      {
        // Tries the current node name first, then the older one; with neither present, nothing is
        // read and false is returned.
        XmlNode nodeMethod = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_CalibrationDetection_eShel);
        if (nodeMethod == null)
        {
          nodeMethod = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_CalibXRefOldName);
          if (nodeMethod == null)
            return false;
        }

        double version;
        RallazoXmlTools.ReadAttribute(nodeMethod, "Version", out version);
        // Version 1.0 stored only the primary order and its central wavelength as attributes, so
        // Secondary keeps its defaults. A missing ReferenceOrder marks the read as failed, but
        // reading continues.
        if (version == 1.0)
        {
          int i;
          if (RallazoXmlTools.ReadAttribute(nodeMethod, "ReferenceOrder", out i))
            Primary.Order = i;
          else
            b_ret = false;

          double d;
          if (RallazoXmlTools.ReadAttribute(nodeMethod, "ReferenceOrderCenterLambda_ang", out d))
            Primary.CentralLambda_ang = d;
        }
        else if (version == 2.0)
        {
          // Conversion from 2 parameters instance to new multiple parameters universe
          XmlNode nodeOrder = RallazoXmlTools.FindNode(nodeMethod, "ReferenceOrderMain", true);
          // Version 2.0 used ReferenceOrderMain and ReferenceOrderFar nodes and had one set of
          // detection settings under the method node.
          if (!Primary.XmlRead(nodeOrder))
            b_ret = false;
          nodeOrder = RallazoXmlTools.FindNode(nodeMethod, "ReferenceOrderFar", true);
          if (!Secondary.XmlRead(nodeOrder))
            b_ret = false;
          // The far order is forced to 52 whatever was read for it.
          Secondary.Order = 52;
          if (!Primary.ParamsAutoDetection.Read(nodeMethod))
            b_ret = false;
          // The secondary gets its own duplicate of the primary's detection settings, so later
          // edits to one do not change the other.
          Secondary.ParamsAutoDetection = Primary.ParamsAutoDetection.Duplicate() as StepParams_CalibrationParameters;
        }
        else // version 3.0 and later
        {
          // Any version other than 1.0 or 2.0 is parsed with the 3.0 layout written by XmlWrite.
          XmlNode nodeOrder = RallazoXmlTools.FindNode(nodeMethod, "PrimaryOrder", true);
          if (!Primary.XmlRead(nodeOrder))
            b_ret = false;
          nodeOrder = RallazoXmlTools.FindNode(nodeMethod, "SecondaryOrder", true);
          if (!Secondary.XmlRead(nodeOrder))
            b_ret = false;
        }

        // Reference lines are read for every version, and a failure here still keeps the order
        // settings already read.
        if (!ReferencesLines.ReadXml(nodeMethod))
          b_ret = false;
      }
      catch (Exception exc)
      {
        RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "eShel calibration detection parameters", exc.Message), LogLevel.Basic);
        return false;
      }

      return b_ret;
    }
  }

  /// <summary>
  /// parameters class for search of calibration arcs for Whoppshel
  /// </summary>
  public class ProcessStepParams_CalibrationDetection_Whoppshel : ProcessStepParams_CalibrationDetection_eShel
  {
    /// <summary>
    /// Replaces the inherited eShel orders with Whoppshel ones, 52 as primary and 80 as secondary,
    /// and takes its lines from the WHOPPSHEL entry when that entry exists. Otherwise the lines
    /// stay empty.
    /// </summary>
    public static ProcessStepParams_CalibrationDetection_Whoppshel Default() // Copie de eShel !!!
    {
      ProcessStepParams_CalibrationDetection_Whoppshel nr = new ProcessStepParams_CalibrationDetection_Whoppshel();

      nr.Primary = new ReferenceOrderDefinition(52 /*Reference order*/, ERallazoProcessType.Whoppshel);
      nr.Secondary = new ReferenceOrderDefinition(80/*Reference order*/, ERallazoProcessType.Whoppshel);

      if (AutoCalibrationParams.INSTANCE.ContainsKey(AutoCalibrationParams.WHOPPSHEL))
      {
        nr.ReferencesLines.Name = AutoCalibrationParams.WHOPPSHEL;
        nr.ReferencesLines.Lines = AutoCalibrationParams.INSTANCE[AutoCalibrationParams.WHOPPSHEL].Lines;
      }
      return nr;
    }

    public override ProcessStepParams CreateInstance()
    {
      // Returning the subclass here is what lets the inherited Duplicate, Copy and XML code work
      // on Whoppshel objects.
      return new ProcessStepParams_CalibrationDetection_Whoppshel();
    }

    public override ProcessStepParams Duplicate()
    {
      // The eShel Duplicate already copies the orders and lines; this override only casts the
      // result to the subclass.
      return base.Duplicate() as ProcessStepParams_CalibrationDetection_Whoppshel;
    }
  }

  /// <summary>
  /// echelle Physical calibration wavelength params classe
  /// </summary>
  public class ProcessStepParams_CalibX_Echelle : ProcessStepParams
  {
    /// <summary>
    /// Stored in XML as its integer value, so 1 is manual and 2 is automatic.
    /// </summary>
    public enum WavelengthCalibrationMethod
    {
      manual = 1,
      automatic = 2,
    };
    /// <summary>
    /// Only the current name is written; the old one is accepted when reading.
    /// </summary>
    public static readonly string XmlNodeId_old = "CalibrationX_eShel";
    public static readonly string XmlNodeId = "EchelleCalibrationX";

    public static bool IsNode(string node_name)
    {
      return node_name == XmlNodeId || node_name == XmlNodeId_old;
    }

    public ProcessStepParams_CalibX_Echelle.WavelengthCalibrationMethod Method = ProcessStepParams_CalibX_Echelle.WavelengthCalibrationMethod.automatic;
    public StepParams_CalibrationParameters Automatic = new StepParams_CalibrationParameters();

    /// <summary>
    /// Duplicate copies this flag, but it is not stored in XML, so XmlRead leaves it at its current
    /// value.
    /// </summary>
    public bool UseSpline = true;

    public static ProcessStepParams_CalibX_Echelle Default()
    {
      return new ProcessStepParams_CalibX_Echelle();
    }

    #region base class

    public override ERallazoStatus GetStatus()
    {
      // Only the automatic method reports Complete; manual gives Unknown.
      if (Method == WavelengthCalibrationMethod.automatic)
        return ERallazoStatus.Complete;
      else
        return ERallazoStatus.Unknown;
    }

    public override ProcessStepParams CreateInstance()
    {
      return new ProcessStepParams_CalibX_Echelle();
    }

    public override ProcessStepParams Duplicate()
    {
      ProcessStepParams_CalibX_Echelle step = base.Duplicate() as ProcessStepParams_CalibX_Echelle;
      step.Method = Method;
      // The automatic settings are duplicated rather than shared, so changing the copy leaves this
      // object's settings as they were.
      step.Automatic = this.Automatic.Duplicate() as StepParams_CalibrationParameters;
      step.UseSpline = this.UseSpline;
      return step;
    }

    /// <summary>
    /// ecriture en tant que noeud XML dans le fichier donne en parametre
    /// </summary>
    public override bool XmlWrite(XmlNode p_node)
    {
      bool b_ret = true;
      try
      {
        // global node
        XmlNode xn = RallazoXmlTools.FindNode(p_node, XmlNodeId, true);
        if (xn == null)
        {
          return false;
        }

        // Version 1.0 is the only layout XmlRead parses.
        RallazoXmlTools.SetAttribute(xn, "Version", "1.0", true);
        RallazoXmlTools.SetAttribute(xn, "Method", ((int)Method).ToString(), true);

        // The automatic settings are written directly under the step node, not in a child node of
        // their own.
        if (!Automatic.Write(xn))
        {
          return false;
        }
      }
      catch (Exception ex)
      {
        RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.echelleCalibX), ex.Message), LogLevel.Basic);
        return false;
      }
      return b_ret;
    }

    /// <summary>
    /// lecture XML module
    /// </summary>
    public override bool XmlRead(XmlNode p_node)
    {
      bool b_ret = true;
      try
      {
        // Looks for the current name first, then the old one; false is returned only when neither
        // node exists.
        XmlNode nodeModule = RallazoXmlTools.FindNode(p_node, XmlNodeId, false);
        if (nodeModule == null)
        {
          nodeModule = RallazoXmlTools.FindNode(p_node, XmlNodeId_old, false);
        }
        if (nodeModule == null)
        {
          return false;
        }

        double version = 0.0;
        RallazoXmlTools.ReadAttribute(nodeModule, "Version", out version);

        // Only version 1.0 is parsed; any other version leaves every field unchanged and still
        // returns true.
        if (version == 1.0)
        {
          int i;
          if (!RallazoXmlTools.ReadAttribute(nodeModule, "Method", out i))
          {
            b_ret = false;
          }
          else
          {
            // The integer is cast without a range check, so any value read is stored as the
            // method.
            Method = (WavelengthCalibrationMethod)i;
          }

          // Sessions in the older format hold a separate auto-method node as the first child. That
          // node is parsed through ProcessStepParams_CalibX_Echelle_Auto, and its detection
          // settings are taken over; otherwise the settings are read directly from the step node.
          if (ProcessStepParams_CalibX_Echelle_Auto.IsNode(nodeModule.FirstChild.Name))
          {
            // Pour compatibilite seances existantes : conversion ancienne version
            ProcessStepParams_CalibX_Echelle_Auto ex = new ProcessStepParams_CalibX_Echelle_Auto();
            if (!ex.XmlRead(nodeModule))
              b_ret = false;
            else
              Automatic = ex.AutoDetection;
          }
          else
          {
            if (!Automatic.Read(nodeModule))
            {
              b_ret = false;
            }
          }
        }
      }
      catch (Exception ex)
      {
        RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.echelleCalibX), ex.Message), LogLevel.Basic);
        return false;
      }
      return b_ret;
    }

    #endregion
  }

  /// <summary>
  /// single Order auto method parameters class
  /// </summary>
  public class ProcessStepParams_CalibrationX_SingleOrder_Auto : ProcessStepParams
  {
    public static readonly string ArchiveNodeName_CalibX_Alpy = "CalibX_Alpy";

    /// <summary>
    /// Also accepts the node names of StepParams_CalibrationParameters, because older archives
    /// stored the detection settings directly without the CalibX_Alpy wrapper.
    /// </summary>
    public static bool IsNodeName(string s)
    {
      bool b = s == ArchiveNodeName_CalibX_Alpy;
      if(!b)
      {
        b = StepParams_CalibrationParameters.IsNodeName(s);
      }
      return b;
    }

    #region properties

    public LinesSet ReferenceLines { get; set; }

    public StepParams_CalibrationParameters AutoDetection { get; set; }

    #endregion

    /// <summary>
    /// Prefers the ALPY_ABSOLUTE_THRESHOLD line set, then ALPY, and duplicates whichever entry it
    /// finds; with neither present, the lines stay the empty set made by the constructor.
    /// </summary>
    public static ProcessStepParams_CalibrationX_SingleOrder_Auto Default()
    {
      ProcessStepParams_CalibrationX_SingleOrder_Auto nr = new ProcessStepParams_CalibrationX_SingleOrder_Auto();
      if (AutoCalibrationParams.INSTANCE.ContainsKey(AutoCalibrationParams.ALPY_ABSOLUTE_THRESHOLD))
      {
        nr.ReferenceLines = AutoCalibrationParams.INSTANCE[AutoCalibrationParams.ALPY_ABSOLUTE_THRESHOLD].Duplicate();
      }
      else if (AutoCalibrationParams.INSTANCE.ContainsKey(AutoCalibrationParams.ALPY))
      {
        nr.ReferenceLines = AutoCalibrationParams.INSTANCE[AutoCalibrationParams.ALPY].Duplicate();
      }
      return nr;
    }

    #region constructor

    public ProcessStepParams_CalibrationX_SingleOrder_Auto()
    {
      // Both members start non-null, which IsEqual, Duplicate and the XML methods rely on.
      ReferenceLines = new LinesSet();
      AutoDetection = new StepParams_CalibrationParameters();
    }

    #endregion

    /// <summary>
    /// Equal only when obj is this type, the base fields match, and both the detection settings and
    /// the reference lines compare equal.
    /// </summary>
    public override bool IsEqual(object obj)
    {
      ProcessStepParams_CalibrationX_SingleOrder_Auto o = obj as ProcessStepParams_CalibrationX_SingleOrder_Auto;
      if (o == null)
        return false;
      if (!base.IsEqual(obj))
        return false;
      if (!AutoDetection.Equals(o.AutoDetection))
        return false;
      if (!ReferenceLines.Equals(o.ReferenceLines))
        return false;
      return true;
    }

    public override ProcessStepParams CreateInstance()
    {
      return new ProcessStepParams_CalibrationX_SingleOrder_Auto();
    }

    public override ProcessStepParams Duplicate()
    {
      ProcessStepParams_CalibrationX_SingleOrder_Auto nr = base.Duplicate() as ProcessStepParams_CalibrationX_SingleOrder_Auto;
      nr.ReferenceLines = ReferenceLines.Duplicate();
      nr.AutoDetection = AutoDetection.Duplicate() as StepParams_CalibrationParameters;
      return nr;
    }

    public override string ToString()
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder(7);

      sb.Append(" AutoDetection: " + AutoDetection.ToString());

      sb.Append(" Ref. lines: " + ReferenceLines.ToString());

      return sb.ToString();
    }

    public override ERallazoStatus GetStatus()
    {
      return ERallazoStatus.Complete;
    }

    public override bool XmlWrite(XmlNode p_node)
    {
      try
      {
        // Detection settings and lines go into separate AutoDetection and ReferenceLines child
        // nodes, which is the layout the final part of XmlRead expects. The result of
        // AutoDetection.Write is not checked.
        XmlNode nodeMethod = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_CalibX_Alpy, true);
        if (nodeMethod == null)
        {
          return false;
        }
        RallazoXmlTools.SetAttribute(nodeMethod, "Version", "1.0", true);

        XmlNode nodeAuto = RallazoXmlTools.FindNode(nodeMethod, "AutoDetection", true);
        AutoDetection.Write(nodeAuto);
        XmlNode nodeRef = RallazoXmlTools.FindNode(nodeMethod, "ReferenceLines", true);
        ReferenceLines.WriteXml(nodeRef);
      }
      catch (Exception exc)
      {
        RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "Alpy calibX auto parameters", exc.Message), LogLevel.Basic);
        return false;
      }
      return true;
    }

    public override bool XmlRead(XmlNode p_node)
    {
      RallazoRunningContext context = RallazoRunningContext.Instance;
      bool b_ret = true;
      try
      {
        // Without a CalibX_Alpy node, the archive is treated as an older layout whose detection
        // settings sit directly under p_node.
        XmlNode nodeMethod = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_CalibX_Alpy);
        if (nodeMethod == null) // Ancienne archive ??
        { // We must use default from A600 default step params
          XmlNode nodeAuto = StepParams_CalibrationParameters.FindNode(p_node); // look for a known node useful to check if Archive is ok
          if (nodeAuto == null)
            return false;

          if (!AutoDetection.Read(nodeAuto))
            return false;

          bool b = false;

          // In that older layout, the lines, if present at all, sit inside the detection node.
          XmlNode nodeRef = RallazoXmlTools.FindNode(nodeAuto, "ReferenceLines");
          if (nodeRef != null)
            if (ReferenceLines.ReadXml(nodeRef))
              b = true;

          if (!b) // Old archive and no existing A600/alpy reference
          { // Look if mission have references
            // With no lines in the archive, the Alpy600 process's default calibX step at key -1 is
            // consulted. A line set registered under the step's own line-set name is preferred,
            // then the step's own lines, and Default() is used in every other case.
            if (RallazoRunningContext.Instance.ProcessInventory.ContainsKey(RallazoProcessId.Alpy600))
            {
              ProcessReference pRef = RallazoRunningContext.Instance.ProcessInventory[RallazoProcessId.Alpy600];
              if (pRef == null)
                ReferenceLines = Default().ReferenceLines.Duplicate();
              else
              {
                ProcessStepParamsOrderDictionary dictOrders = pRef.Definition.ProcessStepDefaultParams;
                if (dictOrders.ContainsKey(-1) && dictOrders[-1].ContainsKey(ERallazoProcessStep.calibX))
                {
                  ProcessStepParams_CalibrationX_SingleOrder step = dictOrders[-1][ERallazoProcessStep.calibX] as ProcessStepParams_CalibrationX_SingleOrder;
                  if (step != null)
                  {
                    ProcessStepParams_CalibrationX_SingleOrder_Auto method = step.MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto;
                    if (AutoCalibrationParams.INSTANCE.ContainsKey(method.ReferenceLines.Name))
                    {
                      ReferenceLines = AutoCalibrationParams.INSTANCE[method.ReferenceLines.Name].Duplicate();
                    }
                    else
                    {
                      ReferenceLines = method.ReferenceLines.Duplicate();
                    }
                  }
                  else
                    ReferenceLines = Default().ReferenceLines.Duplicate();
                }
                else
                  ReferenceLines = Default().ReferenceLines.Duplicate();
              }
            }

            // we go to see instrument defaults of current session     
            if (context.ProcessInventory[context.Session.ProcessId].Definition.ProcessStepDefaultParams[-1].ContainsKey(ERallazoProcessStep.calibX))
            {
              // and load calib parameters       
              ProcessStepParams_CalibrationX_SingleOrder_Auto CalibXSpect = ((context.ProcessInventory[context.Session.ProcessId].Definition.ProcessStepDefaultParams[-1][ERallazoProcessStep.calibX]) as ProcessStepParams_CalibrationX_SingleOrder).MethodParams as ProcessStepParams_CalibrationX_SingleOrder_Auto;
              // The current session process's default calibX step at key -1 gives the final lines
              // on this path; when it has no such step, Default() is used instead.
              ReferenceLines = CalibXSpect.ReferenceLines.Duplicate();
            }
            else
              ReferenceLines = Default().ReferenceLines.Duplicate();
          }

          // The older-archive path returns true whether the lines came from the archive or from
          // defaults.
          return true;
        }

        // else ArchivedData exist
        double version = 0.0;
        // The version is read but does not change how the rest is parsed.
        RallazoXmlTools.ReadAttribute(nodeMethod, "Version", out version);
        {
          XmlNode nodeAuto = RallazoXmlTools.FindNode(nodeMethod, "AutoDetection");
          // The result of reading the detection settings is not checked; only a failure to read
          // the lines makes the method return false.
          AutoDetection.Read(nodeAuto);
          XmlNode nodeRef = RallazoXmlTools.FindNode(nodeMethod, "ReferenceLines");
          if (!ReferenceLines.ReadXml(nodeRef))
            b_ret = false;
        }
      }
      catch (Exception exc)
      {
        RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "Alpy calibX auto parameters", exc.Message), LogLevel.Basic);
        return false;
      }

      return b_ret;
    }
  }
}
