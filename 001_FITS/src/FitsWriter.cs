/*
 * Writes an int or double image as one FITS HDU. First the header gets BITPIX, BSCALE and BZERO;
 * when appending to an existing file it is also turned into an IMAGE extension header. The header
 * is then written as ASCII, followed by the pixels in big-endian order, padded with zeros to the
 * data block length. Int images use 16-bit samples with a BZERO shift when their range fits,
 * otherwise 32-bit; double images are stored as 32-bit floats. Errors are logged and returned as
 * false.
 */
using System;
using System.IO;
using System.Text;

using FITS.Log;
using FITS.Resources;


namespace FITS
{
    public class FitsWriter
    {
        public static bool Write(string filename, FitsHeader header, int[] data, bool appendHDU = false)
        {
            try
            {
                // The min/max span decides both the sample width and the BZERO shift.
                int mind, maxd;
                FitsStats.ComputeMinMax(data, out mind, out maxd);

                int range = maxd - mind;

                int bitpix = FitsConst.BITPIX_LONG;
                // A range of up to 65535 fits in 16 bits once the values are shifted.
                if (range <= UInt16.MaxValue)
                    bitpix = FitsConst.BITPIX_SHORT;

                // Assure certain params are included
                header.SetKey(new FitsKey("BITPIX", bitpix, ""));

                int bzero = 0;
                // Shifts only when the values leave the signed 16-bit range. For example, 0..40000
                // gives BZERO 40000 - 32767 = 7233, moving the values to -7233..32767. In the
                // other direction, -40000..0 gives BZERO -40000 + 32768 = -7232.
                if (bitpix == FitsConst.BITPIX_SHORT)
                {
                    if (maxd > Int16.MaxValue)
                        bzero = maxd - Int16.MaxValue;
                    else if (mind < Int16.MinValue)
                        bzero = mind - Int16.MinValue;
                }
                header.SetKey("BZERO", bzero);  // bias (shifts data into the 16bit range)

                header.SetKey("BSCALE", 1); // scale (used to adjust pixel values)

                // Must run before GetFitsFormat, because it may rewrite the header for appending.
                FileMode fileModeSave = ManageFileAccess(filename, header, appendHDU);

                string header_fits = header.GetFitsFormat();
                byte[] header_array = Encoding.ASCII.GetBytes(header_fits);

                bool res = false;
                // FileShare.Read lets other readers open the file while it is being written.
                using (FileStream file_output = new FileStream(filename, fileModeSave, FileAccess.Write, FileShare.Read))
                {
                    file_output.Write(header_array, 0, header_array.Length);

                    if (bitpix == FitsConst.BITPIX_LONG)
                    {
                        res = writeFits32(file_output, data);
                    }
                    else if (bitpix == FitsConst.BITPIX_SHORT)
                    {
                        // The ushort cast keeps the two's-complement bits, so -7233 is written as
                        // 58303. It is read back as the signed 16-bit value -7233, and adding
                        // BZERO 7233 restores 0.
                        ushort[] data16 = new ushort[data.Length];
                        for (int i = 0; i < data.Length; i++)
                            data16[i] = (ushort)(data[i] - bzero); // substract bzero to fit the value into 16 bits

                        res = writeFits16(file_output, data16);
                    }
                    file_output.Close();
                }
                
                return res;
            }
            catch (Exception ex)
            {
                FitsLogger.LogError(String.Format(FitsStrings.FitsWriteError, filename, ex.Message), true);
            }
            return false;
        }

        /// <summary>
        /// Double images always get BITPIX float with identity scaling. Values are narrowed to
        /// float precision when written.
        /// </summary>
        public static bool Write(string filename, FitsHeader header, double[] data, bool appendHDU = false)
        {
            try
            {
                bool res = false;
                FileMode fileModeSave = ManageFileAccess(filename, header, appendHDU);


                // Assure certain params are included
                header.SetKey(new FitsKey("BITPIX", FitsConst.BITPIX_FLOAT, "")); // image type is 32bit single precision floating
                header.SetKey("BSCALE", 1);
                header.SetKey("BZERO", 0);

                // write data
                using (FileStream file_output = new FileStream(filename, fileModeSave, FileAccess.Write, FileShare.Read))
                {
                    string header_fits = header.GetFitsFormat();
                    byte[] header_array = Encoding.ASCII.GetBytes(header_fits);
                    file_output.Write(header_array, 0, header_array.Length);

                    res = writeFits32r(file_output, data);
                    file_output.Close();
                }

                return res;
            }
            catch (Exception ex)
            {
                // catch exception and show error
                FitsLogger.LogError(String.Format(FitsStrings.FitsWriteError, filename, ex.Message), true);
            }
            return false;
        }

        //-------------------------------------------------------------------

