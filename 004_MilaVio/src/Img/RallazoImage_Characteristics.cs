/*
 * Describes an image without its pixels: size, physical pixel size, ADU capacity, data maximum,
 * linear wavelength calibration, exposure, binning and origin offset. FillFromFitsHeader reads
 * these values from FITS keywords. The two FillFromFits overloads call it and then derive DataMax
 * from the pixel data when the header has no DATAMAX. Duplicate copies each stored property into a
 * new record, and the image class's Init reads such a record. Unset doubles start as NaN, which
 * HasCalibration treats as uncalibrated.
 */
using FITS;
using MilaVio.Common.Units;

namespace MilaVio.Img
{
    public class RallazoImage_Characteristics
    {
        public override string ToString()
        {
            return $"Width:{Width} Height:{Height}";
        }
        public int Width { get; set; }
        public int Height { get; set; }

        public virtual int GetBitsPerPixel()
        {
            return 0;
        }
        public double PixelSizeWidth_mm { get; set; }
        public double PixelSizeHeight_mm { get; set; }
        public double MaxPixelAduCapacity { get; set; } = double.NaN;
        /// <summary>
        /// Computed value
        /// </summary>
        public double DataMax { get; set; } = double.NaN;
        #region Calibrated Images
        /// <summary>
        /// CRVAL1 // corrected angstrom value corresponding to CRPIX1
        /// </summary>
        public double PixelLambdaStart_Angstrom { get; set; } = double.NaN;
        /// <summary>
        /// Gives the wavelength just past the last column, start + step * Width. For example 3800 +
        /// 1.25 * 960 = 5000, and the last column itself is one step less, at 4998.75.
        /// </summary>
        public double PixelLambdaEnd_Angstrom
        {
            get
            {
                return this.PixelLambdaStart_Angstrom + (this.PixelLambdaStep_Angstrom * this.Width);
            }
        }
        /// <summary>
        /// CDELT1 
        /// compute by Lambda-end - Lambda start / Width 
        /// fr exemple: 5000-3800/ 960 = 1.25
        /// we could neither use crPix1, nor CRval1. The interesting value is CDELT1. It implies to check if lambda start and Lambda end interval is correct.
        /// in the example above, with CRPIX1 = 480, for pixel 0, lambda = 5000 - 480*1.25 = 3700 (3700 is an incorrect start lambda value in this case. the start lambda is equal to 3800)
        /// </summary>
        public double PixelLambdaStep_Angstrom { get; set; } = double.NaN;
        /// <summary>
        /// A start wavelength that is NaN, 0 or negative counts as uncalibrated. The step is not
        /// checked.
        /// </summary>
        public bool HasCalibration
        {
            get { return (!double.IsNaN(this.PixelLambdaStart_Angstrom) && this.PixelLambdaStart_Angstrom > 0); }
        }
        public int Exposure_ms { get; set; }
        #endregion
        /// <summary>
        /// Binning defaults to 1, so a record built without binning values describes 1 x 1 binning.
        /// </summary>
        public int BinningX { get; set; } = 1;
        public int BinningY { get; set; } = 1;
        public int OriginOffset_X { get; set; }
        public int OriginOffset_Y { get; set; }

        public RallazoImage_Characteristics()
        {
        }

        public RallazoImage_Characteristics Duplicate()
        {
            return new RallazoImage_Characteristics()
            {
                Width = this.Width,
                Height = this.Height,
                MaxPixelAduCapacity = this.MaxPixelAduCapacity,
                DataMax = this.DataMax,
                PixelSizeWidth_mm = this.PixelSizeWidth_mm,
                PixelSizeHeight_mm = this.PixelSizeHeight_mm,
                PixelLambdaStart_Angstrom = this.PixelLambdaStart_Angstrom,
                PixelLambdaStep_Angstrom = this.PixelLambdaStep_Angstrom,
                Exposure_ms = this.Exposure_ms,
                BinningX = this.BinningX,
                BinningY = this.BinningY,
                OriginOffset_X = this.OriginOffset_X,
                OriginOffset_Y = this.OriginOffset_Y,
                
            };
        }
        #region FITS maneuver

