/*
 * Extension methods over System.Xml for building and reading documents. CreateXmlDoc starts a
 * document, FindNode and AddNode locate or append child elements, and SetAttribute and
 * ReadAttribute store attribute values and parse them back. Names mostly pass through
 * XmlConvert.EncodeName, so text holding characters invalid in XML names still becomes a legal
 * name. Numbers are written with the invariant culture and booleans as 1 or 0, and the typed
 * ReadAttribute overloads parse those forms. FindNode and SetAttribute catch exceptions, log them
 * and return false instead of throwing.
 */
#region "using"

using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using System;
using System.Globalization;
using System.Xml;

#endregion

namespace MilaVio.Common.Tools
{
    public static class RallazoXmlTools
    {
		#region "methods"

		#region "create"
		public static XmlDocument CreateXmlDoc()
		{
			XmlDocument doc = new XmlDocument();
			XmlDeclaration xmldecl;
			// Only the version is given; a null encoding and a null standalone leave those parts
			// out of the declaration.
			xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
			doc.AppendChild(xmldecl);
			return doc;
		}
		#endregion // creation

		#region "read"

		/// <summary>
		/// find a node by its name. create it if necessary and asked
		/// </summary>
		public static XmlNode FindNode(this XmlNode node, String name, bool create = false, bool exactName = true)
		{
			XmlNode node_found;
			// This returns null when nothing is found and create is false, or after a logged
			// exception.
			FindNode(node, name, create, out node_found, exactName);
			return node_found;
		}

