/*
 * Holds the light source to select for the light-source device and stores it in XML by its
 * invariant name. Each instance is bound to the LightSource1 device identifier. The overrides of
 * the device-parameter base copy, merge and report on the single LightSource value. ReadXml finds
 * its node in one of two ways, depending on whether base reading succeeds, and then parses the
 * LightSource attribute.
 */
using System;
using System.Xml;
using MilaVio.Common.Tools;

namespace MilaVio.Device.LightSourceSelector
{
    public class LightSourceSelectorParams : DeviceParams, IDeviceParams
    {
        public const string s_xmlNodeHeader = "LightSourceSelectorParams";

        /// <summary>
        /// Selected light source
        /// </summary>    
        public ELightSource LightSource { get; set; }
        public bool IsDefined_LightSource { get; set; }

        public LightSourceSelectorParams() : this(ELightSource.Object)
        {

        }

        /// <summary>
        /// Marks the light source as defined, so a freshly built instance has no undefined value.
        /// </summary>
        public LightSourceSelectorParams(ELightSource light_source)
        {
            DEVICE_ID = DeviceIdentifier.LightSource1.Duplicate();
            LightSource = light_source;
            IsDefined_LightSource = true;
        }

        /// <summary>
        /// Appends the enum name, for example "LightSource=Flat", to the base summary.
        /// </summary>
        public override string Summary()
        {
            return string.Format("{0}: LightSource={1}", base.Summary(), LightSource);
        }
        public override IDeviceParams CreateInstance()
        {
            return new LightSourceSelectorParams();
        }
        /// <summary>
        /// Copies the light source onto the copy made by the base class; the cast throws if that
        /// copy is not a LightSourceSelectorParams.
        /// </summary>
        public override IDeviceParams Duplicate()
        {
            LightSourceSelectorParams dp = (LightSourceSelectorParams)base.Duplicate();
            dp.LightSource = LightSource;
            return dp;
        }
        /// <summary>
        /// Rejects other parameter types. The light source itself is never treated as undefined, so
        /// only base fields are filled.
        /// </summary>
        public override bool FillUndefined(IDeviceParams dpRef)
        {
            if (!(dpRef is LightSourceSelectorParams)) { return false; }
            if (!base.FillUndefined(dpRef)) { return false; }

            return true;
        }
        /// <summary>
        /// The type check and the base copy come first; the light source is overwritten only when
        /// both pass.
        /// </summary>
        public override bool SetParamsValues(IDeviceParams dpRef)
        {
            if (!(dpRef is LightSourceSelectorParams)) { return false; }
            if (!base.SetParamsValues(dpRef)) { return false; }
            LightSourceSelectorParams dpU = dpRef as LightSourceSelectorParams;

            LightSource = dpU.LightSource;

            return true;
        }
        /// <summary>
        /// The base value is read and discarded; this type always reports no undefined parameters.
        /// </summary>
        public override bool HasUndefinedParams
        {
            get
            {
                _ = base.HasUndefinedParams;
                return false;
            }
        }
        public override void MergeUndefinedParams(IDeviceParams dpSrc)
        {
            base.MergeUndefinedParams(dpSrc);
        }
        /// <summary>
        /// Selecting a source is estimated at zero time in both preview and normal mode.
        /// </summary>
        public override TimeSpan GetDurationEstimation(bool previewMode)
        {
            if (previewMode)
            {
                return new TimeSpan(0, 0, 0);
            }
            else
            {
                return new TimeSpan(0, 0, 0);
            }
        }

        /// <summary>
        /// ParamVersion is fixed at 1 and the source is stored as its invariant name, e.g.
        /// Calibration becomes "Calibration", which ReadXml parses back.
        /// </summary>
        public override bool WriteXml(XmlElement node)
        {
            var xmlNodeTarget = CreateNode(node);
            RallazoXmlTools.SetAttribute(xmlNodeTarget, "ParamVersion", 1, true);
            RallazoXmlTools.SetAttribute(xmlNodeTarget, "LightSource", new LightSource(LightSource).InvariantName(), true);
            return true;
        }
        /// <summary>
        /// When base reading succeeds, the source is read from a DeviceParam child node. A missing
        /// attribute or an unrecognized name returns false and leaves LightSource unchanged; any
        /// exception also yields false.
        /// </summary>
        public override bool ReadXml(XmlElement node)
        {
            try
            {
                XmlNode xmlNode;
                // When base reading fails the node is looked for under this class header, or under
                // the older calibration name, and the source is read from it as from the current
                // format.
                bool retour = base.ReadXml(node);
                if (!retour)
                {
                    xmlNode = RallazoXmlTools.FindNode(node, s_xmlNodeHeader, false);
                    if (xmlNode == null)
                    {
                        xmlNode = RallazoXmlTools.FindNode(node, "eShelCalibrationParams", false);
                        if (xmlNode == null) { return false; }
                    }
                    retour = true;
                }
                else
                {
                    xmlNode = RallazoXmlTools.FindNode(node, "DeviceParam", false);
                    if (xmlNode == null) { return false; }
                }

                string str;
                if (!RallazoXmlTools.ReadAttribute(xmlNode, "LightSource", out str) || !LightSourceSelector.LightSource.FromInvariantName(str, out var light_source))
                {
                    retour = false;
                }
                else
                {
                    LightSource = light_source;
                }

                return retour;
            }
            catch { }
            return false;
        }
    }
}
