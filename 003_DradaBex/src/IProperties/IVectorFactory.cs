using System;
using System.Xml;

namespace DradaBex.IProperties
{
    public class IVectorFactory
    {
        /// <summary>
        /// Case-sensitive, so callers must pass the lower-cased subtype: "numbervector" matches,
        /// "NumberVector" does not.
        /// </summary>
        public static bool IsVector(string target)
        {
            if ( target == null ) return false;
            return target.Contains("vector");
        }

        /// <summary>
        /// Picks the vector class from the lower-cased name without its three-character prefix, for
        /// example "defSwitchVector" gives "switchvector". Unknown kinds return false with null. A
        /// failed Parse still returns the created vector through the out argument.
        /// </summary>
        public static bool ParseVector(XmlReader reader, out IVectorProperty vector)
        {
            vector = null;

            // Operating a first eliminatory character analysis enables to reduce by ~ 33%
            // the overall time required to parse the string and create the object
            string type_name = reader.Name.Substring(3, reader.Name.Length - 3).ToLower();
            type_name = ( type_name == null ) ? "" : type_name;
            if ( type_name == null || !type_name.Contains("vector") )
            {
                return false; // Other candidates are filtered out a step before
            }

            if ( type_name.Contains("blob") )
                vector = new IBLOBVectorProperty();
            else if ( type_name.Contains("switch") )
                vector = new ISwitchVectorProperty();
            else if ( type_name.Contains("number") )
                vector = new INumberVectorProperty();
            else if ( type_name.Contains("text") )
                vector = new ITextVectorProperty();
            else if ( type_name.Contains("light") )
                vector = new ILightsVectorProperty();
            else
                return false;

            if ( !vector.Parse(reader) )
            {
                return false;
            }
            return true;
        }
    }
}
