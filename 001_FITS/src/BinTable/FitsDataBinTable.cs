/*
 * Reads and writes FITS binary-table HDUs. Load opens a file and takes one HDU's header and raw
 * data from FitsHDU.ReadHDUBinaryTable. It then calls ReadData, which builds ColumnsDefinition
 * from the TFORMn family of keys and slices the data into BinTableRow objects with one byte array
 * per column. Write goes the other way: it derives the structure keys from ColumnsDefinition and
 * Rows and serialises header and cells into a memory buffer. It then splices that buffer into the
 * file in place of an existing HDU or after the last one. Cell j of a row is always read and
 * written with column j's ByteCount.
 */
using FITS.FitsDefinitions;
using System;
using System.Collections.Generic;
using System.IO;

namespace FITS.BinTable
{
    /// <summary>
    /// Data blocks
    /// </summary>
    public class FitsDataBinTable
    {

        /// <summary>
        /// Table  definitions
        /// </summary>
        public List<BinTableColumnDefinition> ColumnsDefinition { get; protected set; }
        
        /// <summary>
        /// Lignes
        /// </summary>
        public List<BinTableRow> Rows { get; protected set; }


        public FitsDataBinTable()
        {
            this.ColumnsDefinition = new List<BinTableColumnDefinition>();
            this.Rows = new List<BinTableRow>();
        }

        #region IO

