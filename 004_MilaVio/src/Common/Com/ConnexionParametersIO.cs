/*
 * Saves and restores connexion parameters under a Connexion child of a given XML node. Write lets
 * the parameters object write its own element. Read picks the concrete type from whichever
 * specific element is present, then lets that object read the values.
 */
using MilaVio.Common.Tools;
using System.Xml;

namespace MilaVio.Common.Com
{
    public class ConnexionParametersIO
    {
        static public bool Write(XmlNode node, IConnexionParameters connexion)
        {
            XmlNode nConnexion = RallazoXmlTools.FindNode(node, "Connexion", true);
            return connexion.WriteXml(nConnexion);
        }

        static public bool Read(XmlNode node, out IConnexionParameters connexion)
        {
            connexion = null;
            XmlNode nConnexion;
            if (!RallazoXmlTools.FindNode(node, "Connexion", false, out nConnexion))
                return false;

            XmlNode nSpecific;
            // The elements are checked in this fixed order, so if several exist the first match
            // wins. The constructor arguments are placeholders that ReadXml replaces.
            if (RallazoXmlTools.FindNode(nConnexion, ConnexionParameters_IP.NodeName, false, out nSpecific))
                connexion = new ConnexionParameters_IP();
            else if (RallazoXmlTools.FindNode(nConnexion, ConnexionParameters_SerialPort.NodeName, false, out nSpecific))
                connexion = new ConnexionParameters_SerialPort();
            else if (RallazoXmlTools.FindNode(nConnexion, ConnexionParameters_NumericIdentifier.NodeName, false, out nSpecific))
                connexion = new ConnexionParameters_NumericIdentifier(0);
            else if (RallazoXmlTools.FindNode(nConnexion, ConnexionParameters_TextIdentifier.NodeName, false, out nSpecific))
                connexion = new ConnexionParameters_TextIdentifier("");
            else
                return false;

            // connexion stays assigned even when ReadXml reports missing values and this returns
            // false.
            return connexion.ReadXml(nSpecific);
        }
    }
}
