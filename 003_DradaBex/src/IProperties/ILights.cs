using System;
using System.Xml;

namespace DradaBex.IProperties
{
    // Class is defined to handle <defLight> reception when its device is not 
    // public declared, but still used (driver)
    public class ILights : IProperty
    {
        public IPropertyState State;
        private ILightsVectorProperty lvp = new ILightsVectorProperty();

        public ILights() : base(IProperyType.Lights) { }

        public override string ToString()
        {
            return String.Format("{0} {1}", base.ToString(), State);
        }

        /// <summary>
        /// The light state is the element text, compared after trimming and lower-casing. Text
        /// other than idle, ok, busy or alert leaves State unchanged and does not fail the parse.
        /// </summary>
        public override bool Parse(XmlReader reader)
        {
            bool ret = base.Parse(reader);

            reader.Read(); // Read normally set with Light

            // The flux must be fitted in this Processor
            string txt = reader.Value.Replace("\n", "").Trim().ToLower();
            if ( txt == "idle" ) State = IPropertyState.IPS_IDLE;
            else if ( txt == "ok" ) State = IPropertyState.IPS_OK;
            else if ( txt == "busy" ) State = IPropertyState.IPS_BUSY;
            else if ( txt == "alert" ) State = IPropertyState.IPS_ALERT;

            return ret;
        }
    }
}
