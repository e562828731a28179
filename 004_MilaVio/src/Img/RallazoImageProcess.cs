/*
 * Holds a spectrum or image as double samples and carries out the processing steps on it. Files
 * are loaded and saved through FitsReader and FitsWriter, and GetImageAcq converts the samples to
 * an integer acquisition image. Pixels map linearly to wavelength through
 * PixelLambdaStart_Angstrom and PixelLambdaStep_Angstrom, and most spectral methods depend on that
 * mapping. ApplyCalibrationX resamples with a polynomial to create the mapping, and the cropping,
 * segment, filter, division and response methods rely on it afterwards. Some methods edit DATA in
 * place and update matching m_header keys, while others return a copy made with the copy
 * constructor. Static helpers combine whole frame sets into a per-pixel median or a
 * dark-subtracted flat.
 */
using FITS;
using MiscUtil;
using MilaVio.Common.Log;
using MilaVio.Common.Tools.Isis;
using MilaVio.Resources.Localization;
using System;
using System.IO;
using System.Windows;

namespace MilaVio.Img
{

	/// <summary>
	/// Specialises the generic FIT image to double samples. DATA is laid out row by row, with index
	/// x + Width*y, which is the layout FlipHorizontally and Bin assume.
	/// </summary>
	public class RallazoImageProcess : RallazoImageFit<double>
	{
		public RallazoImageProcess() { }

		/// <summary>
		/// Init takes the geometry from the acquisition image and must allocate DATA at least as
		/// long as the source before its samples are copied in and widened to double.
		/// </summary>
		public RallazoImageProcess(RallazoImageAcq p_imgBase)
		{
			Init(p_imgBase);
			p_imgBase.DATA.CopyTo(DATA, 0);
		}
		public RallazoImageProcess(RallazoImageProcess p_imgBase)
		{
			CopyFrom(p_imgBase);
		}

		/// <summary>
		/// FITS marks floating-point samples with a negative BITPIX, so the base value's sign is
		/// flipped.
		/// </summary>
		public override int GetBitsPerPixel()
		{
			return -base.GetBitsPerPixel();
		}

		protected override bool LoadFIT_RALLAZO(string p_inFilename, int indexHDU = 1)
		{
			double[] data;

			// m_header is assigned through the out argument even when loading fails, while DATA is
			// left unchanged on failure.
			if (!FITS.FitsReader.LoadImage_double(p_inFilename, indexHDU, out data, out m_header))
				return false;

			this.DATA = data;
			FillFromFits(data, m_header);

			return true;
		}

		protected override bool SaveFIT_RALLAZO(FileInfo p_FileInfo, bool p_inOverwrite, bool p_append)
		{
			// An existing file is kept, and false is returned, unless overwriting was requested.
			if (p_FileInfo.Exists && !p_inOverwrite)
				return false;

			return FITS.FitsWriter.Write(p_FileInfo.FullName, m_header, DATA, p_append);
		}

		/// <summary>
		/// Each sample is truncated toward zero by the int cast, so 3.9 becomes 3 and -1.5 becomes
		/// -1. Colour layers go through Operator.Convert instead.
		/// </summary>
		public RallazoImageAcq GetImageAcq()
		{
			RallazoImageAcq img = new RallazoImageAcq();
			img.Init(this);

			img.m_header.CopyFrom(m_header);
			int k = DATA.Length;
			// Colour layers are allocated only when this image has them, with the same sample
			// count.
			if (COLOR_LAYER.HasColorLayer)
				img.COLOR_LAYER.Alloc(k);

			while (k-- != 0)
			{
				img.DATA[k] = (int)DATA[k];
				if (COLOR_LAYER.HasColorLayer)
				{
					img.COLOR_LAYER.LAYER_RED[k] = Operator.Convert<double, int>(COLOR_LAYER.LAYER_RED[k]);
					img.COLOR_LAYER.LAYER_GREEN[k] = Operator.Convert<double, int>(COLOR_LAYER.LAYER_GREEN[k]);
					img.COLOR_LAYER.LAYER_BLUE[k] = Operator.Convert<double, int>(COLOR_LAYER.LAYER_BLUE[k]);
				}

			}
			return img;
		}

