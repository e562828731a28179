/*
 * Holds camera settings (exposure in milliseconds, column and row binning, and image count), each
 * paired with a flag telling whether the value is set here or must come from elsewhere.
 * FillUndefined takes values from a reference only where flags are clear. SetParamsValues copies
 * values outright, and MergeUndefinedParams only raises flags. The fill and copy methods check
 * that the other object is a CameraParams and defer to the DeviceParams base first, stopping when
 * the base reports failure. The same fields are written to and read from XML attributes, either
 * inside a caller's element or as a standalone file under a Root element.
 */
using System;
using System.Xml;
using System.Linq;
using MilaVio.Common.Tools;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;

namespace MilaVio.Device.Camera
{
    /// <summary>
    /// Parameters for camera device
    /// </summary>
    public class CameraParams : DeviceParams, IDeviceParams
    {
        #region Variables

        /// <summary>
        /// Element name ReadXml looks for when the base reader does not succeed, accepted either as
        /// the node passed in or as a child found under it.
        /// </summary>
        public const string s_xmlNodeHeader = "CameraParams";

        /// <summary>Exposure in ms</summary>
        public int Exposure_ms { get; set; }

        /// <summary>Parameter contains a defined value</summary>
        public bool IsDefined_Exposure { get; set; }

        /// <summary>binning - Camera precise</summary>
        public int Binning_Col { get; set; }
        
        /// <summary>Column binning parameter is defined somewhere</summary>
        public bool IsDefined_BinningCol { get; set; }

        /// <summary>binning - Camera precise</summary>
        public int Binning_Row { get; set; }

        /// <summary>Row binning parameter is defined somewhere</summary>
        public bool IsDefined_BinningRow { get; set; }

        /// <summary>Exposure repeat number</summary>
        public int Count { get; set; }

        /// <summary>Count parameter is defined somewhere</summary>
        public bool IsDefined_Count { get; set; }

        #endregion

        /// <summary>
        /// Defaults are 3 ms exposure, 1x1 binning, one image and every flag true, so FillUndefined
        /// changes none of the camera values on a new instance until some flags are cleared.
        /// </summary>
        public CameraParams()
        {
            this.DEVICE_ID = DeviceIdentifier.Camera1.Duplicate();
            this.Exposure_ms = 3;
            this.Binning_Col = 1;
            this.Binning_Row = 1;
            this.Count = 1;

            this.IsDefined_Count = this.IsDefined_Exposure = this.IsDefined_BinningRow = this.IsDefined_BinningCol = true; 
        }

        /// <summary>
        /// Returns a new default-constructed CameraParams as the override of the DeviceParams
        /// factory.
        /// </summary>
        public override IDeviceParams CreateInstance() { return new CameraParams(); }
        
        /// <summary>
        /// Duplicate
        /// </summary>
        /// <returns></returns>
        public override IDeviceParams Duplicate()
        {
            // The cast requires base.Duplicate to return a CameraParams; any other type throws
            // InvalidCastException. Both values and defined flags are then copied, unlike
            // SetParamsValues, which copies values only.
            CameraParams cameraParams = (CameraParams)base.Duplicate();
            cameraParams.Exposure_ms = this.Exposure_ms;
            cameraParams.Binning_Col = this.Binning_Col;
            cameraParams.Binning_Row = this.Binning_Row;
            cameraParams.Count = this.Count;
            cameraParams.IsDefined_BinningCol = this.IsDefined_BinningCol;
            cameraParams.IsDefined_BinningRow = this.IsDefined_BinningRow;
            cameraParams.IsDefined_Count = this.IsDefined_Count;
            cameraParams.IsDefined_Exposure = this.IsDefined_Exposure;
            return cameraParams;
        }

        /// <summary>
        /// Copy values from the given parameters for each param that is not defined in this camera. 
        /// Defined params keep their value.
        /// </summary>
        /// <param name="dpRef"></param>
        public override bool FillUndefined(IDeviceParams dpRef)
        {
            // A non-camera reference, or a base fill that fails, returns false before any camera
            // field is touched.
            if (!(dpRef is CameraParams)) return false;
            if (!base.FillUndefined(dpRef)) return false;
            CameraParams camParam = dpRef as CameraParams;

            if (!this.IsDefined_Exposure) this.Exposure_ms = camParam.Exposure_ms;
            // Binning is treated as a pair: if either axis is undefined, both column and row come
            // from the reference. Example: this holds 2x2 with the column defined and the row
            // undefined, and the reference holds 1x4, so the result is 1x4. Flags are not changed.
            if (!this.IsDefined_BinningCol || !this.IsDefined_BinningRow)
            {
                this.Binning_Col = camParam.Binning_Col;
                this.Binning_Row = camParam.Binning_Row;
            }
            if (!this.IsDefined_Count) this.Count = camParam.Count;
            return true;
        }

