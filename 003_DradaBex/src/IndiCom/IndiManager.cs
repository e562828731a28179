using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using DradaBex.Device;
using DradaBex.IProperties;
using System.Threading;
using System.Xml.Schema;
using System.Xml.Linq;

namespace DradaBex.IndiCom
{
    /// <summary>
    /// Turns the INDI XML stream into devices and vectors. Outgoing text from devices and requests
    /// reaches the current TcpManager through TextToSend.
    /// </summary>
    public class IndiManager : ITextReceived, ITextToSend
    {
        /// <summary>
        /// TextReceived calls of this instance run one at a time.
        /// </summary>
        private object m_lock = new object();

        /// <summary>
        /// Stored on TcpManager, so the level is lost when Start replaces TcpManager unless it is
        /// copied over.
        /// </summary>
        public IndiTraceLevel TraceLevel
        {
            get => TcpManager.TraceLevel;
            set => TcpManager.TraceLevel = value;
        }

        public string DebugLogFilename { get; set; } = "";

        public IndiTcpManager TcpManager = new IndiTcpManager();
        IndiXmlFragmentParser m_indi_xml_fragment_parser = new IndiXmlFragmentParser();

        // List of buffered messages: received ones are scanned from the beginning of the list, so that 
        // all messages will be decomposed and added into this list, then frament parser will find which
        // one can be processed. Upon ack'ing a response/ def, the message will be removed from the list
        private List<string> MessageBuffer = new List<string>();

        // when a property is getting a message from the indi server, notify raised using this manager
        public event EventHandler<IndiDeviceBase> NewDevice;
        // Upon disconnect 
        public event EventHandler<IndiDeviceBase> DeviceRemoved;
        public event EventHandler<string> TextToSend;
        public event EventHandler<IndiTcpStartStatus> CommunicationStartedStatus;
        public event EventHandler<string> ServerMessageReceived;

        // The image is a single property
        // For multiple camera use, multiple instances of ICamera are required
        // Each one is created upon DeviceDetected event
        public volatile Dictionary<string, IndiDeviceBase> Devices = new Dictionary<string, IndiDeviceBase>();

        // Upon requesting communication start, Start() will return once the answer is received
        // (or when time spent will be too long to wait)
        private EventWaitHandle m_waitComStartStatus = new EventWaitHandle(false, EventResetMode.AutoReset);

        // Upon requesting start for device camera, it will return a camera object if found in a certain time
        // (camera is immediately created when discovered and not just defined)
        private EventWaitHandle m_waitCamera = new EventWaitHandle(false, EventResetMode.AutoReset);

        // INDI Message manaher ctor
        public IndiManager()
        {
            // Lets WaitForCamera wake up as soon as any device is added.
            NewDevice += OnNewDevice;
        }

        /// <summary>
        /// TcpManager.Stop only sets a flag; the read thread drops what it reads afterwards, and
        /// the lock lets the text being parsed finish first. Devices are cleared without raising
        /// DeviceRemoved, and a partly received message is dropped.
        /// </summary>
        public void Stop()
        {
            lock (m_lock)
            {
                // Disconnect socket
                TcpManager.Stop(); // Note Stop() does not raise Disconnect event

                // Clear devices dictionary
                Devices.Clear();
                MessageBuffer.Clear();
                m_indi_xml_fragment_parser = new IndiXmlFragmentParser();
            }
        }

        public void StartAsync(string address, int port)
        {
            IndiTcpStartStatus status;
            // With wait 0, Start returns true at once with a null status, and the send timeout
            // becomes 0, meaning no timeout.
            Start(address, port, 0, out status);
        }