		/// <summary>
		/// Evaluates the polynomial sum of arCoefs[i]*val^i, with arCoefs[0] as the constant term.
		/// With coefficients [4000, 2] and val 10 it gives 4020.
		/// </summary>
		private double ComputeWavelenght(double val, double[] arCoefs)
		{
			double ret = 0;
			for (int i = 0; i < arCoefs.Length; i++)
				ret += arCoefs[i] * Math.Pow(val, i);
			return ret;
		}

		/// <summary>
		/// The result can fall outside [0, Width). Math.Round rounds midpoints to even: with start
		/// 4000 and step 2, 4005 Å gives 2.5, which rounds to pixel 2.
		/// </summary>
		public int GetPixelIndexForLambda(double wavelength)
		{
			return (int)Math.Round((wavelength - PixelLambdaStart_Angstrom) / PixelLambdaStep_Angstrom, 0);
		}

		public double GetValueForWaveLength(double waveLength, int median_filter_width_ang = 0)
		{
			// Floor and ceiling give the two neighbouring pixels, which are the same pixel when
			// the wavelength falls exactly on one. Both are clamped, and nothing is indexed before
			// the empty check.
			int pixel_left = (int)Math.Floor((waveLength - PixelLambdaStart_Angstrom) / PixelLambdaStep_Angstrom);
			int pixel_right = (int)Math.Ceiling((waveLength - PixelLambdaStart_Angstrom) / PixelLambdaStep_Angstrom);

			if (pixel_left < 0) pixel_left = 0;
			if (pixel_left >= DATA.Length) pixel_left = DATA.Length - 1;
			if (pixel_right < 0) pixel_right = 0;
			if (pixel_right >= DATA.Length) pixel_right = DATA.Length - 1;

			if (DATA.Length == 0)
				return 1;

			if (median_filter_width_ang == 0)
				return (DATA[pixel_left] + DATA[pixel_right]) / 2;

			// The median window runs from halfkern pixels left of pixel_left to halfkern pixels
			// right of pixel_right, clamped to the data. With width 10 Å and step 2, halfkern is
			// 2; for pixels 10 and 11 it covers 8..13, six values, and tmp[3] is returned.
			int halfkern = (int)(median_filter_width_ang / PixelLambdaStep_Angstrom) / 2;
			int clLeft = Math.Max(pixel_left - halfkern, 0);
			int kernWidth = Math.Min(pixel_right + halfkern, DATA.Length - 1) - clLeft + 1;
			double[] tmp = new double[kernWidth];
			for (int i = 0; i < kernWidth; i++)
				tmp[i] = DATA[i + clLeft];
			Array.Sort(tmp);
			return tmp[kernWidth / 2];
		}

		/// <summary>
		/// Exact inverse of GetPixelIndexForLambda, without rounding.
		/// </summary>
		public double GetWaveLengthForPixel(int pixel)
		{
			return PixelLambdaStart_Angstrom + pixel * PixelLambdaStep_Angstrom;
		}

