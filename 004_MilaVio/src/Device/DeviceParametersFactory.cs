/*
 * Builds the list of per-device parameters used for one acquisition run of a given image type. The
 * devices come from the parameter dictionary of the sequence item held in the running context.
 * Each device type gets its own parameter object: the shared camera parameters are duplicated, and
 * USIS parameters are built from the live device and then filtered and adjusted for the image
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MilaVio.Observation.Process;
using MilaVio.Common.Context;

using USIS.Property;
using MilaVio.Device.USIS;
using MilaVio.Device.Camera;
using MilaVio.Device.FilterWheel;
using MilaVio.Device.LightSourceSelector;
using MilaVio.Device.Rotator;

namespace MilaVio.Device
{
    public class DeviceParametersFactory
    {
        /// <summary>
        /// device_ids only sets the initial capacity of the result. Devices with a type not listed
        /// in the switch are left out, so the result can be shorter than the dictionary.
        /// </summary>
        public static List<IDeviceParams> CreateDeviceRunParameters(List<DeviceIdentifier> device_ids, ERallazoProcessType process_type, EnumRallazoImageClass image_type)
        {
            List<IDeviceParams> runParameters = new List<IDeviceParams>(device_ids.Count);

            foreach (DeviceIdentifier id in RallazoRunningContext.Instance.SOURCE_ACQ_ITEM_DISK.SEQUENCE_ITEM.DicDeviceParams.GetDeviceList())
            {
                IDeviceParams device_parameter = null;
                switch (id.DeviceType)
                {
                case ERallazoDeviceType.Camera :
                    // The camera entry starts from a Duplicate of the context's camera parameters,
                    // and only that duplicate's exposure is then changed.
                    device_parameter = RallazoRunningContext.Instance.PARAMS_CAMERA.Duplicate();
                    // Offset images force the exposure to 0 ms; every other image type keeps the
                    // configured exposure.
                    if (image_type == EnumRallazoImageClass.Offset)
                        (device_parameter as CameraParams).Exposure_ms = 0;
                    break;
                case ERallazoDeviceType.FilterWheel :
                    device_parameter = new FilterWheelParams();
                    break;
                case ERallazoDeviceType.LightSource :
                    // The selector is pointed at whichever light source the image type calls for.
                    device_parameter = new LightSourceSelectorParams() { LightSource = ERallazoImageClass.LightSource(image_type) };
                    break;
                case ERallazoDeviceType.Rotator :
                    device_parameter = new RotatorParams();
                    break;
                case ERallazoDeviceType.Usis:
                    // DeviceParams.Create fills the property set from the connected device when
                    // the device context has it, so this list reflects the live device.
                    UsisParams param = DeviceParams.Create(id) as UsisParams;
                    // La liste des propriétés est filtrées sur le type de RUN : Image ou Offset
                    List<string> ids_delete = new List<string>();
                    // Keys to drop are collected first and removed in a second loop, because
                    // removing from a Dictionary while enumerating its Keys throws
                    // InvalidOperationException.
                    foreach (string pid in param.Properties.Keys)
                    {
                        if (!param.Properties[pid].ParameterUsage.Contains(EUSIS_Usage.acquisition))
                            ids_delete.Add(pid);
                    }
                    foreach (string pid in ids_delete)
                        param.Properties.Remove(pid);
                    // pour les propriété paramètre de type énumérant dont l'une des valeure représente une source de lumière
                    // la valeur choisie depémd du type d'image
                    foreach(USIS_Property p in param.Properties.Values)
                    {
                        // Only enumerator properties with the light_source usage are retargeted; if no
                        // item matches the identifier, the previous selection stays.
                        if (p.ParameterUsage.Contains(EUSIS_Usage.light_source))
                            if (p.DataType == (USIS_PropertyDataType.Enumerator))
                            {
                                // The identifier is compared by exact string equality with each
                                // item's Identifier. Only the first matching item is selected.
                                string light_source = UsisParams.LightSourceToIdentifier(ERallazoImageClass.LightSource(image_type));
                                USIS_Enumerator e = (USIS_Enumerator)p;
                                foreach(USIS_EnumeratorItem i in e.Values)
                                {
                                    if (i.Identifier == light_source)
                                    {
                                        e.SelectedItem = i;
                                        break;
                                    }
                                }
                            }
                    }
                    device_parameter = param;
                    break;
                default :
                    // continue skips the null check below, so unhandled device types are never
                    // added.
                    continue;
                }
                if (device_parameter != null)
                    runParameters.Add(device_parameter);
            }

            return runParameters;
        }
    }
}
