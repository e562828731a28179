/*
 * Drives a serial relay card that switches calibration light sources, and saves and loads its
 * settings as XML. A configuration maps each light source to a set of on/off actions, and each
 * action to a 1-based relay channel. The device turns that mapping into an eight-entry channel
 * array, packs it into one byte and sends it in a five-byte checksummed frame built by
 * K8056_Message. The serial port is opened and closed around each send. ChannelsState holds the
 * last requested relay pattern, and LightSource is either set after a selection or found by
 * matching that pattern back against the configuration.
 */
using MilaVio.Common.Com;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System;
using System.Xml;


namespace MilaVio.Device.LightSourceSelector.eShelCalibration.eShelPF0012
{
  /// <summary>
  /// Holds the light-source-to-action and action-to-channel tables; the constructor fills in
  /// defaults and ReadXml replaces them.
  /// </summary>
  public class eShelCalibration_Configuration
  {
    /// <summary>
    /// Every ELightSource value gets an entry here; values not named in the constructor's switch
    /// get an empty set, which reads as all channels off.
    /// </summary>
    public System.Collections.Generic.Dictionary<ELightSource, eShelCalibration_ActionStateSet> LightSource_Actions = new System.Collections.Generic.Dictionary<ELightSource, eShelCalibration_ActionStateSet>(Enum.GetValues(typeof(ELightSource)).Length);
    /// <summary>
    /// Channel numbers are 1-based; 0 means no channel, which GetLightSourceChannelsState rejects
    /// when that action is on.
    /// </summary>
    public System.Collections.Generic.Dictionary<EnumEshelCalibration_Action, int> Action_Channel = new System.Collections.Generic.Dictionary<EnumEshelCalibration_Action, int>();

    public eShelCalibration_Configuration()
    {
      foreach (EnumEshelCalibration_Action action in Enum.GetValues(typeof(EnumEshelCalibration_Action)))
      {
        // Any action not named in the switch keeps channel 0.
        int channel = 0;
        switch (action)
        {
          case EnumEshelCalibration_Action.Mirror:
            channel = 1;
            break;
          case EnumEshelCalibration_Action.Led:
            channel = 2;
            break;
          case EnumEshelCalibration_Action.Thorium:
            channel = 3;
            break;
          case EnumEshelCalibration_Action.Tungsten:
            channel = 4;
            break;
        }
        this.Action_Channel.Add(action, channel);
      }

      foreach (ELightSource ls in Enum.GetValues(typeof(ELightSource)))
      {
        eShelCalibration_ActionStateSet actions = new eShelCalibration_ActionStateSet();
        // Defaults: Object turns everything off, Dark turns on only Mirror, Flat turns on Mirror
        // and Tungsten, and Calibration turns on Mirror and Thorium.
        switch (ls)
        {
          case ELightSource.Object:
            actions.Add(EnumEshelCalibration_Action.Mirror, false);
            actions.Add(EnumEshelCalibration_Action.Led, false);
            actions.Add(EnumEshelCalibration_Action.Thorium, false);
            actions.Add(EnumEshelCalibration_Action.Tungsten, false);
            break;
          case ELightSource.Dark:
            actions.Add(EnumEshelCalibration_Action.Mirror, true);
            actions.Add(EnumEshelCalibration_Action.Led, false);
            actions.Add(EnumEshelCalibration_Action.Thorium, false);
            actions.Add(EnumEshelCalibration_Action.Tungsten, false);
            break;
          case ELightSource.Flat:
            actions.Add(EnumEshelCalibration_Action.Mirror, true);
            actions.Add(EnumEshelCalibration_Action.Led, false);
            actions.Add(EnumEshelCalibration_Action.Thorium, false);
            actions.Add(EnumEshelCalibration_Action.Tungsten, true);
            break;
          case ELightSource.Calibration:
            actions.Add(EnumEshelCalibration_Action.Mirror, true);
            actions.Add(EnumEshelCalibration_Action.Led, false);
            actions.Add(EnumEshelCalibration_Action.Thorium, true);
            actions.Add(EnumEshelCalibration_Action.Tungsten, false);
            break;
        }
        this.LightSource_Actions.Add(ls, actions);
      }
    }

