/*
 * Base parameter type for every device kind, holding the device identifier and default no-op
 * behaviour that the camera, filter wheel, light source, rotator and USIS subclasses override. Two
 * factories build the right subclass. CreateFromXmlNode chooses by element name for old files and
 * by the stored device type for version 2 or later, and then lets the chosen object read itself.
 * Create builds a fresh object from an identifier and copies a connected USIS device's properties
 * into it. Duplicate depends on subclasses overriding CreateInstance so that the copy keeps the
 * concrete type.
 */
using System.Xml;

using MilaVio.Common.Tools;

using MilaVio.Device.Camera;
using MilaVio.Device.FilterWheel;
using MilaVio.Device.LightSourceSelector;
using MilaVio.Device.Rotator;
using MilaVio.Device.USIS;

using System;
using System.Windows.Controls;

namespace MilaVio.Device
{
    #region DeviceParams
    public class DeviceParams : IDeviceParams
    {
        #region Properties
        /// <summary>
        /// Only this class and subclasses assign it: Create, Duplicate and ReadXml through
        /// DeviceIdentifier.ReadXml.
        /// </summary>
        public DeviceIdentifier DEVICE_ID { get; protected set; }
        #endregion

        #region Constructor

        public DeviceParams()
        {
            // New instances start with the Unknown identifier until a factory or ReadXml sets the
            // real one.
            DEVICE_ID = DeviceIdentifier.Unknown.Duplicate();
        }

        /// <summary>
        /// Factory hook for Duplicate. Subclasses must return their own type, or duplicates become
        /// plain DeviceParams.
        /// </summary>
        public virtual IDeviceParams CreateInstance()
		{
            return new DeviceParams();
		}

        public virtual string Summary()
        {
            // Gives the device type's enum name, a space, then the device number.
            return RallazoEnum<ERallazoDeviceType>.GetEnumName(DEVICE_ID.DeviceType) + " " + DEVICE_ID.DeviceNumber.ToString();
        }
		#endregion

        public virtual IDeviceParams Duplicate()
        {
            // At this level only the identifier is carried over to the new instance; any other
            // values depend on subclass overrides.
            IDeviceParams param = CreateInstance();
            (param as DeviceParams).DEVICE_ID = DEVICE_ID.Duplicate();
            return param;
        }

        /// <summary>
        /// The base merge and check members accept any input and change nothing. HasUndefinedParams
        /// always reports true unless a subclass overrides it.
        /// </summary>
        public virtual bool FillUndefined(IDeviceParams dpRef)
        {
            return true;
        }
        public virtual bool SetParamsValues(IDeviceParams dpRef)
        {
            return true;
        }
        public virtual bool HasUndefinedParams
        {
            get { return true; }
        }
        public virtual void MergeUndefinedParams( IDeviceParams dpSrc)
        {

        }

        #region Time Estimation

        public virtual TimeSpan GetDurationEstimation(bool previewMode)
        {
            // A zero duration, whatever the preview mode.
            return new TimeSpan();
        }

        #endregion


        #region XML

        public virtual bool SaveXml()
        {
            // The base type reports that nothing was saved.
            return false;
        }
        public XmlNode CreateNode(XmlNode node)
        {
            // The version 2 element written here is the form that CreateFromXmlNode reads through
            // its device-type branch.
            XmlNode nodeDevice = node.AddElemWithAttribute("DeviceParam", "Version", "2");
            DEVICE_ID.WriteXml(nodeDevice);
            return nodeDevice;
        }
        public virtual bool WriteXml(XmlElement node)     // Write
        {
            return true;
        }

        public virtual bool LoadXml()     // Read 
        {
            return true;
        }

        public virtual bool ReadXml(XmlElement node)      // Read
        {
            // A missing DeviceParam element fails the read, and the identifier is left unchanged.
            XmlNode nodeDevice = node.FindNode("DeviceParam");
            if (nodeDevice == null)
                return false;

            return DEVICE_ID.ReadXml(nodeDevice);
        }