        /// <summary>
        /// Only keywords that are present overwrite fields, except Height.
        /// </summary>
        public void FillFromFitsHeader(FitsHeader header, out bool isDataMaxPresent)
        {
            FitsKey tmpKey;
            if(header.GetKey("NAXIS1", out tmpKey))
                this.Width = tmpKey.KEYVAL_INT;
            // Height is set to 1 when NAXIS is missing, NAXIS is 1 or NAXIS2 is absent, so a 1-D
            // spectrum becomes a one-row image.
            int naxisNb = 1;
            if (header.GetKey("NAXIS", out tmpKey))
                naxisNb = tmpKey.KEYVAL_INT;
            if (naxisNb > 1 && header.GetKey("NAXIS2", out tmpKey))
                this.Height = tmpKey.KEYVAL_INT;
            else
                this.Height = 1;
            isDataMaxPresent = false;
            if (header.GetKey("DATAMAX", out tmpKey))
            {
                isDataMaxPresent = true;
                this.DataMax = tmpKey.KEYVAL_DOUBLE;
            }
            if (header.GetKey("CRVAL1", out tmpKey))
            {
                this.PixelLambdaStart_Angstrom = tmpKey.KEYVAL_DOUBLE;
            }
            if (header.GetKey("CDELT1", out tmpKey))
            {
                this.PixelLambdaStep_Angstrom = tmpKey.KEYVAL_DOUBLE;
            }
            // EXPTIME takes precedence over EXPOSURE. Either value is multiplied by 1000 and
            // truncated, so 0.0015 becomes 1 ms.
            if (header.GetKey("EXPTIME", out tmpKey))
            {
                this.Exposure_ms = (int)(tmpKey.KEYVAL_DOUBLE * 1000);
            }
            else if (header.GetKey("EXPOSURE", out tmpKey))
            {
                this.Exposure_ms = (int)(tmpKey.KEYVAL_DOUBLE * 1000);
            }

            // BIN1 and BIN2 take precedence over XBINNING and YBINNING. If none is present, the
            // current binning is kept.
            if (header.GetKey("BIN1", out tmpKey))
                this.BinningX = tmpKey.KEYVAL_INT;
            else if (header.GetKey("XBINNING", out tmpKey))
                this.BinningX = tmpKey.KEYVAL_INT;

            if (header.GetKey("BIN2", out tmpKey))
                this.BinningY = tmpKey.KEYVAL_INT;
            else if (header.GetKey("YBINNING", out tmpKey))
                this.BinningY = tmpKey.KEYVAL_INT;

            // CROP_X and CROP_Y fill the origin offsets.
            if (header.GetKey("CROP_X", out tmpKey))
                this.OriginOffset_X = tmpKey.KEYVAL_INT;

            if (header.GetKey("CROP_Y", out tmpKey))
                this.OriginOffset_Y = tmpKey.KEYVAL_INT;
        }

        /// <summary>
        /// Reads the header first. Only when DATAMAX is absent does DataMax become the largest
        /// value in data, or 0 for an empty array. The scan starts from data[0], so all-negative
        /// data give their true maximum.
        /// </summary>
        public void FillFromFits(double[] data, FitsHeader header)
        {
            bool isDataMaxPresent;
            this.FillFromFitsHeader(header, out isDataMaxPresent);
            if (!isDataMaxPresent)
            {
                var max = 0d;
                if(data.Length > 0)
                {
                    max = data[0];
                    for(int i = 1; i < data.Length; ++i)
                    {
                        if (data[i] > max)
                            max = data[i];
                    }
                }
                this.DataMax = max;
            }
        }
        /// <summary>
        /// Integer form of the overload above. The int maximum is stored as a double in DataMax.
        /// </summary>
        public void FillFromFits(int[] data, FitsHeader header)
        {
            bool isDataMaxPresent;
            this.FillFromFitsHeader(header, out isDataMaxPresent);
            if (!isDataMaxPresent)
            {
                int max = 0;
                if (data.Length > 0)
                {
                    max = data[0];
                    for (int i = 1; i < data.Length; ++i)
                    {
                        if (data[i] > max)
                            max = data[i];
                    }
                }
                this.DataMax = max;
            }
        }

        #endregion
        #region Computed Methodes
        /// <summary>
        /// Compute the lambda value corresponding to each x coordinate of the image
        /// PixelLambdaStart_Angstrom must be setted
        /// </summary>
        /// <returns></returns>
        public double[] GetWavelengthValues()
        {
            var xAxisVals = new double[this.Width];
            for (int i = 0; i < this.Width; ++i)
            {
                // A NaN start or step, the defaults until set, makes every entry NaN.
                xAxisVals[i] = this.PixelLambdaStart_Angstrom + this.PixelLambdaStep_Angstrom * i;
            }
            return xAxisVals;
        }
        #endregion
    }
}
