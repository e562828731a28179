using System.Xml;

namespace DradaBex.IProperties
{
    public class IPropertyFactory
    {
        /// <summary>
        /// The first three characters of the element name are dropped: "defNumber" becomes "number"
        /// and "oneSwitch" becomes "switch". Vector names and other kinds return false with null.
        /// </summary>
        public static bool ParseProperty(XmlReader reader, out IProperty indi_property)
        {
            indi_property = null;

            // Operating a first eliminatory character analysis enables to reduce by ~ 33%
            // the overall time required to parse the string and create the object
            string type_name = reader.Name.Substring(3, reader.Name.Length - 3).ToLower();
            type_name = ( type_name == null ) ? "" : type_name;
            if ( type_name == null || type_name.Contains("vector") )
            {
                return false; // Other candidates are filtered out a step before
            }

            if ( type_name.Contains("blob") ) indi_property = new IBLOB();
            else if ( type_name.Contains("switch") ) indi_property = new ISwitch();
            else if ( type_name.Contains("number") ) indi_property = new INumber();
            else if ( type_name.Contains("text") ) indi_property = new IText();
            else if ( type_name.Contains("light") ) indi_property = new ILights();

            if ( indi_property == null )
            {
                return false;
            }

            return indi_property.Parse(reader);
        }
    }
}
