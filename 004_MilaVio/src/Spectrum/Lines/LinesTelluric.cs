/*
 * Describes atmospheric O2 and H2O absorption bands and cuts fixed wavelength segments for them
 * out of a spectrum image.
 */
using MilaVio.Img;

namespace MilaVio.Spectrum.Lines
{
	public class LinesTelluric : LinesSet
	{
		public static readonly SpectralLine[] TELLURIC_LINES = {
			new SpectralLine(6940, "O2 absorption [6867 - 6944] - Fraunhofer B"),
			new SpectralLine(7275, "H2O absorption [7168 - 7394]"),
			new SpectralLine(7639, "O2 absorption [7594 - 7684] - Fraunhofer A (7593,70)"),
		};

		/// <summary>
		/// These widths pair with TELLURIC_LINES by index.
		/// </summary>
		public static readonly double[] TELLURIC_LINES_WIDTH = {200, 250, 120};

		public LinesTelluric()
		{
			// Assigns the shared static array, not a copy.
			Lines = TELLURIC_LINES;
		}

		public RallazoImageProcess RemoveLines(RallazoImageProcess p_img)
		{
			RallazoImageProcess img = new RallazoImageProcess(p_img);
			// Each segment is the matching line ± half its width, so 6940 ± 100 gives 6840 to
			// 7040.
			img.RemoveSegment(6840, 7040);
			img.RemoveSegment(7150, 7400);
			img.RemoveSegment(7579, 7699);
			return img;
		}

		public static RallazoImageProcess Remove(RallazoImageProcess p_img)
		{
			LinesTelluric lines = new LinesTelluric();
			return lines.RemoveLines(p_img);
		}
	}
}