		/// <summary>
		/// Only the node itself and its direct children are searched, and the first match wins.
		/// Returns true when a node is found or created. On any exception, logs it and returns
		/// false with node_found left null. exactName false matches names whatever their case.
		/// </summary>
		public static bool FindNode(this XmlNode node, String name, bool create, out XmlNode node_found, bool exactName = true)
		{
			StringComparison comparison = exactName ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			// EncodeName escapes characters that are not allowed in XML names, e.g. "my node"
			// becomes "my_x0020_node".
			String xmlcomp_name = XmlConvert.EncodeName(name);
			node_found = null;
			try
			{
				// The node itself is compared with the name as given, while its children below are
				// compared with the encoded form.
				if (string.Equals(node.Name, name, comparison))
				{
					node_found = node;
					return true;
				}
				else
					for (int i = 0; i < node.ChildNodes.Count; ++i)
					{
						XmlNode xmlnode = node.ChildNodes[i];
						if (string.Equals(xmlnode.Name, xmlcomp_name, comparison))
						{
							node_found = xmlnode;
							return true;
						}
					}
				// With create, the new child is appended under node with the encoded name, so a
				// later search by the same name finds it.
				if (node_found == null)
					if (create)
					{
						node_found = AddNode(node, xmlcomp_name);
						return true;
					}
				return false;
			}
			catch (Exception exc)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.RallazoXmlFile_FindNode_error, exc.Message), LogLevel.Basic);
				return false;
			}
		}
		#endregion // read

		#region "write"
		public static XmlNode AddNode(this XmlNode node, string name)
		{
			// When node is the XmlDocument itself, its OwnerDocument is null and the document
			// creates the element directly; a document holds only one root element, so appending a
			// second one there throws.
			XmlNode new_node = (node.OwnerDocument == null ? (XmlDocument)node : node.OwnerDocument).CreateElement(name);
			node.AppendChild(new_node);
			return new_node;
		}		
		#endregion // write


		#region "Attribute"

		#region "write"

		#region "public"
		public static bool SetAttribute(this XmlNode node, String name, bool value, bool replace = true)
		{
			// Booleans are stored as "1" or "0", the form that ReadAttribute(out bool) parses
			// back.
			return SetAttribute(node, name, value ? 1 : 0, replace);
		}
		public static bool SetAttribute(this XmlNode node, String name, int value, bool replace = true)
		{
			// The invariant culture keeps the text the same in every locale, e.g. 3.5 is written
			// "3.5", never "3,5".
			return SetAttribute(node, name, value.ToString(System.Globalization.CultureInfo.InvariantCulture), replace);
		}
		public static bool SetAttribute(this XmlNode node, String name, Decimal value, bool replace = true)
		{
			return SetAttribute(node, name, value.ToString(System.Globalization.CultureInfo.InvariantCulture), replace);
		}
		public static bool SetAttribute(this XmlNode node, String name, double value, bool replace = true)
		{
			return SetAttribute(node, name, value.ToString(System.Globalization.CultureInfo.InvariantCulture), replace);
		}
		public static bool SetAttribute(this XmlNode p_xmlNode, String p_strAttributeName, String p_strAttributeValue, bool replace = true)
		{
			string xmlcomp_name = XmlConvert.EncodeName(p_strAttributeName);
			try
			{
				// With replace, the first attribute whose name equals the encoded name takes the
				// new value; without it the search is skipped and a new attribute is appended.
				if (replace)
				{
					// Attributes is null on nodes such as the document itself; the exception that
					// causes is caught and logged below, and false is returned.
					foreach (XmlAttribute attr in p_xmlNode.Attributes)
					{
						if (attr.Name == xmlcomp_name)
						{
							attr.Value = p_strAttributeValue;
							return true;
						}
					}
				}
				XmlAttribute new_attr = (p_xmlNode.OwnerDocument == null ? (XmlDocument)p_xmlNode : p_xmlNode.OwnerDocument).CreateAttribute(xmlcomp_name);
				new_attr.Value = p_strAttributeValue;
				p_xmlNode.Attributes.Append(new_attr);
				return true;
			}
			catch (Exception exc)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.RallazoXmlFile_SetAttribute_error, exc.Message), LogLevel.Basic);
			}
			return false;
		}
		#endregion // public

		#endregion // write

		#region "read"
		public static bool ReadAttribute(this XmlNode node, String name, out String value)
		{
			string xmlcomp_name = XmlConvert.EncodeName(name);
			// When the attribute is missing, value stays empty and the method returns false; any
			// exception also gives false, without logging.
			value = "";
			try
			{
				foreach (XmlAttribute attr in node.Attributes)
				{
					if (attr.Name == xmlcomp_name)
					{
						value = attr.Value;
						return true;
					}
				}
				return false;
			}
			catch { return false; }
		}
		public static bool ReadAttribute(this XmlNode node, String name, out double value)
		{
			value = 0;
			String stringValue;
			if (!ReadAttribute(node, name, out stringValue))
				return false;

            if (!RallazoConvert.TryParse(stringValue, out value))
                return false;
			return true;
		}
		public static bool ReadAttribute(this XmlNode node, String name, out decimal attribute)
		{
			attribute = 0;
			String stringValue;
			if (!ReadAttribute(node, name, out stringValue))
				return false;

			decimal value;
			// NumberStyles.Any with the invariant culture accepts the "3.5" form that SetAttribute
			// writes, including signs and exponents.
			if (!Decimal.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
				return false;
			attribute = value;
			return true;
		}
		public static bool ReadAttribute(this XmlNode node, String name, out int value)
		{
			// A missing attribute leaves -1, but text that fails to parse returns false with 0,
			// since TryParse sets value on failure.
			value = -1;
			String stringValue;
			if (!ReadAttribute(node, name, out stringValue))
				return false;

			// Unlike the decimal overload, this parse uses the current culture.
			if (!Int32.TryParse(stringValue, out value))
				return false;
			return true;
		}
		public static bool ReadAttribute(this XmlNode node, String name, out bool value)
		{
			value = false;
			String stringValue;
			if (!ReadAttribute(node, name, out stringValue))
				return false;

			int intValue;
			// Text such as "true" fails the integer parse and returns false; any nonzero number,
			// e.g. "2", reads as true.
			if (!Int32.TryParse(stringValue, out intValue))
				return false;
			value = intValue != 0;
			return true;
		}

		#endregion // read
		#endregion // attributes

        public static XmlNode AddElemWithAttribute(this XmlNode node, String node_name, String attribute_name, double value)
        {
            return AddElemWithAttribute(node, node_name, attribute_name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static XmlNode AddElemWithAttribute(this XmlNode node_root, String node_name, String attribute_name, String value)
        {
            // A null parent returns null without creating anything.
            if (node_root == null)
                return null;
            // Only the element name is encoded; the attribute name is used as given.
            String xmlcomp_name = XmlConvert.EncodeName(node_name);
           XmlDocument doc = node_root.OwnerDocument == null ? (XmlDocument)node_root : node_root.OwnerDocument;
           XmlElement elem = doc.CreateElement(xmlcomp_name);
            XmlAttribute attr = doc.CreateAttribute(attribute_name);
            attr.Value = value;
            elem.Attributes.Append(attr);
            // A new element is always appended, even when one with the same name already exists
            // under node_root.
            node_root.AppendChild(elem);
            return elem;
        }

        #endregion
	}
}
