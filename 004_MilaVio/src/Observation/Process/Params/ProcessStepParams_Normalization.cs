/*
 * Holds a lower bound, an upper bound and an on/off flag for the scale step, stored in XML as a
 * "Scale" node with Active, Low and High attributes. Default() gives bounds 6650 and 6700 with the
 * step active. An instance made with the parameterless constructor starts with both bounds at 0
 * and the flag off. Equality compares the three values exactly, Duplicate copies them onto the
 * base copy, and GetStatus always reports Complete.
 */
using System;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Params
{
    #region ProcessStepParams_NormalizationClass

    /// <summary>
    /// Scaling (normalization) process parameters
    /// </summary>
    public class ProcessStepParams_Normalization : ProcessStepParams
    {
        public static readonly string XmlNodeId = "Scale";

        /// <summary>
        /// Uses the ordinal, case-sensitive string ==, so "scale" does not match.
        /// </summary>
        public static bool IsNodeName(string nodeName)
        {
            if (nodeName == XmlNodeId)
                return true;
            return false;
        }

        //members
        private double m_boundLow;
        private double m_boundHigh;
        private bool m_active;

        /// <summary>
        /// Lower bound
        /// </summary>
        public double BOUND_LOW
        {
            get { return m_boundLow; }
            set { m_boundLow = value; }
        }

        /// <summary>
        /// Upper bound
        /// </summary>
        public double BOUND_HIGH
        {
            get { return m_boundHigh; }
            set { m_boundHigh = value; }
        }

        /// <summary>
        /// Whether scaling is active
        /// </summary>
        public bool ACTIVE
        {
            get { return m_active; }
            set { m_active = value; }
        }

        //override
        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_Normalization();
        }

        public ProcessStepParams_Normalization() : base() { }
        public ProcessStepParams_Normalization(double low, double high, bool active) : this()
        {
            this.m_boundLow = low;
            this.m_boundHigh = high;
            this.m_active = active;
        }

        public override bool IsEqual(object obj)
        {
            ProcessStepParams_Normalization param = obj as ProcessStepParams_Normalization;
            if (param == null)
                return false;
            // All three values must match exactly; the bounds are doubles compared with !=.
            if (m_boundLow != param.m_boundLow || m_boundHigh != param.m_boundHigh || m_active != param.m_active)
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        //standard overrides
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            return IsEqual(obj);
        }

        public static ProcessStepParams_Normalization Default()
        {
            return new ProcessStepParams_Normalization(6650, 6700, true);
        }

        public override string ToString()
        {
            return "Active[" + (ACTIVE ? "1]" : "0]") + " Low[" + BOUND_LOW.ToString() + "] High[" + BOUND_HIGH.ToString() + "]";
        }

        public override ProcessStepParams Duplicate()
        {
            ProcessStepParams_Normalization sparams = base.Duplicate() as ProcessStepParams_Normalization;

            // All three values are copied, so the result equals this object under IsEqual.
            sparams.m_boundLow = this.m_boundLow;
            sparams.m_boundHigh = this.m_boundHigh;
            sparams.m_active = this.m_active;

            return sparams;
        }

        public override ERallazoStatus GetStatus()
        {
            return ERallazoStatus.Complete;
        }

        public override bool XmlWrite(XmlNode p_node)
        {
            bool bSuccess = true;

            try
            {
                // Values are written under XmlNodeId, the same name that XmlRead and IsNodeName
                // use.
                XmlNode xmlNodeProcessStep = RallazoXmlTools.FindNode(p_node, XmlNodeId, true);
                if (xmlNodeProcessStep == null)
                {
                    xmlNodeProcessStep = RallazoXmlTools.FindNode(p_node, "Normalization", true);
                    return false;
                }

                RallazoXmlTools.SetAttribute(xmlNodeProcessStep, "Version", "1.0");
                RallazoXmlTools.SetAttribute(xmlNodeProcessStep, "Active", m_active);
                RallazoXmlTools.SetAttribute(xmlNodeProcessStep, "Low", m_boundLow);
                RallazoXmlTools.SetAttribute(xmlNodeProcessStep, "High", m_boundHigh);
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the step name "Scale" and reported as false.
                RallazoLogger.LogError(String.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "Scale", ex.Message), LogLevel.Basic);
                return false;
            }

            return bSuccess;
        }

        public override bool XmlRead(XmlNode p_node)
        {
            bool bSuccess = true;

            try
            {
                // A missing Scale node returns false and leaves the current bounds and flag as
                // they were.
                XmlNode xNode = RallazoXmlTools.FindNode(p_node, XmlNodeId, false);
                if (xNode == null)
                    return false;

                double dVersion = 0d;
                RallazoXmlTools.ReadAttribute(xNode, "Version", out dVersion);

                //read params
                RallazoXmlTools.ReadAttribute(xNode, "Active", out m_active);
                // Each value is read through out straight into its field. The read results are not
                // checked, so the method returns true once the node is found and no exception
                // occurs.
                RallazoXmlTools.ReadAttribute(xNode, "Low", out m_boundLow);
                RallazoXmlTools.ReadAttribute(xNode, "High", out m_boundHigh);
            }
            catch (Exception e)
            {
                // Any field read before the exception keeps its new value.
                RallazoLogger.LogError(String.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "Scale", e.Message), LogLevel.Basic);
                return false;
            }

            return bSuccess;
        }
    }

    #endregion

}
