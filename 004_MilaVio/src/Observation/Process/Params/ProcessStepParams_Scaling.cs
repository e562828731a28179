/*
 * Holds a scaling range with lower and upper bounds and an on/off flag, and reads and writes it
 * under a Scale XML node. It has the same layout as the crop parameters: three fields, CopyFrom,
 * field-by-field IsEqual, Duplicate and an always-Complete GetStatus. Unlike crop, it accepts only
 * one node name, and ToString builds fixed, unlocalized text instead of using a resource string.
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
    /// Step scaling parameters
    /// </summary>
    public class ProcessStepParams_Scaling : ProcessStepParams
    {
        /// <summary>
        /// Bounds are stored as given; nothing requires the low bound to be below the high one.
        /// </summary>
        private double m_boundLow;
        private double m_boundHigh;
        private bool m_active;

        public static readonly string XmlNodeId = "Scale";

        #region XmlNodeName

        #region IsNodeName (static)
        /// <summary>
        /// Only the exact name Scale matches; no older alternative is accepted.
        /// </summary>
        public static bool IsNodeName(string nodeName)
        {
            if (nodeName == XmlNodeId )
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
            return new ProcessStepParams_Scaling();
        }
        #endregion CreateInstance

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessStepParams_Scaling() : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessStepParams_Scaling(double low, double high, bool active) : this()
        {
            this.m_boundLow = low;
            this.m_boundHigh = high;
            this.m_active = active;
        }
        #endregion Constructor

        #region CopyFrom
        /// <summary>
        /// Copy datas from another scaling parameters object
        /// </summary>
        /// <param name="parameters"></param>
        public void CopyFrom(ProcessStepParams_Scaling parameters)
        {
            // Overwrites all three fields in place; a null argument throws NullReferenceException.
            this.m_boundLow = parameters.m_boundLow;
            this.m_boundHigh = parameters.m_boundHigh;
            this.m_active = parameters.m_active;
        }
        #endregion CopyFrom

        #region IsEqual
        public override bool IsEqual(object obj)
        {
            ProcessStepParams_Scaling other = obj as ProcessStepParams_Scaling;
            if (other == null)
            {
                return false;
            }
            // Bounds need exact double equality, so a NaN bound makes two objects unequal even
            // when everything else matches.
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
        public static ProcessStepParams_Scaling Default()
        {
            // The default range is 6650 to 6700 with scaling switched on.
            return new ProcessStepParams_Scaling(6650, 6700, true);
        }
        #endregion Default

        #region ToString
        public override string ToString()
        {
            // Produces text like "Active[1] Low[6650] High[6700]". The doubles are formatted with
            // the current culture, so the decimal separator can vary.
            return "Active[" + (ACTIVE ? "1" : "0") + "] Low[" + this.BOUND_LOW.ToString() + "] High[" + this.BOUND_HIGH.ToString() + "]";
        }
        #endregion ToString
        
        #region Duplicate
        public override ProcessStepParams Duplicate()
        {
            // The base copy is cast to this type and then receives the three fields.
            ProcessStepParams_Scaling res = base.Duplicate() as ProcessStepParams_Scaling;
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
                XmlNode nodeParams = RallazoXmlTools.FindNode(p_node, XmlNodeId, true);
                if (nodeParams == null)
                {
                    nodeParams = RallazoXmlTools.FindNode(p_node, "Normalization", true);
                    return false;
                }

                // Written as attributes Active, Low and High next to version 1.0, the names
                // XmlRead expects.
                RallazoXmlTools.SetAttribute(nodeParams, "Version", "1.0", true);
                RallazoXmlTools.SetAttribute(nodeParams, "Active", m_active, true);
                RallazoXmlTools.SetAttribute(nodeParams, "Low", m_boundLow, true);
                RallazoXmlTools.SetAttribute(nodeParams, "High", m_boundHigh, true);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "Scale", ex.Message));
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
                // Without the Scale node, nothing is read and false is returned.
                XmlNode nodeParams = RallazoXmlTools.FindNode(p_node, XmlNodeId);
                if (nodeParams == null)
                {
                    return false;
                }
                double version = 0;
                // The version is read, but nothing below uses it.
                RallazoXmlTools.ReadAttribute(nodeParams, "Version", out version);
                
                // Each out argument writes straight into its field, so on return the field holds
                // whatever ReadAttribute assigned, whether or not the attribute was present.
                RallazoXmlTools.ReadAttribute(nodeParams, "Active", out m_active);
                RallazoXmlTools.ReadAttribute(nodeParams, "Low", out m_boundLow);
                RallazoXmlTools.ReadAttribute(nodeParams, "High", out m_boundHigh);
            }
            catch( Exception ex)
            {
                // Exceptions are logged with the step name and turned into a false return.
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "Scale", ex.Message));
                return false;
            }
            return res;
        }

        #endregion XmlRead
    }

}
