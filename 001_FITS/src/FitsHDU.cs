/*
 * Walks the HDUs of a FITS stream, reading each header and skipping its padded data unit by the
 * size from FitsHeader.GetHduDataByteCount. On that basis it finds an HDU by an integer key value,
 * seeks to an HDU by its 1-based index, or reads a binary table's main data. All three start from
 * the stream's current position, so the caller must place the stream at the start of the first
 * HDU.
 */
using System.IO;

namespace FITS
{
    public class FitsHDU
    {
        #region static methods

        /// <summary>
        /// hdu_index is 1-based, and on success the stream is left just after the matching header
        /// rather than at the start of that HDU. A failed header read or size calculation returns
        /// false, and so does reaching the end of the stream.
        /// </summary>
        public static bool FindHDU(Stream stream, string key, int value, out int hdu_index, out int hdu_count)
        {
            hdu_count = 0;
            hdu_index = -1;

            while (stream.Position < stream.Length)
            {
                hdu_count++;

                // lire le HDU
                FitsHeader header;
                if (!FitsHeader.Read(stream, out header))
                    return false;

                int byteCount;


                // vérifier la clef
                FitsKey hduKey;
                if (header.GetKey(key, out hduKey))
                {
                    if (hduKey.KEYVAL_INT == value)
                    {
                        hdu_index = hdu_count;
                        return true;
                    }
                }

                // passer au hdu suivant
                if (!header.GetHduDataByteCount(out byteCount))
                    return false;

                stream.Position += byteCount;
            }

            return false;
        }


        public static bool SeekHDU(Stream stream, int indexHDU)
        {
            FitsHeader header = new FitsHeader();

            // Because the decrement is postfix, indexHDU = 3 is tested as 3 and then 2, so two
            // HDUs are skipped; a value of 1 or less skips none. Running out of stream first still
            // returns true.
            while (stream.Position < stream.Length && indexHDU-- > 1)
            {
                // lire l'en-tête
                if (!FitsHeader.Read(stream, out header))
                    return false;

                int byteCount;

                // passer au hdu suivant
                if (!header.GetHduDataByteCount(out byteCount))
                    return false;

                stream.Position += byteCount;
            }

            return true;
        }

        public static bool ReadHDUBinaryTable(Stream stream, int indexHDU, out FitsHeader header, out byte[] data, string fileName = "")
        {
            header = null;
            data = new byte[0];

            if (!SeekHDU(stream, indexHDU))
                return false;

             // lire l'en-tête
            if (!FitsHeader.Read(stream, out header, fileName, indexHDU))
                return false;

            FitsKey nAxis1;
            if (!header.GetKey("NAXIS1", out nAxis1))
                return false;

            FitsKey nAxis2;
            if (!header.GetKey("NAXIS2", out nAxis2))
                return false;

            if (nAxis1.KEYVAL_INT < 0 || nAxis2.KEYVAL_INT < 0)
                return false;

            // The size is row length times rows, e.g. 24 × 100 = 2400 bytes. It is multiplied in
            // long so the range checks see the true value, and any heap area after the table is
            // not read.
            long size = (long)nAxis1.KEYVAL_INT * nAxis2.KEYVAL_INT;
            if (size > int.MaxValue || size > stream.Length - stream.Position)
                return false;

            int length = (int)size;

            data = new byte[length];

            // A single Read that returns fewer bytes than requested counts as a failure.
            return stream.Read(data, 0, length) == length;
        }

        #endregion

    }
}
