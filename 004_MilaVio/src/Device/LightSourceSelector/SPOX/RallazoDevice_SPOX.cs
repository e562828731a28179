/*
 * Drives a SPOX light source selector over a serial port, with a calibration lamp and a flat lamp
 * whose on/off states are combined into the ELightSource reported to the rest of the program.
 * Commands are two characters followed by CR LF, sent through SpoxSerialPortManager. Lamp states
 * are not set on sending but only when the manager raises a parsed reply frame, so
 * SelectLightSource sends and then polls LightSource for a short time. Replies update the three
 * SpoxLamp objects and the current reading, then trigger a device-updated notification that
 * UC_SPOX listens to. The selected light source is also saved to and restored from XML.
 */
using MilaVio.Common;
using MilaVio.Common.Com;
using MilaVio.Common.Tools;
using System;
using System.Linq;
using System.Xml;
using MilaVio.Common.Log;
using System.Windows.Controls;
using MilaVio.Resources.Localization;

namespace MilaVio.Device.LightSourceSelector.SPOX
{
    public class RallazoDevice_SPOX : RallazoDevice_LightSourceSelector
    {

        public static readonly String xml_tag_SPOX = "SPOX";

        /// <summary>
        /// One manager per device; its frame event is hooked in the constructor and, apart from
        /// ReadXml, is the path that changes lamp states.
        /// </summary>
        SpoxSerialPortManager CommunicationManager = new SpoxSerialPortManager();
        /// <summary>
        /// Last value reported in a threshold frame addressed to both lamps; set only in
        /// OnFrameReceived.
        /// </summary>
        public int SpoxLamp_Current = 0;

        public SpoxLamp SpoxLamp_Calibration = new SpoxLamp(ESpoxLamp.Calib);
        public SpoxLamp SpoxLamp_Flat = new SpoxLamp(ESpoxLamp.Flat);
        public SpoxLamp SpoxLamp_Alarm = new SpoxLamp(ESpoxLamp.Alarm);

        /// <summary>
        /// Derived from the two lamp states: calibration and flat on gives Dark, only calibration
        /// gives Calibration, only flat gives Flat, neither gives Object. The alarm lamp plays no
        /// part.
        /// </summary>
        public override ELightSource LightSource
        {
            get
            {
                if( SpoxLamp_Calibration.State)
                {
                    if (SpoxLamp_Flat.State)
                        return ELightSource.Dark;
                    else return ELightSource.Calibration;
                }
                else
                {
                    if (SpoxLamp_Flat.State)
                        return ELightSource.Flat;
                    else return ELightSource.Object;
                }
            }
        }

        public RallazoDevice_SPOX()
        {
            CommunicationManager.OnFrameReceived += OnFrameReceived;
            Model = "SPOX";
        }

        public static DetectedDeviceItem GetDetectedItem()
        {
            DetectedDeviceItem item = new DetectedDeviceItem()
            {
                Class = typeof(RallazoDevice_SPOX),
                DeviceType = ERallazoDeviceType.LightSource,
                ImageName = "SPOX.jpg",
                ConnexionParameters = new ConnexionParameters_SerialPort(),
                Name = "SPOX"
                
            };
            return item;
        }

        /// <summary>
        /// Reports whether the port is open or can be opened, because the manager's IsOpen tries an
        /// open and close when the port is closed.
        /// </summary>
        public override bool Connected
        {
            get
            {
                return CommunicationManager.IsOpen;
            }
        }

