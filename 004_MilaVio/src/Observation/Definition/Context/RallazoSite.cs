/*
 * Describes one observation site, with name, description, latitude and longitude coordinates,
 * altitude and UAI code, and converts it to and from XML as a "Site" element whose fields are
 * attributes. GetSites builds one site from each "*.site.rallazo" file in the user context folder
 * through LoadXml, which parses the file and hands the document to ReadXml. WriteXml appends the
 * element under a parent node chosen by the caller, so a collection can keep many sites in one
 * document. Duplicate, IsEqual and Equals copy and compare all six fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;

using MilaVio.Resources.Localization;
using MilaVio.Common;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;


namespace MilaVio.Observation.Definition.Context
{
    public class RallazoSite
    {

		/// <summary>
		/// Same folder as the configured user context folder; GetSites searches it, while Delete
		/// works in the common application data folder instead.
		/// </summary>
		public static DirectoryInfo Folder
		{
			get
			{
				return RallazoConfig.INSTANCE.UserContextFolder;
			}
		}

        #region attributes

        /// <summary>
        /// Site files are matched by this suffix, so a site named "Home" is stored as
        /// "Home.site.rallazo".
        /// </summary>
        public  static readonly string s_FileExt = ".site.rallazo";
        /// <summary>
        /// Element name written by WriteXml and looked up by ReadXml.
        /// </summary>
        public static readonly string s_strNodeName = "Site";
        
        public string Name { get; set; }
		public string Description { get; set; }
		public RallazoGeoCoordinate Latitude { get; set; }
		public RallazoGeoCoordinate Longitude { get; set; }
		public int Altitude { get; set; }
		public string UAICode { get; set; }
        #endregion

        #region construction

        /// <summary>
        /// Every field starts empty or zero so that FullDescription and ReadXml can rely on
        /// non-null strings and coordinate objects; attributes missing from the XML keep these
        /// defaults.
        /// </summary>
        public RallazoSite()
		{
		    Name = "";
		    Description = "";
		    Latitude = new RallazoGeoCoordinate();
		    Longitude = new RallazoGeoCoordinate();
		    Altitude = 0;
		    UAICode = "";
		}
		#endregion

		#region properties

		/// <summary>
		/// Builds a one-line summary: the localized name label and Name, then description,
		/// latitude, longitude, altitude and UAI code, each only when non-empty or non-zero. For
		/// Name "Home", Latitude 45.5, Longitude 0 and Altitude 200, the label is followed by "
		/// Home, latitude: 45.5, Altitude: 200"; a coordinate of exactly 0 degrees is left out as
		/// if it were missing.
		/// </summary>
		public string FullDescription
		{
			get
			{

				StringBuilder stb = new StringBuilder(6);
				stb.Append(RallazoStrings.Site_Name + " " + Name);
				if (Description.Length > 0) stb.Append(", " + Description);

				if (Latitude.Degrees != 0)
				{

					stb.Append(", latitude: " + Latitude.Degrees.ToString());
				}
				if (Longitude.Degrees != 0)
				{
					stb.Append(", longitude: " + Longitude.Degrees.ToString());
				}
				if (Altitude != 0)
				{
					stb.Append(", Altitude: " + Altitude.ToString());
				}
				if (UAICode.Length > 0)
				{
					stb.Append(", UAICode: " + UAICode);
				}

				if (UAICode.Length > 0) stb.Append(", " + string.Format(RallazoStrings.Site_UAICode, UAICode));

				return stb.ToString();
			}
		}
		#endregion

		#region methods

		/// <summary>List all existing sites in user folder </summary>
		public static RallazoSite[] GetSites()
		{
			// Files that fail to load are logged by LoadXml and left out, so the array can be
			// shorter than the file count and is empty when no file matches.
			FileInfo[] afi = Folder.GetFiles("*" + s_FileExt);
			List<RallazoSite> asite = new List<RallazoSite>(afi.Length);
			foreach (FileInfo fi in afi)
			{
				RallazoSite control = new RallazoSite();
				if (control.LoadXml(fi))
				{
					asite.Add(control);
				}
			}
			return asite.ToArray();
		}

		/// <summary>Delete this site from the file system</summary>
		/// <remarks>The site is supposed to be either the selected site or an instance from the dropdown site list</remarks>
		public bool Delete()
		{
			// Looks for files named after Name plus the site suffix; returns false if deleting any
			// of them throws, and true when all were deleted or none matched.
			DirectoryInfo di = new DirectoryInfo(RallazoConfig.CommonApplicationDataFolder);
			FileInfo[] afi = di.GetFiles(Name + RallazoSite.s_FileExt);
			try
			{
				foreach (FileInfo fi in afi)
				{
					fi.Delete();
				}
				return true;
			}
			catch { }
			return false;
		}

		public override string ToString()
		{
			return this.Name;
		}

		public RallazoSite Duplicate()
		{
			return new RallazoSite()
			{
				Name = Name,
				Description = Description,
				Latitude = Latitude.Duplicate(),
				Longitude = Longitude.Duplicate(),
				Altitude = Altitude,
				UAICode = UAICode
			};
		}

        /// <summary>
        /// Compares latitude and longitude by their Degrees values only, whereas Equals uses the
        /// coordinates' own IsEqual; obj must not be null.
        /// </summary>
        public bool IsEqual(RallazoSite obj)
        {
            if (Name != obj.Name ||
                Description != obj.Description ||
                Latitude.Degrees != obj.Latitude.Degrees ||
                Longitude.Degrees != obj.Longitude.Degrees ||
                Altitude != obj.Altitude ||
                UAICode != obj.UAICode)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

		/// <summary>
		/// Returns false for null and for any object that is not a RallazoSite, then compares field
		/// by field.
		/// </summary>
		public override bool Equals(object obj)
		{
			RallazoSite site = obj as RallazoSite;

			if (site == null)
				return false;

			if (site.Name != Name ||
				site.Description != Description) return false;

			if (!site.Latitude.IsEqual(Latitude)) return false;
			if (!site.Longitude.IsEqual(Longitude)) return false;

			if (site.Altitude != Altitude ||
				 site.UAICode != UAICode) return false;

			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// node (XML)
		/// </summary>
		public bool WriteXml(XmlNode node_root)
		{
			try
			{
				// Each call adds a new Site child under node_root, so writing the same site twice
				// yields two elements; coordinates are stored as plain degree values for ReadXml
				// to parse back.
				XmlNode node_observer = RallazoXmlTools.AddNode(node_root, s_strNodeName);
				if (node_observer == null)
				{
					return false;
				}
				RallazoXmlTools.SetAttribute(node_observer, "Name", Name, true);
				RallazoXmlTools.SetAttribute(node_observer, "Description", Description, true);
				RallazoXmlTools.SetAttribute(node_observer, "Latitude", Latitude.Degrees.ToString(), true);
				RallazoXmlTools.SetAttribute(node_observer, "Longitude", Longitude.Degrees.ToString(), true);
				RallazoXmlTools.SetAttribute(node_observer, "Altitude", Altitude.ToString(), true);
				RallazoXmlTools.SetAttribute(node_observer, "UAICode", UAICode, true);
			}
			catch (Exception ex)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.RallazoSite_WriteXml_error,  ex.Message), LogLevel.Basic, false);
				return false;
			}
			return true;
		}



		/// <summary>
		/// load node from disk (XML)
		/// </summary>
		public bool LoadXml(FileInfo p_inFileName)
		{
			try
			{
				bool ret_b = true;
				XmlDocument doc = new XmlDocument();
				// Clearing the resolver keeps the XML loader from fetching external DTDs or
				// entities while it reads the file.
				doc.XmlResolver = null;
				doc.Load(p_inFileName.FullName);
				if (!ReadXml(doc)) ret_b = false;
				return ret_b;
			}
			catch (Exception ex)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.RallazoSite_LoadXml_error,  ex.Message), LogLevel.Basic, false);
				return false;
			}
		}


		/// <summary>
		/// node (XML)
		/// </summary>
		public bool ReadXml(XmlNode p_xmlNodeRoot)
		{
			try
			{
				XmlNode node = RallazoXmlTools.FindNode(p_xmlNodeRoot, s_strNodeName, false);

				// When no Site node is found, the failure is logged and false is returned with
				// this object unchanged.
				if (node == null)
				{
					RallazoLogger.LogError(string.Format(RallazoStrings.RallazoSite_ReadXml_NodeNotFound, s_strNodeName), LogLevel.Basic, false);
					return false;
				}

				// Attributes are applied in document order and unknown names are ignored; the
				// first invalid latitude, longitude or altitude stops the loop with false, keeping
				// any fields already assigned.
				foreach (XmlAttribute att in node.Attributes)
				{
					if (att.Name == "Name") this.Name = att.Value;
					if (att.Name == "Description") this.Description = att.Value;
					if (att.Name == "Latitude") { double d0;
						if (!RallazoConvert.TryParse(att.Value, out d0))
						{
							RallazoLogger.LogError(string.Format(RallazoStrings.RallazoSite_ReadXml_InvalidLatitude,  att.Value), LogLevel.Basic, false);
							return false;
						}
						Latitude.Degrees = d0;
					}
					if (att.Name == "Longitude")
					{ double d0;
						if (!RallazoConvert.TryParse(att.Value, out d0))
						{
							RallazoLogger.LogError(string.Format(RallazoStrings.RallazoSite_ReadXml_InvalidLongitude, att.Value), LogLevel.Basic, false);
							return false;
						}
						Longitude.Degrees = d0;
					}
					if (att.Name == "Altitude")
					{
						int i;
						// Altitude must be a whole number, so a value such as "12.5" is rejected.
						if (!int.TryParse(att.Value, out i))
						{
							RallazoLogger.LogError(string.Format(RallazoStrings.RallazoSite_ReadXml_InvalidAltitude,  att.Value), LogLevel.Basic, false);
							return false;
						}
						Altitude = i;
					}
					if (att.Name == "UAICode") this.UAICode = att.Value;
				}
			}
			catch (Exception ex)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.RallazoSite_ReadXml_error,  ex.Message), LogLevel.Basic, false);
				return false;
			}
			return true;
		}
		#endregion
	}
}
