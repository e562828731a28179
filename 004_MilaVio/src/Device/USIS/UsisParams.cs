namespace MilaVio.Device.USIS
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using MilaVio.Common.Tools;
    using MilaVio.Device.LightSourceSelector;
    using global::USIS.Property;

    /// <summary>
    /// Parameters for a USIS device: the properties to set, keyed by property name. A property
    /// marked IsDefinedInAcqusitionSequence is set by the sequence; the others are undefined and
    /// take their value from the reference parameters.
    /// </summary>
    public class UsisParams : DeviceParams, IDeviceParams
    {
        /// <summary>
        /// Xml node header of the old format
        /// </summary>
        public const string s_xmlNodeHeader = "UsisParams";

        public Dictionary<string, USIS_Property> Properties { get; } = new Dictionary<string, USIS_Property>();

        public UsisParams()
        {
            DEVICE_ID = DeviceIdentifier.Usis1.Duplicate();
        }

        public UsisParams(DeviceIdentifier device_id)
        {
            DEVICE_ID = device_id;
        }

        /// <summary>
        /// Identifier of the enumerator item that selects this light source (its invariant name).
        /// </summary>
        public static string LightSourceToIdentifier(ELightSource light_source)
        {
            return new LightSource(light_source).InvariantName();
        }

        public override string Summary()
        {
            return string.Format("{0}: {1}", base.Summary(), string.Join(", ", Properties.Values.Select(p => p.Summary())));
        }

        public override IDeviceParams CreateInstance()
        {
            return new UsisParams();
        }

        /// <summary>
        /// The copy holds clones of the properties.
        /// </summary>
        public override IDeviceParams Duplicate()
        {
            var copyParams = (UsisParams)base.Duplicate();
            foreach (var pair in Properties)
                copyParams.Properties.Add(pair.Key, pair.Value.Clone());
            return copyParams;
        }

        public override bool FillUndefined(IDeviceParams dpRef)
        {
            var typedDpRef = dpRef as UsisParams;
            if (typedDpRef == null || base.FillUndefined(dpRef) == false)
                return false;

            foreach (var pair in Properties)
            {
                if (!pair.Value.IsDefinedInAcqusitionSequence && typedDpRef.Properties.TryGetValue(pair.Key, out USIS_Property reference))
                    pair.Value.Update(reference);
            }
            return true;
        }

        public override bool SetParamsValues(IDeviceParams dpRef)
        {
            var typedDpRef = dpRef as UsisParams;
            if (typedDpRef == null || base.SetParamsValues(dpRef) == false)
                return false;

            foreach (var pair in Properties)
            {
                if (typedDpRef.Properties.TryGetValue(pair.Key, out USIS_Property reference))
                    pair.Value.Update(reference);
            }
            return true;
        }

        public override bool HasUndefinedParams
        {
            get { return Properties.Values.Any(p => !p.IsDefinedInAcqusitionSequence); }
        }

        /// <summary>
        /// Takes the properties this set lacks, and the defined flag of those the source defines.
        /// </summary>
        public override void MergeUndefinedParams(IDeviceParams dpSrc)
        {
            base.MergeUndefinedParams(dpSrc);
            var typedDpSrc = dpSrc as UsisParams;
            if (typedDpSrc == null)
                return;

            foreach (var pair in typedDpSrc.Properties)
            {
                if (!Properties.TryGetValue(pair.Key, out USIS_Property property))
                    Properties.Add(pair.Key, pair.Value.Clone());
                else if (pair.Value.IsDefinedInAcqusitionSequence)
                    property.IsDefinedInAcqusitionSequence = true;
            }
        }

        public override bool WriteXml(XmlElement node)
        {
            try
            {
                var xmlMainNode = CreateNode(node);
                RallazoXmlTools.SetAttribute(xmlMainNode, "ParamVersion", 1, true);
                bool written = true;
                foreach (USIS_Property property in Properties.Values)
                    written &= property.Write(xmlMainNode);
                return written;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// A property is read over a clone of the connected device's property of the same name
        /// when there is one, so that it keeps its definition (range, enumerator items); else it
        /// is built from what the XML holds.
        /// </summary>
        public override bool ReadXml(XmlElement node)
        {
            var readSuccess = true;
            XmlNode foundNode;
            if (base.ReadXml(node))
                foundNode = RallazoXmlTools.FindNode(node, "DeviceParam", false);
            else
            {
                foundNode = node.Name == s_xmlNodeHeader ? node : RallazoXmlTools.FindNode(node, s_xmlNodeHeader, false);
            }
            if (foundNode == null)
                return false;

            var device = RallazoDeviceContext.Instance.DEVICES.TryGetValue(DEVICE_ID, out IRallazoDevice d) ? d as RallazoDevice_USIS : null;
            Properties.Clear();
            foreach (XmlNode child in foundNode.ChildNodes)
            {
                USIS_Property property;
                if (device != null && device.Device.Properties.TryGetValue(child.Name, out USIS_Property definition))
                {
                    property = definition.Clone();
                    if (RallazoXmlTools.ReadAttribute(child, "IsSequenceDefined", out bool is_defined))
                        property.IsDefinedInAcqusitionSequence = is_defined;
                    if (!property.Read(child))
                        readSuccess = false;
                }
                else if (!USIS_PropertyReader.Read(child, out property))
                {
                    // Other child nodes, such as the device identifier, hold no property.
                    continue;
                }
                Properties[property.Name] = property;
            }
            return readSuccess;
        }
    }

    /// <summary>
    /// Results of a USIS device run: the properties written that carry a FITS key, with the
    /// device's values after the run.
    /// </summary>
    public class UsisResults : DeviceResults, IDeviceResults
    {
        public Dictionary<string, USIS_Property> Properties { get; } = new Dictionary<string, USIS_Property>();

        protected override IDeviceResults CreateInstance()
        {
            return new UsisResults();
        }

        public override IDeviceResults Duplicate()
        {
            var copy = (UsisResults)base.Duplicate();
            foreach (var pair in Properties)
                copy.Properties.Add(pair.Key, pair.Value.Clone());
            return copy;
        }
    }
}