        // fileMode = Create or Append
        private static FileMode ManageFileAccess(string filename, FitsHeader header, bool appendHDU)
        {
            // Appends only when it is requested and the file already exists. Otherwise the file is
            // created or overwritten, and the header keeps its primary form.
            FileMode fileModeSave = FileMode.Create;
            if (appendHDU && File.Exists(filename))
            {
                // append hdu
                fileModeSave = FileMode.Append;

                // reconfigure header for appending
                header.SetKey("XTENSION", "IMAGE");
                // Extension headers carry XTENSION, PCOUNT and GCOUNT in place of SIMPLE; the
                // header object is changed in place.
                header.SetKey("PCOUNT", 0);
                header.SetKey("GCOUNT", 1);
                header.RemoveKey("SIMPLE");
            }
            return fileModeSave;
        }

        /// <summary>
        /// Writes each 16-bit value high byte first, so 0x1234 becomes 12 34 on a little-endian
        /// host.
        /// </summary>
        private static unsafe bool writeFits16(Stream fs, ushort[] data)
        {
            byte[] imgBuf = new byte[2 * data.Length];
            fixed (byte* imgBuffer = imgBuf)
            {
                byte* pBuffer = imgBuffer;
                fixed (ushort* pDataFitsBuf = data)
                {
                    ushort* pValue = pDataFitsBuf;
                    byte* valuePtr;
                    for (int i = 0; i < data.Length; i++)
                    {
                        valuePtr = ((byte*)pValue + 1);
                        *pBuffer++ = *valuePtr--;
                        *pBuffer++ = *valuePtr;

                        ++pValue;
                    }
                }
            }

            fs.Write(imgBuf, 0, imgBuf.Length);
            FillToBlockSize(fs, imgBuf.Length, FitsHeader.s_fitsDataBlockLen);
            return true;
        }

        /// <summary>
        /// 32-bit counterpart of writeFits16: 0x00000100 is written as 00 00 01 00.
        /// </summary>
        private static unsafe bool writeFits32(Stream fs, int[] data)
        {
            byte[] imgBuf = new byte[4 * data.Length];
            fixed (byte* imgBuffer = imgBuf)
            {
                byte* pBuffer = imgBuffer;
                fixed (int* pDataFitsBuf = data)
                {
                    // LittleEndian: Store as LittleEndian, read them as BigEndian.
                    // No garbage back and forth conversion 

                    int* pValue = pDataFitsBuf;
                    byte* valuePtr;
                    for (int i = 0; i < data.Length; i++)
                    {
                        valuePtr = ((byte*)pValue + 3);
                        *pBuffer++ = *valuePtr--;
                        *pBuffer++ = *valuePtr--;
                        *pBuffer++ = *valuePtr--;
                        *pBuffer++ = *valuePtr;

                        pValue++;
                    }
                }
            }
            // write data
           
            fs.Write(imgBuf, 0, imgBuf.Length);
            FillToBlockSize(fs, imgBuf.Length, FitsHeader.s_fitsDataBlockLen);
            return true;
        }

        /// <summary>
        /// Pads with zeros up to the next multiple of block_size. For example, 5000 bytes with a
        /// 2880-byte block adds 760 zeros; an exact multiple adds none.
        /// </summary>
        private static void FillToBlockSize(Stream stream, int written_length, int block_size)
        {
            int r = written_length % block_size;
            if (r > 0)
            {
                int rr = block_size - r;
                for (int i = 0; i < rr; ++i)
                    stream.WriteByte(0);
            }
        }

        /// <summary>
        /// Narrows each double to float and writes its four bytes in reverse order, c3 first, which
        /// gives big-endian output on a little-endian host.
        /// </summary>
        private static unsafe bool writeFits32r(Stream fs, double[] data)
        {
            // write data
            byte[] imgBuf = new byte[4 * data.Length];
            fixed (byte* imgBuffer = imgBuf)
            {
                float fvalue;
                byte* pBuffer = imgBuffer;

                // Fixed pointers to the four bytes of fvalue, reread after each new value is
                // assigned.
                byte* c0 = (byte*)&fvalue;
                byte* c1 = (byte*)&fvalue; ++c1;
                byte* c2 = (byte*)&fvalue; c2 += 2;
                byte* c3 = (byte*)&fvalue; c3 += 3;

                for (int k = 0; k < data.Length; k++)
                {
                    fvalue = (float)data[k];
                    
                    pBuffer = imgBuffer + k * 4;
                    *pBuffer++ = *c3;
                    *pBuffer++ = *c2;
                    *pBuffer++ = *c1;
                    *pBuffer++ = *c0;
                }
            }

            fs.Write(imgBuf, 0, imgBuf.Length);
            FillToBlockSize(fs, imgBuf.Length, FitsHeader.s_fitsDataBlockLen);
            return true;
        }
    }
}