        /// <summary>
        /// Copies all values from dpRef
        /// </summary>
        /// <param name="dpRef"></param>
        public override bool SetParamsValues(IDeviceParams dpRef)
        {
            // Copies the four values unconditionally but leaves the IsDefined flags as they were;
            // a false return happens before any camera field changes.
            if (!(dpRef is CameraParams)) return false;
            if (!base.SetParamsValues(dpRef)) return false;
            CameraParams camParam = dpRef as CameraParams;

            this.Exposure_ms = camParam.Exposure_ms;
            this.Binning_Col = camParam.Binning_Col;
            this.Binning_Row = camParam.Binning_Row;
            this.Count = camParam.Count;
            return true;
        }

        /// <summary>
        /// True if any param isn't defined (count, exposure, binning,...)
        /// </summary>
        public override bool HasUndefinedParams
        {
            get
            {
                if (!base.HasUndefinedParams) return false;
                // The non-short-circuit | combines the four flags, so the result is true when at
                // least one camera value is undefined.
                return !this.IsDefined_Exposure | !this.IsDefined_BinningCol | !this.IsDefined_BinningRow | !this.IsDefined_Count;
            }
        }
        
        /// <summary>
        /// Merge undefined parameters from dpSrc
        /// </summary>
        /// <param name="dpSrc"></param>
        public override void MergeUndefinedParams(IDeviceParams dpSrc)
        {
            // Only flags move: a flag defined in dpSrc becomes defined here, an undefined one
            // never clears a flag here, and no values are copied. The base merge runs even when
            // dpSrc is not a CameraParams.
            base.MergeUndefinedParams(dpSrc);
            if (!(dpSrc is CameraParams)) return;
            CameraParams camParamSrc = (CameraParams)(dpSrc as CameraParams);
            if ((dpSrc as CameraParams).IsDefined_Exposure) this.IsDefined_Exposure = true;
            if (camParamSrc.IsDefined_Count) this.IsDefined_Count = true;
            if (camParamSrc.IsDefined_BinningRow) this.IsDefined_BinningRow = true;
            if (camParamSrc.IsDefined_BinningCol) this.IsDefined_BinningCol = true;
        }

        public override string Summary()
        {
            string sUndef = RallazoStrings.SeqDevParamUndefined;
            // Exposure is shown in seconds with two decimals (1500 ms gives "1.50s"), using the
            // current culture's decimal separator. Undefined values show the localized undefined
            // text. The binning text, columns x rows, depends on the column flag.
            string sExposure = (this.IsDefined_Exposure) ? ((this.Exposure_ms / 1000.0).ToString("0.00") + "s") : sUndef;
            string sCount = (this.IsDefined_Count) ? (this.Count.ToString()) : sUndef;
            string sBinning = (this.IsDefined_BinningCol) ? (string.Format("{0}x{1}", this.Binning_Col, this.Binning_Row)) : sUndef;
            return string.Format(RallazoStrings.CameraParam_Summary, base.Summary(), sExposure, sCount, sBinning);
        }

        /// <summary>
        /// The estimate is exposure times image count, or a single image in preview mode: 3 ms with
        /// Count 10 gives 30 ms, or 3 ms in preview. No other time is added; the total goes into
        /// the TimeSpan millisecond argument.
        /// </summary>
        public override TimeSpan GetDurationEstimation(bool previewMode)
        {
            int nbImages = previewMode ? 1 : this.Count;
            int duration = this.Exposure_ms * nbImages;
            return (new TimeSpan(0, 0, 0, 0, duration));
        }

