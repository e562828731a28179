namespace DradaBex.IProperties
{
    /*
	defLightVector
	    device='INDI Standard Observer'
	    name='OBSERVER_STATUS'
	    label='Observer Status'
	    group='Observer'
	    state='Idle'
	    timestamp='2016-06-03T21:25:00'>
	    <defLight
	        name='CONDITIONS'
	        label='Conditions'>
	            Idle
	    </defLight>
	    <defLight
	        name='DOME_STATUS'
	        label='Observation'>
	            Idle
	    </defLight>
	</defLightVector>
	*/
    public class ILightsVectorProperty : IVectorProperty
    {
        public ILightsVectorProperty() : base(IProperyType.Lights) { }

        /// <summary>
        /// Returns false and null when the name is missing. The cast relies on AddProperty
        /// rejecting entries whose IType is not Lights.
        /// </summary>
        public bool Get(string property_name, out ILights property)
        {
            if ( ! Properties.ContainsKey(property_name) )
            {
                property = null;
                return false;
            }

            property = (ILights)Properties[property_name];
            return true;
        }
    }
}
