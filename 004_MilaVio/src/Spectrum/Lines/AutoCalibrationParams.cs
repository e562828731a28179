/*
 * Keeps one shared library of lamp line lists, built on the first read of INSTANCE. Load reads
 * CONFIG_FILENAME through ReadXml, and when it returns false SetDefaults fills the library with
 * six sets built from the arrays below. Save writes the current sets back through WriteXml;
 * nothing in this class writes the file except Save, so a fallback to the defaults is not saved by
 * itself. The name constants serve both as library keys and as set names, and GetLinesProcessType
 * maps any such name back to its instrument by its prefix.
 */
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
		/// <summary>
		/// Names of the default sets. SetDefaults uses each one both as the key and as the LinesSet
		/// name. GetLinesProcessType maps a name back to its instrument by prefix, so "ALPY" and
		/// "ALPYH" both give Alpy600.
		/// </summary>
		public static readonly string ALPY = "ALPY";
		public static readonly string ALPY_H = "ALPYH";
		public static readonly string ALPY_ABSOLUTE_THRESHOLD = "ALPY_AbsoluteThreshold";
		public static readonly string LISA = "LISA";
		public static readonly string UVEX = "UVEX";
		public static readonly string ESHEL = "eShel";
		public static readonly string WHOPPSHEL = "Whoppshel";

		/// <summary>
		/// As a static readonly field, this path is computed once, when the class is first used, so
		/// RallazoConfig.INSTANCE is read at that moment. A later change of the user context folder
		/// does not move the file that Load and Save use.
		/// </summary>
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

		// Lines of the thorium-argon lamp of the echelle spectrographs, from the ThAr list of IRAF (noao/lib/linelists/thar.dat):
		// lines with no neighbour of that list within two resolution elements at R 11000, the most isolated ones, up to
		// three in each quarter of the central free spectral range of each order of the eShel (30-52) and Whoppshel
		// (48-84) default ranges: at least 9 an order.
		static readonly double[] THAR = {
			4023.3378, 4024.8025, 4027.0091, 4039.8648, 4045.9654, 4047.4815, 4048.2876, 4057.9412, 4059.2529, 4067.4507,
			4070.2383, 4073.8563, 4074.642, 4083.4688, 4086.5205, 4091.3476, 4096.0759, 4100.3414, 4102.6177, 4110.826,
			4112.7545, 4118.4893, 4124.0403, 4129.5116, 4132.7533, 4135.48, 4138.0406, 4151.1453, 4154.7205, 4156.5166,
			4158.5905, 4159.6599, 4165.7661, 4174.4396, 4179.9601, 4181.8836, 4182.9342, 4187.141, 4194.9318, 4198.317,
			4200.6745, 4207.6122, 4210.9232, 4217.4308, 4218.6649, 4222.6373, 4223.4403, 4233.2873, 4237.2198, 4239.7873,
			4255.2373, 4256.2537, 4259.3619, 4267.5191, 4269.0639, 4269.9426, 4275.1596, 4286.2285, 4287.0808, 4288.6688,
			4293.7698, 4297.3066, 4302.5261, 4303.9892, 4311.7994, 4320.1264, 4327.7145, 4335.3379, 4339.8716, 4340.8954,
			4346.4367, 4350.2717, 4351.2719, 4359.3719, 4365.9301, 4369.8756, 4372.49, 4378.1768, 4388.1014, 4388.968,
			4397.9149, 4408.8828, 4409.8991, 4418.4157, 4423.7202, 4424.8373, 4426.0011, 4428.5536, 4430.9963, 4445.0338,
			4450.804, 4452.5655, 4460.5574, 4461.5278, 4470.9906, 4481.8107, 4483.3468, 4489.6645, 4492.1007, 4493.3337,
			4502.9268, 4506.473, 4507.8339, 4517.0352, 4519.2592, 4537.6426, 4540.999, 4542.0513, 4553.8376, 4567.2403,
			4576.7405, 4577.5822, 4581.1732, 4584.3671, 4598.7627, 4600.8717, 4604.6529, 4613.6044, 4617.9065, 4622.1209,
			4627.298, 4631.7617, 4633.7657, 4643.5566, 4644.7072, 4654.0057, 4657.9012, 4664.9704, 4668.1716, 4672.4372,
			4673.6609, 4678.2352, 4694.0914, 4698.2248, 4702.3161, 4708.294, 4710.8238, 4717.3905, 4732.0532, 4734.0458,
			4735.9058, 4737.9172, 4745.3375, 4752.4141, 4757.2196, 4761.1101, 4768.0578, 4773.241, 4778.294, 4779.7286,
			4790.4373, 4800.1724, 4802.6714, 4808.1337, 4809.614, 4817.0206, 4826.7004, 4828.6596, 4829.7973, 4837.4121,
			4838.3546, 4842.1676, 4856.2756, 4863.1724, 4872.9169, 4874.3645, 4894.9551, 4904.7516, 4907.2093, 4917.822,
			4919.8157, 4929.086, 4929.985, 4936.7746, 4945.4587, 4946.6637, 4947.5752, 4963.1881, 4970.0785, 4972.1597,
			4982.4875, 4983.5324, 4989.3086, 4997.8189, 5002.0972, 5013.1647, 5023.7084, 5035.3375, 5036.7284, 5043.5145,
			5055.3473, 5057.9866, 5059.8611, 5081.4462, 5095.0639, 5098.0432, 5109.7331, 5115.0448, 5122.4995, 5128.4897,
			5133.1051, 5134.746, 5136.121, 5151.612, 5154.243, 5158.6041, 5168.9225, 5170.2227, 5180.7209, 5190.872,
			5202.0087, 5207.8015, 5209.7246, 5211.2305, 5213.3492, 5231.1597, 5247.6547, 5250.8727, 5258.3602, 5260.1041,
			5274.1188, 5286.887, 5289.8974, 5291.8163, 5296.2787, 5315.2278, 5320.7699, 5322.8988, 5337.0154, 5340.4982,
			5343.5812, 5362.5751, 5365.4705, 5370.7096, 5381.3709, 5386.6107, 5388.0507, 5397.516, 5410.7687, 5415.5226,
			5424.0079, 5429.1048, 5449.4788, 5455.1524, 5458.9676, 5467.1704, 5470.7591, 5480.8907, 5484.1467, 5494.3306,
			5498.1841, 5504.3018, 5514.8731, 5521.7532, 5535.971, 5537.5563, 5547.1339, 5551.3719, 5564.2011, 5567.9986,
			5574.9153, 5577.6845, 5590.1127, 5602.863, 5604.5154, 5615.3195, 5630.2969, 5633.295, 5635.8792, 5650.7043,
			5660.6594, 5663.042, 5677.0529, 5679.005, 5681.9001, 5696.3904, 5698.2937, 5700.9176, 5715.7244, 5727.7103,
			5729.9823, 5736.0297, 5739.5196, 5753.0265, 5760.5508, 5777.4006, 5779.8352, 5789.6451, 5792.4304, 5804.1412,
			5812.9725, 5822.7933, 5826.2722, 5834.2633, 5842.05, 5857.4491, 5860.3103, 5863.7184, 5879.1265, 5891.451,
			5899.8441, 5902.6021, 5916.7282, 5918.9442, 5932.4274, 5940.5653, 5948.7991, 5960.7806, 5964.4723, 5968.3199,
			5969.7373, 5991.0071, 5996.6297, 5998.9987, 6018.9934, 6023.2242, 6035.1923, 6046.8977, 6055.5937, 6061.5361,
			6073.1036, 6081.2433, 6090.4482, 6101.7251, 6105.6351, 6107.5337, 6127.416, 6129.5458, 6133.8143, 6150.683,
			6157.0878, 6178.4315, 6191.9053, 6198.2227, 6203.4925, 6215.9383, 6224.5272, 6226.3697, 6248.4055, 6250.4858,
			6261.4181, 6271.5444, 6274.1166, 6289.4882, 6296.8722, 6298.9027, 6310.8101, 6335.406, 6342.8595, 6346.1209,
			6362.2518, 6364.8937, 6371.9436, 6384.7169, 6403.0128, 6406.4462, 6418.3703, 6428.7733, 6431.555, 6455.2647,
			6467.6754, 6471.2131, 6483.0825, 6485.3759, 6490.7372, 6512.3639, 6531.3418, 6534.6056, 6542.0498, 6545.7186,
			6554.1603, 6569.6322, 6580.2299, 6588.5396, 6600.7311, 6613.374, 6632.0837, 6646.5407, 6658.6774, 6666.3588,
			6668.8163, 6687.5207, 6700.7499, 6711.2521, 6722.8899, 6738.18, 6746.1355, 6751.4267, 6766.6117, 6791.2351,
			6795.7982, 6798.4868, 6800.4645, 6815.6123, 6832.8927, 6839.2949, 6846.479, 6874.753, 6879.5824, 6882.8114,
			6900.7632, 6920.0394, 6925.0094, 6951.4776, 6960.25, 6965.4307, 6969.2976, 6981.0831, 6989.6553, 6996.7573,
			7007.0961, 7032.931, 7036.2831, 7045.797, 7064.4515, 7077.369, 7084.169, 7086.7044, 7100.5144, 7140.4617,
			7142.331, 7150.2844, 7212.6896, 7225.1099, 7233.5365, 7250.5895, 7265.1724, 7270.6636, 7305.4043, 7311.7159,
			7335.5772, 7376.8772, 7380.4263, 7402.2521, 7440.4933, 7455.208, 7458.7541, 7487.9738, 7503.8691, 7518.7824,
			7549.3138, 7589.3151, 7598.2054 };

		/// <summary>
		/// Stays null until the first read of INSTANCE.
		/// </summary>
		private static AutoCalibrationParams s_instance = null;

		/// <summary>
		/// The library is created on its first read and then shared. Any later Load, SetDefaults or
		/// Save call through it changes the same object for every caller.
		/// </summary>
		public static AutoCalibrationParams INSTANCE
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new AutoCalibrationParams();
					// Load returns false when the file is missing, when reading or parsing throws,
					// or when ReadXml reports failure. In each of these cases the shipped lists
					// replace whatever was read.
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
			// Clearing first means that no set already present stays beside the defaults. That
			// includes one left by a Load that returned false.
			Clear();
			Add(ALPY, new LinesSet(ALPY, ERallazoProcessType.Alpy600, ARNE));
			// The Balmer list is registered under the same Alpy600 type as the argon-neon list, so
			// this instrument has two sets.
			Add(ALPY_H, new LinesSet(ALPY_H, ERallazoProcessType.Alpy600, BALMER));
			Add(LISA, new LinesSet(LISA, ERallazoProcessType.Lisa, ARNE_LISA));
			Add(UVEX, new LinesSet(UVEX, ERallazoProcessType.Uvex, ARNE));
			// eShel and Whoppshel are given the same THAR array.
			Add(ESHEL, new LinesSet(ESHEL, ERallazoProcessType.eShel, THAR));
			Add(WHOPPSHEL, new LinesSet(WHOPPSHEL, ERallazoProcessType.Whoppshel, THAR));
		}

		/// <summary>
		/// Instrument a line list belongs to, found from its name (e.g. "ALPY_ang" is an Alpy list).
		/// </summary>
		public static ERallazoProcessType GetLinesProcessType(string name)
		{
			// A null name becomes "", which matches no prefix and gives Unknown. Upper-casing
			// makes the match case-insensitive: "eShel_2" becomes "ESHEL_2", which gives eShel. No
			// prefix below begins another, so the order of the tests does not change the result.
			string n = (name ?? "").ToUpperInvariant();
			if (n.StartsWith("ALPY")) return ERallazoProcessType.Alpy600;
			if (n.StartsWith("LISA")) return ERallazoProcessType.Lisa;
			if (n.StartsWith("UVEX")) return ERallazoProcessType.Uvex;
			if (n.StartsWith("ESHEL")) return ERallazoProcessType.eShel;
			if (n.StartsWith("WHOPPSHEL")) return ERallazoProcessType.Whoppshel;
			return ERallazoProcessType.Unknown;
		}

		/// <summary>
		/// Returns true only when the file exists, parses as XML, and ReadXml accepts it. A missing
		/// file gives false without a log entry. Any exception is logged and also gives false, so
		/// callers never see it thrown.
		/// </summary>
		public bool Load()
		{
			try
			{
				if (!File.Exists(CONFIG_FILENAME))
				{
					return false;
				}
				XmlDocument doc = new XmlDocument();
				// A malformed file throws here, and the catch below turns that into a logged
				// false.
				doc.Load(CONFIG_FILENAME);
				return ReadXml(doc);
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.LineCalib_ReadError, e.Message));
				return false;
			}
		}

		/// <summary>
		/// The document is saved even when WriteXml returns false. In that case the file on disk is
		/// replaced, but the method still reports false. An exception, for example from a folder
		/// that does not exist, is logged and gives false.
		/// </summary>
		public bool Save()
		{
			try
			{
				XmlDocument doc = RallazoXmlTools.CreateXmlDoc();
				bool ok = WriteXml(doc);
				// An existing file at this path is overwritten.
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
