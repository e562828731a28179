/*
 * Holds the settings for extracting a spectrum from an image. These are a row band containing the
 * spectrum, optional background bands above and below it, a rejection coefficient, and flags for
 * recording the 2D spectrum and for bin-1 referencing. GetParametersForImage returns a copy
 * converted to a given image's binning and Y offset, and checks that the bands lie inside the
 * image height. XmlWrite stores version 5.0 attributes plus area child entries. XmlRead accepts
 * the current or legacy node name and reads each setting only when the stored version is high
 * enough, so older files keep defaults for the rest.
 */
using System;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Img;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;
using System.Xml;


namespace MilaVio.Observation.Process.Params
{
    public class ProcessStepParams_Extraction : ProcessStepParams
    {

        #region xml Node names
        public static readonly string XmlNodeIdOld = "ExtractionData"; // keep for backward compatibility
        public static readonly string XmlNodeId = "Extraction";
        public static bool IsNodeName(string nodeName)
        {
            if (nodeName == XmlNodeId ||
                nodeName == XmlNodeIdOld
                )
            {
                return true;
            }
            return false;
        }

        #endregion

        public bool Record2dSpectrum { get; set; }

        /// <summary>
        /// The default spectrum band spans rows 400 to 500. Both background bands start as
        /// default-constructed areas.
        /// </summary>
        private RallazoHorizontalArea<double> m_SpectrumArea = new RallazoHorizontalArea<double>() { Bottom = 400, Top = 500 };

        public RallazoHorizontalArea<double> SpectrumArea
        {
            get { return m_SpectrumArea; }
            // The held area object is never replaced. Only Top and Bottom are copied into it, so
            // other fields of value are ignored and references already taken from the getter see
            // the change.
            set
            {
                if (m_SpectrumArea.Top != value.Top)
                {
                    m_SpectrumArea.Top = value.Top;
                }
                if (m_SpectrumArea.Bottom != value.Bottom)
                {
                    m_SpectrumArea.Bottom = value.Bottom;
                }
            }
        }
        /// <summary>
        /// When true, the areas are in unbinned, zero-offset coordinates and are converted per
        /// image in GetParametersForImage. Files older than version 5 read this as false.
        /// </summary>
        public bool IsBin1Reference { get; set; } = true;

        /// <summary>
        /// When false, the background bands are left out of equality, XML writing and reading,
        /// status, and the image-range checks.
        /// </summary>
        public bool HasBackground { get; set; } = true;

        private RallazoHorizontalArea<double> m_BackgndTop = new RallazoHorizontalArea<double>();

        public RallazoHorizontalArea<double> BackgndTop
        {
            get { return m_BackgndTop; }
            set
            {
                if (m_BackgndTop.Top != value.Top)
                {
                    m_BackgndTop.Top = value.Top;
                }
                if (m_BackgndTop.Bottom != value.Bottom)
                {
                    m_BackgndTop.Bottom = value.Bottom;
                }
            }
        }

        private RallazoHorizontalArea<double> m_BackgndBottom = new RallazoHorizontalArea<double>();

        public RallazoHorizontalArea<double> BackgndBottom
        {
            get { return m_BackgndBottom; }
            set
            {
                if (m_BackgndBottom.Top != value.Top)
                {
                    m_BackgndBottom.Top = value.Top;
                }
                if (m_BackgndBottom.Bottom != value.Bottom)
                {
                    m_BackgndBottom.Bottom = value.Bottom;
                }
            }
        }

 
        /// <summary>
        /// Defaults to 20. It is written as "Rejection" and read back only from version 2 and later
        /// files.
        /// </summary>
        private double m_rejectionCoef = 20;

        public double RejectionCoef
        {
            get { return m_rejectionCoef; }
            set
            {
                if (m_rejectionCoef != value)
                {
                    m_rejectionCoef = value;
                }
            }
        }

        #region parameterised constructor/ Factory
        public ProcessStepParams_Extraction()
        {
        }
        #endregion
        /// <summary>
        /// step parameters summary
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("Spectrum [Extraction: {0}] bin[{1}] Top[{2} Bottom[{3}]",
                SpectrumArea.ToString(), IsBin1Reference, BackgndTop, BackgndBottom);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Background bands count only when backgrounds are enabled. For example, two objects with
        /// HasBackground false and different BackgndTop are still equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }
            ProcessStepParams_Extraction objCasted = obj as ProcessStepParams_Extraction;
            if (objCasted == null)
            {
                return false;
            }