		/// <summary>
		/// a holds five polynomial coefficients a[0]..a[4] that map a pixel to a wavelength, so
		/// callers must supply at least five. ApplyCalibrationX pads shorter arrays. The new step
		/// is a quarter of the linear term, and the new start is the polynomial at pixel 1. With a
		/// = [4000, 2, 0, 0, 0], the step is 0.5 and the start is 4002.
		/// </summary>
		public bool Isis_ResampleX(double[] a, bool p_inSpline)
		{
			double[] data_input = new double[DATA.Length];
			double[,] data_output = new double[1, 1];

			DATA.CopyTo(data_input, 0);

			try
			{
				double dl = a[1] / 4.0f;
				if (dl <= 0.0)
					return false;

				double xc = 1;
				double l0;
				l0 = a[4] * xc * xc * xc * xc + a[3] * xc * xc * xc + a[2] * xc * xc + a[1] * xc + a[0];

				RallazoIsisProcessing.pic2data3_raw(data_input, ref data_output, a[4], a[3], a[2], a[1], a[0], l0, dl, p_inSpline);

				// The new width is the column count of the output array, its total length divided
				// by its row count.
				this.Width = data_output.Length / data_output.GetLength(0);
				this.DATA = new double[Width];
				m_header.SetKey(new FitsKey("NAXIS1", Width));

				// The axis is now wavelength, so the pixel sizes are cleared and the header is
				// given a linear wavelength axis whose reference pixel 1 sits at the new start.
				PixelSizeWidth_mm = 0;
				PixelSizeHeight_mm = 0;
				PixelLambdaStart_Angstrom = l0;
				PixelLambdaStep_Angstrom = dl;

				m_header.SetKey("CRVAL1", PixelLambdaStart_Angstrom);
				m_header.SetKey("CDELT1", PixelLambdaStep_Angstrom);
				m_header.SetKey("BSS_VHEL", 0d);
				m_header.SetKey("CRPIX1", 1);
				m_header.SetKey("CTYPE1", "Wavelength");
				m_header.SetKey("CUNIT1", "Angstrom");

				int i = this.Width;
				// Row 1 of the output is copied backwards into the freshly allocated DATA.
				while (i-- != 0)
					DATA[i] = data_output[1, i];

				return true;
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.RallazoImageProcess_ResampleX_Error, e.Message));
				return false;
			}
		}

		/// <summary>
		/// Needs at least a constant and a linear term. Shorter arrays are zero-padded to five
		/// coefficients, so [4000, 2] becomes [4000, 2, 0, 0, 0]. Terms after the fifth are never
		/// read.
		/// </summary>
		public bool ApplyCalibrationX(double[] p_calibCoef, bool p_useSpline)
		{
			if (p_calibCoef.Length < 2)
			{
				RallazoLogger.LogError(RallazoStrings.RallazoImageProcess_ApplyCalibrationX_NotEnoughCoeff);
				return false;
			}

			if (p_calibCoef.Length < 5)
			{
				double[] tmp = new double[5];
				for (int i = 0; i < p_calibCoef.Length; i++)
					tmp[i] = p_calibCoef[i];
				// Padding builds a new array, so the caller's coefficients are not modified.
				p_calibCoef = tmp;
			}

			bool ok = false;
			// A coefficient set whose only non-zero term is the constant is rejected here.
			// Isis_ResampleX further rejects any linear term that is not positive.
			for (int i = 1; i < p_calibCoef.Length; i++)
			{
				if (p_calibCoef[i] != 0)
				{
					ok = true;
					break;
				}
			}

			if (ok)
			{
				if (Isis_ResampleX(p_calibCoef, p_useSpline))
					return true;
			}
			else
			{
				RallazoLogger.LogError(RallazoStrings.RallazoImageProcess_ApplyCalibrationX_invalidCoef);
				return false;
			}

			return false;
		}

		private double ComputePixel(double pctStart, out double pctEnd, ref int srcCol, int dstCol, double[] p_arCoefs)
		{
			double ret = 0;
			double wlStart = ComputeWavelenght(srcCol + pctStart, p_arCoefs);
			double wlEnd = Math.Round(wlStart + 1);

			double wlSrc;

			double wlPrevSrc;
			wlPrevSrc = wlSrc = wlStart;

			while (wlSrc < wlEnd && srcCol < DATA.Length - 1)
			{
				wlPrevSrc = wlSrc;
				wlSrc = ComputeWavelenght(++srcCol, p_arCoefs);
				if (wlSrc < wlEnd)
				{
					ret += DATA[srcCol - 1] * (1 - pctStart);
					pctStart = 0;
				}
			}
			pctEnd = (wlSrc - wlPrevSrc) / (1 - wlPrevSrc) - pctStart;
			ret += DATA[srcCol - 1] * pctEnd;

			return ret;
		}

		/// <summary>
		/// Divides this spectrum by the response over the two spectra's common wavelength range and
		/// multiplies by the response's overall mean, which keeps the original level. Both must
		/// have the same non-zero step. Example: this spans 4000–4100 and the response 4050–4200
		/// with step 1, giving b=4050, e=4100, 50 output pixels, indexSpect 50 and indexRI 0.
		/// </summary>
		public bool ComputeRI(RallazoImageProcess p_imgRI, out RallazoImageProcess p_outImgRes)
		{
			p_outImgRes = new RallazoImageProcess();
			if (DATA.Length == 0)
				return false;

			if (PixelLambdaStep_Angstrom == 0 || p_imgRI.PixelLambdaStep_Angstrom == 0)
			{
				RallazoLogger.LogWarning(RallazoStrings.RallazoImageProcess_ComputeRI_CalibrationMissing_Start);
				return false;
			}

			if (PixelLambdaStep_Angstrom != p_imgRI.PixelLambdaStep_Angstrom)
			{
				RallazoLogger.LogWarning(RallazoStrings.RallazoImageProcess_ComputeRI_CalibrationMissing_Step);
				return false;
			}

			double b = Math.Max(this.PixelLambdaStart_Angstrom, p_imgRI.PixelLambdaStart_Angstrom);
			double e = Math.Min(this.PixelLambdaEnd_Angstrom, p_imgRI.PixelLambdaEnd_Angstrom);
			p_outImgRes.Init(Math.Max((int)((e - b) / this.PixelLambdaStep_Angstrom), 0), 1);
			p_outImgRes.PixelLambdaStart_Angstrom = b;
			p_outImgRes.PixelLambdaStep_Angstrom = this.PixelLambdaStep_Angstrom;

			double[] spect = this.DATA;
			double[] RI = p_imgRI.DATA;
			double[] ret = p_outImgRes.DATA;

			double mRI = 0;
			// The mean is taken over the whole response, not just the overlap. A zero response
			// sample yields an infinite or NaN value, since this is double division.
			for (int i = 0; i < RI.Length; i++)
				mRI += RI[i];
			mRI /= RI.Length;

			int indexRI = (int)((b - p_imgRI.PixelLambdaStart_Angstrom) / p_imgRI.PixelLambdaStep_Angstrom);
			int indexSpect = (int)((b - this.PixelLambdaStart_Angstrom) / this.PixelLambdaStep_Angstrom);

			for (int i = 0; i < ret.Length; i++)
				ret[i] = spect[i + indexSpect] * mRI / RI[i + indexRI];

			return true;
		}

		/// <summary>
		/// Keeps the pixels from low up to, but not including, high, with both indices clamped to
		/// [0, Width]. With start 4000, step 2 and width 100, a bound of 4010–4050 keeps pixels
		/// 5..24 and moves the start to 4010. If high is below low, nothing is kept.
		/// </summary>
		public void Bound(double low, double high)
		{
			int pixStart = Math.Min(Math.Max(GetPixelIndexForLambda(low), 0), Width);
			int newWidth = Math.Max(Math.Min(Math.Max(GetPixelIndexForLambda(high), 0), Width) - pixStart, 0);
			double[] val = new double[newWidth];
			int i;
			for (i = 0; i < newWidth && i + pixStart < this.DATA.Length; i++)
				val[i] = DATA[i + pixStart];
			this.DATA = val;
			this.Width = i;
			PixelLambdaStart_Angstrom += PixelLambdaStep_Angstrom * pixStart;
			m_header.SetKey(new FitsKey("CRVAL1", PixelLambdaStart_Angstrom));
		}

		/// <summary>
		/// Fits a smoothing spline and evaluates it at the same wavelengths, returning a copy.
		/// Fewer than two pixels gives an empty image, not a copy.
		/// </summary>
		public RallazoImageProcess Smooth_Spline(double p_flattenCoef)
		{
			RallazoImageProcess ret = new RallazoImageProcess();

			int length = this.Width;
			if (length < 2)
				return new RallazoImageProcess();

			// The tables are 1-based for MathLib.interpol_spline, so element 0 is left unused.
			double[] rootTables_x = new double[length + 1];
			double[] rootTables_y = new double[length + 1];
			double[] rootTables_w = new double[length + 1];
			double[] ytabs = new double[length + 1];
			double[] ytabs2 = new double[length + 1];
			// The smoothing weight grows with the length: a coefficient of 1000 over 500 pixels
			// gives 20.
			double w = p_flattenCoef * length / 25000;
			double l = PixelLambdaStart_Angstrom;
			for (int i = 0; i < length; i++)
			{
				rootTables_x[i + 1] = l + PixelLambdaStep_Angstrom * i;
				rootTables_y[i + 1] = rootTables_x[i + 1];
				ytabs[i + 1] = DATA[i];
				rootTables_w[i + 1] = 1;
			}

			MathLib.interpol_spline(1, length, rootTables_x, ytabs, rootTables_w, w, length, rootTables_y, ytabs2);
			ret = new RallazoImageProcess(this);
			for (int i = 0; i < length; i++)
				ret.DATA[i] = ytabs2[i + 1];

			return ret;
		}

		public RallazoImageProcess Filter_Median(double width)
		{
			// A zero width becomes 0.1; cast to pixels without calibration this gives 0, so the
			// window is raised to one pixel below.
			if (width == 0)
				width = 0.1;

			// The width is in ångströms when calibrated and in pixels otherwise, so 10 Å at a step
			// of 3 gives 3 pixels.
			int w_pix = (int)width;
			if (HasCalibration)
				w_pix = (int)Math.Floor(width / PixelLambdaStep_Angstrom);
			if (w_pix < 1)
				w_pix = 1;


			RallazoImageProcess ret = new RallazoImageProcess(this);
			double[] tmp = new double[w_pix];
			int half = w_pix / 2;
			// Each window spans i-half to i-half+w_pix-1, so an even width of 4 covers i-2..i+1.
			// Near the edges the window is truncated, and count/2 picks the upper middle of an
			// even count.
			for (int i = 0; i < Width; i++)
			{
				int count = 0;
				int jCount = 0;
				for (int j = 0; j < w_pix; j++)
				{
					int index = i - half + j;
					if (index < 0 || index >= Width)
						continue;
					tmp[jCount++] = DATA[index];
					count++;
				}
				Array.Sort(tmp, 0, count);
				double val = tmp[count / 2];
				ret.DATA[i] = val;
			}

			return ret;
		}

		public void RemoveLine(double line_ang, double lineWidth_ang)
		{
			// The removed segment is centred on the line.
			RemoveSegment(line_ang - lineWidth_ang / 2, line_ang + lineWidth_ang / 2);
		}

		/// <summary>
		/// Replaces pixels [start_pix, end_pix) with a straight line ending at the value of
		/// end_pix, which itself is kept. If start_pix is 0, the line is flat at the end value.
		/// Example: pixel 10 = 5 and pixel 20 = 15 give A=1, B=-5, so pixel 12 becomes 7. Reversed
		/// bounds change nothing.
		/// </summary>
		public void RemoveSegment(double start_ang, double end_ang)
		{
			int start_pix = Math.Min(Math.Max(0, GetPixelIndexForLambda(start_ang)), DATA.Length - 1);
			int end_pix = Math.Min(Math.Max(0, GetPixelIndexForLambda(end_ang)), DATA.Length - 1);
			if (start_pix == end_pix)
				return;

			double start_val = start_pix == 0 ? DATA[end_pix] : DATA[start_pix];
			double end_val = end_pix == DATA.Length ? DATA[start_pix] : DATA[end_pix];
			double A = (end_val - start_val) / (end_pix - start_pix);
			double B = end_val - A * end_pix;
			for (int i = start_pix; i < end_pix; i++)
				DATA[i] = A * i + B;
		}

		/// <summary>
		/// Keeps only the pixels before the wavelength. The start wavelength is unchanged, so
		/// CRVAL1 is not touched.
		/// </summary>
		public void CutFrom(double wavelength)
		{
			int pix = GetPixelIndexForLambda(wavelength);
			if (pix < 0)
				pix = 0;

			if (pix >= DATA.Length)
				return;

			double[] vals = new double[pix];
			for (int i = 0; i < pix; i++)
				vals[i] = DATA[i];
			this.DATA = vals;
			this.Width = pix;
		}

		/// <summary>
		/// Keeps the pixels from the wavelength onward, always at least one. With start 4000, step
		/// 2 and 100 pixels, cutting to 4010 keeps 95 pixels starting at 4010.
		/// </summary>
		public void CutTo(double wavelength)
		{
			if (DATA.Length == 0)
				return;

			int pix = GetPixelIndexForLambda(wavelength);
			if (pix < 0)
				return;
			if (pix >= Width)
				pix = Width - 1;

			// The new width is the number of pixels copied.
			int newWidth = Width - pix;
			double[] vals = new double[newWidth];

			for (int i = pix; i < Width; i++)
				vals[i - pix] = DATA[i];
			this.DATA = vals;
			this.Width = newWidth;

			// This must run before the start is reassigned, because the new start is computed from
			// the old one.
			PixelLambdaStart_Angstrom = GetWaveLengthForPixel(pix);
			m_header.SetKey(new FitsKey("CRVAL1", PixelLambdaStart_Angstrom));
		}

		/// <summary>
		/// A NaN intensity means the measured endpoint pixel is used. A supplied intensity replaces
		/// that endpoint with a value from predictVal, which is built from the two wavelengths and
		/// intensities and evaluated at the pixel's wavelength.
		/// </summary>
		public void RemoveSegment(double start_ang, double end_ang, double start_intensity, double end_intensity)
		{
			if (DATA.Length == 0)
				return;

			int pix_start = GetPixelIndexForLambda(start_ang);
			int pix_end = GetPixelIndexForLambda(end_ang);

			int start_pix = Math.Min(Math.Max(0, pix_start), DATA.Length - 1);
			int end_pix = Math.Min(Math.Max(0, pix_end), DATA.Length - 1);
			if (start_pix == end_pix)
				return;

			// An endpoint lying outside the spectrum starts as NaN. It stays NaN only if no
			// intensity was given for it, and that sends the call to CutTo or CutFrom below.
			double val_start = (pix_start < 0 ? Double.NaN : DATA[start_pix]);
			double val_end = (pix_end >= DATA.Length ? Double.NaN : DATA[end_pix]);
			Common.Tools.RallazoLinearFunction predictVal = new Common.Tools.RallazoLinearFunction(start_ang, end_ang,
				start_intensity, end_intensity);
			if (!Double.IsNaN(start_intensity))
				val_start = predictVal.Get(GetWaveLengthForPixel(start_pix));
			if (!Double.IsNaN(end_intensity))
				val_end = predictVal.Get(GetWaveLengthForPixel(end_pix));

			// start_ang < 0 et start_intensity > 0
			// -> Cut jusqu'à 'end_ang'
			if (Double.IsNaN(val_start))
			{
				// decalage linéaire entre [0 ; end_pix]
				CutTo(end_ang);
				return;
			}

			// end_ang >= width et end_intensity > 0
			// -> Cut depuis start_ang
			if (Double.IsNaN(val_end))
			{
				// decalage linéaire entre [start_pix ; width]
				CutFrom(start_ang);
				return;
			}

			// Les deux pixels dont on a besoin sont dans le spectre
			// -> Decalage linéaire
			Common.Tools.RallazoLinearFunction shiftVal = new Common.Tools.RallazoLinearFunction(start_pix, end_pix, val_start,
				val_end);
			for (int i = start_pix; i < end_pix; i++)
				DATA[i] = shiftVal.Get(i);
		}

		/// <summary>
		/// Both spectra's wavelength axes go to divise_spectre2, which reports the usable index
		/// range i1..i2. Afterwards DATA is cropped to that range from the array as it stands after
		/// the call.
		/// </summary>
		public bool Divide(RallazoImageProcess p_divisor)
		{
			double[] divVal = p_divisor.RetrieveXAxisValues();
			double[] divedVal = this.RetrieveXAxisValues();

			// Dividing by or into an empty spectrum is logged and reported as success, with no
			// change.
			if (p_divisor.Width == 0 || Width == 0)
			{
				RallazoLogger.LogError("Cannot divide spectrum with a 0 length spectrum", LogLevel.Expert);
				return true;
			}
			try
			{
				int i1, i2;
				IsisProcessing.divise_spectre2(DATA, divedVal, p_divisor.DATA, divVal, false, out i1, out i2);

				if (i2 - i1 != this.Width - 1)
				{
					double[] src = DATA;
					// Example: i1=3 and i2=97 on 100 pixels give 95 pixels, with the start set to
					// the wavelength at index 3, and both NAXIS1 and CRVAL1 are updated.
					this.Width = i2 - i1 + 1;
					m_header.SetKey(new FitsKey("NAXIS1", Width));
					DATA = new double[Width];
					if (Width == 0)
						return true;

					int i = 0;
					PixelLambdaStart_Angstrom = divedVal[i1];
					m_header.SetKey(new FitsKey("CRVAL1", PixelLambdaStart_Angstrom));
					while (i1 <= i2)
						DATA[i++] = src[i1++];
				}
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.RallazoImageProcess_Divide_Error, e.Message), LogLevel.Basic, true);
				return false;
			}

			return true;
		}

		/// <summary>
		/// A copy with the same geometry and every sample set to 1, which leaves a spectrum
		/// unchanged when used as a divisor.
		/// </summary>
		public RallazoImageProcess CreateNeutralResponse()
		{
			RallazoImageProcess neutral = new RallazoImageProcess(this);
			for (int i = 0; i < neutral.DATA.Length; i++)
			{
				neutral.DATA[i] = 1;
			}
			return neutral;
		}

		/// <summary>
		/// Scans from the last sample to the first. An empty image gives 0.
		/// </summary>
		public override double Max()
		{
			double max = 0;
			int width = DATA.Length - 1;
			if (width > 0)
				max = DATA[width];
			while (width-- > 0)
			{
				if (max < DATA[width])
					max = DATA[width];
			}
			return max;
		}

		/// <summary>
		/// Sorts each pixel across the frames with a partial bubble sort. Each pass moves smaller
		/// values toward the end, and ceil(n/2) passes fix the lower half, so index n/2 holds the
		/// median: the third of five. The input frames' DATA are reordered in place, and the result
		/// shares the middle frame's array. Exceptions are logged, and ret is still returned.
		/// </summary>
		public static RallazoImageProcess Median(RallazoImageProcess[] p_arImg)
		{
			RallazoImageProcess ret = new RallazoImageProcess();
			if (p_arImg.Length == 0)
				return ret;
			try
			{
				ret.CopyFrom(p_arImg[0]);
				int iterNum = (int)Math.Ceiling((double)p_arImg.Length / 2);

				for (int i = 0; i < iterNum; i++)
					for (int img = 0; img < p_arImg.Length - i - 1; img++)
					{
						double[] cur = p_arImg[img].DATA;
						double[] after = p_arImg[img + 1].DATA;

						int c1 = cur.Length;
						double tmp;
						while (c1-- != 0)
						{
							if (cur[c1] < after[c1])
							{
								tmp = cur[c1];
								cur[c1] = after[c1];
								after[c1] = tmp;
							}
						}
					}
				ret.DATA = p_arImg[p_arImg.Length / 2].DATA;
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.RallazoImage_Processtools_Median_Error, e.Message), LogLevel.Basic, true);
			}
			return ret;
		}

		/// <summary>
		/// Averages dark-subtracted frames per pixel. Only the first frame's length is checked
		/// against the dark.
		/// </summary>
		public static bool FlatMaster_ISIS(RallazoImageProcess[] p_arImg, RallazoImageProcess p_dark, out RallazoImageProcess p_outFlat)
		{
			p_outFlat = new RallazoImageProcess();
			if (p_arImg.Length == 0 || p_dark.DATA.Length != p_arImg[0].DATA.Length)
				return false;

			p_outFlat.Init(p_arImg[0]);

			double[] sum = new double[p_arImg[0].DATA.Length];
			double[] dark = p_dark.DATA;


			for (int img = 0; img < p_arImg.Length; img++)
			{
				double[] cur = p_arImg[img].DATA;
				int j = p_outFlat.DATA.Length;
				while (j-- != 0)
					sum[j] = sum[j] + (cur[j] - dark[j]);
			}

			int i = p_outFlat.DATA.Length;
			double[] resl = p_outFlat.DATA;
			// With IsisCheck the sum is cast to int and integer-divided, truncating; otherwise
			// Math.Round rounds halves to even. Over four frames, a sum of 19 gives 4 versus 5,
			// and 18 gives 4 either way.
			if (Config.RallazoConfig.INSTANCE.IsisCheck)
			{
				while (i-- != 0)
					resl[i] = (int)sum[i] / p_arImg.Length;
			}
			else
			{
				while (i-- != 0)
					resl[i] = Math.Round(sum[i] / p_arImg.Length);
			}

			return true;
		}

		/// <summary>
		/// Averages the given spectrum over this image's wavelength range and passes that mean to
		/// Div on a copy. If the range is not inside the spectrum, or the mean is zero, the copy is
		/// returned as it was.
		/// </summary>
		public RallazoImageProcess Scale(RallazoImageProcess spectrum)
		{
			int l1 = spectrum.GetPixelIndexForLambda(this.PixelLambdaStart_Angstrom);
			int l2 = spectrum.GetPixelIndexForLambda(this.PixelLambdaEnd_Angstrom);
			if (l1 > l2)
			{
				int l = l1;
				l1 = l2;
				l2 = l;
			}
			bool ok = true;
			if (l1 < 0)
				ok = false;
			else if (l2 > spectrum.Width)
				ok = false;

			double val = 1;
			if (ok)
			{
				if (l1 < 0)
					l1 = 0;
				if (l2 >= spectrum.Width)
					l2 = spectrum.Width - 1;

				double moy = 0;
				for (int i = l1; i <= l2; i++)
					moy += spectrum.DATA[i];
				val = moy / (l2 - l1 + 1);
			}

			RallazoImageProcess ret = new RallazoImageProcess(spectrum);
			if (val != 0)
				ret.Div(val);
			return ret;
		}


		/// <summary>
		/// Sums each binning×binning block into one pixel. The dimensions are floor-divided, so a
		/// 5×4 image binned by 2 becomes 2×2 and leftover edge pixels are dropped. Width and Height
		/// change only after the buffer is built, because source indexing uses the original Width.
		/// Header keys are rewritten only if already present.
		/// </summary>
		public void Bin(int binning)
		{
			int bufferWidth = this.Width / binning;
			int bufferHeight = this.Height / binning;
			double[] buffer = new double[bufferWidth * bufferHeight];

			for (int x = 0; x < bufferWidth; x++)
				for (int y = 0; y < bufferHeight; y++)
				{
					int indexPixSrc = y * bufferWidth + x;
					buffer[indexPixSrc] = 0;

					int top = y * binning;
					int left = x * binning;
					for (int l = top; l < top + binning; l++)
					{
						int src_index = l * Width + left;
						for (int c = 0; c < binning; c++)
						{
							try { buffer[indexPixSrc] += DATA[src_index++]; }
							catch { }
						}
					}
				}
			this.DATA = buffer;

			this.BinningX *= binning;
			this.BinningY *= binning;
			int ibuf;
			if (m_header.GetKey("BIN1", out ibuf))
				m_header.SetKey("BIN1", this.BinningX);
			if (m_header.GetKey("BIN2", out ibuf))
				m_header.SetKey("BIN2", this.BinningY);

			this.Width /= binning;
			this.Height /= binning;
			if (m_header.GetKey("NAXIS1", out ibuf))
				m_header.SetKey("NAXIS1", this.Width);
			if (m_header.GetKey("NAXIS2", out ibuf))
				m_header.SetKey("NAXIS2", this.Height);
		}

		public override void FlipVertically()
		{
			// Buffer.BlockCopy works in bytes, and 8 is the size of a double. Rows i and
			// Height-1-i are swapped, and an odd middle row stays put.
			int size = 8;
			double[] tmpBuffer = new double[Width];
			for (int i = 0; i < Height / 2; i++)
			{
				Buffer.BlockCopy(DATA, Width * i * size, tmpBuffer, 0, Width * size); // tmpBuffer = DATA[i]
				Buffer.BlockCopy(DATA, Width * (Height - i - 1) * size, DATA, Width * i * size, Width * size); // DATA[i] = DATA[height - i - 1]
				Buffer.BlockCopy(tmpBuffer, 0, DATA, Width * (Height - i - 1) * size, Width * size); // DATA[height - i - 1] = tmpBuffer
			}
			return;
		}

		/// <summary>
		/// Swaps columns x and Width-1-x in every row. An odd middle column stays put.
		/// </summary>
		public override void FlipHorizontally()
		{
			int mid = Width / 2;
			double tmp;
			for (int x = 0; x < mid; x++)
			{
				int widthMinusX = Width - x - 1;
				for (int y = 0; y < Height; y++)
				{
					tmp = DATA[x + Width * y];
					DATA[x + Width * y] = DATA[widthMinusX + Width * y];
					DATA[widthMinusX + Width * y] = tmp;
				}
			}
		}

		/// <summary>
		/// Adds sample by sample when the lengths match; otherwise it returns false and leaves the
		/// data unchanged. Wavelength alignment is not checked.
		/// </summary>
		public bool Add(RallazoImageProcess source)
		{
			if (source.DATA.Length != this.DATA.Length)
				return false;

			double[] data = source.DATA;

			int i = this.DATA.Length;
			while (i-- != 0)
				this.DATA[i] += data[i];
			return true;
		}
	}
}
