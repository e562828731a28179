using System;
using System.Linq;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;

namespace MilaVio.Common.Units
{
	/// <summary>
	/// Container for an area of an image
	/// </summary>
	public class RallazoAreaInt
	{
		public static readonly string s_strXmlHeader = "AreaInt";
		#region FIELDS

		/// <summary>
		/// Left border of the area
		/// </summary>
		public int Left { get; set; }
		/// <summary>
		/// Right border of the area
		/// </summary>
		public int Right { get; set; }
		/// <summary>
		/// Top border of the area (higher than the bottom)
		/// </summary>
		public int Top { get; set; }
		/// <summary>
		/// Bottom border of the area (Lower than the top)
		/// </summary>
		public int Bottom { get; set; }

		/// <summary>
		/// Width of the area, depends on Left and Right borders
		/// </summary>
		public int Width
		{
			get
			{
				// Width and Height use absolute values, so an area with reversed borders still
				// reports a positive size.
				return Math.Abs(this.Right - this.Left);
			}
		}

		/// <summary>
		/// Height of the area, depends on Top and Bottom borderss
		/// </summary>
		public int Height
		{
			get
			{
				return Math.Abs(this.Top - this.Bottom);
			}
		}

		#endregion FIELDS

		#region CONST & DEST

		public RallazoAreaInt()
		{
			this.Left = 0;
			this.Right = 0;
			this.Top = 0;
			this.Bottom = 0;
		}

		/// <summary>
		/// The borders are inclusive pixel indices. Example: a width of 640 gives Left 0 and Right
		/// 639.
		/// </summary>
		public void Init(Int32 Width, Int32 Height)
		{
			this.Left = this.Bottom = 0;
			this.Right = Width - 1;
			this.Top = Height - 1;
		}
		public void Init(Int32 x, Int32 y, Int32 width, Int32 height)
		{
			// Casting to int truncates toward zero. Example: x 10 with width 5 gives Left 7 and
			// Right 12, so the span is 5, not 4.
			this.Left = (int)(x - (width / 2.0));
			this.Right = (int)(x + (width / 2.0));
			this.Top = (int)(y + (height / 2.0));
			this.Bottom = (int)(y - (height / 2.0));
		}

		/// <summary>
		/// Convert AreaInt to string
		/// </summary>
		public override string ToString()
		{
			return String.Format("Left:{0} Right:{1} Top:{2} Bottom:{3}", this.Left, this.Right, this.Top, this.Bottom);
		}

		/// <summary>
		/// Duplicate this AreaInt
		/// </summary>
		public RallazoAreaInt Duplicate()
		{
			RallazoAreaInt areaInt = new RallazoAreaInt();
			areaInt.Bottom = this.Bottom;
			areaInt.Top = this.Top;
			areaInt.Left = this.Left;
			areaInt.Right = this.Right;
			return areaInt;
		}

		#endregion CONST & DEST

		#region METHODS

		/// <summary>
		/// Update the AreaInt with new values
		/// </summary>
		public void Update(Int32 left, Int32 right, Int32 top, Int32 bottom)
		{
			this.UpdateLeft(left);
			this.UpdateRight(right);
			this.UpdateTop(top);
			this.UpdateBottom(bottom);
		}

		/// <summary>
		/// Update Left border
		/// </summary>
		public void UpdateLeft(Int32 p_left)
		{
			// Left and Bottom only ever grow and Right and Top only ever shrink, so repeated calls
			// clip the area inward. Calling Update with values outside it leaves those borders unchanged.
			if (this.Left < p_left)
				this.Left = p_left;
		}
		/// <summary>
		/// Update Right border
		/// </summary>
		public void UpdateRight(Int32 p_right)
		{
			if (this.Right > p_right)
				this.Right = p_right;
		}
		/// <summary>
		/// Update Top border
		/// </summary>
		public void UpdateTop(Int32 p_top)
		{
			if (this.Top > p_top)
				this.Top = p_top;
		}
		/// <summary>
		/// Update Bottom border
		/// </summary>
		public void UpdateBottom(Int32 p_bottom)
		{
			if (this.Bottom < p_bottom)
				this.Bottom = p_bottom;
		}

