/*
 * Holds the description of an observed target (name, description, object type, magnitude and
 * equatorial coordinates), with a display wrapper for the object-type enum. XmlWrite stores each
 * field as an attribute on the child node named by s_strObservationObject and then hands that node
 * to the coordinates. ReadXml finds the same child, restores the attributes it recognises, and
 * fails if the coordinates cannot be read. Both methods catch exceptions, log them and return
 * false. Status reports Complete only after a non-empty name has been marked as defined.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;
using MilaVio.Units;
using System;
using System.Xml;

namespace MilaVio.Observation.Definition
{
    /// <summary>
    /// Defaults to PointLike, and the implicit conversion lets a plain ERallazoObjectType be
    /// assigned where this wrapper is expected; Name and ToString both resolve to the localized
    /// label from GetName.
    /// </summary>
    class RallazoObjectType : RallazoEnum<ERallazoObjectType>
    {
        public RallazoObjectType() : base(ERallazoObjectType.PointLike)
        {
        }
        public RallazoObjectType(ERallazoObjectType p_value) : base(p_value)
        {
        }
        public override string Name()
        {
            return GetName(Value);
        }
        public static implicit operator RallazoObjectType(ERallazoObjectType p_src)
        {
            return new RallazoObjectType(p_src);
        }
        public static string GetName(ERallazoObjectType p_src)
        {
            string strName = "";
            switch (p_src)
            {
                // Extended is shown with the Diffuse label, and any value not listed here falls
                // through to the Unknown label.
                case ERallazoObjectType.PointLike: strName = RallazoStrings.RallazoObjectType_PointLike; break;             
                case ERallazoObjectType.Extended: strName = RallazoStrings.RallazoObjectType_Diffuse; break;               
                default:
                    strName = RallazoStrings.RallazoObjectType_Unknown;
                    break;
            }
            return strName;
        }
        public override string ToString()
        {
            return Name();
        }
    }

    public class RallazoObservationObject
    {
        public static string NewObservationName
        {
            get { return RallazoStrings.RallazoObservationObject_NewObservationName; }
        }
        public string Name { get; set; }
        /// <summary>
        /// Separates a name the user has set from the placeholder NewObservationName that the
        /// constructor assigns.
        /// </summary>
        public bool IsNameDefined { get; set; }
        public string Description { get; set; }
        public ERallazoObjectType ObjectType { get; set; }
        public double Magnitude { get; set; }
        public EquatorialCoordinates Coordinates { get; set; }
           
        public RallazoObservationObject()
        {          
            Name = NewObservationName;
            IsNameDefined = false;
            Description = "";
            ObjectType = ERallazoObjectType.PointLike;
            Magnitude = 0.0;
            Coordinates = new EquatorialCoordinates();            
        }

        public ERallazoStatus Status
        {
            get
            {
                // Both checks are needed because a new object already has a non-empty placeholder
                // name with IsNameDefined false, so it reports Incomplete.
                if (Name.Length > 0 && IsNameDefined)
                    return ERallazoStatus.Complete;
                else
                    return ERallazoStatus.Incomplete;
            }
        }  

        /// <summary>
        /// The coordinates are copied through their own Duplicate call, and the other properties
        /// are assigned directly.
        /// </summary>
        public RallazoObservationObject Duplicate()
        {
            return new RallazoObservationObject
            {
                Name = this.Name,
                Description = this.Description,
                ObjectType = this.ObjectType,
                Magnitude = this.Magnitude,
                Coordinates = this.Coordinates.Duplicate(),
                IsNameDefined = this.IsNameDefined
            };
        }
        public bool XmlWrite(ref XmlNode p_xmlObservation)
        {
            bool bSuccess = true;
            try
            {
                XmlNode nodeObj = RallazoXmlTools.FindNode(p_xmlObservation, s_strObservationObject, true);
                // When no node is returned, nothing is written and the method reports failure.
                if (nodeObj == null) return false;

                RallazoXmlTools.SetAttribute(nodeObj, "Name", Name);
                // ReadXml treats any value other than "0" as true.
                RallazoXmlTools.SetAttribute(nodeObj, "IsNameDefined", IsNameDefined ? "1" : "0");
                RallazoXmlTools.SetAttribute(nodeObj, "Description", Description);
                // Written as the enum member's name so that ReadXml can restore it with
                // Enum.Parse.
                RallazoXmlTools.SetAttribute(nodeObj, "Type", ObjectType.ToString());
                // The magnitude is written with the current culture's formatting and read back
                // with RallazoConvert.TryParse.
                RallazoXmlTools.SetAttribute(nodeObj, "Magnitude", Magnitude.ToString());
                
                // A coordinate failure does not undo the attributes already set; it only turns the
                // result to false.
                if (!Coordinates.WriteXml(nodeObj)) bSuccess = false;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoObservationObject_XmlWrite_error, ex.Message), LogLevel.Basic, false);
                return false;
            }
            return bSuccess;
        }

        public bool ReadXml(XmlNode p_xmlNodeRoot)
        {
            try
            {
                XmlNode nodeObj = RallazoXmlTools.FindNode(p_xmlNodeRoot, s_strObservationObject, false);
                if (nodeObj == null) return false;
                            
                // Attributes with other names are ignored, and a missing attribute leaves the
                // current value (for example the constructor default) in place.
                foreach (XmlAttribute attribute in nodeObj.Attributes)
                {
                    if (attribute.Name == "Name")
                    {
                        Name = attribute.Value;
                    }
                    else if (attribute.Name == "IsNameDefined")
                    {
                        IsNameDefined = attribute.Value != "0";
                    }
                    else if (attribute.Name == "Description")
                    {
                        Description = attribute.Value;
                    }
                    else if (attribute.Name == "Type")
                    {
                        // Enum.Parse throws on text that matches no member, which sends control to
                        // the catch block, so the fields assigned before this attribute keep their
                        // new values.
                        ObjectType = (ERallazoObjectType)Enum.Parse(typeof(ERallazoObjectType), attribute.Value);
                    }
                    else if (attribute.Name == "Magnitude")
                    {
                        double magnitude;
                        // An unparsable magnitude is skipped and the previous value is kept, so it
                        // does not fail the read.
                        if (RallazoConvert.TryParse(attribute.Value, out magnitude))
                            Magnitude = magnitude;
                    }
                }
                
                // Equatorial coordinates
                if (!Coordinates.ReadXml(nodeObj))
                    return false;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoObservationObject_XmlRead_error, ex.Message), LogLevel.Basic, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Element name shared by XmlWrite and ReadXml, so both always address the same child node.
        /// </summary>
        public static readonly string s_strObservationObject = "Object";
    }
}
