using System;
using System.Xml;

namespace DradaBex.IProperties
{
    /*
	<defSwitchVector
	    device='CCD Simulator'
	    name='CONNECTION'
	    label='Connect'
	    group='Main Control'
	    state='Ok'
	    perm='rw'
	    rule='OneOfMany'
	    timeout='60'
	    timestamp='2016-03-24T14:31:53'>
	    <defSwitch
	        name='CONNECT'
	        label='Connect'>
	            Off
	    </defSwitch>
	    <defSwitch
	        name='DISCONNECT'
	        label='Disconnect'>
	            On
	    </defSwitch>
	</defSwitchVector>
	*/
    public class ISwitch : IProperty
    {
        public bool State;
        public ISwitchVectorProperty svp = new ISwitchVectorProperty();

        public ISwitch() : base(IProperyType.Switch) { }

        public override string ToString()
        {
            return String.Format("{0} {1}", base.ToString(), State.ToString());
        }

        /// <summary>
        /// State is true only for text "on" after trimming and lower-casing, so "On" counts. Any
        /// other text, including empty text, gives false.
        /// </summary>
        public override bool Parse(XmlReader reader)
        {
            bool ret = base.Parse(reader);

            reader.Read(); // Read normally set with value

            // The flux must be fitted in this Processor
            string txt = reader.Value.Replace("\n", "").Trim().ToLower();
            State = txt == "on" ? true : false;

            return ret;
        }
    }
}
