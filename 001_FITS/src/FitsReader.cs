/*
 * Reads FITS images, binary tables and headers from a file or from an in-memory byte array. A
 * FitsReader instance holds only the open stream and, for files, the memory map behind it. The
 * static Load* and FindHdu methods each create a reader, open it, work on its Stream and then
 * close it. Image loading seeks to the requested HDU, parses its header and checks that the HDU is
 * an image. It then sizes the output from the pixel count and uses BITPIX to pick a decoder that
 * turns the big-endian data unit into int or double values with BSCALE/BZERO applied. Errors
 * caught in the loaders are logged through FitsLogger and returned as false.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Collections.Generic;

using FITS.BinTable;
using FITS.Log;
using FITS.Resources;


namespace FITS
{
    public class FitsReader
    {
        #region STREAM

        /// <summary>
        /// Memory map behind Stream when a file is opened through OpenUsingMemoryMappedFile; it
        /// stays null for a fresh reader opened on a byte array or through the plain file fallback.
        /// Close disposes it after the stream.
        /// </summary>
        MemoryMappedFile mmf;
        /// <summary>
        /// Data source that the static loaders pass to FitsHDU, FitsHeader and the decoders. Its
        /// position is shared between them, so seeking, header parsing and data decoding must run
        /// in that order.
        /// </summary>
        public Stream Stream;

        /// <summary>
        /// Wraps the byte array in a MemoryStream, so an image held in memory goes through the same
        /// parsing path as a file. Returns false and logs if the stream cannot be created.
        /// </summary>
        public bool OpenStream(byte[] data)
        {
            try 
            {
                Stream = new MemoryStream(data);
            }
            catch (Exception ex)
            {
                FitsLogger.LogError("Open stream error: " + ex.Message, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Prefers a read-only memory map of the whole file. It falls back to an ordinary read
        /// stream only when mapping failed with a sharing violation.
        /// </summary>
        public bool OpenStream(string filename)
        {
            // open FITS file
            if (!File.Exists(filename))
            {
                FitsLogger.LogError(String.Format(FitsStrings.ImageFits_notfound, filename), false);
                return false;
            }

            bool already_accessed_read_error;
            if (OpenUsingMemoryMappedFile(filename, out already_accessed_read_error))
            {
                return true;
            }

            // Only the sharing-violation case gets a second attempt; any other mapping error was
            // already logged and leads to false below.
            if (already_accessed_read_error)
            {
                try
                {
                    // open fits without memory map. Otherwise memory mapped file error points to the whole fits file,
                    // not a single image.
                    Stream = File.OpenRead(filename);
                    return true;
                }
                catch (Exception)
                {
                    // fail open stream
                }
            }

            // Reached when mapping failed for another reason, or when the plain open also failed;
            // the second case is not logged.
            return false;
        }

        /// <summary>
        /// Maps the file read-only and exposes a view stream over its full length. The out flag
        /// tells the caller whether the failure was a sharing violation, so it can retry without a
        /// map; that case is not logged here.
        /// </summary>
        bool OpenUsingMemoryMappedFile(string filename, out bool already_accessed_read_eror)
        {
            already_accessed_read_eror = false;
            if (!File.Exists(filename))
            {
                FitsLogger.LogError(String.Format(FitsStrings.ImageFits_notfound, filename), false);
                return false;
            }

            FileInfo finfo = new FileInfo(filename);
            try
            {
                // A capacity of 0 makes the map use the file's current size.
                mmf = MemoryMappedFile.CreateFromFile(filename, FileMode.Open, null, 0, MemoryMappedFileAccess.Read);

                // The view starts at offset 0 and covers the whole file, so stream positions equal
                // file offsets.
                Stream = mmf.CreateViewStream(0, finfo.Length, MemoryMappedFileAccess.Read);
                return true;
            }
            catch (Exception ex)
            {
                const int  // winerror.h
                    ERROR_SHARING_VIOLATION = unchecked((int)0x80070020);    // already accessed file. occurs on rapid consecutive access.

                // HResult carries the Win32 error wrapped as an HRESULT, which is why it is
                // compared directly with the constant above.
                int errorcode = ex.HResult;
                if (errorcode == ERROR_SHARING_VIOLATION)
                {
                    already_accessed_read_eror = true;
                }
                else
                {
                    FitsLogger.LogError(String.Format(FitsStrings.FitsReaderFailure, filename, ex.Message), true);
                }

                // Releases whatever was created before the throw; mmf is already set when the view
                // creation, rather than the mapping, failed.
                if (Stream != null)
                    Stream.Close();

                if (mmf != null)
                    mmf.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Closes the view or file stream before disposing the map it came from. Fields that are
        /// still null are skipped.
        /// </summary>
        public void Close()
        {
            if (Stream != null)
                Stream.Close();

            if (mmf != null)
                mmf.Dispose();
        }

        #endregion

        //----------------------------------------------------------

        #region PUBLIC

        public static bool LoadImage_int(byte[] data, int hdu_index, string identifier, out int[] buffer, out FitsHeader header)
        {
            // Loads the image in HDU hdu_index from FITS bytes held in memory. Identifier takes
            // the place of a file name in log messages and in the FitsHeader.Read call. The
            // outputs are assigned first, so early returns leave an empty buffer and a blank
            // header.
            buffer = new int[0];
            header = new FitsHeader();
            FitsReader reader = new FitsReader();

            if (!reader.OpenStream(data))
                return false;

            try
            {
                // ReadStream_Int32 has no handler of its own, so its exceptions are caught here;
                // finally closes the stream on every path.
                return ReadStream_Int32(reader.Stream, identifier, hdu_index, out buffer, out header);
            }
            catch (Exception ex)
            {
                FitsLogger.LogError(String.Format(FitsStrings.FitsReadError, identifier, ex.Message), true);
            }
            finally
            {
                reader.Close();
            }
            return false;
        }

        /// <summary>
        /// Loads an image HDU from a file as doubles. There is no try/finally here because
        /// ReadStream_double catches and logs its own exceptions, so Close is still reached.
        /// </summary>
        public static bool LoadImage_double(string filename, int hdu_index, out double[] buffer, out FitsHeader header)
        {
            buffer = new double[0];
            header = new FitsHeader();
            FitsReader reader = new FitsReader();

            if (!reader.OpenStream(filename))
                return false;

            bool ret = ReadStream_double(reader.Stream, filename, hdu_index, out header, out buffer);
            reader.Close();
            return ret;
        }

        /// <summary>
        /// Searches the file's HDUs through FitsHDU.FindHDU for the keyword with the given integer
        /// value. Both outputs stay -1 if the file cannot be opened.
        /// </summary>
        public static bool FindHdu(string filename, string keyword, int keyvalue, out int hdu_index, out int hdu_count)
        {
            hdu_index = hdu_count = -1;

            FitsReader reader = new FitsReader();
            if (!reader.OpenStream(filename))
                return false;

            bool ret = FitsHDU.FindHDU(reader.Stream, keyword, keyvalue, out hdu_index, out hdu_count);
            reader.Close();

            return ret;
        }

        #endregion

        /// <summary>
        /// Image path for the double loader: seek, read the header, reject non-image HDUs, size the
        /// buffer, then decode by BITPIX.
        /// </summary>
        private static bool ReadStream_double(Stream stream, string filename, int hdu_index, out FitsHeader header, out double[] buffer)
        {
            header = new FitsHeader();
            buffer = new double[0];
            try
            {
                // The decoders read from wherever FitsHeader.Read leaves the stream, so these two
                // calls must come first and in this order.
                if (!FitsHDU.SeekHDU(stream, hdu_index))
                    return false;

                if (!FitsHeader.Read(stream, out header, filename, hdu_index))
                    return false;

                if (!header.IsHduTypeImage())
                    return false;

                int n;
                if (!header.GetDataImagePixelCount(out n))
                    return false;
                // An image with no pixels is not an error: the empty buffer and the parsed header
                // are returned as success.
                if (n == 0)
                    return true;

                // Allocated before BITPIX is checked. The decoder fills it in place, and its
                // length sets how many samples are read.
                buffer = new double[n];

                FitsKey bitpix;
                if (!header.GetKey("BITPIX", out bitpix))
                {
                    FitsLogger.LogError(String.Format(FitsStrings.RequiredFitsKeyNotFoundInFile, "BITPIX", filename), false);
                    return false;
                }
                int nbits = bitpix.KEYVAL_INT;
                // BITPIX selects the decoder by the stored sample type; any value other than the
                // five constants is logged as an unknown format and fails.
                switch (nbits)
                {
                    case FitsConst.BITPIX_BYTE:
                        {
                            if (!ReadDataUnit_Image08i(stream, header, buffer))
                                return false;
                            break;
                        }
                    case FitsConst.BITPIX_SHORT:
                        {
                            if (!ReadDataUnit_Image16i(stream, header, buffer))
                                return false;
                            break;
                        }
                    case FitsConst.BITPIX_LONG:
                        {
                            if (!ReadDataUnit_Image32i(stream, header, buffer))
                                return false;
                            break;
                        }
                    case FitsConst.BITPIX_FLOAT:
                        {
                            if (!ReadDataUnit_Image32r(stream, header, buffer))
                                return false;
                            break;
                        }
                    case FitsConst.BITPIX_DOUBLE:
                        {
                            if (!ReadDataUnit_Image64r(stream, header, buffer))
                                return false;
                            break;
                        }
                    default:
                        {
                            FitsLogger.LogError(String.Format(FitsStrings.FileFITS_FormatUnknown, nbits), true);
                            return false;
                        }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Catches exceptions from seeking, header parsing and decoding, which is why
                // LoadImage_double needs no handler.
                FitsLogger.LogError(String.Format(FitsStrings.FitsReaderFailure, filename, ex.Message), true);
            }
            return false;
        }

        /// <summary>
        /// Loads the Fits table of extensions
        /// </summary>
        public static bool LoadExtensionTable(string filename, int indexHDU, out FitsDataBinTable p_outTable, out FitsHeader p_outHeader)
        {
            p_outTable = new FitsDataBinTable();
            p_outHeader = new FitsHeader();
            FitsReader reader = new FitsReader();

            if (!reader.OpenStream(filename))
                return false;

            try
            {
                // seek to the position of the HDU of the binary table
                if (!FitsHDU.SeekHDU(reader.Stream, indexHDU))
                    return false;

                // gets the new header
                if (!FitsHeader.Read(reader.Stream, out p_outHeader, filename, indexHDU))
                    return false;
                
                // HDUs that are not binary tables, images included, are rejected before any data
                // is read.
                if (!p_outHeader.IsExtensionBinTable())
                    return false;

                //get table                 
                if (!ReadDataUnit_Table(reader.Stream, p_outHeader, out p_outTable))
                    return false;

                // OK
                return true;
            }
            catch (Exception ex)
            {
                FitsLogger.LogError(String.Format(FitsStrings.FitsReaderFailure, filename, ex.Message), true);
            }
            finally
            {
                reader.Close();
            }

            return false;
        }

        //-------------------------------------------------------------

        public static bool LoadHeaders(string filename, out List<FitsHeader> lstHeader)
        {
            // Walks every HDU from the start of the file without seeking, collecting headers and
            // skipping each data unit by its byte count.
            lstHeader = new List<FitsHeader>();
            FitsHeader header = new FitsHeader();
            
            FitsReader reader = new FitsReader();
            if (!reader.OpenStream(filename))
                return false;

            try
            {
                // Stops at the end of the stream. A header that cannot be parsed ends the walk
                // with false, even if earlier headers were collected.
                while (reader.Stream.Position < reader.Stream.Length)
                {
                    // Count + 1 gives the first header index 1, the same default that LoadHeader
                    // uses.
                    if (!FitsHeader.Read(reader.Stream, out header, filename, lstHeader.Count + 1))
                        return false;

                    lstHeader.Add(header);

                    // Move stream past data
                    int hdu_data_size;
                    if (!header.GetHduDataByteCount(out hdu_data_size))
                        return false;

                    // advance to next unit (hdu header); an HDU without data (NAXIS = 0) is
                    // followed directly by the next header
                    reader.Stream.Position += hdu_data_size;
                }
                return true;
            }
            catch (Exception ex)
            {
                FitsLogger.LogError(String.Format(FitsStrings.FitsReadError, filename, ex.Message), true);
            }
            finally
            {
                reader.Close();
            }

            // Only reached after an exception; headers collected before it still count as success.
            return lstHeader.Count > 0;
        }

        /// <summary>
        /// Reads a single header after seeking to hduIndex; the data unit is not read.
        /// </summary>
        public static bool LoadHeader(string filename, out FitsHeader p_outHeader, int hduIndex = 1)
        {
            p_outHeader = new FitsHeader();

            FitsReader reader = new FitsReader();
            if (!reader.OpenStream(filename))
                return false;

            try
            {
                if (!FitsHDU.SeekHDU(reader.Stream, hduIndex))
                    return false;

                if (!FitsHeader.Read(reader.Stream, out p_outHeader, filename, hduIndex))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                FitsLogger.LogError(String.Format(FitsStrings.FitsHeaderReadErrorInFile, filename, ex.Message), true);
            }
            finally
            {
                reader.Close();
            }

            return false;
        }

        //-----------------------------------------------------------------------
        #region INT

        public static bool LoadImage_Int32(string filename, int hdu_index, out int[] buffer, out FitsHeader header)
        {
            // File version of LoadImage_int, with the same reading path and the file name used in
            // log messages.
            buffer = new int[0];
            header = new FitsHeader();
            FitsReader reader = new FitsReader();

            if (!reader.OpenStream(filename))
                return false;

            try
            {
                return ReadStream_Int32(reader.Stream, filename, hdu_index, out buffer, out header);
            }
            catch (Exception ex)
            {
                FitsLogger.LogError(String.Format(FitsStrings.FitsReadError, filename, ex.Message), true);
            }
            finally
            {
                reader.Close();
            }
            return false;
        }

        /// <summary>
        /// Int counterpart of ReadStream_double with the same steps but no exception handler;
        /// callers catch exceptions and close the stream. The float and double decoders truncate
        /// their samples to int.
        /// </summary>
        private static bool ReadStream_Int32(Stream stream, string fits_name, int hdu_index, out int[] buffer, out FitsHeader header)
        {
            buffer = new int[0];
            header = new FitsHeader();
            if (!FitsHDU.SeekHDU(stream, hdu_index))
                return false;

            if (!FitsHeader.Read(stream, out header, fits_name, hdu_index))
                return false;

            if (!header.IsHduTypeImage())
                return false;

            int n;
            if (!header.GetDataImagePixelCount(out n))
                return false;
            if (n == 0)
                return true;

            buffer = new int[n];
            FitsKey bitpix;
            if (!header.GetKey("BITPIX", out bitpix))
            {
                FitsLogger.LogError(String.Format(FitsStrings.RequiredFitsKeyNotFoundInFile, "BITPIX", fits_name), false);
                return false;
            }

            int nbits = bitpix.KEYVAL_INT;
            switch (nbits)
            {
                case FitsConst.BITPIX_BYTE:
                    {
                        if (!ReadDataUnit_Image08i(stream, header, buffer))
                            return false;
                        break;
                    }
                case FitsConst.BITPIX_SHORT:
                    {
                        if (!ReadDataUnit_Image16i(stream, header, buffer))
                            return false;
                        break;
                    }
                case FitsConst.BITPIX_LONG:
                    {
                        if (!ReadDataUnit_Image32i(stream, header, buffer))
                            return false;
                        break;
                    }
                case FitsConst.BITPIX_FLOAT:
                    {
                        if (!ReadDataUnit_Image32r(stream, header, buffer))
                            return false;
                        break;
                    }
                case FitsConst.BITPIX_DOUBLE:
                    {
                        if (!ReadDataUnit_Image64r(stream, header, buffer))
                            return false;
                        break;
                    }
                default:
                    {
                        FitsLogger.LogError(String.Format(FitsStrings.FileFITS_FormatUnknown, nbits), true);
                        return false;
                    }
            }
            return true;
        }

        #endregion

        //-----------------------------------------------------------------------

        #region READ_TABLE
        //-----------------------------------------------------------------------
        private static bool ReadDataUnit_Table(Stream stream, FitsHeader header, out FitsDataBinTable fitsTable)
        {
            // Reads the table's raw rows, NAXIS1 bytes wide and NAXIS2 rows long, into one byte
            // array. It then hands that array to FitsDataBinTable.ReadData for column decoding.
            fitsTable = new FitsDataBinTable();
            int width, rows;
            if (!header.GetKey(FitsKeyword.NAXIS1, out width) || !header.GetKey(FitsKeyword.NAXIS2, out rows))
                return false;

            // The product is taken as long so that width times rows cannot wrap in int; for
            // example, 48-byte rows times 1000 rows gives 48000 bytes.
            byte[] data = new byte[(long)width * rows];
            int read, total = 0;
            // Stream.Read may return fewer bytes than requested, so the read repeats until the
            // array is full or the stream returns 0.
            while (total < data.Length && (read = stream.Read(data, total, data.Length - total)) > 0)
                total += read;
            // A short total means the stream ended inside the table; this is logged and the table
            // is not parsed.
            if (total < data.Length)
            {
                FitsLogger.LogError(String.Format(FitsStrings.FitsHeaderInvalid_missingData, FitsConst.XTENSION_BINTABLE), false);
                return false;
            }

            return fitsTable.ReadData(header, data, header.m_source);
        }
        #endregion

        //-----------------------------------------------------------------------

        #region 5.2 READ-IMAGE 2D
        //-----------------------------------------------------------------------
        private static bool ReadDataUnit_Image08i(Stream stream, FitsHeader header, int[] buffer)
        {
            // Decodes 8-bit samples one byte at a time. For example, with BZERO -128 and BSCALE 1,
            // a stored 200 becomes 72. At end of stream the current slot is zeroed and the rest of
            // the buffer keeps its initial zeros.
            double bscale, bzero;
            header.GetLinearCoef(out bscale, out bzero);
            // With identity coefficients the floating-point scaling is skipped and the raw bytes
            // pass through unchanged.
            bool bscale_bzero_valid = (bscale != 1 || bzero != 0);

            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = stream.ReadByte();
                if (buffer[i] == -1)
                {
                    buffer[i] = 0; // EOF
                    break;
                }

                if(bscale_bzero_valid)
                    buffer[i] = (int)(buffer[i] * bscale + bzero);
            }
            header.ResetLinearCoef();
            return true;
        }

        /// <summary>
        /// Double version of the 8-bit decoder; scaled results keep their fractions, so BSCALE 0.5
        /// turns 3 into 1.5.
        /// </summary>
        private static bool ReadDataUnit_Image08i(Stream stream, FitsHeader header, double[] buffer)
        {
            double bscale, bzero;
            header.GetLinearCoef(out bscale, out bzero);
            bool bscale_bzero_valid = (bscale != 1 || bzero != 0);

            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = stream.ReadByte();
                if (buffer[i] == -1)
                {
                    buffer[i] = 0; // EOF
                    break;
                }

                if(bscale_bzero_valid)
                    buffer[i] =  buffer[i] * bscale + bzero;
            }
            header.ResetLinearCoef();
            return true; 
        }

        /// <summary>
        /// Decodes big-endian 16-bit samples in 4 KiB chunks. Scaling is applied to every sample,
        /// even when the coefficients are the identity.
        /// </summary>
        private static unsafe bool ReadDataUnit_Image16i(Stream stream, FitsHeader header, int[] buffer)
        {
            double bscale, bzero;
            header.GetLinearCoef(out bscale, out bzero);

            int read;
            int pending = 0;
            int count = 0;
            // Bytes still expected from the stream. Each read is capped by this count, so bytes
            // after the data unit are not consumed.
            int nBufferBytes = buffer.Length * 2;
            byte[] readBuffer = new byte[4 * 1024];
            byte[] hlpBuffer = new byte[2];
            fixed (int* dataptr = buffer)
            {
                // LittleEndian: read bytes as MSB and then convert to LSB format through assignment.
                int* prdptr = dataptr;
                while ((nBufferBytes) > 0
                    && (read = stream.Read(readBuffer, pending, Math.Min(nBufferBytes, readBuffer.Length - pending))) > 0)
                {
                    nBufferBytes -= read;
                    int available = pending + read;
                    int k = 0;
                    // Swaps each byte pair so that BitConverter, on a little-endian host, yields
                    // the big-endian value: bytes 01 02 give 0x0102 = 258. With BZERO 32768, a
                    // stored -32768 becomes 0.
                    for (; k + 1 < available && count < buffer.Length; k += 2, count++)
                    {
                        hlpBuffer[0] = readBuffer[k + 1];
                        hlpBuffer[1] = readBuffer[k];
                        *prdptr++ = (int)(BitConverter.ToInt16(hlpBuffer, 0) * bscale + bzero);
                    }

                    // keep an incomplete value for the next read
                    pending = available - k;
                    // An odd byte count leaves half of a sample behind. That byte is moved to the
                    // front, so the next read appends its partner at index 1. If the buffer is
                    // already full, the leftover byte is dropped.
                    if (pending > 0)
                    {
                        if (count >= buffer.Length)
                            break;
                        readBuffer[0] = readBuffer[k];
                        pending = 1;
                    }
                }
            }
            header.ResetLinearCoef();
            return true;
        }

        /// <summary>
        /// Takes the unscaled 16-bit values from the int decoder and scales them here in double, so
        /// fractional BSCALE results are kept.
        /// </summary>
        private static bool ReadDataUnit_Image16i(Stream stream, FitsHeader header, double[] buffer)
        {
            double bscale, bzero;
            header.GetLinearCoef(out bscale, out bzero);

            // reuse the integer version for the raw values (a header without BSCALE/BZERO), then
            // scale them as doubles
            int[] intBuffer = new int[buffer.Length];
            if (!ReadDataUnit_Image16i(stream, new FitsHeader(), intBuffer) )
                return false;

            for (int i = 0; i < buffer.Length; i++)
                buffer[i] = intBuffer[i] * bscale + bzero;
            return true;
        }

        /// <summary>
        /// Decodes big-endian 32-bit integers by writing the reversed bytes straight into the
        /// pinned int array. It then scales, in place, the ints that came from the current chunk.
        /// </summary>
        private static unsafe bool ReadDataUnit_Image32i(Stream stream, FitsHeader header, int[] buffer)
        {
            double bscale, bzero;
            header.GetLinearCoef(out bscale, out bzero);

            int read;
            int sum_read = 0;
            byte[] readBuffer = new byte[4 * 1024];

            fixed (int* dataptr = buffer)
            {
                // Byte cursor into the output array; reading ends once it reaches reclen bytes
                // past the start.
                byte* valptr = (byte*)dataptr;
                int   reclen = buffer.Length * 4;
                while (((uint)valptr < (uint)dataptr + reclen) && (read = stream.Read(readBuffer, 0, readBuffer.Length)) > 0)
                {
                    sum_read += read;
                    // Marks where this chunk's values begin, so that only newly decoded ints are
                    // scaled and earlier ones are not scaled twice.
                    byte* chunkptr = valptr;
                    // Reversing each 4-byte group turns big-endian into the host's order; for
                    // example, 00 00 01 00 becomes 256.
                    for (int k = 0; k < read; k += 4)
                    {
                        *valptr++ = readBuffer[k + 3];
                        *valptr++ = readBuffer[k + 2];
                        *valptr++ = readBuffer[k + 1];
                        *valptr++ = readBuffer[k];
                        // Stops mid-chunk once the array is full; the rest of this read is
                        // dropped.
                        if ((uint)valptr >= (uint)dataptr + reclen)
                            break;
                    }

                    // filter data
                    if (bscale != 1 || bzero != 0)
                    {
                        int* intptr = (int*)chunkptr;
                        // Number of ints completed in this chunk, taken from the bytes written.
                        int this_read = (int)(valptr - chunkptr) / 4;
                        for (int j = 0; j < this_read; j++)
                        {
                            *intptr = (int)(*intptr * bscale + bzero);
                            intptr++;
                        }
                    }
                }
            }
            header.ResetLinearCoef();
            return true;
        }

        /// <summary>
        /// Same byte reversal as the int version, but each value is assembled in a local int and
        /// widened to double. Reads are capped by the bytes still expected.
        /// </summary>
        private static unsafe bool ReadDataUnit_Image32i(Stream stream, FitsHeader header, double[] buffer)
        {
            double bscale, bzero;
            header.GetLinearCoef(out bscale, out bzero);

            int read;
            byte[] readBuffer = new byte[4 * 1024];
            int value = 0;
            byte* valptr;
            int counter = 0;
            int readLeft = buffer.Length * sizeof(int);
            bool scaleBzero = (bscale != 1 || bzero != 0);

            while ((read = stream.Read(readBuffer, 0, Math.Min(readLeft, readBuffer.Length))) > 0)
            {
                readLeft -= read;

                // Only whole 4-byte groups of each read are converted.
                int conversions = read / 4;
                for (int k = 0; k < conversions; k++)
                {
                    valptr = (byte*)&value;
                    int m = 4 * k + 3;
                    *valptr++ = readBuffer[m--];
                    *valptr++ = readBuffer[m--];
                    *valptr++ = readBuffer[m--];
                    *valptr++ = readBuffer[m--]; 
            
                    if (scaleBzero)
                        buffer[counter++] = bscale * value + bzero;
                    else
                        buffer[counter++] = value;
                }
            }
            header.ResetLinearCoef();
            return true;
        }

        /// <summary>
        /// Decodes big-endian 32-bit floats. Scaling is done in float precision, and the result is
        /// truncated toward zero: 2.7 is stored as 2 and -2.7 as -2.
        /// </summary>
        private static unsafe bool ReadDataUnit_Image32r(Stream stream, FitsHeader header, int[] buffer)
        {
            double bscale, bzero;
            header.GetLinearCoef(out bscale, out bzero);

            int read;
            byte[] readBuffer = new byte[4 * 1024];
            float value = 0;
            byte* valptr;
            int counter = 0;
            int readLeft = buffer.Length * 4;
            bool scaleBzero = (bscale != 1 || bzero != 0);

            while ((read = stream.Read(readBuffer, 0, Math.Min(readLeft, readBuffer.Length))) > 0)
            {
                readLeft -= read;

                int conversions = read / 4;
                for (int k = 0; k < conversions; k++)
                {
                    valptr = (byte*)&value;
                    int m = 4 * k + 3;
                    for (int j = 0; j < 4; j++)
                        *valptr++ = readBuffer[m--];

                    if (scaleBzero)
                        value = (float)(bscale * value + bzero);

                    buffer[counter++] = (int)value;
                }
            }
            header.ResetLinearCoef();
            return true; 
        }

        /// <summary>
        /// 64-bit float decoder for int output. Eight bytes are reversed per value, scaled in
        /// double, and truncated toward zero.
        /// </summary>
        private static unsafe bool ReadDataUnit_Image64r(Stream stream, FitsHeader header, int[] buffer)
        {
            double bscale, bzero;
            header.GetLinearCoef(out bscale, out bzero);

            int read;
            byte[] readBuffer = new byte[4 * 1024];
            double value = 0;
            byte* valptr;
            int counter = 0;
            int readLeft = buffer.Length * 8;
            bool scaleBzero = (bscale != 1 || bzero != 0);

            while ((read = stream.Read(readBuffer, 0, Math.Min(readLeft, readBuffer.Length))) > 0)
            {
                readLeft -= read;

                int conversions = read / 8;
                for (int k = 0; k < conversions; k++)
                {
                    valptr = (byte*)&value;
                    int m = 8 * k + 7;
                    for (int j = 0; j < 8; j++)
                        *valptr++ = readBuffer[m--];

                    if (scaleBzero)
                        value = bscale * value + bzero;

                    buffer[counter++] = (int)value;
                }
            }
            header.ResetLinearCoef();
            return true; 
        }

        /// <summary>
        /// Float decoder for double output. Each float is scaled with the result rounded to float,
        /// then widened, so no truncation to int happens.
        /// </summary>
        private static unsafe bool ReadDataUnit_Image32r(Stream stream, FitsHeader header, double[] buffer)
        {
            double bscale, bzero;
            header.GetLinearCoef(out bscale, out bzero);

            int read;
            byte[] readBuffer = new byte[4 * 1024];
            float value = 0;
            byte* valptr;
            int counter = 0;
            int readLeft = buffer.Length * 4;
            bool scaleBzero = (bscale != 1 || bzero != 0);

            while ((read = stream.Read(readBuffer, 0, Math.Min(readLeft, readBuffer.Length))) > 0)
            {
                readLeft -= read;

                int conversions = read / 4;
                for (int k = 0; k < conversions; k++)
                {
                    valptr = (byte*)&value;
                    int m = 4 * k + 3;
                    *valptr++ = readBuffer[m--];
                    *valptr++ = readBuffer[m--];
                    *valptr++ = readBuffer[m--];
                    *valptr   = readBuffer[m];

                    if (scaleBzero)
                        value = (float)(bscale * value + bzero);

                    buffer[counter++] = value;
                }
            }
            header.ResetLinearCoef();
            return true;
        }

        /// <summary>
        /// Double samples into double output. Reads are capped at 8 bytes per element, and only
        /// whole 8-byte groups are converted.
        /// </summary>
        private static unsafe bool ReadDataUnit_Image64r(Stream stream, FitsHeader header, double[] buffer)
        {
            double bscale, bzero;
            header.GetLinearCoef(out bscale, out bzero);

            int read;
            byte[] readBuffer = new byte[4 * 1024];
            double value = 0;
            byte* valptr;
            int counter = 0;
            int readLeft = buffer.Length * 8;
            bool scaleBzero = (bscale != 1 || bzero != 0);

            while ((read = stream.Read(readBuffer, 0, Math.Min(readLeft, readBuffer.Length))) > 0)
            {
                readLeft -= read;

                int conversions = read / 8;
                for (int k = 0; k < conversions; k++)
                {
                    valptr = (byte*)&value;
                    int m = 8 * k + 7;
                    for (int j = 0; j < 8; j++)
                        *valptr++ = readBuffer[m--];

                    if (scaleBzero)
                        value = bscale * value + bzero;

                    buffer[counter++] = value;
                }
            }
            header.ResetLinearCoef();
            return true;
        }

        #endregion

        //-----------------------------------------------------------------------
    }
}