        #region INTERFACE : ISaveXml / ILoadXml
        /// <summary>
        /// Save to xml parameter file
        /// </summary>
        public override bool WriteXml(XmlElement node)
        {
            // Attributes go onto the node returned by CreateNode for the given element. Any
            // exception during creation or writing returns false rather than propagating.
            try
            {
                XmlNode nodeParams = this.CreateNode(node);
                RallazoXmlTools.SetAttribute(nodeParams, "ParamVersion", 1, true);
                RallazoXmlTools.SetAttribute(nodeParams, "Exposure_ms", Exposure_ms, true);
                RallazoXmlTools.SetAttribute(nodeParams, "Binning_Col", Binning_Col.ToString(), true);
                RallazoXmlTools.SetAttribute(nodeParams, "Binning_Row", Binning_Row.ToString(), true);
                RallazoXmlTools.SetAttribute(nodeParams, "Count", Count.ToString(), true);
                RallazoXmlTools.SetAttribute(nodeParams, "IsExposureDefined", IsDefined_Exposure, true);
                RallazoXmlTools.SetAttribute(nodeParams, "IsBinningColDefined", IsDefined_BinningCol, true);
                RallazoXmlTools.SetAttribute(nodeParams, "IsBinningRowDefined", IsDefined_BinningRow, true);
                RallazoXmlTools.SetAttribute(nodeParams, "IsCountDefined", IsDefined_Count, true);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Loads from xml parameter file
        /// </summary>
        public override bool ReadXml(XmlElement node)
        {
            XmlNode nodeParams;
            // Two layouts are accepted. When base.ReadXml succeeds, values are read from a
            // DeviceParam child. Otherwise isOK is reset to true and values come from a
            // CameraParams element, either the given node or a child of it. No matching node
            // returns false with nothing changed.
            bool isOK = base.ReadXml(node);
            if (!isOK)
            {
                isOK = true;
                if (node.Name == s_xmlNodeHeader) nodeParams = node;
                else
                {
                    nodeParams = RallazoXmlTools.FindNode(node, s_xmlNodeHeader, false);
                    if (nodeParams == null) return false;
                }
            }
            else
            {
                nodeParams = RallazoXmlTools.FindNode(node, "DeviceParam", false);
                if (nodeParams == null) return false;
            }

            int val;
            // An attribute ReadAttribute cannot read keeps the current value and makes the result
            // false, but the remaining attributes are still read.
            if (!RallazoXmlTools.ReadAttribute(nodeParams, "Exposure_ms", out val)) isOK = false;
            else Exposure_ms = val;
            if (!RallazoXmlTools.ReadAttribute(nodeParams, "Binning_Col", out val)) isOK = false; 
            else Binning_Col = val;
            if (!RallazoXmlTools.ReadAttribute(nodeParams, "Binning_Row", out val)) isOK = false; 
            else Binning_Row = val;
            if (!RallazoXmlTools.ReadAttribute(nodeParams, "Count", out val)) isOK = false; 
            else Count = val;

            bool isDefined;
            // Defined flags are optional: when an attribute is absent the flag keeps its current
            // value and the result is unaffected.
            if (RallazoXmlTools.ReadAttribute(nodeParams, "IsExposureDefined", out isDefined)) IsDefined_Exposure = isDefined;
            if (RallazoXmlTools.ReadAttribute(nodeParams, "IsBinningColDefined", out isDefined)) IsDefined_BinningCol = isDefined;
            if (RallazoXmlTools.ReadAttribute(nodeParams, "IsBinningRowDefined", out isDefined)) IsDefined_BinningRow = isDefined;
            if (RallazoXmlTools.ReadAttribute(nodeParams, "IsCountDefined", out isDefined)) IsDefined_Count = isDefined;
            return isOK;
        }

        /// <summary>
        /// Save to xml parameter file
        /// </summary>
        public bool SaveXml(string filename)
        {
            try
            {
                // The file holds a Root element with the camera node written under it, and it is
                // saved only when WriteXml succeeds. Exceptions, including those from Save, are
                // logged at Basic level and give false.
                XmlDocument xml = RallazoXmlTools.CreateXmlDoc();
                xml.AppendChild(xml.CreateElement("Root"));
                if (WriteXml(xml.DocumentElement))
                {
                    xml.Save(filename);
                    return true;
                }
            }
            catch (Exception e) { RallazoLogger.LogError(string.Format(RallazoStrings.CameraParams_SaveError, e.Message), LogLevel.Basic, false); }
            return false;
        }

        /// <summary>
        /// Load from xml parameter file
        /// </summary>
        public bool LoadXml(String filename)
        {
            try
            {
                // ReadXml receives the document's root element and must locate the camera node
                // itself. Load or parse errors are swallowed and return false.
                System.Xml.XmlDocument xml = RallazoXmlTools.CreateXmlDoc();
                xml.Load(filename);
                return ReadXml(xml.DocumentElement);
            }
            catch { }
            return false;
        }
        #endregion
    }
}
