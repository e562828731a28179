/*
 * Describes the reference echelle order used to anchor wavelength calibration. It holds the order
 * number, the central wavelength in angstroms for that order, the process type that selects the
 * table of theoretical wavelengths, and the auto detection settings. OrderCentralLambda_ang
 * derives the central wavelength of any other order from this reference through OrderTools.
 * XmlWrite always writes the "ReferenceOrder" node at version 5.0. XmlRead also accepts the older
 * node name and several older layouts of attributes and nested settings.
 */
using MilaVio.Resources.Localization; 
using MilaVio.Common.Tools;
using MilaVio.Common.Log;
using MilaVio.Observation.Process.Common;
using System.Xml;
using System;
using System.Collections.Generic;
using System.Text;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Definition of a reference order for wavelength calibration
    /// </summary>
    public class ReferenceOrderDefinition
    {
        /// <summary>
        /// Older node name; it is only looked up when reading.
        /// </summary>
        public static readonly string ArchiveNodeName_ReferenceOrderInfos = "ReferenceOrderInfos";
        public static readonly string ArchiveNodeName_ReferenceOrderInfos_v3 = "ReferenceOrder";
        /// <summary>
        /// Chooses which theoretical wavelength table applies. It is private and set only by the
        /// constructor, Copy or XmlRead.
        /// </summary>
        private ERallazoProcessType ProcessType;
        public int Order;
        public double CentralLambda_ang;

        /// <summary>
        /// Specific parameters for order discrimination within auto detection of calibration lines
        /// </summary>
        public StepParams_CalibrationParameters ParamsAutoDetection { get; set; }

        /// <summary>
        /// Copies into this instance and returns it, so calls can be chained. The detection
        /// settings are duplicated rather than shared.
        /// </summary>
        public ReferenceOrderDefinition Copy(ReferenceOrderDefinition source)
        {
            this.Order = source.Order;
            this.CentralLambda_ang = source.CentralLambda_ang;
            this.ParamsAutoDetection = source.ParamsAutoDetection.Duplicate() as StepParams_CalibrationParameters;
            this.ProcessType = source.ProcessType;
            return this;
        }

        /// <summary>
        /// Reset Lambda to default value depending on the Order
        /// </summary>
        public void ResetLambda() { this.CentralLambda_ang = this.TheoricalLambda_ang(); }

        #region .Ctor
        /// <summary>
        /// Order and ProcessType must be set before ResetLambda, because the theoretical lookup
        /// reads both.
        /// </summary>
        public ReferenceOrderDefinition(int order, ERallazoProcessType process_type)
        {
            this.Order = order;
            this.ProcessType = process_type;
            // Range_pct is set to 100 here, while StepParams_CalibrationParameters itself defaults
            // to 99.
            this.ParamsAutoDetection = new StepParams_CalibrationParameters()
            {
                // Normally 100% is not possible thus one t ries to capture a range covering at least all intersections
                Range_pct = 100.0,
            };
            // For an order absent from the table, or a process type that has no table,
            // CentralLambda_ang starts as NaN.
            this.ResetLambda();
        }
        #endregion

        #region helpers (static)
        /// <summary>
        /// get the wavelength value in angstrom at the reference wavelength (orderWave0)
        /// </summary>
        /// <returns></returns>
        public double TheoricalLambda_ang()
        {
            return TheoricalLambda_ang(Order, ProcessType);
        }

        /// <summary>
        /// Tells theorical lambda center for a given order
        /// </summary>
        /// <param name="order"></param>
        /// <param name="process_type"></param>
        /// <returns></returns>
        public static double TheoricalLambda_ang(int order, ERallazoProcessType process_type)
        {
            // Any process type other than eShel or Whoppshel gets an empty table, so every order
            // returns NaN for it. Orders missing from a known table also return NaN.
            Dictionary<int, double> centralOrders;
            switch (process_type)
            {
                case ERallazoProcessType.eShel:
                    centralOrders = OrderTools.TheoricalOrdersCenterLambda_eShel_ang;
                    break;
                case ERallazoProcessType.Whoppshel:
                    centralOrders = OrderTools.TheoricalOrdersCenterLambda_Whoppshel_ang;
                    break;
                default:
                    centralOrders = new Dictionary<int, double>();
                    break;
            }

            if (!centralOrders.ContainsKey(order))
                return double.NaN;
            else
                return centralOrders[order];
        }

        /// <summary>
        /// Get the wavelength value in angstrom at the reference wavelength (orderWave0) for any order an archive can contain
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public double OrderCentralLambda_ang(int order)
        {
            // The reference order and its central wavelength are passed as the anchor, and order
            // is the one whose wavelength is wanted.
            return OrderTools.OrderLambda(CentralLambda_ang, Order, order);
        }
        #endregion

        #region object
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(3);
            sb.Append("Ref_order:" + Order.ToString());
            sb.Append(" Lambda:" + CentralLambda_ang.ToString());
            sb.Append(" AutoDetection: " + ParamsAutoDetection.ToString());
            return sb.ToString();
        }
        #endregion

        #region Serialize
        public bool XmlWrite(System.Xml.XmlNode p_node)
        {
            bool bReturn = true;
            try
            {
                // Writing always uses the current node name, whichever name the archive was read
                // from.
                XmlNode node = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_ReferenceOrderInfos_v3, true);

                RallazoXmlTools.SetAttribute(node, "Version", "5.0", true);
                RallazoXmlTools.SetAttribute(node, "Order", Order, true);
                RallazoXmlTools.SetAttribute(node, "Lambda_ang", this.CentralLambda_ang, true);
                // The process type is stored by its invariant name, which XmlRead parses back with
                // FromInvariantString.
                RallazoXmlTools.SetAttribute(node, "ProcessType", new RallazoProcessType(ProcessType).InvariantName(), true);

                this.ParamsAutoDetection.Write(node);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlWrite_Error, "ReferenceOrderDefinition" , e.Message ));
                return false;
            }

            return bReturn;
        }

        /// <summary>
        /// Returns false when neither node name exists. Otherwise, missing values only turn the
        /// result false while the rest is still read.
        /// </summary>
        public bool XmlRead(System.Xml.XmlNode p_node)
        {
            bool bReturn = true;
            try
            {
                XmlNode node = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_ReferenceOrderInfos_v3, false);
                if (node == null)
                {
                    // Compatibility
                    node = RallazoXmlTools.FindNode(p_node, ArchiveNodeName_ReferenceOrderInfos, false);
                    if (node == null) return false;
                }

                double version = 0;
                RallazoXmlTools.ReadAttribute(node, "Version", out version);
                // Version 2 and below, including files with no Version attribute (read as 0), used
                // the attribute names "ReferenceOrder" and "ReferenceOrderCenterLambda_ang" and
                // carried no process type, so ProcessType keeps its current value.
                if (version <= 2)
                {
                    if (!RallazoXmlTools.ReadAttribute(node, "ReferenceOrder", out Order))
                        bReturn = false;
                    if (!RallazoXmlTools.ReadAttribute(node, "ReferenceOrderCenterLambda_ang", out CentralLambda_ang))
                        bReturn = false;
                }
                else
                {
                    if (!RallazoXmlTools.ReadAttribute(node, "Order", out Order))
                        bReturn = false;
                    if (!RallazoXmlTools.ReadAttribute(node, "Lambda_ang", out CentralLambda_ang))
                        bReturn = false;
                    string s;
                    // A missing ProcessType attribute leaves the current process type.
                    if (RallazoXmlTools.ReadAttribute(node, "ProcessType", out s))
                        ProcessType = RallazoProcessType.FromInvariantString(s);
                }

                // Version 1 files and files with no version skip reading detection settings, so
                // ParamsAutoDetection is left as it is.
                if (version > 1.0)
                {
                    if (version < 5)
                    {
                        // Above version 1 and below version 5, the settings were kept inside an
                        // echelle calibration node. A temporary
                        // ProcessStepParams_CalibX_Echelle_Auto reads that node, and its
                        // AutoDetection object is adopted. On failure, the current settings stay.
                        ProcessStepParams_CalibX_Echelle_Auto step = new ProcessStepParams_CalibX_Echelle_Auto();
                        if (!step.XmlRead(node))
                            bReturn = false;
                        else
                            ParamsAutoDetection = step.AutoDetection;
                    }
                    else
                    {
                        // From version 5, the settings sit directly under this node.
                        if (!this.ParamsAutoDetection.Read(node))
                            bReturn = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and turned into a false result.
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "ReferenceOrderDefinition", e.Message));
                return false;
            }

            return bReturn;
        }
        #endregion

    }
}