        public bool Start(string address, int port, int wait_s, out IndiTcpStartStatus start_status)
        {
            // wait_s is both how long to wait for the connect result and the send timeout in
            // seconds. With wait_s of 0 or less, the result is true and start_status is null.
            Stop(); // First break current communications if any

            // Must run before TcpManager is replaced: removing the handler needs the old instance,
            // or old managers would keep receiving outgoing text.
            if (TextToSend != null)
                TextToSend -= TcpManager.SendText;

            // Create new manager
            var engine_log_level = TraceLevel;
            TcpManager = new IndiTcpManager();
            TraceLevel = engine_log_level;
            TcpManager.StartCommunicationStatusUpdate += OnIndiCommunicationStatusUpdated;
            TcpManager.Error += OnIndiCommunicationError;

            TextToSend += TcpManager.SendText;

            // A result left signaled by an earlier start (StartAsync, or a wait that timed out)
            // must not answer for this one.
            m_waitComStartStatus.Reset();
            TcpManager.Start(address, port, wait_s, this, DebugLogFilename);

            if (wait_s > 0)
            {
                // WaitOne takes milliseconds: wait_s 5 waits 5000 ms. Timing out reports "No
                // answer" even though the read thread keeps trying.
                if (!m_waitComStartStatus.WaitOne(wait_s * 1000))
                {
                    start_status = new IndiTcpStartStatus(false, new Exception("No answer"));
                    return false;
                }
                start_status = TcpManager.LastConnexionStartStatus;
                return start_status == null ? false : start_status.IsConnected;
            }
            start_status = null;
            return true;
        }

        private void OnIndiCommunicationStatusUpdated(object sender, IndiTcpStartStatus start_status)
        {
            // Runs on the read thread for both success and failure. After a failure, getProperties
            // is not sent because Send returns false without a stream.
            m_waitComStartStatus.Set();

            // Once connected, send getProperties request to initiate communication exchanges in accordance with INDI protocol
            GetServerProperties();

            if (CommunicationStartedStatus != null)
                CommunicationStartedStatus.Invoke(sender, start_status);
        }

        /// <summary>
        /// Raised by the read thread when the server is lost: its devices are removed, each with
        /// DeviceRemoved, and CommunicationStartedStatus reports the connection as down.
        /// </summary>
        private void OnIndiCommunicationError(object sender, string message)
        {
            lock (m_lock)
            {
                foreach (var device_name in new List<string>(Devices.Keys))
                    RemoveDevice(device_name);
            }
            CommunicationStartedStatus?.Invoke(sender, new IndiTcpStartStatus(false, new Exception(message)));
        }

        private void OnNewDevice(object sender, IndiDeviceBase device)
        {
            // Notify
            m_waitCamera.Set();
        }

        // This method manages a delicate situation where the driver and the front end are started at the same time
        // (by a common script). To start communications with the server, the Telescope object must be defined
        // using the ProfileManager object (telescope_client), which itself requires communications to be
        // working. To by pass this issue, the client initiates a quick no wait communication, which will be left opened
        // or not in accordance with the connectivity params
        public bool WaitForCamera(string id, int duration_ms, out IndiCCD camera)
        {
            // A negative duration_ms waits without limit. Each wakeup re-checks Devices and waits
            // only for the remaining time: 3000 ms with 1200 elapsed waits 1800 more.
            camera = null;

            // Block until property is found
            DateTime starting = DateTime.Now;
            int duration = duration_ms;
            do
            {
                duration = (int)(DateTime.Now - starting).TotalMilliseconds;

                // The read thread adds devices and Stop clears them under m_lock.
                IndiDeviceBase device;
                lock (m_lock)
                    Devices.TryGetValue(id, out device);
                if (device != null)
                {
                    // Must be created explicitly for its properties to be saved into the .xml
                    camera = new IndiCCD { DeviceBase = device };
                    if ( camera != null )
                    {
                        camera.EnableBLOB(true); // Default state 
                        return true;
                    }
                }
                else // Wait for notification about a new device
                    m_waitCamera.WaitOne(duration_ms < 0 ? Timeout.Infinite : Math.Max(0, duration_ms - duration));
            }
            while (duration_ms < 0 || duration < duration_ms);

            return false;
        }

        // Request all defined properties to INDI server
        // Subsequent exchanges will be made using xml messages strictly starting
        // with property set and def categories defined in INDI protocol - it is not JSon!
        public void GetServerProperties()
        {
            // Produces <getProperties version="1.7" />, asking the server to define every property
            // of every device.
            string query = new XElement(@"getProperties", 
                new XAttribute(@"version", "1.7")).ToString();
            MessageToSend(this, query);
        }

        public void TextReceived(string text)
        {
            // Runs on the read thread. Chunks may end in the middle of an element, so each is
            // added to MessageBuffer and GetFragments decides which complete fragments to parse.
            lock (m_lock)
            {
                MessageBuffer.Add(text);

                // Split received datagram into fragments and returns number of fragments
                string[] fragments;
                if (m_indi_xml_fragment_parser.GetFragments(MessageBuffer, out fragments))
                {
                    foreach (var xml in fragments)
                        ParseXML(xml);
                }
            }
        }

