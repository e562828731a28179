/*
 * Holds a FITS header as a dictionary of FitsKey cards, reads it from a stream of 2880-byte
 * blocks, writes it back as padded card text, and derives data sizes from its axis keys. Read
 * clears the dictionary and passes each block to FromFitsFormat, which parses cards until END.
 * GetFitsFormat works the other way, writing the structural keywords first and END last, then
 * padding the text to a whole number of blocks. The size helpers combine NAXIS, NAXISn, BITPIX,
 * PCOUNT and GCOUNT, and pass every intermediate value through ToDataSize, so a negative or
 * int-overflowing size fails instead of wrapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using FITS.Log;

using FITS.Resources;

namespace FITS
{
    public class FitsHeader
    {
        #region members

        /// <summary>
        /// Keyed by keyword with the default case-sensitive comparer. Repeated commentary cards
        /// read by FromFitsFormat are stored under KEYWORD#n names, while the SetKey overloads
        /// replace any entry with the same keyword.
        /// </summary>
        public Dictionary<string, FitsKey> DIC_FITS_KEYS;

        /// <summary>
        /// File and HDU index the header was read from, named in its log messages.
        /// </summary>
        internal string m_source = "";

        #endregion

        #region ctor
        /// <summary>
        /// A new header already holds SIMPLE = true, so a header built with SetKey calls starts out
        /// as a primary header; Read clears this key.
        /// </summary>
        public FitsHeader()
        {
            // Add minimal required keys
            DIC_FITS_KEYS = new Dictionary<string, FitsKey>();
            DIC_FITS_KEYS.Add(FitsKeyword.SIMPLE, new FitsKey(FitsKeyword.SIMPLE, true));
        }

        #endregion

        #region public methods

        public void Clear()
        {
            DIC_FITS_KEYS.Clear();
        }

        public void ClearUnknownKey()
        {
            // The keys are copied to a list first because removing from a Dictionary while
            // enumerating it throws InvalidOperationException. A key is kept only if
            // FitsKeyword.Keywords holds that exact name.
            foreach (string key in new List<string>(DIC_FITS_KEYS.Keys))
            {
                if (!FitsKeyword.Keywords.ContainsKey(key))
                    DIC_FITS_KEYS.Remove(key);
            }
        }

        /// <summary>
        /// Replaces every key with p_header's keys, skipping BZERO and BSCALE, so GetLinearCoef on
        /// the copy falls back to 1 and 0. The same FitsKey objects are added, so a change made to
        /// one of them shows in both headers.
        /// </summary>
        public void CopyFrom(FitsHeader p_header)
        {
            Clear();

            foreach (string key in p_header.DIC_FITS_KEYS.Keys)
            {
                if(key != FitsKeyword.BZERO && key != FitsKeyword.BSCALE)
                    this.DIC_FITS_KEYS.Add(key, p_header.DIC_FITS_KEYS[key]);
            }
        }

        /// <summary>
        /// Replaces any entry with the same KEYWORD, or adds a new one; unlike FromFitsFormat, a
        /// second COMMENT set here overwrites the first.
        /// </summary>
        public void SetKey(FitsKey p_fitsKey)
        {
            if (DIC_FITS_KEYS.ContainsKey(p_fitsKey.KEYWORD))
                DIC_FITS_KEYS[p_fitsKey.KEYWORD] = p_fitsKey;
            else
                DIC_FITS_KEYS.Add(p_fitsKey.KEYWORD, p_fitsKey);
        }

        public void SetKey(string keyword, double value)
        {
            FitsKey key = new FitsKey(keyword, value, "");

            if (DIC_FITS_KEYS.ContainsKey(keyword))
                DIC_FITS_KEYS[keyword] = key;
            else
                DIC_FITS_KEYS.Add(keyword, key);
        }

        /// <summary>
        /// format is passed unchanged to the FitsKey constructor; the overload without it passes an
        /// empty format.
        /// </summary>
        public void SetKey(string keyword, double value, string format)
        {
            FitsKey key = new FitsKey(keyword, value, format);

            if (DIC_FITS_KEYS.ContainsKey(keyword))
                DIC_FITS_KEYS[keyword] = key;
            else
                DIC_FITS_KEYS.Add(keyword, key);
        }

        public void SetKey(string keyword, int value)
        {
            FitsKey key = new FitsKey(keyword, value, "");

            if (DIC_FITS_KEYS.ContainsKey(keyword))
                DIC_FITS_KEYS[keyword] = key;
            else
                DIC_FITS_KEYS.Add(keyword, key);
        }

        public void SetKey(string keyword, string value)
        {
            FitsKey key = new FitsKey(keyword, value);

            if (DIC_FITS_KEYS.ContainsKey(keyword))
                DIC_FITS_KEYS[keyword] = key;
            else
                DIC_FITS_KEYS.Add(keyword, key);
        }

        public bool GetKey(string key, out FitsKey value)
        {
            value = null;
            if (!DIC_FITS_KEYS.ContainsKey(key))
                return false;

            value = DIC_FITS_KEYS[key];
            return true;
        }

        /// <summary>
        /// Returns false with value 0 when the key is absent or when reading KEYVAL_INT throws; the
        /// exception is logged, not rethrown.
        /// </summary>
        public bool GetKey(string key, out int value)
        {
            value = 0;

            if (!DIC_FITS_KEYS.ContainsKey(key))
                return false;

            try
            {
                value = DIC_FITS_KEYS[key].KEYVAL_INT;
                return true;
            }
            catch (Exception ex)
            {
                FitsLogger.LogError(ex.Message, false);
            }

            return false;
        }

        public bool GetKey(string key, out string value)
        {
            value = "";

            if (!DIC_FITS_KEYS.ContainsKey(key))
                return false;

            try
            {
                value = DIC_FITS_KEYS[key].KEYVAL_STR;
                return true;
            }
            catch (Exception ex)
            {
                FitsLogger.LogError(ex.Message, false);
            }

            return false;
        }

        /// <summary>
        /// An absent keyword is ignored; a numbered commentary entry such as COMMENT#2 has to be
        /// removed by that name.
        /// </summary>
        public void RemoveKey(string p_fitsKeyword)
        {
            if (DIC_FITS_KEYS.ContainsKey(p_fitsKeyword))
                DIC_FITS_KEYS.Remove(p_fitsKeyword);
        }

        /// <summary>
        /// Works on a copy of the dictionary, so the removals made while writing leave
        /// DIC_FITS_KEYS intact. The fixed keywords are taken out of the copy as they are written,
        /// the remaining keys follow in dictionary order, and END is written last, exactly once.
        /// </summary>
        public string GetFitsFormat()
        {
            StringBuilder headerBuilder = new StringBuilder();
            // The copy keeps the dictionary keys, so repeated COMMENT and HISTORY cards (stored under
            // numbered entries) are all written.
            Dictionary<string, FitsKey> dicKeys = new Dictionary<string, FitsKey>(DIC_FITS_KEYS);

            // Ensure write order of essential FITS keywords, as some programs make assumptions about the structure (eg JPlanet).
            // An extension starts with XTENSION, and its PCOUNT, GCOUNT (and TFIELDS) follow the axes.
            headerBuilder.Append(FitsHeader.GetAndRemoveFitsKey(FitsKeyword.XTENSION, dicKeys));
            // XTENSION goes before SIMPLE; a header that holds both writes both, in that order,
            // and an absent keyword adds nothing.
            headerBuilder.Append(FitsHeader.GetAndRemoveFitsKey(FitsKeyword.SIMPLE, dicKeys));
            headerBuilder.Append(FitsHeader.GetAndRemoveFitsKey(FitsKeyword.BITPIX, dicKeys));
            headerBuilder.Append(FitsHeader.GetAndRemoveFitsKey(FitsKeyword.NAXIS, dicKeys));
            headerBuilder.Append(FitsHeader.GetAndRemoveFitsKey(FitsKeyword.NAXIS1, dicKeys));
            headerBuilder.Append(FitsHeader.GetAndRemoveFitsKey(FitsKeyword.NAXIS2, dicKeys));
            headerBuilder.Append(FitsHeader.GetAndRemoveFitsKey(FitsKeyword.PCOUNT, dicKeys));
            headerBuilder.Append(FitsHeader.GetAndRemoveFitsKey(FitsKeyword.GCOUNT, dicKeys));
            headerBuilder.Append(FitsHeader.GetAndRemoveFitsKey(FitsKeyword.TFIELDS, dicKeys));

            // Add other keywords
            foreach (string key in dicKeys.Keys)
            {
                // A stored END is skipped here because a new END card is appended after the loop.
                if (key == FitsKeyword.END)
                    continue;

                string strKey;
                // A key whose GetFitsFormat returns false is left out of the output without
                // notice.
                if (dicKeys[key].GetFitsFormat(out strKey))
                    headerBuilder.Append(strKey);
            }

            string strKey2;
            new FitsKey(FitsKeyword.END).GetFitsFormat(out strKey2);
            headerBuilder.Append(strKey2);

            // complete bloc with spaces
            int numBlocs = (int)Math.Ceiling((double)headerBuilder.Length / FitsHeader.s_fitsDataBlockLen);
            int len = FitsHeader.s_fitsDataBlockLen * numBlocs;
            return headerBuilder.ToString().PadRight(len);
        }

        /// <summary>
        /// Removing the key from dicKeys keeps the general loop in GetFitsFormat from writing it a
        /// second time; an absent key contributes nothing.
        /// </summary>
        private static string GetAndRemoveFitsKey(string key, Dictionary<string, FitsKey> dicKeys)
        {
            string res = "";

            if (dicKeys.ContainsKey(key))
            {
                dicKeys[key].GetFitsFormat(out res);
                dicKeys.Remove(key);
            }

            return res;
        }
        #endregion


        #region Reading members
        /// <summary>
        /// Used both as the header block size in Read and as the unit that GetHduDataByteCount pads
        /// the data size to.
        /// </summary>
        public static readonly int s_fitsDataBlockLen = 2880; // 36 blocs of 80 chars 

        /// <summary>
        /// Reads whole 2880-byte blocks until one holds END, so the stream ends on a block boundary
        /// where the data unit starts. A short block fails, and the partly filled header is still
        /// returned. The file name and HDU index only name the header in log messages.
        /// </summary>
        public static bool Read(Stream p_inStream, out FitsHeader p_outHeader, string p_fileName = "", int p_hduIndex = 0)
        {
            // the header read holds the file's cards only
            p_outHeader = new  FitsHeader();
            // Without this, the SIMPLE key added by the constructor would remain in a header read
            // from an extension, and GetFitsFormat would then write both XTENSION and SIMPLE.
            p_outHeader.Clear();
            if (p_fileName.Length > 0)
                p_outHeader.m_source = string.Format("{0} (HDU {1})", p_fileName, p_hduIndex);

            byte[] headerBlock = new byte[s_fitsDataBlockLen];

            bool isHeaderComplete = false;
            // A header may span several blocks; each full block is parsed in turn, and the loop
            // ends on the block that holds END.
            while (!isHeaderComplete)
            {
                // check remaining size
                if (p_inStream.Read(headerBlock, 0, s_fitsDataBlockLen) < s_fitsDataBlockLen)
                {
                    FitsLogger.LogError(string.Format(FitsStrings.FitsHeaderInvalid_missingData, p_outHeader.m_source), false);
                    return false;
                }

                // read header block
                isHeaderComplete = p_outHeader.FromFitsFormat(headerBlock);
            }

            return true;
        }

        /// <summary>
        /// Read a FITS header in stream
        /// </summary>
        /// <param name="header">Header to read</param>
        /// <returns>True if the reading was successful, else false</returns>
        public bool FromFitsFormat(byte[] header)
        {
            bool isCompleted = false;

            byte[] key = new byte[FitsKey.s_fitsKeyStrLen];
            // With 80-byte FITS cards a 2880-byte block holds 36 cards; any tail shorter than one
            // card is ignored.
            int numKeys = header.Length / FitsKey.s_fitsKeyStrLen;

            bool isError = false;

            for (int i = 0; i < numKeys; i++)
            {
                // get the next key
                System.Buffer.BlockCopy(header, i * FitsKey.s_fitsKeyStrLen, key, 0, FitsKey.s_fitsKeyStrLen);
                FitsKey fitsKey;

                // ASCII decoding turns any byte above 127 into '?'.
                string sKey = Encoding.ASCII.GetString(key);
                
                if (sKey.Trim().Length == 0)
                    continue;

                // check if key is valid
                if (FitsKey.FromFitsFormat(sKey, out fitsKey))
                {
                    // Cards after END in the same block are not read, and returning true tells
                    // Read to stop.
                    if (fitsKey.KEYWORD == FitsKeyword.END)
                    { 
                        isCompleted = true;
                        break;
                    }
                    else if (FitsKey.IsCommentary(fitsKey.KEYWORD) && fitsKey.TYPE == FitsKeyType.FLAG
                        && DIC_FITS_KEYS.ContainsKey(fitsKey.KEYWORD))
                    {
                        // repeated commentary cards are kept in order as COMMENT, COMMENT#2, ...
                        int n = 2;
                        // The first COMMENT is stored as COMMENT; a second one finds that name
                        // taken and becomes COMMENT#2; a third finds #2 taken and becomes
                        // COMMENT#3. Only FLAG-typed commentary cards are numbered, and any other
                        // repeated keyword goes through SetKey, so the later card wins.
                        while (DIC_FITS_KEYS.ContainsKey(fitsKey.KEYWORD + "#" + n))
                            n++;
                        DIC_FITS_KEYS.Add(fitsKey.KEYWORD + "#" + n, fitsKey);
                    }
                    else
                    {
                        // add key to dictionary
                        SetKey(fitsKey);
                    }
                }
                else
                {
                    // An unparsable card is logged with its first 8 characters as the keyword and
                    // the rest as the value, then skipped; an 80-byte card keeps both Substring
                    // calls in range.
                    FitsLogger.LogInformation(string.Format(FitsStrings.FailedToReadFitsKey, sKey.Substring(0, 8).Trim(), sKey.Substring(8).Trim(), ""));
                }
            }

            if(isError)
                FitsLogger.LogError(FitsStrings.FitsHeaderReadError, true);

            // False means this block had no END, so Read fetches the next block.
            return isCompleted;
        }

        
        #endregion

        #region helpers
        
        /// <summary>
        /// Narrows a long size to int, failing on any negative value or any value above
        /// int.MaxValue; for example, 3,000,000,000 fails. result holds the wrapped cast even on
        /// failure, but every caller returns false in that case.
        /// </summary>
        private static bool ToDataSize(long size, out int result)
        {
            result = (int)size;
            if (size >= 0 && size <= int.MaxValue)
                return true;

            FitsLogger.LogError("Invalid data size in FITS header", false);
            return false;
        }
        

        /// <summary>
        /// Product of the NAXISn lengths only. Every length, zero included, enters the product.
        /// </summary>
        public bool GetExtensionDataArrayLength(out int byteCount)
        {
            byteCount = 0;
            FitsKey key;

            // BITPIX, GCOUNT and PCOUNT must all be present for the call to succeed, while the
            // result is the NAXISn product alone: NAXIS = 2, NAXIS1 = 24 and NAXIS2 = 100 give
            // 2400, and NAXIS = 0 gives 0 with true.
            int bitpix = 1;
            int gcount = 1;
            int pcount = 0;

            if(!GetKey(FitsKeyword.BITPIX, out bitpix))
            {
                FitsLogger.LogError(
                    string.Format(FitsStrings.RequiredFitsKeyNotFound, FitsKeyword.BITPIX, m_source), false);
                return false;
            }

            if (!GetKey(FitsKeyword.GCOUNT, out gcount))
            {
                FitsLogger.LogError(
                    string.Format(FitsStrings.RequiredFitsKeyNotFound, FitsKeyword.GCOUNT, m_source), false);
                return false;
            }

            if (!GetKey(FitsKeyword.PCOUNT, out pcount))
            {
                FitsLogger.LogError(
                    string.Format(FitsStrings.RequiredFitsKeyNotFound, FitsKeyword.PCOUNT, m_source), false);
                return false;
            }

            if (!GetKey(FitsKeyword.NAXIS, out key))
            {
                FitsLogger.LogError(
                    string.Format(FitsStrings.RequiredFitsKeyNotFound, FitsKeyword.NAXIS, m_source), false);
                return false;
            }

            int numAxis = key.KEYVAL_INT;

            for (int i = 1; i <= numAxis; i++)
            {
                // width
                string label = FitsKeyword.NAXIS + i.ToString();

                if (!GetKey(label, out key))
                {
                    FitsLogger.LogError(
                        string.Format(FitsStrings.RequiredFitsKeyNotFound, label, m_source), false);
                    return false;
                }

                if (i == 1)
                {
                    if (!ToDataSize(key.KEYVAL_INT, out byteCount))
                        return false;
                }
                else
                {
                    // The product is taken in long and checked before it is narrowed, so 100000 ×
                    // 100000 fails instead of wrapping.
                    if (!ToDataSize((long)byteCount * key.KEYVAL_INT, out byteCount))
                        return false;
                }
            }

            
            return true;
        }

        /// <summary>
        /// Byte size of the data unit that follows this header, computed as |BITPIX| × GCOUNT ×
        /// (PCOUNT + NAXIS1 × ... × NAXISn) / 8 and rounded up to a whole block. For example,
        /// BITPIX = 16, NAXIS1 = 100 and NAXIS2 = 50 with no PCOUNT or GCOUNT give 5000 values,
        /// 80000 bits and 10000 bytes, padded to 4 blocks, or 11520. FindHDU and SeekHDU add this
        /// value to the stream position to reach the next HDU.
        /// </summary>
        public bool GetHduDataByteCount(out int byteCount)
        {
            // calculate length
            byteCount = 0;
            FitsKey key;

            // get num axis length
            if (!GetKey(FitsKeyword.NAXIS, out key))
            {
                FitsLogger.LogError(
                    string.Format(FitsStrings.RequiredFitsKeyNotFound, FitsKeyword.NAXIS, m_source), false);
                return false;
            }

            int numAxis = key.KEYVAL_INT;

            // NAXIS = 0 returns true with 0 bytes and a warning, before PCOUNT and GCOUNT are
            // read, so the next HDU starts right after this header.
            if (numAxis == 0)
            {
                FitsLogger.LogWarning(FitsStrings.HduEmptyData, false);
                return true;
            }

            for (int i = 1; i <= numAxis; i++)
            {
                // width
                string label = FitsKeyword.NAXIS + i.ToString();

                if (!GetKey(label, out key))
                {
                    FitsLogger.LogError(
                        string.Format(FitsStrings.RequiredFitsKeyNotFound, label, m_source), false);
                    return false;
                }

                // A leading zero is replaced by the next length, so that with PCOUNT and GCOUNT
                // below a random-groups header (NAXIS1=0) gets its size; a later zero length
                // enters the product.
                if (i == 1 || (i == 2 && byteCount == 0))
                {
                    // Random-groups trace: NAXIS = 3, NAXIS1 = 0, NAXIS2 = 3, NAXIS3 = 4, PCOUNT =
                    // 2, GCOUNT = 10 and BITPIX = -32 give 0, then 3, then 12; adding 2 gives 14,
                    // times 10 gives 140, times 32 bits gives 4480 bits or 560 bytes, padded to
                    // 2880.
                    if (!ToDataSize(key.KEYVAL_INT, out byteCount))
                        return false;
                }
                else
                {
                    if (!ToDataSize((long)byteCount * key.KEYVAL_INT, out byteCount))
                        return false;
                }
            }

            // get heap
            if (GetKey(FitsKeyword.PCOUNT, out key))
            {
                // PCOUNT and GCOUNT are optional here; when absent they leave the count unchanged.
                if (!ToDataSize((long)byteCount + key.KEYVAL_INT, out byteCount))
                    return false;
            }

            // get group
            if (GetKey(FitsKeyword.GCOUNT, out key))
            {
                if (!ToDataSize((long)byteCount * key.KEYVAL_INT, out byteCount))
                    return false;
            }

            // get per bytes length
            if (!GetKey(FitsKeyword.BITPIX, out key))
            {
                FitsLogger.LogError(
                    string.Format(FitsStrings.RequiredFitsKeyNotFound, FitsKeyword.BITPIX, m_source), false);
                return false;
            }

            // An int times a long is computed in long, so the bit count cannot wrap; dividing by 8
            // is exact for the BITPIX values listed in FitsConst.
            long bitCount = byteCount * Math.Abs((long)key.KEYVAL_INT);

            if (!ToDataSize(bitCount / 8, out byteCount))
                return false;

            // complete bloc with spaces
            long remaining = (long)(FitsHeader.s_fitsDataBlockLen * Math.Ceiling((double)byteCount / FitsHeader.s_fitsDataBlockLen));
            return ToDataSize(remaining, out byteCount);
        }

        /// <summary>
        /// Counts values, not bytes: the plain product of NAXIS1 through NAXISn, so 100 × 50 gives
        /// 5000. Unlike GetHduDataByteCount, a leading zero length is not replaced, and NAXIS = 0
        /// gives 0 with true.
        /// </summary>
        public bool GetDataImagePixelCount(out int bufferLen)
        {
            // calculate length
            bufferLen = 0;
            FitsKey key;

            // get num axis length
            if (!GetKey(FitsKeyword.NAXIS, out key))
            {
                FitsLogger.LogError(
                    string.Format(FitsStrings.RequiredFitsKeyNotFound, FitsKeyword.NAXIS, m_source), false);
                return false;
            }

            int numAxis = key.KEYVAL_INT;

            if (numAxis == 0)
            {
                FitsLogger.LogWarning(FitsStrings.HduEmptyData, false);
                return true;
            }

            for (int i = 1; i <= numAxis; i++)
            {
                // width
                string label = FitsKeyword.NAXIS + i.ToString();

                if (!GetKey(label, out key))
                {
                    FitsLogger.LogError(
                        string.Format(FitsStrings.RequiredFitsKeyNotFound, label, m_source), false);
                    return false;
                }

                if (i == 1)
                {
                    if (!ToDataSize(key.KEYVAL_INT, out bufferLen))
                        return false;
                }
                else
                {
                    if (!ToDataSize((long)bufferLen * key.KEYVAL_INT, out bufferLen))
                        return false;
                }
            }

            return true;
        }

        public bool GetWidth(out int width)
        {
            width = 0;
            FitsKey key;

            // get num axis length
            if (!GetKey(FitsKeyword.NAXIS, out key))
            {
                FitsLogger.LogError(
                    string.Format(FitsStrings.RequiredFitsKeyNotFound, FitsKeyword.NAXIS, m_source), false);
                return false;
            }

            // An NAXIS below 1 fails with a warning, unlike GetHeight, which succeeds in that
            // case.
            if (key.KEYVAL_INT < 1)
            {
                FitsLogger.LogWarning(FitsStrings.HduEmptyData, false);
                return false;
            }

            // get width
            if (!GetKey(FitsKeyword.NAXIS1, out key))
            {
                FitsLogger.LogError(
                    string.Format(FitsStrings.RequiredFitsKeyNotFound, FitsKeyword.NAXIS1, m_source), false);
                return false;
            }

            width = key.KEYVAL_INT;

            return true;
        }

        public bool GetHeight(out int val)
        {
            val = 0;
            FitsKey key;

            // get num axis length
            if (!GetKey(FitsKeyword.NAXIS, out key))
            {
                FitsLogger.LogError(
                    string.Format(FitsStrings.RequiredFitsKeyNotFound, FitsKeyword.NAXIS, m_source), false);
                return false;
            }

            int numAxis = key.KEYVAL_INT;

            // With fewer than two axes the height is NAXIS itself, so one-axis data reports a
            // height of 1, NAXIS = 0 reports 0, and NAXIS2 is not required.
            if (numAxis < 2)
            {
                val = numAxis;
                return true;
            }

            // get height
            if (!GetKey(FitsKeyword.NAXIS2, out key))
            {
                FitsLogger.LogError(
                    string.Format(FitsStrings.RequiredFitsKeyNotFound, FitsKeyword.NAXIS2, m_source), false);
                return false;
            }

            val = key.KEYVAL_INT;

            return true;
        }

        /// <summary>
        /// Returns false if either key is missing, but still sets the one that is found and keeps
        /// the default 1 or 0 for the other. The pair maps a stored value to physical = bzero +
        /// bscale × stored, so BZERO = 32768 and BSCALE = 1 turn a stored -32768 into 0.
        /// </summary>
        public bool GetLinearCoef(out double bscale, out double bzero)
        { 
            bscale = 1.0;
            bzero = 0.0;
            bool retVal = true;

            FitsKey key;

            if (GetKey(FitsKeyword.BSCALE, out key))
                bscale = key.KEYVAL_DOUBLE;
            else
                retVal = false;

            if (GetKey(FitsKeyword.BZERO, out key))
                bzero = key.KEYVAL_DOUBLE;
            else
                retVal = false;

            return retVal;
        }

        public bool ResetLinearCoef()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// True only when XTENSION, trimmed, equals BINTABLE exactly (the comparison is
        /// case-sensitive); a primary header with no XTENSION gives false.
        /// </summary>
        public bool IsExtensionBinTable()
        {
            FitsKey key;

            if (!GetKey(FitsKeyword.XTENSION, out key))
                return false;

            return key.KEYVAL_STR.Trim() == FitsConst.XTENSION_BINTABLE;
        }

        /// <summary>
        /// A header without XTENSION counts as an image, so a primary HDU gives true, while any
        /// XTENSION value other than IMAGE, such as BINTABLE, gives false.
        /// </summary>
        public bool IsHduTypeImage()
        {
            FitsKey key;

            if (GetKey(FitsKeyword.XTENSION, out key))
            {
                if (key.KEYVAL_STR.Trim() != FitsConst.XTENSION_IMAGE)
                    return false;
            }

            return true;
        }
    }
}
