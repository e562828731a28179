/*
 * Holds the parameters of an eShel calibration device step, which are the shared device parameters
 * plus the light source to analyse. The constructors fix the device type, and Duplicate,
 * SetParamsValues, WriteXml and ReadXml each run the base version first and then deal with
 * LightSource. XML output adds a child element, named by s_xmlNodeHeader, under the root that the
 * base class writes to, and reading looks for that same element. Errors come back as false rather
 * than as exceptions.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System;
using System.Xml;

namespace MilaVio.Device.eShelCalibration
{
    
    
    public class eShelCalibrationParams : DeviceParams,IDeviceParams
    {

        #region XML NODES DESCRIPTION
        /// <summary>
        /// Element name shared by WriteXml and ReadXml; renaming it stops files written with the
        /// old name from being read.
        /// </summary>
        public const string s_xmlNodeHeader = "eShelCalibrationParams";
        #endregion


        #region ATTRIBUTES

        /// <summary>
        /// User-defined Source Light to analyse (Calibration Neon Lamp, Star...)
        /// </summary>
        public eShelCalibration_LightSource LightSource { get; set; }
        public bool IsDefined_LightSource { get; set; }
        #endregion


        #region CONSTRUCTORS

        /// <summary>
        /// When no light source is given, it defaults to eShelCalibration_LightSource.Object.
        /// </summary>
        public eShelCalibrationParams() : this(eShelCalibration_LightSource.Object) { }
        
        /// <summary>
        /// The base constructor runs first, so DEVTYPE and the light-source fields set here
        /// override anything it set.
        /// </summary>
        public eShelCalibrationParams(eShelCalibration_LightSource light_source) : base()
        {
            this.DEVTYPE = ERallazoDeviceType.eShelCalibration;
            this.LightSource = light_source;
            this.IsDefined_LightSource = true;
        }

        public override string Summary()
        {
            return string.Format("{0}: LightSource={1}", base.Summary(), LightSource);
        }

        public override IDeviceParams CreateInstance()
        {
            return new eShelCalibrationParams();
        }

        public override IDeviceParams Duplicate()
        {
            // The cast requires base.Duplicate to produce an eShelCalibrationParams; any other
            // type throws InvalidCastException here.
            eShelCalibrationParams copy = (eShelCalibrationParams)base.Duplicate();
            copy.LightSource = this.LightSource;
            return copy;
        }
        #endregion


        #region METHODS FILL UNDEFINED & SET VALUES
        /// <summary>
        /// Apart from the type check this only delegates to the base class, so LightSource is never
        /// filled from dpRef.
        /// </summary>
        public override bool FillUndefined(IDeviceParams dpRef)
        {
            if(dpRef is eShelCalibrationParams == false)
                return false;
            if(base.FillUndefined(dpRef) == false)
                return false;
            return true;
        }

        /// <summary>
        /// Copies LightSource only after the type check and the base copy both succeed; when either
        /// fails, LightSource keeps its old value.
        /// </summary>
        public override bool SetParamsValues(IDeviceParams dpRef)
        {
            if(dpRef is eShelCalibrationParams == false)
                return false;
            if(base.SetParamsValues(dpRef) == false)
                return false;
            eShelCalibrationParams dpRefSp = (dpRef as eShelCalibrationParams);
            this.LightSource = dpRefSp.LightSource;
            return true;
        }

        /// <summary>
        /// The base value is computed and then discarded, so this type always reports no undefined
        /// parameters.
        /// </summary>
        public override bool HasUndefinedParams
        {
            get
            {
                bool bRes = base.HasUndefinedParams;
                return false;
            }
        }

        public override void MergeUndefinedParams(IDeviceParams dpSrc) { base.MergeUndefinedParams(dpSrc); }
        #endregion


        /// <summary>
        /// Both branches return a zero duration, so this step adds nothing to time estimates in
        /// either mode.
        /// </summary>
        public override TimeSpan GetDurationEstimation(bool previewMode)
        {
            if (previewMode)
                return new TimeSpan();
            return new TimeSpan(0,0,0);
        }

        /// <summary>
        /// Writes the base parameters first and then appends the eShelCalibrationParams element
        /// with Version "1.0" and the light source's invariant name. Any exception gives false.
        /// </summary>
        public override bool WriteXml(XmlElement node_root)
        {
            try
            {
                base.WriteXml(node_root);
                XmlNode node_header = node_root.AddElemWithAttribute(
                    s_xmlNodeHeader,
                    "Version", "1.0"
                );

                ((XmlElement)node_header).SetAttribute("LightSource", new RallazoEshelCalibration_LightSource(LightSource).InvariantName());

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The result starts as the base result and becomes false if the element is missing or
        /// LightSource is absent or not a known invariant name. In those cases LightSource keeps
        /// its previous value.
        /// </summary>
        public override bool ReadXml(XmlElement p_rootNode)
        {
            try
            {
                bool bRes = base.ReadXml(p_rootNode);

                XmlNode nodeDevice = RallazoXmlTools.FindNode(p_rootNode, s_xmlNodeHeader, false);
                if (nodeDevice == null)
                    return false;

                string sTmp;
                eShelCalibration_LightSource lsOut;
                if(RallazoXmlTools.ReadAttribute(nodeDevice, "LightSource", out sTmp) == false ||
                    RallazoEshelCalibration_LightSource.FromInvariantName(sTmp, out lsOut) == false)
                {
                    bRes = false;
                }
                else
                {
                    LightSource = lsOut;
                }

                return bRes;
            }
            catch
            {
                return false;
            }
        }
    }
}
