/*
 * Groups the settings used to find echelle order boundaries automatically: peak detection, the
 * bounds threshold coefficient, the pixel window and offset tolerance for following an order to
 * the next one, the reference order and the horizontal binning of the image. The constructor sets
 * the defaults, and Duplicate and IsEqual cover all six settings. The XML methods read and write
 * one "OrdersDetectionParameters" node, which embeds the nested line detection and reference order
 * nodes. The status of the step is whatever the reference order reports.
 */
using MilaVio.Resources.Localization; 
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using System;
using System.Xml;

using System.Text;

namespace MilaVio.Observation.Process.Params
{
    /// <summary>
    /// Parameters for automatic order detection
    /// </summary>
    public class ProcessStepParams_OrdersDetectionAuto : ProcessStepParams
    {
        #region members
        /// <summary>
        /// Peaks detection for order boundaries
        /// </summary>
        public Algorithms.AutomaticCalibration.Parameters.LinesDetectionParameters LinesDetection { get; set; }
        #endregion

        #region Param accessors
        /// <summary>
        /// [0,1]% 0 - every peaks in signal are taken into account
        /// 1 - only the highest peak
        /// </summary>
        public double BoundsDetectionCoefficient { get; set; }

        /// <summary>
        /// Pixels count to test following possible peak to find next order below or above
        /// </summary>
        public int NextPointHeightSearch { get; set; }

        /// <summary>
        /// Next point offset (in pixels) to be found 
        /// </summary>
        public int NextPointYOffsetTolerance { get; set; }

        /// <summary>
        /// Reference order definition
        /// </summary>
        public OrderIdentifier OrderReference { get; set; }

        /// <summary>
        /// Spectrum image horizontal binning value
        /// </summary>
        public int HorizontalBinning { get; set; }
        #endregion

        #region .Ctor

        /// <summary>
        /// Defaults are a sigma coefficient of 30 for peak detection, a bounds coefficient of 0.1,
        /// a search over 8 pixels, a 5 pixel offset tolerance and a binning of 1.
        /// </summary>
        public ProcessStepParams_OrdersDetectionAuto()
        {
            LinesDetection = new Algorithms.AutomaticCalibration.Parameters.LinesDetectionParameters();
            LinesDetection.ThresholdSigmaCoef = 30;
            BoundsDetectionCoefficient = 0.1;
            NextPointYOffsetTolerance = 5;
            NextPointHeightSearch = 8;
            this.OrderReference = new OrderIdentifier();
            this.HorizontalBinning = 1;
        }

        /// <summary>
        /// Gives the same result as the constructor; it is offered as a named factory.
        /// </summary>
        public static ProcessStepParams_OrdersDetectionAuto Default()
        {
            return new ProcessStepParams_OrdersDetectionAuto();
        }

        #endregion

        #region override
        /// <summary>
        /// Every setting must match. Numeric values are compared exactly, and the nested objects
        /// through their own IsEqual.
        /// </summary>
        public override bool IsEqual(object obj)
        {
            ProcessStepParams_OrdersDetectionAuto step = obj as ProcessStepParams_OrdersDetectionAuto;
            if (step == null) return false;

            if (!LinesDetection.IsEqual(step.LinesDetection)) return false;
            if (BoundsDetectionCoefficient != step.BoundsDetectionCoefficient) return false;
            if (NextPointHeightSearch != step.NextPointHeightSearch) return false;
            if (NextPointYOffsetTolerance != step.NextPointYOffsetTolerance) return false;
            if (!this.OrderReference.IsEqual(step.OrderReference) ) return false;
            if (HorizontalBinning != step.HorizontalBinning) return false;

            return true;
        }

        public override ProcessStepParams CreateInstance()
        {
            return new ProcessStepParams_OrdersDetectionAuto();
        }

        /// <summary>
        /// Starts from the base copy, then copies each setting. The nested line detection and
        /// reference order are taken through their Duplicate methods.
        /// </summary>
        public override ProcessStepParams Duplicate()
        {
            ProcessStepParams_OrdersDetectionAuto step = base.Duplicate() as ProcessStepParams_OrdersDetectionAuto;
            step.LinesDetection = LinesDetection.Duplicate();
            step.BoundsDetectionCoefficient = this.BoundsDetectionCoefficient;
            step.NextPointHeightSearch = this.NextPointHeightSearch;
            step.NextPointYOffsetTolerance = this.NextPointYOffsetTolerance;

            step.OrderReference = this.OrderReference.Duplicate();
            step.HorizontalBinning = HorizontalBinning;
            return step;
        }