    /// <summary>
    /// Creates any missing nodes: Configuration, then an Actions node with one child per light
    /// source named by its invariant name, and a Channels node with one attribute per action
    /// holding its channel. Any exception is logged and the method returns false.
    /// </summary>
    public bool WriteXml(XmlNode node)
    {
      try
      {
        XmlNode root = RallazoXmlTools.FindNode(node, "Configuration", true);
        RallazoXmlTools.SetAttribute(root, "Version", "1", true);
        XmlNode nodeActions = RallazoXmlTools.FindNode(root, "Actions", true);

        XmlNode nodeSubstate;

        foreach (ELightSource ls in LightSource_Actions.Keys)
        {
          XmlNode nodeActionState = RallazoXmlTools.FindNode(nodeActions, new LightSource(ls).InvariantName(), true);
          LightSource_Actions[ls].WriteXml(nodeActionState);
        }

        nodeSubstate = RallazoXmlTools.FindNode(root, "Channels", true);

        foreach (EnumEshelCalibration_Action action in this.Action_Channel.Keys)
        {
          RallazoXmlTools.SetAttribute(nodeSubstate, new eshelCalibration_Action(action).InvariantName(), this.Action_Channel[action], true);
        }

        return true;
      }
      catch (Exception ex)
      {
        RallazoLogger.LogError(string.Format(RallazoStrings.XmlWrite_Error, "eShelCalibrator", ex.Message));
      }

      return false;
    }