		/// <summary>
		/// UI in FITS => top is bottom, bottom is top
		/// </summary>
		public void Normalize()
		{
			// After this call, Top >= Bottom always holds, which GetBoundingRect and the XML
			// readers expect.
			if (this.Bottom > this.Top)
			{
				int tmp = this.Top;
				this.Top = this.Bottom;
				this.Bottom = tmp;
			}
		}

		/// <summary>
		/// Get the center of the area on Y axis
		/// </summary>
		public Double GetCenter_Y()
		{
			return (this.Top + this.Bottom) / 2.0;
		}

		/// <summary>
		/// Get the center of the area on X axis
		/// </summary>
		public Double GetCenter_X()
		{
			return (this.Left + this.Right) / 2.0;
		}

		/// <summary>
		/// Compare 2 areas
		/// </summary>
		public bool DifferFrom(RallazoAreaInt p_area)
		{
			if (this.Left != p_area.Left)
				return true;
			if (this.Right != p_area.Right)
				return true;
			if (this.Top != p_area.Top)
				return true;
			if (this.Bottom != p_area.Bottom)
				return true;

			return false;
		}

		/// <summary>
		/// The result is the union of both areas, assuming Top &gt;= Bottom in both, for example
		/// after Normalize. Neither input is changed.
		/// </summary>
		public RallazoAreaInt GetBoundingRect(RallazoAreaInt rect)
		{
			RallazoAreaInt areaInt = this.Duplicate();

			if (areaInt.Left > rect.Left)
				areaInt.Left = rect.Left;

			if (areaInt.Right < rect.Right)
				areaInt.Right = rect.Right;

			if (areaInt.Top < rect.Top)
				areaInt.Top = rect.Top;

			if (areaInt.Bottom > rect.Bottom)
				areaInt.Bottom = rect.Bottom;

			return areaInt;
		}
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
				RallazoXmlTools.SetAttribute(node, "Left", this.Left.ToString(), true);
				RallazoXmlTools.SetAttribute(node, "Right", this.Right.ToString(), true);
				RallazoXmlTools.SetAttribute(node, "Top", this.Top.ToString(), true);
				RallazoXmlTools.SetAttribute(node, "Bottom", this.Bottom.ToString(), true);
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

				double version = 0;

				// Read version, return false if not readable
				foreach (XmlAttribute child in node.Attributes)
				{
					if (child.Name == "Version")
					{
						// RallazoConvert is used to parse the version while the borders use
						// int.TryParse, so the borders depend on the current culture's integer
						// format.
						if (!RallazoConvert.TryParse(child.Value, out version))
							bResult = false;
					}
				}

				// Read AreaInt property values

				if (version >= 1.0)
				{
					// Only attributes that are present are assigned, so any border missing from
					// the node keeps its current value.
					foreach (XmlAttribute child in node.Attributes)
					{
						int val;
						switch (child.Name)
						{
							case "Left":
								if (int.TryParse(child.Value, out val))
									this.Left = val;
								else
									bResult = false;
								break;
							case "Right":
								if (int.TryParse(child.Value, out val))
									this.Right = val;
								else
									bResult = false;
								break;
							case "Top":
								if (int.TryParse(child.Value, out val))
									this.Top = val;
								else
									bResult = false;
								break;
							case "Bottom":
								if (int.TryParse(child.Value, out val))
									this.Bottom = val;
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
		#endregion METHODS

		#region OPERATORS Equals, GetHashCode, ==, !=

		/// <summary>
		/// Right is set to width and not width - 1, which differs from the Init(width, height)
		/// convention.
		/// </summary>
		public static RallazoAreaInt CreateFromHorizontalArea(RallazoHorizontalArea<Int32> areaH, int width)
		{
			return new RallazoAreaInt()
			{
				Left = 0,
				Right = width,
				Bottom = areaH.Bottom,
				Top = areaH.Top
			};
		}
		public static RallazoAreaInt CreateFromHorizontalArea(RallazoHorizontalArea<Double> areaH, int width)
		{
			return new RallazoAreaInt()
			{
				Left = 0,
				Right = width,
				Bottom = (int)Math.Round(areaH.Bottom),
				Top = (int)Math.Round(areaH.Top)
			};
		}

		#endregion OPERATORS Equals, GetHashCode, ==, !=
	}
}