        /// <summary>
        /// vector holds the last vector read, so following def*, set* and one* member elements
        /// attach to it. Only that last vector is notified. Any exception gives false, and changes
        /// already applied stay.
        /// </summary>
        bool ParseXML(string xml)
        {
            string type = "";
            string subtype = "";

            try
            {
                // Fragment conformance accepts several top-level elements with no declaration.
                // CheckCharacters false lets through characters XML does not allow.
                var settings = new XmlReaderSettings
                {
                    ConformanceLevel = ConformanceLevel.Fragment,
                    Async = true,
                    CheckCharacters = false,
                    IgnoreComments = true,
                    IgnoreProcessingInstructions = true,
                    ValidationType = ValidationType.None,
                    ValidationFlags = XmlSchemaValidationFlags.None,
                };

                var reader = XmlReader.Create(new StringReader(xml), settings);

                IVectorProperty vector = null;
                IndiDeviceBase device = null;

                switch (TraceLevel)
                {
                    case IndiTraceLevel.Truncated:
                        // Fragments over 10000 characters are cut to their first 200, so large
                        // BLOB messages do not flood the console.
                        string xml_tg = xml.Length > 10000 ? xml.Substring(0, Math.Min(200, xml.Length)) : xml;
                        Console.WriteLine("<<< " + xml_tg);
                        break;
                    case IndiTraceLevel.Full:
                        Console.WriteLine("<<< " + xml);
                        break;
                    default:
                        break;
                }

                // A new reader starts on NodeType None, so the first pass does nothing and Read
                // then moves to the first element.
                do
                {
                    try
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // Include check for truncated strings
                                type = reader.Name.ToLower().Substring(0, 3);
                                subtype = reader.Name.Substring(3, reader.Name.Length - 3).ToLower();
                                type = type == null ? "" : type;
                                subtype = subtype == null ? "" : subtype;

                                // Switch is optimized by a first character match
                                switch (type)
                                {
                                    case "mes":
                                        // <message device='CCD Simulator' name='DRIVER_INFO' timestamp='2016-04-13T17:15:24' message='2016-04-13T17:15:24: Congratulation! You successfully connected to driver indi_simulator_ccd'/>
                                        string message_device_name = reader.GetAttribute("device");
                                        string message = reader.GetAttribute("message");
                                        // A message for a known device goes to that device.
                                        // Others, including messages with no device, are raised as
                                        // server messages.
                                        if (message_device_name != null && Devices.ContainsKey(message_device_name))
                                            Devices[message_device_name].NotifyMessageReceived(message);
                                        else
                                            ServerMessageReceived?.Invoke(this, message);
                                        break;

                                    case "del":
                                        string del_device_name = reader.GetAttribute("device");
                                        // A delete for an unknown device is ignored. Without a
                                        // name, the whole device goes. With a name, the property
                                        // goes, and then the device too if nothing is left.
                                        if (del_device_name != null && Devices.ContainsKey(del_device_name))
                                        {
                                            var device_to_remove = Devices[del_device_name];
                                            string del_property_name = reader.GetAttribute("name");
                                            if (del_property_name == null || del_property_name.Length == 0)
                                            {
                                                // Remove device if no property is mentioned
                                                RemoveDevice(del_device_name);
                                            }
                                            else
                                            {
                                                // Delete the selected property
                                                // If no device is remaining, it will be deleted on next getProperties()
                                                Devices[del_device_name].DeleteProperty(del_property_name);
                                                // Remove device if no more property is available
                                                if (device_to_remove.PropertiesCount == 0)
                                                    RemoveDevice(del_device_name);
                                            }
                                        }
                                        break;

                                    // Requests properties
                                    // (Not (yet) processed by INDI drivers)
                                    case "get":
                                        //      <getProperties version='1.7'/>
                                        //      <getProperties version='1.7' device='CCD Simulator'/>
                                        //      <getProperties version='1.7' device='CCD Simulator' name='CCD_EXPOSURE_REQUEST'/>
                                        break;

                                    case "def":
                                    case "new":
                                        if (IVectorFactory.IsVector(subtype))
                                        {
                                            // continue in a do-while jumps to the condition, so
                                            // reader.Read() still moves on to the next node.
                                            if (!IVectorFactory.ParseVector(reader, out vector))
                                                continue;

                                            // Very important: vector (frame) is added only here
                                            // It is not added by default in the IVectorProperty class
                                            if (!Devices.ContainsKey(vector.Device))
                                                device = AddNewDevice(vector.Device);
                                            else // just add vector to new property list
                                                device = Devices[vector.Device];

                                            device.Set(vector);
                                        }
                                        else
                                        {
                                            // The member joins the vector read before it. With no
                                            // vector yet, it is dropped.
                                            ParseMember(reader, vector);
                                        }
                                        break;

                                    case "set":
                                        if (IVectorFactory.IsVector(subtype))
                                        {
                                            // Vector already exists and has been requested to update some parameters
                                            string set_device_name = reader.GetAttribute("device");
                                            string set_name = reader.GetAttribute("name");

                                            // A missing device attribute makes ContainsKey throw
                                            // ArgumentNullException, which ends this fragment with
                                            // false.
                                            if (!Devices.ContainsKey(set_device_name))
                                                device = AddNewDevice(set_device_name);
                                            else // Just add vector to existing device property list
                                                device = Devices[set_device_name];

                                            // If the property does not exist, create it
                                            if (!device.FindVector(subtype, set_name, out vector))
                                            {
                                                IVectorFactory.ParseVector(reader, out vector);
                                                device.Set(vector);
                                            }
                                            else // Update the provided parameters
                                            {
                                                vector.Parse(reader);
                                            }
                                        }
                                        else
                                        {
                                            ParseMember(reader, vector);
                                        }
                                        break;

                                    case "one":
                                        // Members of new* vectors come as one* elements and attach
                                        // to the current vector like def and set members.
                                        ParseMember(reader, vector);
                                        break;

                                    default:
                                        break;
                                }
                                break;
                            case XmlNodeType.Attribute:
                                break;
                            case XmlNodeType.Text:
                                break;
                            case XmlNodeType.CDATA:
                                break;
                            case XmlNodeType.EntityReference:
                                break;
                            case XmlNodeType.EndElement:
                                break;
                            case XmlNodeType.XmlDeclaration:
                                break;
                        }
                    }
                    catch (XmlException ex)
                    {
                        // Ends the whole fragment. Vectors and devices already changed stay
                        // changed, but no vector notification is raised.
                        Console.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                        return false;
                    }
                }
                while (reader.Read());

