using System;
using System.Xml;

using YamlDotNet.Serialization;
using YamlDotNet.RepresentationModel;

using FITS;

using USIS.Tools;
using USIS.Property.Base;
using USIS.Message;

namespace USIS.Property
{
    public abstract class USIS_Property
    {
        /// <summary>
        /// The internal property name (not intended to be displayed in the UI)
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// Name to be used in the UI
        /// </summary>
        public string UiName { get; set; } = "";

        /// <summary>
        /// Detailed description of the property
        /// </summary>
        public virtual string Description { get; set; } = "";

        /// <summary>
        /// Define the type of parameter value
        /// </summary>
        public USIS_PropertyDataType DataType { get; set; }

        /// <summary>
        /// Define the property can be read by the user
        /// </summary>
        public bool Readable { get; set; } = false;

        /// <summary>
        /// Define the property value can be written or selected by the user
        /// </summary>
        public bool Writable { get; set; } = false;

        /// <summary>
        /// Define the property could be the subject of a calibration sequence
        /// </summary>
        public bool Calibratable { get; set; } = false;

        /// <summary>
        /// Define the property could be sent with a USIS STOP command
        /// </summary>
        public bool Stoppable { get; set; } = false;

        /// <summary>
        /// Define the property is defined in the acquisition sequence
        /// </summary>
        public bool IsDefinedInAcqusitionSequence { get; set; } = false;

        /// <summary>
        /// Define the usages of this parameter
        /// </summary>
        public USIS_Usage ParameterUsage { get; set; } = new USIS_Usage();

        /// <summary>
        /// Name used by USIS protocol
        /// </summary>
        public string UsisName { get; set; } = "";

        /// <summary>
        /// FIT key name the property value with be analyzed from
        /// </summary>
        public string FitKeyname { get; set; } = "";

        /// <summary>
        /// Comment associated with the FIT key
        /// </summary>
        public string FitComment { get; set; } = "";

        public event EventHandler DataUpdated;

        public void NotifyDataUpdated() => DataUpdated?.Invoke(this, null);

        public USIS_Property(USIS_PropertyDataType type)
        {
            DataType = type;
        }

        /// <summary>
        /// Return a short description (often the property name) of the property 
        /// </summary>
        public override string ToString()
        {
            return UiName;
        }

        /// <summary>
        /// Summary of this property to be sent to the user interface
        /// </summary>
        public virtual string Summary()
        {
            return UiName;
        }

        /// <summary>
        /// Create an empty instance of the property class
        /// Has to be implemented explicitly by derived class
        /// </summary>
        /// <returns>A new empty instance of the property class</returns>
        public virtual USIS_Property CreateInstance()
        {
            // A derived class that does not override this makes Clone throw, since CopyFrom is
            // then called on null.
            return null;
        }

        /// <summary>
        /// Apply the content of another property (of same kind) to this instance
        /// </summary>
        /// <param name="property">Property to copy</param>
        public virtual void CopyFrom(USIS_Property property)
        {
            this.Name = property.Name;
            this.UiName = property.UiName;
            this.Description = property.Description;
            this.DataType = property.DataType;
            this.ParameterUsage = property.ParameterUsage.Clone();
            this.Readable = property.Readable;
            this.Writable = property.Writable;
            this.Stoppable = property.Stoppable;
            this.Calibratable = property.Calibratable;
            this.UsisName = property.UsisName;
            this.FitKeyname = property.FitKeyname;
            this.FitComment = property.FitComment;
            this.IsDefinedInAcqusitionSequence = property.IsDefinedInAcqusitionSequence;
        }

        /// <summary>
        /// Duplicate this object and return a new instance
        /// </summary>
        /// <returns>A clone of the current property</returns>
        public USIS_Property Clone()
        {
            // CreateInstance gives an empty object of the derived type, and the virtual CopyFrom
            // fills both base and derived fields.
            USIS_Property result = CreateInstance();
            result.CopyFrom(this);

            return result;
        }

        public virtual bool GetFitsKey(out FitsKey fit_key)
        {
            // No FITS key is produced when FitKeyname is empty.
            if(FitKeyname.Length == 0)
            {
                fit_key = null;
                return false;
            }
            fit_key = new FitsKey(FitKeyname);
            if(FitComment.Length > 0)
            {
                fit_key.COMMENT = FitComment;
            }
            return true;
        }

        public virtual void Update(USIS_Property property)
        {
        }

        /// <summary>
        /// Update the property with a REPLY message
        /// </summary>
        /// <param name="message">Message to update with</param>
        /// <returns>True if the object was updated</returns>
        public virtual bool Update(USIS_ReplyMessage message)
        {
            // Error in data just ignore the update
            if (message.Property != UsisName)
                return false;

            return true;
        }

        public bool Update(USIS_OrderMessage message)
        {
            // An ORDER is turned into a REPLY so that both go through the same virtual Update
            // path.
            USIS_ReplyMessage reply = new USIS_ReplyMessage();
            reply.Attribute = message.Attribute;
            reply.Command = message.Command;
            reply.Property = message.Property;
            reply.Value = message.Value;
            return this.Update(reply);
        }

