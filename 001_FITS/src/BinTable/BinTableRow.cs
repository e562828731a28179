/*
 * Holds one table row as one byte array per column plus a leading label, and formats it for
 * display.
 */
using System.Collections.Generic;

namespace FITS.BinTable
{
    public class BinTableRow
    {
        /// <summary>
        /// Column header
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Data
        /// </summary>
        public List<byte[]> Data { get; set; }

        public BinTableRow()
        {
            this.Header = "";
            this.Data = new List<byte[]>();
        }

        public List<string> GetRowStrings(List<BinTableColumnDefinition> columnsDef)
        {
            List<string> res = new List<string>(Data.Count + 1);
            res.Add(Header);

            for (int i = 0; i < Data.Count; i++)
            {
                // Cell i is formatted by columnsDef[i], so the definitions must cover every cell
                // or indexing throws.
                res.Add(columnsDef[i].ToString(Data[i]));
            }
            return res;
        }
    }
}
