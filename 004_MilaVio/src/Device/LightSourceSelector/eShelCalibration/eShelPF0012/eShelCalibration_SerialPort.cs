using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System;
using System.IO.Ports;
using System.Xml;

namespace MilaVio.Device.LightSourceSelector.eShelCalibration.eShelPF0012
{
    public class eShelCalibration_SerialPort
    {
        public string PortName { get; set; } = "";

        /// <summary>
        /// The number of identical messages sent to the eShel calibration lamps
        /// </summary>
        public int Redondancy { get; set; } = 2;

        private SerialPort _serialPort;

        public bool Init(string port_name)
        {
            PortName = port_name;
            try
            {
                // Closes any earlier port before building the new one so re-initialising does not
                // leave it held open.
                if (_serialPort != null)
                {
                    _serialPort.Close();
                }
                // 2400 baud, 8 data bits, no parity, one stop bit. The port is only created here
                // and is opened later by Open.
                _serialPort = new SerialPort(port_name, 2400, Parity.None, 8, StopBits.One);
                _serialPort.ReadBufferSize = 4096;
                _serialPort.WriteBufferSize = 4096;

                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError($"Failed to initialize to eShel calibration module on COM port [{port_name}] : {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Opens the serial port.
        /// </summary>
        /// <returns>True if succeeded to open the serial port.</returns>
        public bool Open()
        {
            // An empty name means Init was never called, so the port object may not exist.
            if (PortName.Length <= 0)
            {
                return false;
            }
            try
            {
                // Throws NullReferenceException when PortName was set without Init; that exception
                // is caught, logged, and reported as false.
                _serialPort.Open();
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError($"Failed to connect to eShel calibration module on COM port [{PortName}]: {ex.Message}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Closes the serial port.
        /// </summary>
        /// <returns>false if and exception was thrown.</returns>
        public bool Close()
        {
            // A null port, from Init never having run, throws here; it is caught, logged and
            // returned as false.
            try { _serialPort.Close(); }
            catch (Exception ex)
            {
                RallazoLogger.LogError($"Error while closing eShel calibration COM port [{PortName}]: {ex.Message}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only says whether a port name was given, not whether the port exists or is open.
        /// </summary>
        public bool IsInitialized => PortName.Length > 0;

        /// <summary>
        /// Is the serial port connexion open?
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            if (_serialPort == null)
                return false;

            return _serialPort.IsOpen;
        }

        /// <summary>
        /// Convenient method that sends a message to the eShel calibration module via the serial port.
        /// </summary>
        /// <param name="card_address"></param>
        /// <param name="instruction"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool Send(byte card_address, K8056_Message.EInstruction instruction, byte target)
        {
            return Send(new K8056_Message(card_address, instruction, target));
        }

        /// <summary>
        /// Sends a message to the eShel calibration module via the serial port.
        /// </summary>
        /// <param name="message">The message to send.</param>
        /// <returns></returns>
        public bool Send(K8056_Message message)
        {
            // Returns false without writing when the port is not open.
            if (IsConnected())
            {
                try
                {
                    var data = message.GetBytes();
                    // Write the message Redondancy times.
                    int q;
                    for (q = 0; q < Redondancy; q++)
                    {
                        _serialPort.Write(data, 0, data.Length);

                        // Waits only between copies, not after the last, so with Redondancy 2 one
                        // call takes about 10 ms.
                        if (q < Redondancy - 1)
                        {
                            System.Threading.Thread.CurrentThread.Join(10);//wait 10ms
                        }
                    }

                    return true;
                }
                catch (Exception exception)
                {
                    RallazoLogger.LogError("Failure while writing on eShel calibration module COM port: " + exception.Message);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Write eShel calibration configuration for current device
        /// </summary>
        /// <param name="node">XML node in wich the configuration is written</param>
        /// <returns>true if succeeded</returns>
        public bool WriteXml(XmlNode node)
        {
            // Creates the SerialPort child node when missing, so writing never fails for lack of
            // it.
            XmlNode file = RallazoXmlTools.FindNode(node, "SerialPort", true);

            RallazoXmlTools.SetAttribute(file, "Version", "1", true);
            RallazoXmlTools.SetAttribute(file, "PortName", PortName, true);
            RallazoXmlTools.SetAttribute(file, "Redondancy", Redondancy, true);

            return true;
        }

        /// <summary>
        /// Read the specific params serial port for the eShel calibration box
        /// </summary>
        /// <param name="node">XML node containing the configuration.</param>
        /// <returns>true if succeeded.</returns>
        public bool ReadXml(XmlNode node)
        {
            // Returns false when the SerialPort node is missing, leaving the current values as
            // they are.
            XmlNode fileNode = RallazoXmlTools.FindNode(node, "SerialPort", false);
            if (fileNode == null)
                return false;

            double version;
            RallazoXmlTools.ReadAttribute(fileNode, "Version", out version);

            // Attributes that are missing or unreadable keep their present values, so a partial
            // file only overrides what it holds.
            if (RallazoXmlTools.ReadAttribute(fileNode, "PortName", out string param))
            {
                PortName = param;
            }
            if (RallazoXmlTools.ReadAttribute(fileNode, "Redondancy", out int param2))
            {
                Redondancy = param2;
            }
            return true;
        }
    }
}