        /// <summary>
        /// Both out values are set first, so callers get an empty header and table when the file is
        /// missing or OpenStream fails.
        /// </summary>
        public static bool Load(string filename, int indexHDU, out FitsHeader header, out FitsDataBinTable fitsBinTable)
        {
            fitsBinTable = new FitsDataBinTable();
            header = new FitsHeader();
            byte[] data = new byte[0];
            try
            {
                FileInfo f = new FileInfo(filename);
                if (!f.Exists)
                {
                    Log.FitsLogger.LogError(string.Format(Resources.FitsStrings.ImageFits_notfound, f.FullName), false);
                    return false;
                }
                FitsReader reader = new FitsReader();
                if (!reader.OpenStream(filename))
                {
                    return false;
                }
                try
                {
                    if (!FitsHDU.ReadHDUBinaryTable(reader.Stream, indexHDU, out header, out data, f.FullName))
                    {
                        Log.FitsLogger.LogError(string.Format(Resources.FitsStrings.FitsHeaderReadErrorInFile, f.FullName, ""), false);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Log.FitsLogger.LogError(string.Format(Resources.FitsStrings.FitsReaderFailure, filename, e.Message), true);
                }
                finally
                {
                    // Runs on every exit from the inner try, including the early return, so the
                    // stream is closed before ReadData works on the in-memory bytes.
                    reader.Close();
                }
                return fitsBinTable.ReadData(header, data, f.FullName);
            }
            catch (Exception e)
            {
                Log.FitsLogger.LogError(string.Format(Resources.FitsStrings.FitsReaderFailure, filename, e.Message), true);
            }
            return false;
        }

        /// <summary>
        /// Builds the column definitions from TFORMn/TDISPn/TTYPEn/TUNITn and cuts every row of data
        /// (NAXIS1 x NAXIS2 bytes) into per-column byte blocks.
        /// </summary>
        internal bool ReadData(FitsHeader header, byte[] data, string filename)
        {
            // NAXIS1 is the row length in bytes, NAXIS2 the row count and TFIELDS the column
            // count; a missing one returns false before any column is added.
            int sizeLine;
            int nbLines;
            int nbCols;
            // read the bin definition
            if (!header.GetKey("NAXIS1", out sizeLine))
            {
                return false;
            }
            if (!header.GetKey("NAXIS2", out nbLines))
            {
                return false;
            }
            if (!header.GetKey("TFIELDS", out nbCols))
            {
                return false;
            }
            // read the columns definition
            for (int i = 0; i < nbCols; i++)
            {
                // Column keys are numbered from 1, so i = 0 reads TFORM1.
                string iCol = (i + 1).ToString();
                string nomColTFORM = "TFORM" + iCol;
                string tform;
                if (!header.GetKey(nomColTFORM, out tform))
                {
                    Log.FitsLogger.LogError(string.Format(Resources.FitsStrings.RequiredFitsKeyNotFoundInFile, nomColTFORM, filename), false);
                    return false;
                }
                // "10E" gives repeat 10; Substring(2) leaves "E", which maps to Float32.
                int repeat = TFORM_BinTable.GetRepeatCount(tform);
                TFORM_BinTable.TYPE type = TFORM_BinTable.ConvertStringToType(tform.Substring(TFORM_BinTable.GetRepeatCountNbDigit(tform)));
                string display;
                // TDISPn, TTYPEn and TUNITn are optional: the GetKey results are ignored, and
                // whatever the calls leave in the variables goes into the definition.
                header.GetKey("TDISP" + iCol, out display);
                string nomType, unit;
                header.GetKey("TTYPE" + iCol, out nomType);
                header.GetKey("TUNIT" + iCol, out unit);
                ColumnsDefinition.Add(new BinTableColumnDefinition(type, repeat, nomType, unit, display));
            }

            // read each row
            for (int i = 0; i < nbLines; i++)
            {
                // Rows are appended in order, so Rows[i] is the row just added; setting Capacity
                // to nbCols avoids regrowth.
                Rows.Add(new BinTableRow());
                Rows[i].Data.Capacity = nbCols;
                // Each row starts at NAXIS1 * i, so NAXIS1 sets the stride even when the column
                // byte counts add up to less; the columns follow one another from that offset.
                int index = sizeLine * i;
                for (int j = 0; j < nbCols; j++)
                {
                    // If data is shorter than NAXIS1 * NAXIS2 needs, BlockCopy throws
                    // ArgumentException, which Load's outer catch logs.
                    int pCur = ColumnsDefinition[j].ByteCount();
                    byte[] col = new byte[pCur];
                    // copy the column bytes into their own buffer
                    System.Buffer.BlockCopy(data, index, col, 0, pCur);
                    Rows[i].Data.Add(col);
                    index += pCur;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the table as binary-table HDU number indexHDI (counted from 1; the primary HDU is
        /// kept, so the table is at least HDU 2). An HDU already at that index is replaced, the
        /// HDUs after it are kept, and an index past the last HDU appends the table. A missing file
        /// is created with an empty primary HDU. The structure keys (XTENSION, BITPIX, NAXISn,
        /// PCOUNT, GCOUNT, TFIELDS, TFORMn, TTYPEn, TUNITn, TDISPn) are set in header from the
        /// columns and rows; its other keys are written as they are.
        /// </summary>
        public bool Write(string filename, int indexHDI, FitsHeader header)
        {
            try
            {
                // NAXIS1 is the sum of the column ByteCounts: 1J plus 3X gives 4 + 1 = 5 bytes.
                int rowBytes = 0;
                foreach (BinTableColumnDefinition col in ColumnsDefinition)
                    rowBytes += col.ByteCount();

                // The header becomes an extension header, so SIMPLE is removed and XTENSION set.
                header.RemoveKey(FitsKeyword.SIMPLE);
                header.SetKey(FitsKeyword.XTENSION, FitsConst.XTENSION_BINTABLE);
                header.SetKey(FitsKeyword.BITPIX, FitsConst.BITPIX_BYTE);
                header.SetKey(FitsKeyword.NAXIS, 2);
                header.SetKey(FitsKeyword.NAXIS1, rowBytes);
                header.SetKey(FitsKeyword.NAXIS2, Rows.Count);
                header.SetKey(FitsKeyword.PCOUNT, 0);
                header.SetKey(FitsKeyword.GCOUNT, 1);
                header.SetKey(FitsKeyword.TFIELDS, ColumnsDefinition.Count);
                for (int i = 0; i < ColumnsDefinition.Count; i++)
                {
                    BinTableColumnDefinition col = ColumnsDefinition[i];
                    string iCol = (i + 1).ToString();
                    // The repeat count is written even when it is 1, so a single Float32 column
                    // gets TFORM "1E", which GetRepeatCount reads back as 1.
                    header.SetKey(FitsKeyword.TFORM + iCol, col.Repeat + TFORM_BinTable.ConvertTypeToString(col.TFORM));
                    // An empty or null TTYPE, TUNIT or TDISP skips SetKey, so a key of that name
                    // already in header keeps its old value.
                    if (!string.IsNullOrEmpty(col.TTYPE))
                        header.SetKey(FitsKeyword.TTYPE + iCol, col.TTYPE);
                    if (!string.IsNullOrEmpty(col.TUNIT))
                        header.SetKey(FitsKeyword.TUNIT + iCol, col.TUNIT);
                    if (!string.IsNullOrEmpty(col.TDISP))
                        header.SetKey(FitsKeyword.TDISP + iCol, col.TDISP);
                }

                MemoryStream table = new MemoryStream();
                // The ASCII text of header comes first and the rows follow directly in the same
                // buffer.
                byte[] headerBytes = System.Text.Encoding.ASCII.GetBytes(header.GetFitsFormat());
                table.Write(headerBytes, 0, headerBytes.Length);
                // Rows go out in order and cells in column order, with no gap between cells.
                foreach (BinTableRow row in Rows)
                {
                    for (int j = 0; j < ColumnsDefinition.Count; j++)
                    {
                        // each cell takes exactly its column's byte count, zero filled when short
                        byte[] cell = new byte[ColumnsDefinition[j].ByteCount()];
                        // A row with fewer cells than columns gets zero cells for the rest, and a
                        // longer cell is cut to its column's byte count.
                        if (j < row.Data.Count)
                            System.Buffer.BlockCopy(row.Data[j], 0, cell, 0, Math.Min(cell.Length, row.Data[j].Length));
                        table.Write(cell, 0, cell.Length);
                    }
                }
                // Padding counts from the start of the header, so header plus rows end on a block
                // boundary; the outer modulo makes an exact multiple add nothing instead of a full
                // block.
                long padding = (FitsHeader.s_fitsDataBlockLen - table.Length % FitsHeader.s_fitsDataBlockLen) % FitsHeader.s_fitsDataBlockLen;
                table.Write(new byte[padding], 0, (int)padding);

                byte[] file;
                // The whole existing file is read into memory because it is rewritten from the
                // start below.
                if (File.Exists(filename))
                    file = File.ReadAllBytes(filename);
                else
                {
                    // A new file starts with a header-only primary HDU (NAXIS 0), so the table
                    // lands at HDU 2.
                    FitsHeader primary = new FitsHeader();
                    primary.SetKey(FitsKeyword.BITPIX, FitsConst.BITPIX_BYTE);
                    primary.SetKey(FitsKeyword.NAXIS, 0);
                    file = System.Text.Encoding.ASCII.GetBytes(primary.GetFitsFormat());
                }

                // find where HDU indexHDI starts and ends in the file
                MemoryStream stream = new MemoryStream(file);
                // Index 0, 1 or 2 all target HDU 2, so the primary HDU is never replaced; if
                // SeekHDU fails, nothing is written and false is returned.
                if (!FitsHDU.SeekHDU(stream, Math.Max(indexHDI, 2)))
                    return false;
                // start..end is the byte span to replace; when end equals start nothing is
                // replaced and the table is inserted at start.
                long start = stream.Position, end = start;
                FitsHeader old;
                int oldBytes;
                // When an HDU exists at start, its header is read and end moves past that header
                // and its data byte count, clamped to the file length.
                if (start < stream.Length && FitsHeader.Read(stream, out old) && old.GetHduDataByteCount(out oldBytes))
                    end = Math.Min(stream.Length, stream.Position + oldBytes);

                // FileMode.Create truncates the file, which is then rebuilt as prefix, new table
                // and suffix.
                using (FileStream output = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    output.Write(file, 0, (int)start);
                    table.WriteTo(output);
                    // The bytes after the replaced span, the later HDUs, are copied after the new
                    // table.
                    output.Write(file, (int)end, file.Length - (int)end);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.FitsLogger.LogError(string.Format(Resources.FitsStrings.FitsWriteError, filename, e.Message), true);
            }
            return false;
        }
        #endregion
    }
}
