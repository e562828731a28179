using System;
using System.Xml;

namespace DradaBex.IProperties
{
    /*
	<defTextVector
	    device='CCD Simulator'
	    name='ACTIVE_DEVICES'
	    label='Snoop devices'
	    group='Options'
	    state='Ok'
	    perm='rw'
	    timeout='0'
	    timestamp='2016-03-24T14:31:53'>
	    <defText
	        name='ACTIVE_TELESCOPE'
	        label='Telescope'>
	            Telescope Simulator
	    </defText>
	    <defText
	        name='ACTIVE_ROTATOR'
	        label='Rotator'>
	            Rotator Simulator
	    </defText>
	    <defText
	        name='ACTIVE_FOCUSER'
	        label='Focuser'>
	            Focuser Simulator
	    </defText>
	    <defText
	        name='ACTIVE_FILTER'
	        label='Filter'>
	            Filter Simulator
	    </defText>
	</defTextVector>
	*/
    public class ITextVectorProperty : IVectorProperty
    {
        public IPermission Permission;
        public double Timeout = 0;

        public ITextVectorProperty() : base(IProperyType.Text) { }

        public override string ToString()
        {
            return base.ToString() + String.Format("Permission{0} Timeout{1}", Permission, Timeout);
        }

        /// <summary>
        /// Returns false and null when the name is missing. The cast relies on AddProperty
        /// admitting only Text-typed entries.
        /// </summary>
        public bool Get(string property_name, out IText property)
        {
            if ( ! Properties.ContainsKey(property_name) )
            {
                property = null;
                return false;
            }

            property = (IText)Properties[property_name];
            return true;
        }

        /// <summary>
        /// A missing or unknown perm or timeout keeps the previous value and does not fail the
        /// parse. The common attributes are read by the base.
        /// </summary>
        public override bool Parse(XmlReader reader)
        {
            Parse(reader, ref Permission);
            Parse(reader, "timeout", ref Timeout);

            return base.Parse(reader);
        }
    }
}
