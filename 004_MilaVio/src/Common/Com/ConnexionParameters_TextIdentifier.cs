/*
 * Connexion parameters holding one text identifier, saved as a TextIdConnexion element with
 * Version and Identifier attributes. Like the numeric variant, it gives no device connexion, since
 * GetConnexionManager returns null.
 */
using MilaVio.Common.Tools;
using System.Xml;

namespace MilaVio.Common.Com
{
    public class ConnexionParameters_TextIdentifier : IConnexionParameters
    {
        public string Identifier { get; set; } = "127.0.0.1";
        public static string NodeName { get { return "TextIdConnexion"; } }
        public ConnexionType CONNEXION_TYPE { get { return ConnexionType.TextId; } }

        /// <summary>
        /// The constructor always overwrites the property initializer, so the starting value is
        /// whatever is passed in, such as the placeholder that ConnexionParametersIO.Read passes
        /// before ReadXml.
        /// </summary>
        public ConnexionParameters_TextIdentifier(string identifier)
        {
            this.Identifier = identifier;
        }

        public IDeviceConnexion GetConnexionManager()
        {
            return null;
        }

        public bool WriteXml(XmlNode node)
        {
            XmlNode nSpecific = RallazoXmlTools.FindNode(node, ConnexionParameters_TextIdentifier.NodeName, true);
            RallazoXmlTools.SetAttribute(nSpecific, "Version", 1, true);
            RallazoXmlTools.SetAttribute(nSpecific, "Identifier", this.Identifier, true);
            return true;
        }

        /// <summary>
        /// A missing Identifier attribute keeps the current value and makes the result false.
        /// </summary>
        public bool ReadXml(XmlNode node)
        {
            XmlNode nSpecific = RallazoXmlTools.FindNode(node, ConnexionParameters_TextIdentifier.NodeName, false);
            if (nSpecific == null)
                return false;

            bool allok = true;
            int v;

            RallazoXmlTools.ReadAttribute(nSpecific, "Version", out v);

            string new_identifier;
            if (RallazoXmlTools.ReadAttribute(nSpecific, "Identifier", out new_identifier))
                this.Identifier = new_identifier;
            else
                allok = false;

            return allok;
        }
    }
}
