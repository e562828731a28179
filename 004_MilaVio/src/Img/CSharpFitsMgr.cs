/*
 * Reads and writes generic images as FITS files through the nom.tam.fits library. Save turns the
 * image's flat pixel array into image data: a single row stays 1D, and taller images become one
 * array per row. It then builds a header from the image's stored keys plus wavelength and exposure
 * values, and writes a primary HDU followed by red, green and blue HDUs when color layers exist.
 * Load walks the HDUs in file order. It puts the first into the image's size, data and
 * header-derived properties and the next three into the color layers, so Load expects the layers
 * in the order Save writes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MiscUtil;
using nom.tam.fits;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;

namespace MilaVio.Img
{
    /// <summary>
    /// Holds only static members; T is the pixel type of the image, and every pixel crossing the
    /// file boundary is converted to or from T with MiscUtil's Operator.Convert.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class CSharpFitsMgr<T> where T : struct
    {
        #region save

        /// <summary>
        /// Copies every stored key of the image into a FITS header according to its declared type,
        /// then appends wavelength and exposure values. A key that throws while being added is
        /// logged and skipped, so one bad key does not stop the rest. The header passed in must
        /// already describe the image data, since the shape keywords come from it.
        /// </summary>
        protected static void FillFitsHeader(RallazoImageFit<T> p_rallazoImage, Header p_fitsHeader)
        {
            foreach (FITS.FitsKey key in p_rallazoImage.m_header.DIC_FITS_KEYS.Values)
            {
                try
                {
                    // BITPIX is skipped because the Header built from the ImageData already
                    // carries the value matching the array's element type. A stored value could
                    // disagree with the data actually written, for instance when Save switches a
                    // single-row image to float.
                    if (key.KEYWORD == "BITPIX")
                    {
                        continue;
                    }
                    switch (key.TYPE)
                    {
                        case FITS.FitsKeyType.BOOLEAN:
                            p_fitsHeader.AddValue(key.KEYWORD, key.KEYVAL_BOOL, key.COMMENT);
                            break;
                        case FITS.FitsKeyType.DOUBLE:
                            p_fitsHeader.AddValue(key.KEYWORD, key.KEYVAL_DOUBLE, key.COMMENT);
                            break;
                        case FITS.FitsKeyType.FLAG:
                            // A FLAG key has no value of its own, so it is written with an empty
                            // string value and only its comment.
                            p_fitsHeader.AddValue(key.KEYWORD, "", key.COMMENT);
                            break;
                        case FITS.FitsKeyType.INTEGER:
                            p_fitsHeader.AddValue(key.KEYWORD, key.KEYVAL_INT, key.COMMENT);
                            break;
                        case FITS.FitsKeyType.STRING:
                            p_fitsHeader.AddValue(key.KEYWORD, key.KEYVAL_STR, key.COMMENT);
                            break;
                    }
                }
                catch (Exception e)
                {
                    RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RallazoImageFit_FillHeader_Error, e.Message), LogLevel.Basic, false);
                }
            }
            // A zero value is treated as unset and not written. These cards are appended after the
            // stored keys for every HDU, since FillFitsHeader runs for the primary and for each
            // color layer.
            if (p_rallazoImage.PixelLambdaStart_Angstrom != 0d)
            {
                p_fitsHeader.AddValue("CRVAL1", p_rallazoImage.PixelLambdaStart_Angstrom, FITS.FitsComments.DIC_COMMENT["CRVAL1"]);
            }
            if (p_rallazoImage.PixelLambdaStep_Angstrom != 0d)
            {
                p_fitsHeader.AddValue("CDELT1", p_rallazoImage.PixelLambdaStep_Angstrom, FITS.FitsComments.DIC_COMMENT["CDELT1"]);
            }
            if (p_rallazoImage.Exposure_ms != 0)
            {
                // Exposure is kept in milliseconds but written in seconds: 2500 ms becomes EXPTIME
                // = 2.5.
                p_fitsHeader.AddValue("EXPTIME", p_rallazoImage.Exposure_ms / 1000d, FITS.FitsComments.DIC_COMMENT["EXPTIME"]);
            }
        }

        /// <summary>
        /// Walks every card of a header read from file and parses its value: string cards keep
        /// their text, and every other card is parsed as a double. Only CRVAL1, CDELT1 and EXPTIME
        /// change the image here; other cards have no effect in this method. A card whose value
        /// fails to parse throws; the error is logged and the walk goes on with the next card.
        /// </summary>
        protected static void FillRallazoHeader(Header p_inHeader, RallazoImageFit<T> p_rallazoImage)
        {
            System.Collections.IEnumerator it = p_inHeader.GetEnumerator();
            while (it.MoveNext())
            {
                System.Collections.DictionaryEntry de = (System.Collections.DictionaryEntry)it.Current;
                HeaderCard key = (HeaderCard)de.Value;
                try
                {
                    // The END card closes the header and carries no value, so it is skipped.
                    if (key.Key == "END")
                    {
                        continue;
                    }
                    FITS.FitsKey fitsKey;
                    if (key.IsStringValue)
                    {
                        fitsKey = new FITS.FitsKey(key.Key, key.Value) { COMMENT = key.Comment };
                    }
                    else
                    {
                        // Non-string values go through StringToDouble; a value it cannot parse
                        // throws into the catch below.
                        fitsKey = new FITS.FitsKey(key.Key, RallazoConvert.StringToDouble(key.Value), "") { COMMENT = key.Comment };
                    }

                    switch (key.Key)
                    {
                        case "CRVAL1":
                            p_rallazoImage.PixelLambdaStart_Angstrom = fitsKey.KEYVAL_DOUBLE;
                            break;
                        case "CDELT1":
                            p_rallazoImage.PixelLambdaStep_Angstrom = fitsKey.KEYVAL_DOUBLE;
                            break;
                        case "EXPTIME":
                            // EXPTIME is in seconds in the file and in milliseconds in the image,
                            // and the cast truncates: 2.5 s gives 2500 ms, and 0.0015 s gives 1
                            // ms.
                            p_rallazoImage.Exposure_ms = (int)(fitsKey.KEYVAL_DOUBLE * 1000);
                            break;
                    }
                }
                catch (Exception e)
                {
                    RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RallazoImageFit_ReadHeader_Error, e.Message), LogLevel.Basic, false);
                }
            }
        }

        /// <summary>
        /// Writes the image to p_fi and returns true on success. It refuses an existing file unless
        /// p_inOverwrite is set, and it refuses an image with no rows, logging a warning in both
        /// cases. All HDUs are built in memory before the file is opened, so an exception while
        /// building them leaves any existing file as it was. Any exception is logged and becomes
        /// false.
        /// </summary>
        public static bool Save(RallazoImageFit<T> p_rallazoImage, FileInfo p_fi, bool p_inOverwrite)
        {
            bool ret = true;
            if (!p_inOverwrite && p_fi.Exists)
            {
                RallazoLogger.LogWarning(string.Format(Resources.Localization.RallazoStrings.PageAcquisition_SaveToFile_OverwriteError, p_fi.Name), LogLevel.Basic, false);
                return false;
            }

            if (p_rallazoImage.Height < 1)
            {
                RallazoLogger.LogWarning(string.Format("Cannot save a empty image"), LogLevel.Basic, false);
                return false;
            }

            try
            {
                Fits fits = new Fits();
                ImageData imgData = new ImageData();
                // With the IsisCheck setting on, a single-row image whose path contains one of the
                // two name fragments is stored as 32-bit floats whatever T is. Every other image
                // keeps the element type T.
                if (p_rallazoImage.Height == 1 && RallazoConfig.INSTANCE.IsisCheck)
                {
                    if (p_fi.FullName.Contains("Object.calibWavelength.fit") || p_fi.FullName.Contains("calibIR"))
                    {
                        float[] arrayData = new float[p_rallazoImage.DATA.Length];
                        for (int i = 0; i < p_rallazoImage.DATA.Length; i++)
                        {
                            arrayData[i] = Operator.Convert<T, float>(p_rallazoImage.DATA[i]);
                        }
                        imgData = new ImageData(arrayData);
                    }
                    else
                    {
                        imgData = GetImageData(p_rallazoImage, p_rallazoImage.DATA);
                    }
                }
                else
                {
                    imgData = GetImageData(p_rallazoImage, p_rallazoImage.DATA);
                }

                // Creating the header from the data gives it the shape and type keywords before
                // the image's own keys are added.
                Header header = new Header(imgData);

                FillFitsHeader(p_rallazoImage, header);

                ImageHDU hdu = (ImageHDU)FitsFactory.HDUFactory(header, imgData);
                fits.AddHDU(hdu);

                // Each color layer becomes its own HDU, written red, green, blue after the
                // primary, and each gets the same keys as the primary. Load maps HDUs 1, 2 and 3
                // back to these layers by position, so the order must match on both sides.
                if (p_rallazoImage.COLOR_LAYER.HasColorLayer)
                {
                    imgData = GetImageData(p_rallazoImage, p_rallazoImage.COLOR_LAYER.LAYER_RED);
                    header = new Header(imgData);
                    header.AddComment("Red layer");
                    FillFitsHeader(p_rallazoImage, header);
                    fits.AddHDU((ImageHDU)FitsFactory.HDUFactory(header, imgData));

                    imgData = GetImageData(p_rallazoImage, p_rallazoImage.COLOR_LAYER.LAYER_GREEN);
                    header = new Header(imgData);
                    header.AddComment("Green layer");
                    FillFitsHeader(p_rallazoImage, header);
                    fits.AddHDU((ImageHDU)FitsFactory.HDUFactory(header, imgData));

                    imgData = GetImageData(p_rallazoImage, p_rallazoImage.COLOR_LAYER.LAYER_BLUE);
                    header = new Header(imgData);
                    header.AddComment("Blue layer");
                    FillFitsHeader(p_rallazoImage, header);
                    fits.AddHDU((ImageHDU)FitsFactory.HDUFactory(header, imgData));
                }

                // FileMode.Create truncates an existing file, which is why the overwrite check
                // runs first. FileShare.Read lets other readers open the file during the write.
                using (FileStream fs = p_fi.Open(FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    fits.Write(fs);
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RallazoImageFit_Save_Error, p_fi.FullName, e.Message), LogLevel.Basic, true);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Wraps a flat row-major pixel array as FITS image data. A single-row image stays a 1D
        /// array. Otherwise the data is split into Height rows of Width pixels, so pixel (x, y)
        /// goes to row y, column x. p_arData must hold at least Height × Width values, or the copy
        /// runs out of range.
        /// </summary>
        private static ImageData GetImageData(RallazoImageFit<T> p_rallazoImage, T[] p_arData)
        {
            ImageData imgData;
            if (p_rallazoImage.Height == 1)
            {
                imgData = new ImageData(p_arData);
            }
            else
            {
                T[][] arrayData = new T[p_rallazoImage.Height][];
                int index = p_rallazoImage.Height;
                while (index-- > 0)
                {
                    arrayData[index] = new T[p_rallazoImage.Width];
                    // Rows and columns are both filled from their last element backwards. For
                    // Width 4 and row 1, idxSrc starts at 7, and source elements 7, 6, 5, 4 land
                    // in columns 3, 2, 1, 0.
                    int idxSrc = ((index + 1) * p_rallazoImage.Width) - 1;
                    int idxDest = p_rallazoImage.Width;
                    while (idxDest-- != 0)
                    {
                        arrayData[index][idxDest] = p_arData[idxSrc--];
                    }
                }
                imgData = new ImageData(arrayData);
            }
            return imgData;
        }
        #endregion

        #region load

        /// <summary>
        /// Replaces the image's header with an empty one and reads every HDU of the file in order.
        /// HDU 0 sets the image size, data, wavelength and exposure; HDUs 1 to 3 fill the red,
        /// green and blue layers; later HDUs are read but not stored. A layer that fails
        /// ReadFitData makes the result false, but the loop carries on with the next HDU. An
        /// exception, including a non-image HDU failing the cast, ends the read with false and is
        /// logged only when traceError is set.
        /// </summary>
        public static bool Load(RallazoImageFit<T> p_rallazoImage, string p_inFilename, bool traceError = true)
        {
            bool ret = true;
            p_rallazoImage.m_header = new FITS.FitsHeader();

            try
            {
                Fits fits = new Fits(p_inFilename);
                ImageHDU hdu = (ImageHDU)fits.ReadHDU();

                int layer = 0;
                // A do-while fits here because the first HDU was read before the loop; the loop
                // ends when ReadHDU returns null after the last HDU.
                do
                {
                    T[] arData;
                    int width, height;
                    if (ReadFitData(hdu, out width, out height, out arData, p_inFilename, traceError))
                    {
                        switch (layer)
                        {
                            case 0:
                                p_rallazoImage.Init(width, height);
                                p_rallazoImage.DATA = arData;
                                FillRallazoHeader(hdu.Header, p_rallazoImage);
                                break;

                            case 1:
                                p_rallazoImage.COLOR_LAYER.LAYER_RED = arData;
                                break;
                            case 2:
                                p_rallazoImage.COLOR_LAYER.LAYER_GREEN = arData;
                                break;
                            case 3:
                                p_rallazoImage.COLOR_LAYER.LAYER_BLUE = arData;
                                break;
                        }
                    }
                    else
                    {
                        ret = false;
                    }
                    layer++;
                    hdu = (ImageHDU)fits.ReadHDU();
                } while (hdu != null);

                fits.Close();
            }
            catch (Exception e)
            {
                ret = false;
                if (traceError)
                {
                    RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RallazoFitsIO_Load_error, p_inFilename, e.Message), LogLevel.Basic, true);
                }    
            }

            return ret;
        }

        /// <summary>
        /// Converts one image HDU into a flat row-major T array and reports its size. Two axes are
        /// read as rows then columns, and one axis as a single row of width Axes[0]. Any other axis
        /// count, or a BITPIX other than 8, 16, 32, 64, -32 or -64, gives false, logged only when
        /// traceError is set. BITPIX picks the reader whose casts match the kernel's element type.
        /// If the HDU has no data array, the method returns true with a 1 × 1 size and an empty
        /// array.
        /// </summary>
        private static bool ReadFitData(ImageHDU hdu, out int width, out int height, out T[] p_outData, string p_inFilename, bool traceError = true)
        {
            bool ret;
            height = 1;
            width = 1;
            p_outData = new T[0];
            ret = true;
            System.Array arImgData = (System.Array)hdu.Kernel;
            if (arImgData != null)
            {
                if (hdu.Axes.Length == 2)
                {
                    // Axes[0] is taken as the row count and Axes[1] as the column count, the same
                    // layout GetImageData writes, so a saved image reads back with its width and
                    // height unchanged.
                    height = hdu.Axes[0];
                    width = hdu.Axes[1];
                    p_outData = new T[height * width];
                    switch (hdu.BitPix)
                    {
                        case 8:
                            Read2DByte(p_outData, arImgData);
                            break;
                        case 16:
                            Read2DUInt16(p_outData, arImgData);
                            break;
                        case 32:
                            Read2DInt32(p_outData, arImgData);
                            break;
                        case 64:
                            Read2DInt64(p_outData, arImgData);
                            break;
                        case -32:
                            Read2DSingle(p_outData, arImgData);
                            break;
                        case -64:
                            Read2DDouble(p_outData, arImgData);
                            break;
                        default:
                            if (traceError)
                            {
                                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RallazoFitsIO_Load_errorBadNumberOfBitPerPixel, p_inFilename, hdu.BitPix), LogLevel.Basic, true);
                            }
                            ret = false;
                            break;
                    }
                }
                else if (hdu.Axes.Length == 1)
                {
                    width = hdu.Axes[0];
                    p_outData = new T[hdu.Axes[0]];
                    switch (hdu.BitPix)
                    {
                        case 8:
                            Read1DByte(p_outData, arImgData);
                            break;
                        case 16:
                            Read1DUInt16(p_outData, arImgData);
                            break;
                        case 32:
                            Read1DInt32(p_outData, arImgData);
                            break;
                        case 64:
                            Read1DInt64(p_outData, arImgData);
                            break;
                        case -32:
                            Read1DSingle(p_outData, arImgData);
                            break;
                        case -64:
                            Read1DDouble(p_outData, arImgData);
                            break;
                        default:
                            if (traceError)
                            {
                                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RallazoFitsIO_Load_errorBadNumberOfBitPerPixel, p_inFilename, hdu.BitPix), LogLevel.Basic, true);
                            }
                            ret = false;
                            break;
                    }
                }
                else
                {
                    if (traceError)
                    {
                        RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.RallazoFitsIO_Load_errorBadNumberOfAxis, p_inFilename, hdu.Axes.Length), LogLevel.Basic, true);
                    }
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// The 2D readers share one pattern. The kernel is an array of row arrays, enumerated row
        /// by row, and each row is appended to p_data with one running index, which yields the
        /// row-major layout. p_data must already have room for every pixel.
        /// </summary>
        protected static void Read2DByte(T[] p_data, System.Array arImgData)
        {
            System.Collections.IEnumerator it = arImgData.GetEnumerator();
            int index = 0;
            while (it.MoveNext())
            {
                byte[] b = (byte[])it.Current;
                for (int i = 0; i < b.Length; i++)
                {
                    // 8-bit data is already unsigned and copied as is. 16-bit data is shifted by
                    // +32768, which maps signed storage onto an unsigned range. For example,
                    // -32768 becomes 0.
                    p_data[index++] = Operator.Convert<int, T>(b[i]);
                }
            }
        }

        protected static void Read2DUInt16(T[] p_data, System.Array arImgData)
        {
            System.Collections.IEnumerator it = arImgData.GetEnumerator();
            int index = 0;
            while (it.MoveNext())
            {
                Int16[] b = (Int16[])it.Current;
                for (int i = 0; i < b.Length; i++)
                {
                    p_data[index++] = Operator.Convert<int, T>(b[i] + 32768);
                }
            }
        }

        protected static void Read2DInt32(T[] p_data, System.Array arImgData)
        {
            System.Collections.IEnumerator it = arImgData.GetEnumerator();
            int index = 0;
            while (it.MoveNext())
            {
                Int32[] b = (Int32[])it.Current;
                for (int i = 0; i < b.Length; i++)
                {
                    // 32-bit values are converted as stored, with no offset.
                    p_data[index++] = Operator.Convert<int, T>(b[i]);
                }
            }
        }

        protected static void Read2DInt64(T[] p_data, System.Array arImgData)
        {
            System.Collections.IEnumerator it = arImgData.GetEnumerator();
            int index = 0;
            while (it.MoveNext())
            {
                long[] b = (long[])it.Current;
                for (int i = 0; i < b.Length; i++)
                {
                    p_data[index++] = Operator.Convert<long, T>(b[i]);
                }
            }
        }

        protected static void Read2DSingle(T[] p_data, System.Array arImgData)
        {
            System.Collections.IEnumerator it = arImgData.GetEnumerator();
            int index = 0;
            while (it.MoveNext())
            {
                float[] b = (float[])it.Current;
                for (int i = 0; i < b.Length; i++)
                {
                    p_data[index++] = Operator.Convert<float, T>(b[i]);
                }
            }
        }

        protected static void Read2DDouble(T[] p_data, System.Array arImgData)
        {
            System.Collections.IEnumerator it = arImgData.GetEnumerator();
            int index = 0;
            while (it.MoveNext())
            {
                double[] b = (double[])it.Current;
                for (int i = 0; i < b.Length; i++)
                {
                    p_data[index++] = Operator.Convert<double, T>(b[i]);
                }
            }
        }

        /// <summary>
        /// The 1D readers enumerate the kernel's elements directly. Each element is unboxed, so the
        /// cast must name the exact element type the BITPIX case selected, or it throws.
        /// </summary>
        protected static void Read1DByte(T[] p_data, System.Array arImgData)
        {
            System.Collections.IEnumerator it = arImgData.GetEnumerator();
            int index = 0;
            while (it.MoveNext())
            {
                p_data[index++] = Operator.Convert<byte, T>((byte)it.Current);
            }
        }

        protected static void Read1DUInt16(T[] p_data, System.Array arImgData)
        {
            System.Collections.IEnumerator it = arImgData.GetEnumerator();
            int index = 0;
            while (it.MoveNext())
            {
                // The 16-bit value is converted as stored, without the +32768 offset that
                // Read2DUInt16 adds.
                p_data[index++] = Operator.Convert<short, T>((short)it.Current);
            }
        }

        protected static void Read1DInt32(T[] p_data, System.Array arImgData)
        {
            System.Collections.IEnumerator it = arImgData.GetEnumerator();
            int index = 0;
            while (it.MoveNext())
            {
                p_data[index++] = Operator.Convert<int, T>((int)it.Current);
            }
        }

        protected static void Read1DInt64(T[] p_data, System.Array arImgData)
        {
            System.Collections.IEnumerator it = arImgData.GetEnumerator();
            int index = 0;
            while (it.MoveNext())
            {
                p_data[index++] = Operator.Convert<long, T>((long)it.Current);
            }
        }

        protected static void Read1DSingle(T[] p_data, System.Array arImgData)
        {
            System.Collections.IEnumerator it = arImgData.GetEnumerator();
            int index = 0;
            while (it.MoveNext())
            {
                p_data[index++] = Operator.Convert<float, T>((float)it.Current);
            }
        }

        protected static void Read1DDouble(T[] p_data, System.Array arImgData)
        {
            System.Collections.IEnumerator it = arImgData.GetEnumerator();
            int index = 0;
            while (it.MoveNext())
            {
                p_data[index++] = Operator.Convert<double, T>((double)it.Current);
            }
        }
        #endregion
    }
}
