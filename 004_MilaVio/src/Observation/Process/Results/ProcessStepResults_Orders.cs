using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Results
{
    /// <summary>
    /// All the orders detected : a collection
    /// </summary>
    public class ProcessStepResults_Orders
    {
        /// <summary>
        /// Dictonary that contains all detected orders
        /// </summary>
        Dictionary<int, ProcessStepResults_OrderDetection> m_dicOrdersDetected = new Dictionary<int, ProcessStepResults_OrderDetection>();

        /// <summary>
        /// Gets a collection containing keys of orders detected
        /// </summary>
        public Dictionary<int, ProcessStepResults_OrderDetection>.KeyCollection Keys
        {
            get { return m_dicOrdersDetected.Keys; }
        }

        /// <summary>
        /// Gets a collection containing the results detection for orders detected
        /// </summary>
        public Dictionary<int, ProcessStepResults_OrderDetection>.ValueCollection Values
        {
            get { return m_dicOrdersDetected.Values; }
        }

        /// <summary>
        /// Gets the number of orders detected
        /// </summary>
        public int Count
        {
            get { return m_dicOrdersDetected.Count; }
        }

        /// <summary>
        /// Determines whether the current instance contains an entry with the specified index
        /// </summary>
        /// <param name="orderIndex">The index of the order detection entry</param>
        /// <returns>true if an entry was found in the collection, false otherwise</returns>
        public bool ContainsKey(int orderIndex)
        {
            return m_dicOrdersDetected.ContainsKey(orderIndex);
        }

        /// <summary>
        /// Gets the first entry of the orders collection
        /// </summary>
        public KeyValuePair<int, ProcessStepResults_OrderDetection> First
        {
            // Enumerable.First and Last throw InvalidOperationException when no order is stored,
            // so check Count first.
            get { return m_dicOrdersDetected.First(); }
        }

        /// <summary>
        /// Gets the last entry of orders collection
        /// </summary>
        public KeyValuePair<int, ProcessStepResults_OrderDetection> Last
        {
            get { return m_dicOrdersDetected.Last(); }
        }

        /// <summary>
        /// Gets or sets an order or null if order index is not found
        /// </summary>
        /// <param name="key">Key of entry</param>
        /// <returns>The order detection results, or null</returns>
        public ProcessStepResults_OrderDetection this[int key]
        {
            get
            {
                if (!m_dicOrdersDetected.ContainsKey(key))
                    return (null);
                return (m_dicOrdersDetected[key]);
            }
            set
            {
                // Adds a new order or replaces the existing one; it never throws on a duplicate
                // key.
                if (!m_dicOrdersDetected.ContainsKey(key))
                    m_dicOrdersDetected.Add(key, value);
                else
                    m_dicOrdersDetected[key] = value;
            }
        }

        /// <summary>
        /// Gets the wavelength range the order, if detected
        /// </summary>
        /// <param name="order">The index</param>
        /// <param name="area">The area found from detection</param>
        /// <returns>true if detection results for that index is found and an area object valid has been created</returns>
        /// <remarks>The size of the detector area is derived from the difference between the position (positioning) of center of 
        /// an order and the position of the next order. The width is the length along the x axis between minimum and maxmimum x
        /// of this order.</remarks>
        public bool GetOrderArea(int order, out RallazoArea area)
        {
            area = new RallazoArea();
            // Without the requested order the area stays at its default and the method returns
            // false.
            if (!ContainsKey(order)) 
                return false;

            // Get the center of the order passed
            ProcessStepResults_OrderDetection first = this[order];

            // Finding another order in dictionary, used for vertical orientation
            ProcessStepResults_OrderDetection second;
            // The order above is preferred; the one below is used only when order + 1 is absent. A
            // lone order cannot give a height.
            if (ContainsKey(order + 1))
                second = this[order + 1];
            else if (ContainsKey(order - 1))
                second = this[order - 1];
            else
                return false;

            // Building the area
            area.PolynomialCoefficients = first.Polynomial;

            // Position of the area : y is C0 of polynomial, x is horizontal middle
            area.X = (first.MinX + first.MaxX) / 2;
            // MinX and MaxX are ints, so the midpoint truncates. For example (10 + 101) / 2 = 55.
            area.Y = first.VerticalPosition_Y;

            // The size : width as horizontal difference, height is the vertical spacing to other order
            area.Width = (first.MaxX - first.MinX);
            // The height is the distance to the neighbour's trace, truncated. For example Y values
            // 120.0 and 150.7 give 30.
            area.Height = (int)Math.Abs(first.VerticalPosition_Y - second.VerticalPosition_Y);

            return (true);
        }

        /// <summary>
        /// Removes all data
        /// </summary>
        public void Clear()
        {
            m_dicOrdersDetected.Clear();
        }

        /// <summary>
        /// Gets a duplicate of the current instance, no recursion
        /// </summary>
        /// <returns>The duplicate of the current instance</returns>
        public ProcessStepResults_Orders Duplicate()
        {
            ProcessStepResults_Orders pso = new ProcessStepResults_Orders();

            foreach (int key in m_dicOrdersDetected.Keys)
            {
                // Each entry is duplicated, so the copy shares no detection objects with this
                // instance.
                pso.m_dicOrdersDetected.Add(key, m_dicOrdersDetected[key].Duplicate());
            }

            return (pso);
        }

        public bool XmlWrite(XmlNode p_xmlRootNode)
        {
            bool bRes = true;
            try
            {
                //Version of process step results
                XmlNode orderDetectednode = RallazoXmlTools.FindNode(p_xmlRootNode, "OrdersDetection", true);
                if (orderDetectednode == null)
                    return false;

                RallazoXmlTools.SetAttribute(orderDetectednode, "Version", "1.0");
                // Entries are written in dictionary enumeration order; the reader rebuilds keys
                // from each order's Order attribute, not from node position.
                foreach (int index in Keys)
                {
                    ProcessStepResults_OrderDetection po = this[index];
                    // AddNode makes a new sibling for every order, while FindNode would reuse one
                    // node.
                    XmlNode orderNode = RallazoXmlTools.AddNode(orderDetectednode, "DetectedOrder");
                    // A failed order write marks the result false but the remaining orders are
                    // still written.
                    if (!po.XmlWrite(orderNode))
                        bRes = false;
                }
                return (bRes);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "ProcessStepResults_Orders", e.Message), LogLevel.Basic);
                return (false);
            }
        }

        public bool XmlRead(XmlNode p_xmlNodeRoot)
        {
            try
            {
                XmlNode detectedNode = RallazoXmlTools.FindNode(p_xmlNodeRoot, "OrdersDetection");
                if (detectedNode == null)
                    return (false);

                //Possible tests on the version here for future compatibility
                bool bRes = true;
                double currentVersion;
                RallazoXmlTools.ReadAttribute(detectedNode, "Version", out currentVersion);

                // Existing orders are cleared first, so a failed read leaves only the orders read
                // so far.
                m_dicOrdersDetected.Clear();
                foreach(XmlNode p_orderNode in detectedNode.ChildNodes)
                {
                    // Other child nodes are ignored.
                    if (p_orderNode.Name != "DetectedOrder")
                        continue;
                    ProcessStepResults_OrderDetection pro = new ProcessStepResults_OrderDetection();
                    if (!pro.XmlRead(p_orderNode))
                        bRes = false;
                    else
                        m_dicOrdersDetected.Add(pro.Order, pro);
                }
                return (bRes);
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcess_XmlRead_error, e.Message), LogLevel.Basic);
                return (false);
            }
        }
    }
}
