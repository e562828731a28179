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
        /// Reads the chosen binary-table HDU, builds the column definitions from
        /// TFORMn/TDISPn/TTYPEn/TUNITn, and cuts every row into per-column byte blocks. Returns
        /// false when a required key is missing, and logs any exception.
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
                    if (!FitsHDU.ReadHDUBinaryTable(reader.Stream, indexHDU, out header, out data))
                    {
                        Log.FitsLogger.LogError(string.Format(Resources.FitsStrings.FitsHeaderReadErrorInFile, f.FullName, ""), false);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // A read exception is logged here, and the method goes on with whatever header
                    // and data it has. The key checks below then return false.
                    Log.FitsLogger.LogError(string.Format(Resources.FitsStrings.FitsReaderFailure, filename, e.Message), true);
                }
                finally
                {
                    reader.Close();
                }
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
                    // FITS column keys are numbered from 1, for example TFORM1.
                    string iCol = (i + 1).ToString();
                    string nomColTFORM = "TFORM" + iCol;
                    string tform;
                    if (!header.GetKey(nomColTFORM, out tform))
                    {
                        Log.FitsLogger.LogError(string.Format(Resources.FitsStrings.RequiredFitsKeyNotFoundInFile, nomColTFORM, f.FullName), false);
                        return false;
                    }
                    int repeat = TFORM_BinTable.GetRepeatCount(tform);
                    TFORM_BinTable.TYPE type = TFORM_BinTable.ConvertStringToType(tform.Substring(TFORM_BinTable.GetRepeatCountNbDigit(tform)));
                    string display;
                    // TDISP, TTYPE and TUNIT are optional. The results of their lookups are
                    // ignored.
                    header.GetKey("TDISP" + iCol, out display);
                    string nomType, unit;
                    header.GetKey("TTYPE" + iCol, out nomType);
                    header.GetKey("TUNIT" + iCol, out unit);
                    fitsBinTable.ColumnsDefinition.Add(new BinTableColumnDefinition(type, repeat, nomType, unit, display));
                }

                // read each row
                for (int i = 0; i < nbLines; i++)
                {
                    fitsBinTable.Rows.Add(new BinTableRow());
                    fitsBinTable.Rows[i].Data.Capacity = nbCols;
                    // Each row starts at a multiple of NAXIS1. Columns are taken in order from
                    // that offset, so the column byte counts must add up to no more than NAXIS1.
                    int index = sizeLine * i;
                    for (int j = 0; j < nbCols; j++)
                    {
                        int pCur = fitsBinTable.ColumnsDefinition[j].ByteCount();
                        byte[] col = new byte[pCur];
                        // copy the column bytes into their own buffer
                        System.Buffer.BlockCopy(data, index, col, 0, pCur);
                        fitsBinTable.Rows[i].Data.Add(col);
                        index += pCur;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Log.FitsLogger.LogError(string.Format(Resources.FitsStrings.FitsReaderFailure, filename, e.Message), true);
            }
            return false;
        }

        public bool Write(string filename, int indexHDI, FitsHeader header)
        {
            return false;
        }
        #endregion
    }
}
