using System;
using System.Linq;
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
    public class INumber : IProperty
    {
        public double min = 0;
        public double max = 0;
        public double step = 0;
        public double value = 0;
        public string format = "";

        public INumber() : base(IProperyType.Number) { }

        public override string ToString()
        {
            return String.Format("{0} min:{1} max:{2} value:{3}", base.ToString(), min, max, value);
        }

        /// <summary>
        /// Attributes and element text are parsed with the invariant culture, so "0.5" reads the
        /// same under any locale. A false result still keeps every field that did parse.
        /// </summary>
        public override bool Parse(XmlReader reader)
        {
            bool ret = base.Parse(reader);
            format = reader.GetAttribute("format") ?? format;
            string step_txt = reader.GetAttribute("step");
            string min_txt = reader.GetAttribute("min");
            string max_txt = reader.GetAttribute("max");
            // When "min" is absent, the "minimum" and "maximum" spellings are tried, and both
            // default to "1" if absent too. A present "min" with no "max" leaves max_txt null, so
            // max becomes 1 and the result is false. A set or one element without any limit keeps
            // the limits already held.
            bool keep_limits = false;
            if ( min_txt == null )
            {
                min_txt = reader.GetAttribute("minimum");   // Used by QSI2083
                max_txt = reader.GetAttribute("maximum");
                keep_limits = ( min_txt == null ) && ( max_txt == null ) && !reader.Name.StartsWith("def");
                if ( min_txt == null ) min_txt = "1";
                if ( max_txt == null ) max_txt = "1";
            }
            format = ( format == null ) ? "" : format;
            // An absent step keeps its previous value. An unreadable one becomes 0, because
            // TryParse zeroes its out argument.
            if ( step_txt != null )
                Double.TryParse(step_txt, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out step);
            if ( !keep_limits && ! Double.TryParse(min_txt, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out min) )
            {
                min = 1;
                ret = false;
            }
            if ( !keep_limits && ! Double.TryParse(max_txt, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out max) )
            {
                max = 1;
                ret = false;
            }

            // The value is the text node after the element. If it cannot be parsed, value becomes
            // 0 and the result is false.
            reader.Read(); // Read normally set with value
            if ( ! Double.TryParse(reader.Value.Replace("\n", "").Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value) )
            {
                ret = false;
            }

            return ret;
        }
    }
}
