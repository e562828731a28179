/*
 * Keeps response-computation parameters per spectral order in a dictionary, with key -1 as the
 * default entry, along with the Balmer line and telluric range definitions and the files they come
 * from. Reset reloads both definitions and rebuilds the default plus one copy per order.
 * GetParameters hands back the stored entry when it is flagged custom; otherwise it returns a copy
 * of the default, rescaled for the requested order. Save writes every entry and both definition
 * filenames to XML. Load reads them back into the existing dictionary rather than clearing it.
 * Both report failure through a bool instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Observation.Process.Step.CalibY.ResponseBuilder.LinesRemoval;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
  public class ResponseCalculatorParameters
  {
    /// <summary>
    /// When UserContextFolder is null, the ?. yields null, and the concatenation leaves only the
    /// bare file name with its leading backslash.
    /// </summary>
    public static readonly string DefaultFilename = RallazoConfig.INSTANCE.UserContextFolder?.ToString() + "\\ResponseParameters.xml";

    /// <summary>
    /// Key -1 is the default entry and every other key is an order number; GetParameters and
    /// BalmerSpectralRanges index -1 directly, so Reset or Load must have filled it first.
    /// </summary>
    public Dictionary<int, ResponseCalculatorOrderParameters> Parameters = new Dictionary<int, ResponseCalculatorOrderParameters>();
    public bool ShowFullWavelengthRange = false;

    // BALLEMR
    public string BalmerLinesFilename = Balmer.DEFAULT_FILENAME;
    public Balmer BalmerLines { get; set; } = new Balmer();

    // LINES
    public string TelluricRangesFilename = Telluric.DEFAULT_FILENAME;
    public Telluric TelluricRangesDef { get; set; } = new Telluric();

    public bool GetParameters(int order, int reference_order,
                                out bool use_custom_parameters, out ResponseCalculatorOrderParameters parameters)
    {
      if (!Parameters.ContainsKey(order))
      {
        use_custom_parameters = false;
        parameters = Parameters[-1];
        return false; // should never happen. default params for all orders should exist
      }

      // A custom entry is returned as the stored instance itself, so changes made by the caller go
      // straight into the dictionary.
      parameters = Parameters[order];
      use_custom_parameters = parameters.UseCustomParameters;

      if (!use_custom_parameters) // done on default parameters : update Balmer lines width according to the new order id.
      {
        // the broader the spectral line, the smaller the order; we divide by the order ratio to compensate
        parameters = Parameters[-1].Duplicate();
        // This works on a duplicate, so the stored default keeps its coefficient; e.g. a default
        // of 3 with reference_order 40 and order 60 gives 3*40/60 = 2 for this order.
        parameters.BalmerLinesWidthCoefficient = parameters.BalmerLinesWidthCoefficient * reference_order / order;
      }
      return true;
    }

    /// <summary>
    /// Uses the default entry's coefficient as is, without the per-order scaling GetParameters
    /// applies.
    /// </summary>
    public SpectralRanges BalmerSpectralRanges => BalmerLines.GetSpectralRanges(Parameters[-1].BalmerLinesWidthCoefficient);

    /// <summary>
    /// Each order from order_min to order_max inclusive gets its own Duplicate of the default, so
    /// changing one order leaves the others unchanged; if order_min &gt; order_max, only the -1
    /// entry is left.
    /// </summary>
    public void Reset(int order_min, int order_max)
    {
      // reset currently used telluric ranges
      TelluricRangesDef.Load();
      // same for balmer lines
      BalmerLines.Load();

      Parameters.Clear();

      ResponseCalculatorOrderParameters defaultParameters = new ResponseCalculatorOrderParameters();
      Parameters.Add(-1, defaultParameters);
      for (int order = order_min; order <= order_max; order++)
      {
        Parameters.Add(order, defaultParameters.Duplicate());
      }
    }

    /// <summary>
    /// Restores the telluric definition and writes it to the current TelluricRangesFilename; any
    /// exception is logged and swallowed.
    /// </summary>
    public void ResetTelluricList()
    {
      try
      {
        TelluricRangesDef.Reset();
        TelluricRangesDef.Save(TelluricRangesFilename);
      }
      catch (Exception e)
      {
        RallazoLogger.LogError(e.Message, LogLevel.Basic, true);
      }
    }

    /// <summary>
    /// Unlike ResetTelluricList, this has no catch, so a failing Reset or Save reaches the caller.
    /// </summary>
    public void ResetBalmerLines()
    {
      BalmerLines.Reset();
      BalmerLines.Save(BalmerLinesFilename);
    }

    public bool Save(string filename)
    {
      try
      {
        bool successful = true;

        // MAIN
        XmlDocument xmlDoc = RallazoXmlTools.CreateXmlDoc();
        XmlNode xmlMainNode = RallazoXmlTools.AddElemWithAttribute(xmlDoc, "ResponseComputingParameters", "Version", 1d);

        // SAVE EACH ORDER
        XmlNode xmlOrdersNode = RallazoXmlTools.AddElemWithAttribute(xmlMainNode, "Orders", "Version", 1d);
        // Writes every key including -1, each as an Order element whose Order attribute carries
        // the key, so Load can restore the default entry too.
        foreach (int order_id in Parameters.Keys)
        {
          XmlNode xmlOrderNode = RallazoXmlTools.AddElemWithAttribute(xmlOrdersNode, "Order", "Version", 1d);
          RallazoXmlTools.SetAttribute(xmlOrderNode, "Order", order_id, true);
          Parameters[order_id].Write(xmlOrderNode);
        }

        // SAVE PATHS
        RallazoXmlTools.SetAttribute(RallazoXmlTools.AddElemWithAttribute(xmlMainNode, "balmer", "Version", 1d), "filename", BalmerLinesFilename, true);
        RallazoXmlTools.SetAttribute(RallazoXmlTools.AddElemWithAttribute(xmlMainNode, "telluric", "Version", 1d), "filename", TelluricRangesFilename, true);

        xmlDoc.Save(filename);
        return successful;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Returns false without touching anything when the file, the root node or the Orders node is
    /// missing; any exception is logged and also gives false.
    /// </summary>
    public bool Load(string filename)
    {
      try
      {
        bool successful = true;
        if (!File.Exists(filename)) return false;

        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.Load(filename);

        XmlNode xmlMainNode = RallazoXmlTools.FindNode(xmlDoc, "ResponseComputingParameters", false);
        if (xmlMainNode == null) return false;

        // LOAD ALL ORDERS
        XmlNode xmlOrdersNode = RallazoXmlTools.FindNode(xmlMainNode, "Orders", false);
        if (xmlOrdersNode == null) return false;
        foreach (XmlNode xmlOrderNode in xmlOrdersNode.ChildNodes)
        {
          int order_id;
          RallazoXmlTools.ReadAttribute(xmlOrderNode, "Order", out order_id);
          ResponseCalculatorOrderParameters parameters = new ResponseCalculatorOrderParameters();
          // An order whose Load fails marks the whole result as failed, but the loop carries on;
          // orders absent from the file keep their current entries.
          if (!parameters.Load(xmlOrderNode)) successful = false;
          else if (!Parameters.ContainsKey(order_id)) Parameters.Add(order_id, parameters);
          else Parameters[order_id] = parameters;
        }

        // KEY LINE RANGES
        XmlNode xmlBalmerPath = RallazoXmlTools.FindNode(xmlMainNode, "balmer", false);
        // Both path nodes are optional and an absent node leaves the filename as it was; only the
        // names are read here, and the definitions themselves are not reloaded.
        if (xmlBalmerPath != null && !RallazoXmlTools.ReadAttribute(xmlBalmerPath, "filename", out BalmerLinesFilename)) successful = false;
        XmlNode xmlTelluricPath = RallazoXmlTools.FindNode(xmlMainNode, "telluric", false);
        if (xmlTelluricPath != null && !RallazoXmlTools.ReadAttribute(xmlTelluricPath, "filename", out TelluricRangesFilename)) successful = false;

        RallazoLogger.LogInfo(RallazoStrings.ResponseParametersLoadingSuccess, LogLevel.Expert, false);
        return successful;
      }
      catch (Exception e)
      {
        RallazoLogger.LogError(string.Format(RallazoStrings.ResponseParametersLoadingFailure, e.Message), LogLevel.Basic, false);
        return false;
      }
    }
  }
}
