/*
 * Computes statistics over a rectangular pixel region of a generic image: sum, average, min, max,
 * the middle value of the sorted pixels, and counts of pixels near the image's ADU capacity. The
 * constructor normalises the region once, swapping reversed bounds and clamping them to the image,
 * and Compute then walks the region row by row through the flat DATA array. ComputeSaturation
 * turns the counters that Compute fills into percentages, and it calls Compute itself while Sum is
 * still zero. ComputeFocus scores sharpness from neighbour differences over the same region. The
 * static Interpolate linearly remaps an array to a new value range.
 */
using System;
using System.Text;
using MilaVio.Img;
using MilaVio.Common.Units;
using MilaVio.Common.Tools;
using System.Windows;
using MiscUtil;

namespace MilaVio.Img 
{
    /// <summary>
    /// A class to compute density stats on an area of an image.
    /// </summary>
    public class RallazoImageStats<T> where T : struct
    {
        /// <summary>
        /// Image to compute stats of.
        /// </summary>
        private RallazoImage_Base<T> Image { get; set; }

        /// <summary>
        /// Area where to compute stats.
        /// </summary>
        private RallazoAreaInt Area { get; set; }

        /// <summary>
        /// The constructor zeroes the statistics and only Compute fills them, so reading them
        /// before Compute returns zeros.
        /// </summary>
        public double Min { get; set; }
        public double Max { get; set; }
        public double Average { get; set; }
        /// <summary>
        /// Compute fills this with the entry at index size/2 of the sorted pixel buffer. Average
        /// holds the arithmetic mean.
        /// </summary>
        public double Mean { get; set; }
        public double Sum { get; set; }
        /// <summary>
        /// Red-threshold pixels are counted only inside the orange branch, so
        /// AboveRedWarningPixelCount never exceeds AboveOrangeWarningPixelCount.
        /// </summary>
        public int AboveOrangeWarningPixelCount { get; set; }
        public int AboveRedWarningPixelCount { get; set; }
        public int Count { get; set; }

        /// <summary>
        /// Builder of image stats.
        /// </summary>
        /// <param name="p_inImage">Image to compute stats of.</param>
        public RallazoImageStats(RallazoImage_Base<T> p_inImage) : this(p_inImage, new RallazoAreaInt() { 
            Left = 0, 
            Right = p_inImage.Width - 1, 
            Bottom = 0, 
            Top = p_inImage.Height - 1, 
        })
        {
        }

        /// <summary>
        /// Builder of image stats.
        /// </summary>
        /// <param name="p_inImage">Image to compute stats of.</param>
        /// <param name="p_inArea">Area where to compute stats.</param>
        public RallazoImageStats(RallazoImage_Base<T> p_inImage, RallazoAreaInt p_inArea)
        {
            Image = p_inImage;
            // A null area falls back to the whole image, the same rectangle the one-argument
            // constructor builds.
            if (p_inArea == null)
            {
                Area = new RallazoAreaInt() { 
                    Left = 0, 
                    Right = p_inImage.Width - 1, 
                    Bottom = 0, 
                    Top = p_inImage.Height - 1, 
                };
            }
            else
            {
                Area = p_inArea;
            }
            // Reversed bounds are swapped rather than rejected, so an area with Left 10 and Right
            // 3 becomes Left 3, Right 10.
            if (Area.Right < Area.Left)
            {
                int t = Area.Right;
                Area.Right = Area.Left;
                Area.Left = t;
            }
            if (Area.Top < Area.Bottom)
            {
                int t = Area.Top;
                Area.Top = Area.Bottom;
                Area.Bottom = t;
            }
            // Clamping after the swap keeps each bound inside the image, so on a 100-pixel-wide
            // image Right 150 becomes 99. An area lying wholly outside can end with Left 120 and
            // Right 99, which makes size in Compute negative and skips the pixel loop.
            if (Area.Left < 0) Area.Left = 0;
            if (Area.Right >= Image.Width) Area.Right = Image.Width-1;
            if (Area.Bottom < 0) Area.Bottom = 0;
            if (Area.Top >= Image.Height) Area.Top = Image.Height - 1;

            // Init
            Min = 0.0;
            Max = 0.0;
            Average = 0.0;
            Mean = 0.0;
            Sum = 0.0;
            Count = 0;
        }

        /// <summary>
        /// Reports Max, Min, Average, Mean and Sum, but not Count or the warning counters.
        /// </summary>
        public override string ToString()
        {
            return "max:" + Max.ToString() + "; Min: " + Min.ToString() + "; Average:" + Average.ToString() + "; Mean:" + Mean.ToString() + "; Sum:" + Sum.ToString(); 
        }

