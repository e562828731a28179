/*
 * Holds one device's property vectors in five dictionaries keyed by vector name, one for each
 * kind, and passes traffic for the device through events. Incoming vectors are stored with Set and
 * announced with NotifyVectorReceived, which picks the typed event from the vector's IType.
 * Outgoing changes go the other way. SetNumber and SetSwitch update the stored member, build a
 * newNumberVector or newSwitchVector XML message holding every member of that vector, and raise
 * MessageToSend while Lock is held. The getters and FindVector only read the dictionaries, and
 * they report a missing vector or member by returning false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DradaBex.IndiCom;
using DradaBex.IProperties;
using System.Xml.Linq;
using System.Globalization;

namespace DradaBex.Device
{
    public class IndiDeviceBase
    {
        #region Vector and Properties

        /// <summary>
        /// Written into the device attribute of every message that SetNumber and SetSwitch build.
        /// </summary>
        public string Name;
        /// <summary>
        /// Each dictionary maps a vector name to its vector. Set, SetNumber and SetSwitch add or
        /// replace entries, and DeleteProperty removes them.
        /// </summary>
        public Dictionary<string, IBLOBVectorProperty> BLOBs = new Dictionary<string, IBLOBVectorProperty>();
        public Dictionary<string, ILightsVectorProperty> Lights = new Dictionary<string, ILightsVectorProperty>();
        public Dictionary<string, ITextVectorProperty> Texts = new Dictionary<string, ITextVectorProperty>();
        public Dictionary<string, INumberVectorProperty> Numbers = new Dictionary<string, INumberVectorProperty>();
        public Dictionary<string, ISwitchVectorProperty> Switches = new Dictionary<string, ISwitchVectorProperty>();
        /// <summary>
        /// Taken while the vectors are filled or set: the manager gives each device its parser's lock.
        /// </summary>
        public object Lock = new object();

        public event EventHandler<IBLOBVectorProperty> BLOBVectorReceived;
        public event EventHandler<ILightsVectorProperty> LightsVectorReceived;
        public event EventHandler<ITextVectorProperty> TextVectorReceived;
        public event EventHandler<INumberVectorProperty> NumberVectorReceived;
        public event EventHandler<ISwitchVectorProperty> SwitchVectorReceived;
        public event EventHandler<string> MessageReceived;
        /// <summary>
        /// Carries text to be transmitted: the XML built by SetNumber and SetSwitch, or any string
        /// passed to NotifyMessageToSend.
        /// </summary>
        public event EventHandler<string> MessageToSend;

        public void Set(IVectorProperty vector)
        {
            // Each cast assumes that IType agrees with the object's real interface, and a mismatch
            // throws InvalidCastException. Unknown vectors are ignored. A vector whose name is
            // already stored replaces the old entry, so the newest definition wins.
            switch (vector.IType)
            {
                case IProperyType.Unknown:
                    break;
                case IProperyType.BLOB:
                    if (!BLOBs.ContainsKey(vector.Name)) BLOBs.Add(vector.Name, (IBLOBVectorProperty)vector);
                    else BLOBs[vector.Name] = (IBLOBVectorProperty)vector;
                    break;
                case IProperyType.Lights:
                    if (!Lights.ContainsKey(vector.Name)) Lights.Add(vector.Name, (ILightsVectorProperty)vector);
                    else Lights[vector.Name] = (ILightsVectorProperty)vector;
                    break;
                case IProperyType.Text:
                    if (!Texts.ContainsKey(vector.Name)) Texts.Add(vector.Name, (ITextVectorProperty)vector);
                    else Texts[vector.Name] = (ITextVectorProperty)vector;
                    break;
                case IProperyType.Number:
                    if (!Numbers.ContainsKey(vector.Name)) Numbers.Add(vector.Name, (INumberVectorProperty)vector);
                    else Numbers[vector.Name] = (INumberVectorProperty)vector;
                    break;
                case IProperyType.Switch:
                    if (!Switches.ContainsKey(vector.Name)) Switches.Add(vector.Name, (ISwitchVectorProperty)vector);
                    else Switches[vector.Name] = (ISwitchVectorProperty)vector;
                    break;
            }
        }  

        /// <summary>
        /// Adds up the members of every vector of all five kinds, and a device with no vectors
        /// gives 0. For example, one number vector with 3 members plus one switch vector with 2
        /// members gives 5.
        /// </summary>
        public int PropertiesCount 
        {
            get
            {
                var count = 0;
                foreach (var vect in this.Numbers.Values) count += vect.Properties.Count;
                foreach (var vect in this.Switches.Values) count += vect.Properties.Count;
                foreach (var vect in this.Lights.Values) count += vect.Properties.Count;
                foreach (var vect in this.Texts.Values) count += vect.Properties.Count;
                foreach (var vect in this.BLOBs.Values) count += vect.Properties.Count;
                return count;
            }
        }

        /// <summary>
        /// Picks the dictionary by looking for a kind word inside target, then looks vector_name up
        /// there. A null target throws NullReferenceException.
        /// </summary>
        public bool FindVector(string target, string vector_name, out IVectorProperty vector)
        {
            vector = null;
            // The words are tested in a fixed order, blob, switch, number, text, light, and the
            // first one found decides. A target holding both "blob" and "text" is searched only in
            // BLOBs. Contains is case-sensitive, so a target with "Number" but not "number"
            // matches no kind and returns false.
            if (target.Contains("blob")) { 
                if (this.BLOBs.ContainsKey(vector_name)) { vector = this.BLOBs[vector_name]; return (true); }
                return (false);
            }
            if (target.Contains("switch")) 
            { 
                if (this.Switches.ContainsKey(vector_name)) { vector = this.Switches[vector_name]; return (true); } 
                return (false);
            }
            if (target.Contains("number"))
            {
                if (this.Numbers.ContainsKey(vector_name)) { vector = this.Numbers[vector_name]; return (true); }
                return (false);
            }
            if (target.Contains("text"))
            {
                if (this.Texts.ContainsKey(vector_name)) { vector = this.Texts[vector_name]; return (true); }
                return (false);
            }
            if (target.Contains("light"))
            {
                if (this.Lights.ContainsKey(vector_name)) { vector = this.Lights[vector_name]; return (true); }
                return (false);
            }
            return (false);
        }
        #endregion        

        #region Notify received vectors
        public void NotifyMessageToSend(string message)
        {
            // The handler list is copied to a local before the null test, so a handler removed
            // between the test and the call cannot leave a null delegate to invoke.
            var e = MessageToSend;
            if (e != null) e(this, message);
        }

        /// <summary>
        /// Sends the vector to the event of its own kind, using the same IType-to-interface casts
        /// as Set. Unknown vectors raise nothing.
        /// </summary>
        public void NotifyVectorReceived(IVectorProperty vector)
        {
            switch (vector.IType)
            {
                case IProperyType.Unknown:
                    break;
                case IProperyType.BLOB:
                    this.NotifyBLOBVectorReceived((IBLOBVectorProperty)vector);
                    break;
                case IProperyType.Lights:
                    this.NotifyLightsVectorReceived((ILightsVectorProperty)vector);
                    break;
                case IProperyType.Number:
                    this.NotifyNumberVectorReceived((INumberVectorProperty)vector);
                    break;
                case IProperyType.Switch:
                    this.NotifySwitchVectorReceived((ISwitchVectorProperty)vector);
                    break;
                case IProperyType.Text:
                    this.NotifyTextVectorReceived((ITextVectorProperty)vector);
                    break;
            }
        }  

        public void NotifyBLOBVectorReceived(IBLOBVectorProperty vector)
        {
            var e = BLOBVectorReceived;
            if (e != null) e(this, vector);
        }
        public void NotifyLightsVectorReceived(ILightsVectorProperty vector)
        {
            var e = LightsVectorReceived;
            if (e != null) e(this, vector);
        }
        public void NotifyTextVectorReceived(ITextVectorProperty vector)
        {
            var e = TextVectorReceived;
            if (e != null) e(this, vector);
        }
        public void NotifyNumberVectorReceived(INumberVectorProperty vector)
        {
            var e = NumberVectorReceived;
            if (e != null) e(this, vector);
        }
        public void NotifySwitchVectorReceived(ISwitchVectorProperty vector)
        {
            var e = SwitchVectorReceived;
            if (e != null) e(this, vector);
        }
        public void NotifyMessageReceived(string message)
        {
            // A null message raises no event at all.
            if (message != null)
            {
                var e = MessageReceived;
                if (e != null) e(this, message);
            }
        }
        #endregion

        /// <summary>
        /// Lists the device name, then each vector followed by its members indented with a tab, in
        /// this order: switches, numbers, texts, lights. BLOB vectors are not listed. ToArray
        /// copies each collection before the loop walks it.
        /// </summary>
        public string[] FullDetails() 
        {
            var list = new List<string>();
            list.Add("Name: " + this.Name);
            foreach(var swvect in Switches.Values.ToArray()) { 
                list.Add(swvect.ToString());
                foreach(var prop in swvect.Properties.Values.ToArray()) list.Add("\t" + prop.ToString());
            }
            foreach (var numvect in Numbers.Values.ToArray()) { 
                list.Add(numvect.ToString()); 
                foreach(var prop in numvect.Properties.Values.ToArray()) list.Add("\t" + prop.ToString());
            }
            foreach (var txtvect in Texts.Values.ToArray()) { 
                list.Add(txtvect.ToString()); 
                foreach(var prop in txtvect.Properties.Values.ToArray()) list.Add("\t" + prop.ToString());
            }
            foreach (var lightvect in Lights.Values.ToArray()) { 
                list.Add(lightvect.ToString()); 
                foreach(var prop in lightvect.Properties.Values.ToArray()) list.Add("\t" + prop.ToString());
            }
            return (list.ToArray());

        }
       
        /// <summary>
        /// A missing vector is created with only its name set, and the new value is then stored
        /// locally before the message is built. A known member keeps its limits and format. With
        /// send false the value is only stored, and no message is raised.
        /// </summary>
        public void SetNumber(string vector_name, string property_name, double value, bool send = true) 
        {
            lock (Lock)
            {
                if (!Numbers.ContainsKey(vector_name)) Numbers.Add(vector_name, new INumberVectorProperty() { Name = vector_name });
                var v = Numbers[vector_name];
                INumber prop;
                // A member the vector lacks is created here with only its name, and then it is
                // added to the vector.
                if (!v.Get(property_name, out prop)) prop = new INumber() { Name = property_name };
                prop.value = value;
                v.AddProperty(prop, true);             

                // The message carries every member of the vector, not just the one that changed.
                // Members appear in the order of the Properties keys.
                var nnvs = new XElement[v.Properties.Count];
                var i = 0;
                foreach(var propname in v.Properties.Keys)
                {
                    var nprop = (INumber)v.Properties[propname];
                    // InvariantCulture keeps '.' as the decimal mark under any locale, so 1.5 is
                    // written as "1.5" and never as "1,5".
                    nnvs[i++] = new XElement("oneNumber", new XAttribute("name", nprop.Name), nprop.value.ToString(CultureInfo.InvariantCulture));
                }
                // For device "D", vector "V" and members a=1.5 and b=2, this yields a
                // newNumberVector element with device="D" and name="V" that holds oneNumber
                // name="a" with 1.5 and oneNumber name="b" with 2.
                var val = new XElement("newNumberVector", new XAttribute("device", this.Name), new XAttribute("name", v.Name), nnvs).ToString();
                var e = MessageToSend;
                // Handlers run inside the lock, so they should not wait on another thread that
                // needs Lock.
                if (e != null && send) e(this, val);
            }
        }
        public bool GetNumberVector(string vector_name, out INumberVectorProperty vector)
        {
            if (!this.Numbers.ContainsKey(vector_name))
            {
                vector = null;
                return (false);
            }
            vector = this.Numbers[vector_name];
            return (true);
        }
        public bool GetNumber(string vector_name, string property_name, out INumber number)
        {
            INumberVectorProperty vector;
            // A missing vector and a missing member both return false. In the second case the out
            // value is whatever vector.Get leaves.
            if (this.GetNumberVector(vector_name, out vector)) return (vector.Get(property_name, out number));
            number = null;
            return (false);
        }
        /// <summary>
        /// Returns 0 when the vector or member is missing, which cannot be told apart from a stored
        /// 0. Use the on_error_value overload to tell them apart.
        /// </summary>
        public double GetNumber(string vector_name, string property_name)
        {
            return (this.GetNumber(vector_name, property_name, 0));
        }
        public double GetNumber(string vector_name, string property_name, double on_error_value)
        {
            INumber number;
            if (this.GetNumber(vector_name, property_name, out number)) return (number.value);
            return (on_error_value);
        }
        /// <summary>
        /// Unlike SetNumber, this method has no send flag, so the message is always raised when a
        /// handler is attached.
        /// </summary>
        public void SetSwitch(string vector_name, string property_name, bool value) 
        {
            lock (Lock)
            {
                if (!this.Switches.ContainsKey(vector_name)) this.Switches.Add(vector_name, new ISwitchVectorProperty() { Name = vector_name });
                var vector = this.Switches[vector_name];
                ISwitch sw;
                if (!vector.Get(property_name, out sw)) sw = new ISwitch() { Name = property_name };
                sw.State = value;
                vector.AddProperty(sw, true);
                var onSwitches = new XElement[vector.Properties.Count];
                var i = 0;
                foreach(var propname in vector.Properties.Keys)
                {
                    var prop = (ISwitch)vector.Properties[propname];
                    // Every other member gets the opposite state. For members A, B and C,
                    // SetSwitch(v, "B", true) gives A Off, B On, C Off, while SetSwitch(v, "B",
                    // false) gives A On, B Off, C On. The test compares dictionary keys with
                    // property_name, so keys must equal member names.
                    if (propname != property_name) prop.State = (!value);  //the property has to be exclusive in on/off
                    onSwitches[i++] = new XElement("oneSwitch", new XAttribute("name", prop.Name), prop.State ? "On" : "Off");
                }
                var val = new XElement("newSwitchVector", new XAttribute("device", this.Name), new XAttribute("name", vector_name), onSwitches).ToString();
                var e = MessageToSend;
                if (e != null) e(this, val);
            }
        }           
        public bool GetSwitchVector(string vector_name, out ISwitchVectorProperty vector)
        {
            if (!this.Switches.ContainsKey(vector_name))
            {
                vector = null;
                return (false);
            }
            vector = this.Switches[vector_name];
            return (true);
        }
        public bool GetSwitch(string vector_name, string property_name, out ISwitch iswitch)
        {
            ISwitchVectorProperty vector;
            if (!this.GetSwitchVector(vector_name, out vector))
            {
                iswitch = null;
                return (false);
            }
            // A missing vector gives false and null. Otherwise the result is whatever the vector's
            // own Get reports.
            return (vector.Get(property_name, out iswitch));
        }

        /// <summary>
        /// Removes the vector with this name, whatever its kind.
        /// </summary>
        public bool DeleteProperty(string property_name)
        {
            // The non-short-circuit | makes every Remove run, so a name used by vectors of several
            // kinds is removed from all of them. The result is true if at least one was removed.
            return (this.Numbers.Remove(property_name) | this.Switches.Remove(property_name) | this.Lights.Remove(property_name)
                | this.Texts.Remove(property_name) | this.BLOBs.Remove(property_name));
        }
    }
}
