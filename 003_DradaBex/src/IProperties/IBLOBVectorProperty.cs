/*
 * Holds one parsed BLOB vector. Parse reads the optional perm and timeout attributes into
 * Permission and Timeout, then hands over to the base class for device, name, label, group,
 * message, timestamp and state. Get finds a member by name and casts it to IBLOB.
 */
using System;
using System.Xml;


namespace DradaBex.IProperties
{
    /* INDI BLOB Vector class
	<defBLOBVector
	    device='CCD Simulator'
	    name='SIMULATE_BAYER'
	    label='Bayer'
	    group='Image Settings'
	    state='Idle'
	    perm='rw'
	    timeout='0'
	    timestamp='2016-03-24T14:31:53'>
	    <defBLOB
	        name='ON'
	        label='Enabled'/>
	    <defBLOB
	        name='OFF'
	        label='Disabled'/>
	</defBLOBVector>
	*/
    public class IBLOBVectorProperty : IVectorProperty
    {
        public IPermission Permission;
        public double Timeout = 0.0;

        public IBLOBVectorProperty() : base(IProperyType.BLOB) { }

        public bool Get(string property_name, out IBLOB property)
        {
            if ( ! Properties.ContainsKey(property_name) )
            {
                property = null;
                return false;
            }

            property = (IBLOB)Properties[property_name];
            return true;
        }

        public override string ToString()
        {
            return base.ToString() + String.Format("Permission{0} Timeout{1}", Permission, Timeout);
        }

        public override bool Parse(XmlReader reader)
        {
            // When perm or timeout is missing or unreadable, the field keeps its old value and the
            // result is not affected. The result comes only from base.Parse.
            Parse(reader, ref Permission);
            Parse(reader, "timeout", ref Timeout);

            return base.Parse(reader);
        }
    }
}
