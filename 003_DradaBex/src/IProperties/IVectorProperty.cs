using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace DradaBex.IProperties
{
    /*
	<defNumberVector
		device='CCD Simulator'
		name='SIM_XY'
		label='Bias frame'
		group='Image Settings'
		state='Idle'
		perm='ro'
		timeout='0'
		timestamp='2016-03-24T13:52:01'>
		<defNumber
			name='SIM_XSIZE'
			label='CCD X size'
			format='%4.0f'
			min='1'
			max='8192'
			step='1'>
			9
		</defNumber>
		<defNumber
			name='SIM_YSIZE'
			label='CCD Y size'
			format='%4.0f'
			min='1'
			max='8192'
			step='1'>
			9
		</defNumber>
	</defNumberVector>
	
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

    Class is root for any Vector properties Xxx
    */
    public class IVectorProperty
    {
        /// <summary>
        /// Decides which member properties AddProperty accepts: only those with the same IType.
        /// </summary>
        public IProperyType IType;

        public string Device = "";
        public string Name = "";
        public string Label = "";
        public string Group = "";
        public IPropertyState State;
        public DateTime Timestamp;
        public string Message = "";

        // Lists could be a better choice for speed optimisation
        public volatile Dictionary<string, IProperty> Properties = new Dictionary<string, IProperty>();

        public IVectorProperty(IProperyType property_type)
        {
            IType = property_type;
        }

        public override string ToString()
        {
            return String.Format("Type:{0} Name:{1} Label:{2} group:{3} state:{4} timestamp:{5} message:{6}",
                IType, Name, Label, Group, State, Timestamp, Message);
        }

        /// <summary>
        /// A property of another IType is dropped silently. A repeated name replaces the earlier
        /// entry. With set_busy, the vector becomes IPS_BUSY after the add.
        /// </summary>
        public void AddProperty(IProperty indi_property, bool set_busy = false)
        {
            if ( indi_property.IType != this.IType )
                return;

            if ( Properties.ContainsKey(indi_property.Name) )
                Properties[indi_property.Name] = indi_property; // Overwrite
            else
                Properties.Add(indi_property.Name, indi_property);

            if ( set_busy )
                State = IPropertyState.IPS_BUSY;
        }

        public static bool Parse(XmlReader reader, ref IPermission permission)
        {
            return Parse(reader.GetAttribute("perm"), ref permission);
        }

        /// <summary>
        /// Case-insensitive, so "RW" and "rw" both map to IP_RW. Null or unknown text returns false
        /// and leaves permission unchanged.
        /// </summary>
        public static bool Parse(string text, ref IPermission permission)
        {
            if ( text == null ) return false;
            switch ( text.ToLower() )
            {
                case "ro": permission = IPermission.IP_RO; break;
                case "wo": permission = IPermission.IP_WO; break;
                case "rw": permission = IPermission.IP_RW; break;
                default: return false;
            }
            return true;
        }

        public static bool Parse(XmlReader reader, ref IPropertyState state)
        {
            return Parse(reader.GetAttribute("state"), ref state);
        }

        /// <summary>
        /// Case-insensitive. Null or unknown text returns false and leaves state unchanged, so a
        /// set message without a state keeps the last one.
        /// </summary>
        public static bool Parse(string text, ref IPropertyState state)
        {
            if ( text == null ) return false;
            switch ( text.ToLower() )
            {
                case "ok": state = IPropertyState.IPS_OK; break;
                case "idle": state = IPropertyState.IPS_IDLE; break;
                case "busy": state = IPropertyState.IPS_BUSY; break;
                case "alert": state = IPropertyState.IPS_ALERT; break;
                default: return false;
            }
            return true;
        }

        public static bool Parse(XmlReader reader, string attribute_name, ref double val)
        {
            return Parse(reader.GetAttribute(attribute_name), ref val);
        }

        /// <summary>
        /// Uses the invariant culture. val is written only on success, so an unreadable "abc" keeps
        /// a timeout of 60 at 60.
        /// </summary>
        public static bool Parse(string text, ref double val)
        {
            if ( text == null ) return false;
            double new_val;
            if ( ! Double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out new_val) )
                return false;
            val = new_val;
            return true;
        }

        // Use for parsing a new flux property (set) with the current objects' descriptor (def)
        // In that case the only parameters to be set are state, message and timestamp
        // It's virtual enabling to be overloaded in case a specific property needs to be also back-set
        public virtual IVectorProperty Update(IVectorProperty vector)
        {
            // Label is copied whenever it is non-null, even when empty. Group and Message are
            // copied only when non-empty, so an empty message keeps the previous one. State and
            // Timestamp always overwrite. Returns this.
            if ( vector.Label != null )
                Label = vector.Label;
            if ( (vector.Group != null) && (vector.Group.Length > 0) )
                Group = vector.Group;
            if ( (vector.Message != null) && (vector.Message.Length > 0) )
                Message = vector.Message;
            State = vector.State;

            Timestamp = vector.Timestamp;
            return this;
        }

        /// <summary>
        /// Only attributes that are present overwrite fields, so re-parsing a set message onto an
        /// existing vector keeps the ones it omits. Always returns true.
        /// </summary>
        public virtual bool Parse(XmlReader reader)
        {
            string txt;

            if ( (txt = reader.GetAttribute("device")) != null )
                Device = txt;

            if ( (txt = reader.GetAttribute("name")) != null )
                Name = txt;

            if ( (txt = reader.GetAttribute("label")) != null )
                Label = txt;

            if ( (txt = reader.GetAttribute("group")) != null )
                Group = txt;

            if ( (txt = reader.GetAttribute("message")) != null )
                Message = txt;

            // Parsed with the current culture. An unreadable timestamp sets Timestamp to
            // DateTime.MinValue.
            if ( (txt = reader.GetAttribute("timestamp")) != null )
                DateTime.TryParse(txt, out Timestamp);

            Parse(reader, ref State);

            return true;
        }
    }
}