        /// <summary>
        /// Compute image stats.
        /// </summary>
        /// <returns>True if it succeeded, False otherwise.</returns>
        public bool Compute()
        {
            // Returns false only when no image is set. Every other path returns true, including an
            // empty area.
            if (Image == null) return false;

            if (Area == null)
            {
                Area = new RallazoAreaInt()
                {
                    Bottom = 0,
                    Left = 0,
                    Top = Image.Height - 1,
                    Right = Image.Width - 1,
                };
            }
            
            // Init
            Sum = 0.0;
            Average = 0.0;
            Mean = 0.0;
            Min = 0.0;
            Max = 0.0;
            Count = 0;

            AboveRedWarningPixelCount = 0;
            AboveOrangeWarningPixelCount = 0;

            // Pixel count of the inclusive rectangle: Left 2, Right 5, Bottom 0, Top 3 gives 4 × 4
            // = 16. When the count is zero or negative, every statistic stays at zero.
            int size = (Area.Right - Area.Left + 1) * (Area.Top - Area.Bottom + 1);
            if (size > 0)
            {
                T[] mediane = new T[size];
                int i = 0;
            
            
                // Seeding Min and Max with the Int32 extremes lets the first pixel replace both.
                Min = Int32.MaxValue;
                Max = Int32.MinValue;

                // Warnings are measured against the image's full-scale value. With a capacity of
                // 65535, red starts above 62258.25 and orange above 58981.5.
                double redWarningTreshold = Image.MaxPixelAduCapacity * (0.95);
                double orangeWarningTreshold = Image.MaxPixelAduCapacity * (0.90);

                for (int currRow = Area.Bottom; currRow <= Area.Top; currRow++)
                {

                    // DATA is row-major, so pixel (Left, row) sits at Width*row+Left, and
                    // currPixelID advances by one per column.
                    int currPixelID = Image.Width * currRow + Area.Left;

                    for (int currColumn = 0; currColumn <= Area.Width; currColumn++)
                    {
                        T pixelValue = Image.DATA[currPixelID++];
                        double pixelValueDbl = Operator.Convert<T,double>(pixelValue);
                        
                        Count++;
                        Sum += pixelValueDbl;

                        mediane[i++] = pixelValue;

                        /* High mark */
                        if (Max < pixelValueDbl)
                        {
                            Max = pixelValueDbl;
                        }

                        /* Low mark */
                        if (Min > pixelValueDbl)
                        {
                            Min = pixelValueDbl;
                        }

                        // The > 0 tests turn warnings off when the capacity is zero, negative or
                        // NaN, because any comparison with NaN is false.
                        if (orangeWarningTreshold > 0 && pixelValueDbl > orangeWarningTreshold)
                        {
                            AboveOrangeWarningPixelCount++;
                            if (redWarningTreshold > 0 && pixelValueDbl > redWarningTreshold)
                            {
                                AboveRedWarningPixelCount++;
                            }
                        }
                    }
                }

                // Sum divided by Count, so pixels 10, 20 and 60 give 30.
                Average = Sum / Count;

                // Index size/2 takes the upper of the two middle entries for an even count, so
                // sorted 1, 3, 5, 7 yields 5.
                Array.Sort<T>(mediane);
                Mean = Operator.Convert<T,double>(mediane[size/2]);
            }
            
            return true;
        }
        
        /// <summary>
        /// Interpolate image data.
        /// </summary>
        /// <param name="p_inData">Data to interpolate</param>
        /// <param name="p_inMin">Initial minimum data value</param>
        /// <param name="p_inMax">Initial maximum data value</param>
        /// <param name="p_inNewMin">New minimum data value after interpolation</param>
        /// <param name="p_inNewMax">New maximum data value after interpolation</param>
        /// <param name="p_outArInterpolated">Interpolated image data</param>
        /// <returns>True if succeeded</returns>
        public static bool Interpolate(T[] p_inData, T p_inMin, T p_inMax, T p_inNewMin, T p_inNewMax, out T[] p_outArInterpolated)
        {
            // Fails with an empty output when there is no input or the target maximum is zero or
            // negative.
            if (p_inData.Length == 0 || Operator<T>.LessThanOrEqual(p_inNewMax, Operator<T>.Zero))
            {
                p_outArInterpolated = new T[0];
                return false;
            }

            p_outArInterpolated = new T[p_inData.Length];

            // Each value maps linearly as newMin + (v - min) × (newMax - newMin) / (max - min).
            // With min 0, max 1000, newMin 0 and newMax 255, the value 500 gives 127.5 before
            // conversion back to T.
            double low1 = Operator.Convert<T, double>(p_inMin);
            double range1 = Operator.Convert<T, double>(p_inMax) - low1;

            double range2 = Operator.Convert<T, double>(p_inNewMax) - Operator.Convert<T, double>(p_inNewMin);
            double factor = 0.0;

            // A zero source range leaves factor at zero, so every output becomes newMin.
            if (range1 != 0)
            {
                factor = range2 / range1;
            }

            int i = p_inData.Length;
            double low2 = Operator.Convert<T, double>(p_inNewMin);
            
            while (i-- != 0)
            {
                double currData = Operator.Convert<T, double>(p_inData[i]);
                double norm = currData - low1;
                double val = low2 + norm * factor;
                // Results are capped at Int32.MaxValue before conversion to T, and there is no
                // lower cap.
                if (val >= Int32.MaxValue)
                    val = Int32.MaxValue;
                p_outArInterpolated[i] = Operator.Convert<double, T>(val);
            }

            return true;
        }