        /// <summary>
        /// Only the line detection part is summarized; the other settings don't appear in the text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(7);
            sb.Append(LinesDetection.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// This option needs to be set manualy !
        /// </summary>
        /// <returns></returns>
        public override ERallazoStatus GetStatus()
        {
            // None of the numeric settings affect the status; only the reference order decides it.
            return this.OrderReference.GetStatus();
        }

        #endregion

        #region I/O
        /// <summary>
        /// Matches only the single node name that XmlWrite uses; no older name is accepted for this
        /// node.
        /// </summary>
        public static bool IsNodeName(string nodeName)
        {
            if (nodeName == "OrdersDetectionParameters") return true;
            return false;
        }

        public override bool XmlWrite(System.Xml.XmlNode p_node)
        {
            bool bReturn = true;
            try
            {
                System.Xml.XmlNode node = RallazoXmlTools.FindNode(p_node, "OrdersDetectionParameters", true);
                if (node == null)
                    return false;

                // Version 2.0 marks files that carry HorizontalBinning, which XmlRead checks
                // before reading it.
                RallazoXmlTools.SetAttribute(node, "Version", "2.0", true);

                RallazoXmlTools.SetAttribute(node, "BoundsDetectionCoefficient", this.BoundsDetectionCoefficient, true);
                // NextPointHeightSearch is stored as "Wide" and the offset tolerance as
                // "NextPointOffsetTolerance". These attribute names must stay as they are for
                // existing archives to load.
                RallazoXmlTools.SetAttribute(node, "Wide", this.NextPointHeightSearch, true);
                RallazoXmlTools.SetAttribute(node, "NextPointOffsetTolerance", this.NextPointYOffsetTolerance, true);

                // The nested objects write their own child nodes inside this one.
                LinesDetection.XmlWrite(node);
                OrderReference.XmlWrite(node);
                RallazoXmlTools.SetAttribute(node, "HorizontalBinning", HorizontalBinning, true);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error , "Orders detection", e.Message));
                return false;
            }

            return bReturn;
        }

        /// <summary>
        /// Each missing value makes the result false but does not stop the read. Later values are
        /// still applied, and any missing value keeps the current one.
        /// </summary>
        public override bool XmlRead(System.Xml.XmlNode p_node)
        {
            bool bReturn = true;
            try
            {
                System.Xml.XmlNode node = RallazoXmlTools.FindNode(p_node, "OrdersDetectionParameters", false);
                if (node == null)
                {
                    return false;
                }

                double version = 0; // before version 1.0
                // With no Version attribute the value stays 0, which the code treats as a file
                // older than version 1.0.
                RallazoXmlTools.ReadAttribute(node, "Version", out version);
                double param2;

                if (RallazoXmlTools.ReadAttribute(node, "BoundsDetectionCoefficient", out param2))
                    BoundsDetectionCoefficient = param2;
                else
                    bReturn = false;

                int param;
                if (RallazoXmlTools.ReadAttribute(node, "Wide", out param))
                    NextPointHeightSearch = param;
                else
                    bReturn = false;

                if (RallazoXmlTools.ReadAttribute(node, "NextPointOffsetTolerance", out param))
                    NextPointYOffsetTolerance = param;
                else
                    bReturn = false;

                // The nested reads run even if an earlier attribute failed; a failure only affects
                // the returned flag.
                if (!LinesDetection.XmlRead(node))
                    bReturn = false;

                if (!OrderReference.XmlRead(node))
                    bReturn = false;

                // Binning is read only from version 2.0 files; older files keep the current value,
                // which is 1 on a fresh instance.
                if (version >= 2.0)
                {
                    if (RallazoXmlTools.ReadAttribute(node, "HorizontalBinning", out param))
                        HorizontalBinning = param;
                    else
                        bReturn = false;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and reported as false.
                RallazoLogger.LogError(string.Format(RallazoStrings.ProcessStepParam_XmlRead_Error, "Orders detection", e.Message));
                return false;
            }

            return bReturn;
        }

        #endregion
    }
}
