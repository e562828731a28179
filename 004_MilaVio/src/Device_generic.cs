/*
 * Provides the shared base for devices: the result and event types that runs produce, plus a
 * device class. That class stores its connection identity, tracks stop requests and saves its
 * settings as XML. Connect records the DetectedDeviceItem and passes it to ConnectToDevice, which
 * derived devices override to open the link; Run does the work, and RaiseRunEnded reports it to
 * OnRunEnded subscribers. SaveXml and LoadXml map a device number to a file in the user context
 * folder and wrap WriteXml and ReadXml, which store a Generic node holding the identifiers, the
 * device type and a Model child.
 */
using System;
using MilaVio.Common.Log;
using MilaVio.Config;
using System.IO;
using System.Xml;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio
{
    namespace Device
    {
        public interface IDeviceResults
        {
            string Information { get; set; }
            bool Succeeded { get; set; }

            DateTime dtStarted { get; set; }
            DateTime dtEnded { get; set; }
            TimeSpan Duration();
            IDeviceResults Duplicate();
        }
        public class DeviceResults : IDeviceResults
        {
            public string Information { get; set; }
            public bool Succeeded { get; set; }

            public DateTime dtStarted { get; set; }
            public DateTime dtEnded { get; set; }
            /// <summary>
            /// Start and end begin equal, so Duration is zero until dtEnded is set later.
            /// </summary>
            public DeviceResults()
            {
                Information = "";
                Succeeded = false;
                dtStarted = DateTime.Now;
                dtEnded = dtStarted;
            }

            public TimeSpan Duration()
            {
                return dtEnded - dtStarted;
            }

            /// <summary>
            /// Duplicate calls this factory, so a subclass that overrides it gets a copy of its own
            /// type; only the four base fields are copied in Duplicate itself.
            /// </summary>
            protected virtual IDeviceResults CreateInstance()
            {
                return new DeviceResults();
            }

            public virtual IDeviceResults Duplicate()
            {
                IDeviceResults other = CreateInstance();
                other.Succeeded = Succeeded;
                other.dtStarted = dtStarted;
                other.dtEnded = dtEnded;
                other.Information = Information;
                return other;
            }
        }

        public class DeviceRunResult
        {
            public IDeviceResults Results { get; set; }
            public IDeviceParams Params { get; set; }
            public DeviceRunResult() { }
        }

        public class DeviceRunEventArgs : EventArgs
        {
            public DeviceRunResult Result { get; set; }
            public DeviceRunEventArgs (DeviceRunResult result)
            {
                Result = result;
            }
            /// <summary>
            /// Wraps the pair in a new DeviceRunResult; this is the constructor RaiseRunEnded uses.
            /// </summary>
            public DeviceRunEventArgs(IDeviceResults p_results, IDeviceParams p_params)
            {
                Result = new DeviceRunResult { Results = p_results, Params = p_params };
            }
        }

        public class RallazoDevice : IRallazoDevice
        {
            public ERallazoDeviceType DeviceType { get; set; }
            /// <summary>
            /// The base ignores device_num, so every device that does not override this saves to
            /// and loads from the same device.xml.
            /// </summary>
            public virtual string GetFilename(int device_num) { return "device.xml"; }
            public DetectedDeviceItem DetectedInfo
            {
                get
                {
                    // Returns the live m_deviceId instance, so ReadXml through this property
                    // updates the same object that Reconnect later uses.
                    return m_deviceId;
                }
            }
            public string Vendor { get; set; }
            public string Model { get; set; }
            public string SerialNumber { get; set; }
            public string DeviceImageSourceName { get; set; }
            public DateTime StartAcquisitionDate { get; set; } = DateTime.Now;
            public virtual bool Connected { get; set; }
            // Enable the Run function to stop

            public volatile bool StopRequest;

            protected DetectedDeviceItem m_deviceId = new DetectedDeviceItem();

            public RallazoDevice(ERallazoDeviceType device_type)
            {
                DeviceType = device_type;
                Vendor = "";
                Model = "";
                SerialNumber = "";
                DeviceImageSourceName = "";
                Connected = false;
            } 
                
            /// <summary>
            /// Expects Vendor, Model and SerialNumber as strings, each read by RallazoConvert,
            /// which advances cpt past it, followed by one byte read as the Connected flag.
            /// </summary>
            protected virtual void FromBytes(byte[] p_inBytes, int p_inStartIndex)
            {
                int cpt = p_inStartIndex;
                Vendor = RallazoConvert.ToString(p_inBytes, ref cpt);
                Model = RallazoConvert.ToString(p_inBytes, ref cpt);
                SerialNumber = RallazoConvert.ToString(p_inBytes, ref cpt);
                Connected = BitConverter.ToBoolean(p_inBytes, cpt);
                cpt++;
            }
            
            // Generic methods
            public virtual bool Connect(DetectedDeviceItem p_inDeviceId, bool show_connexion_dialog = false)
            {
                // The identifier is stored before connecting, so Reconnect can reuse it even when
                // this attempt fails.
                m_deviceId = p_inDeviceId;
                return ConnectToDevice(p_inDeviceId);
            }

            public virtual bool Reconnect()
            {
                return ConnectToDevice(m_deviceId);
            }

            /// <summary>
            /// The base version records the identifier and reports failure; derived devices open
            /// the actual connection here.
            /// </summary>
            protected virtual bool ConnectToDevice(DetectedDeviceItem p_inDeviceId)
            {
                m_deviceId = p_inDeviceId;
                return false;
            }
      
            // In the Connect method, set Connected to true if connection succeeded.
            public virtual void Disconnect()
            {
                // In the Disconnect method, set Connected to false.
            }

            // Device is gonna run...

            public virtual IDeviceResults Run(IDeviceParams p_params)
            // Called by Task or sequencer - Subclasses override this.
            {
                return new DeviceResults();
            }

            public event DeviceRunEventHandler OnRunEnded;

            protected void RaiseRunEnded(object sender, IDeviceResults p_results, IDeviceParams p_params)
            {
                // The null-conditional call makes raising the event with no subscribers do
                // nothing.
                OnRunEnded?.Invoke(sender, new DeviceRunEventArgs(p_results, p_params));
            }

            /// <summary>
            /// Only stamps the start date and clears StopRequest; it does not call Run.
            /// </summary>
            public virtual bool StartRun(IDeviceParams p_params = null)
            {
                StartAcquisitionDate = DateTime.Now;
                StopRequest = false;
                return true;
            }

            public virtual void Stop()
            {
                StopRequest = true;
            }

            // Device settings

            public bool SaveXml(int device_num)
            {
                try
                {
                    // The existing file is deleted, then rewritten from a fresh document. The file
                    // is saved even when WriteXml returns false, and that result is what this
                    // method returns.
                    FileInfo file = new FileInfo(Path.Combine(RallazoConfig.INSTANCE.UserContextFolder.FullName, GetFilename(device_num)));
                    if (file.Exists)
                        file.Delete();
                    XmlDocument xml_doc = RallazoXmlTools.CreateXmlDoc();
                    bool ret = WriteXml(xml_doc);
                    xml_doc.Save(file.FullName);
                    return ret;
                }
                catch (Exception ex)
                {
                    // Errors are logged with the camera save message whatever the device type.
                    RallazoLogger.LogError(string.Format(RallazoStrings.Camera_Save_error, ex.Message), LogLevel.Basic);
                    return false;
                }
            }

            public virtual bool LoadXml(int device_num)
            {
                try
                {
                    string file_path = Path.Combine(RallazoConfig.INSTANCE.UserContextFolder.FullName, GetFilename(device_num));
                    // A missing file returns false without logging, unlike read errors, which are
                    // logged as warnings.
                    if (!File.Exists(file_path))
                        return false;
                    FileInfo file = new FileInfo(file_path);
                    XmlDocument xml_doc = new XmlDocument();
                    xml_doc.Load(file.FullName);
                    return ReadXml(xml_doc);
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogWarning(string.Format(RallazoStrings.Camera_Load_error, ex.Message), LogLevel.Basic);
                }
                return false;
            }

            public virtual bool WriteXml(XmlNode node)
            {
                try
                {
                    // Written layout: Generic with Version 1; an Identifiers child from
                    // DetectedInfo, which searches below this node because its name differs; a
                    // Type attribute holding the invariant type name; and a Model child with
                    // vendor, model and serial number.
                    XmlNode device_node = RallazoXmlTools.FindNode(node, "Generic", true);
                    RallazoXmlTools.SetAttribute(device_node, "Version", "1", true);
                    DetectedInfo.WriteXml(device_node);
                    RallazoXmlTools.SetAttribute(device_node, "Type", RallazoDeviceType.InvariantName(DeviceType), true);
                    XmlNode deviceModel = RallazoXmlTools.FindNode(device_node, "Model", true);
                    RallazoXmlTools.SetAttribute(deviceModel, "Version", "1", true);
                    RallazoXmlTools.SetAttribute(deviceModel, "Vendor", Vendor, true);
                    RallazoXmlTools.SetAttribute(deviceModel, "Model", Model, true);
                    RallazoXmlTools.SetAttribute(deviceModel, "SerialNumber", SerialNumber, true);
                    return true;
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogError(string.Format(RallazoStrings.Camera_Save_error, ex.Message), LogLevel.Basic);
                }
                return false;
            }

            public virtual bool ReadXml (XmlNode node)
            {
                bool loadSucceeded = true;
                try
                {
                    XmlNode device_node = RallazoXmlTools.FindNode(node, "Generic", false);
                    if (device_node == null)
                        return false;
                    // Whether the attribute was found is not checked; the version only gates
                    // reading Type further down.
                    RallazoXmlTools.ReadAttribute(device_node, "Version", out double version);
                    // A failed identifier read or a missing Model node marks the load as failed,
                    // but the remaining fields are still read.
                    if (!DetectedInfo.ReadXml(device_node))
                        loadSucceeded = false;
                    XmlNode modelNode = RallazoXmlTools.FindNode(device_node, "Model", false);
                    if (modelNode == null)
                        loadSucceeded = false;
                    else
                    {
                        if (RallazoXmlTools.ReadAttribute(modelNode, "Vendor", out string s))
                            Vendor = s;
                        if (RallazoXmlTools.ReadAttribute(modelNode, "Model", out s))
                            Model = s;
                        if (RallazoXmlTools.ReadAttribute(modelNode, "SerialNumber", out s))
                            SerialNumber = s;
                    }
                    // DeviceType is taken from the stored invariant name only from version 1 on;
                    // otherwise the type set by the constructor stays.
                    if (version >= 1 && RallazoXmlTools.ReadAttribute(device_node, "Type", out string type_name))
                        DeviceType = RallazoDeviceType.FromInvariantName(type_name);
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogError(string.Format(RallazoStrings.GenericDevice_Load_error, ex.Message), LogLevel.Basic);
                    loadSucceeded = false;
                }
                return loadSucceeded;
            }

            public virtual void Rest() { }
        }
    }
}
