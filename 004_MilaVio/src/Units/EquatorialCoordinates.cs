/*
 * Pairs a right ascension with a declination and stores them as the RA and DEC text attributes of
 * an EquatorialCoordinates XML node, using each part's ToString and FromString. WriteXml and
 * ReadXml accept either that node itself or a parent under which FindNode looks it up. A failed
 * read may leave one part updated and the other unchanged.
 */
using System;
using System.Xml;

using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Units
{
    /// <summary>
    /// Coordonnées équatoriales: Ascension droite et Déclinaison
    /// </summary>
    public class EquatorialCoordinates
    {
        /// <summary>
        /// Ascension droite
        /// </summary>
        public RightAscension RA { get; set; }

        /// <summary>
        /// Déclinaison
        /// </summary>
        public Declination DEC { get; set; }

        /// <summary>
        /// Constructeur
        /// Creation des objets RightAscension et Declinaison
        /// </summary>
        public EquatorialCoordinates()
        {
            RA = new RightAscension();
            DEC = new Declination();
        }

        /// <summary>
        /// Duplique l'instance courante
        /// </summary>
        /// <returns></returns>
        public EquatorialCoordinates Duplicate()
        {
            // Each part is copied through its own Duplicate, so the copy can be edited without
            // changing this instance.
            return new EquatorialCoordinates() { DEC = DEC.Duplicate(), RA = RA.Duplicate() };
        }

        /// <summary>
        /// Ecrit les coordonnées dans une node XML
        /// </summary>
        /// <param name="p_xmlNode"></param>
        /// <returns></returns>
        public bool WriteXml(XmlNode p_xmlNode)
        {
            try
            {
                XmlNode node = p_xmlNode;
                // A parent node is searched for an EquatorialCoordinates child, with the flag set
                // to true as in the other write paths of this program.
                if (node.Name != s_strNodeName)
                {
                    node = RallazoXmlTools.FindNode(p_xmlNode, s_strNodeName, true);
                }

                // Values are written in the parts' text formats, e.g. 5 h 30 min 12 s gives
                // "5H30M12.0S" and -12°, 30', 5" gives "-12°30M5.0S".
                RallazoXmlTools.SetAttribute(node, "RA", RA.ToString(), true);
                RallazoXmlTools.SetAttribute(node, "DEC", DEC.ToString(), true);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.EquatorialCoordinates_WriteXml_error, e.Message));

                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads and writes share this node name, which is also used to tell whether the node given
        /// is already the coordinates node.
        /// </summary>
        static string s_strNodeName = "EquatorialCoordinates";

        /// <summary>
        /// Lit les coordonnées depuis une node XML
        /// </summary>
        /// <param name="p_xmlNode"></param>
        /// <returns></returns>
        public bool ReadXml(XmlNode p_xmlNode)
        {
            bool bRet = true;
            try
            {
                XmlNode node = p_xmlNode;
                if (node.Name != s_strNodeName)
                {
                    node = RallazoXmlTools.FindNode(p_xmlNode, s_strNodeName, true);
                }
                
                // La node ne contient pas la ligne de config attendue
                if(node.Name != s_strNodeName)
                {
                    return false;
                }

                // Attributes other than RA and DEC are ignored. A missing attribute leaves that
                // part at its current value, which is zero for a new instance.
                foreach (XmlAttribute attribut in node.Attributes)
                {
                    if (attribut.Name == "RA")
                    {
                        if (!RA.FromString(attribut.Value))
                        {
                            bRet = false;
                        }
                    }
                    else if (attribut.Name == "DEC")
                    {
                        if (!DEC.FromString(attribut.Value))
                        {
                            bRet = false;
                        }
                    }
                }

            }
            catch
            {
                // This path returns before the logging step, so only parse failures of RA or DEC
                // are logged below.
                bRet = false;
                return false;
            }

            if (!bRet)
            {
                // The log names the node that was passed in, through its BaseURI and its name.
                RallazoLogger.LogError(string.Format(RallazoStrings.EquatorialCoordinates_ReadXml_error, p_xmlNode.BaseURI + "/" + p_xmlNode.Name));
            }

            return bRet;
        }


    }
}
