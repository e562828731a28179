/*
 * Stores the range of echelle order indices to process, together with the automatic order
 * detection settings, and serializes both into an "Orders" XML node. The Detection settings are
 * written as a child of that node and are only read back from files of version 2 or higher. Status
 * is incomplete while both bounds are zero. Otherwise it defers to the detection settings, which
 * in turn defer to their reference order.
 */
using MilaVio.Resources.Localization; 
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using System;

using System.Xml;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Orders parameters storage
    /// </summary>
    public class ProcessStepParams_Orders : ProcessStepParams
    {
        #region struct
        public static readonly string XmlNodeId = "Orders";
        #endregion

        #region members
        /// <summary>
        /// Backing fields for Min and Max; they start at 0, but the constructor then sets 30 and
        /// 54.
        /// </summary>
        int m_orderMin = 0;
        int m_orderMax = 0;
        #endregion
        #region Properties

        /// <summary>
        /// Lowest index of the order (the reddest)
        /// </summary>
        public int Min
        {
            get { return m_orderMin; }
            // The assignment happens only when the new value differs from the stored one.
            set
            {
                if (m_orderMin != value)
                {
                    m_orderMin = value;
                    UpdateOrderId();
                }
            }
        }

        /// <summary>
        /// Highest index of the order (the bluest)
        /// </summary>
        public int Max
        {
            get { return m_orderMax; }
            set
            {
                if (m_orderMax != value)
                {
                    m_orderMax = value;
                    UpdateOrderId();
                }
            }
        }

        public ProcessStepParams_OrdersDetectionAuto Detection { get; set; }
        #endregion

        #region .Ctors
        public ProcessStepParams_Orders()
        {
            // Default range is orders 30 to 54, applied through the setters.
            this.Min = 30;
            this.Max = 54;
            this.Detection = new ProcessStepParams_OrdersDetectionAuto();
        }
        #endregion

        #region override Object

        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_Orders();
        }

        /// <summary>
        /// Builds from CreateInstance rather than base.Duplicate, so only Min, Max and Detection
        /// are carried into the copy; Detection is duplicated rather than shared.
        /// </summary>
        public override ProcessStepParams Duplicate()
        {
            ProcessStepParams_Orders step = CreateInstance() as ProcessStepParams_Orders;
            step.Min = this.Min;
            step.Max = this.Max;
            step.Detection = this.Detection.Duplicate() as ProcessStepParams_OrdersDetectionAuto;
            return step;
        }

        public override string ToString()
        {
            return string.Format("Range {0} - {1}", Min, Max);
        }
        #endregion

        #region helpers
        private void UpdateOrderId()
        {
            int min = Math.Min(Min, Max);
            int max = Math.Max(Min, Max);
        }
        #endregion

        /// <summary>
        /// Zero for both bounds is treated as never set. Any other pair passes this check,
        /// including an inverted one such as Min 54 and Max 30, and the result then comes from
        /// Detection.
        /// </summary>
        public override ERallazoStatus GetStatus()
        {
            if (Min == Max && Max == 0) return ERallazoStatus.Incomplete;
            else
                return this.Detection.GetStatus();
        }

        /// <summary>
        /// Equality for this step is the same test as Equals below.
        /// </summary>
        public override bool IsEqual(object obj)
        {
            return Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Compares the bounds first, then base equality, then the detection settings; the first
        /// mismatch returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ProcessStepParams_Orders)) return false;
            ProcessStepParams_Orders o = (ProcessStepParams_Orders)obj;
            if (o.Min != Min) return false;
            if (o.Max != Max) return false;
            if (!base.Equals(obj)) return false;
            if (!this.Detection.Equals(o.Detection)) return false;
            return true;
        }

        public static bool IsNodeName(string nodeName)
        {
            if (nodeName == XmlNodeId) return true;
            return false;
        }

        public override bool XmlWrite(System.Xml.XmlNode p_node)
        {
            bool bReturn = true;
            try
            {
                // The node is found or created under the parent, and Detection then writes its own
                // child node beneath it.
                System.Xml.XmlNode node = RallazoXmlTools.FindNode(p_node, XmlNodeId, true);
                if (node == null) return false;
                RallazoXmlTools.SetAttribute(node, "Version", "2.0", true);
                RallazoXmlTools.SetAttribute(node, "OrderMin", this.Min, true);
                RallazoXmlTools.SetAttribute(node, "OrderMax", this.Max, true);
                this.Detection.XmlWrite(node);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, XmlNodeId, e.Message));
                return false;
            }

            return bReturn;
        }

        public override bool XmlRead(System.Xml.XmlNode p_node)
        {
            bool bReturn = true;
            try
            {
                // A missing node is logged only as a warning, not an error, and leaves all values
                // unchanged.
                XmlNode node = RallazoXmlTools.FindNode(p_node, XmlNodeId, false);
                if (node == null)
                {
                    RallazoLogger.LogWarning(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, XmlNodeId, RallazoStrings.Global_NotFound));
                    return false;
                }

                int val;
                double version = 0;
                RallazoXmlTools.ReadAttribute(node, "Version", out version);
                // A file with no Version attribute reads it as 0 and keeps the current bounds.
                // Each missing bound makes the result false without stopping the read.
                if (version >= 1.0)
                {
                    if (RallazoXmlTools.ReadAttribute(node, "OrderMin", out val))
                        this.Min = val;
                    else bReturn = false;
                    if (RallazoXmlTools.ReadAttribute(node, "OrderMax", out val))
                        this.Max = val;
                    else bReturn = false;
                }

                // Detection is read only from files of version 2 or higher; older files keep
                // whatever Detection already holds.
                if (version >= 2.0 && !this.Detection.XmlRead(node))
                    bReturn = false;
            }
            catch (Exception e)
            {
                // Exceptions are logged and turned into a false result.
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, XmlNodeId, e.Message));
                return false;
            }
            return bReturn;
        }
    }
}
