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
    public class IText : IProperty
    {
        public string text = "";
        public ITextVectorProperty tvp = new ITextVectorProperty();

        public IText() : base(IProperyType.Text) { }

        public override string ToString()
        {
            return base.ToString() + " " + text;
        }

        /// <summary>
        /// The whitespace the XML layout puts around the text is removed. Here the reader is left
        /// on the text node.
        /// </summary>
        public override bool Parse(XmlReader reader)
        {
            bool ret = base.Parse(reader);
            reader.Read(); // Read normally set with value
            text = reader.Value.Trim();

            return ret;
        }
    }
}
