/*
 * Base for a spectrum source read from a file. The constructor loads the file into Spectrum and
 * derives a wavelength scale factor, and SaveResponse writes a response next to that file.
 * Subclasses supply the name and the scaling. ExponentialScaleConverter maps a stored exponent to
 * its displayed exponential value and back.
 */
using MilaVio.Img;
using System;
using System.Globalization;
using System.IO;
using System.Windows.Controls;
using System.Windows.Data;

namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
	/// <summary>
	/// Интерфейс для класса, предоставляющего информацию из источника эталонного/исходного спектра
	/// </summary>
	abstract class ResponseEditorSource : IResponseEditorSourceData
	{
		private string m_filename = "";

		public abstract string Name { get; }

		public RallazoImageProcess Spectrum { get; }
		public abstract RallazoImageProcess ScaleSpectrum(RallazoImageProcess spectrum);
		public event EventHandler Updated;

		/// <summary>
		/// Для нормализации одного спектра относительно другого эти спектры нужно масштабировать
		/// </summary>
		public double ScaleCoefficientLambda { get; private set; }
		/// <summary>
		/// Both bounds are get-only and stay NaN.
		/// </summary>
		public double LowBound { get; } = double.NaN;
		public double HighBound { get; } = double.NaN;

		public bool SaveResponse(RallazoImageProcess response, out string filename)
		{
			System.IO.FileInfo fi = new System.IO.FileInfo(m_filename);
			// Replaces the extension with a suffix, e.g. star.fits becomes star_IR.fit in the same
			// folder.
			filename = fi.FullName.Substring(0, fi.FullName.Length - fi.Extension.Length) + "_IR.fit";
			return response.Save(filename, true);
		}

		public ResponseEditorSource(string filename)
		{
			m_filename = filename;
			RallazoImageProcess ip = new RallazoImageProcess();
			// On a failed load Spectrum stays null and the scale factor is set to 1.
			if (!ip.Load(filename, true))
			{
				ScaleCoefficientLambda = 1;
				return;
			}
			Spectrum = ip;
			// This is the midpoint of the wavelength range, e.g. 4000 and 7000 Å give 5500.
			ScaleCoefficientLambda = (ip.PixelLambdaStart_Angstrom + ip.PixelLambdaEnd_Angstrom) / 2;
		}

		public UserControl GetUserControl()
		{
			return new UC_Source_File();
		}
	}

	[ValueConversion(typeof(double), typeof(double))]
	public class ExponentialScaleConverter : IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			// This matches ComputeSingle, which smooths with Math.Exp of the stored coefficient.
			return Math.Exp((double)value);
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			// Converting back takes the natural logarithm, keeping the fractional part,
			// e.g. 33.1 gives about 3.5.
			return Math.Log((double)value);
		}
	}
}
