/*
 * Wraps a USIS device model for the Rallazo device framework. It connects over IP or serial,
 * starting a simulator window for IP when UsisSimulatorManager.GetSimulator returns false. It
 * reads and writes properties through orders, runs acquisitions and saves or loads the device as
 * XML. Every exchange goes through RequestOrder, which admits one request at a time and calls
 * RequestReply; RequestReply sends the order and polls until OnUsisFramesReceived stores a reply
 * and sets AnswerReceived. Parsed replies update the device model, which RequestOrder checks for
 * the requested value and Run clones into its results. CommunicationManager is created in
 * ConnectToDevice, so a connection must succeed before any order is sent.
 */
using MilaVio.Device.USIS.Com;
using MilaVio.Device.USIS.Simulator;
using MilaVio.Common.Com;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

using System.Diagnostics;
using System.Windows.Controls;
using USIS;
using USIS.Message;
using USIS.Property;
using USIS.Property.Base;


using OxyPlot;
using OxyPlot.Axes;


namespace MilaVio.Device.USIS
{
  public class RallazoDevice_USIS : RallazoDevice
  {
    #region Properties

    /// <summary>
    /// Created in ConnectToDevice for IP or Serial connexions; every order and reboot is sent
    /// through it.
    /// </summary>
    public IUSIS_ComMgr CommunicationManager;

    public USIS_Device Device { get; set; }

    public override string GetFilename(int device_num)
    {
      // Device number 2 gives "USIS_2.xml".
      return string.Format("USIS_{0}.xml", device_num);
    }

    #endregion

    #region Private fields
    /// <summary>
    /// Restarted at each send in RequestReply and stopped by the next received frame; the elapsed
    /// time is only written to the console.
    /// </summary>
    Stopwatch _stopwatch_request = new Stopwatch();
    #endregion

    #region Constructor

    public RallazoDevice_USIS() : base(ERallazoDeviceType.Usis)
    {
      Device = new USIS_Device();
    }

    /// <summary>
    /// Copies only the USIS_Device model into a fresh instance, so connection state and the
    /// communication manager are not carried over. ConnectToDevice hands this copy to the simulator
    /// as its source.
    /// </summary>
    public RallazoDevice_USIS Duplicate()
    {
      return new RallazoDevice_USIS() { Device = Device.Duplicate() };
    }
    #endregion

    #region RallazoDevice_USIS methods
    public void SetConnexionInfo(IConnexionParameters connexion)
    {
      // ConnectToDevice returns false while these parameters are null, so this must be called
      // before Connect.
      DetectedInfo.ConnexionParameters = connexion;
    }
    #endregion

    #region RallazoDevice methods
    public override bool Connect(DetectedDeviceItem p_inDeviceId, bool show_connexion_dialog = false)
    {
      return base.Connect(p_inDeviceId, show_connexion_dialog);
    }

    protected override bool ConnectToDevice(DetectedDeviceItem p_inDeviceId)
    {
      base.ConnectToDevice(p_inDeviceId);

      if (DetectedInfo.ConnexionParameters == null)
        return false;

      /// Start simulator
      WinUsisSimulator _simulator;
      // For an IP connexion, when GetSimulator returns false, the simulator it hands out gets a
      // copy of this device and is shown and started. The port it reports then overwrites the IP
      // parameters' port, so the communication manager below connects to it.
      if ((p_inDeviceId.ConnexionParameters.CONNEXION_TYPE == ConnexionType.IP) &&
          (UsisSimulatorManager.GetSimulator(Device.Name, out _simulator) == false))
      {
        _simulator.SetSource(Duplicate());

        _simulator.Show();
        int port = 0;
        // If the simulator cannot start, it is closed and removed from the manager, and the
        // connection fails.
        if (_simulator.Start(out port) == false)
        {
          _simulator.Close();
          UsisSimulatorManager.Remove(Device.Name);
          return false;
        }
        (p_inDeviceId.ConnexionParameters as ConnexionParameters_IP).Port = port;
      }

      //Init communication
      switch (p_inDeviceId.ConnexionParameters.CONNEXION_TYPE)
      {
        // Other connexion types create no manager, so the method returns false below unless a
        // manager was already set.
        case ConnexionType.IP:      CommunicationManager = new USIS_IpComMgr(); break;
        case ConnexionType.Serial:  CommunicationManager = new USIS_SerialComMgr();  break;
      }

      if (CommunicationManager != null)
      {
        // Received frames go to OnUsisFramesReceived, which releases the wait in RequestReply.
        CommunicationManager.FramesReceived += OnUsisFramesReceived;
        Connected = CommunicationManager.Connect(p_inDeviceId.ConnexionParameters);

        if (Connected)
        { // init all device properties
          // Reads every property once so the model starts from the device's values. Each Get
          // blocks until it is answered or times out, and a failed read does not change the
          // connection result.
          foreach (USIS_Property prop in Device.Properties.Values)
            RequestOrder(USIS_OrderMessage.Create(EUSIS_Command.Get, prop.UsisName), false);
        }

        return Connected;
      }
      return false;
    }

