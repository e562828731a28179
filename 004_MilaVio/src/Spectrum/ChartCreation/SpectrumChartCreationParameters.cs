/*
 * Holds the user-adjustable settings for drawing and exporting a spectrum chart: title parts,
 * curve colour, both axes, marked lines, the 2D spectrum strip, signature, and export formats and
 * size. Every setting is a public field with a default, so a fresh instance is already a usable
 * configuration. Copy and Duplicate produce an independent instance and clone each line
 * definition. Save writes all fields into an XML document with one versioned element per group,
 * and Load reads the same element and attribute names back into this instance. Save, Load and Copy
 * each list the fields by hand, so a new field must be added to all three to survive copying and a
 * save/load round trip.
 */
using OxyPlot;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace MilaVio.Spectrum.ChartCreation {
	/// <summary>
	/// Field name prefixes follow the XML groups Save writes: Title, Horizontal and Vertical under
	/// Axis, Lines, Spectrum2D, Miscellaneous and Export. Spectrum_ColorName is the exception and
	/// goes into the element named node_spectrum.
	/// </summary>
	public class SpectrumChartCreationParameters {

		public bool Title_Show = true;
		public bool Title_Default = true;
		public bool Title_Date = true;
		public bool Title_Observer = true;
		public bool Title_Instrument = true;
		/// <summary>
		/// A .NET custom date-time format string; the quoted-free T is not a format specifier, so
		/// it appears literally between the date and time parts.
		/// </summary>
		public string Title_DateFormat = "yyyy-MM-ddTHH:mm:ss";
		/// <summary>
		/// Stays empty unless the user enters a title; it is saved and copied whatever
		/// Title_Default is set to.
		/// </summary>
		public string Title_Custom = "";

		/// <summary>
		/// The colour is kept as a name string rather than an OxyColor, so Save and Load handle it
		/// as plain attribute text.
		/// </summary>
		public string Spectrum_ColorName = OxyColors.Black.GetColorName();

		/// <summary>
		/// The use-custom flags and the custom values are stored and copied independently, so a
		/// custom value entered earlier is kept even while its flag is off.
		/// </summary>
		public bool HorizontalAxisRange_IsCustomMin = false;
		public bool HorizontalAxisRange_IsCustomMax = false;
		/// <summary>
		/// With the unit text below, the default horizontal window is 4000 to 7000 Ångström.
		/// </summary>
		public double HorizontalAxisRange_CustomMin = 4000;
		public double HorizontalAxisRange_CustomMax = 7000;
		/// <summary>
		/// LineStyle values are written to XML as their integer value and cast back on Load, so the
		/// saved numbers depend on the OxyPlot enum's member values.
		/// </summary>
		public LineStyle HorizontalAxis_MajorLinesStyle = LineStyle.None;
		public LineStyle HorizontalAxis_MinorLinesStyle = LineStyle.None;
		public bool HorizontalAxis_IsVisible = true;
		public bool HorizontalAxis_AreTickesVisible = true;
		public string HorizontalAxis_Legend = RallazoStrings.Wavelength;
		public string HorizontalAxis_Units = "Ångström";

		public bool VerticalAxisRange_IsCustomMin = false;
		public bool VerticalAxisRange_IsCustomMax = false;
		public double VerticalAxisRange_CustomMin = 0;
		public double VerticalAxisRange_CustomMax = 3;
		public LineStyle VerticalAxis_MajorLinesStyle = LineStyle.None;
		public LineStyle VerticalAxis_MinorLinesStyle = LineStyle.None;
		public bool VerticalAxis_IsVisible = true;
		/// <summary>
		/// Unlike the horizontal axis, vertical ticks default to hidden.
		/// </summary>
		public bool VerticalAxis_AreTickesVisible = false;
		public string VerticalAxis_Legend = "";
		public string VerticalAxis_Units = "";

		public bool Lines_Show = true;
		/// <summary>
		/// This instance owns the list object; Copy and Load clear it in place instead of replacing
		/// it, so a reference taken to it stays attached to this instance.
		/// </summary>
		public List<SpectrumChartCreationLineDefinition> Lines_List = new List<SpectrumChartCreationLineDefinition>();

		public bool Spectrum2d_Show = true;
		/// <summary>
		/// Saved as an integer like the LineStyle fields, so the numbering of Spectrum2dColorType
		/// members is part of the file format.
		/// </summary>
		public Spectrum2dColorType Spectrum2d_ColorType = Spectrum2dColorType.HumanVision;
		public bool Spectrum2D_ContinuumCorrection = false;
		public double Spectrum2D_IntensityAccentuation = 1;
		public double Spectrum2D_Height = 10;
		public double Spectrum2D_VerticalPosition = 0;
		public bool Spectrum2D_IsBackground = false;
		public double Spectrum2D_Opacity = 1;

		public bool Miscellaneous_ShowSignature = true;
		public bool Miscellaneous_TransparentPngBackground = false;

		public bool Export_UseCustomFilename = false;
		public string Export_CustomFilename = "";
		public bool Export_Format_PNG = true;
		public bool Export_Format_PDF = false;
		public bool Export_Format_SVG = false;
		public bool Export_UseCustomChartWidth = false;
		public bool Export_UseCustomChartHeight = false;
		/// <summary>
		/// 800 by 600 is only the stored default; the use-custom flags above are saved separately
		/// from these numbers.
		/// </summary>
		public int Export_CustomChartWidth = 800;
		public int Export_CustomChartHeight = 600;

		/// <summary>
		/// Overwrites every field of this instance with the values from parameters. Value fields
		/// and strings are assigned directly, while line definitions are duplicated one by one, so
		/// later edits to either instance's lines do not reach the other.
		/// </summary>
		public void Copy(SpectrumChartCreationParameters parameters) {

			// A null source leaves this instance unchanged instead of throwing.
			if (parameters == null) { return; }

			this.Title_Show = parameters.Title_Show;
			this.Title_Default = parameters.Title_Default;
			this.Title_Date = parameters.Title_Date;
			this.Title_Observer = parameters.Title_Observer;
			this.Title_Instrument = parameters.Title_Instrument;
			this.Title_DateFormat = parameters.Title_DateFormat;
			this.Title_Custom = parameters.Title_Custom;

			this.Spectrum_ColorName = parameters.Spectrum_ColorName;

			this.HorizontalAxisRange_IsCustomMin = parameters.HorizontalAxisRange_IsCustomMin;
			this.HorizontalAxisRange_IsCustomMax = parameters.HorizontalAxisRange_IsCustomMax;
			this.HorizontalAxisRange_CustomMin = parameters.HorizontalAxisRange_CustomMin;
			this.HorizontalAxisRange_CustomMax = parameters.HorizontalAxisRange_CustomMax;
			this.HorizontalAxis_MajorLinesStyle = parameters.HorizontalAxis_MajorLinesStyle;
			this.HorizontalAxis_MinorLinesStyle = parameters.HorizontalAxis_MinorLinesStyle;
			this.HorizontalAxis_IsVisible = parameters.HorizontalAxis_IsVisible;
			this.HorizontalAxis_AreTickesVisible = parameters.HorizontalAxis_AreTickesVisible;
			this.HorizontalAxis_Legend = parameters.HorizontalAxis_Legend;
			this.HorizontalAxis_Units = parameters.HorizontalAxis_Units;

			this.VerticalAxisRange_IsCustomMin = parameters.VerticalAxisRange_IsCustomMin;
			this.VerticalAxisRange_IsCustomMax = parameters.VerticalAxisRange_IsCustomMax;
			this.VerticalAxisRange_CustomMin = parameters.VerticalAxisRange_CustomMin;
			this.VerticalAxisRange_CustomMax = parameters.VerticalAxisRange_CustomMax;
			this.VerticalAxis_MajorLinesStyle = parameters.VerticalAxis_MajorLinesStyle;
			this.VerticalAxis_MinorLinesStyle = parameters.VerticalAxis_MinorLinesStyle;
			this.VerticalAxis_IsVisible = parameters.VerticalAxis_IsVisible;
			this.VerticalAxis_AreTickesVisible = parameters.VerticalAxis_AreTickesVisible;
			this.VerticalAxis_Legend = parameters.VerticalAxis_Legend;
			this.VerticalAxis_Units = parameters.VerticalAxis_Units;

			this.Lines_Show = parameters.Lines_Show;
			// Clearing first stops lines from an earlier state from staying mixed in with the
			// copied ones. Passing this instance as its own source would empty the list before the
			// loop reads it.
			this.Lines_List.Clear();
			foreach (var l in parameters.Lines_List) {
				this.Lines_List.Add(l.Duplicate());
			}

			this.Spectrum2d_Show = parameters.Spectrum2d_Show;
			this.Spectrum2d_ColorType = parameters.Spectrum2d_ColorType;
			this.Spectrum2D_ContinuumCorrection = parameters.Spectrum2D_ContinuumCorrection;
			this.Spectrum2D_IntensityAccentuation = parameters.Spectrum2D_IntensityAccentuation;
			this.Spectrum2D_Height = parameters.Spectrum2D_Height;
			this.Spectrum2D_VerticalPosition = parameters.Spectrum2D_VerticalPosition;
			this.Spectrum2D_IsBackground = parameters.Spectrum2D_IsBackground;
			this.Spectrum2D_Opacity = parameters.Spectrum2D_Opacity;

			this.Miscellaneous_ShowSignature = parameters.Miscellaneous_ShowSignature;
			this.Miscellaneous_TransparentPngBackground = parameters.Miscellaneous_TransparentPngBackground;

			this.Export_UseCustomFilename = parameters.Export_UseCustomFilename;
			this.Export_CustomFilename = parameters.Export_CustomFilename;
			this.Export_Format_PNG = parameters.Export_Format_PNG;
			this.Export_Format_PDF = parameters.Export_Format_PDF;
			this.Export_Format_SVG = parameters.Export_Format_SVG;
			this.Export_UseCustomChartWidth = parameters.Export_UseCustomChartWidth;
			this.Export_UseCustomChartHeight = parameters.Export_UseCustomChartHeight;
			this.Export_CustomChartWidth = parameters.Export_CustomChartWidth;
			this.Export_CustomChartHeight = parameters.Export_CustomChartHeight;

		}

		/// <summary>
		/// Builds a default instance and lets Copy overwrite every field, so the result is equal to
		/// this one but shares no line definitions with it.
		/// </summary>
		public SpectrumChartCreationParameters Duplicate() {

			var params2 = new SpectrumChartCreationParameters();
			params2.Copy(this);
			return params2;

		}

		/// <summary>
		/// Serialises all settings to the given path and returns true on success. Returns false
		/// when the root element cannot be created or when anything inside the try throws, such as
		/// an invalid path or a write error.
		/// </summary>
		public bool Save(string filename) {

			try {

				var doc = RallazoXmlTools.CreateXmlDoc();

				// Each element carries its own Version attribute, so groups can change format
				// separately; Load looks for these same names.
				var node_root = RallazoXmlTools.AddElemWithAttribute(doc, "SpectrumImageCreationParameters", "Version", "1");
				if (node_root == null) { return false; }

				// The element is literally named node_spectrum, and Load searches for that exact
				// name.
				var node_spectrum = RallazoXmlTools.AddElemWithAttribute(node_root, "node_spectrum", "Version", "1");

				RallazoXmlTools.SetAttribute(node_spectrum, "Color", Spectrum_ColorName);

				var node_title = RallazoXmlTools.AddElemWithAttribute(node_root, "Title", "Version", "1");

				RallazoXmlTools.SetAttribute(node_title, "Show", Title_Show);
				RallazoXmlTools.SetAttribute(node_title, "UseDefault", Title_Default);
				RallazoXmlTools.SetAttribute(node_title, "ShowDate", Title_Date);
				RallazoXmlTools.SetAttribute(node_title, "ShowObserver", Title_Observer);
				RallazoXmlTools.SetAttribute(node_title, "ShowInstrument", Title_Instrument);
				RallazoXmlTools.SetAttribute(node_title, "DateFormat", Title_DateFormat);
				RallazoXmlTools.SetAttribute(node_title, "CustomTitle", Title_Custom);

				var node_axis = RallazoXmlTools.AddElemWithAttribute(node_root, "Axis", "Version", "1");

				var node_axis_horiz = RallazoXmlTools.AddElemWithAttribute(node_axis, "Horizontal", "Version", "1");

				RallazoXmlTools.SetAttribute(node_axis_horiz, "UseCustomMin", HorizontalAxisRange_IsCustomMin);
				RallazoXmlTools.SetAttribute(node_axis_horiz, "UseCustomMax", HorizontalAxisRange_IsCustomMax);
				RallazoXmlTools.SetAttribute(node_axis_horiz, "CustomMin", HorizontalAxisRange_CustomMin);
				RallazoXmlTools.SetAttribute(node_axis_horiz, "CustomMax", HorizontalAxisRange_CustomMax);
				// Enum values are cast to int so the attribute holds a number, which Load casts
				// back to LineStyle.
				RallazoXmlTools.SetAttribute(node_axis_horiz, "MajorLineStyle", (int)HorizontalAxis_MajorLinesStyle);
				RallazoXmlTools.SetAttribute(node_axis_horiz, "MinorLineStyle", (int)HorizontalAxis_MinorLinesStyle);
				RallazoXmlTools.SetAttribute(node_axis_horiz, "IsVisible", HorizontalAxis_IsVisible);
				RallazoXmlTools.SetAttribute(node_axis_horiz, "AreTicksVisible", HorizontalAxis_AreTickesVisible);
				RallazoXmlTools.SetAttribute(node_axis_horiz, "Legend", HorizontalAxis_Legend);
				RallazoXmlTools.SetAttribute(node_axis_horiz, "Units", HorizontalAxis_Units);

				var node_axis_vert = RallazoXmlTools.AddElemWithAttribute(node_axis, "Vertical", "Version", "1");

				RallazoXmlTools.SetAttribute(node_axis_vert, "UseCustomMin", VerticalAxisRange_IsCustomMin);
				RallazoXmlTools.SetAttribute(node_axis_vert, "UseCustomMax", VerticalAxisRange_IsCustomMax);
				RallazoXmlTools.SetAttribute(node_axis_vert, "CustomMin", VerticalAxisRange_CustomMin);
				RallazoXmlTools.SetAttribute(node_axis_vert, "CustomMax", VerticalAxisRange_CustomMax);
				// The vertical element spells these attributes MajorLinesStyle and
				// MinorLinesStyle, while the horizontal one uses MajorLineStyle and
				// MinorLineStyle; Load reads each with the spelling it was written with, so
				// renaming either side breaks old files.
				RallazoXmlTools.SetAttribute(node_axis_vert, "MajorLinesStyle", (int)VerticalAxis_MajorLinesStyle);
				RallazoXmlTools.SetAttribute(node_axis_vert, "MinorLinesStyle", (int)VerticalAxis_MinorLinesStyle);
				RallazoXmlTools.SetAttribute(node_axis_vert, "IsVisible", VerticalAxis_IsVisible);
				RallazoXmlTools.SetAttribute(node_axis_vert, "AreTicksVisible", VerticalAxis_AreTickesVisible);
				RallazoXmlTools.SetAttribute(node_axis_vert, "Legend", VerticalAxis_Legend);
				RallazoXmlTools.SetAttribute(node_axis_vert, "Units", VerticalAxis_Units);

				var node_lines = RallazoXmlTools.AddElemWithAttribute(node_root, "Lines", "Version", "1");

				RallazoXmlTools.SetAttribute(node_lines, "Show", Lines_Show);

				// LineList is nested inside Lines, and each definition writes its own child nodes
				// into it; Load treats every child of LineList as a candidate line.
				var node_lines_list = RallazoXmlTools.AddElemWithAttribute(node_lines, "LineList", "Version", "1");

				foreach (var l in Lines_List) {
					l.WriteXml(node_lines_list);
				}

				// This group is the only one written with Version 2; the other groups are written
				// as Version 1.
				var node_spectrum2d = RallazoXmlTools.AddElemWithAttribute(node_root, "Spectrum2D", "Version", "2");

				RallazoXmlTools.SetAttribute(node_spectrum2d, "Show", Spectrum2d_Show);
				RallazoXmlTools.SetAttribute(node_spectrum2d, "ColorType", (int)Spectrum2d_ColorType);
				RallazoXmlTools.SetAttribute(node_spectrum2d, "RemoveContinuum", Spectrum2D_ContinuumCorrection);
				RallazoXmlTools.SetAttribute(node_spectrum2d, "Accentuation", Spectrum2D_IntensityAccentuation);
				RallazoXmlTools.SetAttribute(node_spectrum2d, "Height", Spectrum2D_Height);
				RallazoXmlTools.SetAttribute(node_spectrum2d, "VerticalPosition", Spectrum2D_VerticalPosition);
				RallazoXmlTools.SetAttribute(node_spectrum2d, "IsBackground", Spectrum2D_IsBackground);
				RallazoXmlTools.SetAttribute(node_spectrum2d, "Opacity", Spectrum2D_Opacity);

				var node_miscellaneous = RallazoXmlTools.AddElemWithAttribute(node_root, "Miscellaneous", "Version", "1");

				RallazoXmlTools.SetAttribute(node_miscellaneous, "ShowSignature", Miscellaneous_ShowSignature);
				RallazoXmlTools.SetAttribute(node_miscellaneous, "PngTransparentBackground", Miscellaneous_TransparentPngBackground);

				var node_export = RallazoXmlTools.AddElemWithAttribute(node_root, "Export", "Version", "1");

				RallazoXmlTools.SetAttribute(node_export, "UseCustomFilename", Export_UseCustomFilename);
				RallazoXmlTools.SetAttribute(node_export, "CustomFilename", Export_CustomFilename);
				RallazoXmlTools.SetAttribute(node_export, "UseCustomChartWidth", Export_UseCustomChartWidth);
				RallazoXmlTools.SetAttribute(node_export, "CustomChartWidth", Export_CustomChartWidth);
				RallazoXmlTools.SetAttribute(node_export, "UseCustomChartHeight", Export_UseCustomChartHeight);
				RallazoXmlTools.SetAttribute(node_export, "CustomChartHeight", Export_CustomChartHeight);
				RallazoXmlTools.SetAttribute(node_export, "CreatePNG", Export_Format_PNG);
				RallazoXmlTools.SetAttribute(node_export, "CreatePDF", Export_Format_PDF);
				RallazoXmlTools.SetAttribute(node_export, "CreateSVG", Export_Format_SVG);

				// Any existing file is deleted before the new document is written. If doc.Save
				// then throws, the previous file is already gone and the method returns false.
				var fi = new FileInfo(filename);
				if (fi.Exists) {
					fi.Delete();
				}
				doc.Save(fi.FullName);

				return true;

			} catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// Reads settings from the given XML file into this instance and returns true when the
		/// whole read finishes. Fields are overwritten group by group as they are read, so a
		/// failure partway leaves the earlier groups already changed and the later ones as before.
		/// </summary>
		public bool Load(string filename) {

			try {

				var fi = new FileInfo(filename);

				var doc = new XmlDocument();
				// With no resolver, XmlDocument does not fetch external resources such as DTDs or
				// entities that the file refers to.
				doc.XmlResolver = null;
				doc.Load(fi.FullName);

				// A file without this root element is rejected before any field is touched, so
				// this instance stays as it was.
				var node_root = RallazoXmlTools.FindNode(doc, "SpectrumImageCreationParameters", false);
				if (node_root == null) { return false; }
				// The version numbers are read into locals, and nothing below branches on them.
				RallazoXmlTools.ReadAttribute(node_root, "Version", out double version_root);

				var node_spectrum = RallazoXmlTools.FindNode(node_root, "node_spectrum", false);
				RallazoXmlTools.ReadAttribute(node_spectrum, "Version", out double version_spectrum);

				// Because the field is passed as an out argument, C# requires the helper to assign
				// it before returning normally, so the field is replaced even if the attribute is
				// absent.
				RallazoXmlTools.ReadAttribute(node_spectrum, "Color", out Spectrum_ColorName);

				var node_title = RallazoXmlTools.FindNode(node_root, "Title", false);
				RallazoXmlTools.ReadAttribute(node_title, "Version", out double version_title);

				RallazoXmlTools.ReadAttribute(node_title, "Show", out Title_Show);
				RallazoXmlTools.ReadAttribute(node_title, "UseDefault", out Title_Default);
				RallazoXmlTools.ReadAttribute(node_title, "ShowDate", out Title_Date);
				RallazoXmlTools.ReadAttribute(node_title, "ShowObserver", out Title_Observer);
				RallazoXmlTools.ReadAttribute(node_title, "ShowInstrument", out Title_Instrument);
				RallazoXmlTools.ReadAttribute(node_title, "DateFormat", out Title_DateFormat);
				RallazoXmlTools.ReadAttribute(node_title, "CustomTitle", out Title_Custom);

				var node_axis = RallazoXmlTools.FindNode(node_root, "Axis", false);
				RallazoXmlTools.ReadAttribute(node_axis, "Version", out double version_axis);

				var node_axis_horiz = RallazoXmlTools.FindNode(node_axis, "Horizontal", false);
				RallazoXmlTools.ReadAttribute(node_axis_horiz, "Version", out double version_axis_horiz);

				RallazoXmlTools.ReadAttribute(node_axis_horiz, "UseCustomMin", out HorizontalAxisRange_IsCustomMin);
				RallazoXmlTools.ReadAttribute(node_axis_horiz, "UseCustomMax", out HorizontalAxisRange_IsCustomMax);
				RallazoXmlTools.ReadAttribute(node_axis_horiz, "CustomMin", out HorizontalAxisRange_CustomMin);
				RallazoXmlTools.ReadAttribute(node_axis_horiz, "CustomMax", out HorizontalAxisRange_CustomMax);
				// Enum attributes are read into a temporary int and assigned only when the read
				// reports success, so a missing attribute keeps the field's current value, unlike
				// the out-to-field reads.
				if (RallazoXmlTools.ReadAttribute(node_axis_horiz, "MajorLineStyle", out int lineStyle1)) {
					HorizontalAxis_MajorLinesStyle = (LineStyle)lineStyle1;
				}
				if (RallazoXmlTools.ReadAttribute(node_axis_horiz, "MinorLineStyle", out int lineStyle2)) {
					HorizontalAxis_MinorLinesStyle = (LineStyle)lineStyle2;
				}
				RallazoXmlTools.ReadAttribute(node_axis_horiz, "IsVisible", out HorizontalAxis_IsVisible);
				RallazoXmlTools.ReadAttribute(node_axis_horiz, "AreTicksVisible", out HorizontalAxis_AreTickesVisible);
				RallazoXmlTools.ReadAttribute(node_axis_horiz, "Legend", out HorizontalAxis_Legend);
				RallazoXmlTools.ReadAttribute(node_axis_horiz, "Units", out HorizontalAxis_Units);

				var node_axis_vert = RallazoXmlTools.FindNode(node_axis, "Vertical", false);
				RallazoXmlTools.ReadAttribute(node_axis_vert, "Version", out double version_axis_vert);

				RallazoXmlTools.ReadAttribute(node_axis_vert, "UseCustomMin", out VerticalAxisRange_IsCustomMin);
				RallazoXmlTools.ReadAttribute(node_axis_vert, "UseCustomMax", out VerticalAxisRange_IsCustomMax);
				RallazoXmlTools.ReadAttribute(node_axis_vert, "CustomMin", out VerticalAxisRange_CustomMin);
				RallazoXmlTools.ReadAttribute(node_axis_vert, "CustomMax", out VerticalAxisRange_CustomMax);
				// Uses the plural spelling written by Save for the vertical axis; see the
				// horizontal reads for the singular form.
				if (RallazoXmlTools.ReadAttribute(node_axis_vert, "MajorLinesStyle", out int lineStyle3)) {
					VerticalAxis_MajorLinesStyle = (LineStyle)lineStyle3;
				}
				if (RallazoXmlTools.ReadAttribute(node_axis_vert, "MinorLinesStyle", out int lineStyle4)) {
					VerticalAxis_MinorLinesStyle = (LineStyle)lineStyle4;
				}
				RallazoXmlTools.ReadAttribute(node_axis_vert, "IsVisible", out VerticalAxis_IsVisible);
				RallazoXmlTools.ReadAttribute(node_axis_vert, "AreTicksVisible", out VerticalAxis_AreTickesVisible);
				RallazoXmlTools.ReadAttribute(node_axis_vert, "Legend", out VerticalAxis_Legend);
				RallazoXmlTools.ReadAttribute(node_axis_vert, "Units", out VerticalAxis_Units);

				var node_lines = RallazoXmlTools.FindNode(node_root, "Lines", false);
				RallazoXmlTools.ReadAttribute(node_lines, "Version", out double version_lines);

				RallazoXmlTools.ReadAttribute(node_lines, "Show", out Lines_Show);

				var node_lines_list = RallazoXmlTools.FindNode(node_lines, "LineList", false);

				// Existing lines are discarded before reading, so a successful load replaces the
				// list rather than appending to it. If node_lines_list were null, the ChildNodes
				// access below would throw, the catch would return false, and the list would be
				// left empty.
				Lines_List.Clear();
				// Every child node is offered to a fresh definition, and only those whose ReadXml
				// returns true are kept, so unreadable or non-line children are skipped without
				// failing the load.
				foreach (XmlNode node in node_lines_list.ChildNodes) {
					var line = new SpectrumChartCreationLineDefinition();
					if (line.ReadXml(node)) {
						Lines_List.Add(line);
					}
				}

				var node_spectrum2d = RallazoXmlTools.FindNode(node_root, "Spectrum2D", false);
				RallazoXmlTools.ReadAttribute(node_spectrum2d, "Version", out double version_spectrum2d);

				RallazoXmlTools.ReadAttribute(node_spectrum2d, "Show", out Spectrum2d_Show);
				// The integer is cast straight back to Spectrum2dColorType, so its meaning follows
				// the enum numbering at the time of loading.
				if (RallazoXmlTools.ReadAttribute(node_spectrum2d, "ColorType", out int colortype)) {
					Spectrum2d_ColorType = (Spectrum2dColorType)colortype;
				}
				RallazoXmlTools.ReadAttribute(node_spectrum2d, "RemoveContinuum", out Spectrum2D_ContinuumCorrection);
				RallazoXmlTools.ReadAttribute(node_spectrum2d, "Accentuation", out Spectrum2D_IntensityAccentuation);
				RallazoXmlTools.ReadAttribute(node_spectrum2d, "Height", out Spectrum2D_Height);
				RallazoXmlTools.ReadAttribute(node_spectrum2d, "VerticalPosition", out Spectrum2D_VerticalPosition);
				RallazoXmlTools.ReadAttribute(node_spectrum2d, "IsBackground", out Spectrum2D_IsBackground);
				RallazoXmlTools.ReadAttribute(node_spectrum2d, "Opacity", out Spectrum2D_Opacity);

				var node_miscellaneous = RallazoXmlTools.FindNode(node_root, "Miscellaneous", false);
				RallazoXmlTools.ReadAttribute(node_miscellaneous, "Version", out double version_miscellaneous);

				RallazoXmlTools.ReadAttribute(node_miscellaneous, "ShowSignature", out Miscellaneous_ShowSignature);
				RallazoXmlTools.ReadAttribute(node_miscellaneous, "PngTransparentBackground", out Miscellaneous_TransparentPngBackground);

				var node_export = RallazoXmlTools.FindNode(node_root, "Export", false);
				RallazoXmlTools.ReadAttribute(node_export, "Version", out double version_export);

				RallazoXmlTools.ReadAttribute(node_export, "UseCustomFilename", out Export_UseCustomFilename);
				RallazoXmlTools.ReadAttribute(node_export, "CustomFilename", out Export_CustomFilename);
				RallazoXmlTools.ReadAttribute(node_export, "UseCustomChartWidth", out Export_UseCustomChartWidth);
				RallazoXmlTools.ReadAttribute(node_export, "CustomChartWidth", out Export_CustomChartWidth);
				RallazoXmlTools.ReadAttribute(node_export, "UseCustomChartHeight", out Export_UseCustomChartHeight);
				RallazoXmlTools.ReadAttribute(node_export, "CustomChartHeight", out Export_CustomChartHeight);
				RallazoXmlTools.ReadAttribute(node_export, "CreatePNG", out Export_Format_PNG);
				RallazoXmlTools.ReadAttribute(node_export, "CreatePDF", out Export_Format_PDF);
				RallazoXmlTools.ReadAttribute(node_export, "CreateSVG", out Export_Format_SVG);

				return true;

			} catch (Exception) {
				// Any exception, whether from a missing or malformed file or from a null node,
				// becomes false, possibly after some fields were already overwritten.
				return false;
			}
		}

	}
}
