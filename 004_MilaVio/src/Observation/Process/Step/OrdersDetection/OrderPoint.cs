/*
 * Holds one traced point of a spectral order: its image coordinates, a weight for the polynomial
 * fit and the pixel value read there. It also writes itself to and reads itself from XML
 * attributes. The tracking code creates these points with weight 1 and feeds X, Y and W into the
 * fit.
 */
using System;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Step.OrdersDetection
{
	public class OrderPoint
	{
		public double X = 0;
		public double Y = 0;	// vertical position
		public double W = 1;	// weight factor, independent of ADU
		public int ADU;

		/// <summary>
		/// ADU is kept apart from W, so the fit weight does not depend on brightness.
		/// </summary>
		public OrderPoint(double x, double y, double w, int adu)
		{
			X = x; Y = y; W = w;
			ADU = adu;
		}

		/// <summary>
		/// Passes w = 0, so a default point ends with W = 0, not the field initializer's 1, because
		/// the constructor body runs after the initializers.
		/// </summary>
		public OrderPoint()
			: this(0, 0, 0, 0)
		{ }

		/// <summary>
		/// Absolute postion in line image
		/// </summary>
		public PointD Position
		{
			get
			{
				return new PointD(X, Y);
			}
		}

		#region IXmlRead
		/// <summary>
		/// Writes a Version of 1.0 and then X, Y, W and ADU. If an exception occurs, it is logged
		/// and false is returned, and attributes written before the failure remain on the node.
		/// </summary>
		public bool XmlWrite(XmlNode node)
		{
			try
			{
				RallazoXmlTools.SetAttribute(node, "Version", "1.0", true);

				RallazoXmlTools.SetAttribute(node, "X", X, true);
				RallazoXmlTools.SetAttribute(node, "Y", Y, true); 
				RallazoXmlTools.SetAttribute(node, "W", W, true);
				RallazoXmlTools.SetAttribute(node, "ADU", ADU, true);

				return true;
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, "OrderPoint", e.Message), LogLevel.Basic, false);
				return false;
			}
		}
		public bool XmlRead(XmlNode node)
		{
			try
			{
				// A missing attribute clears this flag, but reading goes on, so a partial node
				// still fills every field it has.
				bool status = true;

				double versionNumber;
				// The version is read but does not change how the other attributes are parsed.
				RallazoXmlTools.ReadAttribute(node, "Version", out versionNumber);

				double number;
				// When an attribute is absent, the field keeps its previous value.
				if (!RallazoXmlTools.ReadAttribute(node, "X", out number))
				{ status = false; }
				else { X = number; }

				if (!RallazoXmlTools.ReadAttribute(node, "Y", out number))
				{ status = false; }
				else { Y = number; }

				if (!RallazoXmlTools.ReadAttribute(node, "W", out number))
				{ status = false; }
				else { W = number; }

				int intVal;
				if (!RallazoXmlTools.ReadAttribute(node, "ADU", out intVal))
				{ status = false; }
				else { ADU = intVal; }

				return status;
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcess_XmlRead_error, e.Message), LogLevel.Basic, false);
				return false;
			}
	}
		#endregion
	}
}
