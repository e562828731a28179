/*
 * Builds property objects from configuration in YAML or XML. Each source picks a concrete class
 * from its data-type text and sets the name, then hands the node to the class's own Read override
 * for the type-specific fields. The ReadAttribute overloads look up YAML keys without regard to
 * case and convert the scalar to text, a double or a bool. They return false when the key is
 * missing or, for doubles, when the text does not parse.
 */
using System;
using System.Xml;
using YamlDotNet.RepresentationModel;

namespace USIS.Property
{
	public class USIS_PropertyReader
	{
		public static bool  ReadAttribute( YamlMappingNode node, string name, out string text )
		{
			string lower_name = name.ToLower() ;

			string current_name = "" ;
			// Keys are compared lower-cased, so "Min", "min" and "MIN" all match; the first match
			// wins, and its original spelling is used to index the mapping.
			foreach( YamlNode yaml_node in node.Children.Keys )
			{
				string child_name = (string)yaml_node ;
				if( child_name.ToLower() ==  lower_name )
				{
					current_name = child_name ;
					break;
				}	
			}
			if( current_name.Length == 0 )
			{
				text = "" ;
				return false ;
			}
			YamlScalarNode child = node.Children[new YamlScalarNode( current_name )] as YamlScalarNode ;
			text = child.Value ;
			return true ;
		}

		public static bool ReadAttribute( YamlMappingNode node, string name, out double value )
		{
            if (!ReadAttribute(node, name, out string text))
            {
                value = 0;
                return false;
            }
            // With the invariant culture, "1.5" parses the same on every machine; a failed parse
            // returns false with value 0.
            return double.TryParse(text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value);
        }

		public static bool  ReadAttribute( YamlMappingNode node, string name, out bool value )
		{
			value = false ;
			if( !ReadAttribute( node, name, out string text ) )
			{
				return false ;
			}
			// Only "0" and "false" (in any case) give false; any other text that is present, such
			// as "yes" or "1", gives true.
			if( text.ToLower() == "true" ) {
				value = true ;
			}
			else if( text.ToLower() != "0" && text.ToLower() != "false" ) {
				value = true ;
			}
			return true ;
		}

		public static bool Read( YamlNode node_property, out USIS_Property usis_property )
		{
			usis_property = null ;
			try
			{
                YamlMappingNode node = node_property as YamlMappingNode;
                if (node == null)
                {
                    return false;
                }
                // Only the first scalar key is considered: the loop returns on it, so later
                // entries in the same mapping are never read.
                foreach ( YamlNode yaml_node in node.Children.Keys )
                {
                    YamlScalarNode key_node = yaml_node as YamlScalarNode;
                    if( key_node == null) { 
                        continue;
                    }
                    YamlMappingNode def = node.Children[yaml_node] as YamlMappingNode;
                    if (ReadAttribute(def, "Datatype", out string datatype))
                    {
                        // Several spellings map to one class, e.g. "Boolean" and "Switch" both
                        // create USIS_Switch; an unlisted type leaves usis_property null and the
                        // read fails.
                        switch( datatype.ToLower() )
                        {
                            case "boolean":
                            case "switch":
                                usis_property = new USIS_Switch();
                                break;
                            case "enumeration":
                            case "enumerable":
                            case "enumerator":
                                usis_property = new USIS_Enumerator();
                                break;
                            case "value":
                                usis_property = new USIS_Value();
                                break;
                            case "text":
                                usis_property = new USIS_Text();
                                break;
                        }
                        if (usis_property == null)
                        {
                            return false;
                        }
                        usis_property.Name = key_node.Value;
                        return usis_property.Read(def);
                    }
                    else
                    {
                        return false;
                    }
                }
                return false ;
			}
			catch( Exception )
			{
				// Any exception thrown while walking the nodes, such as one from a definition that
				// is not a mapping, ends here as false.
				return false ;
			}
		}

		public static bool Read( XmlNode node_property, out USIS_Property usis_property )
		{
			usis_property = null ;

			if( !Tools.UsisXml.ReadAttribute( node_property, "DataType", out string datatype ) ) {
				return false ;
			}
			// Unlike the YAML path, the XML type name must match exactly, so "switch" is rejected.
			switch( datatype ) {
				case "Enumerator": usis_property = new USIS_Enumerator() ; break ;
				case "Switch": usis_property = new USIS_Switch() ; break ;
				case "Text": usis_property = new USIS_Text() ; break ;
				case "Value": usis_property = new USIS_Value() ; break ;
			}
			if( usis_property == null ) {
				return false ;
			}
			if( Tools.UsisXml.ReadAttribute( node_property, "IsSequenceDefined", out bool value ) ) {
				usis_property.IsDefinedInAcqusitionSequence = value ;
			}
			// The XML element name becomes the property name, while the YAML path uses the mapping
			// key.
			usis_property.Name = node_property.Name ;

			return usis_property.Read( node_property ) ;
		}
	}
}