            if (!m_SpectrumArea.Equals(objCasted.m_SpectrumArea)
                || m_rejectionCoef != objCasted.m_rejectionCoef
                || HasBackground != objCasted.HasBackground
                || (HasBackground == true &&
                    (!m_BackgndTop.Equals(objCasted.m_BackgndTop)
                    || !m_BackgndBottom.Equals(objCasted.m_BackgndBottom))
                    )
                || Record2dSpectrum != objCasted.Record2dSpectrum
                || IsBin1Reference != objCasted.IsBin1Reference)
            {
                return false;
            }

            return true;
        }

        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_Extraction();
        }

        public override ProcessStepParams Duplicate()
        {
            // The cast relies on base.Duplicate returning an object of this class.
            ProcessStepParams_Extraction copy = (ProcessStepParams_Extraction)(base.Duplicate());
            // Each area is copied through its own Duplicate and assigned to the field directly, so
            // the copy's bands are independent objects.
            copy.m_SpectrumArea = m_SpectrumArea.Duplicate();
            copy.m_BackgndTop = m_BackgndTop.Duplicate();
            copy.m_BackgndBottom = m_BackgndBottom.Duplicate();
            copy.HasBackground = HasBackground;
            copy.RejectionCoef = RejectionCoef;
            copy.Record2dSpectrum = Record2dSpectrum;
            copy.IsBin1Reference = IsBin1Reference;

            return copy;
        }

        /// <summary>
        /// Missing when the spectrum band has zero height. Incomplete when backgrounds are enabled
        /// and both background bands have zero height; one non-empty band is enough. Complete
        /// otherwise.
        /// </summary>
        public override ERallazoStatus GetStatus()
        {
            if (SpectrumArea.Height == 0)
            {
                return ERallazoStatus.Missing;
            }
            if (HasBackground)
            {
                if (BackgndBottom.Height == 0 && BackgndTop.Height == 0)
                {
                    return ERallazoStatus.Incomplete;
                }
            }
            return ERallazoStatus.Complete;
        }

        /// <summary>
        /// Always works on a duplicate, so this object is left unchanged. Returns false when the
        /// spectrum band, or a background band while backgrounds are enabled, falls outside rows 0
        /// to Height-1.
        /// </summary>
        public bool GetParametersForImage(RallazoImage_Characteristics image_info, out ProcessStepParams_Extraction extraction_parameters)
        {
            extraction_parameters = (ProcessStepParams_Extraction)Duplicate();
            if (IsBin1Reference && image_info != null)
            {
                // Conversion happens only when binning is above 1 or the Y offset is positive.
                // Otherwise the stored values already match the image. The exact mapping is
                // defined by FromBase1.
                if (image_info.BinningY > 1 || image_info.OriginOffset_Y > 0)
                {
                    extraction_parameters.SpectrumArea = extraction_parameters.SpectrumArea
                        .FromBase1(image_info.BinningY, image_info.OriginOffset_Y);
                    extraction_parameters.BackgndBottom = extraction_parameters.BackgndBottom
                        .FromBase1(image_info.BinningY, image_info.OriginOffset_Y);
                    extraction_parameters.BackgndTop = extraction_parameters.BackgndTop
                        .FromBase1(image_info.BinningY, image_info.OriginOffset_Y);
                }
            }
            // Both edges must lie in [0, Height). For example, with Height 480, a band whose Top
            // is 480 fails.
            if (extraction_parameters.SpectrumArea.Bottom < 0
                || extraction_parameters.SpectrumArea.Bottom >= image_info.Height
                || extraction_parameters.SpectrumArea.Top < 0
                || extraction_parameters.SpectrumArea.Top >= image_info.Height)
            {
                return false;
            }
            if (extraction_parameters.BackgndBottom.Bottom < 0
                || extraction_parameters.BackgndBottom.Bottom >= image_info.Height
                || extraction_parameters.BackgndBottom.Top < 0
                || extraction_parameters.BackgndBottom.Top >= image_info.Height)
            {
                // Out-of-range background bands are tolerated when backgrounds are disabled.
                if (HasBackground)
                {
                    return false;
                }
            }

            if (extraction_parameters.BackgndTop.Bottom < 0
                || extraction_parameters.BackgndTop.Bottom >= image_info.Height
                || extraction_parameters.BackgndTop.Top < 0
                || extraction_parameters.BackgndTop.Top >= image_info.Height)
            {
                if (HasBackground)
                {
                    return false;
                }
            }
            return true;
        }

        #region XML restore/recapture

        /// <summary>
        /// Flags are written as attributes and the areas as child entries. Background areas are
        /// skipped when HasBackground is false, which XmlRead mirrors.
        /// </summary>
        public override bool XmlWrite(XmlNode p_node)
        {
            bool bRes = true;
            try
            {

                // Node Level -1
                XmlNode node_data = RallazoXmlTools.FindNode(p_node, XmlNodeId, true);
                if (node_data == null)
                {
                    return false;
                }
                RallazoXmlTools.SetAttribute(node_data, "Version", "5.0");
                RallazoXmlTools.SetAttribute(node_data, "Rejection", m_rejectionCoef);
                RallazoXmlTools.SetAttribute(node_data, "HasBackground", HasBackground);
                RallazoXmlTools.SetAttribute(node_data, "Save2dSpectrum", Record2dSpectrum);
                RallazoXmlTools.SetAttribute(node_data, "IsBin1", IsBin1Reference);

                // A failed area write marks the result false, but the remaining areas are still
                // written.
                if (!SpectrumArea.XmlWrite(ref node_data, "area_spectrum"))
                {
                    bRes = false;
                }

                if (HasBackground)
                {
                    if (!BackgndTop.XmlWrite(ref node_data, "area_backgroundTop"))
                    {
                        bRes = false;
                    }
                    if (!BackgndBottom.XmlWrite(ref node_data, "area_backgroundBottom"))
                    {
                        bRes = false;
                    }
                }


            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error,
                    "Extraction", ex.Message), LogLevel.Basic);
                return false;
            }
            return bRes;
        }

        public override bool XmlRead(XmlNode p_node)
        {
            bool bRes = true;
            try
            {
                XmlNode node_data = RallazoXmlTools.FindNode(p_node, XmlNodeId, false);
                if (node_data == null)
                {
                    // check if using old config file in this case
                    node_data = RallazoXmlTools.FindNode(p_node, XmlNodeIdOld, false);
                    if (node_data == null)
                    {
                        return false;
                    }
                }
                double version = 0;
                // The return value is ignored. The resulting version gates each block below, from
                // the newest attribute down to the oldest.
                RallazoXmlTools.ReadAttribute(node_data, "Version", out version);

                bool bTmp;
                // IsBin1 is honoured only from version 5.0. Older files, or a missing attribute,
                // set it to false, meaning the areas are already in image coordinates.
                if (version >= 5.0
                    && RallazoXmlTools.ReadAttribute(node_data, "IsBin1", out bTmp))
                {
                    IsBin1Reference = bTmp;
                }
                else
                {
                    IsBin1Reference = false;
                }

                if (version >= 4)
                {
                    if (RallazoXmlTools.ReadAttribute(node_data, "Save2dSpectrum", out bTmp))
                    {
                        Record2dSpectrum = bTmp;
                    }
                }
                // From version 3, a missing HasBackground attribute fails the read. Earlier files
                // always had backgrounds, so it is forced to true.
                if (version >= 3)
                {
                    if (RallazoXmlTools.ReadAttribute(node_data, "HasBackground", out bTmp))
                    {
                        HasBackground = bTmp;
                    }
                    else
                    {
                        bRes = false;
                    }
                }
                else
                {
                    HasBackground = true;
                }

                if (version >= 2)
                {
                    double dTmp;
                    // Without a readable Rejection attribute, the current coefficient is kept.
                    if (RallazoXmlTools.ReadAttribute(node_data, "Rejection", out dTmp))
                    {
                        m_rejectionCoef = dTmp;
                    }
                }



                // A version below 1 reads no areas at all, leaving the current bands in place.
                if (version >= 1)
                {
                    if (!SpectrumArea.XmlRead(node_data, "area_spectrum"))
                    {
                        // not existing in old configs
                        bRes = false;
                    }

                    // Background areas are read only when HasBackground, as just set above, is
                    // true; this matches XmlWrite.
                    if (HasBackground)
                    {
                        if (!BackgndTop.XmlRead(node_data, "area_backgroundTop"))
                        {
                            // not existing in old configs
                            bRes = false;
                        }
                        if (!BackgndBottom.XmlRead(node_data, "area_backgroundBottom"))
                        {
                            // not existing in old configs
                            bRes = false;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Exceptions are logged with the localised read-error message and return false.
                // Fields already read keep their new values.
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error,
                   "Extraction", e.Message), LogLevel.Basic);
                return false;
            }
            return bRes;
        }
        #endregion
    }
}
