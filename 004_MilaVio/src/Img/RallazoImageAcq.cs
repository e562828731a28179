/*
 * Holds an integer image as a flat row-major DATA array and converts it to and from FITS data, WPF
 * bitmaps and other picture files. Rendering goes through ComputeBitmap, which reuses or creates a
 * Bgr32 bitmap and fills it with FillBitmapColor. That method either falls back to the grey or
 * colour-layer rendering of FillBitmap_PBGRA32, or tints each column with coefficients built from
 * the Colorize settings or from a wavelength calibration. The copy constructor, InterpolateColor
 * and Bin carry the four colour fields over. Other methods crop, rescale, bin, flip, add, take a
 * per-pixel median and convert from a double image.
 */
using FITS;
using MathNet.Numerics.Statistics;
using MilaVio.Common.Log;
using MilaVio.Common.Tools.LambdaToRGB;
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Observation;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Resources.Localization;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static MilaVio.Observation.Process.Step.CalibX.CalibX_auto;

namespace MilaVio.Img
{
    public class RallazoImageAcq : RallazoImageFit<int>
    {
        /// <summary>
        /// Chooses between the column-tinted rendering in FillBitmapColor and the plain
        /// FillBitmap_PBGRA32 path.
        /// </summary>
        private bool m_UseColor = false;
        /// <summary>
        /// Reverses the column order of the generic colour ramp.
        /// </summary>
        private bool m_ColorMirrored = false;
        /// <summary>
        /// Both values are fractions of the width. The generic ramp fades in over the first Start
        /// part and fades out over the part after End; with the defaults, that is one seventh of
        /// the width at each side.
        /// </summary>
        private double m_ColorizeStart = 1.0 / 7.0;
        private double m_ColorizeEnd = 1 - 1.0 / 7.0;

        public RallazoImageAcq()
        {
        }

        public override string ToString()
        {
            return base.ToString() + " IsColor:" + (m_UseColor ? "true" : "false");
        }

        /// <summary>
        /// Clone
        /// </summary>
        public RallazoImageAcq(RallazoImageAcq p_src)
            : base()
        {
            // CopyFrom does not carry the colour settings, so they are copied one by one below.
            // The constructor taking RallazoImage_Base<int> keeps the defaults instead.
            CopyFrom(p_src);
            m_UseColor = p_src.m_UseColor;
            m_ColorMirrored = p_src.m_ColorMirrored;
            m_ColorizeStart = p_src.m_ColorizeStart;
            m_ColorizeEnd = p_src.m_ColorizeEnd;
        }
        public RallazoImageAcq(RallazoImage_Base<int> p_src)
            : base()
        {
            CopyFrom(p_src);
        }

        /// <summary>
        /// Reads the 32-bit integer pixels of the given HDU from the file, filling m_header through
        /// the out parameter, and then lets FillFromFits read the rest. If the reader fails, it
        /// returns false before DATA is assigned.
        /// </summary>
        protected override bool LoadFIT_RALLAZO(string p_inFilename, int indexHDU = 1)
        {
            int[] data;
            if (!FitsReader.LoadImage_Int32(p_inFilename, indexHDU, out data, out m_header))
                return false;
            DATA = data;

            FillFromFits(data, m_header);

            return true;
        }
        /// <summary>
        /// Works like the file overload but reads from an in-memory byte array, passing identifier
        /// along to the reader.
        /// </summary>
        protected override bool LoadFIT_RALLAZO(byte[] data, string identifier, int indexHDU = 1)
        {
            int[] img;
            if (!FitsReader.LoadImage_int(data, indexHDU, identifier, out img, out m_header))
                return false;
            DATA = img;

            FillFromFits(img, m_header);

            return true;
        }

        /// <summary>
        /// Refuses to replace an existing file unless overwrite is set and creates the directory if
        /// it is missing. It then writes m_header and DATA, passing append on to the writer.
        /// </summary>
        protected override bool SaveFIT_RALLAZO(FileInfo fileInfo, bool overwrite, bool append)
        {
            if (fileInfo.Exists && !overwrite)
                return false;
            if (!fileInfo.Directory.Exists)
                fileInfo.Directory.Create();
            return FitsWriter.Write(fileInfo.FullName, m_header, DATA, append);
        }

        /// <summary>
        /// Only stores the settings; they take effect the next time FillBitmapColor or
        /// ComputeBitmap renders. p_Start and p_End are fractions of the width used by
        /// ComputeColorCoef_generic.
        /// </summary>
        public void Colorize(bool p_Colorize, double p_Start, double p_End, bool p_mirrored)
        {
            m_UseColor = p_Colorize;
            m_ColorMirrored = p_mirrored;
            m_ColorizeStart = p_Start;
            m_ColorizeEnd = p_End;
        }

