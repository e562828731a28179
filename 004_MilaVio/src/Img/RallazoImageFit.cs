using FITS;
using MiscUtil;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Tools.Isis;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.IO;

namespace MilaVio.Img {
	public class RallazoImageFit<T> : RallazoImage_Base<T> where T : struct {
		#region Properties and fields
		/// <summary>
		/// The header that will accompany the image, with additional/complementary information
		/// As such, the image structure shoud be fully defined in the DATA member variable.
		/// </summary>
		public FitsHeader m_header = new FitsHeader();

		/// <summary>
		/// Definitions of constants related to the various available libraries for FITS file handling
		/// </summary>
		private FitsSource m_fitsSource {
			get {
				return RallazoConfig.INSTANCE.FitsLib;
			}
		}
		#endregion

		/// <summary>
		/// Start copying the content of a another RallazoImageFit
		/// </summary>
		/// <param name="p_src">The source image</param>
		public override void CopyFrom(RallazoImage_Base<T> p_src) {
			base.CopyFrom(p_src);
			RallazoImageFit<T> fitImage = p_src as RallazoImageFit<T>;
			// A source that is not an RallazoImageFit keeps this header unchanged, and only the
			// base data is copied.
			if(null != fitImage) { // allright, user can cast it since he gave the <T> in the first place! ;)
				m_header.CopyFrom(fitImage.m_header);
			}
		}

		public void CopyHeaderBasics(FitsHeader source_header) {
			FitsKey key;
			if(source_header.GetKey("DATE-OBS", out key)) {
				m_header.SetKey("DATE-OBS", key.KEYVAL_STR);
			}
			if(source_header.GetKey("DATE-END", out key)) {
				m_header.SetKey("DATE-END", key.KEYVAL_STR);
			}
			if(source_header.GetKey("EXPTIME", out key)) {
				m_header.SetKey("EXPTIME", key.KEYVAL_DOUBLE);
			}
			else {
				// EXPOSURE is read only when EXPTIME is absent, and it is stored under EXPTIME.
				if(source_header.GetKey("EXPOSURE", out key)) {
					m_header.SetKey("EXPTIME", key.KEYVAL_DOUBLE);
				}
			}
			if(source_header.GetKey("CCD-TEMP", out key)) {
				m_header.SetKey("CCD-TEMP", key.KEYVAL_DOUBLE);
			}
		}

		#region Miscellaneous
		/// <summary>
		/// Exceptions raised while building the FileInfo, such as an invalid path, are logged and
		/// reported as false.
		/// </summary>
		public bool Save(string filename, bool overwrite = true, bool append = false) {
			try {
				return Save(new FileInfo(filename), overwrite, append);
			}
			catch(Exception e) {
				// we want this operation to fail silently, the calling code
				// is expected to know what it is doing.
				RallazoLogger.LogInfo(string.Format(RallazoStrings.RallazoImageFit_Save_Error, filename, e.Message), LogLevel.Basic);
				return false;
			}
		}

