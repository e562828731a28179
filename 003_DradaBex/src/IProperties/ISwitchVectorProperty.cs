/*
 * Describes a switch vector, which adds a rule telling how many of its members may be on at once.
 * Parse reads rule, perm and timeout, keeping old values for any that are absent, and then reads
 * the shared vector attributes. Get finds a member by name and casts it to ISwitch.
 */
using System;
using System.Xml;

namespace DradaBex.IProperties
{
    public class ISwitchVectorProperty : IVectorProperty
    {
        // Rule is specific to switch properties
        public enum ISwitchRule { OneOfMany, AtMostOne, AnyOfMany };

        public IPermission Permission;
        public ISwitchRule Rule;
        public double Timeout = 0;

        public static bool Parse(XmlReader reader, ref ISwitchRule rule)
        {
            return Parse(reader.GetAttribute("rule"), ref rule);
        }

        /// <summary>
        /// Matching ignores case, so "OneOfMany" and "oneofmany" both give OneOfMany. Null or
        /// unknown text returns false and leaves rule unchanged.
        /// </summary>
        public static bool Parse(string text, ref ISwitchRule rule)
        {
            if ( text == null ) return false;
            switch ( text.ToLower() )
            {
                case "oneofmany": rule = ISwitchRule.OneOfMany; break;
                case "atmostone": rule = ISwitchRule.AtMostOne; break;
                case "anyofmany": rule = ISwitchRule.AnyOfMany; break;
                default: return false;
            }
            return true;
        }

        public ISwitchVectorProperty() : base(IProperyType.Switch) { }

        public override string ToString()
        {
            return base.ToString() + String.Format("Permission{0} Timeout{1} Rule{2}", 
                Permission, Timeout, Rule);
        }

        public bool Get(string property_name, out ISwitch property)
        {
            if ( !Properties.ContainsKey(property_name) )
            {
                property = null;
                return false;
            }

            property = (ISwitch)Properties[property_name];
            return true;
        }

        public override bool Parse(XmlReader reader)
        {
            // The three results are ignored, so a set message that omits rule, perm or timeout
            // only refreshes the base fields.
            Parse(reader, ref Rule);
            Parse(reader, ref Permission);
            Parse(reader, "timeout", ref Timeout);

            return base.Parse(reader);
        }
    }
}
