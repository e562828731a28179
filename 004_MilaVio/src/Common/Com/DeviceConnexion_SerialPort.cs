/*
 * Opens a serial port with the settings of a ConnexionParameters_SerialPort and hands out its base
 * stream. One SerialPort object is reused across open and close cycles.
 */
using MilaVio.Common.Log;
using System;
using System.IO;
using System.IO.Ports;

namespace MilaVio.Common.Com
{
    public class DeviceConnexion_SerialPort : IDeviceConnexion
    {
        public ConnexionParameters_SerialPort Parameters { get; set; }

        SerialPort _serialPort = new SerialPort();

        public bool GetStream(out Stream stream)
        {
            try
            {
                // The settings are copied on every call, so edits to Parameters take effect at the
                // next open. RTS and DTR are raised before the port is opened.
                _serialPort.PortName = Parameters.Port;
                _serialPort.BaudRate = Parameters.Baudrate;
                _serialPort.RtsEnable = true;
                _serialPort.DtrEnable = true;

                _serialPort.Open();
                stream = _serialPort.BaseStream;
                return true;
            }
            catch(Exception ex)
            {
                // Naming or opening a port that is already open also lands here.
                RallazoLogger.LogError("Opening serial port failed: " + ex.Message);
                stream = null;
                return false;
            }
        }

        public void CloseStream()
        {
            _serialPort.Close();
        }
    }
}
