using System.Windows.Media.Imaging;
using RallazoTools = MilaVio.Common.Tools;

namespace MilaVio.Img
{
	//**********************************************************
	public class RallazoEncodingFormat : RallazoTools.RallazoEnum<EnumFileEncodingFormat>
    {
        #region set up
        /// <summary>
        /// FIT is the default format.
        /// </summary>
        public RallazoEncodingFormat()
            : base(EnumFileEncodingFormat.FIT)
        {
        }

        public RallazoEncodingFormat(EnumFileEncodingFormat p_value)
            : base(p_value)
        {
        }
        #endregion // setup

        #region cast

        /// <summary>
        /// Renvoie une chaîne de caractère propre à l'encodage
        /// </summary>
        /// <returns>La chaîne de caractère représentant l'encodage</returns>
        public override string ToString()
        {
            // TIFF maps to the three-letter "tif". Any value not listed gives "default".
            switch (Value)
            {
                case EnumFileEncodingFormat.FIT: return "fit";
                case EnumFileEncodingFormat.BMP: return "bmp";
                case EnumFileEncodingFormat.JPG: return "jpg";
                case EnumFileEncodingFormat.PNG: return "png";
                case EnumFileEncodingFormat.TIFF: return "tif";
                case EnumFileEncodingFormat.GIF: return "gif";
                case EnumFileEncodingFormat.WMP: return "wmp";
            }
            return "default";
        }

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns></returns>
        public static string ToString(EnumFileEncodingFormat format)
        {
            return (new RallazoEncodingFormat(format)).ToString();
        }

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        /// <returns></returns>
        public override string Name()
        {
            return ToString();
        }

        /// <summary>
        /// Converts an encoding format value into an RallazoEncodingFormat
        /// </summary>
        /// <param name="p_src">The encoding format value</param>
        /// <returns>The encoding format object</returns>
        public static implicit operator RallazoEncodingFormat(EnumFileEncodingFormat p_src)
        {
            return new RallazoEncodingFormat(p_src);
        }
        #endregion // cast

        #region utils
        /// <summary>
        /// Gets the bitmap encoder corresponding to the encoding format.
        /// </summary>
        /// <returns>The BitmapEncoder</returns>
        public BitmapEncoder GetBitmapEncoder()
        {
            // FIT and any unlisted value give null, so callers must check the result before
            // encoding.
            switch (Value)
            {
                case EnumFileEncodingFormat.BMP: return new BmpBitmapEncoder();
                case EnumFileEncodingFormat.JPG: return new JpegBitmapEncoder();
                case EnumFileEncodingFormat.PNG: return new PngBitmapEncoder();
                case EnumFileEncodingFormat.TIFF:return new TiffBitmapEncoder();
                case EnumFileEncodingFormat.GIF: return new GifBitmapEncoder();
                case EnumFileEncodingFormat.WMP: return new WmpBitmapEncoder(); 
            }
            return null;
        }

        /// <summary>
        /// Gets the file dialog box filter for the encoding format
        /// </summary>
        /// <returns>The filter</returns>
        public string GetDlgFilter()
        {
            // Formats with no specific filter, for example TIFF and WMP, fall back to the
            // all-images filter.
            string filter = RallazoTools.RallazoFileDlg.Filter_ImagesAll;
            switch (Value)
            {
                case EnumFileEncodingFormat.BMP: filter = RallazoTools.RallazoFileDlg.Filter_BMP; break;
                case EnumFileEncodingFormat.FIT: filter = RallazoTools.RallazoFileDlg.Filter_FITS; break;
                case EnumFileEncodingFormat.PNG: filter = RallazoTools.RallazoFileDlg.Filter_PNG; break;
                case EnumFileEncodingFormat.GIF: filter = RallazoTools.RallazoFileDlg.Filter_GIF; break;
                case EnumFileEncodingFormat.JPG: filter = RallazoTools.RallazoFileDlg.Filter_JPG; break;
                    
            }
            return filter;
        }
        #endregion // utils
    }
}