        /// <summary>
        /// Get the property attribute value to send in ORDER message
        /// </summary>
        /// <param name="attribute">Property attribute</param>
        public virtual string GetAttributeValue(EUSIS_Attribute attribute)
        {
            return "";
        }

        /// <summary>
        /// Get the property attribute value as to be displayed in the UI
        /// </summary>
        /// <param name="attribute">Property attribute</param>
        public virtual string GetAttributeValueUiName(EUSIS_Attribute attribute)
        {
            return GetAttributeValue(attribute);
        }

        /// <summary>
        /// Format a byte[] to be sent as REPLY message body
        /// </summary>
        public virtual byte[] GetAnswerFrameBytes(EUSIS_Command command, EUSIS_Attribute attribute, string error_code, EUSIS_Status status = EUSIS_Status.Ok)
        {
            return USIS_ReplyMessage.Create(command, UsisName, attribute, error_code, status, "0").GetFrameBytes();
        }

        /// <summary>
        /// Check if the passed value can be assigned to this property
        /// Has to be implemented explicitly by derived class
        /// </summary>
        public abstract bool IsValidValue(string value);

        public virtual bool Read(YamlMappingNode node)
        {
            bool result = true;
            try
            {
                // The YAML "name" sets UiName only; Name itself is not taken from YAML here.
                if (USIS_PropertyReader.ReadAttribute(node, "name", out string ui_name))
                {
                    UiName = ui_name;
                }
                else
                {
                    UiName = this.Name;
                }
                // Only "true" in any letter case sets a flag; any other text clears it.
                if (USIS_PropertyReader.ReadAttribute(node, "readable", out string value))
                {
                    this.Readable = (value.ToLower() == "true" ? true : false);
                }
                if (USIS_PropertyReader.ReadAttribute(node, "writable", out value))
                {
                    this.Writable = (value.ToLower() == "true" ? true : false);
                }
                if (USIS_PropertyReader.ReadAttribute(node, "stoppable", out value))
                {
                    this.Stoppable = (value.ToLower() == "true" ? true : false);
                }
                if (USIS_PropertyReader.ReadAttribute(node, "calibratable", out value))
                {
                    this.Calibratable = (value.ToLower() == "true" ? true : false);
                }
                if (USIS_PropertyReader.ReadAttribute(node, "description", out string description))
                {
                    this.Description = description;
                }
                if (USIS_PropertyReader.ReadAttribute(node, "FitKeyname", out string key_name))
                {
                    this.FitKeyname = key_name;
                }
                if (USIS_PropertyReader.ReadAttribute(node, "FitComment", out string comment))
                {
                    this.FitComment = comment;
                }

                // A usage read failure marks the result false but the remaining attributes are
                // still read.
                if (!this.ParameterUsage.Read(node))
                {
                    result = false;
                }

                // Look for command attribute that contain USIS name for this property
                if (USIS_PropertyReader.ReadAttribute(node, "Command", out string command)
                    || USIS_PropertyReader.ReadAttribute(node, "command", out command))
                {
                    this.UsisName = command;
                }
                else
                {
                    // Default value for command: property name if no command is found
                    this.UsisName = this.Name;
                }

                if (USIS_PropertyReader.ReadAttribute(node, "IsSequenceDefined", out bool _is_def))
                {
                    this.IsDefinedInAcqusitionSequence = _is_def;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        protected XmlNode CreateNode(XmlNode node)
        {
            // The element is named after Name, and Read(XmlNode, out) finds it by that name.
            XmlNode node_property = UsisXml.CreateNode(node, Name);

            string type_str = "";
            switch (DataType)
            {
                case USIS_PropertyDataType.Enumerator: type_str = "Enumerator"; break;
                case USIS_PropertyDataType.Switch: type_str = "Switch"; break;
                case USIS_PropertyDataType.Text: type_str = "Text"; break;
                case USIS_PropertyDataType.Value: type_str = "Value"; break;
            }
            if (type_str.Length > 0)
                UsisXml.AddAttribute(node_property, "DataType", type_str);

            UsisXml.AddAttribute(node_property, "IsSequenceDefined", this.IsDefinedInAcqusitionSequence);
            
            return node_property;
        }

        /// <summary>
        /// Wire the content of the property into the XML node that is passed in argument
        /// </summary>
        protected bool Write(XmlNode node, out XmlNode node_property)
        {
            node_property = CreateNode(node);

            // Associate file version
            UsisXml.AddAttribute(node_property, "Version", "2");

            return true;
        }

        /// <summary>
        /// Read the content of the property from a XML node
        /// </summary>
        protected bool Read(XmlNode node, out XmlNode node_property)
        {
            node_property = node;

            // Accepts the node itself when its name matches or Name is empty; otherwise searches
            // only direct children.
            if (Name.Length > 0 && (node.Name != Name))
            {
                if (!UsisXml.FindNode(node, Name, out node_property))
                    return false;
            }

            UsisXml.ReadAttribute(node_property, "Version", out int version);

            return true;
        }

        /// <summary>
        /// Wire the content of the property into the XML node that is passed in argument
        /// </summary>
        public abstract bool Write(XmlNode node);

        /// <summary>
        /// Read the content of the property from a XML node
        /// </summary>
        public abstract bool Read(XmlNode node);
    }
}
