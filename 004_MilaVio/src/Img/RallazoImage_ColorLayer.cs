/*
 * Keeps optional red, green and blue planes of an image as three flat row-major arrays of equal
 * length, plus the largest value seen in each. Whether layers exist is decided from the red array
 * alone, so the three arrays are allocated and replaced together, as Alloc, CopyFrom and Crop do.
 * Pixel lookups and cropping take the image width and height from the caller, since the layers do
 * not store them.
 */
using MiscUtil;
using System;
using System.Diagnostics.CodeAnalysis;

namespace MilaVio.Img
{
    public class RallazoImage_ColorLayer<T> where T : struct
    {
        public T[] LAYER_RED { get; set; }
        public T[] LAYER_GREEN { get; set; }
        public T[] LAYER_BLUE { get; set; }
        /// <summary>
        /// The maxima start at zero and ComputeMaxValues only raises them, so data with only
        /// negative values leaves a maximum of zero.
        /// </summary>
        public T MAX_RED = Operator<T>.Zero;
        public T MAX_GREEN = Operator<T>.Zero;
        public T MAX_BLUE = Operator<T>.Zero;
        public bool HasColorLayer => Length > 0;

        public int Length
        {
            get
            {
                if (LAYER_RED != null)
                {
                    return LAYER_RED.Length;
                }
                return 0;
            }
        }
        #region ctor

        public RallazoImage_ColorLayer()
        {}

        #endregion

        #region methods

        public void Alloc(int size)
        {
            LAYER_BLUE = new T[size];
            LAYER_GREEN = new T[size];
            LAYER_RED = new T[size];
        }

        public void CopyFrom(RallazoImage_ColorLayer<T> p_src)
        {
            // Alloc creates fresh arrays, so the copy shares no storage with p_src. All three
            // arrays are sized from p_src's red length, so p_src's green and blue arrays must be
            // no longer than red, or CopyTo throws.
            Alloc(p_src.Length);
            if (p_src.Length > 0)
            {
                p_src.LAYER_RED.CopyTo(LAYER_RED, 0);
                p_src.LAYER_GREEN.CopyTo(LAYER_GREEN, 0);
                p_src.LAYER_BLUE.CopyTo(LAYER_BLUE, 0);
            }
        }

        public bool GetRedAt(int x, int y, int width, out T val)
        {
            // Only the flat index is bounds-checked. x = 2, y = 1, width = 4 gives index 6, and an
            // x of width or more reads from the next row instead of failing.
            int index = x + (y * width);
            if ((index < LAYER_RED.Length) && (index >= 0))
            {
                val = LAYER_RED[index];
                return true;
            }
            else
            {
                val = default(T);
                return false;
            }
        }

        public bool GetGreenAt(int x, int y, int width, out T val)
        {
            int index = x + (y * width);
            if ((index < LAYER_GREEN.Length) && (index >= 0))
            {
                val = LAYER_GREEN[index];
                return true;
            }
            else
            {
                val = default(T);
                return false;
            }
        }

        public bool GetBlueAt(int x, int y, int width, out T val)
        {
            int index = x + (y * width);
            if ((index < LAYER_BLUE.Length) && (index >= 0))
            {
                val = LAYER_BLUE[index];
                return true;
            }
            else
            {
                val = default(T);
                return false;
            }
        }

        /// <summary>
        /// The maxima are not reset first, so calling again after the data changes keeps any larger
        /// earlier value.
        /// </summary>
        public void ComputeMaxValues()
        {
            if (HasColorLayer)
            {
                int index = Length;
                while (index-- > 0)
                {
                    if (Operator<T>.GreaterThan(LAYER_RED[index], MAX_RED))
                    {
                        MAX_RED = LAYER_RED[index];
                    }
                    if (Operator<T>.GreaterThan(LAYER_GREEN[index], MAX_GREEN))
                    {
                        MAX_GREEN = LAYER_GREEN[index];
                    }

                    if (Operator<T>.GreaterThan(LAYER_BLUE[index], MAX_BLUE))
                    {
                        MAX_BLUE = LAYER_BLUE[index];
                    }
                }
            }
        }

        public bool MaxNotZero()
        {
            return !Operator<T>.Equal(MAX_RED, Operator<T>.Zero) && !Operator<T>.Equal(MAX_GREEN, Operator<T>.Zero) && !Operator<T>.Equal(MAX_BLUE, Operator<T>.Zero);
        }

        /// <summary>
        /// Bounds are checked against the full image before any layer changes, so on false all
        /// three layers are left as they were. With no layers, the call succeeds without doing
        /// anything.
        /// </summary>
        public bool Crop(int width, int height, int startX, int endX, int startY, int endY)
        {
            if (!HasColorLayer)
            {
                return true;
            }

            if (startX < 0 || endX > width || startY < 0 || endY > height)
            {
                return false;
            }

            LAYER_RED = Crop(LAYER_RED, width, height, startX, endX, startY, endY);
            LAYER_GREEN = Crop(LAYER_GREEN, width, height, startX, endX, startY, endY);
            LAYER_BLUE = Crop(LAYER_BLUE, width, height, startX, endX, startY, endY);
            return true;
        }

        /// <summary>
        /// The end coordinates are exclusive. Cropping a 4-wide image with startX 1, endX 3, startY
        /// 1, endY 2 gives a 2 × 1 result holding source indices 5 and 6. An end before its start
        /// gives a zero size and an empty array.
        /// </summary>
        private T[] Crop(T[] Data, int width, int height, int startX, int endX, int startY, int endY)
        {
            int newWidth = Math.Max(endX - startX, 0);
            int newHeight = Math.Max(endY - startY, 0);

            T[] newArrayData = new T[newWidth * newHeight];

            for (int yIndex = 0; yIndex < newHeight; yIndex++)
            {
                for (int xIndex = 0; xIndex < newWidth; xIndex++)
                {
                    newArrayData[xIndex + (yIndex * newWidth)] = Data[(xIndex + startX) + ((yIndex + startY) * width)];
                }
            }
            return newArrayData;
        }
        #endregion
    }

}
