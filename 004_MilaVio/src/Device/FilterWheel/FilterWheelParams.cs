namespace MilaVio.Device.FilterWheel
{
    using System;
    using System.Xml;
    using MilaVio.Common.Log;
    using MilaVio.Common.Tools;
    using MilaVio.Resources.Localization;

    /// <summary>
    /// Parameters for filter wheel
    /// </summary>
    public class FilterWheelParams : DeviceParams, IDeviceParams
    {
        /// <summary>
        /// Xml node header
        /// </summary>
        public const string s_xmlNodeHeader = "FilterWheelParams";


        /// <summary>
        /// Filter identifier / slot
        /// </summary>
        public int FILTER { get; set; }

        /// <summary>
        /// Is filterSlot defined ?
        /// </summary>
        public bool IsDefined_Filter { get; set; }


        /// <summary>
        /// Default values
        /// </summary>
        public FilterWheelParams()
        {
            // Defaults to the first filter wheel, slot 0, marked as defined.
            DEVICE_ID = DeviceIdentifier.FilterWheel1.Duplicate();
            FILTER = 0;
            IsDefined_Filter = true;
        }

        /// <summary>
        /// Parameter summary
        /// </summary>
        public override string Summary()
        {
            var VALUE_UNDEFINED = RallazoStrings.SeqDevParamUndefined;

            // adapt display if undefined filter slot
            var filterSlotName = IsDefined_Filter ? FILTER.ToString("") : VALUE_UNDEFINED;

            // build summary
            return String.Format("{0}: Slot={1}", base.Summary(), filterSlotName);
        }

        /// <summary>
        /// Create an instance of current object class
        /// </summary>
        public override IDeviceParams CreateInstance()
        {
            return new FilterWheelParams();
        }

        /// <summary>
        /// Duplicate an instance of current object class, filled with exact members values
        /// </summary>
        public override IDeviceParams Duplicate()
        {
            // The base copy must already be a FilterWheelParams, since it comes from
            // CreateInstance; otherwise this cast throws.
            var copyParams = (FilterWheelParams)base.Duplicate();
            copyParams.FILTER = FILTER;
            copyParams.IsDefined_Filter = IsDefined_Filter;
            return copyParams;
        }

        /// <summary>
        /// Fill current undefined (and defined only) object members values from given reference
        /// </summary>
        public override bool FillUndefined(IDeviceParams dpRef)
        {
            // A reference of another type is refused before the base fill runs, so nothing is
            // changed.
            if ((dpRef as FilterWheelParams) == null)
                return false;

            if (base.FillUndefined(dpRef) == false)
                return false;

            // now fill our undefined values
            var typedDpSrc = dpRef as FilterWheelParams;

            // Only the slot value is copied; IsDefined_Filter keeps its value, so the slot stays
            // marked undefined.
            if (IsDefined_Filter == false) FILTER = typedDpSrc.FILTER;

            return true;
        }

        /// <summary>
        /// Set current object members values from given reference
        /// </summary>
        public override bool SetParamsValues(IDeviceParams dpRef)
        {
            if ((dpRef as FilterWheelParams) == null)
                return false;

            // The base values are copied before the slot, so a base failure leaves the slot
            // untouched.
            if (base.SetParamsValues(dpRef) == false)
                return false;

            // now fill our values
            var typedDpSrc = dpRef as FilterWheelParams;

            // The defined flag is not copied, only the slot number.
            FILTER = typedDpSrc.FILTER;

            return true;
        }

        /// <summary>
        /// Check if current object have any undefined members values
        /// </summary>
        public override bool HasUndefinedParams
        {
            get
            {
                if (base.HasUndefinedParams) return true;

                return IsDefined_Filter == false;
            }
        }

        /// <summary>
        /// Get any undefined values in given source object, to this object.
        /// </summary>
        public override void MergeUndefinedParams(IDeviceParams dpSrc)
        {
            base.MergeUndefinedParams(dpSrc);
            if ((dpSrc as FilterWheelParams) == null)
                return;

            var typedDpSrc = dpSrc as FilterWheelParams;

            // The defined flag and the slot number are merged, and only when the source has the
            // flag set.
            if (typedDpSrc.IsDefined_Filter == true)
            {
                IsDefined_Filter = typedDpSrc.IsDefined_Filter;
                FILTER = typedDpSrc.FILTER;
            }
        }

        /// <summary>
        /// Evaluated duration of the filter wheel operation
        /// </summary>
        /// <param name="previewMode">if 'true' then return TimeSpan.Zero</param>
        public override TimeSpan GetDurationEstimation(bool previewMode)
        {
            // Both branches give a zero duration, whatever the preview flag.
            return previewMode ? new TimeSpan() : new TimeSpan(0, 0, 0);
        }

        /// <summary>
        /// Write member values to Xml node
        /// </summary>
        public override bool WriteXml(System.Xml.XmlElement node)
        {
            try
            {
                var xmlMainNode = CreateNode(node);

                // The version is written as 1, and ReadXml never reads it back.
                RallazoXmlTools.SetAttribute(xmlMainNode, "ParamVersion", 1, true);

                RallazoXmlTools.SetAttribute(xmlMainNode, "Slot", FILTER, true);
                RallazoXmlTools.SetAttribute(xmlMainNode, "IsSlotDefined", IsDefined_Filter, true);

                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Read member values from Xml node, old version using <see cref="s_xmlNodeHeader"/> code, use <see cref="DeviceParams.ReadXml"/> instead  (FilterWheelParams vs DeviceParams : "DeviceParam"  vs "FilterWheelParams")
        /// </summary>
        public override bool ReadXml(System.Xml.XmlElement node)
        {
            var readSuccess = true;
            XmlNode foundNode;

            // DeviceParams.ReadXml or FindNode
            if (base.ReadXml(node))
            {
                // The current format is read from the node the base reader uses; the old format
                // from the header node below.
                foundNode = RallazoXmlTools.FindNode(node, "DeviceParam", false);
                if (foundNode == null)
                    return false;
            }
            else
            {
                // An old-format node is no failure in itself; only a missing slot below makes
                // the read false.

                // find root node and test for version attribute
                foundNode = RallazoXmlTools.FindNode(node, s_xmlNodeHeader, false);
                if (foundNode == null)
                    return false;
            }

            int intValue;
            bool boolValue;

            if (RallazoXmlTools.ReadAttribute(foundNode, "Slot", out intValue) == true)
            {
                FILTER = intValue;
            }
            else
            {
                readSuccess = false;
            }

            // Files without this attribute are read as a defined slot, matching the constructor
            // default.
            if (RallazoXmlTools.ReadAttribute(foundNode, "IsSlotDefined", out boolValue) == true)
            {
                IsDefined_Filter = boolValue;
            }
            else
            {
                IsDefined_Filter = true;
            }

            return readSuccess;
        }
    }
}