    public override void Disconnect()
    {
      CommunicationManager?.Disconnect();
      Connected = false;
      UsisSimulatorManager.Remove(Device.Name);
    }

    public override IDeviceResults Run(IDeviceParams p_params)
    {
      // Starts as succeeded; only a failed write clears it, while a stop or the end of the list
      // leaves it true.
      UsisResults results = new UsisResults() { Succeeded = true };

      UsisParams usis_params = p_params as UsisParams;
      // Any other parameter type yields a plain DeviceResults instead of UsisResults.
      if (usis_params == null)
        return new DeviceResults() /* Error results */;

      foreach (string usis_property in usis_params.Properties.Keys.ToList())
      {
        USIS_Property usis_parameter = usis_params.Properties[usis_property];

        // Only properties with the acquisition usage are written; the others are logged and skipped.
        if (usis_parameter.ParameterUsage.Contains(EUSIS_Usage.acquisition) == false)
        {
          RallazoLogger.LogWarning( string.Format( Resources.Localization.RallazoStrings.UsisNonAcquisitionParametersWarning, usis_property), LogLevel.Basic, false );
          continue;
        }

        USIS_OrderMessage message = USIS_OrderMessage.Create(EUSIS_Command.Set, usis_parameter.UsisName, EUSIS_Attribute.Value, usis_parameter.GetAttributeValue(EUSIS_Attribute.Value));
        // A failed write marks the run failed and skips the remaining properties.
        if (RequestOrder(message, false) == false)
        {
          results.Succeeded = false;
          break;
        }

        // Properties with a fit key name are recorded as a clone of the device model's property,
        // which holds the value read back from the device, keyed by the parameter's Name.
        if (usis_parameter.FitKeyname.Length > 0)
        {
          results.Properties.Add(usis_parameter.Name, Device.Properties[usis_property].Clone());
        }
        // Refreshed after each successful write, so when the loop ends it marks the last one.
        results.dtEnded = DateTime.Now;


        // Set by a Stop order that arrived during the write; the run ends after this property with
        // Succeeded still true.
        if (StopRequest)
          break;
      }

      return results;
    }

