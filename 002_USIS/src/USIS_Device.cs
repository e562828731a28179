using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

using YamlDotNet.RepresentationModel;
using FITS;
using USIS.Message;
using USIS.Property;
using USIS.Tools;
using USIS.Log;
using USIS.Resources;

namespace USIS
{
    public class USIS_Device
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string Version { get; set; } = "1";
        public int CommunicationTimeout_ms { get; private set; } = 50;
        public int CommandTimeout_s { get; private set; } = 30;
        public int CommunicationDelay_ms { get; private set; } = 250;

        /// <summary>
        /// Keyed by property Name; adding two properties with the same Name throws.
        /// </summary>
        public Dictionary<string, USIS_Property> Properties = new Dictionary<string, USIS_Property>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public USIS_Device()
        {
        }

        /// <summary>
        /// Called when the agent has received some data.
        /// </summary>
        /// <param name="frames">USIS frames (contains a checksum and a list of segments</param>
        private void OnFramesReceived(object sender, USIS_Frame[] frames)
        {
        }

        /// <summary>
        /// Return the device name
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Duplicate this object (and its properties)
        /// </summary>
        public USIS_Device Duplicate()
        {
            // Each property is cloned through its own CreateInstance/CopyFrom, so the copy does
            // not share property objects with this device.
            USIS_Device device = new USIS_Device()
            {
                Name = this.Name,
                Description = this.Description,
                CommunicationTimeout_ms = this.CommunicationTimeout_ms,
                CommandTimeout_s = this.CommandTimeout_s,
                CommunicationDelay_ms = this.CommunicationDelay_ms,
            };

            foreach (string key in Properties.Keys)
                device.Properties.Add(key, Properties[key].Clone());

            return device;
        }

        /// <summary>
        /// Find a property by its USIS name
        /// </summary>
        /// <param name="usis_name">Property USIS name</param>
        /// <returns>True if the property was found, False otherwise</returns>
        public bool FindProperty(string usis_name, out USIS_Property property)
        {
            property = null;
            // Linear search by UsisName; when several properties share one UsisName, the first in
            // dictionary order wins.
            foreach (USIS_Property p in Properties.Values)
            {
                if (p.UsisName == usis_name)
                {
                    property = p;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Update the corresponding property using the passed message
        /// </summary>
        /// <returns>True if the property was updated, False if the property was not found or updated</returns>
        public bool Update(USIS_ReplyMessage message)
        {
            // Returns false when no property carries the message's UsisName, or when the property
            // reports no change.
            if (!FindProperty(message.Property, out USIS_Property property))
                return false;


            if (property.Update(message))
                return true;

            return false;
        }

        /// <summary>
        /// Update the corresponding property using the passed message
        /// </summary>
        /// <returns>True if the property was updated, False if the property was not found or updated</returns>
        public bool Update(USIS_OrderMessage message)
        {
            if (!FindProperty(message.Property, out USIS_Property property))
                return false;

            if (property.Update(message))
                return true;

            return false;
        }

        /// <summary>
        /// Read a USIS YAML node
        /// </summary>
        public bool Read(YamlMappingNode node_device)
        {
            try
            {
                if (USIS_PropertyReader.ReadAttribute(node_device, "name", out string name))
                {
                    Name = name;
                }
                if (USIS_PropertyReader.ReadAttribute(node_device, "description", out string description))
                {
                    Description = description;
                }
                if (USIS_PropertyReader.ReadAttribute(node_device, "version", out string version))
                {
                    Version = version;
                }
                // Timeouts are read as doubles and truncated toward zero, so 50.9 becomes 50 ms;
                // absent keys keep the defaults of 50 ms, 30 s and 250 ms.
                if (USIS_PropertyReader.ReadAttribute(node_device, "CommunicationTimeout", out double value_d))
                    CommunicationTimeout_ms = (int)value_d;
                if(USIS_PropertyReader.ReadAttribute(node_device, "CommandTimeout", out value_d))
                    CommandTimeout_s = (int)value_d;
                if (USIS_PropertyReader.ReadAttribute(node_device, "CommunicationDelay", out value_d))
                    CommunicationDelay_ms = (int)value_d;

                // A property that fails to parse is skipped with a console message, but a
                // duplicate Name makes Add throw, which ends the loop and returns false with the
                // earlier properties kept.
                if(node_device.Children.ContainsKey("Properties"))
                    foreach(YamlNode node in ((YamlSequenceNode)node_device.Children["Properties"]).Children)
                    {
                        if (USIS_PropertyReader.Read(node, out USIS_Property property))
                        {
                            Properties.Add(property.Name, property);
                        }
                        else
                        {
                            Console.Out.Write("Error reading USIS YAML property");
                        }
                    }
            }
            catch (Exception)
            {
                // Any exception, including a failed cast of "Properties" to a sequence, turns into
                // false rather than propagating.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Read a device listing file
        /// </summary>
        /// <param name="ar_device"> list of loaded devices</param>
        public static bool ReadDevice_Yaml(string filename, out USIS_Device[] ar_device)
        {
            // result object
            List<USIS_Device> lst_device = new List<USIS_Device>();

            // get yaml data
            try
            {
                // Only the first YAML document and its single "Device" key are read, so the output
                // array holds at most one device.
                string file_content = File.ReadAllText(filename);

                // Check file/tags name
                using (var _text_stream = new StringReader(file_content))
                {
                    //Create stream
                    var _yaml_stream = new YamlStream();
                    _yaml_stream.Load(_text_stream);

                    // Get the loaded data as a maping node
                    var _mapping_node = (YamlMappingNode)_yaml_stream.Documents[0].RootNode;
                    if (_mapping_node.Children.Keys.Contains("Device"))
                    {
                        YamlMappingNode node_device = (YamlMappingNode)_mapping_node.Children["Device"];
                        USIS_Device device = new USIS_Device();
                        // A device whose Read fails is dropped, yet the method still returns true
                        // with an empty array.
                        if (device.Read(node_device))
                        {
                            lst_device.Add(device);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                USIS_Log.LogError($"{UsisStrings.USIS_YAML_READ_ERROR} {e.Message}", false);
                return false;
            }
            finally
            {
                // Assigned in finally so the out array is always set, even on the error path where
                // it may be empty.
                ar_device = lst_device.ToArray();
            }
            return true;
        }

        /// <summary>
        /// Only Name and Description are written to XML; timeouts and properties are not part of
        /// this node.
        /// </summary>
        public bool Write(XmlNode node)
        {
            XmlNode node_device = UsisXml.CreateNode(node, "Device");

            UsisXml.AddAttribute(node_device, "Name", this.Name);
            UsisXml.AddAttribute(node_device, "Description", this.Description);

            return true;
        }

        public bool Read(XmlNode node)
        {
            // Restores what Write saved: Name and Description.
            if (!UsisXml.FindNode(node, "Device", out XmlNode node_device))
            {
                return false;
            }            
            if (UsisXml.ReadAttribute(node_device, "Name", out string name))
                Name = name;
            if (UsisXml.ReadAttribute(node_device, "Description", out string description))
                Description = description;

            return true;
        }
    }
}
