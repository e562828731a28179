using System;
using System.Linq;
using System.Xml ;
using MilaVio.Common.Log;
using MilaVio.Common.Context;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;
using MilaVio.Device.USIS;

namespace MilaVio.Device
{
    /// <summary>
    /// Unique device identifier
    /// </summary>
    /// 
    public class DeviceIdentifier : IEquatable<DeviceIdentifier>
    {
        // Types
        public ERallazoDeviceType DeviceType ;
        public int DeviceNumber ;

        // common Id
        public static readonly DeviceIdentifier Camera1 = new DeviceIdentifier(ERallazoDeviceType.Camera, 1) ;
        public static readonly DeviceIdentifier Rotator1 = new DeviceIdentifier(ERallazoDeviceType.Rotator, 1) ;
        public static readonly DeviceIdentifier FilterWheel1 = new DeviceIdentifier(ERallazoDeviceType.FilterWheel, 1) ;
        public static readonly DeviceIdentifier LightSource1 = new DeviceIdentifier(ERallazoDeviceType.LightSource, 1) ;
        public static readonly DeviceIdentifier Usis1 = new DeviceIdentifier(ERallazoDeviceType.Usis, 1) ;

        /// <summary>
        /// Null or absent device
        /// </summary>
        public static readonly DeviceIdentifier Null = new DeviceIdentifier(ERallazoDeviceType.Null, 1) ;

        /// <summary>
        /// Un-initialized or unknown device
        /// </summary>
        public static readonly DeviceIdentifier Unknown = new DeviceIdentifier(ERallazoDeviceType.Unknown, 1) ;

        /// <summary>
        /// Constructor
        /// </summary>
        /// 
        public DeviceIdentifier() :
            this(ERallazoDeviceType.Unknown, 1)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device_type"></param>
        /// <param name="device_number"></param>
        /// 
        public DeviceIdentifier(ERallazoDeviceType device_type, int device_number)
        {
            DeviceType = device_type;
            DeviceNumber = device_number;
        }

        /// <summary>
        /// Duplciate a copy
        /// </summary>
        /// <returns></returns>
        /// 
        public DeviceIdentifier Duplicate()
        {
            return new DeviceIdentifier(DeviceType, DeviceNumber);
        }

        /// <summary>
        /// Equals the device identifier
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        /// 
        public bool Equals(DeviceIdentifier other)
        {
            // Passing null throws NullReferenceException. Equals(object) is not overridden, so the
            // hash code below is used together with reference equality unless the IEquatable
            // comparer is picked up.
            return (DeviceType == other.DeviceType) &&
                    (DeviceNumber == other.DeviceNumber);
        }


        /// <summary>
        /// Compute hash code
        /// </summary>
        /// <returns></returns>
        /// 
        public override int GetHashCode()
        {
            // The type fills the upper 16 bits and the number the lower ones. For example, type 2
            // and number 1 give 131073. Numbers of 65536 or more collide with the next type.
            return DeviceNumber + ((int) DeviceType<<16);
        }

        /// <summary>
        /// String representation
        /// </summary>
        /// <returns></returns>
        /// 
        public override string ToString()
        {
            return string.Format("{0} {1}", DeviceType, DeviceNumber);
        }

        public string Name()
        {
            // Default case
            string name = RallazoDeviceType.Name(DeviceType) ;
            // Special case : check if the device is in the list
            if ((DeviceType == ERallazoDeviceType.Usis) && (RallazoDeviceContext.Instance.DEVICES.ContainsKey(this) == true))
            {
                // The cast assumes that any Usis entry is an RallazoDevice_USIS; another type throws
                // InvalidCastException.
                name = ((RallazoDevice_USIS)RallazoRunningContext.Instance.CONTEXT_DEVICES.DEVICES[this]).Device.Name ;
            }
            return name ;
        }

        /// <summary>
        /// Write it to the xml doc
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        /// 
        public bool WriteXml(XmlNode node)
        {
            try
            {
                // The version is written as "1". ReadXml reads it but never checks it.
                XmlNode dev_id_node = RallazoXmlTools.AddElemWithAttribute(node, "DeviceId", "Version", "1");

                RallazoXmlTools.SetAttribute(dev_id_node, "DeviceType", RallazoEnum<ERallazoDeviceType>.GetEnumName(DeviceType), true);
                RallazoXmlTools.SetAttribute(dev_id_node, "DeviceNum", DeviceNumber, true);

                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlWrite_Error, "DeviceIdentifier", e.Message), LogLevel.Basic, false);
            }

            return false;
        }

        /// <summary>
        /// Read it from the xml doc
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        /// 
        public bool ReadXml(XmlNode node)
        {
            // Any exception is logged and turned into false rather than propagated.
            try
            {
                // Find node
                if (!RallazoXmlTools.FindNode(node, "DeviceId", false, out XmlNode dev_id_node))
                    return false;

                double version;
                // Lecture de l'attribut "Version"
                RallazoXmlTools.ReadAttribute(dev_id_node, "Version", out version);

                string device_type ;
                // A missing DeviceType or DeviceNum keeps the current value, so a partial node
                // still returns true. An unparseable type returns false, but a DeviceType already
                // set is not rolled back.
                if (RallazoXmlTools.ReadAttribute(dev_id_node, "DeviceType", out device_type))
                {
                    if (Enum.TryParse(device_type, out ERallazoDeviceType rallazo_device_type) == false)
                        return false;
                    DeviceType = rallazo_device_type;
                }

                if(RallazoXmlTools.ReadAttribute(dev_id_node, "DeviceNum", out int device_num))
                    DeviceNumber = device_num;

                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlRead_Error, "DeviceIdentifier", e.Message), LogLevel.Basic, false);
            }

            return false;
        }
    }
}
