/*
 * Connexion parameters made of one integer identifier, saved as a NumericIdConnexion element with
 * Version and Identifier attributes. No device connexion comes with it: GetConnexionManager
 * returns null, so callers must handle a null manager for this type.
 */
using MilaVio.Common.Tools;
using System.Xml;

namespace MilaVio.Common.Com
{
    public class ConnexionParameters_NumericIdentifier : IConnexionParameters
    {
        public static string NodeName { get { return "NumericIdConnexion"; } }
        public ConnexionType CONNEXION_TYPE { get { return ConnexionType.NumericId; } }

        public int Identifier { get; set; }

        public ConnexionParameters_NumericIdentifier(int identifier)
        {
            this.Identifier = identifier;
        }

        public IDeviceConnexion GetConnexionManager()
        {
            return null;
        }

        public bool WriteXml(XmlNode node)
        {
            XmlNode nSpecific = RallazoXmlTools.FindNode(node, ConnexionParameters_NumericIdentifier.NodeName, true);
            RallazoXmlTools.SetAttribute(nSpecific, "Version", 1, true);
            RallazoXmlTools.SetAttribute(nSpecific, "Identifier", this.Identifier, true);
            return true;
        }

        /// <summary>
        /// Returns false when the element or its Identifier attribute is missing. In the second
        /// case Identifier keeps its earlier value, such as the 0 placeholder that
        /// ConnexionParametersIO.Read constructs it with.
        /// </summary>
        public bool ReadXml(XmlNode node)
        {
            XmlNode nSpecific = RallazoXmlTools.FindNode(node, ConnexionParameters_NumericIdentifier.NodeName,false);
            if (nSpecific == null)
                return false;

            bool allok = true;
            int v;

            RallazoXmlTools.ReadAttribute(nSpecific, "Version", out v);

            int new_identifier;
            if (RallazoXmlTools.ReadAttribute(nSpecific, "Identifier", out new_identifier))
                this.Identifier = new_identifier;
            else
                allok = false;

            return allok;
        }
    }
}
