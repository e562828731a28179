using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Observation.Process.Step.OrdersDetection;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Results
{
    /// <summary>
    /// Detection results for one order found in orders detection 
    /// </summary>
    public class ProcessStepResults_OrderDetection
    {
        /// <summary>
        /// Gets or sets the points detected along the order trace
        /// </summary>
        public List<OrderPoint> OrderPoints { get; set; }

        /// <summary>
        /// Gets or sets the horizontal : left
        /// </summary>
        public int MinX { get; set; }

        /// <summary>
        /// Gets or sets the horizontal : right
        /// </summary>
        public int MaxX { get; set; }

        /// <summary>
        /// Gets or sets the root mean square errror of the polynomial fit (least squares)
        /// </summary>
        public double RMS { get; set; }
        /// <summary>
        /// Gets or sets the detected order index.
        /// </summary>
        /// <remarks>Detected orders are found iteratively so the index may not
        /// be the same as the physical order index.</remarks>
        public int DetectedIndex { get; set; } = -1;

        /// <summary>
        /// Gets or sets the physical index of the spetral order
        /// </summary>
        /// <remarks>The physical order index is the index according the relative
        /// distance from the middle of spectrum.</remarks>
        public int Order { get; set; } = -1;

        /// <summary>
        /// NaN marks the position as not set until a detection or a read fills it in.
        /// </summary>
        public ProcessStepResults_OrderDetection() : this(double.NaN, double.NaN)
        {
        }

        public ProcessStepResults_OrderDetection(double x, double y) : this(new PointD(x, y))
        {
        }

        /// <summary>
        /// Gets or sets the position : x and y
        /// </summary>
        public PointD VerticalPosition { get; set; }

        /// <summary>
        /// Gets or sets the x position value : the column
        /// </summary>
        public double VerticalPosition_X
        {
            get { return VerticalPosition.X; }
            set { VerticalPosition.X = value; }
        }

        /// <summary>
        /// Gets or sets the y position value : the row
        /// </summary>
        public double VerticalPosition_Y
        {
            get { return VerticalPosition.Y; }
            set { VerticalPosition.Y = value; }
        }

        /// <summary>
        /// Gets or sets the polynomial approximation of the order trace
        /// </summary>
        public double[] Polynomial { get; set; }

        /// <summary>
        /// Creates an instance at the position passed
        /// </summary>
        public ProcessStepResults_OrderDetection(PointD point)
        {
            VerticalPosition = point;
            // Empty collections rather than null, so ToString, Duplicate and XmlWrite work on a
            // fresh instance.
            Polynomial = new double[0];
            MinX = MaxX = 0;
            RMS = double.NaN;
            OrderPoints = new List<OrderPoint>();
        }

        /// <summary>
        /// Gets a duplicate of the current instance, no recursion
        /// </summary>
        /// <returns>The duplicate of the current instance</returns>
        public ProcessStepResults_OrderDetection Duplicate()
        {
            ProcessStepResults_OrderDetection pd = new ProcessStepResults_OrderDetection();

                // The position and polynomial are copied so the duplicate does not share them with
                // the source.
                pd.VerticalPosition = VerticalPosition.Duplicate();
                pd.Polynomial = Polynomial.Clone() as double[];
                pd.RMS = RMS;
                pd.MinX = MinX;
                pd.MaxX = MaxX;
                foreach(OrderPoint p in OrderPoints)
                {
                    // Points are rebuilt from their fields so the two lists hold separate
                    // OrderPoint objects.
                    pd.OrderPoints.Add(new OrderPoint(p.X, p.Y, p.W, p.ADU));
                }
                pd.Order = Order;
                pd.DetectedIndex = DetectedIndex;

            return (pd);
        }

        /// <summary>
        /// A standard ToString() override
        /// </summary>
        /// <returns>A description of the instance members content</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(Polynomial.Length);
            for (int i = 0; i < Polynomial.Length; i++)
            {
                // Leaves out the trailing space after the last coefficient.
                string format = (i == Polynomial.Length - 1) ? "A{0}:{1}" : "A{0}:{1} ";
                sb.Append(string.Format(format, i, Polynomial[i]));
            }
            return String.Format("Order:{0} Point:{1} MinX:{2} MaxX:{3} Polynomial:{4}", Order, VerticalPosition, MinX, MaxX, sb.ToString());
        }

        /// <summary>
        /// Writes the current instance to the XmlNode passed
        /// </summary>
        /// <param name="node">The XmlNode in which to save</param>
        /// <returns>true if success, false otherwise</returns>
        public bool XmlWrite(XmlNode node)
        {
            bool bRes = true;
            try
            {
                RallazoXmlTools.SetAttribute(node, "Version", "1.0");
                RallazoXmlTools.SetAttribute(node, "Order", Order);
                RallazoXmlTools.SetAttribute(node, "DetectedIndex", DetectedIndex);

                // AddNode is used so each call adds its own OrderPosition child.
                VerticalPosition.XmlWrite(RallazoXmlTools.AddNode(node, "OrderPosition"));

                XmlNode polySolutionNode = RallazoXmlTools.AddNode(node, "Polynomial");
                RallazoXmlTools.SetAttribute(polySolutionNode, "RMS", RMS);
                for (int i = 0; i < Polynomial.Length; i++)
                {
                    RallazoXmlTools.SetAttribute(polySolutionNode, "A"+i, Polynomial[i]);
                }

                XmlNode bounds = RallazoXmlTools.AddNode(node, "Bounds");
                RallazoXmlTools.SetAttribute(bounds, "Min", MinX);
                RallazoXmlTools.SetAttribute(bounds, "Max", MaxX);

                return (bRes);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessStepResults_OrderDetection", e.Message), LogLevel.Basic);
                return false;
            }
        }

        /// <summary>
        /// Reads the current instance node from the XmlNode passed
        /// </summary>
        /// <param name="node">The XmlNode in which to read</param>
        /// <returns>true if success, false otherwise</returns>
        public bool XmlRead(XmlNode node)
        {
            try
            {
                bool bRes = true;

                double readVersion;
                RallazoXmlTools.ReadAttribute(node, "Version", out readVersion);

                int val;
                // Order is read first and PhysicalOrder is the fallback for older files; if
                // neither exists Order keeps its previous value and the read is marked failed.
                if (RallazoXmlTools.ReadAttribute(node, "Order", out val))
                    Order = val;
                else if (RallazoXmlTools.ReadAttribute(node, "PhysicalOrder", out val))
                {
                    //Temporary until older version of .pro files are not used anymore
                    Order = val;
                }
                else
                    bRes = false;

                // DetectedIndex is optional; when absent the previous value, -1 on a new instance,
                // stays.
                if (RallazoXmlTools.ReadAttribute(node, "DetectedIndex", out val))
                    DetectedIndex = val;

                XmlNode posNode = RallazoXmlTools.FindNode(node, "OrderPosition");
                if (posNode == null)
                {
                    // Previous version
                    posNode = RallazoXmlTools.FindNode(node, "VerticalPosition");
                }
                if (posNode == null)
                    bRes = false;
                else if (!VerticalPosition.XmlRead(posNode))
                    bRes = false;

                XmlNode polySolutionNode = RallazoXmlTools.FindNode(node, "Polynomial");
                double value;
                if (!RallazoXmlTools.ReadAttribute(polySolutionNode, "RMS", out value))
                    bRes = false;
                else
                    RMS = value;

                this.Polynomial = new double[polySolutionNode.Attributes.Count - (polySolutionNode.Attributes["RMS"] != null ? 1 : 0)];
                int i = 0;
                // Coefficients are taken in attribute document order, which relies on the writer
                // emitting A0, A1, ... in sequence.
                foreach (XmlNode attributeNode in polySolutionNode.Attributes)
                {
                    // Coefficients only, not RMS
                    if (attributeNode.Name.StartsWith("A"))
                        Polynomial[i++] = RallazoConvert.StringToDouble(attributeNode.Value);
                }

                XmlNode boundsNode = RallazoXmlTools.FindNode(node, "Bounds");
                if (!RallazoXmlTools.ReadAttribute(boundsNode, "Min", out val))
                    bRes = false;
                else
                    MinX = val;
                if (!RallazoXmlTools.ReadAttribute(boundsNode, "Max", out val))
                    bRes = false;
                else
                    MaxX = val;

                // Points are only read and never written here; when the node is absent the list is
                // left as it was.
                XmlNode pointsNode = RallazoXmlTools.FindNode(node, "Points");
                if (pointsNode != null)
                {
                    foreach (XmlNode subNode in pointsNode.ChildNodes)
                    {
                        OrderPoint p = new OrderPoint();
                        // A point that fails to read is left out and marks the result false; later
                        // points are still read.
                        if (!p.XmlRead(subNode))
                            bRes = false;
                        else
                            OrderPoints.Add(p);
                    }
                }

                return (bRes);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcess_XmlRead_error, e.Message), LogLevel.Basic);
                return false;
            }
        }
    }
}