                reader.Close();

                // Notify
                if (vector != null && vector.Name.Length != 0 && device != null)
                    device.NotifyVectorReceived(vector);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// A member the vector already holds is updated in place, so what the element leaves out
        /// (label, format, min, max, step) stays as defined. Other members are created.
        /// </summary>
        private static void ParseMember(XmlReader reader, IVectorProperty vector)
        {
            IProperty property;
            if (vector != null && vector.Properties.TryGetValue(reader.GetAttribute("name") ?? "", out property))
                property.Parse(reader);
            else if (IPropertyFactory.ParseProperty(reader, out property))
                vector?.AddProperty(property);
        }

        private IndiDeviceBase AddNewDevice(string device_name)
        {
            // A repeated name returns the existing device without raising NewDevice.
            if (Devices.ContainsKey(device_name))
                return Devices[device_name];

            Devices.Add(device_name, new IndiDeviceBase { Name = device_name, Lock = m_lock });
            var device = Devices[device_name];
            // Wires the device's outgoing requests to TextToSend before NewDevice, so handlers can
            // send at once.
            device.MessageToSend += MessageToSend;
            NewDevice?.Invoke(this, device);
            return device;
        }

        private void RemoveDevice(string device_name)
        {
            if (!Devices.ContainsKey(device_name))
                return;

            var device = Devices[device_name];
            // Removed from Devices before DeviceRemoved is raised. The handler gets the removed
            // instance, which is no longer in the dictionary.
            Devices.Remove(device_name);
            DeviceRemoved?.Invoke(this, device);
        }

        void MessageToSend(object source, string message)
        {
            // Does nothing while no TcpManager is subscribed, for example before the first Start.
            TextToSend?.Invoke(source, message);
        }
    }
}
