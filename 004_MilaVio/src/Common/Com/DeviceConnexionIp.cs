/*
 * Opens and reuses a TCP connection to the endpoint held in a ConnexionParameters_IP, which must
 * be assigned before any other member is used. GetStream connects lazily and returns the same
 * network stream while the client stays connected. Changing IpAddress or Port drops a live
 * connection, so the next GetStream dials the new endpoint. CloseStream resets the client so the
 * next call connects fresh. The class also reads and writes the same IpConnexion XML form as its
 * parameters.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using System;
using System.IO;
using System.Net.Sockets;
using System.Xml;

namespace MilaVio.Common.Com
{
    public class DeviceConnexionIp : IDeviceConnexion
    {
        public ConnexionParameters_IP Parameters { get; set; }

        public string IpAddress
        {
            get { return Parameters.IpAddress; }
            set
            {
                if (Parameters.IpAddress == value)
                    return;

                // Only a connected client is discarded. An unconnected one is kept and connects to
                // the new address on the next GetStream.
                if (_tcpClient != null)
                    if (_tcpClient.Connected)
                    {
                        _tcpClient.Close();
                        _tcpClient = null;
                    }

                Parameters.IpAddress = value;
            }
        }
        public int Port
        {
            get { return Parameters.Port; }
            set
            {
                if (Parameters.Port == value)
                    return;

                if (_tcpClient != null)
                    if (_tcpClient.Connected)
                    {
                        _tcpClient.Close();
                        _tcpClient = null;
                    }

                Parameters.Port = value;
            }
        }

        TcpClient _tcpClient = null;
        Stream _stream = null;

        public bool GetStream(out Stream stream)
        {
            try
            {
                if (_tcpClient == null)
                    _tcpClient = new TcpClient();

                // Connects only when needed; otherwise the stream from the earlier connect is
                // returned again.
                if (!_tcpClient.Connected)
                {
                    _tcpClient.Connect(IpAddress, Port);
                    _stream = _tcpClient.GetStream();
                }

                stream = _stream;

                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("Opening IP connexion failed: " + ex.Message);
                stream = null;
                return false;
            }
        }

        public void CloseStream()
        {
            if (_tcpClient == null)
                return;
            _tcpClient.Close();
            // A closed TcpClient cannot connect again, so a new one is made for the next
            // GetStream.
            _tcpClient = new TcpClient();
        }

        public bool WriteXml(XmlNode node)
        {
            XmlNode nSpecific = RallazoXmlTools.FindNode(node, "IpConnexion", true);
            RallazoXmlTools.SetAttribute(nSpecific, "Version", 1, true);
            RallazoXmlTools.SetAttribute(nSpecific, "IP", this.IpAddress, true);
            RallazoXmlTools.SetAttribute(nSpecific, "Port", this.Port, true);
            return true;
        }

        /// <summary>
        /// Values go through the IpAddress and Port setters, so reading a different endpoint closes
        /// an open connection.
        /// </summary>
        public bool ReadXml(XmlNode node)
        {
            XmlNode nSpecific = RallazoXmlTools.FindNode(node, "IpConnexion",false);
            if (nSpecific == null)
                return false;

            bool allok = true;
            int v;

            RallazoXmlTools.ReadAttribute(nSpecific, "Version", out v);

            string new_ip;
            if (RallazoXmlTools.ReadAttribute(nSpecific, "IP", out new_ip))this.IpAddress = new_ip;
            else allok = false;

            int new_port;
            if (RallazoXmlTools.ReadAttribute(nSpecific, "Port", out new_port)) this.Port = new_port;
            else allok = false;

            return allok;
        }
    }
}
