/*
 * Holds named sets of reference wavelengths for calibration and analysis. LinesSets keys the sets
 * by name and saves and loads them as plain text or XML. It hands each set's reading and writing
 * to LinesSet, whose text reader takes one header-plus-numbers block per call, so the collection
 * loops until a read finds no wavelengths. The XML readers accept the current layout and older
 * ones; when no instrument attribute exists, they derive the instrument from the set name.
 * LinesBalmer and Rydberg compute hydrogen wavelengths and air refraction, and a set can strip its
 * lines from a spectrum image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Img;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Params;

namespace MilaVio.Spectrum.Lines
{
	/// <summary>
	/// Lines set base on wavelength for calibration and analysis.
	/// </summary>
	public class LinesSets : Dictionary<String, LinesSet>
	{
		/// <summary>
		/// Write all lines sets in a text file.
		/// </summary>
		/// <param name="filename">File path name.</param>
		/// <param name="overwrite">Overwrite or not an existing file.</param>
		/// <returns>Successful or not.</returns>
		public bool RecordTxt(String filename, bool overwrite)
		{
			try
			{
				FileInfo file = new FileInfo(filename);
				// When overwrite is set, an existing file is deleted first. When it is not,
				// FileMode.CreateNew below throws on an existing file, and the catch turns that
				// into a logged false result.
				if (file.Exists & overwrite)
				{
					file.Delete();
				}

				using (StreamWriter stream = new StreamWriter(file.Open(overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write)))
				{
					// Returns inside the using, so the writer is flushed and disposed before the
					// result reaches the caller.
					return WriteTxt(stream);
				}

			}
			catch (Exception ex)
			{
				RallazoLogger.LogError("LinesSets Record file \"" + filename + "\" failure: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Load all lines sets from a text file.
		/// </summary>
		/// <param name="filename">The file path name.</param>
		/// <returns>Successful or not.</returns>
		public bool LoadTxt(String filename)
		{
			try
			{
				FileInfo file = new FileInfo(filename);
				// A missing file returns false without logging, unlike an exception while reading.
				if (!file.Exists)
					return false;

				using (StreamReader stream = file.OpenText())
				{
					return ReadTxt(stream);
				}

			}
			catch (Exception ex)
			{
				RallazoLogger.LogError("LinesSets load file \"" + filename + "\" failure: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Write all lines sets in a text file.
		/// </summary>
		/// <param name="stream"></param>
		/// <returns>Successful or not.</returns>
		public bool WriteTxt(StreamWriter stream)
		{
			// Sets are written one after another, each ending with a blank line, and writing stops
			// at the first set that reports failure.
			foreach (String name in Keys)
			{
				if (!this[name].WriteTxt(stream))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Read all lines sets in a text file.
		/// </summary>
		/// <param name="stream"></param>
		/// <returns>Successful or not.</returns>
		public bool ReadTxt(StreamReader stream)
		{
			// Each pass lets LinesSet.ReadTxt consume one header line and its wavelengths; the
			// loop ends when a call finds no wavelengths. A fresh LinesSet is needed for each pass
			// because the added object stays in the dictionary.
			LinesSet lines = new LinesSet();

			while (lines.ReadTxt(stream))
			{
				// A set whose name repeats an earlier one replaces it, so the last block in the
				// stream wins.
				if (ContainsKey(lines.Name))
				{
					Remove(lines.Name);
				}
				Add(lines.Name, lines);
				lines = new LinesSet();
			}

			// Returns true even when the stream held no sets.
			return true;
		}

		public virtual bool WriteXml(XmlNode nodeRoot)
		{
			bool ok = true;

			// All sets go under a single LinesSets element tagged with version 4.0. ReadXml uses
			// the presence of this element to tell this layout from the legacy one.
			XmlNode node_root = nodeRoot.AddElemWithAttribute("LinesSets", "Version", "4.0");

			foreach (String name in Keys)
			{
				// A failing set makes the result false, but later sets are still written.
				if (!this[name].WriteXml(node_root))
				{
					ok = false;
				}
			}
			return ok;
		}

		public virtual bool ReadXml(XmlNode node_root)
		{
			try
			{
				// The dictionary is emptied before parsing, so on failure it holds only the sets
				// read up to that point.
				Clear();

				bool ok = true;
				// If there is no LinesSets child, the node is read as the older layout by
				// ReadXmlOld.
				XmlNode nodeRoot = node_root.FindNode("LinesSets");
				if (nodeRoot == null)
				{
					// legacy format
					return ReadXmlOld(node_root);
				}

				double version;
				nodeRoot.ReadAttribute("Version", out version);

				foreach (XmlNode n in nodeRoot.ChildNodes)
				{
					// The dictionary key comes from the child's Name attribute rather than from
					// the name stored inside the set.
					if (!n.ReadAttribute("Name", out string name))
					{
						ok = false;
					}
										
					LinesSet lines = new LinesSet();

					if (!lines.ReadXml(n))
					{
						ok = false;
						// A set that fails to read is skipped and not added.
						continue;
					}

					if (!ContainsKey(name))
					{
						Add(name, lines);
					}
					else
					{
						RallazoLogger.LogError("LinesSets archive [" + node_root.BaseURI + "] reading error : the archive contains many identical line set identifier [" + name + "]");
						ok = false;

						// A duplicate name is logged and counted as a failure, but the later set
						// still replaces the earlier one.
						this[name] = lines;
					}
				}

				if (ok)
				{
					RallazoLogger.LogInfo(Resources.Localization.RallazoStrings.LineCalib_LoadOk, Common.Log.LogLevel.Expert);
				}
				return ok;
			}
			catch (Exception ex)
			{
				// Any exception while reading is logged with the LineCalib_SaveError message and
				// yields false.
				RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.LineCalib_SaveError, ex.Message));
				return false;
			}
		}

		public bool ReadXmlOld(XmlNode nodeRoot)
		{
			try
			{
				bool ok = true;
				XmlNode calib_node = null;
				// Older archives stored sets under CalibrationParams or, failing that, under
				// Lines; if neither is present, nothing can be read.
				calib_node = nodeRoot.FindNode("CalibrationParams");
				if (calib_node == null)
				{
					calib_node = nodeRoot.FindNode("Lines");
				}

				if (calib_node == null)
				{
					RallazoLogger.LogError(Resources.Localization.RallazoStrings.LineCalib_LoadError);
					return false;
				}

				double version;
				calib_node.ReadAttribute("Version", out version);

				foreach (XmlNode n in calib_node.ChildNodes)
				{
					LinesSet lineSet = new LinesSet();
					// A set that fails is counted as a failure and left out, and reading goes on
					// with the next child.
					if (Equals(lineSet.ReadXml(n), false))
					{
						ok = false;
					}
					else
					{
						String name = lineSet.Name;
						// Keys drop a "_ang" suffix, so "Argon_ang" becomes "Argon". The last four
						// characters are cut whenever "_ang" appears anywhere in the name.
						if (name.Contains("_ang"))
						{
							name = name.Substring(0, name.Length - 4);
						}

						if (!ContainsKey(name))
						{
							Add(name, lineSet);
						}
						else
						{
							// As in the current format, a repeated name replaces the earlier set,
							// but here nothing is logged.
							this[name] = lineSet;
						}
					}
				}
				if (ok)
				{
					RallazoLogger.LogInfo(Resources.Localization.RallazoStrings.LineCalib_LoadOk, Common.Log.LogLevel.Expert);
				}
				return ok;
			}
			catch (Exception ex)
			{
				RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.LineCalib_SaveError, ex.Message));
				return false;
			}
		}
	}

	/// <summary>
	/// [Obsolete] Use RallazoProcessParams_CalibrationX_Observed for reference lines
	/// </summary>
	public class LinesReference : ProcessStepParams_CalibrationX_SingleOrder_Auto
	{
		// Processes linked

		public List<RallazoProcessId> PROCESSES = new List<RallazoProcessId>();

		public LinesReference() { }

		public LinesReference(double[] lines) : this("", lines) { }

		public LinesReference(String name, double[] lines) : this()
		{
			// Builds the reference set from plain wavelengths, each with an empty line name. The
			// instrument is the existing ReferenceLines.Instrument converted to
			// ERallazoProcessType.
			ReferenceLines = new LinesSet(name, (ERallazoProcessType)ReferenceLines.Instrument, lines);
		}

		public override String ToString()
		{
			return base.ToString();
		}

		public override bool XmlWrite(XmlNode node)
		{
			bool ok = true;

			// The Version attribute is written before the base class fields; the linked processes
			// follow in a Processes child element.
			node.SetAttribute("Version", 1d, true);

			if (!base.XmlWrite(node))
			{
				return false;
			}

			XmlNode nodeProcesses = node.FindNode("Processes", true);
			// Each linked process writes itself under Processes; a failure makes the result false,
			// but the rest are still written.
			foreach (RallazoProcessId p in PROCESSES)
			{
				if (!p.WriteXml(nodeProcesses))
				{
					ok = false;
				}
			}

			return ok;
		}

		public override bool XmlRead(XmlNode node)
		{
			bool ok = true;

			node.ReadAttribute("Version", out double version);

			if (!base.XmlRead(node))
			{
				ok = false;
			}

			// Read processes are appended to PROCESSES, which is not cleared here, so entries
			// already in the list stay. Entries that fail to read are dropped and make the result
			// false.
			XmlNode nodeProcesses = node.FindNode("Processes", true);
			foreach (XmlNode nChild in nodeProcesses.ChildNodes)
			{
				RallazoProcessId p = new RallazoProcessId();
				if (p.ReadXml(nChild))
				{
					PROCESSES.Add(p);
				}
				else
				{
					ok = false;
				}
			}

			return ok;
		}
	}

	/// <summary>
	/// Computes hydrogen line wavelengths from the Rydberg formula and the refractive index of air
	/// for a given wavelength.
	/// </summary>
	class Rydberg
	{
		/// <summary>
		/// Rydberg constant.
		/// </summary>
		public static readonly double Rh = 1.0973731568160e7;  // m^-1

		public static double Line(double n1, double n2, double Rh)
		{
			// Applies 1/λ = R(1/n1² − 1/n2²) using the Rh parameter, not the static field, so the
			// units follow the caller's value. With the field in m^-1, n1 = 2 and n2 = 3 give 1 /
			// (1.0974e7 × 0.13889) ≈ 6.563e-7 m. Equal n1 and n2 give a zero denominator.
			double lambda = 1 / (Rh * (((1 / (n1 * n1)) - (1 / (n2 * n2)))));
			return lambda;
		}

		/// <summary>
		/// Retourne l'indice de réfraction de l'air pour une longueur d'onde, une pression et une température données.
		/// </summary>
		/// <param name="lambda_void_ang">Longueur d'onde en Angstrom</param>
		/// <returns>Indice de réfraction de l'air</returns>
		public static Double AirRefraction(double lambda_void_ang, double pression_pa, double temperature_kelvin)
		{
			double n_airStd = AirRefraction(lambda_void_ang);
			// Scales the refractivity n − 1 linearly with pressure relative to 101325 Pa and
			// inversely with temperature relative to 288.15 K. At exactly those conditions the
			// standard index is returned unchanged.
			double n_air = 1 + (n_airStd - 1) * pression_pa / 101325 * (288.15 / temperature_kelvin);
			return n_air;
		}

		public static Double AirRefraction(double lambda_void_ang)
		{
			// sigma is 100 divided by the wavelength in angstrom, and its square enters both
			// dispersion terms below.
			double sigma = 100 / lambda_void_ang; // nombre d'onde en angstrom

			double square_sigma = sigma * sigma;
			double n = 1.000064328 + 0.0294981 / (146 - square_sigma) + 0.0002554 / (41 - square_sigma);

			return n;
		}
	}

	/// <summary>
	/// Lines set base on wavelength for calibration and analysis.
	/// </summary>
	public class LinesSet
	{
		public string Name
		{
			get; set;
		} = "";

		public RallazoProcessType Instrument
		{
			get; set;
		} = new RallazoProcessType();

		/// <summary>
		/// Reads or writes the wavelength of Lines[index]; names are untouched, and an out-of-range
		/// index throws.
		/// </summary>
		public double this[int index]
		{
			get
			{
				return Lines[index].Wavelength;
			}
			set
			{
				Lines[index].Wavelength = value;
			}
		}

		/// <summary>
		/// Starts empty, so a default-constructed set can be iterated without a null check.
		/// </summary>
		public SpectralLine[] Lines = new SpectralLine[] { };

		public double[] GetWavelengths()
		{
			double[] wavelengths = new double[Lines.Length];
			for (int i = 0; i < Lines.Length; i++)
			{
				wavelengths[i] = Lines[i].Wavelength;
			}
			return wavelengths;
		}

		public LinesSet() { }

		public LinesSet(string name, ERallazoProcessType process_type, double[] lines)
		{
			Name = name;
			Instrument.Value = process_type;
			// Each wavelength becomes a SpectralLine with an empty name.
			Lines = new SpectralLine[lines.Length];
			for (int i = 0; i < lines.Length; i++)
			{
				Lines[i] = new SpectralLine(lines[i], "");
			}
		}

		public LinesSet(string name, ERallazoProcessType process_type, List<double> lines)
		{
			Name = name;
			Instrument.Value = process_type;
			Lines = new SpectralLine[lines.Count];
			for (int i = 0; i < lines.Count; i++)
			{
				Lines[i] = new SpectralLine(lines[i], "");
			}
		}

		public LinesSet(string name, ERallazoProcessType process_type, SpectralLine[] lines)
		{
			Name = name;
			Instrument.Value = process_type;
			// Clone copies only the array. The new set has its own array but shares the
			// SpectralLine objects, so changing a line's wavelength through either set changes
			// both.
			Lines = lines.Clone() as SpectralLine[];
		}

		public LinesSet Duplicate()
		{
			// Lines are copied one by one, but Instrument is the same object as in the source, so
			// setting Instrument.Value on the copy also changes the original.
			LinesSet lineSet = new LinesSet() { Name = Name, Instrument = Instrument };

			lineSet.Lines = new SpectralLine[Lines.Length];
			for (int i = 0; i < Lines.Length; i++)
			{
				lineSet.Lines[i] = Lines[i].Duplicate();
			}

			return lineSet;
		}

		/// <summary>
		/// Récupére la liste des lignes du set qui sont présentes entre les longueurs d'onde (angstrom) données.
		/// </summary>
		/// <param name="min"></param>
		/// <param name="max"></param>
		/// <returns></returns>
		public double[] GetSubLines(double min, double max)
		{
			List<double> lines = new List<double>(Lines.Length);
			foreach (SpectralLine l in Lines)
			{
				// Bounds are inclusive and the set's order is kept; a min above max yields an
				// empty array.
				if (l.Wavelength >= min && l.Wavelength <= max)
				{
					lines.Add(l.Wavelength);
				}
			}
			return lines.ToArray();
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(Lines.Length);
			sb.Append("Name:\"" + Name + "\" | ");
			sb.Append("Count:" + Lines.Length.ToString() + " | ");
			sb.Append("Instrument:" + Instrument.Name() + " | ");
			sb.Append("Lines:");
			for (int i = 0; i < Lines.Length; i++)
			{
				// Each wavelength is appended with up to six decimals, for example " 6562.81",
				// without its name.
				sb.Append(string.Format(" {1}", i + 1, Lines[i].ToString("0.######")));
			}
			return sb.ToString();
		}

		public RallazoImageProcess RemoveLines(RallazoImageProcess p_img, double lineWidth_ang)
		{
			// The lines are removed from a new RallazoImageProcess built from p_img, which is then
			// returned. Every line uses the same width, lineWidth_ang.
			RallazoImageProcess img = new RallazoImageProcess(p_img);
			foreach (SpectralLine l in Lines)
			{
				img.RemoveLine(l.Wavelength, lineWidth_ang);
			}
			return img;
		}

		/// <summary>
		/// Write the lines of the lines set in a text file, line by line
		/// </summary>
		/// <param name="filename">File path name</param>
		/// <param name="overwrite">Overwrite or not an existing file</param>
		/// <returns>Successful or not</returns>
		public bool RecordTxt(String filename, bool overwrite)
		{
			try
			{
				FileInfo file = new FileInfo(filename);
				if (file.Exists & overwrite)
				{
					file.Delete();
				}

				using (StreamWriter stream = new StreamWriter(file.Open(overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write)))
				{
					return WriteTxt(stream);
				}

			}
			catch (Exception ex)
			{
				RallazoLogger.LogError("LinesSet Record file \"" + filename + "\" failure: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Load the lines of the lines set from a text file, line by line
		/// </summary>
		/// <param name="filename">The file path name</param>
		/// <returns>Successful or not.</returns>
		public bool LoadTxt(String filename)
		{
			try
			{
				FileInfo file = new FileInfo(filename);
				if (!file.Exists)
					return false;

				using (StreamReader stream = file.OpenText())
				{
					return ReadTxt(stream);
				}

			}
			catch (Exception ex)
			{
				RallazoLogger.LogError("LinesSet load file \"" + filename + "\" failure: " + ex.Message);
				return false;
			}
		}

		public bool WriteTxt(StreamWriter stream)
		{
			// This writes one block in the format ReadTxt reads: a "Name:…|Instrument:…" header,
			// one wavelength per line, then a blank line.
			stream.WriteLine(string.Format("Name:{0}|Instrument:{1}", Name, Instrument.InvariantName()));
			foreach (SpectralLine l in Lines)
			{
				stream.WriteLine(l.Wavelength);
			}
			stream.WriteLine();
			return true;
		}

		public bool ReadTxt(StreamReader stream)
		{
			String line;
			bool find_info = false;
			List<double> lines = new List<double>();

			while (!stream.EndOfStream)
			{
				// Lines before the first "Name:" header are skipped.
				if (!find_info)
				{
					line = stream.ReadLine();

					if (line.StartsWith("Name:"))
					{
						String[] datas = line.Split('|');

						// Substring(5) drops "Name:", so "Name:Argon|Instrument:X" yields the name
						// "Argon". Substring(11) below drops "Instrument:", leaving "X". A header
						// without "|" leaves Instrument as it was.
						Name = datas[0].Substring(5).Trim();
						find_info = true;

						if (datas.Length > 1)
						{
							if (datas[1].StartsWith("Instrument:"))
							{
								String str = datas[1].Substring(11);
								Instrument.Value = RallazoProcessType.FromInvariantString(str);
							}
							else
							{
								// When the second field is not an instrument, the instrument is
								// inferred from the set name.
								Instrument.Value = AutoCalibrationParams.GetLinesProcessType(Name);
							}
						}
					}
				}
				else
				{
					try
					{
						// The first line that does not parse as a number ends this set and leaves
						// the stream at the line after it. A repeated wavelength is kept only
						// once.
						if (RallazoConvert.TryParse(stream.ReadLine().Trim(), out double w))
						{
							if (!lines.Contains(w))
							{
								lines.Add(w);
							}
						}
						else
						{
							break;
						}
					}
					catch
					{
					}
				}
			}

			// Lines is replaced only when at least one wavelength was read. With none, the set
			// keeps its previous lines and false is returned, which is how LinesSets.ReadTxt
			// detects the end.
			if (lines.Count > 0)
			{
				try
				{

					Lines = new SpectralLine[lines.Count];
					for (int i = 0; i < lines.Count; i++)
					{
						Lines[i] = new SpectralLine(lines[i], "");
					}
				}
				catch
				{
				}
				return true;
			}
			return false;
		}

		public virtual bool WriteXml(XmlNode node)
		{
			// Writes version 2 with Name and Instrument attributes, and stores the wavelengths as
			// attributes l1, l2, … of a Lines child (for example l1 = 6562.81).
			XmlNode child = node.AddElemWithAttribute("LinesSet", "Version", 2d);
			child.SetAttribute("Name", Name, true);
			child.SetAttribute("Instrument", Instrument.InvariantName(), true);

			XmlNode nodeLines = child.FindNode("Lines", true);

			int i = 1;
			foreach (SpectralLine l in Lines)
			{
				nodeLines.SetAttribute(string.Format("l{0}", i++), l.Wavelength, true);
			}
			return true;
		}

		public virtual bool ReadXml(XmlNode node)
		{
			bool ok = true;

			// A node without a LinesSet child is read as the legacy layout, where the node itself
			// carries Name and a Lines child.
			XmlNode node_root = node.FindNode("LinesSet");

			if (node_root == null)
			{
				// legacy format
				if (!node.ReadAttribute("Name", out string name))
				{
					return false;
				}

				Instrument.Value = AutoCalibrationParams.GetLinesProcessType(name);


				if (node.FindNode("Lines") == null)
				{
					return false;
				}

				node_root = node;
			}

			node_root.ReadAttribute("Version", out double version);

			if (node_root.ReadAttribute("Name", out string node_name))
			{
				Name = node_name;
			}
			else
			{
				ok = false;
			}

			// Sets older than version 2 carry no instrument attribute, so the instrument is
			// derived from the name.
			if (version < 2)
			{
				Instrument.Value = AutoCalibrationParams.GetLinesProcessType(Name);
			}
			else
			{
				if (node_root.ReadAttribute("Instrument", out string instrument))
				{
					Instrument.Value = RallazoProcessType.FromInvariantString(instrument);
				}
				else
				{
					ok = false;
				}
			}

			XmlNode nodeLines = node_root.FindNode("Lines");
			List<double> lines = new List<double>(nodeLines.Attributes.Count);
			// Attribute names are ignored and wavelengths are taken in document order. A value
			// that fails to parse is skipped and makes the result false.
			foreach (XmlNode att in nodeLines.Attributes)
			{
				if (RallazoConvert.TryParse(att.Value, out double w))
				{
					lines.Add(w);
				}
				else
				{
					ok = false;
				}
			}
			// Unlike ReadTxt, this keeps duplicate wavelengths and replaces Lines even when no
			// values were read.
			Lines = new SpectralLine[lines.Count];
			for (var i = 0; i < lines.Count; i++)
			{
				Lines[i] = new SpectralLine(lines[i], "");
			}

			return ok;
		}

		/// <summary>
		/// Indique si une longueur d'onde fait partie du jeux de raies dans la latitude donnée
		/// </summary>
		/// <param name="wavelength">Longueur d'onde</param>
		/// <param name="max_offset">Latitude</param>
		/// <returns>Inclus ou non</returns>
		public bool IsIncluded(double wavelength, double max_offset)
		{
			// Returns true at the first line within max_offset, inclusive. With 6562.81 in the
			// set, 6563 and an offset of 0.5 differ by 0.19 and match.
			foreach (SpectralLine l in Lines)
			{
				if (Math.Abs(l.Wavelength - wavelength) <= max_offset)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Provides Balmer series helpers: static tables, wavelengths computed from the series limit,
	/// and removal or display of those lines on spectra. An instance is a set named Balmer holding
	/// BalmerSpectralLines_air().
	/// </summary>
	public class LinesBalmer : LinesSet
	{
		// Argon lamb (ang) and corresponding spectrum pixels position.
		// Lines pixel positions are given with 8pool light source, 250 magnification, 6mm slit and 6mm fiber optic bench at lambda = 515 angstrom.
		public static readonly Double[] ARGON = { 3770.63, 3797.30, 3835.39, 3889.05, 3970.08, 4101.75, 4340.48, 4861.34, 6562.85, 6869.00, 7605.00 };
		/// <summary>
		/// The pixel positions pair with ARGON by index; both arrays hold 11 values.
		/// </summary>
		public static readonly Double[] ARGON_alpy_pixel = { 314.27, 319.9, 327.4, 338.32, 354.72, 381.08, 428.79, 532.26, 876.2, 940.45, 1097.63 };

		public static readonly SpectralLine[] BALMER = { 
			new SpectralLine(6562.81, "Hα"), 
			new SpectralLine(4861.34, "Hβ"), 
			new SpectralLine(4340.48, "Hγ"), 
			new SpectralLine(4101.75, "Hδ"), 
			new SpectralLine(3970.08, "Hε"), 
			new SpectralLine(3889.05, "H8"), 
			new SpectralLine(3835.39, "H9"), 
			new SpectralLine(3646.00, "H∞") };

		public static double BalmerLine_Void(int line_num)
		{
			// Void wavelength balamer series formula
			// λVC (void) = ‎3 646.04652411305742429304995112078253 Angström –which corresponds approximatively to an energy of 3.4 396 708 eV- 
			double wavelength = 3646d;
			int n = line_num + 2;
			return wavelength / (1 - (2 * 2) / (double)(n * n));
		}

		/// <summary>
		/// (in atmosphere)
		/// </summary>
		/// <param name="line_num"></param>
		/// <returns></returns>
		public static double BalmerLine_Air(int line_num)
		{
			// Void wavelength balamer series formula
			// λVC (void) = ‎3 646.04652411305742429304995112078253 Angström –which corresponds approximatively to an energy of 3.4 396 708 eV-
			double void_wavelength = BalmerLine_Void(line_num);
			// The factor is 1, so the air value equals the void value.
			double air_reducing = 1d;
			return void_wavelength *air_reducing;
		}

		public static double[] BalmerLines_air(int number_of_lines)
		{
			double[] lines = new double[number_of_lines];
			// Index i holds line i + 1, so the array starts at Hα.
			for (int i = 0; i < number_of_lines; i++)
			{
				lines[i] = BalmerLine_Air(i + 1);
			}
			return lines;
		}

		public static SpectralLine[] BalmerSpectralLines_air(int number_of_lines = 15)
		{
			SpectralLine[] lines = new SpectralLine[number_of_lines];
			for (int i = 1; i < number_of_lines; i++)
			{
				String name = String.Format("H{0}", i + 2);
				switch (i)
				{
					case 1: name = "Hα"; break;
					case 2: name = "Hβ"; break;
					case 3: name = "Hγ"; break;
					case 4: name = "Hδ"; break;
					case 5: name = "Hε"; break;
				}
				lines[i - 1] = new SpectralLine(BalmerLine_Air(i), name);
			}

			lines[number_of_lines - 1] = new SpectralLine(3646.00, "H∞");
			return lines;
		}

		/// <summary>
		/// The base constructor clones the array, and the SpectralLine objects are built fresh on
		/// each call.
		/// </summary>
		public LinesBalmer() : base("Balmer", ERallazoProcessType.Unknown, BalmerSpectralLines_air())
		{
		}

		public static double LineWidth(double line)
		{
			double C = 300000;  // Speed of light in km/s
			double v = 5000;	   // Balmer lines velocity widening in km/s
			// The width is λ·v/c = λ/60, so Hα at 6562.8 Å gives about 109.4 Å.
			return line * v / C;
		}

		public static RallazoImageProcess Remove(RallazoImageProcess spectrum, double line_width_ang)
		{
			RallazoImageProcess bw = new RallazoImageProcess(spectrum);

			// for Hα to H∞
			foreach (SpectralLine line in BalmerSpectralLines_air())
			{
				// Each line, including H∞, gets its own velocity-based width from LineWidth.
				double lineWidth = LineWidth(line.Wavelength);
				bw.RemoveLine(line.Wavelength, lineWidth);
			}
			return bw;
		}

		public static RallazoImageProcess RemoveLines(RallazoImageProcess spectrum, int nb_lines, double line_width_ang)
		{
			List<double> lines = new List<double>(nb_lines);

			// For Hα to H∞
			for (int n = 0; n < nb_lines; n++)
			{
				// Only nb_lines computed lines from Hα onward are removed, without H∞, all with
				// the same line_width_ang.
				double w = BalmerLine_Air(n + 1);
				lines.Add(w);
			}

			LinesSet linesSet = new LinesSet("Rydberg_Balmer_lines", ERallazoProcessType.Unknown, lines.ToArray());
			return linesSet.RemoveLines(spectrum, line_width_ang);
		}

		public static void DisplayBalmerLines(Img.UserControl_WorkshopProfil uc)
		{
			// x stays fixed and y grows by one per line. Both go to SetAnnotationAxialLine
			// together with the line's wavelength and its name-with-wavelength label.
			int x = 10;
			int y = 10;
			SpectralLine[] lines = BalmerSpectralLines_air();
			foreach (SpectralLine line in lines)
			{
				uc.SetAnnotationAxialLine(x, y, true, line.Wavelength, 1, OxyPlot.LineStyle.Dash, true, Resources.Localization.RallazoStrings.WndRIB_BalmerLines, line.NameWithWavelength(), false, System.Windows.Media.Brushes.BlueViolet);
				y++;
			}
		}
	}
}
