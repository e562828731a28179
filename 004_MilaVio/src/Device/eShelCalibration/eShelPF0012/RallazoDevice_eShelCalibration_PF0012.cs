/*
 * Drives a relay card over a serial port to select calibration light sources.
 * eShelCalibration_Configuration maps each light source to on/off states of named actions, and
 * each action to a relay channel from 1 to 8. The PF0012 device turns a light source into an
 * eight-entry channel array, packs it into one byte and sends it in a five-byte K8056_Message
 * frame. eShelCalibration_SerialPort writes each frame several times and is opened and closed
 * around every command, so "connected" means only that a port name is set. Settings of the
 * configuration and the port are saved to and read back from XML under the device's own node.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Windows.Controls;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Data;
using MilaVio.Resources.Localization;

namespace MilaVio.Device.eShelCalibration.eShelPF0012
{
    /// <summary>
    /// Wraps one SerialPort. Init must run before Open, Send or Close, and Open must succeed before
    /// Send writes anything.
    /// </summary>
    public class eShelCalibration_SerialPort
    {
        public string PortName { get; set; }
            = "";

        /// <summary>
        /// How many times Send writes each frame; 2 by default, and can be replaced from XML.
        /// </summary>
        public int Redondancy { get; set; }
            = 2;

        private SerialPort _serialPort;

        public eShelCalibration_SerialPort()
        {

        }


        /// <summary>
        /// Closes any port created by an earlier call before replacing it, then builds a 2400 baud,
        /// no parity, 8 data bits, one stop bit port without opening it. PortName is set before the
        /// try, so it stays set even if construction throws.
        /// </summary>
        public bool Init(string port_name)
        {
            PortName = port_name;
            try
            {
                // Create new SerialPort object with default settings.
                if (_serialPort != null)
                    _serialPort.Close();

                _serialPort = new SerialPort(port_name, 2400, Parity.None, 8, StopBits.One);

                _serialPort.ReadBufferSize = 4096;
                _serialPort.WriteBufferSize = 4096;

                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format("Failed to initialize to eShel calibration module on COM port [{0}] : {1}", port_name, ex.Message));
                return false;
            }
        }

        public bool Open()
        {
            // An empty name fails without touching the port. If Init never created a port, the
            // resulting exception is caught and logged, and false is returned.
            if (PortName.Length <= 0)
                return false;
            try
            {
                _serialPort.Open();

            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format("Failed to connect to eShel calibration module on COM port [{0}]: {1}", PortName, ex.Message));
                return false;
            }
            return true;
        }

        public bool Close()
        {
            try
            {
                _serialPort.Close();
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format("Error while closing eShel calibration COM port [{0}]: {1}", PortName, ex.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// True whenever a port name is stored, whether or not the port is open. Disconnect and
        /// failed connects clear the name to make it false.
        /// </summary>
        public bool IsInitialized
        {
            get { return PortName.Length > 0; }
        }

        public bool IsConnected()
        {
            if (_serialPort == null)
                return false;
            return _serialPort.IsOpen;
        }

        public bool Send(byte card_address, K8056_Message.EInstruction instruction, byte target)
        {
            return Send(new K8056_Message(card_address, instruction, target));
        }

        /// <summary>
        /// Writes nothing and returns false unless the port is open.
        /// </summary>
        public bool Send(K8056_Message message)
        {
            if (IsConnected())
            {
                byte[] message_bytes;
                try
                {
                    message_bytes = message.GetBytes();
                    // With the default Redondancy of 2, the frame goes out twice with a 10 ms
                    // pause between the copies and none after the last. A Redondancy of 0 writes
                    // nothing and still returns true.
                    for (int i = 0; i < Redondancy; i++)
                    {
                        _serialPort.Write(message_bytes, 0, message_bytes.Length);
                        if (i < Redondancy - 1)
                            Thread.CurrentThread.Join(10);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogError("Failure while writing on eShel calibration module COM port: " + ex.Message);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }


        #region Settings
        /// <summary>
        /// Writes into a "SerialPort" child of the given node, creating or reusing it, with the
        /// port name and repeat count as attributes.
        /// </summary>
        public bool WriteXml(XmlNode node)
        {
            XmlNode serial_port_node = RallazoXmlTools.FindNode(node, "SerialPort");
            RallazoXmlTools.SetAttribute(serial_port_node, "Version", "1");
            RallazoXmlTools.SetAttribute(serial_port_node, "PortName", PortName);
            RallazoXmlTools.SetAttribute(serial_port_node, "Redondancy", Redondancy);
            return true;
        }

        /// <summary>
        /// A missing node returns false. PortName and Redondancy change only when their attributes
        /// are present. Reading a PortName does not create the port, so Open after ReadXml alone
        /// still depends on an earlier Init.
        /// </summary>
        public bool ReadXml(XmlNode node)
        {
            XmlNode serial_port_node = RallazoXmlTools.FindNode(node, "SerialPort", false);
            if (serial_port_node == null)
                return false;

            double version;
            RallazoXmlTools.ReadAttribute(serial_port_node, "Version", out version);

            string port_name;
            if (RallazoXmlTools.ReadAttribute(serial_port_node, "PortName", out port_name))
                PortName = port_name;

            int redondancy;
            if (RallazoXmlTools.ReadAttribute(serial_port_node, "Redondancy", out redondancy))
                Redondancy = redondancy;

            return true;
        }
        #endregion
    }

    /// <summary>
    /// Holds two tables: for each light source, the on/off state wanted for each action; and for
    /// each action, the relay channel (1 to 8) that drives it.
    /// </summary>
    public class eShelCalibration_Configuration
    {
        public Dictionary<eShelCalibration_LightSource, eShelCalibration_ActionStateSet> LightSource_Actions = new Dictionary<eShelCalibration_LightSource, eShelCalibration_ActionStateSet>(Enum.GetValues(typeof(eShelCalibration_LightSource)).Length);
        public Dictionary<EnumEshelCalibration_Action, int> Action_Channel = new Dictionary<EnumEshelCalibration_Action, int>();

        public eShelCalibration_Configuration()
        {
            // initialize Action_Channel
            foreach (EnumEshelCalibration_Action action in Enum.GetValues(typeof(EnumEshelCalibration_Action)))
            {
                // Actions without a case keep channel 0, which GetLightSourceChannelsState rejects
                // if that action is ever switched on.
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
                    default:
                        break;
                }
                Action_Channel.Add(action, channel);
            }

            // initialize LightSource_Actions
            foreach (eShelCalibration_LightSource light_source in Enum.GetValues(typeof(eShelCalibration_LightSource)))
            {
                eShelCalibration_ActionStateSet stateSet = new eShelCalibration_ActionStateSet();
                switch (light_source)
                {
                    case eShelCalibration_LightSource.Object:
                        stateSet.Add(EnumEshelCalibration_Action.Mirror, false);
                        stateSet.Add(EnumEshelCalibration_Action.Led, false);
                        stateSet.Add(EnumEshelCalibration_Action.Thorium, false);
                        stateSet.Add(EnumEshelCalibration_Action.Tungsten, false);
                        break;
                    case eShelCalibration_LightSource.Dark:
                        stateSet.Add(EnumEshelCalibration_Action.Mirror, true);
                        stateSet.Add(EnumEshelCalibration_Action.Led, false);
                        stateSet.Add(EnumEshelCalibration_Action.Thorium, false);
                        stateSet.Add(EnumEshelCalibration_Action.Tungsten, false);
                        break;
                    case eShelCalibration_LightSource.Flat:
                        stateSet.Add(EnumEshelCalibration_Action.Mirror, true);
                        stateSet.Add(EnumEshelCalibration_Action.Led, false);
                        stateSet.Add(EnumEshelCalibration_Action.Thorium, false);
                        stateSet.Add(EnumEshelCalibration_Action.Tungsten, true);
                        break;
                    case eShelCalibration_LightSource.Calibration:
                        stateSet.Add(EnumEshelCalibration_Action.Mirror, true);
                        stateSet.Add(EnumEshelCalibration_Action.Led, false);
                        stateSet.Add(EnumEshelCalibration_Action.Thorium, true);
                        stateSet.Add(EnumEshelCalibration_Action.Tungsten, false);
                        break;
                    default:
                        break;
                }
                LightSource_Actions.Add(light_source, stateSet);
            }
        }

        #region Xml read/write methods

        public bool WriteXml(XmlNode node)
        {
            try
            {
                XmlNode eShelCalibration_config_node = RallazoXmlTools.FindNode(node, "Configuration");
                RallazoXmlTools.SetAttribute(eShelCalibration_config_node, "Version", "1");

                // write [LightSource --> Action, State]
                XmlNode actions_node = RallazoXmlTools.FindNode(eShelCalibration_config_node, "Actions");
                foreach (eShelCalibration_LightSource light_source in LightSource_Actions.Keys)
                {
                    // Each light source becomes a child of "Actions", named by its invariant name
                    // and holding its state set.
                    XmlNode light_source_node = RallazoXmlTools.FindNode(actions_node, new RallazoEshelCalibration_LightSource(light_source).InvariantName());
                    LightSource_Actions[light_source].WriteXml(light_source_node);
                }

                // write Action --> Channel
                XmlNode channels_node = RallazoXmlTools.FindNode(eShelCalibration_config_node, "Channels");
                foreach (EnumEshelCalibration_Action action in Action_Channel.Keys)
                {
                    // One attribute per action on "Channels", named by the action's invariant name
                    // and holding its channel number.
                    RallazoXmlTools.SetAttribute(channels_node, new eshelCalibration_Action(action).InvariantName(), Action_Channel[action]);
                }

                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.XmlWrite_Error, "eShelCalibrator", ex.Message));
            }
            return false;
        }

        public bool ReadXml(XmlNode node)
        {
            try
            {
                XmlNode eShelCalibration_config_node = RallazoXmlTools.FindNode(node, "Configuration", false);

                double version;
                RallazoXmlTools.ReadAttribute(eShelCalibration_config_node, "Version", out version);

                // read [LightSource --> Action, State]
                XmlNode actions_node = RallazoXmlTools.FindNode(eShelCalibration_config_node, "Actions", false);
                // The tables are cleared only after the Actions node is found, so a file without
                // it leaves the current or default tables in place. A later failure returns false
                // with the tables partly filled.
                if (actions_node == null)
                    return false;
                LightSource_Actions.Clear();
                Action_Channel.Clear();
                foreach (XmlNode light_source_node in actions_node.ChildNodes)
                {
                    eShelCalibration_LightSource light_source;
                    // An unrecognised child name aborts the whole read, whereas an unrecognised
                    // channel attribute below is just skipped.
                    if (!RallazoEshelCalibration_LightSource.FromInvariantName(light_source_node.Name, out light_source))
                        return false;

                    eShelCalibration_ActionStateSet eshel_calib_state = new eShelCalibration_ActionStateSet();
                    if (!eshel_calib_state.ReadXml(light_source_node))
                        return false;

                    LightSource_Actions.Add(light_source, eshel_calib_state);
                }

                // read Action --> Channel
                XmlNode channels_node = RallazoXmlTools.FindNode(eShelCalibration_config_node, "Channels", false);
                foreach (XmlNode channel_node in channels_node.Attributes)
                {
                    EnumEshelCalibration_Action action;
                    if (!eshelCalibration_Action.FromInvariantName(channel_node.Name, out action))
                        continue;

                    // A non-numeric value, or an action that appears twice, throws; the catch logs
                    // it and the method returns false.
                    int channel = int.Parse(channel_node.Value);

                    Action_Channel.Add(action, channel);
                }

                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.XmlRead_Error, "eShelCalibrator", ex.Message));
            }
            return false;
        }
        #endregion
    }

    /// <summary>
    /// From PF0012 eShelCalibration interter card manual
    /// </summary>
    public class K8056_Message
    {
        /// <summary>
        /// Every frame begins with this byte.
        /// </summary>
        public static byte Header { get { return 0x0D; } }

        public byte CardAddress { get; set; }
        public EInstruction Instruction { get; set; }
        public byte Target { get; set; } = 0xFF;


        /// <summary>
        /// Default frame: address 0xFF, DisplayAddress, target 0xFF.
        /// </summary>
        public K8056_Message() : this(0xFF, EInstruction.DisplayAddress, 0xFF)
        {
        }

        public K8056_Message(byte card_address, EInstruction instruction, byte target)
        {
            CardAddress = card_address;
            Instruction = instruction;
            Target = target;
        }

        public static byte[] GetBytes(byte card_address, EInstruction instruction, byte target)
        {
            var msg = new K8056_Message(card_address, instruction, target);
            return msg.GetBytes();
        }

        public byte[] GetBytes()
        {
            // Frame layout is five bytes in fixed order: header, card address, instruction code,
            // target, checksum. The checksum is computed from the current property values at call
            // time.
            return new[] { Header, CardAddress, GetInstructionByte(Instruction), Target, Checksum() };
        }

        public static byte GetInstructionByte(EInstruction instruction)
        {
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
                    // An unlisted instruction is encoded as 0, and the checksum uses that 0 too.
                    return 0;
            }
        }

        public byte Checksum()
        {
            // Checksum = ~( Header+Card Address+Instruction+Target ) +1
            int cs = Header + CardAddress + GetInstructionByte(Instruction) + Target;
            // Keeps the low byte of the sum, inverts it and adds one, so all five bytes together
            // sum to a multiple of 256. Example: card 1, SendByte (0x42) and target 0 give
            // 0x0D+0x01+0x42+0x00 = 0x50; ~0x50 = 0xAF, plus one is 0xB0; and 0x50+0xB0 = 0x100.
            byte ret = (byte)(((byte)~(0xFF & cs)) + 1);
            return ret;
        }

        public enum EInstruction
        {
            EmergencyStop,
            DisplayAddress,
            SetRelay,
            ClearRelay,
            ToggleRelay,
            ChangeAddress,
            ForceAllAddress,
            SendByte,

        }
    }


    // configuration for PF0012
    public class RallazoDevice_eShelCalibration_PF0012 : RallazoDevice_eShelCalibration
    {
        /// <summary>
        /// Name of the child node under "Generic" that holds this device's settings.
        /// </summary>
        public static readonly string xml_tag_eShel_device_PF0012 = "PF0012";


        /// <summary>
        /// Returns the backing array itself, so SelectLightSource's filled entries and SetChannel's
        /// updates are what later reads see; index i is channel i+1.
        /// </summary>
        public bool[] ChannelsState
        {
            get
            {
                return _channels_state;
            }
            private set
            {
                _channels_state = value;
            }
        }

        public eShelCalibration_Configuration Configuration { get; set; }
            = new eShelCalibration_Configuration();

        private eShelCalibration_SerialPort _eShelSerialPort = new eShelCalibration_SerialPort();

        /// <summary>
        /// Eight entries, one per relay; SetChannels reads all eight indices.
        /// </summary>
        private bool[] _channels_state = new bool[8];

        #region utils

        public RallazoDevice_eShelCalibration_PF0012()
        {
            ClearChannelsState(ChannelsState);
        }


        /// <summary>
        /// TextId is empty here; Connect uses the TextId of the item it receives as the COM port
        /// name.
        /// </summary>
        public static DetectedDeviceItem GetDetectedItem()
        {
            DetectedDeviceItem detectedDeviceItem = new DetectedDeviceItem();
            detectedDeviceItem.Class = typeof(RallazoDevice_eShelCalibration_PF0012);
            detectedDeviceItem.DeviceType = ERallazoDeviceType.eShelCalibration;
            detectedDeviceItem.ImageName = "PF0012_eShel_calibration.png";
            detectedDeviceItem.IntId = 0;
            detectedDeviceItem.TextId = "";
            detectedDeviceItem.Name = "eShel calibration";
            return detectedDeviceItem;
        }

        #endregion

        #region connection

        /// <summary>
        /// Reports only that a port name is stored; the port itself is closed between commands.
        /// </summary>
        public override bool Connected
        {
            get
            {
                return _eShelSerialPort.IsInitialized;
            }
        }

        public override bool Connect(DetectedDeviceItem p_inDeviceId)
        {
            // Base connection runs first, and its result is not checked.
            base.Connect(p_inDeviceId);

            try
            {

                // Both failure paths clear the port name, so Connected reads false afterwards.
                if (!_eShelSerialPort.Init(p_inDeviceId.TextId))
                {
                    _eShelSerialPort.PortName = "";
                    RallazoLogger.LogError(RallazoStrings.eShelCalibration_ConnexionFailure);
                    return false;
                }
                if (!_eShelSerialPort.Open())
                {
                    _eShelSerialPort.PortName = "";
                    RallazoLogger.LogError(RallazoStrings.eShelCalibration_ConnexionFailure);
                    return false;
                }

                // Set module from default to enabled
                _eShelSerialPort.Send(0, K8056_Message.EInstruction.ForceAllAddress, 1);

                // set all channels to false
                _eShelSerialPort.Send(1, K8056_Message.EInstruction.SendByte, 0);

                // The two startup frames go out while the port is open, and their results are not
                // checked. The port is then closed, and every later command reopens it through
                // SendSerialPort.
                _eShelSerialPort.Close();

                // Identity comes from the detected item, with the port name (TextId) stored as the
                // serial number.
                Vendor = p_inDeviceId.VendorName;
                Model = p_inDeviceId.Name;
                SerialNumber = p_inDeviceId.TextId;
                DeviceImageSourceName = p_inDeviceId.ImageName;

                RallazoLogger.LogInfo(string.Format(RallazoStrings.eShelCalibration_ConnexionSuccess, Model, SerialNumber), LogLevel.Basic, false);
                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Rotator_connect_failure, Model, ex.Message), LogLevel.Basic, false);
                return false;
            }
        }

        public override void Disconnect()
        {
            // Clearing the name is what makes Connected false; a failing Close is only logged.
            _eShelSerialPort.Close();
            _eShelSerialPort.PortName = "";
        }
        #endregion

        #region routines API

        /// <summary>
        /// Fills the shared channel array from the configuration and sends it as one byte. Only
        /// then does it record the light source and block the calling thread for one second before
        /// returning true. The array is overwritten before the send, so after a failed send it
        /// still holds the requested pattern.
        /// </summary>
        public override bool SelectLightSource(eShelCalibrationParams eShel_calibration_parameters)
        {
            eShelCalibration_LightSource light_source = eShel_calibration_parameters.LightSource;
            if (!GetLightSourceChannelsState(light_source, ref _channels_state))
                return false;

            if (!SetChannels(ChannelsState))
                return false;

            LightSource = eShel_calibration_parameters.LightSource;
            Thread.CurrentThread.Join(1000);
            return true;
        }


        // utils

        private void ClearChannelsState(bool[] channels_state)
        {
            for (int i = 0; i < channels_state.Length; i++)
            {
                channels_state[i] = false;
            }
        }

        /// <summary>
        /// Clears the array first, so a false return leaves it partly or fully cleared. Actions
        /// switched off are ignored; each one switched on needs a channel of at least 1, which sets
        /// entry channel-1. Example: Flat with default channels turns on Mirror (1) and Tungsten
        /// (4), making entries 0 and 3 true. A channel above the array length throws instead of
        /// returning false.
        /// </summary>
        public bool GetLightSourceChannelsState(eShelCalibration_LightSource light_source, ref bool[] channels_state)
        {
            ClearChannelsState(channels_state);

            if (!Configuration.LightSource_Actions.ContainsKey(light_source))
                return false;
            eShelCalibration_ActionStateSet action_states = Configuration.LightSource_Actions[light_source];
            foreach (EnumEshelCalibration_Action action in action_states.Keys)
            {
                if (action_states[action]) // if action is to be switched ON
                {
                    if (!Configuration.Action_Channel.ContainsKey(action))
                        return false;
                    int channel = Configuration.Action_Channel[action];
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


        // bypass RallazoDevice_eShelCalibration standard API
        // send commands via serial port instead
        private bool SendSerialPort(K8056_Message.EInstruction instruction, byte target)
        {
            // This overload addresses card 1, the card the startup SendByte in Connect also
            // addressed.
            return SendSerialPort(new K8056_Message(0x01, instruction, target));
        }

        /// <summary>
        /// Opens the port for a single frame and closes it again whatever the send result. If Open
        /// fails, it returns false without sending.
        /// </summary>
        private bool SendSerialPort(K8056_Message message)
        {
            if (!_eShelSerialPort.Open())
                return false;
            bool ret = _eShelSerialPort.Send(message);
            _eShelSerialPort.Close();
            return ret;
        }

        /// <summary>
        /// Finds the first configured light source whose channel pattern equals ChannelsState
        /// exactly, or sets Unknown if none does. Light sources whose state set cannot be mapped
        /// are skipped. Example: starting from all off, SetChannel(1, true) leaves only entry 0
        /// set, which matches Dark's default pattern.
        /// </summary>
        private void UpdateLightSourceFromChannels()
        {
            bool[] channels_state = new bool[8];
            foreach (eShelCalibration_LightSource light_source in Configuration.LightSource_Actions.Keys)
            {
                if (!GetLightSourceChannelsState(light_source, ref channels_state))
                    continue;
                bool same_state = true;
                for (int i = 0; i < channels_state.Length; i++)
                {
                    if (channels_state[i] != ChannelsState[i])
                    {
                        same_state = false;
                        break;
                    }
                }
                if (same_state)
                {
                    LightSource = light_source;
                    return;
                }
            }
            LightSource = eShelCalibration_LightSource.Unknown;
        }

        /// <summary>
        /// Channel is 1-based. The target byte is the channel plus 48, so channel 3 sends 51, the
        /// ASCII code of '3'. The cached state and light source change only after a successful
        /// send. A channel outside 1 to 8 throws on the array index after the frame has already
        /// gone out.
        /// </summary>
        public bool SetChannel(int channel, bool state)
        {
            K8056_Message.EInstruction eInstruction = state ? K8056_Message.EInstruction.SetRelay : K8056_Message.EInstruction.ClearRelay;
            if (SendSerialPort(eInstruction, (byte)(channel + 48)))
            {
                ChannelsState[channel - 1] = state;
                UpdateLightSourceFromChannels();
                return true;
            }
            return false;
        }

        // state to true will switch ON the channel
        public bool SetChannels(bool[] states)
        {
            // Entry 0 (channel 1) is the highest bit, so entry i sets bit 0x80 >> i. Example:
            // Flat's entries 0 and 3 give 0x80 | 0x10 = 0x90.
            byte channelsToTurnOn = 0b00000000;
            for (int i = 0; i < 8; i++)
            {
                if (states[i])
                    channelsToTurnOn |= (byte)(0b10000000 >> i);
            }

            // Unlike SetChannel, this updates neither ChannelsState nor LightSource.
            // SelectLightSource fills ChannelsState before calling it and records LightSource
            // afterwards.
            return SendSerialPort(K8056_Message.EInstruction.SendByte, channelsToTurnOn);
        }


        public override UserControl GetUserControl()
        {
            var uiControl = new UserControl_eShelCalibration();
            uiControl.SetSource(this);
            return uiControl;
        }
        /// <summary>
        /// Base settings are written first, and a failure there stops the write. Device settings go
        /// under Generic/PF0012: the configuration tables first, then the serial port node.
        /// </summary>
        override public bool WriteXml(XmlNode node)
        {
            try
            {
                if (!base.WriteXml(node))
                    return false;

                XmlNode parentNode = RallazoXmlTools.FindNode(RallazoXmlTools.FindNode(node, "Generic", false), xml_tag_eShel_device_PF0012);
                RallazoXmlTools.SetAttribute(parentNode, "Version", "1");

                // write config
                Configuration.WriteXml(parentNode);
                // write serial port info
                _eShelSerialPort.WriteXml(parentNode);

                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.XmlWrite_Error, "eShelCalibrator", ex.Message));
            }
            return false;
        }
        /// <summary>
        /// Follows the same layout as WriteXml; if any part is missing (base, PF0012 node,
        /// configuration or serial port node), it returns false. The configuration is read before
        /// the port, so a failed configuration read leaves the port settings unchanged. Reading
        /// neither opens nor initialises the port.
        /// </summary>
        override public bool ReadXml(XmlNode node)
        {
            try
            {
                if (!base.ReadXml(node))
                    return false;

                XmlNode parentNode = RallazoXmlTools.FindNode(RallazoXmlTools.FindNode(node, "Generic", false), xml_tag_eShel_device_PF0012, false);
                if (parentNode == null)
                    return false;

                double version = 0;
                RallazoXmlTools.ReadAttribute(parentNode, "Version", out version);

                // read config
                if (!Configuration.ReadXml(parentNode))
                    return false;
                // read serial port info
                if (!_eShelSerialPort.ReadXml(parentNode))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlRead_Error, "eShelCalibrator", ex.Message));
            }
            return false;
        }
        #endregion
    }
}
