using System;
using System.Xml;

namespace DradaBex.IProperties
{
    /*
	<defSwitch name='CONNECT' label='Connect'>
		Off</defSwitch>
	
	<defNumber
		name='SIM_XRES'
		label='CCD X resolution'
		format='%4.0f'
		min='512'
		max='8192'
		step='1'>
		1280</defNumber>
	*/
    public class IProperty
    {
        public IProperyType IType;

        public string Name = "";
        public string Label = "";

        public IProperty(IProperyType property_type)
        {
            IType = property_type;
        }

        public override string ToString()
        {
            if ( Label.Length != 0 )
                return Name + " " + Label;

            return Name ?? "";
        }

        /// <summary>
        /// A missing name becomes "" and makes the result false. A missing label keeps the previous
        /// one ("" at first) without failing, so ToString can test its length.
        /// </summary>
        public virtual bool Parse(XmlReader reader)
        {
            bool ret = true;

            Name = reader.GetAttribute("name");
            Label = reader.GetAttribute("label") ?? Label;

            if ( Name == null )
            {
                Name = "";
                ret = false;
            }

            if ( Label == null )
            {
                Label = "";
            }

            return ret;
        }

        /// <summary>
        /// Null or unrecognised text maps to IPS_OK. This differs from IVectorProperty.Parse, which
        /// returns false and leaves the state unchanged.
        /// </summary>
        public static IPropertyState ParseIPState(string s)
        {
            if ( s == null ) return IPropertyState.IPS_OK;

            // Comparison is case insensitive
            var txt = s.ToLower();

            if ( txt == "ok" )
                return IPropertyState.IPS_OK;
            if ( txt == "idle" )
                return IPropertyState.IPS_IDLE;
            if ( txt == "busy" )
                return IPropertyState.IPS_BUSY;
            if ( txt == "alert" )
                return IPropertyState.IPS_ALERT;

            return IPropertyState.IPS_OK;
        }
    }
}
