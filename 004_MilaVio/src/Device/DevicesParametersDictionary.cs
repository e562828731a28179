/*
 * Holds one parameter object per device, keyed by device identifier. UpdateDeviceIds brings the
 * key set in line with a chosen device list and raises OnChanged only when something was added or
 * removed. SetDeviceParameters replaces or adds an entry without raising OnChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace MilaVio.Device
{
    public class DevicesParametersDictionary : Dictionary<DeviceIdentifier, IDeviceParams>
    {
        public event EventHandler OnChanged;

        public void SetDeviceParameters(IDeviceParams p_params)
        {
            if (ContainsKey(p_params.DEVICE_ID))
                this[p_params.DEVICE_ID] = p_params;
            else
                Add(p_params.DEVICE_ID, p_params);
        }
        
        /// <summary>
        /// Dictionary keys are unique, so the Contains test never skips one. The result is just the
        /// keys in enumeration order.
        /// </summary>
        public List<DeviceIdentifier> GetDeviceList()
        {
            List<DeviceIdentifier> device_ids = new List<DeviceIdentifier>();
            foreach (DeviceIdentifier id in Keys)
                if (!device_ids.Contains(id))
                    device_ids.Add(id);
            return device_ids;
        }

        /// <summary>
        /// For example, with keys {A, B} and the list {B, C}, C is added with DeviceParams.Create,
        /// A is removed, and the result is true. Existing entries such as B keep their parameters.
        /// </summary>
        public bool UpdateDeviceIds(List<DeviceIdentifier> lst_device_id)
        {
            bool hasChanged = false;

            foreach (DeviceIdentifier id in lst_device_id)
            {
                if (!ContainsKey(id))
                {
                    Add(id, DeviceParams.Create(id));
                    hasChanged = true;
                }
            }

            // The keys are copied with ToList so that entries can be removed during the loop.
            foreach (DeviceIdentifier key in Keys.ToList<DeviceIdentifier>() )
            {
                if (!lst_device_id.Contains(key))
                {
                    Remove(key);
                    hasChanged = true;
                }
            }
                

            // Listeners get null event args.
            if (hasChanged && OnChanged != null)
                OnChanged(this, null);
            return hasChanged;
        }
    }
}