        /// <summary>
        /// Compute the saturation of an image. It calculates the % of pixels which are above specific thresholds.
        /// </summary>
        /// <param name="red_warning">Indicates if there is a red alert</param>
        /// <param name="orange_warning">Indicates if there is an orange alert</param>
        /// <param name="above_red_pct">% of pixels above the red threshold</param>
        /// <param name="above_orange_pct">% of pixels above the orange threshold</param>
        /// <returns>True if succeeded</returns>
        public bool ComputeSaturation(out bool red_warning, out bool orange_warning, out double above_red_pct, out double above_orange_pct)
        {
            // A zero Sum is read as "Compute has not run", so an area whose pixels all read zero
            // is recomputed on every call.
            if (Sum == 0) Compute();

            int t = Count;
            if (t == 0) t = 1;

            // Integer division truncates before the result is stored as a double: 3 of 250 pixels
            // gives 300/250 = 1, and 2 of 250 gives 0. A zero Count is replaced by one so the
            // division cannot be by zero.
            above_red_pct = AboveRedWarningPixelCount * 100 / t;
            above_orange_pct = AboveOrangeWarningPixelCount * 100 / t;

            // A flag is raised once at least 1% of the counted pixels exceed its threshold.
            orange_warning = above_orange_pct >= 1.0;
            red_warning = above_red_pct >= 1.0;

            // The return value only reflects whether the image reports a capacity. The outputs are
            // filled either way.
            return !double.IsNaN(Image.MaxPixelAduCapacity);
        }

        /// <summary>
        /// Compute image focus level.
        /// </summary>
        public double ComputeFocus()
        {
            double sumAdu = 0.0, stepAdu = 0.0;
            int stepCount = 0;
            // Diagonal neighbour differences are weighted by √2/2, about 0.707, relative to the
            // four direct neighbours.
            double coeffDiag = Math.Sqrt(2.0) / 2.0;

            // Rows run from Bottom to Top-1, one row fewer than Compute visits. Each row covers
            // Area.Width pixels starting at Left.
            for (int currRow = Area.Bottom; currRow < Area.Top; currRow++)
            {
                int pixID = Image.Width * currRow + Area.Left;
                int nbPixel = Area.Width;

                while (nbPixel-- > 0)
                {
                    double crNodeAdu = Operator.Convert<T,double>(Image.DATA[pixID]);
                    sumAdu += crNodeAdu;
                    
                    double adu;

                    // The 3×3 window includes the centre pixel, which adds a zero difference but
                    // still increments stepCount. Neighbours are addressed by flat offsets, so
                    // only positions outside DATA are skipped.
                    for (int y = -1; y <= 1; y++)
                        for (int x = -1; x <= 1; x++)
                        {
                            int pos = pixID + y*Image.Width + x;
                            if (pos >= 0 && pos < Image.DATA.Length)
                            {
                                adu = Math.Abs(Operator.Convert<T, double>(Image.DATA[pos]) - crNodeAdu);
                                if (y != 0 && x != 0) adu *= coeffDiag;
                                stepAdu += adu;
                                stepCount++;
                            }
                        }

                    pixID++;
                }
            }

            // When the image reports no capacity, 65535 is used as full scale.
            int maxPixelAduCapacityInt = UInt16.MaxValue;
            if (!double.IsNaN(Image.MaxPixelAduCapacity))
                maxPixelAduCapacityInt = (int)Image.MaxPixelAduCapacity;
            // The mean neighbour difference is scaled by area × capacity / total intensity. This
            // makes the score track contrast relative to overall brightness.
            double factor = (double)Area.Width * Area.Height * maxPixelAduCapacityInt / sumAdu;
            return ((stepAdu / stepCount) * factor);
        }
    }
}