		public bool ExportDAT(string filename) {
			try {
				using(StreamWriter sw = new StreamWriter(filename, false)) {
					// Only single-row images are written. For any other Height the file is still
					// created or truncated with no content, and true is returned.
					if(Height == 1) { // only handling spectra for now
						sw.WriteLine("# spectrum");
						for(int idx = 0; idx < Width; idx++) {
							// The wavelength is computed linearly from start and step, e.g. start
							// 6500 and step 0.2 gives 6500.4 at idx 2.
							double lambda = this.PixelLambdaStart_Angstrom + this.PixelLambdaStep_Angstrom * idx;
							double data = Operator.Convert<T, double>(DATA[idx]);
							sw.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", lambda, data));
						}
					}
				}
			}
			catch {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Saves the image into a FITS file
		/// </summary>
		/// <param name="filename">relative or complete filename</param>
		/// <param name="overwrite">if true, target file will be overwritten</param>
		/// <returns>true on successfull save</returns>
		public bool Save(FileInfo fileinfo, bool overwrite, bool append = false) {
			bool success = true;
			if(!overwrite && fileinfo.Exists) {
				RallazoLogger.LogWarning(string.Format(RallazoStrings.PageAcquisition_SaveToFile_OverwriteError, fileinfo.Name), LogLevel.Basic);
				success = false;
			}
			else {
				try {
					m_header.SetKey(new FitsKey("SWCREATE", "Privito v" + RallazoConfig.INSTANCE.RallazoVersion));
					// The axis keys are rewritten on every save so the header matches the current
					// Width and Height; NAXIS2 is only written when Height > 1.
					m_header.SetKey(new FitsKey("NAXIS", Height > 1 ? 2 : 1, ""));
					m_header.SetKey(new FitsKey("NAXIS1", Width, ""));
					if(Height > 1) {
						m_header.SetKey(new FitsKey("NAXIS2", Height, ""));
					}
					// A NaN calibration is not written, so any CDELT1/CRVAL1 already in the header
					// is kept.
					if(!double.IsNaN(PixelLambdaStep_Angstrom)) {
						m_header.SetKey("CDELT1", PixelLambdaStep_Angstrom);
					}
					if(!double.IsNaN(PixelLambdaStart_Angstrom)) {
						m_header.SetKey("CRVAL1", PixelLambdaStart_Angstrom);
					}
					// The ISIS writer is only chosen for 2D images; 1D spectra skip it and go to
					// CSharpFITS unless the Rallazo writer is configured.
					if(m_fitsSource == FitsSource.ISIS && Height > 1) {
						success = SaveFIT_ISIS(fileinfo, overwrite);
					}
					else if(m_fitsSource == FitsSource.Rallazo) {
						success = SaveFIT_RALLAZO(fileinfo, overwrite, append);
					}
					// The CSharpFITS writer is the last resort whenever the configured writer
					// fails or none matched.
					if(!success) {
						RallazoLogger.LogInfo("using CSHarpFITIO for " + fileinfo.Name, LogLevel.Basic);
						success = CSharpFitsMgr<T>.Save(this, fileinfo, overwrite);
					}
				}
				catch(Exception e) {
					RallazoLogger.LogError(string.Format(RallazoStrings.RallazoImageFit_Save_Error, fileinfo.FullName, e.Message), LogLevel.Basic, true);
					success = false;
				}
			}
			return success;
		}
		#endregion

		#region generic data Export ; Save FITS
		public virtual bool Export(FileInfo p_FileInfo, EnumFileEncodingFormat p_inFormat, bool p_inOverwrite) {
			RallazoLogger.LogError("Non FITS file save is not implemented", LogLevel.Basic, true);
			return false;
		}

		protected bool SaveFIT_ISIS(FileInfo p_FileInfo, bool p_inOverwrite) {
			try {
				FileFITS fileFits = new FileFITS();
				// Pixel types wider than 32 bits are narrowed to float and written with wavelength
				// calibration; narrower types are written as a 32-bit 2D image with bscale 1 and
				// bzero 0.
				if(Math.Abs(GetBitsPerPixel()) > 32) {
					FileFITS.FITS header = new FileFITS.FITS();
					// Exposure_ms is divided by 1000, so EXPTIME is in seconds, e.g. 1500 ms gives
					// 1.5.
					header.exptime = Exposure_ms / 1000d;
					header.cdelt1 = PixelLambdaStep_Angstrom;
					header.crval1 = PixelLambdaStart_Angstrom;
					header.naxis = 2;
					header.naxis1 = Width;
					header.naxis2 = Height;

					float[] data = new float[DATA.Length];
					for(int i = DATA.Length; (i--) != 0;) {
						data[i] = Operator.Convert<T, float>(DATA[i]);
					}
					fileFits.writeFits_Bess(p_FileInfo.FullName, data, header);
				}
				else {
					FileFITS.FITS_2D header = new FileFITS.FITS_2D();
					header.bscale = 1;
					header.bzero = 0;
					header.exptime = Exposure_ms / 1000d;
					IsisImage isisImage = this.CreateIsisImage();
					fileFits.writeFits32(p_FileInfo.FullName, isisImage, header);
				}

			}
			catch(Exception e) {
				RallazoLogger.LogError(string.Format(RallazoStrings.RallazoImageAcq_Export_error, p_FileInfo.FullName, e.Message), LogLevel.Basic, true);
				return false;
			}
			return true;
		}
		#endregion


		#region generic Load data
		/// <summary>
		/// Saves the image into a FITS file using RALLAZO FITS handler
		/// </summary>
		/// <param name="fileinfo"></param>
		/// <param name="p_inOverwrite"></param>
		/// <returns></returns>
		protected virtual bool SaveFIT_RALLAZO(FileInfo p_FileInfo, bool p_inOverwrite, bool p_append) {
			return false;
		}

		protected virtual bool LoadFIT_RALLAZO(string p_inFilename, int indexHDU = 1) {
			return false;
		}

		/// <summary>
		/// Load FITS from a byte array
		/// </summary>
		/// <param name="data">FITS bytes</param>
		/// <param name="identifier">Identifier, not really used</param>
		/// <param name="indexHDU">0 based HDU index, if 0 then automatically get the first HDU with NAXIS > 0</param>
		/// <returns></returns>
		protected virtual bool LoadFIT_RALLAZO(byte[] data, string identifier, int indexHDU = 1) {
			return false;
		}

		protected bool LoadFIT_ISIS(string p_inFilename) {
			FileFITS fileFits = new FileFITS();
			FileFITS.FITS_2D header;
			IsisImage isisImage;
			if(fileFits.LoadImage(p_inFilename, out isisImage, out header)) {
				FillFromIsisImage(isisImage);
				return true;
			}
			return false;
		}

		public bool Load(string p_inFilename, int indexHDU) {
			return Load(p_inFilename, indexHDU, true);
		}
		public bool Load(string p_inFilename, bool traceError = true) {
			return Load(p_inFilename, 1, traceError);
		}

		public bool Load(byte[] data, int hdu_index, string identifier) {
			return LoadFIT_RALLAZO(data, identifier, hdu_index);
		}

		public bool Load(string filename, int indexHDU, bool traceError) {
			bool success = true;
			// The header is reset before the existence check, so a failed load still discards the
			// previous header.
			m_header = new FitsHeader();
			FileInfo fi = new FileInfo(filename);
			if(!fi.Exists) {
				if(traceError) {
					RallazoLogger.LogInfo(string.Format(RallazoStrings.ImageFits_notfound, filename, LogLevel.Basic, false));
				}
				return false;
			}
			// The extension match is case-sensitive, so any other spelling goes to the FITS
			// branch.
			if(fi.Extension == ".dat") {
				// load spectrum with intensity then optionnally a w,i,r list of intensities at specific equivalent width
				List<double> wavelengths = new List<double>(1500);
				List<double> data = new List<double>(1500);
				FitsReader cfits = new FitsReader();
				if(!cfits.OpenStream(filename)) {
					return false;
				}
				using(StreamReader sr = new StreamReader(cfits.Stream)) {
					try {
						while(!sr.EndOfStream) {
							double val1;
							double val2;
							string[] fields = sr.ReadLine().Split(new char[] { ' ', '\t' });
							if(RallazoConvert.TryParse(fields[0], out val1)) {
								wavelengths.Add(val1);
								// A line whose first field parses keeps its wavelength even when
								// the intensity does not parse; 0 is stored instead, so both lists
								// stay the same length.
								if(RallazoConvert.TryParse(fields[1], out val2)) {
									data.Add(val2);
								}
								else {
									data.Add(0);
								}
							}
						}
					}
					catch(Exception) { }
					sr.Close();
				}
				cfits.Close();
				Init(data.Count, 1);
				for(int i = 0; i < data.Count; i++) {
					DATA[i] = Operator.Convert<double, T>(data[i]);
				}
				PixelLambdaStart_Angstrom = wavelengths.Count > 0 ? wavelengths[0] : 0;
				// The step comes from the first two wavelengths only, so the spacing is assumed to
				// be uniform. With 4000.0 then 4000.5 the step is 0.5; a single line or a zero
				// step falls back to 1, so CDELT1 is never 0.
				PixelLambdaStep_Angstrom = wavelengths.Count > 1 ? wavelengths[1] - wavelengths[0] : 1;
				if(PixelLambdaStep_Angstrom == 0)
					PixelLambdaStep_Angstrom = 1;
				m_header.SetKey(new FitsKey("CRVAL1", PixelLambdaStart_Angstrom, ""));
				m_header.SetKey(new FitsKey("CDELT1", PixelLambdaStep_Angstrom, ""));
			}
			else {
				bool usingIsis = false;
				switch(m_fitsSource) {
					case FitsSource.ISIS: usingIsis = LoadFIT_ISIS(filename); break;
					case FitsSource.Rallazo: usingIsis = LoadFIT_RALLAZO(filename, indexHDU); break;
				}
				// Any failure of the configured reader, or a source with no case here, falls back
				// to CSharpFITS, and the method then returns that loader's result.
				if(!usingIsis) {
					if(m_fitsSource != FitsSource.CSharpFitsIO) {
						RallazoLogger.LogInfo("FIT read failed, using CSharpFITIO for " + filename, LogLevel.Basic, false);
					}
					return CSharpFitsMgr<T>.Load(this, filename, traceError);
				}
			}
			return success;
		}

		public override bool Crop(RallazoAreaInt area) {
			// The header is only touched after the base crop succeeds, so a rejected area leaves
			// the crop keys as they were.
			if(!base.Crop(area)) {
				return false;
			}
			// Only a non-zero left or top offset is recorded, so a crop starting at the origin
			// leaves the header unchanged. The stored value is the offset plus one.
			if(area.Left > 0) {
				FitsKey key;
				if(m_header.GetKey("CROP_X", out key)) {
					// An existing CROP_X is incremented by this crop's Left and stored back,
					// so successive crops accumulate; e.g. a stored 11 followed by a crop at Left
					// = 4 stores 15.
					m_header.SetKey("CROP_X", key.KEYVAL_INT += area.Left);
				}
				else {
					m_header.SetKey("CROP_X", area.Left + 1);
				}
			}
			if(area.Top > 0) {
				FitsKey key;
				if(m_header.GetKey("CROP_Y", out key)) {
					m_header.SetKey("CROP_Y", key.KEYVAL_INT += area.Top);
				}
				else {
					m_header.SetKey("CROP_Y", area.Top + 1);
				}
			}
			return true;
		}
		#endregion
	}
}
