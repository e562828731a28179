/*
 * Holds a row-major image of pixel values of any struct type T, with pixel (x, y) stored at index
 * x + Width * y, on top of the inherited size, pixel-scale, wavelength and binning fields. Init
 * sizes the pixel array and a fresh colour layer from a characteristics record, and it has to run
 * before the unchecked accessors are used. CopyFrom, the flips, Crop and FillFromIsisImage rely on
 * that layout and on Init. Arithmetic, sums and type conversions go through MiscUtil's generic
 * Operator, so one method body serves every T. Crop and Rotate replace DATA and rewrite the size
 * or binning together, and the ISIS and .dat exports read regions or the whole array back out.
 */
using MiscUtil;
using MilaVio.Common;
using MilaVio.Common.Log;
using MilaVio.Common.Tools.Isis;
using MilaVio.Common.Units;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MilaVio.Img
{
    public class RallazoImage_Base<T> : RallazoImage_Characteristics where T : struct
    {
        /// <summary>
        /// Pixels in row-major order, with length Width * Height after Init. Init, Crop and Rotate
        /// assign a new array instead of resizing this one, so any reference to the old array keeps
        /// the old pixels.
        /// </summary>
        public T[] DATA
        {
            get;
            set;
        }
        /// <summary>
        /// Uses the unmanaged size of T, so a ushort image gives 2 * 8 = 16 bits and a float image
        /// gives 4 * 8 = 32 bits.
        /// </summary>
        public override int GetBitsPerPixel()
        {
            var type = typeof(T);
            if (type.IsValueType)
                return System.Runtime.InteropServices.Marshal.SizeOf(type) * 8;
            return 0;
        }
        /// <summary>
        /// Colour planes kept beside DATA. Init replaces them with an empty instance, CopyFrom
        /// copies them and Crop trims them along with the pixels.
        /// </summary>
        public RallazoImage_ColorLayer<T> COLOR_LAYER = new RallazoImage_ColorLayer<T>();
        /// <summary>
        /// Starts as an empty 0 x 0 image with a wavelength start of 0 and a step of 1 instead of
        /// the NaN the base record uses. Until a calibration is set, RetrieveXAxisValues and
        /// WriteDatFile therefore produce plain pixel indices.
        /// </summary>
        public RallazoImage_Base()
        {
            this.Width = 0;
            this.Height = 0;
            this.DATA = new T[0];
            this.MaxPixelAduCapacity = 0;
            this.PixelSizeWidth_mm = this.PixelSizeHeight_mm = 0;
            this.PixelLambdaStart_Angstrom = 0;
            this.PixelLambdaStep_Angstrom = 1;
        }
        /// <summary>
        /// Init copies the source metadata and allocates a new DATA from the source Width * Height,
        /// and CopyTo then fills that array. The colour layer is copied after Init has replaced it
        /// with an empty one.
        /// </summary>
        public virtual void CopyFrom(RallazoImage_Base<T> source)
        {
            this.Init(source);
            source.DATA.CopyTo(this.DATA, 0);
            this.COLOR_LAYER.CopyFrom(source.COLOR_LAYER);
            this.PixelLambdaStart_Angstrom = source.PixelLambdaStart_Angstrom;
            this.PixelLambdaStep_Angstrom = source.PixelLambdaStep_Angstrom;
        }

        /// <summary>
        /// The record carries only the size, so the other fields take its defaults.
        /// MaxPixelAduCapacity is NaN, which is not 0, so it stays NaN. The wavelength start and
        /// step stay NaN, binning stays 1, and the pixel sizes fall back to the inch-based default.
        /// </summary>
        public void Init(int width, int height)
        {
            var infos = new RallazoImage_Characteristics()
            {
                Width = width,
                Height = height,
            };

            this.Init(infos);
        }
        /// <summary>
        /// Allocates DATA as Height * Width with checked arithmetic, so a product beyond
        /// int.MaxValue throws OverflowException instead of wrapping to a wrong size. It then
        /// replaces COLOR_LAYER and copies the metadata from p_infos.
        /// </summary>
        public virtual void Init(RallazoImage_Characteristics p_infos)
        {
            var defaultValue = RallazoConstants_Units.InchSize_mm / RallazoConstants_Units.defaultPPP;
            this.Height = p_infos.Height;
            this.Width = p_infos.Width;
            var size = checked(this.Height * this.Width);
            this.DATA = new T[size];
            this.COLOR_LAYER = new RallazoImage_ColorLayer<T>();
            // A capacity of exactly 0 means unset and becomes 65535. Any other value is copied as
            // it is, including NaN.
            this.MaxPixelAduCapacity = (p_infos.MaxPixelAduCapacity == 0) ? 65535 : p_infos.MaxPixelAduCapacity;
            // When the source pixel width is 0, both the pixel width and the pixel height take
            // InchSize_mm / defaultPPP. Otherwise each one is copied from the source.
            this.PixelSizeWidth_mm = (p_infos == null || p_infos.PixelSizeWidth_mm == 0) ? defaultValue : p_infos.PixelSizeWidth_mm;
            this.PixelSizeHeight_mm = (p_infos == null || p_infos.PixelSizeWidth_mm == 0) ? defaultValue : p_infos.PixelSizeHeight_mm;
            this.PixelLambdaStart_Angstrom = p_infos.PixelLambdaStart_Angstrom;
            this.PixelLambdaStep_Angstrom = p_infos.PixelLambdaStep_Angstrom;
            this.Exposure_ms = p_infos.Exposure_ms;
            this.BinningX = p_infos.BinningX;
            this.BinningY = p_infos.BinningY;
            this.OriginOffset_X = p_infos.OriginOffset_X;
            this.OriginOffset_Y = p_infos.OriginOffset_Y;
        }
        /// <summary>
        /// Coordinates outside the image are ignored. For example (Width, 0) writes nothing, where
        /// the raw index would have reached the first pixel of row 1.
        /// </summary>
        public void SetAt(int x, int y, T value)
        {
            if (x >= 0 && x < this.Width && y >= 0 && y < this.Height)
                this.DATA[x + this.Width * y] = value;
        }
        /// <summary>
        /// Has no check against Width, so x = Width with y = 0 lands on pixel (0, 1). Only indices
        /// past the end of DATA throw IndexOutOfRangeException.
        /// </summary>
        public void SetAt_Unsafe(int x, int y, T value)
        {
            this.DATA[x + this.Width * y] = value;
        }
        /// <summary>
        /// Flat-index form of SetAt. Indices 0 to Width * Height - 1 are written and any other
        /// index is ignored.
        /// </summary>
        public void SetAt(int index, T value)
        {
            if (index >= 0 && index < this.Width * this.Height)
                this.DATA[index] = value;
        }
        /// <summary>
        /// Coordinates outside the image read as default(T), which is zero for numeric types.
        /// </summary>
        public T GetAt_Safe(int x, int y)
        {
            if (x >= 0 && x < this.Width && y >= 0 && y < this.Height)
                return this.DATA[x + this.Width * y];
            return default(T);
        }
        /// <summary>
        /// Same indexing as SetAt_Unsafe, with no checks. The flips, Crop and SumColumns use it
        /// inside their loops.
        /// </summary>
        public T GetAtUnsafe(int x, int y)
        {
            return this.DATA[x + this.Width * y];
        }
        /// <summary>
        /// Swaps row y with row h - y - 1 over the top half only. With h = 5, rows 0↔4 and 1↔3 are
        /// swapped and row 2 stays. Looping over the full height would swap each pair twice and
        /// undo the flip.
        /// </summary>
        public virtual void FlipVertically()
        {
            var w = this.Width;
            var h = this.Height;
            for (int x = 0; x < w; ++x)
            {
                for (int y = 0; y < h / 2; ++y)
                {
                    var y2 = h - y - 1;
                    var v = this.GetAtUnsafe(x,
                           y);
                    this.SetAt_Unsafe(x,
                           y,
                           this.GetAtUnsafe(x, y2));
                    this.SetAt_Unsafe(x, y2, v);
                }
            }
        }

        /// <summary>
        /// Mirrors columns by swapping x with w - x - 1 over the left half, so w = 4 swaps columns
        /// 0↔3 and 1↔2.
        /// </summary>
        public virtual void FlipHorizontally()
        {
            var w = this.Width;
            var h = this.Height;
            for (int x = 0; x < w / 2; ++x)
            {
                var x2 = w - x - 1;
                for (int y = 0; y < h; ++y)
                {
                    var v = this.GetAtUnsafe(x, y);
                    this.SetAt_Unsafe(x, y, this.GetAtUnsafe(x2, y));
                    this.SetAt_Unsafe(x2, y, v);
                }
            }
        }

        /// <summary>
        /// Rotate_90 reads the current Width and Height, so these are swapped only after the new
        /// array has been built. Binning is swapped too, so it keeps following the axes.
        /// </summary>
        public void Rotate()
        {
            this.DATA = this.Rotate_90();
            var t = this.Width;
            this.Width = this.Height;
            this.Height = t;
            t = this.BinningX;
            this.BinningX = this.BinningY;
            this.BinningY = t;
        }
        /// <summary>
        /// Builds a new array and leaves DATA and the size untouched. Here y walks the old columns
        /// and x walks the old rows. Old pixel (column c, row r) goes to column r, row Width - 1 -
        /// c of an image that is Height wide. With Width 3 and Height 2, old index 0 lands at 2 * 2
        /// + 0 = 4.
        /// </summary>
        public T[] Rotate_90()
        {
            var arNew = new T[this.DATA.Length];
            for (int y = 0; y < this.Width; ++y)
            {
                for (int x = 0; x < this.Height; ++x)
                {
                    var old = x * this.Width + y;
                    var vnew = (this.Width - y - 1) * this.Height + x;
                    arNew[vnew] = this.DATA[old];
                }
            }
            return arNew;
        }
        /// <summary>
        /// Old pixel (column c, row r) goes to column Height - 1 - r, row c. With Width 3 and
        /// Height 2, old index 0 lands at 0 * 2 + 1 = 1. Unlike Rotate_90, this method swaps the
        /// binning itself, so a caller that also swaps binning would swap it back.
        /// </summary>
        public T[] Rotate_270()
        {
            var arNew = new T[this.DATA.Length];
            for (int y = 0; y < this.Width; ++y)
            {
                for (int x = 0; x < this.Height; ++x)
                {
                    var ob = x * this.Width + y;
                    var yn = y;
                    var xn = this.Height - x - 1;
                    var nb = yn * this.Height + xn;
                    arNew[nb] = this.DATA[ob];
                }
            }
            // Like Rotate_90, the caller swaps Width and Height when it takes the new data.
            var t = this.BinningX;
            this.BinningX = this.BinningY;
            this.BinningY = t;
            return arNew;
        }

        /// <summary>
        /// Subtracts the operand in place, pixel by pixel, from the last index down. There is no
        /// length comparison here, so an operand shorter than this image throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void Remove(RallazoImage_Base<T> p_operand)
        {
            var length = this.DATA.Length;
            var opData = p_operand.DATA;
            while (length-- != 0)
                this.DATA[length] = Operator.Subtract(this.DATA[length], opData[length]);
        }

        /// <summary>
        /// Takes an int image whatever T is, and converts each operand pixel to T before adding it.
        /// When the lengths differ it returns false and changes nothing. Parallel.For writes each
        /// index from exactly one iteration.
        /// </summary>
        public bool Add(RallazoImage_Base<int> p_operand)
        {
            if (p_operand.DATA.Length != this.DATA.Length)
                return false;
            var arOperandPixel = p_operand.DATA;
            Parallel.For(0, this.DATA.Length, pixelIndex =>
              {
                  this.DATA[pixelIndex] = Operator.Add(this.DATA[pixelIndex], Operator.Convert<int, T>(arOperandPixel[pixelIndex]));
              });
            return true;
        }
        /// <summary>
        /// In-place subtraction, pixel by pixel, with the same length guard as Add.
        /// </summary>
        public bool Substract(RallazoImage_Base<T> p_operand)
        {
            if (p_operand.DATA.Length != this.DATA.Length)
                return false;
            var i = this.DATA.Length;
            var opData = p_operand.DATA;
            while (i-- != 0)
                this.DATA[i] = Operator.Subtract(this.DATA[i], opData[i]);
            return true;
        }
        /// <summary>
        /// Divides over the common length. If this image is longer, its remaining pixels are
        /// divided by the operand's last value, so 10 pixels over a 4-pixel operand use operand[3]
        /// for indices 4 to 9. An empty operand makes Last() throw InvalidOperationException.
        /// </summary>
        public bool Div(RallazoImage_Base<T> p_operand)
        {
            var i = Math.Min(this.DATA.Length, p_operand.DATA.Length);
            var opData = p_operand.DATA;
            while (i-- != 0)
                this.DATA[i] = Operator.Divide(this.DATA[i], opData[i]);
            var last = p_operand.DATA.Last();
            for (i = p_operand.DATA.Length; i < this.DATA.Length; ++i)
                this.DATA[i] = Operator.Divide(this.DATA[i], last);
            return true;
        }
        /// <summary>
        /// Goes through double so that an integer T can be divided by a fractional factor. Dividing
        /// by 0 yields infinity or NaN in double before the conversion back to T.
        /// </summary>
        public bool Div(double p_operand)
        {
            var i = this.DATA.Length;
            while (i-- != 0)
                this.DATA[i] = Operator.Convert<double, T>(Operator.Convert<T, double>(this.DATA[i]) / p_operand);

            return true;
        }
        /// <summary>
        /// In-place product, pixel by pixel. On a length mismatch it returns false and changes
        /// nothing.
        /// </summary>
        public bool Mult(RallazoImage_Base<T> p_operand)
        {
            if (p_operand.DATA.Length != this.DATA.Length)
                return false;
            var i = this.DATA.Length;
            var opData = p_operand.DATA;
            while (i-- != 0)
                this.DATA[i] = Operator.Multiply(this.DATA[i], opData[i]);
            return true;
        }
        /// <summary>
        /// Scales every pixel by one factor of the pixel type, in place.
        /// </summary>
        public bool Mult(T p_operand)
        {
            int i = this.DATA.Length;

            while (i-- != 0)
            {
                this.DATA[i] = Operator.Multiply(this.DATA[i], p_operand);
            }
            return true;
        }

        /// <summary>
        /// Right and Top are inclusive, and Bottom is the lower row. Out-of-range edges are clamped
        /// on the caller's own area object. For example, Width 100 with Left 10 and Right 200
        /// becomes Right 99 and a result 90 pixels wide. Left past Right gives width 0 through
        /// Math.Max.
        /// </summary>
        public virtual bool Crop(RallazoAreaInt area)
        {
            if (area.Right >= this.Width || area.Right < 0) area.Right = this.Width - 1;
            if (area.Left < 0) area.Left = 0;
            if (area.Top >= this.Height || area.Top < 0) area.Top = this.Height - 1;
            if (area.Bottom < 0) area.Bottom = 0;
            int nWidth = Math.Max((area.Right - area.Left + 1), 0);
            int nHeight = Math.Max((area.Top - area.Bottom + 1), 0);

            T[] arTemp = new T[nWidth * nHeight];

            for (int y = 0; y < nHeight; ++y)
            {
                for (int x = 0; x < nWidth; ++x)
                {
                    arTemp[x + y * nWidth] = this.GetAtUnsafe(x + area.Left, y + area.Bottom);
                }
            }

            // The colour planes still have the old size, and their crop takes exclusive ends.
            bool layersCropped = this.COLOR_LAYER.Crop(this.Width, this.Height, area.Left, area.Right + 1, area.Bottom, area.Top + 1);
            this.DATA = arTemp;
            this.Width = nWidth;
            this.Height = nHeight;
            // Returns the colour layer's result. DATA and the size are replaced either way.
            return layersCropped;
        }
        /// <summary>
        /// Unlike Crop, Right and Top are exclusive here, and the default area covers the whole
        /// image. The max starts at 0, so if every column sum is negative p_outMaxValue stays 0. An
        /// empty range leaves p_outMinValue at double.MaxValue.
        /// </summary>
        public double[] SumColumns(RallazoAreaInt p_inSubArea, out double p_outMinValue, out double p_outMaxValue)
        {
            if (p_inSubArea == null)
                p_inSubArea = new RallazoAreaInt
                {
                    Bottom = 0,
                    Top = this.Height,
                    Left = 0,
                    Right = this.Width
                };
            var arColumnSum = new double[p_inSubArea.Width];

            p_outMaxValue = 0;
            p_outMinValue = double.MaxValue;
            for (int x = p_inSubArea.Left; x < p_inSubArea.Right; ++x)
            {
                var i = x - p_inSubArea.Left;
                arColumnSum[i] = 0;
                for (int y = p_inSubArea.Bottom; y < p_inSubArea.Top; ++y)
                {
                    arColumnSum[i] += Operator.Convert<T, double>(this.GetAtUnsafe(x, y));
                }
                if (p_outMaxValue < arColumnSum[i])
                    p_outMaxValue = arColumnSum[i];
                if (p_outMinValue > arColumnSum[i])
                    p_outMinValue = arColumnSum[i];
            }
            return arColumnSum;
        }
        /// <summary>
        /// Calls Init first, so pixel sizes take the default and the wavelength start and step stay
        /// NaN. The exposure is multiplied by 1000, so 2.5 becomes 2500 ms.
        /// </summary>
        public void FillFromIsisImage(IsisImage p_srcImage)
        {
            RallazoImage_Characteristics infos = new RallazoImage_Characteristics()
            {
                Width = p_srcImage.imax,
                Height = p_srcImage.jmax,
                MaxPixelAduCapacity = 65535,
                Exposure_ms = (int)(p_srcImage.exposure * 1000),
            };
            this.Init(infos);
            int i = 0;
            for (int y = 0; y < this.Height; ++y)
            {
                for (int x = 0; x < this.Width; ++x)
                {
                    // srcIdx equals i on every step, so pic is copied index for index and keeps
                    // its row order.
                    int srcIdx = this.Width * (y) + (x);//Y stored from up to bottom
                    T value = Operator.Convert<int, T>(p_srcImage.pic[srcIdx]);
                    this.DATA[i++] = value;
                }
            }
        }
        /// <summary>
        /// The default area spans the whole image with exclusive Right and Top. sh takes
        /// MaxPixelAduCapacity truncated to int, and sb is 0.
        /// </summary>
        public IsisImage CreateIsisImage(RallazoAreaInt p_inArea = null)
        {
            IsisImage img = new IsisImage();
            if (p_inArea == null)
                p_inArea = new RallazoAreaInt()
                {
                    Left = 0,
                    Bottom = 0,
                    Right = this.Width,
                    Top = this.Height
                };
            img.pic = this.GetSubPixel_int(p_inArea);
            img.imax = p_inArea.Width;
            img.jmax = p_inArea.Height;
            img.sh = (int)this.MaxPixelAduCapacity;
            img.sb = 0;
            return img;
        }
        /// <summary>
        /// Sorts each pair of edges with Min and Max, so edges given in either order work,
        /// including the swapped Left and Right of the default. Ends are exclusive. On a 10-wide
        /// image, Left 2, Right 5, Bottom 1, Top 3 copies indices 12 to 14 and 22 to 24.
        /// </summary>
        public T[] GetSubPixel(RallazoAreaInt p_inArea)
        {
            if (p_inArea == null)
                p_inArea = new RallazoAreaInt()
                {
                    Right = 0,
                    Left = this.Width,
                    Bottom = 0,
                    Top = this.Height
                };
            T[] ret;
            int p = 0;
            int beginY = Math.Min(p_inArea.Bottom, p_inArea.Top);
            int endY = Math.Max(p_inArea.Bottom, p_inArea.Top);
            int beginX = Math.Min(p_inArea.Left, p_inArea.Right);
            int endX = Math.Max(p_inArea.Left, p_inArea.Right);
            if (beginX < 0)
                beginX = 0;
            ret = new T[(endY - beginY) * (endX - beginX)];
            for (int y = beginY; y < endY; y++)
            {
                var j = this.Width * y + beginX;
                var wcount = endX - beginX;
                while (wcount-- > 0)
                {
                    ret[p++] = this.DATA[j++];
                }
            }
            return ret;
        }
        /// <summary>
        /// Walks the area the same way as GetSubPixel, converting each pixel to Int32.
        /// CreateIsisImage fills pic from this method.
        /// </summary>
        public Int32[] GetSubPixel_int(RallazoAreaInt p_inArea)
        {
            if (p_inArea == null)
                p_inArea = new RallazoAreaInt()
                {
                    Right = 0,
                    Left = this.Width,
                    Bottom = 0,
                    Top = this.Height
                };
            Int32[] ret;
            int p = 0;
            int beginY = Math.Min(p_inArea.Bottom, p_inArea.Top);
            int endY = Math.Max(p_inArea.Bottom, p_inArea.Top);
            int beginX = Math.Min(p_inArea.Left, p_inArea.Right);
            int endX = Math.Max(p_inArea.Left, p_inArea.Right);
            if (beginX < 0)
                beginX = 0;
            ret = new Int32[(endY - beginY) * (endX - beginX)];
            for (int y = beginY; y < endY; y++)
            {
                var j = this.Width * y + beginX;
                var wcount = endX - beginX;
                while (wcount-- > 0)
                {
                    ret[p++] = Operator.Convert<T, Int32>(this.DATA[j++]);
                }
            }
            return ret;
        }
        /// <summary>
        /// Gives start + column * step for each column, so start 3800 with step 1.25 gives 3802.5
        /// for column 2. The values match GetWavelengthValues but are filled from the last column
        /// down.
        /// </summary>
        public double[] RetrieveXAxisValues()
        {
            var xAxisVals = new double[this.Width];
            int wcount = this.Width;
            while (wcount-- != 0)
            {
                xAxisVals[wcount] = wcount * this.PixelLambdaStep_Angstrom + this.PixelLambdaStart_Angstrom;
            }
            return xAxisVals;
        }
        /// <summary>
        /// Averages all pixels in double. An empty DATA divides 0 by 0 and returns NaN.
        /// </summary>
        public double Average()
        {
            double dSum = 0;
            int counter = this.DATA.Length;
            while (counter-- != 0)
            {
                dSum += Operator.Convert<T, double>(this.DATA[counter]);
            }
            dSum /= this.DATA.Length;
            return dSum;
        }

        /// <summary>
        /// Returns zero at this level. The method is virtual, so derived types can override it.
        /// </summary>
        public virtual T Max()
        {
            return Operator<T>.Zero;
        }


        /// <summary>
        /// Writes one line per element of DATA, wavelength then value, with the wavelength taken as
        /// start + i * step. The index i runs over the whole array, not per row. Numbers are
        /// formatted with the current culture, and FileMode.Create truncates an existing file.
        /// </summary>
        public bool WriteDatFile(FileInfo fi)
        {
            try
            {
                using (var sw = new StreamWriter(fi.Open(FileMode.Create, FileAccess.Write, FileShare.ReadWrite)))
                {
                    for (var i = 0; i < this.DATA.Length; i++)
                    {
                        var lamb = this.PixelLambdaStart_Angstrom + (this.PixelLambdaStep_Angstrom * i);
                        sw.WriteLine($"{lamb} {this.DATA[i]}");
                    }
                }
                return true;
            }
            catch(Exception e)
            {
                RallazoLogger.LogError("Dat file error: " + e.Message);
                return false;
            }
        }
    }
}
