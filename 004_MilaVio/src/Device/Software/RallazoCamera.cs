/*
 * Describes a camera model used in the software setting, made of a name, a description and a
 * sensor type. Equality compares all three values, and Duplicate copies them into a new instance.
 * WriteXml and ReadXml work on an element named by s_xmlKeyName. That element is either the node
 * passed in or one that RallazoXmlTools.FindNode locates under it. Both methods log any exception
 * through RallazoLogger and report failure as false instead of throwing.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Device.Camera;
using MilaVio.Resources.Localization;
using System;
using System.Xml;

namespace MilaVio.Device.Software
{
    /// <summary>
    /// Cameras are used in the software setting.
    /// They define models of cameras.
    /// Their DEvice counterpart are the actual device on which acquisition program acts.
    /// </summary>
    public class RallazoCamera
    {
        /// <summary>
        /// Name of the configuration.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Description of the configuration
        /// </summary>
        public string Description { get; set; }

        public SensorType Sensor { get; set; }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public RallazoCamera()
        {
            Name = "";
            Description = "";
            // A new camera starts as an unnamed CCD model. ReadXml also keeps this sensor when the
            // file has no SensorType attribute.
            Sensor = SensorType.CCD;
        }

        /// <summary>
        /// Just overriden
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Check equality with all values,
        ///  not only the names.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Null and objects of any other type give false. Strings are compared by value with
            // !=, so two cameras with the same name but different descriptions are not equal.
            RallazoCamera comp = obj as RallazoCamera;
            if (comp == null)
            { return false; }
            if (this.Name != comp.Name ||
                this.Description != comp.Description ||
                this.Sensor != comp.Sensor)
            { return false; }
            return true;
        }

        /// <summary>
        /// Duplicate
        /// </summary>
        /// <returns></returns>
        public RallazoCamera Duplicate()
        {
            // Returns a separate instance with the same three values. Equals reports it equal to
            // the source, but it is a different reference.
            return new RallazoCamera()
            {
                Name = this.Name,
                Description = this.Description,
                Sensor = this.Sensor
            };
        }

        /// <summary>
        /// Display...
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The name is what appears for this object where it is shown as text, such as in the
            // combo boxes of the instrument editor.
            return Name;
        }

        #region FILE_INTERFACE
        /// <summary>
        /// TAG for XML config Files
        /// </summary>
        public static string s_xmlKeyName = "Camera";
        /// <summary>
        /// WRite XML configuration file.
        /// </summary>
        /// <param name="p_inRoot">Root node for model description.</param>
        /// <returns></returns>
        public bool WriteXml(XmlNode p_inRoot)
        {
            try
            {
                // If the caller already passes the camera element it is used directly. Otherwise
                // FindNode is asked for it, and a null result ends the write with false.
                XmlNode cameraNode = p_inRoot;
                if (cameraNode.Name != s_xmlKeyName)
                {
                    cameraNode = RallazoXmlTools.FindNode(p_inRoot, RallazoCamera.s_xmlKeyName, true);
                    if (cameraNode == null)
                    {
                        return false;
                    }
                }
                // The Version attribute is written as 1, but ReadXml ignores it.
                RallazoXmlTools.SetAttribute(cameraNode, "Version", (double)1, true);
                RallazoXmlTools.SetAttribute(cameraNode, "Name", this.Name, true);
                RallazoXmlTools.SetAttribute(cameraNode, "Description", this.Description, true);
                // The sensor is stored by its enum name. For example, SensorType.CCD is written as
                // "CCD", which ReadXml parses back.
                RallazoXmlTools.SetAttribute(cameraNode, "SensorType", this.Sensor.ToString(), true);
                return true;
            }
            catch (Exception e)
            { RallazoLogger.LogError(string.Format(RallazoStrings.RallazoCamera_WriteXml_error, e.Message), LogLevel.Basic, false); }
            return false;
        }
        /// <summary>
        /// Read XML configuration file
        /// </summary>
        /// <param name="p_inRoot">Root node</param>
        /// <returns></returns>
        public bool ReadXml(XmlNode p_inRoot)
        {
            try
            {
                XmlNode configNode = p_inRoot;
                if (p_inRoot.Name != s_xmlKeyName)
                {
                    configNode = RallazoXmlTools.FindNode(p_inRoot, RallazoCamera.s_xmlKeyName, false);
                }
                // This check covers the case where the search under the root returns null. The
                // failure is logged with the element name.
                if (configNode == null)
                {
                    RallazoLogger.LogError(string.Format(RallazoStrings.RallazoCamera_ReadXml_NodeNotFound, s_xmlKeyName), LogLevel.Basic, false);
                    return false;
                }
                // Attributes are handled in any order, and unknown ones are skipped. A missing
                // attribute leaves the current property value unchanged rather than resetting it.
                SensorType dedicateSensor = SensorType.CCD;
                foreach (XmlAttribute attribute in configNode.Attributes)
                {
                    switch (attribute.Name)
                    {
                        case "Name":
                            this.Name = attribute.Value;
                            break;
                        case "Description":
                            this.Description = attribute.Value;
                            break;
                        case "SensorType":
                            // On a value that does not parse, Sensor keeps its previous value and
                            // the problem is only logged. The method still returns true.
                            if (SensorType.TryParse(attribute.Value, out dedicateSensor))
                            {
                                this.Sensor = dedicateSensor;
                            }
                            else
                            {
                                RallazoLogger.LogError("Failure reading SensorType : " + attribute.Value);
                            }
                            break;
                    }
                }
                // True here means the element was found and its attributes were walked, not that
                // every expected attribute was present.
                return true;
            }
            catch (Exception e)
            { RallazoLogger.LogError(string.Format(RallazoStrings.RallazoCamera_ReadXml_NodeNotFound, e.Message), LogLevel.Basic, false); }
            return false;
        }
        #endregion
    }
}
