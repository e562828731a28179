/*
 * Serial port settings, COM1 at 9600 baud by default, kept as public fields and saved as a
 * SerialPort XML element. GetConnexionManager wraps this instance in a DeviceConnexion_SerialPort,
 * which applies the values each time it opens the port.
 */
using MilaVio.Common.Tools;
using System.Xml;

namespace MilaVio.Common.Com
{
    public class ConnexionParameters_SerialPort : IConnexionParameters
    {
        public string Port   = "COM1";
        public int    Baudrate = 9600;

        public static string NodeName { get { return "SerialPort"; } }
        public ConnexionType CONNEXION_TYPE { get { return ConnexionType.Serial; } }

        public IDeviceConnexion GetConnexionManager()
        {
            return new DeviceConnexion_SerialPort() { Parameters = this };
        }

        /// <summary>
        /// Port and Baudrate are read separately. A missing attribute keeps the old value and makes
        /// the result false; for example, only Port present gives the new port, 9600 baud and
        /// false.
        /// </summary>
        public bool ReadXml(XmlNode node)
        {
            XmlNode nSpecific = RallazoXmlTools.FindNode(node, ConnexionParameters_SerialPort.NodeName,false);
            if (nSpecific == null)
                return false;

            bool allok = true;
            int v;

            RallazoXmlTools.ReadAttribute(nSpecific, "Version", out v);

            string new_port;
            if (RallazoXmlTools.ReadAttribute(nSpecific, "Port", out new_port)) this.Port = new_port;
            else allok = false;

            int new_baud;
            if (RallazoXmlTools.ReadAttribute(nSpecific, "Baudrate", out new_baud)) this.Baudrate = new_baud;
            else allok = false;

            return allok;
        }

        public bool WriteXml(XmlNode node)
        {
            XmlNode nSpecific = RallazoXmlTools.FindNode(node, ConnexionParameters_SerialPort.NodeName, true);
            RallazoXmlTools.SetAttribute(nSpecific, "Version", 1, true);
            RallazoXmlTools.SetAttribute(nSpecific, "Port", this.Port, true);
            RallazoXmlTools.SetAttribute(nSpecific, "Baudrate", this.Baudrate, true);
            return true;
        }

    }
}