    /// <summary>
    /// Sends one order and waits for its reply. Returns optional when another request is already
    /// running. A Stop order for the busy property or for "ALL" sets StopRequest instead, which
    /// ends the running wait loop.
    /// </summary>
    public bool RequestOrder(USIS_OrderMessage order_message, bool optional = false)
    {
      // The busy check and the setting of _requestInProgress happen under the lock, so two threads
      // cannot both start a request. Sending and waiting run outside the lock, so a Stop from
      // another thread can reach the busy branch.
      lock (this)
      {
        if (_requestInProgress)
        {
          if (order_message.Command == EUSIS_Command.Stop)
          {
            // OrderMessage holds the order last sent by RequestReply, so a Stop matches the
            // property currently being read or written.
            if (order_message.Property == OrderMessage.Property || order_message.Property == "ALL")
            { // call to INVERT of corresponding property or stop all
              StopRequest = true;
              return true;
            } 
          }
            
          // Callers passing optional=true, such as monitoring reads, get true and their order is
          // dropped; other callers get false.
          return optional; // do not request and wait next 
        }

        _requestInProgress = true;
        // A stop flag left by the previous request is cleared only here, once a new request is
        // admitted.
        StopRequest = false;
      }

      try
      {
        // get target property or creates it
        USIS_Property property;
        switch (order_message.Property)
        {
          // ALL and REBOOT are not device properties, so a USIS_Text named after them is built to
          // serve as the target for the checks below.
          case "ALL":     property = new USIS_Text() { Name = "ALL", UsisName = "ALL", UiName = "ALL" }; break;
          case "REBOOT":  property = new USIS_Text() { Name = "REBOOT", UsisName = "REBOOT", UiName = "REBOOT" }; break;
          default:
            // An unknown property is logged and fails; the finally block still releases the
            // request slot.
            if (Device.FindProperty(order_message.Property, out property) == false)
            { 
              RallazoLogger.LogError(string.Format( Resources.Localization.RallazoStrings.UnknownUsisPropertyForDevice, order_message.Property, Device.Name));
              return false;
            }
            break;
        }

        // calculate timeout
        int request_timeout_ms = Device.CommandTimeout_s * 1000;
        Stopwatch watchdog_request = new Stopwatch();
        watchdog_request.Start();

        bool sucess = true;

        // send a request 
        if (order_message.Command == EUSIS_Command.System && order_message.Property.ToLower() == "reboot")
        {
          CommunicationManager.SendRequest(order_message);
        }
        else
        {
          RequestReply(order_message, out USIS_ReplyMessage reply);

          // waiting updating loop
          if (order_message.Command == EUSIS_Command.Set || order_message.Command == EUSIS_Command.Calib)
          {
            while (StopRequest == false)
            {
              // update finish
              if (reply != null && reply.Status != EUSIS_Status.Busy)
                break;

              if (watchdog_request.ElapsedMilliseconds > request_timeout_ms)
              {
                RallazoLogger.LogWarning(string.Format( Resources.Localization.RallazoStrings.USIS_ValueNotReach, Device.Name, order_message.Property, order_message.Value, request_timeout_ms / 1000), LogLevel.Basic, false);
                break;
              }
              // Join on the current thread blocks it for the communication delay before the next
              // Get.
              Thread.CurrentThread.Join(Device.CommunicationDelay_ms); // wait communication delay between two request 
              // RequestReply sets reply to null when no answer arrives, so after this break the
              // result is a failure.
              if (RequestReply(USIS_OrderMessage.Create(EUSIS_Command.Get, order_message.Property, order_message.Attribute), out reply) == false)
                break;
            }
          }

          // Succeeds only when the last order or read was answered and the device model, updated
          // from the replies, holds the requested value.
          sucess = reply != null && property.IsValidValue(order_message.Value);

          // After a stop, an order is sent on the same property and the result counts as success;
          // the flag stays set so that Run stops too, and the next request clears it.
          if (StopRequest)
          {
            RequestReply(USIS_OrderMessage.Create(EUSIS_Command.Stop, order_message.Property, order_message.Attribute), out reply);
            sucess = true;
          }
        }

        return sucess;
      }
      finally
      {
        // Runs on every exit path, including early returns and exceptions, but StopRequest is left
        // unchanged.
        _requestInProgress = false;
      }
    }


    /// <summary>
    /// Set under the lock in RequestOrder and cleared in its finally block; while it is set, other
    /// orders are refused or turned into a stop.
    /// </summary>
    bool _requestInProgress = false;
    USIS_OrderMessage OrderMessage { get; set; }
    USIS_ReplyMessage ReplyMessage { get; set; }

    /// <summary>
    /// Cleared before each send and set by OnUsisFramesReceived, which stores ReplyMessage first.
    /// </summary>
    bool AnswerReceived = false;