    /// <summary>
    /// Parses the layout that WriteXml produces, without creating nodes; a missing Actions node
    /// returns false before anything changes.
    /// </summary>
    public bool ReadXml(XmlNode node)
    {
      try
      {
        XmlNode root = RallazoXmlTools.FindNode(node, "Configuration", false);

        double version = 0;

        RallazoXmlTools.ReadAttribute(root, "Version", out version);

        XmlNode nodeActions = RallazoXmlTools.FindNode(root, "Actions", false);

        if (nodeActions == null)
          return false;

        // Both tables are emptied first, so a false return after this point leaves them with only
        // the entries read so far, not the defaults.
        LightSource_Actions.Clear();
        Action_Channel.Clear();

        foreach (System.Xml.XmlNode nodeActionState in nodeActions.ChildNodes)
        {
          ELightSource ls;

          // An element name under Actions that is not a light source name fails the whole read.
          if (!LightSource.FromInvariantName(nodeActionState.Name, out ls))
            return false;

          eShelCalibration_ActionStateSet actionSet = new eShelCalibration_ActionStateSet();

          if (!actionSet.ReadXml(nodeActionState))
            return false;

          // Two elements naming the same light source make Add throw, which ends in the catch and
          // a false return.
          LightSource_Actions.Add(ls, actionSet);
        }

        XmlNode nodeChannels = RallazoXmlTools.FindNode(root, "Channels", false);

        foreach (XmlAttribute attribute in nodeChannels.Attributes)
        {
          EnumEshelCalibration_Action action;
          // Attributes whose names are not action names are skipped; a non-numeric value makes
          // int.Parse throw, which also ends in the catch.
          if (eshelCalibration_Action.FromInvariantName(attribute.Name, out action))
          {
            int channel = int.Parse(attribute.Value);
            Action_Channel.Add(action, channel);
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        RallazoLogger.LogError(string.Format(RallazoStrings.XmlRead_Error, "eShelCalibrator", ex.Message));
      }

      return false;
    }
  }

  /// <summary>
  /// Builds the five-byte frame the relay card takes: header, card address, instruction byte,
  /// target and checksum, in that order.
  /// </summary>
  public class K8056_Message
  {

    public enum EInstruction
    {
      EmergencyStop,
      DisplayAddress,
      SetRelay,
      ClearRelay,
      ToggleRelay,
      ChangeAddress,
      ForceAllAddress,
      SendByte
    }

    public static byte Header {
      get {
        return 0x0D;
      }
    }
    public byte CardAddress { get; set; }
    public byte Target { get; set; } = 0xFF;
    public EInstruction Instruction { get; set; }

    /// <summary>
    /// A default message addresses card 0xFF with DisplayAddress and target 0xFF.
    /// </summary>
    public K8056_Message()
      : this(0xFF, EInstruction.DisplayAddress, 0xFF)
    {
    }

    public K8056_Message(byte card_address, EInstruction instruction, byte target)
    {
      CardAddress = card_address;
      Instruction = instruction;
      Target = target;
    }

    public static byte[] GetBytes(byte card_address, K8056_Message.EInstruction instruction, byte target)
    {
      K8056_Message message = new K8056_Message(card_address, instruction, target);
      return message.GetBytes();
    }

    public byte[] GetBytes()
    {
      return new byte[] {Header,
                        CardAddress,
                        GetInstructionByte(Instruction),
                        Target,
                        Checksum()};
    }

    /// <summary>
    /// Any value not listed maps to 0x00.
    /// </summary>
    public static byte GetInstructionByte(EInstruction instruction) {
      switch (instruction)
      {
        case EInstruction.EmergencyStop:
          return 0x45;
        case EInstruction.DisplayAddress:
          return 0x44;
        case EInstruction.SetRelay:
          return 0x53;
        case EInstruction.ClearRelay:
          return 0x43;
        case EInstruction.ToggleRelay:
          return 0x54;
        case EInstruction.ChangeAddress:
          return 0x41;
        case EInstruction.ForceAllAddress:
          return 0x46;
        case EInstruction.SendByte:
          return 0x42;
        default:
          return 0x00;
      }
    }

    /// <summary>
    /// Because &amp; binds more loosely than +, the four bytes are summed first and masked to
    /// 0–255, then negated in two's complement, so all five bytes add up to a multiple of 256.
    /// Example: 0x0D + 0x01 + SetRelay 0x53 + target 0x31 = 146; ~146 + 1 = -146, and the byte cast
    /// gives 110 (0x6E); 146 + 110 = 256.
    /// </summary>
    public byte Checksum()
    {
      return (byte)(~(Header + CardAddress + GetInstructionByte(Instruction) + Target & 0xFF) +1);
    }
  }

  public class RallazoDevice_eShelCalibration_PF0012 : RallazoDevice_eShelCalibration
  {
    public static readonly string xml_tag_eShel_device_PF0012 = "PF0012";

    /// <summary>
    /// Opened and closed for each message rather than kept open.
    /// </summary>
    private eShelCalibration_SerialPort _eShelSerialPort = new eShelCalibration_SerialPort();
    public eShelCalibration_Configuration Configuration { get; set; } = new eShelCalibration_Configuration();

    /// <summary>
    /// Index 0 is channel 1. The property hands out this same array, so writes to it change the
    /// cached state directly.
    /// </summary>
    private bool[] _channels_state = new bool[8];
    public bool[] ChannelsState {
      get {
        return _channels_state;
      }
      private set {
        _channels_state = value;
      }
    }

    public RallazoDevice_eShelCalibration_PF0012() : base()
    {
      this.ClearChannelsState(this.ChannelsState);
    }

    /// <summary>
    /// Describes this device for detection as a light source that uses serial-port connection
    /// parameters.
    /// </summary>
    public static DetectedDeviceItem GetDetectedItem()
    {
      return new DetectedDeviceItem()
      {
        Class = typeof(RallazoDevice_eShelCalibration_PF0012),
        DeviceType = ERallazoDeviceType.LightSource,
        ImageName = "PF0012_eShel_calibration.png",
        ConnexionParameters = new ConnexionParameters_SerialPort(),
        Name = "eShel calibration"
      };
    }

    /// <summary>
    /// The as-cast gives null if the detected parameters are not serial-port ones.
    /// </summary>
    private MilaVio.Common.Com.ConnexionParameters_SerialPort ConnexionParameters
    {
      get {
        return DetectedInfo.ConnexionParameters as MilaVio.Common.Com.ConnexionParameters_SerialPort;
      }
    }

    /// <summary>
    /// Connected is forced false after base.Connect and is set true only when the port opens. It
    /// then sends ForceAllAddress from card 0x00 with target 0x01, and a SendByte of 0x00 to card
    /// 0x01, which in SetChannels' encoding means every channel off. The port is closed again, and
    /// the port name is kept as SerialNumber.
    /// </summary>
    public override bool Connect(DetectedDeviceItem p_inDeviceId, bool show_connexion_dialog = false)
    {
      base.Connect(p_inDeviceId, show_connexion_dialog);
      Connected = false;

      try
      {
        if (this._eShelSerialPort.Init(this.ConnexionParameters.Port))
        {
          if (this._eShelSerialPort.Open())
          {
            this._eShelSerialPort.Send(0x00, K8056_Message.EInstruction.ForceAllAddress, 0x01);
            this._eShelSerialPort.Send(0x01, K8056_Message.EInstruction.SendByte, 0x00);
            this._eShelSerialPort.Close();

            this.Vendor = p_inDeviceId.VendorName;
            this.Model = p_inDeviceId.Name;
            this.SerialNumber = this.ConnexionParameters.Port;
            this.DeviceImageSourceName = p_inDeviceId.ImageName;

            RallazoLogger.LogInfo(string.Format(RallazoStrings.eShelCalibration_ConnexionSuccess, this.Model, this.SerialNumber));
            Connected = true;
            return true;
          }
        }
        RallazoLogger.LogError(RallazoStrings.eShelCalibration_ConnexionFailure);
      }
      catch (Exception ex)
      {
        RallazoLogger.LogError(string.Format(RallazoStrings.Rotator_connect_failure, this.Model, ex.Message));
      }

      return false;
    }

    public override void Disconnect()
    {
      this._eShelSerialPort.Close();
      Connected = false;
    }

    private void ClearChannelsState(bool[] channels_state)
    {
      for (int channel = 0; channel < channels_state.Length; channel++)
          channels_state[channel] = false;
    }

    /// <summary>
    /// Clears the caller's array, then sets index channel-1 for each action that is on. Example:
    /// Flat maps Mirror to 1 and Tungsten to 4, which sets indices 0 and 3. Returns false for a
    /// light source not in the table, an active action with no channel entry, or a channel below 1.
    /// The array may then be partly set. Channels must not exceed the array length.
    /// </summary>
    public bool GetLightSourceChannelsState(ELightSource light_source, ref bool[] channels_state)
    {
      this.ClearChannelsState(channels_state);

      if (!this.Configuration.LightSource_Actions.ContainsKey(light_source))
        return false;

      eShelCalibration_ActionStateSet actions = this.Configuration.LightSource_Actions[light_source];

      foreach (EnumEshelCalibration_Action action in actions.Keys)
      {
        if (actions[action])
        {
          if (!this.Configuration.Action_Channel.ContainsKey(action))
            return false;

          int channel = this.Configuration.Action_Channel[action];

          if (channel < 1)
          {
            RallazoLogger.LogError("Channel cannot be less than 1");
            return false;
          }

          channels_state[channel - 1] = true;
        }
      }

      return true;
    }

    /// <summary>
    /// _channels_state is passed by ref, so ChannelsState already holds the requested pattern
    /// before sending; if SetChannels fails, it keeps that pattern while LightSource keeps its old
    /// value.
    /// </summary>
    public override bool SelectLightSource(LightSourceSelectorParams light_source_selector_parameters)
    {
      ELightSource ls = light_source_selector_parameters.LightSource;

      if (!GetLightSourceChannelsState(ls, ref _channels_state))
        return false;

      if (!this.SetChannels(this.ChannelsState))
        return false;

      this.LightSource = light_source_selector_parameters.LightSource;

      // A thread joining itself with a timeout cannot finish early, so this blocks the caller for
      // about one second after switching.
      System.Threading.Thread.CurrentThread.Join(1000);

      return true;
    }

    /// <summary>
    /// Always uses card address 0x01, the target that Connect passes with ForceAllAddress.
    /// </summary>
    private bool SendSerialPort(K8056_Message.EInstruction instruction, byte target)
    {
      return SendSerialPort(new K8056_Message(0x01,
        instruction,
        target));
    }

    /// <summary>
    /// Returns false if the port cannot open, otherwise the result of Send; the port is closed
    /// either way after an open.
    /// </summary>
    private bool SendSerialPort(K8056_Message message)
    {
      if (this._eShelSerialPort.Open())
      {
        bool ret = this._eShelSerialPort.Send(message);
        this._eShelSerialPort.Close();
        return ret;
      }

      return false;
    }

    /// <summary>
    /// Rebuilds each configured source's pattern into a scratch array and compares all eight
    /// entries with ChannelsState. The first exact match in the dictionary's enumeration wins, and
    /// no match gives Unknown. Patterns can coincide: Object and any source with an empty action
    /// set, Unknown by default, both give all off.
    /// </summary>
    private void UpdateLightSourceFromChannels()
    {
      bool[] sourceChannelsState = new bool[8];

      foreach (ELightSource ls in this.Configuration.LightSource_Actions.Keys)
      {
        // Sources whose pattern cannot be built are skipped rather than failing the search.
        if (GetLightSourceChannelsState(ls, ref sourceChannelsState))
        {
          bool is_source = true;

          for (int channel = 0; channel < sourceChannelsState.Length; channel++)
          {
            if (sourceChannelsState[channel] != this.ChannelsState[channel])
            {
              is_source = false;
              break;
            }
          }

          if (is_source)
          {
            this.LightSource = ls;
            return;
          }
        }
      }

      this.LightSource = ELightSource.Unknown;
    }

    /// <summary>
    /// channel is 1-based, and the target byte is channel + 0x30 (channel 3 gives 0x33). The cached
    /// state and light source change only after the send succeeds.
    /// </summary>
    public bool SetChannel(int channel, bool state)
    {
      K8056_Message.EInstruction instruction = state ? K8056_Message.EInstruction.SetRelay : K8056_Message.EInstruction.ClearRelay;

      if (SendSerialPort(instruction, (byte)(channel + 0x30)))
      {
        this.ChannelsState[channel - 1] = state;
        UpdateLightSourceFromChannels();
        return true;
      }

      return false;
    }

    /// <summary>
    /// Packs the first eight entries into one byte with index 0 as bit 7. Example: Flat's indices 0
    /// and 3 give 0x80 | 0x10 = 0x90. The states array needs at least eight entries. This does not
    /// update ChannelsState or LightSource; SelectLightSource writes the pattern before calling it.
    /// </summary>
    public bool SetChannels(bool[] states)
    {
      byte channels = 0x00;

      for (int channel = 0; channel < 8; channel++)
      {
        if (states[channel])
          channels |= (byte)(1 << (7-channel));
      }

      return SendSerialPort(K8056_Message.EInstruction.SendByte, channels);
    }

    public override System.Windows.Controls.UserControl GetUserControl()
    {
      UserControl_eShelCalibration user_control = new UserControl_eShelCalibration();
      user_control.SetSource(this);
      return user_control;
    }

    /// <summary>
    /// Writes the base data first, then looks up Generic without creating it. Under it, a PF0012
    /// node is created if absent and gets the version, the configuration (in its own Configuration
    /// child) and the serial port settings.
    /// </summary>
    public override bool WriteXml(XmlNode node)
    {
      try
      {
        if (!base.WriteXml(node))
          return false;

        XmlNode generic = RallazoXmlTools.FindNode(node, "Generic", false);

        XmlNode root = RallazoXmlTools.FindNode(generic, xml_tag_eShel_device_PF0012, true);

        RallazoXmlTools.SetAttribute(root, "Version", "1", true);

        this.Configuration.WriteXml(root);

        _eShelSerialPort.WriteXml(root);

        return true;
      }
      catch (Exception ex)
      {
        RallazoLogger.LogError(string.Format(RallazoStrings.XmlWrite_Error, "eShelCalibrator", ex.Message));
      }

      return false;
    }

    /// <summary>
    /// Reads the base data first; a missing PF0012 node returns false. The configuration is read
    /// before the port settings, and either failing stops the read with false.
    /// </summary>
    public override bool ReadXml(XmlNode node)
    {
      try
      {
        if (!base.ReadXml(node))
          return false;

        XmlNode generic = RallazoXmlTools.FindNode(node, "Generic", false);

        XmlNode root = RallazoXmlTools.FindNode(generic, xml_tag_eShel_device_PF0012, false);

        if (root == null)
          return false;

        double version = 0;

        RallazoXmlTools.ReadAttribute(root, "Version", out version);

        if (!this.Configuration.ReadXml(root))
          return false;

        if (!this._eShelSerialPort.ReadXml(root))
          return false;

        return true;

      }
      catch (Exception ex)
      {
        RallazoLogger.LogError(string.Format(RallazoStrings.XmlRead_Error, "eShelCalibrator", ex.Message));
      }

      return false;
    }
  }
}
