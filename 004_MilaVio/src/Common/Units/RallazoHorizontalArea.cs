using System;
using System.Linq;
using System.Text;
using System.Xml;
using MiscUtil;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Common.Units
{
	/// <summary>
	/// Container for a horizontal area of an image
	/// </summary>
	public class RallazoHorizontalArea<T>
	{
		public static readonly string s_strXmlHeader = "HorizontalArea";
		#region FIELDS

		/// <summary>
		/// Test value for the top of the area
		/// </summary>
		public T Top { get; set; }
		/// <summary>
		/// Text value for the bottom of the area
		/// </summary>
		public T Bottom { get; set; }

		/// <summary>
		/// Height of the aress (absolute value)
		/// </summary>
		public T Height
		{
			get
			{
				// Height is the absolute distance, so it never goes negative whatever the order of
				// Top and Bottom. Example: Top 10, Bottom 4 gives 6, and Top 4, Bottom 10 also
				// gives 6.
				if (Operator<T>.GreaterThan(this.Top, this.Bottom))
				{
					return Operator<T>.Subtract(this.Top, this.Bottom);
				}
				else
				{
					return Operator<T>.Subtract(this.Bottom, this.Top);
				}
			}
		}

		#endregion FIELDS

		#region CONST & DEST

		/// <summary>
		/// Constructor (set area to 0)
		/// </summary>
		public RallazoHorizontalArea()
		{
			this.Top = Operator<T>.Zero;
			this.Bottom = Operator<T>.Zero;
		}
		/// <summary>
		/// Constructor from the vertical borders of an area
		/// </summary>
		/// <param name="p_src">area whose top and bottom values are copied</param>
		public RallazoHorizontalArea(RallazoAreaInt p_src)
		{
			this.Top = Operator.Convert<int, T>(p_src.Top);
			this.Bottom = Operator.Convert<int, T>(p_src.Bottom);
		}
		/// <summary>
		/// Converion to string
		/// </summary>
		public override string ToString()
		{
			return "Top:" + this.Top.ToString() + " ;Bottom:" + this.Bottom.ToString() + " ;Height:" + this.Height.ToString();
		}
		/// <summary>
		/// Make a copy of the horizontal area
		/// </summary>
		public RallazoHorizontalArea<T> Duplicate()
		{
			RallazoHorizontalArea<T> areaH = new RallazoHorizontalArea<T>();
			areaH.Bottom = this.Bottom;
			areaH.Top = this.Top;
			return areaH;
		}

		#endregion CONST & DEST
		#region METHODS

		/// <summary>
		/// Get center of area in Y axis
		/// </summary>
		public double GetCenter_Y()
		{
			// The half difference is signed, so each branch starts from the lower border. Example:
			// Top 10, Bottom 4 gives 4 + 3 = 7; Top 4, Bottom 10 gives 4 - (-3) = 7.
			double height = Operator.Convert<T, double>(Operator<T>.Subtract(this.Top, this.Bottom)) / 2;
			if (Operator<T>.GreaterThan(this.Top, this.Bottom))
				return Operator.Convert<T, double>(this.Bottom) + height;
			else
				return Operator.Convert<T, double>(this.Top) - height;
		}

		/// <summary>
		/// Get center of area in Y axis with binning
		/// </summary>
		public double GetCenter_Y(T binning, T offset)
		{
			// The area is first moved into the binned, offset frame and then its center is taken,
			// so the result is in that frame's units.
			return this.FromBase1(binning, offset).GetCenter_Y();
		}
		/// <summary>
		/// Reverse beginning / Ending of the area
		/// </summary>
		public RallazoHorizontalArea<T> GetReversedArea(T p_maxHeight)
		{
			// Each border is mirrored against p_maxHeight. Example: with a max of 100, Top 80 and
			// Bottom 20 become Top 20 and Bottom 80, so the order of Top and Bottom is swapped.
			return new RallazoHorizontalArea<T>()
			{ Top = Operator<T>.Subtract(p_maxHeight, this.Top), Bottom = Operator<T>.Subtract(p_maxHeight, this.Bottom) };
		}
		#endregion METHODS
		#region OPERATORS Equals, GetHashCode, ==, !=, /, *, +, -
		public override bool Equals(object obj)
		{
			// If parameter is null, return false.
			if (Object.ReferenceEquals(obj, null))
			{
				return false;
			}

			// If parameter cannot be cast to RallazoHorizontalArea return false.
			if (!(obj is RallazoHorizontalArea<T>))
			{
				return false;
			}

			// Return true if the fields match:
			RallazoHorizontalArea<T> areaH = obj as RallazoHorizontalArea<T>;
			// Equality is value based through the == operator, so two separate instances with the
			// same Top and Bottom are equal.
			return (this == areaH);
		}
		public override int GetHashCode()
		{
			// The hash XORs the hashes of Top and Bottom, so equal areas always get equal hashes. Different areas
			// may collide, for example Top 1, Bottom 2 and Top 3, Bottom 0 both give 3.
			return this.Top.GetHashCode() ^ this.Bottom.GetHashCode();
		}
		public static bool operator ==(RallazoHorizontalArea<T> area1, RallazoHorizontalArea<T> area2)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(area1, area2))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (Object.ReferenceEquals(area1, null) || Object.ReferenceEquals(area2, null))
			{
				return false;
			}

			// Return true if the fields match:
			if (Operator<T>.Equal(area1.Top, area2.Top) && Operator<T>.Equal(area1.Bottom, area2.Bottom))
				return true;
			return false;
		}
		public static bool operator !=(RallazoHorizontalArea<T> area1, RallazoHorizontalArea<T> area2)
		{
			return !(area1 == area2);
		}
		public static RallazoHorizontalArea<T> operator /(RallazoHorizontalArea<T> area1, T divisor)
		{
			// For integer T, each border is truncated separately when divided, so the height may
			// change by one after division.
			return new RallazoHorizontalArea<T>()
			{
				Top = Operator<T>.Divide(area1.Top, divisor)
								  ,
				Bottom = Operator<T>.Divide(area1.Bottom, divisor)
			};
		}
		public static RallazoHorizontalArea<T> operator *(RallazoHorizontalArea<T> area1, T multiplier)
		{
			return new RallazoHorizontalArea<T>()
			{
				Top = Operator<T>.Multiply(area1.Top, multiplier)
								  ,
				Bottom = Operator<T>.Multiply(area1.Bottom, multiplier)
			};
		}
		/// <summary>
		/// Remove operand to every value in area
		/// </summary>
		public static RallazoHorizontalArea<T> operator -(RallazoHorizontalArea<T> area1, T operand)
		{
			return new RallazoHorizontalArea<T>()
			{ Top = Operator<T>.Subtract(area1.Top, operand)
				  , Bottom = Operator<T>.Subtract(area1.Bottom, operand)};
		}
		/// <summary>
		/// Add operand to every value in area
		/// </summary>
		public static RallazoHorizontalArea<T> operator +(RallazoHorizontalArea<T> area1, T operand)
		{
			// The copy keeps this operator from changing area1, the same as the other operators
			// that build a new instance.
			RallazoHorizontalArea<T> area = area1.Duplicate();
			area.Top = Operator<T>.Add(area.Top, operand);
			area.Bottom = Operator<T>.Add(area.Bottom, operand);
			return area;
		}
		#endregion OPERATOS Equals, GetHashCode, ==, !=, /, *, +, -
		#region TRANSFORMATION

		/// <summary>
		/// Compute the area from the "no binning and no extraction area" to "optimize area with extraction and binning" of the camera
		/// </summary>
		public RallazoHorizontalArea<T> FromBase1(T binning, T offset)
		{
			// The offset is subtracted before dividing. Example: Top 110 with offset 10 and
			// binning 2 gives 50. ToBase1 reverses this: 50 × 2 + 10 = 110.
			return (this - offset) / binning;
		}
		/// <summary>
		/// Compute the area from "optimize area with extraction and binning" of the camera to the "no binning and no extraction area"
		/// </summary>
		public RallazoHorizontalArea<T> ToBase1(T binning, T offset)
		{
			// The exact reverse of FromBase1 only holds when the division did not truncate.
			return (this * binning) + offset;
		}

		#endregion TRANSFORMATION
		/// <summary>
		/// Save "guiding zone" configuration to XML
		/// </summary>
		public bool XmlWrite(ref XmlNode p_xmlRootNode, string p_nodeName)
		{
			bool bResult = true;

			try
			{
				XmlNode node = RallazoXmlTools.FindNode(p_xmlRootNode, p_nodeName, true);
				if (node == null)
					return false;

				RallazoXmlTools.SetAttribute(node, "Version", "1.0", true);
				// A comma decimal separator is swapped for a dot so that XmlRead, which parses
				// with the invariant culture, can read the value back under any culture.
				RallazoXmlTools.SetAttribute(node, "Top", this.Top.ToString().Replace(',', '.'), true);
				RallazoXmlTools.SetAttribute(node, "Bottom", this.Bottom.ToString().Replace(',', '.'), true);
			}
			catch (Exception ex)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.RallazoAreaInt_XmlWrite_error, ex.Message), LogLevel.Basic);
				return false;
			}

			return bResult;
		}
		/// <summary>
		/// Load "guiding zone" configuration from XML
		/// </summary>
		public bool XmlRead(XmlNode p_xmlNodeRoot, string p_nodeName)
		{
			bool bResult = true;

			try
			{
				XmlNode node = RallazoXmlTools.FindNode(p_xmlNodeRoot, p_nodeName, false);

				if (node == null)
					return false;

				// If there is no Version attribute, or it cannot be parsed, the version stays at 0
				// and no values are read. The method can still return true when the attribute is
				// simply absent.
				double version = 0;

				//Read version, return false if not readable
				foreach (XmlAttribute child in node.Attributes)
				{
					if (child.Name == "Version")
					{
						if (!Double.TryParse(child.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out version))
							bResult = false;
					}
				}

				//Read AreaInt property values

				if (version >= 1.0)
				{
					foreach (XmlAttribute child in node.Attributes)
					{
						double val;
						// An attribute that fails to parse makes the result false, but it does not
						// stop the other attributes from being read. Values parsed before it stay
						// applied.
						switch (child.Name)
						{
							case "Top":
								if (Double.TryParse(child.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out val))
									this.Top = Operator.Convert<double, T>(val);
								else
									bResult = false;
								break;
							case "Bottom":
								if (Double.TryParse(child.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out val))
									this.Bottom = Operator.Convert<double, T>(val);
								else
									bResult = false;
								break;

							default:
								break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.RallazoAreaInt_XmlRead_error, ex.Message), LogLevel.Basic);
				return false;
			}

			return bResult;
		}
	}
}
