/*
 * Holds the identifying details of one detected device and stores them as attributes of an
 * Identifiers XML node. WriteXml always stamps version 5 and hands the connection settings to
 * ConnexionParametersIO. ReadXml accepts either that node or a parent to search below. For files
 * older than version 5 it only rebuilds the connection settings from flat IP, IntId and TextId
 * attributes. The read returns false for a missing node or version, an unparsable device type or
 * an unresolvable class, yet it still applies every field it could read.
 */
using MilaVio.Common.Com;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Config;
using MilaVio.Resources.Localization;
using System;
using System.Xml;
using MilaVio.Common.Tools;

namespace MilaVio
{
    namespace Device
    {
        public class DetectedDeviceItem
        {
            /// <summary>
            /// Element name both methods look for; when given a node with another name, they look
            /// for it beneath that node instead.
            /// </summary>
            static readonly string XmlNodeName = "Identifiers";

            public ERallazoDeviceType DeviceType { get; set; } = ERallazoDeviceType.Unknown;

            public string Name { get; set; } = "";
            public string VendorName { get; set; } = "";
            public string SerialNumber { get; set; } = "";
            public string ImageName { get; set; } = "";
            /// <summary>
            /// With these defaults, an item never read from XML still has a connection (numeric
            /// identifier 0) and a class (its own type) to write.
            /// </summary>
            public IConnexionParameters ConnexionParameters { get; set; } = new ConnexionParameters_NumericIdentifier(0);
            public Type Class { get; set; } = typeof(DetectedDeviceItem);

            public override string ToString()
            {
                // Used as display text; with both fields empty it gives a single space.
                return VendorName + " " + SerialNumber;
            }

            public bool WriteXml (XmlNode p_inXmlNode)
            {
                if (p_inXmlNode == null)
                    return false;
                XmlNode localXmlNode = p_inXmlNode;
                // A node not already named Identifiers is treated as a parent. FindNode gets true
                // here, while ReadXml passes false and handles a null result by returning false.
                if (localXmlNode.Name != XmlNodeName)
                    localXmlNode = RallazoXmlTools.FindNode(localXmlNode, XmlNodeName, true);
                // The version is written as text and read back as a double, so this value decides
                // which ReadXml branch runs on the next load.
                RallazoXmlTools.SetAttribute(localXmlNode, "Version", "5", true);
                RallazoXmlTools.SetAttribute(localXmlNode, "DeviceType", DeviceType.ToString(), true);
                RallazoXmlTools.SetAttribute(localXmlNode, "Name", Name, true);
                RallazoXmlTools.SetAttribute(localXmlNode, "VendorName", VendorName, true);
                RallazoXmlTools.SetAttribute(localXmlNode, "SerialNumber", SerialNumber, true);
                RallazoXmlTools.SetAttribute(localXmlNode, "ImageName", ImageName, true);
                ConnexionParametersIO.Write(localXmlNode, ConnexionParameters);
                // Type.ToString gives a name without the assembly. ReadXml resolves it with
                // Type.GetType; a name it cannot resolve fails the read.
                RallazoXmlTools.SetAttribute(localXmlNode, "Class", Class.ToString(), true);
                return true;
            }

            public bool ReadXml(XmlNode p_inNode)
            {
                bool loadSucceeded = true;
                try
                {
                    XmlNode localXmlNode = p_inNode;
                    if (localXmlNode.Name != XmlNodeName)
                    {
                        localXmlNode = RallazoXmlTools.FindNode(localXmlNode, XmlNodeName, false);
                        if (localXmlNode == null)                                        
                            return false;
                    }
                    if (!RallazoXmlTools.ReadAttribute(localXmlNode, "Version", out double version))
                        return false;
                    if (version < 5) // compatibility
                    {
                        RallazoXmlTools.ReadAttribute(localXmlNode, "TextId", out string text_id);
                        RallazoXmlTools.ReadAttribute(localXmlNode, "IntId", out int int_id);
                        RallazoXmlTools.ReadAttribute(localXmlNode, "IP", out string ip);
                        RallazoXmlTools.ReadAttribute(localXmlNode, "Port", out int port);
                        // Precedence is IP, then numeric id, then text id. For example, IP empty,
                        // IntId 3 and TextId "cam" give a numeric identifier 3. This branch reads
                        // no name, type or class and leaves loadSucceeded true.
                        if (ip.Length > 0)
                            ConnexionParameters = new ConnexionParameters_IP() { IpAddress = ip, Port = port };
                        else if (int_id >= 0)
                            ConnexionParameters = new ConnexionParameters_NumericIdentifier(int_id);
                        else if (text_id.Length > 0)
                            ConnexionParameters = new ConnexionParameters_TextIdentifier(text_id);
                    }
                    else
                    {
                        // A missing or unknown device type fails the read but leaves DeviceType
                        // unchanged, and the remaining attributes are still read.
                        if (RallazoXmlTools.ReadAttribute(localXmlNode, "DeviceType", out string device_type) &&
                            Enum.TryParse(device_type, out ERallazoDeviceType t))
                            DeviceType = t;
                        else
                            loadSucceeded = false;

                        // Absent attributes keep the current values, so reading into an existing
                        // item only overwrites what the node stores.
                        if (RallazoXmlTools.ReadAttribute(localXmlNode, "Name", out string name))
                            Name = name;
                        if (RallazoXmlTools.ReadAttribute(localXmlNode, "SerialNumber", out string serial_number))
                            SerialNumber = serial_number;
                        if (RallazoXmlTools.ReadAttribute(localXmlNode, "ImageName", out string image_name))
                            ImageName = image_name;
                        if (RallazoXmlTools.ReadAttribute(localXmlNode, "Class", out string cls))
                        {
                            // A class that no longer resolves keeps the current one and fails the
                            // read, so the saved device is not created.
                            Type saved_class = Type.GetType(cls);
                            if (saved_class != null)
                                Class = saved_class;
                            else
                                loadSucceeded = false;
                        }
                        if (RallazoXmlTools.ReadAttribute(localXmlNode, "VendorName", out string s))
                            VendorName = s;
                        // Connection settings are replaced only when ConnexionParametersIO reads
                        // them, and a failure there does not change the returned result.
                        if (ConnexionParametersIO.Read(localXmlNode, out IConnexionParameters conn_params))
                            ConnexionParameters = conn_params;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as the one from a null node at the Name check, is logged
                    // and turns into a false result instead of propagating.
                    RallazoLogger.LogError(string.Format(RallazoStrings.DetectedDeviceItem_ReadXmlError, ex.Message), LogLevel.Basic);
                    loadSucceeded = false;
                }
                return loadSucceeded;
            }
        }
    }
}