        /// <summary>
        /// Applique un seuil
        /// </summary>
        /// <param name="p_threshold">Seuils bas et haut</param>
        public RallazoImageAcq ApplyThreshold(RallazoThreshold p_threshold)
        {
            // Low and High are truncated to int and stretched onto the full 0..65535 range. When
            // the interpolation fails, this same instance is returned, not a copy.
            RallazoImageAcq outImage;
            if (InterpolateColor((int)p_threshold.Low, (int)p_threshold.High, 0, 65535, out outImage))
                return outImage;
            else
                return this;
        }

        public RallazoImageAcq GetSubImage(RallazoAreaInt p_inArea)
        {
            // A null area means the whole image. Because the bounds are ordered with Min and Max
            // below, Right=0 with Left=Width still spans every column.
            if (p_inArea == null)
                p_inArea = new RallazoAreaInt() { Right = 0, Left = Width, Bottom = 0, Top = Height };

            RallazoImageAcq outImg = new RallazoImageAcq();
            // The output takes this image's characteristics, with only the size replaced by the
            // area's.
            RallazoImage_Characteristics p = Duplicate();
            p.Width = p_inArea.Width;
            p.Height = p_inArea.Height;
            outImg.Init(p);

            int inWidth = Width;
            int inHeight = Height;

            int outIdx = 0;
            // Edges may come in either order, and only startX is clamped at 0. For example,
            // Left=5, Right=2, Bottom=1, Top=3 on a 10-wide image copies rows 1 and 2, each row
            // taking 3 values starting at index 10*y+2.
            int startY = Math.Min(p_inArea.Bottom, p_inArea.Top);
            int endY = Math.Max(p_inArea.Bottom, p_inArea.Top);
            int startX = Math.Min(p_inArea.Left, p_inArea.Right);
            int endX = Math.Max(p_inArea.Left, p_inArea.Right);
            if (startX < 0)
                startX = 0;

            for (int y = startY; y < endY; y++)
            {
                int inIdx = Width * y + startX;
                int rowLength = endX - startX;
                while (rowLength-- > 0)
                    outImg.DATA[outIdx++] = DATA[inIdx++];

            }
            return outImg;
        }



        /// <summary>
        /// p_outImage is always a new instance, even when false is returned. The method fails for
        /// an empty image or for a new maximum of zero or less. Otherwise the output gets this
        /// image's characteristics, colour layer and colour settings, and Stats_ImgAcq.Interpolate
        /// maps p_inMin..p_inMax onto p_inNewMin..p_inNewMax.
        /// </summary>
        public bool InterpolateColor(
            int p_inMin, int p_inMax,
            int p_inNewMin, int p_inNewMax,
            out RallazoImageAcq p_outImage)
        {
            p_outImage = new RallazoImageAcq();

            if ((DATA.Length == 0) || (p_inNewMax <= 0))
                return false;

            p_outImage.Init(this);
            p_outImage.COLOR_LAYER = COLOR_LAYER;

            int[] outimg;
            bool success = Stats_ImgAcq.Interpolate(DATA,
                p_inMin, p_inMax,
                p_inNewMin, p_inNewMax,
                out outimg);
            if (!success)
                return false;

            p_outImage.DATA = outimg;

            p_outImage.m_UseColor = m_UseColor;
            p_outImage.m_ColorMirrored = m_ColorMirrored;
            p_outImage.m_ColorizeStart = m_ColorizeStart;
            p_outImage.m_ColorizeEnd = m_ColorizeEnd;

            return success;
        }

