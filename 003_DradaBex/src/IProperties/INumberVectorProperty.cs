using System;
using System.Xml;

namespace DradaBex.IProperties
{
    /*
	<defNumberVector
	    device='DSLR_Shield'
	    name='CCD_FRAME'
	    label='Frame'
	    group='Image Settings'
	    state='Idle'
	    perm='rw'
	    timeout='0'
	    timestamp='2016-04-06T16:18:31'>
	    <defNumber
	        name='X'
	        label='Left'
	        format='%.0f'
	        min='0'
	        max='1504'
	        step='1'>
	            0
	    </defNumber>
	    <defNumber
	        name='Y'
	        label='Top'
	        format='%.0f'
	        min='0'
	        max='1504'
	        step='1'>
	            0
	    </defNumber>
	    <defNumber
	        name='WIDTH'
	        label='Width'
	        format='%.0f'
	        min='1'
	        max='1504'
	        step='1'>
	            1504
	    </defNumber>
	    <defNumber
	        name='HEIGHT'
	        label='Height'
	        format='%.0f'
	        min='1'
	        max='1504'
	        step='1'>
	            1504
	    </defNumber>
	</defNumberVector>
	*/
    public class INumberVectorProperty : IVectorProperty
    {
        public IPermission Permission;
        public double Timeout = 0;

        public INumberVectorProperty() : base(IProperyType.Number) { }

        public override string ToString()
        {
            return base.ToString() + String.Format("Permission{0} Timeout{1}", Permission, Timeout);
        }

        /// <summary>
        /// Returns false and null when the name is missing. The cast relies on AddProperty
        /// admitting only Number-typed entries.
        /// </summary>
        public bool Get(string property_name, out INumber property)
        {
            if ( ! Properties.ContainsKey(property_name) )
            {
                property = null;
                return false;
            }

            property = (INumber)Properties[property_name];
            return true;
        }

        /// <summary>
        /// Failures of perm or timeout are ignored and keep the old values. The result comes only
        /// from the base parse of device, name, label, group, message, timestamp and state.
        /// </summary>
        public override bool Parse(XmlReader reader)
        {
            Parse(reader, ref Permission);
            Parse(reader, "timeout", ref Timeout);

            return base.Parse(reader);
        }
    }
}