    /// <summary>
    /// Sends one order and polls every 10 ms until a frame arrives or CommunicationTimeout_ms
    /// passes; on timeout it logs and returns false with a null reply. Any received frame counts as
    /// the answer, including one that failed to parse, so the reply can be an error message.
    /// </summary>
    bool RequestReply(USIS_OrderMessage order, out USIS_ReplyMessage reply)
    {
      reply = null;

      // Recorded so RequestOrder can match a concurrent Stop against the property being handled.
      OrderMessage = order;
      AnswerReceived = false;

      _stopwatch_request.Restart();

      CommunicationManager.SendRequest(order);

      Stopwatch watchdog_request = new Stopwatch();
      watchdog_request.Start();
      while ((AnswerReceived == false) && watchdog_request.ElapsedMilliseconds < Device.CommunicationTimeout_ms)
        Thread.CurrentThread.Join(10);

      if (AnswerReceived == false)
      {
        RallazoLogger.LogError(string.Format( Resources.Localization.RallazoStrings.UsisNoAnswerReceived, Device.Name, order.Property, Device.CommunicationTimeout_ms));
        return false;
      }

      reply = ReplyMessage;

      return true;
    }

    public virtual System.Windows.Controls.UserControl GetUserControl()
    {
      // Virtual so a derived device can return its own control.
      return null; // default return null use default UI
    }

    public override void Rest()
    {
      base.Rest();
    }

    /// <summary>
    /// Handles the frames in order. A parsed reply updates the device model, and an unparsed one is
    /// logged as an error reply or as invalid. In both cases the message becomes ReplyMessage and
    /// the wait in RequestReply is released, so when several frames arrive together the last one is
    /// returned.
    /// </summary>
    private void OnUsisFramesReceived(object sender, USIS_Frame[] frames)
    {
      foreach (USIS_Frame frame in frames)
      {
        if (USIS_ReplyMessage.Create(frame.Segments, out USIS_ReplyMessage message) == false)
        {
          // reply can be an error message
          if (message.IsErrorReply)
            RallazoLogger.LogError(string.Format( Resources.Localization.RallazoStrings.UsisDeviceReplyAnError, message));
          else 
            RallazoLogger.LogError(Resources.Localization.RallazoStrings.UsisInvalidReply );
        }
        else
        {
          // This update is what IsValidValue in RequestOrder and the clones in Run later read.
          Device.Update(message);
        }

        ReplyMessage = message;
        AnswerReceived = true;
        _stopwatch_request.Stop();
        Console.WriteLine(string.Format("Stopwatch: {0}ms", _stopwatch_request.ElapsedMilliseconds));
      }
    }
    #endregion

    #region XML IO methods
    public override bool WriteXml(XmlNode node)
    {
      try
      {
        // The USIS node is created under the given node if it is absent and marked with Version 1
        // before the base and device data are written into it.
        XmlNode usis_node = RallazoXmlTools.FindNode(node, "USIS", true);
        RallazoXmlTools.SetAttribute(usis_node, "Version", "1", true);

        base.WriteXml(usis_node);
        Device.Write(usis_node);
        return true;
      }
      catch (Exception err)
      {
        // Any exception while writing is logged and reported as false.
        RallazoLogger.LogError(string.Format( Resources.Localization.RallazoStrings.Camera_Save_error, err.Message), LogLevel.Basic, false);
      }
      return false;
    }

    public override bool ReadXml(XmlNode node)
    {
      bool result = true;

      // retrieve node containing device properties
      XmlNode usis_root_node = RallazoXmlTools.FindNode(node, name: "USIS", create: false);
      // Without a USIS node nothing is read and loading fails.
      if (usis_root_node == null)
        return false;

      // retrieve version
      double dVersion = 0;
      RallazoXmlTools.ReadAttribute(usis_root_node, "Version", out dVersion);

      // Read base device informations
      base.ReadXml(usis_root_node);

      // Read USIS device informations
      if (Device.Read(usis_root_node) == false)
        result = false;

      return result;
    }
    #endregion


  }
}
