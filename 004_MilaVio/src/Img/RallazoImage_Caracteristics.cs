using System;
using FITS;

namespace MilaVio.Img
{
  /// <summary>
  /// Caracteristiques d'une image
  /// </summary>
  public class RallazoImage_Caracteristics
  {
    public override string ToString()
    {
      return string.Format("Width:{0} Height:{1}", Width, Height);
    }

    /// <summary>
    /// Taille de l'image
    /// </summary>
    public int Width { set; get; }

    /// <summary>
    /// Taille de l'image
    /// </summary>
    public int Height { set; get; }

    /// <summary>
    /// Get number of bit per pixel (data bit may be more)
    /// </summary>
    public virtual int GetBitsPerPixel()
    {
      return 0;
    }

    /// <summary>
    /// Complete signal saturation, in Analog to Digital Unit (ADU)
    /// </summary>
    public double PixelAduMax
    {
      get; set;
    }
    

    /// <summary>
    /// Width of a pixel in millimeters
    /// </summary>
    public double PixelSizeWidth_mm { set; get; }
    /// <summary>
    /// Height of a pixel in millimeters
    /// </summary>
    public double PixelSizeHeight_mm { set; get; }

    /// <summary>
    /// Value of the lambda calibration for the first image abscissa pixel in Angstroms.
    /// </summary>
    public double PixelLambdaStart_Angstrom { set; get; }

    /// <summary>
    /// Value of the lambda calibration for the last image abscissa pixel in Angstroms.
    /// </summary>
    public double PixelLambdaEnd_Angstrom
    {
      get
      {
        // The end is start plus step times Width; for example 4000 + 2 × 100 gives 4200, one step
        // past the centre of the last pixel.
        return PixelLambdaStart_Angstrom + PixelLambdaStep_Angstrom * Width;
      }
    }

    /// <summary>
    /// Flag: y a t il une calibration en lambda de l'axe X de l'image.
    /// </summary>
    public bool HasCalibration
    {
      get
      {
        // Both NaN (never set) and values of zero or below count as uncalibrated.
        return !double.IsNaN(this.PixelLambdaStart_Angstrom) && PixelLambdaStart_Angstrom > 0;
      }
    }

    /// <summary>
    /// Increment of the lambda calibration for an abscissa pixel in Angstroms
    /// </summary>
    public double PixelLambdaStep_Angstrom { set; get; }

    /// <summary>
    /// Exposure time in milliseconds
    /// </summary>
    public Int32 Exposure_ms { set; get; }

    /// <summary>
    /// NaN marks the wavelength axis as unknown until a header supplies CRVAL1 and CDELT1.
    /// </summary>
    public RallazoImage_Caracteristics()
    {
      PixelLambdaStart_Angstrom = double.NaN;
      PixelLambdaStep_Angstrom = double.NaN;
    }


    public RallazoImage_Caracteristics Duplicate()
    {
      RallazoImage_Caracteristics img = new RallazoImage_Caracteristics();

      img.Width = this.Width;
      img.Height = this.Height;
      img.PixelAduMax = this.PixelAduMax;

      img.PixelSizeWidth_mm = this.PixelSizeWidth_mm;
      img.PixelSizeHeight_mm = this.PixelSizeHeight_mm;
      img.PixelLambdaStart_Angstrom = this.PixelLambdaStart_Angstrom;
      img.PixelLambdaStep_Angstrom = this.PixelLambdaStep_Angstrom;

      img.Exposure_ms = this.Exposure_ms;
      return img;
    }

    public void FillFromFitsHeader(FitsHeader header)
    {
      FitsKey key;
      if (header.GetKey("NAXIS1", out key))
      {
        Width = key.KEYVAL_INT;
      }
      // With NAXIS absent the image is taken as one-dimensional, so Height becomes 1.
      int naxis = 1;
      if (header.GetKey("NAXIS", out key))
      {
        naxis = key.KEYVAL_INT;
      }
      if (naxis > 1 && header.GetKey("NAXIS2", out key))
      {
        Height = key.KEYVAL_INT;
      }
      else
        Height = 1;

      // DATAMAX is read as an integer; without it saturation is set to Int32.MaxValue, so no pixel
      // counts as saturated.
      if (header.GetKey("DATAMAX", out key))
        PixelAduMax = key.KEYVAL_INT;
      else
        PixelAduMax = Int32.MaxValue;

      if (header.GetKey("CRVAL1", out key))
      {
        PixelLambdaStart_Angstrom = key.KEYVAL_DOUBLE;
      }
      if (header.GetKey("CDELT1", out key))
      {
          PixelLambdaStep_Angstrom = key.KEYVAL_DOUBLE;
      }
      // EXPTIME is in seconds and wins over EXPOSURE; 1.5 s becomes 1500 ms. Fractions of a
      // millisecond are truncated.
      if (header.GetKey("EXPTIME", out key))
      {
          Exposure_ms = (Int32)(key.KEYVAL_DOUBLE * 1000.0);
          return;
      }
      if (header.GetKey("EXPOSURE", out key))
      {
          Exposure_ms = (Int32)(key.KEYVAL_DOUBLE * 1000.0);
          return;
      }
    }

  }
}
