using MilaVio.Common.Tools;
using System.Xml;

namespace MilaVio.Common.Com
{
    public class ConnexionParameters_IP : IConnexionParameters
    {
        public string IpAddress { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 50000;

        public static string NodeName { get { return "IpConnexion"; } }
        public ConnexionType CONNEXION_TYPE { get { return ConnexionType.IP; } }

        public IDeviceConnexion GetConnexionManager()
        {
            return new DeviceConnexionIp() { Parameters = this };
        }

        public bool WriteXml(XmlNode node)
        {
            XmlNode nSpecific = RallazoXmlTools.FindNode(node, ConnexionParameters_IP.NodeName, true);
            RallazoXmlTools.SetAttribute(nSpecific, "Version", 1, true);
            RallazoXmlTools.SetAttribute(nSpecific, "IP", this.IpAddress, true);
            RallazoXmlTools.SetAttribute(nSpecific, "Port", this.Port, true);
            return true;
        }

        /// <summary>
        /// Each attribute is read on its own: a missing one keeps the current value and makes the
        /// result false. For example, IP present but no Port sets IpAddress, keeps 50000 and
        /// returns false.
        /// </summary>
        public bool ReadXml(XmlNode node)
        {
            XmlNode nSpecific = RallazoXmlTools.FindNode(node, ConnexionParameters_IP.NodeName,false);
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
