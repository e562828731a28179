using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Observation.Process;
using MilaVio.Resources.Localization;

namespace MilaVio.Spectrum.Lines
{
	/// <summary>
	/// Library of the calibration lamp line lists, indexed by name. It is kept in the user context
	/// folder; when that file is missing or unreadable the lists shipped with the program are used.
	/// Wavelengths are in angstroms, in air.
	/// </summary>
	public class AutoCalibrationParams : LinesSets
	{
		public static readonly string ALPY = "ALPY";
		public static readonly string ALPY_H = "ALPYH";
		public static readonly string ALPY_ABSOLUTE_THRESHOLD = "ALPY_AbsoluteThreshold";
		public static readonly string LISA = "LISA";
		public static readonly string UVEX = "UVEX";
		public static readonly string ESHEL = "eShel";
		public static readonly string WHOPPSHEL = "Whoppshel";

		public static readonly string CONFIG_FILENAME = Path.Combine(RallazoConfig.INSTANCE.UserContextFolder.FullName, "CalibrationLines.xml");

		// Argon and neon lamp (Alpy, LISA and UVEX calibration modules). Ar I 8014.79 is left out: 8.6 Å from
		// 8006.16, it merges with it at these modules' resolution.
		static readonly double[] ARNE = {
			3948.98, 4044.42, 4158.59, 4200.67, 4259.36, 4300.10, 4345.17, 4510.73, 4702.32,
			5330.78, 5400.56, 5852.49, 5881.90, 5944.83, 5975.53, 6029.99, 6074.34, 6096.16,
			6143.06, 6163.59, 6217.28, 6266.49, 6304.79, 6334.43, 6382.99, 6402.25, 6506.53,
			6532.88, 6598.95, 6678.28, 6717.04, 6929.47, 6965.43, 7032.41, 7067.22, 7147.04,
			7173.94, 7245.17, 7272.94, 7383.98, 7438.90, 7503.87, 7635.11, 7723.76, 7948.18,
			8006.16, 8115.31, 8264.52, 8424.65, 8521.44 };

		// LISA's range ends at 8000 Å.
		static readonly double[] ARNE_LISA = Array.FindAll(ARNE, l => l < 8000);

		// Hydrogen Balmer series, H-alpha to H9.
		static readonly double[] BALMER = { 3835.39, 3889.05, 3970.08, 4101.75, 4340.47, 4861.33, 6562.80 };

		// Lines of the thorium-argon lamp of the echelle spectrographs: argon (Ar II in the blue, Ar I in the red), and
		// thorium and argon lines in the reference orders' ranges (eShel 34 and 50: 6507-6701 and 4445-4535 Å;
		// Whoppshel 52 and 80: 6473-6599 and 4222-4275 Å).
		static readonly double[] THAR = {
			4226.9876, 4228.158, 4237.220, 4251.1846, 4259.3619, 4266.2864, 4272.1689,
			4348.06, 4426.00, 4448.879, 4474.7594, 4481.8107, 4493.3337, 4502.9268, 4510.7332, 4519.2592, 4522.323,
			4545.05, 4579.35, 4609.57, 4657.90, 4726.87, 4735.91, 4764.87,
			4806.02, 4847.81, 4879.86, 4965.08, 5009.33, 5062.04,
			6483.0825, 6531.3418, 6538.112, 6554.1603, 6583.906, 6588.5396, 6591.4845, 6604.8534, 6619.9458,
			6632.0837, 6643.6976, 6662.2686, 6677.2817, 6965.43, 7067.22, 7147.04,
			7272.94, 7383.98, 7503.87, 7514.65, 7635.11, 7723.76, 7948.18, 8006.16, 8014.79,
			8103.69, 8115.31, 8264.52, 8408.21, 8424.65, 8521.44 };

		private static AutoCalibrationParams s_instance = null;

		public static AutoCalibrationParams INSTANCE
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new AutoCalibrationParams();
					if (!s_instance.Load())
					{
						s_instance.SetDefaults();
					}
				}
				return s_instance;
			}
		}

		/// <summary>
		/// Replaces the library with the line lists shipped with the program.
		/// </summary>
		public void SetDefaults()
		{
			Clear();
			Add(ALPY, new LinesSet(ALPY, ERallazoProcessType.Alpy600, ARNE));
			Add(ALPY_H, new LinesSet(ALPY_H, ERallazoProcessType.Alpy600, BALMER));
			Add(LISA, new LinesSet(LISA, ERallazoProcessType.Lisa, ARNE_LISA));
			Add(UVEX, new LinesSet(UVEX, ERallazoProcessType.Uvex, ARNE));
			Add(ESHEL, new LinesSet(ESHEL, ERallazoProcessType.eShel, THAR));
			Add(WHOPPSHEL, new LinesSet(WHOPPSHEL, ERallazoProcessType.Whoppshel, THAR));
		}

		/// <summary>
		/// Instrument a line list belongs to, found from its name (e.g. "ALPY_ang" is an Alpy list).
		/// </summary>
		public static ERallazoProcessType GetLinesProcessType(string name)
		{
			string n = (name ?? "").ToUpperInvariant();
			if (n.StartsWith("ALPY")) return ERallazoProcessType.Alpy600;
			if (n.StartsWith("LISA")) return ERallazoProcessType.Lisa;
			if (n.StartsWith("UVEX")) return ERallazoProcessType.Uvex;
			if (n.StartsWith("ESHEL")) return ERallazoProcessType.eShel;
			if (n.StartsWith("WHOPPSHEL")) return ERallazoProcessType.Whoppshel;
			return ERallazoProcessType.Unknown;
		}

		public bool Load()
		{
			try
			{
				if (!File.Exists(CONFIG_FILENAME))
				{
					return false;
				}
				XmlDocument doc = new XmlDocument();
				doc.Load(CONFIG_FILENAME);
				return ReadXml(doc);
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.LineCalib_ReadError, e.Message));
				return false;
			}
		}

		public bool Save()
		{
			try
			{
				XmlDocument doc = RallazoXmlTools.CreateXmlDoc();
				bool ok = WriteXml(doc);
				doc.Save(CONFIG_FILENAME);
				return ok;
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.LineCalib_SaveError, e.Message));
				return false;
			}
		}
	}
}
