/*
 * Static XML helpers used by property and device persistence. Node and attribute creation accept
 * either the XmlDocument itself or any node inside it and resolve the owning document either way.
 * Attribute reads match names case-insensitively, and the typed overloads build on the string
 * reader.
 */
using System;
using System.Xml;

namespace USIS.Tools
{
    class UsisXml
    {
        /// <summary>
        /// Searches only the direct children and returns the first one whose name matches exactly,
        /// with case counting.
        /// </summary>
        public static bool FindNode(XmlNode node, string name, out XmlNode node_found)
        {
            node_found = null;

            for (int index = 0; index < node.ChildNodes.Count; index++)
            {
                if (node.ChildNodes[index].Name == name)
                {
                    node_found = node.ChildNodes[index];
                    return true;
                }
            }
            return false;
        }

        public static XmlNode CreateNode(XmlNode node, string name)
        {
            // A document's OwnerDocument is null, which is why the node itself is used as the
            // document in that case.
            XmlDocument doc = (node.OwnerDocument == null ? (XmlDocument)node : node.OwnerDocument);
            // EncodeName escapes characters that are not allowed in element names, such as a space
            // becoming _x0020_, so property names can be used as tags.
            string element_name = XmlConvert.EncodeName(name);
            XmlNode node_result = doc.CreateElement(element_name);
            node.AppendChild(node_result);
            return node_result;
        }

        public static XmlAttribute AddAttribute(XmlNode node, string name, string value)
        {
            XmlDocument doc = (node.OwnerDocument == null ? (XmlDocument)node : node.OwnerDocument);

            XmlAttribute result = doc.CreateAttribute(name);
            result.Value = value;

            node.Attributes.Append(result);

            return result;
        }

        public static XmlAttribute AddAttribute(XmlNode node, string name, bool value)
        {
            XmlDocument doc = (node.OwnerDocument == null ? (XmlDocument)node : node.OwnerDocument);

            XmlAttribute result = doc.CreateAttribute(name);
            // Written as "1" or "0" to match the bool reader below.
            result.Value = value ? "1" : "0";

            node.Attributes.Append(result);

            return result;
        }

        public static XmlAttribute AddAttribute(XmlNode node, string name, int value)
        {
            XmlDocument doc = (node.OwnerDocument == null ? (XmlDocument)node : node.OwnerDocument);

            XmlAttribute result = doc.CreateAttribute(name);
            result.Value = value.ToString();

            node.Attributes.Append(result);

            return result;
        }

        public static bool ReadAttribute(XmlNode node, string name, out string value)
        {
            // The name is encoded the same way CreateNode encodes names and then lower-cased, so
            // "selectedindex" finds "SelectedIndex". A missing attribute yields "".
            string name_lower = XmlConvert.EncodeName(name).ToLower();
            foreach (XmlAttribute attribute in node.Attributes)
            {
                if (attribute.Name.ToLower() == name_lower)
                {
                    value = attribute.Value;
                    return true;
                }
            }
            value = "";
            return false;
        }

        public static bool ReadAttribute(XmlNode node, string name, out int value)
        {
            if (!ReadAttribute(node, name, out string value_str))
            {
                value = 0;
                return false;
            }
            
            // A present but unparsable value returns false with value 0. Parsing uses the current
            // culture.
            return int.TryParse(value_str, out value);
        }

        public static bool ReadAttribute(XmlNode node, string name, out bool value)
        {
            if (!ReadAttribute(node, name, out string value_str))
            {
                value = false;
                return false;
            }
            // Any text other than "0" counts as true, including "true" and "".
            value = (value_str != "0");
            return true;            
        }

        public static bool ReadAttribute(XmlNode node, string name, out double value)
        {
            if (!ReadAttribute(node, name, out string value_str))
            {
                value = 0;
                return false;
            }

            // Parsing uses the invariant culture, so only '.' works as the decimal separator here.
            return Double.TryParse(value_str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
        }
    }
}