        /// <summary>
        /// Returns false when the port cannot be opened or an exception is logged. On success it
        /// asks both lamps for their status, so the lamp states fill in once the replies arrive.
        /// </summary>
        public override bool Connect(DetectedDeviceItem p_inDeviceId, bool show_connexion_dialog = false)
        {
            base.Connect(p_inDeviceId, show_connexion_dialog);
            ConnexionParameters_SerialPort connexion = p_inDeviceId.ConnexionParameters as ConnexionParameters_SerialPort;
            try
            {
                if (!CommunicationManager.Open(connexion.Port))
                    return false;

                
                Connected = true;
                Synchronize();
                Model = p_inDeviceId.Name;
                DeviceImageSourceName = p_inDeviceId.ImageName;
                return true;

            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.Rotator_connect_failure, Model, e.Message), LogLevel.Basic);
            }
            return false;
        }

        public override void Disconnect()
        {
            CommunicationManager.ClosePort();
        }

        
        /// <summary>
        /// The answers come back asynchronously through OnFrameReceived, so lamp states are not yet
        /// current when this returns.
        /// </summary>
        public void Synchronize()
        {
            SendSerialPort(ESpoxLamp.Calib, ESpoxCommand.Status);
            SendSerialPort(ESpoxLamp.Flat, ESpoxCommand.Status);
        }

        /// <summary>
        /// Only Calibration and Flat lead to a change, both to Dark, which SelectLightSource turns
        /// into both lamps on; Dark, Object and Unknown return without sending anything.
        /// </summary>
        public override void Rest()
        {
            ELightSource lightSource = ELightSource.Unknown;
            switch( LightSource)
            {
                case ELightSource.Calibration:
                    lightSource = ELightSource.Dark;
                    break;

                case ELightSource.Flat:
                    lightSource = ELightSource.Dark;
                    break;

                default:
                    return;
            }
            LightSourceSelectorResults results;
            StartSelectLightSource(new LightSourceSelectorParams(lightSource), out results);

        }
        /// <summary>
        /// Each case sends one or two commands, and a false from SendSerialPort stops the sequence.
        /// The wait at the end polls LightSource up to ten times, blocking about 10 ms each, so it
        /// gives up after roughly 100 ms while the lamp states change on the serial receive thread.
        /// </summary>
        public override bool SelectLightSource(LightSourceSelectorParams light_source_selector_parameters)
        {
               
           
            var ls = light_source_selector_parameters.LightSource;
            switch (ls)
            {
                case ELightSource.Calibration:
                    if (!SendSerialPort(ESpoxLamp.Calib, ESpoxCommand.On))
                        return false;
                    if (!SendSerialPort(ESpoxLamp.Flat, ESpoxCommand.Off))
                        return false;
                    break;

                case ELightSource.Dark:
                    if (!SendSerialPort(ESpoxLamp.Both, ESpoxCommand.On))
                        return false;
                    break;

                case ELightSource.Flat:
                    if (!SendSerialPort(ESpoxLamp.Calib, ESpoxCommand.Off))
                        return false;
                    if (!SendSerialPort(ESpoxLamp.Flat, ESpoxCommand.On))
                        return false;
                    break;


                case ELightSource.Object:
                    if (!SendSerialPort(ESpoxLamp.Both, ESpoxCommand.Off))
                        return false;
                    break;

                case ELightSource.Unknown:
                    if (!SendSerialPort(ESpoxLamp.Both, ESpoxCommand.Off))
                        return false;
                    break;
            }


            // wait for response with max timeout
            for (int i = 0; i < 10 && LightSource != ls; i++)
                System.Threading.Thread.CurrentThread.Join(10);

            // return the LightSource
            return LightSource == ls;
        }


        /// <summary>
        /// Shared template for every command: index 0 selects the lamp, index 1 the command, then
        /// CR LF. Because it is static, all instances write into the same array.
        /// </summary>
        static char[] s_command = new char[] {
            '1', // spox number
            '1', // Commande type
            '\r', 
            '\n'
        };
        /// <summary>
        /// Example: Flat with On writes '2' and '1', giving "21\r\n"; Both with Status gives
        /// "0?\r\n". A lamp or command value not listed in the switches keeps the character left by
        /// the previous call.
        /// </summary>
        public bool SendSerialPort(ESpoxLamp spox_button, ESpoxCommand spox_command, int setpoint = 0)
        {
            
            switch (spox_button)
            {
                case ESpoxLamp.Calib:
                    s_command[0] = '1';
                    break;

                case ESpoxLamp.Flat:
                    s_command[0] = '2';
                    break;

                case ESpoxLamp.Both:
                    s_command[0] = '0';
                    break;
            }

            switch (spox_command)
            {
                case ESpoxCommand.Off:
                    s_command[1] = '0';
                    break;

                case ESpoxCommand.On:
                    s_command[1] = '1';
                    break;

                case ESpoxCommand.Status:
                    s_command[1] = '?';
                    break;

                case ESpoxCommand.Alarm:
                    s_command[1] = 'X';
                    break;

                case ESpoxCommand.Threshold:
                    s_command[1] = 'A';
                    break;
            }

            String commandLine = new string(s_command);

            CommunicationManager.SendCommand(commandLine);

            return true;
        }

        /// <summary>
        /// All three updates run because |= does not short-circuit, so each lamp sees every frame,
        /// and a notification goes out if any lamp changed or a new current value arrived. Runs on
        /// the serial port's receive thread.
        /// </summary>
        private void OnFrameReceived(object sender, SpoxComFrame frame)
        {
            bool notify = false;
            notify |= SpoxLamp_Flat.Update(frame);
            notify |= SpoxLamp_Calibration.Update(frame);
            notify |= SpoxLamp_Alarm.Update(frame);

            // A Threshold frame addressed to both lamps carries the value kept in
            // SpoxLamp_Current, which the refresh button of UC_SPOX requests.
            if (frame.Lamp == ESpoxLamp.Both && frame.Command == ESpoxCommand.Threshold && SpoxLamp_Current != frame.AlarmThreshold)
            {
                SpoxLamp_Current = frame.AlarmThreshold;
                notify = true;
            }
            if (notify)
                RallazoDeviceContext.Instance.NotifyDeviceUpdated(DeviceIdentifier.LightSource1, false);

        }

        /// <summary>
        /// Builds a new panel bound to this device on each call.
        /// </summary>
        public override UserControl GetUserControl()
        {
            UC_SPOX uc = new UC_SPOX();
            uc.SetSource(this);
            return uc;
        }

        /// <summary>
        /// Saves the light source as its integer enum value under a Spox node inside the Generic
        /// node, after the base class data; exceptions are logged and give false.
        /// </summary>
        public override bool WriteXml(XmlNode node)
        {
            try
            {
                if (!base.WriteXml(node))
                    return false;

                XmlNode generic_node = RallazoXmlTools.FindNode(node, "Generic", false);

                XmlNode device_node = RallazoXmlTools.FindNode(generic_node, "Spox", true);
                
                RallazoXmlTools.SetAttribute(device_node, "Version", "1");
                RallazoXmlTools.SetAttribute(device_node, "LightSource", (int)this.LightSource);



                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlWrite_Error, "SPOX", e.Message));
            }
            return false;
        }

        /// <summary>
        /// Restores lamp states from the saved light source without sending any command, so the
        /// hardware is not touched. A missing Spox node or LightSource attribute gives false.
        /// Unknown is stored as both lamps off, so it reads back as Object.
        /// </summary>
        public override bool ReadXml(XmlNode node)
        {
            try
            {
                if (!base.ReadXml(node))
                    return false;

                XmlNode generic_node = RallazoXmlTools.FindNode(node, "Generic", false);

                XmlNode device_node = RallazoXmlTools.FindNode(generic_node, "Spox", false);
                if (device_node == null)
                    return false;

                double version = 0;
                RallazoXmlTools.ReadAttribute(device_node, "Version", out version);
                int lightSource;
                if (!RallazoXmlTools.ReadAttribute(device_node, "LightSource", out lightSource))
                    return false;

                switch ((ELightSource)lightSource)
                {
                    case ELightSource.Calibration:
                        SpoxLamp_Calibration.State = true;
                        SpoxLamp_Flat.State = false;
                        break;
                    case ELightSource.Dark:
                        SpoxLamp_Calibration.State = true;
                        SpoxLamp_Flat.State = true;
                        break;
                    case ELightSource.Flat:
                        SpoxLamp_Calibration.State = false;
                        SpoxLamp_Flat.State = true;
                        break;
                    case ELightSource.Object:
                        SpoxLamp_Calibration.State = false;
                        SpoxLamp_Flat.State = false;
                        break;
                    case ELightSource.Unknown:
                        SpoxLamp_Calibration.State = false;
                        SpoxLamp_Flat.State = false;
                        break;

                }

                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlRead_Error, "SPOX", e.Message));
            }
            return false;
        }

      
    

    }

}
