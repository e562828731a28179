/*
 * Holds a crop range with lower and upper bounds and an on/off flag, and moves it to and from an
 * XML node. Reading accepts either the current Crop node name or the older ProcessParams_Crop one.
 * Writing always uses Crop, so a section loaded under the old name is saved under the new one. The
 * static IsNodeName test lets a loader pick this class by node name. Equality, copying and
 * duplication all cover the same three fields, and GetStatus reports Complete whatever the values.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using System;
using System.Xml;

using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Step crop parameters
    /// </summary>
    public class ProcessStepParams_Crop : ProcessStepParams
    {
        /// <summary>
        /// Nothing keeps m_boundLow below m_boundHigh; both are stored exactly as given.
        /// </summary>
        private double m_boundLow;
        private double m_boundHigh;
        private bool m_active;

        public static readonly string XmlNodeId = "Crop";
        /// <summary>
        /// Older node name, still accepted by IsNodeName and XmlRead but never written.
        /// </summary>
        public static readonly string XmlNodeIdOld = "ProcessParams_Crop";

        #region XmlNodeName

        #region IsNodeName (static)
        public static bool IsNodeName(string nodeName)
        {
            if (nodeName == XmlNodeId || nodeName == XmlNodeIdOld)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion IsNodeName (static)
        #endregion XmlNodeName

        #region Getters/Setters
        /// <summary>
        /// Lower-bound limit
        /// </summary>
        public double BOUND_LOW
        {
            get
            {
                return m_boundLow;
            }
            set
            {
                m_boundLow = value;
            }
        }

        /// <summary>
        /// Higher-bound limit
        /// </summary>
        public double BOUND_HIGH
        {
            get
            {
                return m_boundHigh;
            }
            set
            {
                m_boundHigh = value;
            }
        }

        public bool ACTIVE
        {
            get
            {
                return m_active;
            }
            set
            {
                m_active = value;
            }
        }
        #endregion Getters/Setters

        #region CreateInstance
        /// <summary>
        /// Create a new instance of a ProcessStepParams child class
        /// </summary>
        /// <returns></returns>
        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_Crop();
        }
        #endregion CreateInstance

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessStepParams_Crop() : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessStepParams_Crop(double low, double high, bool active) : this()
        {
            this.m_boundLow = low;
            this.m_boundHigh = high;
            this.m_active = active;
        }
        #endregion Constructor

        #region CopyFrom
        /// <summary>
        /// Copy datas from another crop parameters object
        /// </summary>
        /// <param name="parameters"></param>
        public void CopyFrom(ProcessStepParams_Crop parameters)
        {
            // Copies the three fields in place; a null argument throws NullReferenceException.
            this.m_boundLow = parameters.m_boundLow;
            this.m_boundHigh = parameters.m_boundHigh;
            this.m_active = parameters.m_active;
        }
        #endregion CopyFrom

        #region IsEqual
        public override bool IsEqual(object obj)
        {
            ProcessStepParams_Crop other = obj as ProcessStepParams_Crop;
            if (other == null)
            {
                return false;
            }
            // Bounds are compared with !=, so exact double equality is required and a NaN bound
            // never matches.
            if (this.m_boundLow != other.m_boundLow ||
                this.m_boundHigh != other.m_boundHigh ||
                this.m_active != other.m_active)
            {
                return false;
            }
            return true;
        }
        #endregion IsEqual

        #region GetHashCode / Equals
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The base comparison runs first, then the three fields are compared through IsEqual.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (base.Equals(obj) == false)
            {
                return false;
            }
            return this.IsEqual(obj);
        }

        #endregion GetHashCode / Equals

        #region Default
        public static ProcessStepParams_Crop Default()
        {
            // The default range is 3700 to 7500 with cropping switched on.
            return new ProcessStepParams_Crop(3700, 7500, true);
        }
        #endregion Default

        #region ToString
        public override string ToString()
        {
            // The flag is shown as 1 or 0 and placed, with both bounds, into the localized format
            // string.
            return string.Format(RallazoStrings.ProcessStepParams_Crop, ACTIVE ? "1" : "0", BOUND_LOW, BOUND_HIGH);
        }
        #endregion ToString

        #region Duplicate
        public override ProcessStepParams Duplicate()
        {
            // The base result is cast back to this type before the three fields are copied onto
            // it.
            ProcessStepParams_Crop res = base.Duplicate() as ProcessStepParams_Crop;
            res.m_boundLow = this.m_boundLow;
            res.m_boundHigh = this.m_boundHigh;
            res.m_active = this.m_active;
            return res;
        }
        #endregion Duplicate

        #region GetStatus
        public override ERallazoStatus GetStatus()
        {
            return ERallazoStatus.Complete;
        }
        #endregion GetStatus

        #region XmlWrite
        public override bool XmlWrite(XmlNode p_node)
        {
            bool res = true;
            try
            {
                // Written under the current node name only, with version 1.0.
                XmlNode nodeParams = RallazoXmlTools.FindNode(p_node, XmlNodeId, true);
                if (nodeParams == null)
                {
                    return false;
                }

                RallazoXmlTools.SetAttribute(nodeParams, "Version", "1.0", true);
                RallazoXmlTools.SetAttribute(nodeParams, "Active", this.m_active, true);
                RallazoXmlTools.SetAttribute(nodeParams, "Low", this.m_boundLow, true);
                RallazoXmlTools.SetAttribute(nodeParams, "High", this.m_boundHigh, true);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "Crop", ex.Message));
                return false;
            }
            return res;
        }
        #endregion XmlWrite

        #region XmlRead
        public override bool XmlRead(XmlNode p_node)
        {
            bool res = true;
            try
            {
                // The current name is tried first and the older one only if the current one is
                // absent; if neither exists, nothing is read and false is returned.
                XmlNode nodeParams = RallazoXmlTools.FindNode(p_node, XmlNodeId);
                if (nodeParams == null)
                {
                    nodeParams = RallazoXmlTools.FindNode(p_node, XmlNodeIdOld);
                    if (nodeParams == null)
                    {
                        return false;
                    }
                }
                double version = 0;
                // The version is read, but no step below depends on it.
                RallazoXmlTools.ReadAttribute(nodeParams, "Version", out version);

                // Each value goes straight into its field through an out parameter. Once
                // ReadAttribute returns, the field holds whatever it assigned, even when the
                // attribute is missing.
                RallazoXmlTools.ReadAttribute(nodeParams, "Active", out m_active);
                RallazoXmlTools.ReadAttribute(nodeParams, "Low", out m_boundLow);
                RallazoXmlTools.ReadAttribute(nodeParams, "High", out m_boundHigh);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "Crop", ex.Message));
                return false;
            }
            return res;
        }
        #endregion XmlRead
    }

}