        /// <summary>
        /// param is assigned on every path. A false result means the type was not recognised, the
        /// identifier could not be read, or the object's own ReadXml failed.
        /// </summary>
        public static bool CreateFromXmlNode(XmlNode elem, out IDeviceParams param)
        {
            bool bResult = true;

            string name = elem.Name;
            int version;

            // A missing Version attribute or a version below 2 selects by element name. For
            // example, an element named "CameraParams" with Version="1" gives a CameraParams.
            // "eShelCalibrationParams" is read as a light source selector.
            if (!elem.ReadAttribute("Version", out version) || version < 2)
            {
                switch (name)
                {
                    case "RotatorParams":
                        param = new RotatorParams();
                        break;
                    case "CameraParams":
                        param = new CameraParams();
                        break;
                    case "FilterWheelParams":
                        param = new FilterWheelParams();
                        break;
                    case "LightSourceSelectorParams":
                    case "eShelCalibrationParams":
                        param = new LightSourceSelectorParams();
                        break;
                    case "UsisParams":
                        param = new UsisParams();
                        break;
                    default:
                        param = new DeviceParams();
                        bResult = false;
                        break;
                }
            }
            else
            {
                // For version 2 and later the identifier is read from the element itself, and its
                // device type chooses the subclass.
                DeviceIdentifier device_id = new DeviceIdentifier();
                if (!device_id.ReadXml(elem))
                {
                    param = new DeviceParams();
                    bResult = false;
                }

                // This switch runs even after a failed identifier read. It may replace param, but
                // bResult stays false, so ReadXml is skipped.
                switch (device_id.DeviceType)
                {
                    case ERallazoDeviceType.Rotator:
                        param = new RotatorParams();
                        break;
                    case ERallazoDeviceType.Camera:
                        param = new CameraParams();
                        break;
                    case ERallazoDeviceType.FilterWheel:
                        param = new FilterWheelParams();
                        break;
                    case ERallazoDeviceType.LightSource:
                        param = new LightSourceSelectorParams();
                        break;
                    case ERallazoDeviceType.Usis:
                        param = new UsisParams();
                        break;
                    default:
                        param = new DeviceParams();
                        bResult = false;
                        break;
                }
            }

            // The object reads its own values only when its type was recognised.
            if (bResult)
                bResult = param.ReadXml((XmlElement)elem);
            
            return bResult;


        }

        #endregion

        #region Static

        /// <summary>
        /// The identifier is stored exactly as passed, without the Duplicate that the Duplicate
        /// method uses. Unknown device types yield a plain DeviceParams.
        /// </summary>
        public static IDeviceParams Create(DeviceIdentifier device_id)
        {
            DeviceParams params_result = new DeviceParams();

            switch (device_id.DeviceType)
            {
                case ERallazoDeviceType.Rotator: params_result = new RotatorParams(); break;
                case ERallazoDeviceType.Camera: params_result = new CameraParams(); break;
                case ERallazoDeviceType.FilterWheel: params_result = new FilterWheelParams(); break;
                case ERallazoDeviceType.LightSource: params_result = new LightSourceSelectorParams(); break;

                case ERallazoDeviceType.Usis:
                    params_result = new UsisParams();
                    UsisParams params_usis_result = params_result as UsisParams;
                    // Only a device present in the device context contributes properties. Each
                    // property is cloned, and a property with the same name is replaced. Without a
                    // connected device the USIS object keeps only the properties its constructor
                    // gives it.
                    if (RallazoDeviceContext.Instance.DEVICES.ContainsKey(device_id))
                    {
                        foreach (global::USIS.Property.USIS_Property p in (RallazoDeviceContext.Instance.DEVICES[device_id] as USIS.RallazoDevice_USIS).Device.Properties.Values)
                        {
                            if (params_usis_result.Properties.ContainsKey(p.Name))
                                 params_usis_result.Properties[p.Name] = p.Clone();
                            else
                                params_usis_result.Properties.Add(p.Name,p.Clone());
                        }
                    }
                    break;
            }

            params_result.DEVICE_ID = device_id;
            return params_result; 
        }

        #endregion

  
    }
    #endregion
}