        /// <summary>
        /// Converts DATA to 8 bits per channel with a fixed 255/65535 scale and clamps to 0..255.
        /// For example, 32768 becomes about 127.5 and is stored as 127. Each pixel gets blue,
        /// green, red and one skipped byte, so the bitmap must have 32 bits per pixel.
        /// </summary>
        public unsafe bool FillBitmap_PBGRA32(WriteableBitmap p_bmp)
        {
            // A zero width returns success without locking or touching the bitmap.
            if (Width == 0) // probablement pas besoin d'alarmer l'utilisateur
                return true;

            if (Width != p_bmp.PixelWidth ||
                Height != p_bmp.PixelHeight ||
                DATA.Length < (Width * Height))
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoImageAcq_FillBitmap_PBGRA32_invalidSize));
                return false;
            }

            p_bmp.Lock();
            IntPtr pImgData = p_bmp.BackBuffer;


            double MaxADU = 65535;
            double MaxPXItch = 255;

            int strideBmp = p_bmp.BackBufferStride;
            int width = Width;
            // Counts the bytes of row padding beyond the pixel data; they are skipped at the end
            // of each row.
            int csDelta = strideBmp - width * p_bmp.Format.BitsPerPixel / 8;
            int m_stride = p_bmp.BackBufferStride;



            byte* src = (byte*)(void*)pImgData;
            // -----------------------------
            int i, j;
            int iSrcPixel = 0;
            int height = Height;
            double mrt = MaxPXItch / MaxADU;
            // -----------------------------
            i = Height; // lines
            // Source rows are read from the last one upward while the bitmap is written from the
            // top, so the picture comes out flipped vertically. With Height 3, for example, the
            // first bitmap row shows DATA row 2.
            while (i-- != 0)
            {
                j = Width; // columns
                iSrcPixel = i * Width;
                while (j-- != 0)
                {
                    double val = DATA[iSrcPixel++] * mrt;
                    if (val < 0)
                        val = 0;
                    else if (val > 255)
                        val = 255;

                    // Scales the grey value per channel by that channel's ratio to the mean of the
                    // three layers. For red 200, green 100 and blue 0, the mean is 100 and the
                    // factors are 2, 1 and 0. A zero mean keeps plain grey. The index iSrcPixel -
                    // 1 is used because iSrcPixel was already advanced.
                    if (COLOR_LAYER.HasColorLayer)
                    {
                        double r0 = COLOR_LAYER.LAYER_RED[iSrcPixel - 1];
                        double v0 = COLOR_LAYER.LAYER_GREEN[iSrcPixel - 1];
                        double b0 = COLOR_LAYER.LAYER_BLUE[iSrcPixel - 1];

                        double m0 = (r0 + v0 + b0) / 3.0;
                        double kr = m0 != 0 ? (r0 / m0) : 1;
                        double kv = m0 != 0 ? (v0 / m0) : 1;
                        double kb = m0 != 0 ? (b0 / m0) : 1;

                        *(src) = (byte)Math.Max(0, Math.Min(val * kb, 255.0));
                        src += 1;

                        *(src) = (byte)Math.Max(0, Math.Min(val * kv, 255.0));
                        src += 1;

                        *(src) = (byte)Math.Max(0, Math.Min(val * kr, 255.0));
                    }
                    else
                    {
                        byte pixel = (byte)val;
                        *(src) = pixel;
                        src += 1;

                        *(src) = pixel;
                        src += 1;

                        *(src) = pixel;
                    }
                    // Steps over the fourth byte of the pixel, which is not written.
                    src += 1;
                }
                src += csDelta;
            }


            // Marks the whole image dirty before unlocking so that WPF redraws the new back-buffer
            // content.
            p_bmp.AddDirtyRect(new Int32Rect(0, 0, Width, Height));
            p_bmp.Unlock();

            return true;
        }
        /// <summary>
        /// Scales the full positive int range onto 0..65535, so 2^30 gives about 32767. Negative
        /// values become 0, and no value can exceed int.MaxValue, so no upper clamp is needed. Rows
        /// are read bottom-up as in FillBitmap_PBGRA32, and a size mismatch returns false without
        /// logging.
        /// </summary>
        public unsafe bool FillBitmap_Gray16(WriteableBitmap p_bmp)
        {
            if (Width != p_bmp.Width ||
                Height != p_bmp.Height ||
                DATA.Length < (Width * Height))
                return false;


            p_bmp.Lock();
            IntPtr pImgData = p_bmp.BackBuffer;

            double MaxADU = Math.Pow(2, 31) - 1;
            double MaxPXItch = 65535;


            ushort* src = (ushort*)(void*)pImgData;
            // -----------------------------
            int m_stride = p_bmp.BackBufferStride;
            int width = Width;
            int csDelta = m_stride - width * p_bmp.Format.BitsPerPixel / 8;



            // -----------------------------
            int i, j;
            int iSrcPixel = 0;
            int height = Height;
            double mrt = MaxPXItch / MaxADU;
            // -----------------------------
            i = Height; // lines
            while (i-- != 0)
            {
                j = Width; // columns
                iSrcPixel = i * Width;
                while (j-- != 0)
                {
                    double val = (DATA[iSrcPixel++] * mrt);
                    if (val < 0) val = 0;
                    *(src) = (ushort)(val);
                    src += 1;
                }
                // The padding is counted in bytes, so the pointer is stepped as a byte pointer.
                src = (ushort*)((byte*)src + csDelta);
            }

            p_bmp.AddDirtyRect(new Int32Rect(0, 0, p_bmp.PixelWidth, p_bmp.PixelHeight));
            p_bmp.Unlock();

            return true;
        }

        /// <summary>
        /// Without colour, this defers to FillBitmap_PBGRA32. Otherwise each pixel is scaled by max
        /// / MaxPixelAduCapacity, clamped to 0..max and multiplied by per-column blue, green and
        /// red coefficients, with the alpha part skipped.
        /// </summary>
        public unsafe bool FillBitmapColor(WriteableBitmap p_bmp)
        {
            if (!m_UseColor)
                return FillBitmap_PBGRA32(p_bmp);

            if (Width != p_bmp.Width ||
               Height != p_bmp.Height ||
               DATA.Length < (Width * Height))
                return false;

            p_bmp.Lock();
            IntPtr pImgData = p_bmp.BackBuffer;

            int bytePerChannel = 4; // bgra
            // Channel depth is a quarter of the bits per pixel, so 32 bpp gives a max of 255 and
            // 64 bpp gives 65535.
            double max = Math.Pow(2, p_bmp.Format.BitsPerPixel / bytePerChannel) - 1;

            int strideBmp = p_bmp.BackBufferStride;
            int width = Width;
            int csDelta = strideBmp - width * p_bmp.Format.BitsPerPixel / 8;

            int i, j;
            int iSrcPixel = 0;
            int height = Height;
            double mrt = max / MaxPixelAduCapacity;

            double[] arCoefBlue = new double[Width];
            double[] arCoefRed = new double[Width];
            double[] arCoefGreen = new double[Width];

            // A NaN start wavelength selects the generic ramp driven by the Colorize settings.
            // Otherwise the colours follow the calibrated wavelength of each column.
            if (double.IsNaN(PixelLambdaStart_Angstrom))
            {
                ComputeColorCoef_generic(arCoefBlue, arCoefRed, arCoefGreen);
            }
            else
            {
                ComputeColorCoef_lambda(arCoefBlue, arCoefRed, arCoefGreen,
                    PixelLambdaStart_Angstrom, PixelLambdaStep_Angstrom);
            }




            byte* src = (byte*)(void*)pImgData;
            i = Height; // lines
            while (i-- != 0)
            {
                j = Width; // columns
                iSrcPixel = i * Width;
                // j counts down from Width - 1 while iSrcPixel moves right from column 0, so
                // column c uses coefficient index Width - 1 - c. Rows are read bottom-up, as in
                // FillBitmap_PBGRA32.
                while (j-- != 0)
                {
                    double val = DATA[iSrcPixel++] * mrt;

                    if (val > max)
                        val = max;
                    else if (val < 0)
                        val = 0;

                    // Writes bytes at 32 bpp and ushorts at 64 bpp, in blue, green, red order,
                    // then steps past alpha.
                    if (p_bmp.Format.BitsPerPixel == 32)
                    {
                        *(src) = (byte)(val * arCoefBlue[j]);
                        src += 1;

                        *(src) = (byte)(val * arCoefGreen[j]);
                        src += 1;

                        *(src) = (byte)(val * arCoefRed[j]);
                        src += 2;

                    }
                    else if (p_bmp.Format.BitsPerPixel == 64)
                    {
                        *(ushort*)(src) = (ushort)(val * arCoefBlue[j]);
                        src += 2;

                        *(ushort*)(src) = (ushort)(val * arCoefGreen[j]);
                        src += 2;

                        *(ushort*)(src) = (ushort)(val * arCoefRed[j]);
                        src += 4;
                    }
                }
                src += csDelta;
            }

            p_bmp.AddDirtyRect(new Int32Rect(0, 0, Width, Height));
            p_bmp.Unlock();

            return true;
        }

        /// <summary>
        /// For index i, the wavelength is (Width - i + 1) * step + start. Since FillBitmapColor
        /// reads index Width - 1 - c for column c, column c gets start + (c + 2) * step. Each
        /// component returned by wavelengthToRGB is divided by the constant 1.7826.
        /// </summary>
        private void ComputeColorCoef_lambda(double[] arCoefBlue, double[] arCoefRed, double[] arCoefGreen, double lambda_start, double lambda_step)
        {
            int i = Width;
            while (i-- > 0)
            {
                double R_chan, G_chan, B_chan;
                LambdaToRGB_method2.wavelengthToRGB(
                    ((Width - i + 1) * lambda_step + lambda_start),
                    out R_chan, out G_chan, out B_chan);

                double sigmoid_ratio = 1.7826;

                arCoefRed[i] = R_chan / sigmoid_ratio;
                arCoefBlue[i] = B_chan / sigmoid_ratio;
                arCoefGreen[i] = G_chan / sigmoid_ratio;
            }
        }

        /// <summary>
        /// Works like the other overload, except that the wavelength comes from polynome evaluated
        /// at Width - i + 1 with the given coefficients.
        /// </summary>
        private void ComputeColorCoef_lambda(double[] arCoefBlue, double[] arCoefRed, double[] arCoefGreen, double[] lambda_calibration_coefficients)
        {
            int i = Width;
            while (i-- > 0)
            {
                double R_chan, G_chan, B_chan;
                LambdaToRGB_method2.wavelengthToRGB(
                    polynome(Width - i + 1, lambda_calibration_coefficients),
                    out R_chan, out G_chan, out B_chan);

                double sigmoid_ratio = 1.7826;

                arCoefRed[i] = R_chan / sigmoid_ratio;
                arCoefBlue[i] = B_chan / sigmoid_ratio;
                arCoefGreen[i] = G_chan / sigmoid_ratio;
            }
        }

        /// <summary>
        /// Splits the width into a fade-in of Width * m_ColorizeStart, five equal steps and a
        /// fade-out of Width * (1 - m_ColorizeEnd). The colours run from dark to magenta, then
        /// blue, cyan, green, yellow and red, then back to dark. With Width 700 and the default
        /// fractions, each part is 100 columns wide, so the bounds fall at 100, 200, ..., 600, and
        /// i=50 gives red and blue of 0.5.
        /// </summary>
        private void ComputeColorCoef_generic(double[] arCoefBlue, double[] arCoefRed, double[] arCoefGreen)
        {
            int i;
            double vStart_B = Width * m_ColorizeStart;
            double vEnd_B = Width * (1 - m_ColorizeEnd);

            double vStep_B = (Width - vStart_B - vEnd_B) / 5;
            double start_B = vStart_B;
            double vEnd_R = vStart_B + vStep_B;
            double start_G = vStart_B + vStep_B * 2;
            double vEnd_B_ = vStart_B + vStep_B * 3;
            double start_R = vStart_B + vStep_B * 4;
            double vEnd_G = vStart_B + vStep_B * 5;


            double k_start_B = 1.0 / vStart_B;
            double k_step_B = 1.0 / vStep_B;
            double k_end_B = 1.0 / vEnd_B;

            i = Width;
            while (i-- > 0)
            {
                // Unmirrored, ramp position i is stored at Width - i - 1. FillBitmapColor's
                // reversed lookup turns that back into column i, so the ramp runs left to right;
                // mirroring reverses it.
                int offset = m_ColorMirrored ? i : (Width - i - 1);

                if (i < start_B)
                {
                    arCoefRed[offset] = i * k_start_B;
                    arCoefBlue[offset] = i * k_start_B;
                    arCoefGreen[offset] = 0;
                }
                else if (i < vEnd_R)
                {
                    arCoefRed[offset] = 1 - (i - start_B) * k_step_B;
                    arCoefBlue[offset] = 1;
                    arCoefGreen[offset] = 0;
                }
                else if (i < start_G)
                {
                    arCoefRed[offset] = 0;
                    arCoefBlue[offset] = 1;
                    arCoefGreen[offset] = (i - vEnd_R) * k_step_B;
                }
                else if (i < vEnd_B_)
                {
                    arCoefRed[offset] = 0;
                    arCoefBlue[offset] = 1 - (i - start_G) * k_step_B;
                    arCoefGreen[offset] = 1;
                }
                else if (i < start_R)
                {
                    arCoefRed[offset] = (i - vEnd_B_) * k_step_B;
                    arCoefBlue[offset] = 0;
                    arCoefGreen[offset] = 1;
                }
                else if (i < vEnd_G)
                {
                    arCoefRed[offset] = 1;
                    arCoefBlue[offset] = 0;
                    arCoefGreen[offset] = 1 - (i - start_R) * k_step_B;
                }
                else
                {
                    // Fades red from 1 to 0 over the end part; with the example above, i=650 gives
                    // 0.5.
                    arCoefRed[offset] = 1 - (i - vEnd_G) * k_end_B;
                    arCoefBlue[offset] = 0;
                    arCoefGreen[offset] = 0;
                }
            }
        }

        public PixelFormat GetPixelFormat()
            => PixelFormats.Bgr32;

        /// <summary>
        /// Reuses p_inBmp when refresh is not forced and its pixel size and bits per pixel match.
        /// Otherwise it creates a Bgr32 bitmap of at least 1x1 at the default resolution. Either
        /// way, the result is then filled by FillBitmapColor.
        /// </summary>
        public void ComputeBitmap(WriteableBitmap p_inBmp, out WriteableBitmap p_outBmp)
        {
            if (RallazoConfig.INSTANCE.ForceBitmapRefresh == false &&
                p_inBmp != null &&
                Width == p_inBmp.PixelWidth &&
                Height == p_inBmp.PixelHeight &&
                GetBitsPerPixel() == p_inBmp.Format.BitsPerPixel)
                p_outBmp = p_inBmp;
            else
            {
                PixelFormat pf = GetPixelFormat();
                int aduWidth = Width > 0 ? Width : 1;
                int aduHeight = Height > 0 ? Height : 1;
                p_outBmp = new WriteableBitmap(
                    aduWidth,
                    aduHeight,
                    RallazoConstants_Units.defaultPPP, RallazoConstants_Units.defaultPPP,
                    pf,
                    null);
            }

            FillBitmapColor(p_outBmp);
        }

        /// <summary>
        /// The overwrite check comes first and applies to every format. FIT goes through Save. The
        /// other formats render a fresh bitmap through ComputeBitmap(null) and encode it as a
        /// single frame, replacing any existing file. Any exception is logged and returns false.
        /// </summary>
        public override bool Export(FileInfo p_FileInfo, EnumFileEncodingFormat p_inFormat, bool p_inOverwrite)
        {
            RallazoLogger.LogInfo(String.Format(RallazoStrings.PageAcquisition_SaveToFile_LogInfo, p_FileInfo.FullName));
            if (!p_inOverwrite && p_FileInfo.Exists)
            {
                RallazoLogger.LogWarning(String.Format(RallazoStrings.PageAcquisition_SaveToFile_OverwriteError, p_FileInfo.FullName));
                return false;
            }

            try
            {
                BitmapEncoder encoder = null;
                switch (p_inFormat)
                {
                    case EnumFileEncodingFormat.FIT:
                        return Save(p_FileInfo, p_inOverwrite, false);

                    case EnumFileEncodingFormat.BMP:
                        encoder = new BmpBitmapEncoder();
                        break;
                    case EnumFileEncodingFormat.JPG:
                        encoder = new JpegBitmapEncoder();
                        break;
                    case EnumFileEncodingFormat.PNG:
                        encoder = new PngBitmapEncoder();
                        break;
                    case EnumFileEncodingFormat.TIFF:
                        encoder = new TiffBitmapEncoder();
                        break;
                    case EnumFileEncodingFormat.GIF:
                        encoder = new GifBitmapEncoder();
                        break;
                    case EnumFileEncodingFormat.WMP:
                        encoder = new WmpBitmapEncoder();
                        break;

                    default:
                        RallazoLogger.LogWarning(String.Format(RallazoStrings.ExportImage_UnknownFormat, p_FileInfo.FullName));
                        return false;
                }

                if (encoder != null)
                {
                    WriteableBitmap b;
                    ComputeBitmap(null, out b);
                    encoder.Frames.Add(BitmapFrame.Create(b));
                    using (var stream = p_FileInfo.Open(FileMode.Create))
                    {
                        encoder.Save(stream);
                    }

                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoImageAcq_Export_error, p_FileInfo.FullName, e.Message), LogLevel.Basic, true);
                return false;
            }
            return true;
        }

        public bool Import(string strFileName)
        {
            // The header is reset before anything else, even when the file turns out to be
            // missing.
            m_header = new FitsHeader();
            if (!File.Exists(strFileName))
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoImage_LoadFromFile_inexistingFile, strFileName));
                return false;
            }

            // Without a dot, the extension defaults to fit. The suffix keeps the dot and is
            // lower-cased, and formats are matched with Contains, so both .fits and .FIT go to
            // Load.
            string ext = "fit";
            if (strFileName.LastIndexOf('.') >= 0)
                ext = strFileName.Substring(strFileName.LastIndexOf('.')).ToUpper();

            ext = ext.ToLower();
            try
            {
                if (ext.Contains("fit"))
                    return Load(strFileName, true);

                using (FileStream stream = File.Open(strFileName, FileMode.Open))
                {
                    BitmapDecoder decoder = null;
                    if (ext.Contains("bmp"))
                        decoder = new BmpBitmapDecoder(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    else if (ext.Contains("jpg"))
                        decoder = new JpegBitmapDecoder(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    else if (ext.Contains("png"))
                        decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    else if (ext.Contains("tiff"))
                        decoder = new TiffBitmapDecoder(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    else if (ext.Contains("gif"))
                        decoder = new GifBitmapDecoder(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    else if (ext.Contains("wmp"))
                        decoder = new WmpBitmapDecoder(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

                    if (decoder != null)
                    {
                        // The first frame is converted to 16-bit grey whatever its source format,
                        // so colour pictures are reduced to grey values in 0..65535.
                        BitmapSource bmp = new FormatConvertedBitmap(decoder.Frames[0], PixelFormats.Gray16, null, 0);
                        RallazoImage_Characteristics properties = new RallazoImage_Characteristics();
                        properties.Width = bmp.PixelWidth;
                        properties.Height = bmp.PixelHeight;
                        // The ADU capacity is 2 raised to the bits per pixel; the Gray16 conversion
                        // gives 65536.
                        properties.MaxPixelAduCapacity = Math.Pow(2, bmp.Format.BitsPerPixel);

                        // Init runs before the copy below, which fills DATA index by index.
                        Init(properties);

                        // The row stride is in bytes of the converted format, rounded up; for
                        // example, 3 pixels at 16 bpp gives 6.
                        int sourceBufferStride = (int)Math.Ceiling((float)bmp.PixelWidth * bmp.Format.BitsPerPixel / 8);
                        ushort[] pixels = new ushort[bmp.PixelWidth * bmp.PixelHeight];
                        bmp.CopyPixels(pixels, sourceBufferStride, 0);
                        for (int i = 0; i < pixels.Length; i++)
                            DATA[i] = pixels[i];
                    }
                    else
                    {
                        RallazoLogger.LogWarning(String.Format(RallazoStrings.RallazoImage_LoadFromFile_badFormat, strFileName), LogLevel.Basic, true);
                        return false;
                    }

                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoImageAcq_Import_error, strFileName, e.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resizes through Init only when the element counts differ, then copies each value
        /// truncated toward zero to int.
        /// </summary>
        public void FromDouble(RallazoImageProcess p_src)
        {
            if (DATA.Length != p_src.DATA.Length)
                Init(p_src);

            // max 65535, base to compute final bmp
            double max = double.MinValue;
            for (int i = 0; i < p_src.DATA.Length; i++)
            {
                if (max < p_src.DATA[i])
                    max = p_src.DATA[i];
            }

            // Only rescales when the source maximum exceeds the int range; the source values are
            // then copied into this image's own DATA.
            double coef = 1;
            if (max > int.MaxValue)
            {
                // Makes the maximum map to 65535; for example, a maximum of 4e9 gives a factor of
                // about 1.64e-5.
                coef = 0xffff / max;
            }
            for (int i = 0; i < p_src.DATA.Length; i++)
            {
                DATA[i] = (int)(p_src.DATA[i] * coef);
            }
        }
        /// <summary>
        /// Starts from the last element and scans downward; an empty image returns 0.
        /// </summary>
        public override int Max()
        {
            int max = 0;
            int idx = DATA.Length - 1;
            if (idx >= 0)
                max = DATA[idx];

            while (idx-- > 0)
                if (max < DATA[idx])
                    max = DATA[idx];

            return max;
        }

        /// <summary>
        /// For n images, runs ceil(n/2) bubble passes per pixel that move larger values toward
        /// lower indices. The smaller half ends up in descending order at the end, so index n/2
        /// holds the median. For 3 images, two passes put the middle value at index 1; for 4
        /// images, the result is the lower of the two middle values. Errors are logged, and the
        /// copy of the first image is returned.
        /// </summary>
        public static RallazoImageAcq Median(RallazoImageAcq[] p_arImg)
        {
            RallazoImageAcq outImg = new RallazoImageAcq();
            // An empty array gives an empty new image.
            if (p_arImg.Length == 0)
                return outImg;

            outImg.CopyFrom(p_arImg[0]);
            try
            {
                int middleIdx = (int)Math.Ceiling(p_arImg.Length / 2.0);
                int temp;
                for (int k = 0; k < middleIdx; k++)
                {
                    for (int idx_tab = 0; idx_tab < p_arImg.Length - k - 1; idx_tab++)
                    {
                        int[] tab1 = p_arImg[idx_tab].DATA;
                        int[] tab2 = p_arImg[(idx_tab + 1)].DATA;
                        int idx = tab1.Length;
                        while (idx-- != 0)
                        {
                            if (tab1[idx] < tab2[idx])
                            {
                                temp = tab1[idx];
                                tab1[idx] = tab2[idx];
                                tab2[idx] = temp;
                            }
                        }
                    }
                }

                outImg.DATA = p_arImg[p_arImg.Length / 2].DATA;

            }
            catch (Exception e)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoImage_Processtools_Median_Error, e.Message), LogLevel.Basic, true);
            }
            return outImg;
        }


        /// <summary>
        /// Compute a binned image
        /// </summary>
        public RallazoImageAcq Bin(int bin_x, int bin_y)
        {
            // The copy constructor keeps the colour settings. Width and height are divided with
            // truncation, so leftover columns and rows are dropped.
            RallazoImageAcq binImg = new RallazoImageAcq(this);
            binImg.Width = this.Width / bin_x;
            binImg.Height = this.Height / bin_y;
            binImg.DATA = new int[binImg.Width * binImg.Height];

            int[] data2 = binImg.DATA;

            // Each output pixel is the sum, not the mean, of a bin_x by bin_y block. xx walks
            // source rows starting at y * bin_y, and yy counts bin_x columns starting at x *
            // bin_x. With Width 4 and 2x2 binning, output (1,0) sums source indices 2, 3, 6 and 7.
            for (int x = 0; x < binImg.Width; x++)
            {
                for (int y = 0; y < binImg.Height; y++)
                {
                    int idx2 = y * binImg.Width + x;

                    data2[idx2] = 0;

                    // compute starting and ending px
                    int pxStart = y * bin_y;
                    int pxStop = x * bin_x;
                    for (int xx = pxStart; xx < pxStart + bin_y; xx++)
                    {
                        int ptr = xx * Width + pxStop;

                        for (int yy = 0; yy < bin_x; yy++)
                        {


                            data2[idx2] += DATA[ptr++];
                        }

                    }
                }
            }

            // Binning factors multiply, so binning an image that is already 2x2-binned by 2 gives
            // 4.
            binImg.BinningX *= bin_x;
            binImg.BinningY *= bin_y;

            int data;
            // BIN1, BIN2, NAXIS1 and NAXIS2 are written into the binned image's header only when
            // the source header has them; the value read here is not used.
            if (m_header.GetKey("BIN1", out data))
            {

                binImg.m_header.SetKey("BIN1", binImg.BinningX);
            }
            if (m_header.GetKey("BIN2", out data))
            {

                binImg.m_header.SetKey("BIN2", binImg.BinningY);
            }
            if (m_header.GetKey("NAXIS1", out data))
            {

                binImg.m_header.SetKey("NAXIS1", binImg.Width);
            }
            if (m_header.GetKey("NAXIS2", out data))
            {

                binImg.m_header.SetKey("NAXIS2", binImg.Height);
            }


            return binImg;
        }

        /// <summary>
        /// Swaps row y with row Height - y - 1 through a one-row buffer. BlockCopy offsets are in
        /// bytes, hence the factor sizeof(int). With an odd height, the middle row stays in place.
        /// </summary>
        public override void FlipVertically()
        {
            int nb = sizeof(int);
            int[] inter = new int[Width];
            for (int y = 0; y < Height / 2; y++)
            {
                Buffer.BlockCopy(DATA, Width * y * nb, inter, 0, Width * nb);
                Buffer.BlockCopy(DATA, Width * (Height - y - 1) * nb, DATA, Width * y * nb, Width * nb);
                Buffer.BlockCopy(inter, 0, DATA, Width * (Height - y - 1) * nb, Width * nb);

            }
        }
        /// <summary>
        /// Swaps column x with column Width - x - 1 in every row. With an odd width, the middle
        /// column stays in place.
        /// </summary>
        public override void FlipHorizontally()
        {

            for (int x = 0; x < Width / 2; x++)
            {
                int val;
                int y2 = Width - x - 1; ;
                for (int y = 0; y < Height; y++)
                {
                    val = DATA[x + Width * y];
                    DATA[x + Width * y] = DATA[y2 + Width * y];
                    DATA[y2 + Width * y] = val;
                }
            }
        }


        /// <summary>
        /// Adds the source into this image pixel by pixel, in place. Different element counts
        /// return false and change nothing.
        /// </summary>
        public bool Add(RallazoImageAcq source)
        {
            if (source.DATA.Length != DATA.Length)
                return false;

            int[] data2 = source.DATA;
            int idx2 = DATA.Length;
            while (idx2-- != 0)
            {
                DATA[idx2] += data2[idx2];
            }
            return true;
        }


    }
}
