/*
 * Holds the results of an echelle processing run and keeps a status tree in STATUS_MGR that tracks
 * each step per order, basket and image. The results are the detected orders, per-order blaze and
 * X calibration results, the calibration detection, the instrumental response, a scale
 * coefficient, and per-basket, per-order stacked images and spectra. InitStatusManager builds the
 * basket-level steps and calls InitStepsWithOrders, which recreates the order-level steps with no
 * children. InitResults_Orders then gives each of those steps one child per order in a range, and
 * InitStatusImageCount sizes the basket nodes to the number of images in each basket. Duplicate,
 * Reset, XmlWrite and XmlRead each run the base class version first and then handle the
 * echelle-specific fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Status;
using MilaVio.Resources.Localization;


namespace MilaVio.Observation.Process.Results
{
  /// <summary>
  /// Extends ProcessResults; the base supplies STATUS_MGR, Images, HasCmos and
  /// ProcessResultsHeader, which the members below rely on.
  /// </summary>
  public class ProcessResults_Echelle : ProcessResults
  {
    /// <summary>
    /// Set to 0 by InitResults_Orders and Reset, copied by Duplicate, and stored as the
    /// "ScaleCoefficient" attribute of the echelle XML element.
    /// </summary>
    public double Scale_Coefficient;

    /// <summary>
    /// The folder value is joined to the file name as it is, with no separator added between them.
    /// </summary>
    public override string DefaultFileName { get { return MilaVio.Config.RallazoConfig.UserApplicationDataFolder + "DefaultProcessResults_Echelle.xml"; } }
    /// <summary>
    /// Reads and writes the Images entry under Calibration1: the getter returns null when there is
    /// no entry, and the setter replaces an existing entry or adds a new one. After Reset the
    /// getter returns an empty array, not null.
    /// </summary>
    public RallazoImageProcess[] ImagesCalibration { get { return ( Images.ContainsKey(BasketId.Calibration1 ) ? Images[BasketId.Calibration1] : null ) ; } set { if (Images.ContainsKey(BasketId.Calibration1)) Images[BasketId.Calibration1]=value; else Images.Add(BasketId.Calibration1, value); } }

    // Orders
    public ProcessStepResults_Orders Orders = new ProcessStepResults_Orders();
    // Blaze
    public Dictionary<int, ProcessStepResults_Blaze > Blaze = new Dictionary<int, ProcessStepResults_Blaze>();
    // CalibrationDetection
    public ProcessStepResults_EchelleCalibrationDetection CalibrationDetection = new ProcessStepResults_EchelleCalibrationDetection();
    // CalibrationX
    public Dictionary<int, ProcessStepResults_CalibrationX_SingleOrder> CalibrationX = new Dictionary<int, ProcessStepResults_CalibrationX_SingleOrder>();
    // InstrumentalResponse
    public Dictionary<int, RallazoImageProcess> InstrumentalResponse = new Dictionary<int, RallazoImageProcess>();

    // data related to stacked spectra:
    public Dictionary<BasketId, Dictionary<int ,RallazoImageProcess[]>> DicBasketOrderImage = new Dictionary<BasketId, Dictionary<int, RallazoImageProcess[]>>();
    /// <summary>
    /// InstrumentalResponse and these two dictionaries are in memory only: they are cleared by
    /// InitResults_Orders and Reset, replaced with empty dictionaries by Duplicate, and never
    /// written to or read from XML.
    /// </summary>
    public Dictionary<BasketId, Dictionary<int, RallazoImageProcess>> DicBasketOrderSpectrum = new Dictionary<BasketId, Dictionary<int, RallazoImageProcess>>();


    /// <summary>
    /// Runs the base setup first, then overrides its preprocess entry and adds the CMOS and
    /// order-related steps on top.
    /// </summary>
    public override void InitStatusManager(bool add_cmos_step)
    {
      base.InitStatusManager(add_cmos_step);

      // Orders detection (and Calibration Detection) are at Basket level:
      var calibratedImage = new ProcessStatusNode( EProcessStatusType.Step, ERallazoProcessStep.preprocess );
      calibratedImage.AddChild(BasketId.Object1, new ProcessStatusNode(EProcessStatusType.Basket, BasketId.Object1));
      calibratedImage.AddChild(BasketId.Calibration1, new ProcessStatusNode(EProcessStatusType.Basket, BasketId.Calibration1));
      // A clone is stored, so the local template is never shared with the manager.
      STATUS_MGR.Set(ERallazoProcessStep.preprocess, calibratedImage.Clone());

      // The CMOS step exists only when HasCmos is true; otherwise STATUS_MGR.Get for CMOS can come
      // back null, and InitStatusImageCount checks for that.
      if(HasCmos)
      {
        var cmosImage = new ProcessStatusNode(EProcessStatusType.Step, ERallazoProcessStep.CMOS );
        // Flat1 is a leaf here, while Object1 and Calibration1 are nodes that InitStatusImageCount
        // can later fill with images.
        cmosImage.AddChild(BasketId.Flat1, new ProcessStatusLeaf(EProcessStatusType.Basket, BasketId.Flat1));
        cmosImage.AddChild(BasketId.Object1, new ProcessStatusNode(EProcessStatusType.Basket, BasketId.Object1));
        cmosImage.AddChild(BasketId.Calibration1, new ProcessStatusNode(EProcessStatusType.Basket, BasketId.Calibration1));
        STATUS_MGR.Set(ERallazoProcessStep.CMOS, cmosImage.Clone(ERallazoProcessStep.CMOS)); //No image for child nodes: it makes no sense at currents steps.
      }

      // Order detection is a single leaf with no children, because it runs once per basket and not
      // once per order.
      STATUS_MGR.Set(ERallazoProcessStep.ordersDetection, new ProcessStatusLeaf(EProcessStatusType.Step, ERallazoProcessStep.ordersDetection));
      InitStepsWithOrders();
    }

    /// <summary>
    /// Removes each order-level step and then sets it again, so every call starts from empty nodes.
    /// Any per-order children added by an earlier InitResults_Orders are dropped.
    /// </summary>
    private void InitStepsWithOrders()
    {
      STATUS_MGR.Remove(ERallazoProcessStep.ordersSeparation);
      STATUS_MGR.Remove(ERallazoProcessStep.geometryEchelle);
      STATUS_MGR.Remove(ERallazoProcessStep.extraction);
      STATUS_MGR.Remove(ERallazoProcessStep.stack);
      STATUS_MGR.Remove(ERallazoProcessStep.blaze);
      STATUS_MGR.Remove(ERallazoProcessStep.echelleCalibDetection);
      STATUS_MGR.Remove(ERallazoProcessStep.echelleCalibX);
      STATUS_MGR.Remove(ERallazoProcessStep.echelleCalibIR);
      STATUS_MGR.Remove(ERallazoProcessStep.Scale);
      STATUS_MGR.Remove(ERallazoProcessStep.Crop);
      STATUS_MGR.Remove(ERallazoProcessStep.echelleFinal);
      
      STATUS_MGR.Set(ERallazoProcessStep.ordersSeparation, new ProcessStatusNode( EProcessStatusType.Step, ERallazoProcessStep.ordersSeparation ));
      STATUS_MGR.Set(ERallazoProcessStep.geometryEchelle, new ProcessStatusNode( EProcessStatusType.Step, ERallazoProcessStep.geometryEchelle ));
      STATUS_MGR.Set(ERallazoProcessStep.extraction, new ProcessStatusNode( EProcessStatusType.Step, ERallazoProcessStep.extraction ));
      STATUS_MGR.Set(ERallazoProcessStep.stack, new ProcessStatusNode( EProcessStatusType.Step, ERallazoProcessStep.stack ));
      STATUS_MGR.Set(ERallazoProcessStep.blaze, new ProcessStatusNode( EProcessStatusType.Step, ERallazoProcessStep.blaze ));
      
      var calibDetection = new ProcessStatusNode(EProcessStatusType.Step, ERallazoProcessStep.echelleCalibDetection);
      // Calibration detection always gets exactly two fixed order leaves, keyed 1 and 2, whatever
      // order range is used later.
      calibDetection.AddChild(1,new ProcessStatusLeaf(EProcessStatusType.Order,1));
      calibDetection.AddChild(2,new ProcessStatusLeaf(EProcessStatusType.Order,2));
      STATUS_MGR.Set(ERallazoProcessStep.echelleCalibDetection, calibDetection );
      
      STATUS_MGR.Set(ERallazoProcessStep.echelleCalibX, new ProcessStatusNode( EProcessStatusType.Step, ERallazoProcessStep.echelleCalibX ));
      STATUS_MGR.Set(ERallazoProcessStep.echelleCalibIR, new ProcessStatusNode( EProcessStatusType.Step, ERallazoProcessStep.echelleCalibIR ));
      STATUS_MGR.Set(ERallazoProcessStep.Scale, new ProcessStatusNode( EProcessStatusType.Step, ERallazoProcessStep.Scale ));
      STATUS_MGR.Set(ERallazoProcessStep.Crop, new ProcessStatusNode( EProcessStatusType.Step, ERallazoProcessStep.Crop ));
      STATUS_MGR.Set(ERallazoProcessStep.echelleFinal, new ProcessStatusNode( EProcessStatusType.Step, ERallazoProcessStep.echelleFinal ));
    }

    /// <summary>
    /// Looks up by key in Orders. Returns false both when the key is absent and when the stored
    /// entry is null.
    /// </summary>
    public bool GetDetectedOrders(int index, out ProcessStepResults_OrderDetection order)
    {
      if( ! Orders.ContainsKey(index) ) order = null;
      else order = Orders[index];
      return (order != null);
    }

    /// <summary>
    /// Searches the values by DetectedIndex, not by dictionary key, in a linear scan. If several
    /// entries share the index, the first one in Orders' enumeration order is returned.
    /// </summary>
    public bool FindDetectedOrderFromIndex(int index, out ProcessStepResults_OrderDetection order)
    {
      foreach(var o in Orders.Values)
      {
        if(o.DetectedIndex == index)
        {
          order = o;
          return true;
        }
      }
      order = null;
      return false;
    }
    
    /// <summary>
    /// -1 is the not-found sentinel, so an entry whose Order is itself -1 is also reported as
    /// missing.
    /// </summary>
    public bool GetDetectedOrderPhysicalOrder(int index, out int order)
    {
      if(!Orders.ContainsKey(index)) order = -1;
      else order = Orders[index].Order;
      return (order != -1);
    }

    /// <summary>
    /// Clears all per-order results, rebuilds the order-level steps, and gives each of them one
    /// child per order from order_min to order_max inclusive. For example, 30 and 35 give six
    /// children per step, and order_min greater than order_max gives none. The baskets must contain
    /// Object1 and Calibration1, or the dictionary lookups below throw KeyNotFoundException.
    /// </summary>
    public void InitResults_Orders(int order_min, int order_max, RallazoBasketArray baskets)
    {
      Blaze.Clear();
      CalibrationX.Clear();
      InstrumentalResponse.Clear();
      Scale_Coefficient = 0;

      InitStepsWithOrders();

      DicBasketOrderImage.Clear();
      DicBasketOrderSpectrum.Clear();

      #region Definition of status templates

      // One template per basket: an image node sized to that basket's image count, wrapped in a
      // basket node keyed by the basket id.
      var basketImageStatuses = new Dictionary<BasketId, ProcessStatusNode>(baskets.Count);
      var orderBasketStatuses = new Dictionary<BasketId, ProcessStatusNode>(baskets.Count);

      foreach (var o in baskets.Values)
      {
        basketImageStatuses.Add(o.Header.Id, ProcessStatusNode.CreateImageNode(o.Count));
        orderBasketStatuses.Add(o.Header.Id, new ProcessStatusNode(EProcessStatusType.Basket, o.Header.Id, EProcessStatusType.Image , basketImageStatuses[o.Header.Id]));
      }

      // Templates are built with order 0 and given the real order number when they are cloned in
      // the loop.
      var cmosDetection = new ProcessStatusNode(EProcessStatusType.Order, 0); //Used at Order level.
      cmosDetection.AddChild(BasketId.Object1, new ProcessStatusLeaf(EProcessStatusType.Basket, BasketId.Object1 ));

      var orderDetection = new ProcessStatusNode(EProcessStatusType.Order, 0, BasketId.Object1, new ProcessStatusLeaf(EProcessStatusType.Basket, BasketId.Object1)); //Used at Order level.
      orderDetection.AddChild(BasketId.Object1, new ProcessStatusLeaf(EProcessStatusType.Basket, BasketId.Object1 ));
      orderDetection.AddChild(BasketId.Calibration1, new ProcessStatusLeaf(EProcessStatusType.Basket, BasketId.Calibration1 ));

      var calibrationStatus = new ProcessStatusNode(EProcessStatusType.Order, 0); //Used at Order level.
      // The basket subtrees are cloned, so each template gets its own copy and does not share
      // nodes with the others.
      calibrationStatus.AddChild(BasketId.Object1, orderBasketStatuses[BasketId.Object1].Clone() );

      var order = new ProcessStatusNode(EProcessStatusType.Order, 0 ); // Used at Order level.
      order.AddChild(BasketId.Object1, orderBasketStatuses[BasketId.Object1].Clone() );
      order.AddChild(BasketId.Calibration1, orderBasketStatuses[BasketId.Calibration1].Clone() );

      var extract = new ProcessStatusNode(EProcessStatusType.Order, 0 ); // Used at Order level.
      extract.AddChild(BasketId.Flat1, new ProcessStatusLeaf(EProcessStatusType.Basket, BasketId.Flat1));
      extract.AddChild(BasketId.Object1, orderBasketStatuses[BasketId.Object1].Clone() );
      extract.AddChild(BasketId.Calibration1, orderBasketStatuses[BasketId.Calibration1].Clone() );

      #endregion

      // Calibration detection is not cleared here, so it keeps its two fixed leaves instead of
      // getting per-order children.
      STATUS_MGR.Get(ERallazoProcessStep.ordersSeparation).Children.Clear();
      STATUS_MGR.Get(ERallazoProcessStep.geometryEchelle).Children.Clear();
      STATUS_MGR.Get(ERallazoProcessStep.extraction).Children.Clear();
      STATUS_MGR.Get(ERallazoProcessStep.stack).Children.Clear();
      STATUS_MGR.Get(ERallazoProcessStep.blaze).Children.Clear();
      STATUS_MGR.Get(ERallazoProcessStep.echelleCalibX).Children.Clear();
      STATUS_MGR.Get(ERallazoProcessStep.echelleCalibIR).Children.Clear();
      STATUS_MGR.Get(ERallazoProcessStep.Scale).Children.Clear();
      STATUS_MGR.Get(ERallazoProcessStep.Crop).Children.Clear();
      STATUS_MGR.Get(ERallazoProcessStep.echelleFinal).Children.Clear();

      // Extraction-type steps use CloneFillingImage so their basket nodes get image children for
      // order i. Stack, blaze and X calibration use the Object1/Calibration1 leaf template. The
      // later steps use the Object1-only template.
      for (int i = order_min; i <= order_max; i++)
      {
        STATUS_MGR.Get(ERallazoProcessStep.ordersSeparation).AddChild(i, extract.CloneFillingImage(i, baskets));
        STATUS_MGR.Get(ERallazoProcessStep.geometryEchelle).AddChild(i, extract.CloneFillingImage(i, baskets));
        STATUS_MGR.Get(ERallazoProcessStep.extraction).AddChild(i, extract.CloneFillingImage(i, baskets));
        STATUS_MGR.Get(ERallazoProcessStep.stack).AddChild(i, orderDetection.Clone(i));
        STATUS_MGR.Get(ERallazoProcessStep.blaze).AddChild(i, orderDetection.Clone(i));
        STATUS_MGR.Get(ERallazoProcessStep.echelleCalibX).AddChild(i, orderDetection.Clone(i));
        STATUS_MGR.Get(ERallazoProcessStep.echelleCalibIR).AddChild(i, cmosDetection.Clone(i));
        STATUS_MGR.Get(ERallazoProcessStep.Scale).AddChild(i, cmosDetection.Clone(i));
        STATUS_MGR.Get(ERallazoProcessStep.Crop).AddChild(i, cmosDetection.Clone(i));
        STATUS_MGR.Get(ERallazoProcessStep.echelleFinal).AddChild(i, cmosDetection.Clone(i));
      }
    }

    /// <summary>
    /// Calls the base first, then sizes the basket nodes of the listed steps by their basket's
    /// image count. Order separation is not in the list.
    /// </summary>
    public override void InitStatusImageCount(RallazoBasketArray basket_array)
    {
      base.InitStatusImageCount(basket_array);

      foreach (var node in new[]
      {
        STATUS_MGR.Get(ERallazoProcessStep.preprocess),
        STATUS_MGR.Get(ERallazoProcessStep.CMOS),
        STATUS_MGR.Get(ERallazoProcessStep.geometryEchelle),
        STATUS_MGR.Get(ERallazoProcessStep.extraction),
        STATUS_MGR.Get(ERallazoProcessStep.stack),
        STATUS_MGR.Get(ERallazoProcessStep.blaze),
        STATUS_MGR.Get(ERallazoProcessStep.echelleCalibX),
        STATUS_MGR.Get(ERallazoProcessStep.echelleCalibIR),
        STATUS_MGR.Get(ERallazoProcessStep.Scale),
        STATUS_MGR.Get(ERallazoProcessStep.Crop),
        STATUS_MGR.Get(ERallazoProcessStep.echelleFinal)
      })
      {
        // Skips steps that are absent, such as CMOS without HasCmos, and steps that have no
        // children yet.
        if (node != null && node.Children.Count > 0)
        {
          foreach (var child in node.Children.Values)
          {
            // Leaves cannot hold images, so only nodes are filled.
            if (child is ProcessStatusNode)
            {
              var currentNode = (ProcessStatusNode)child;
              switch (currentNode.ElementType.Value)
              {
                // An order child holds basket nodes, so each of those baskets is filled with
                // images one level down.
                case EProcessStatusType.Order:
                  {
                    foreach (var orderChild in currentNode.Children.Values)
                    {
                      if (orderChild is ProcessStatusNode)
                      {
                        ((ProcessStatusNode)orderChild).FillBasketWithImages(
                          basket_array[(BasketId)((ProcessStatusNode)orderChild).ElementId].Count);
                      }
                    }
                    break;
                  }
                // Basket children sit directly under the step, as in preprocess and CMOS, and are
                // filled directly.
                case EProcessStatusType.Basket:
                  {
                    currentNode.FillBasketWithImages(
                      basket_array[(BasketId)currentNode.ElementId].Count);
                    break;
                  }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns a new, empty instance of the concrete type.
    /// </summary>
    public override ProcessResults CreateInstance()
    {
      return new ProcessResults_Echelle();
    }

    /// <summary>
    /// Blaze and CalibrationX are copied one entry at a time with each entry's own Duplicate. They
    /// are cleared first, so adding entries cannot collide with keys already in the copy.
    /// </summary>
    public override ProcessResults Duplicate()
    {
      var res = (ProcessResults_Echelle)base.Duplicate();

      res.Blaze.Clear();
      foreach (var k in Blaze.Keys)
      {
        res.Blaze.Add(k,Blaze[k].Duplicate());
      }

      res.CalibrationX.Clear();
      foreach (var k in CalibrationX.Keys)
      {
        res.CalibrationX.Add(k, CalibrationX[k].Duplicate());
      }
      // CalibrationDetection is copied into the existing object of the result, while Orders is
      // replaced by its own duplicate.
      res.CalibrationDetection.Copy(CalibrationDetection);
      res.Orders = Orders.Duplicate();
      res.Scale_Coefficient = Scale_Coefficient;

      // The instrumental response and the stacked images and spectra start out empty in the copy.
      res.InstrumentalResponse = new Dictionary<int, RallazoImageProcess>();

      res.DicBasketOrderImage=new Dictionary<BasketId, Dictionary<int, RallazoImageProcess[]>>();
      res.DicBasketOrderSpectrum = new Dictionary<BasketId, Dictionary<int, RallazoImageProcess>>();

      return res;
    }

    /// <summary>
    /// Also replaces CalibrationDetection with a new object instead of clearing it. Orders is not
    /// touched here.
    /// </summary>
    public override void Reset()
    {
      base.Reset();
      Scale_Coefficient = 0;
      ImagesCalibration = new RallazoImageProcess[0];
      Blaze.Clear();
      CalibrationDetection= new ProcessStepResults_EchelleCalibrationDetection();
      CalibrationX.Clear();
      InstrumentalResponse.Clear();
      DicBasketOrderImage.Clear();
      DicBasketOrderSpectrum.Clear();
    }

    /// <summary>
    /// Stops and returns false if the base write fails. Any exception after that is logged and
    /// turned into a false return.
    /// </summary>
    public override bool XmlWrite(XmlNode p_xmlRootNode)
    {
      if( ! base.XmlWrite(p_xmlRootNode) ) return false;

      bool res = true;

      try
      {
        // FindNode is called with true here, but with false in XmlRead.
        XmlNode elNode = RallazoXmlTools.FindNode(p_xmlRootNode, ProcessResultsHeader, true);
        if(elNode == null) return false;

        //create node :
        elNode = RallazoXmlTools.FindNode(elNode, "Echelle", true);
        // XmlRead compares this version with 1 to decide which name the calibration detection node
        // has.
        RallazoXmlTools.SetAttribute(elNode, "Version", "3.0", true);

        Orders.XmlWrite(elNode);

        XmlNode calibRefNode = RallazoXmlTools.FindNode(elNode, "CalibrationDetection", true);
        CalibrationDetection.XmlWrite(calibRefNode);

        // Calibration
        XmlNode calX = RallazoXmlTools.FindNode(elNode, "CalibX_Orders", true);
        // Each calibration entry is written under a child whose name is built from its order key;
        // XmlRead reverses this with OrderIdentifier.GetIndex.
        foreach(var order in CalibrationX.Keys)
        {
          XmlNode orderNode = RallazoXmlTools.FindNode(calX, OrderIdentifier.Generate(order), true);
          CalibrationX[order].XmlWrite(orderNode);
        }

        // Scale
        RallazoXmlTools.SetAttribute(elNode, "ScaleCoefficient", Scale_Coefficient, true);

      }
      catch (Exception e)
      {
        RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessResults_Echelle", e.Message), LogLevel.Basic, false);
        return false;
      }

      return res; 
    }

    /// <summary>
    /// Reads what XmlWrite stores. Returns false when the base read fails, when the header or
    /// echelle element is missing, when the orders fail to read, or when an exception is thrown.
    /// </summary>
    public override bool XmlRead(XmlNode p_xmlNodeRoot)
    {
      bool res = true;

      if( ! base.XmlRead(p_xmlNodeRoot) ) return false;

      try
      {
        XmlNode elNode = RallazoXmlTools.FindNode(p_xmlNodeRoot, ProcessResultsHeader, false);

        if (elNode == null) return false;

        XmlNode specEl = RallazoXmlTools.FindNode(elNode, "Echelle", false);
        // Data stored under the "eShel" element name is accepted too.
        if (specEl == null) specEl = RallazoXmlTools.FindNode(elNode, "eShel", false);

        if( specEl  == null ) return false;


        double version;
        RallazoXmlTools.ReadAttribute(specEl,"Version",out version);


        // Version 1 stores calibration detection as "CalibX_Reference"; any other value, such as
        // 3.0, uses "CalibrationDetection". If the node is missing, the current value is kept.
        XmlNode refNode = RallazoXmlTools.FindNode(specEl, version == 1 ? "CalibX_Reference" : "CalibrationDetection", false);
        if (refNode != null)
        {
          CalibrationDetection.XmlRead(refNode);
        }

        XmlNode calibX = RallazoXmlTools.FindNode(specEl, "CalibX_Orders", false);
        if (calibX != null)
        {
          // The existing calibration entries are dropped only when a "CalibX_Orders" node exists.
          CalibrationX.Clear();
          foreach (XmlNode calibXO in calibX.ChildNodes)
          {
            int key = OrderIdentifier.GetIndex(calibXO.Name);
            // If two child nodes map to the same key, the first one read is kept. Entries whose
            // read fails are skipped.
            if (!CalibrationX.ContainsKey(key))
            {
              var spe = new ProcessStepResults_CalibrationX_SingleOrder();
              if (spe.XmlRead(calibXO)) CalibrationX.Add(key, spe);
            }
          }
        }

        // Orders is emptied before reading. A failed orders read marks the result false, but the
        // scale coefficient is still read below.
        Orders.Clear();
        if (!Orders.XmlRead(specEl)) res = false;

        // Scale
        RallazoXmlTools.ReadAttribute(specEl, "ScaleCoefficient", out Scale_Coefficient);

        return res; 
      }
      catch (Exception e)
      {
        RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcess_XmlRead_error, e.Message), LogLevel.Basic, false);
        return false;
      }
    }

  }
}
