/*
 * Describes one binary-table column and turns one cell's raw bytes into text. Repeat and TFORM fix
 * the cell's size through ByteCount, which FitsDataBinTable uses both to slice rows when reading
 * and to lay out cells when writing. ToString walks the cell one element at a time and reverses
 * the big-endian FITS bytes before converting them. With no usable TDISP it prints default .NET
 * text. Otherwise it passes each decoded value to TDISP_BinTable.GetNumericFormatSpecifier. The
 * elements of a repeated column come back as one string.
 */
using FITS.FitsDefinitions;
using System;

namespace FITS.BinTable
{
    /// <summary>
    /// Repeat and TFORM set the cell size; TTYPE, TUNIT and TDISP are text carried to and from the
    /// header keys with the same column number.
    /// </summary>
    public class BinTableColumnDefinition
    {
        /// <summary>
        /// Field duplication pre-defined data 
        /// </summary>
        public int Repeat { get; set; }
        /// <summary>
        /// Field data type
        /// </summary>
        public TFORM_BinTable.TYPE TFORM { get; set; }

        /// <summary>
        /// For translating values
        /// </summary>
        public string TUNIT { get; set; }
        /// <summary>
        /// Column header
        /// </summary>
        public string TTYPE { get; set; }
        
        /// <summary>
        /// How to display the column
        /// </summary>
        public string TDISP { get; set; }

        /// <summary>
        /// Gives an Unknown column with repeat 0, so ByteCount is 0 and ToString returns an empty
        /// string until TFORM and Repeat are set.
        /// </summary>
        public BinTableColumnDefinition()
            : this(TFORM_BinTable.TYPE.Unknown, 0, "", "", "")
        {

        }

        /// <summary>
        /// Stores the arguments as given; mind the order, since header goes to TTYPE and unit to
        /// TUNIT, while ReadData passes the parsed TFORMn and the optional TDISPn, TTYPEn and
        /// TUNITn strings.
        /// </summary>
        public BinTableColumnDefinition(TFORM_BinTable.TYPE dataType, int repeat, string header, string unit, string displayFormat)
        {
            this.Repeat = repeat;
            this.TFORM = dataType;
            this.TTYPE = header;
            this.TUNIT = unit;
            this.TDISP = displayFormat;
        }

        /// <summary>
        /// For example Integer32 with Repeat 1 gives 32*1/8 = 4 bytes. Bits fill whole bytes: 3X
        /// gives 1.
        /// </summary>
        public int ByteCount()
        {
            // ReadData cuts rows and Write lays out cells with this same count, so the two stay in
            // step; Unknown has 0 bits and takes no bytes. Example Complex128 with Repeat 2:
            // (128*2+7)/8 = 32 bytes.
            return (TFORM_BinTable.GetTypeBitCount(TFORM) * Repeat + 7) / 8;
        }
		
		/// <summary>
		/// display column
		/// </summary>
        public string ToString(byte[] data)
        {
            // data holds one cell as ReadData cut it, and index walks through it one element at a
            // time.
            int index = 0;
            // Element size in whole bytes: Integer32 gives 4 and Complex128 gives 16. Bit gives
            // 1/8 = 0, so valUnit is empty and the Bit cases read data directly instead.
            int nbBytes = TFORM_BinTable.GetTypeBitCount(TFORM) / 8;
            string res = "";
            string text = "";
            for (int j = 0; j < Repeat; j++)
            {
                res = "";
                byte[] valUnit = new byte[nbBytes];
                System.Buffer.BlockCopy(data, index, valUnit, 0, nbBytes);
                index += nbBytes;
                // A TDISP shorter than two characters cannot hold both a letter and a width, so
                // values get default .NET text: Integer32 bytes 00 00 01 00 show as 256.
                if (TDISP.Length < 2)
                {
                    switch (TFORM)
                    {
                        case TFORM_BinTable.TYPE.Logical:
                            // Only the byte 'T' reads as True; any other byte, including 'F' or 0,
                            // shows False.
                            res = (valUnit[0] == 'T').ToString();
                            break;
                        // Example: data[0] = 0xA0 (10100000) with Repeat 3 gives "1 0 1".
                        case TFORM_BinTable.TYPE.Bit:
                            // element j is bit j, from the most significant bit of the first byte
                            res = ((data[j / 8] >> (7 - j % 8)) & 1).ToString();
                            break;
                        case TFORM_BinTable.TYPE.UnsignedByte:
                            res = valUnit[0].ToString();
                            break;
                        case TFORM_BinTable.TYPE.Integer16:
                            // Cells are stored most significant byte first; reversing gives the
                            // order BitConverter reads on a little-endian machine, so bytes 01 02
                            // become 258.
                            Array.Reverse(valUnit);
                            res = BitConverter.ToInt16(valUnit, 0).ToString();
                            break;
                        case TFORM_BinTable.TYPE.Integer32:
                            Array.Reverse(valUnit);
                            res = BitConverter.ToInt32(valUnit, 0).ToString();
                            break;
                        case TFORM_BinTable.TYPE.Integer64:
                            Array.Reverse(valUnit);
                            res = BitConverter.ToInt64(valUnit, 0).ToString();
                            break;
                        case TFORM_BinTable.TYPE.Character:
                            // Each byte is one character; the join below adds no spaces, and
                            // trailing NULs are trimmed at the end.
                            res = ((char)valUnit[0]).ToString();
                            break;
                        case TFORM_BinTable.TYPE.Float32:
                            Array.Reverse(valUnit);
                            res = BitConverter.ToSingle(valUnit, 0).ToString();
                            break;
                        case TFORM_BinTable.TYPE.Float64:
                            Array.Reverse(valUnit);
                            res = BitConverter.ToDouble(valUnit, 0).ToString();
                            break;
                        case TFORM_BinTable.TYPE.Complex64:
                            // Eight bytes: a 4-byte float real part and then the imaginary part,
                            // each reversed on its own, shown as "(1.5, -2)".
                            byte[] bytesReal = new byte[4];
                            System.Buffer.BlockCopy(valUnit, 0, bytesReal, 0, 4);
                            byte[] bytesimg = new byte[4];
                            System.Buffer.BlockCopy(valUnit, 4, bytesimg, 0, 4);
                            Array.Reverse(bytesReal);
                            Array.Reverse(bytesimg);
                            float real = BitConverter.ToSingle(bytesReal, 0);
                            float img = BitConverter.ToSingle(bytesimg, 0);
                            res = string.Format("({0}, {1})", real, img);
                            break;
                        case TFORM_BinTable.TYPE.Complex128:
                            byte[] bytesdReal = new byte[8];
                            System.Buffer.BlockCopy(valUnit, 0, bytesdReal, 0, 8);
                            byte[] bytesdimg = new byte[8];
                            System.Buffer.BlockCopy(valUnit, 8, bytesdimg, 0, 8);
                            Array.Reverse(bytesdReal);
                            Array.Reverse(bytesdimg);
                            double dreal = BitConverter.ToDouble(bytesdReal, 0);
                            double dimg = BitConverter.ToDouble(bytesdimg, 0);
                            res = string.Format("({0}, {1})", dreal, dimg);
                            break;
                        // The two 32-bit integers of the descriptor are shown side by side, such
                        // as "3 120".
                        case TFORM_BinTable.TYPE.Array32:
                            byte[] pFirst = new byte[4];
                            System.Buffer.BlockCopy(valUnit, 0, pFirst, 0, 4);
                            byte[] pSec = new byte[4];
                            System.Buffer.BlockCopy(valUnit, 4, pSec, 0, 4);
                            Array.Reverse(pFirst);
                            Array.Reverse(pSec);
                            int val1 = BitConverter.ToInt32(pFirst, 0);
                            int val2 = BitConverter.ToInt32(pSec, 0);
                            res = string.Format("{0} {1}", val1, val2);
                            break;
                        case TFORM_BinTable.TYPE.Array64:
                            byte[] pFirst64 = new byte[8];
                            System.Buffer.BlockCopy(valUnit, 0, pFirst64, 0, 8);
                            byte[] pSec64 = new byte[8];
                            System.Buffer.BlockCopy(valUnit, 8, pSec64, 0, 8);
                            Array.Reverse(pFirst64);
                            Array.Reverse(pSec64);
                            long val164 = BitConverter.ToInt64(pFirst64, 0);
                            long val264 = BitConverter.ToInt64(pSec64, 0);
                            res = string.Format("{0} {1}", val164, val264);
                            break;
                        // An Unknown type returns an empty string for the whole cell and leaves
                        // the loop.
                        default:
                            return "";
                    }
                }
                else
                {
                    // Parse or cast failures in the TDISP formatting are logged, and the element
                    // shows as "".
                    try
                    {
                        // Same unpacking as the branch above, but each value goes with TDISP and
                        // TFORM to GetNumericFormatSpecifier, which unboxes it by TFORM, so the
                        // boxed type here has to match that cast.
                        switch (TFORM)
                        {
                            case TFORM_BinTable.TYPE.Logical:
                                // Logical passes a bool, which the L code shows as a right-aligned
                                // T or F.
                                res = TDISP_BinTable.GetNumericFormatSpecifier(valUnit[0] == 'T', TDISP, TFORM);
                                break;
                            case TFORM_BinTable.TYPE.Bit:
                                // Bit passes a byte, matching the byte cast for Bit in
                                // ConvertToInt64 and ConvertToDouble.
                                res = TDISP_BinTable.GetNumericFormatSpecifier((byte)((data[j / 8] >> (7 - j % 8)) & 1), TDISP, TFORM);
                                break;
                            case TFORM_BinTable.TYPE.UnsignedByte:
                                res = TDISP_BinTable.GetNumericFormatSpecifier(valUnit[0], TDISP, TFORM);
                                break;
                            case TFORM_BinTable.TYPE.Integer16:
                                Array.Reverse(valUnit);
                                res = TDISP_BinTable.GetNumericFormatSpecifier(BitConverter.ToInt16(valUnit, 0), TDISP, TFORM);
                                break;
                            case TFORM_BinTable.TYPE.Integer32:
                                Array.Reverse(valUnit);
                                res = TDISP_BinTable.GetNumericFormatSpecifier(BitConverter.ToInt32(valUnit, 0), TDISP, TFORM);
                                break;
                            case TFORM_BinTable.TYPE.Integer64:
                                Array.Reverse(valUnit);
                                res = TDISP_BinTable.GetNumericFormatSpecifier(BitConverter.ToInt64(valUnit, 0), TDISP, TFORM);
                                break;
                            case TFORM_BinTable.TYPE.Character:
                                // the column's characters are one string, shown whole (Aw)
                                return TDISP_BinTable.GetNumericFormatSpecifier(System.Text.Encoding.ASCII.GetString(data).TrimEnd('\0'), TDISP, TFORM);
                            case TFORM_BinTable.TYPE.Float32:
                                Array.Reverse(valUnit);
                                res = TDISP_BinTable.GetNumericFormatSpecifier(BitConverter.ToSingle(valUnit, 0), TDISP, TFORM);
                                break;
                            case TFORM_BinTable.TYPE.Float64:
                                Array.Reverse(valUnit);
                                res = TDISP_BinTable.GetNumericFormatSpecifier(BitConverter.ToDouble(valUnit, 0), TDISP, TFORM);
                                break;
                            case TFORM_BinTable.TYPE.Complex64:
                                byte[] bytesReal = new byte[4];
                                System.Buffer.BlockCopy(valUnit, 0, bytesReal, 0, 4);
                                byte[] bytesimg = new byte[4];
                                System.Buffer.BlockCopy(valUnit, 4, bytesimg, 0, 4);
                                Array.Reverse(bytesReal);
                                Array.Reverse(bytesimg);
                                float real = BitConverter.ToSingle(bytesReal, 0);
                                float img = BitConverter.ToSingle(bytesimg, 0);
                                // Each part is formatted to the full TDISP width, so the "(re,
                                // im)" text is wider than w.
                                string ssreal = TDISP_BinTable.GetNumericFormatSpecifier(real, TDISP, TFORM);
                                string ssimg = TDISP_BinTable.GetNumericFormatSpecifier(img, TDISP, TFORM);
                                res = string.Format("({0}, {1})", ssreal, ssimg);
                                break;
                            case TFORM_BinTable.TYPE.Complex128:
                                byte[] bytesdReal = new byte[8];
                                System.Buffer.BlockCopy(valUnit, 0, bytesdReal, 0, 8);
                                byte[] bytesdimg = new byte[8];
                                System.Buffer.BlockCopy(valUnit, 8, bytesdimg, 0, 8);
                                Array.Reverse(bytesdReal);
                                Array.Reverse(bytesdimg);
                                double dreal = BitConverter.ToDouble(bytesdReal, 0);
                                double dimg = BitConverter.ToDouble(bytesdimg, 0);
                                string ssdreal = TDISP_BinTable.GetNumericFormatSpecifier(dreal, TDISP, TFORM);
                                string ssdimg = TDISP_BinTable.GetNumericFormatSpecifier(dimg, TDISP, TFORM);
                                res = string.Format("({0}, {1})", ssdreal, ssdimg);
                                break;
                            case TFORM_BinTable.TYPE.Array32:
                                byte[] pFirst = new byte[4];
                                System.Buffer.BlockCopy(valUnit, 0, pFirst, 0, 4);
                                byte[] pSec = new byte[4];
                                System.Buffer.BlockCopy(valUnit, 4, pSec, 0, 4);
                                Array.Reverse(pFirst);
                                Array.Reverse(pSec);
                                int val1 = BitConverter.ToInt32(pFirst, 0);
                                int val2 = BitConverter.ToInt32(pSec, 0);
                                string ss1 = TDISP_BinTable.GetNumericFormatSpecifier(val1, TDISP, TFORM);
                                string ss2 = TDISP_BinTable.GetNumericFormatSpecifier(val2, TDISP, TFORM);
                                res = string.Format("{0} {1}", ss1, ss2);
                                break;
                            case TFORM_BinTable.TYPE.Array64:
                                byte[] pFirst64 = new byte[8];
                                System.Buffer.BlockCopy(valUnit, 0, pFirst64, 0, 8);
                                byte[] pSec64 = new byte[8];
                                System.Buffer.BlockCopy(valUnit, 8, pSec64, 0, 8);
                                Array.Reverse(pFirst64);
                                Array.Reverse(pSec64);
                                long val164 = BitConverter.ToInt64(pFirst64, 0);
                                long val264 = BitConverter.ToInt64(pSec64, 0);
                                string ss164 = TDISP_BinTable.GetNumericFormatSpecifier(val164, TDISP, TFORM);
                                string ss264 = TDISP_BinTable.GetNumericFormatSpecifier(val264, TDISP, TFORM);
                                res = string.Format("{0} {1}", ss164, ss264);
                                break;
                            default:
                                return "";
                        }
                    }
                    catch (Exception e)
                    {
                        // valUnit is logged as dash-separated hex pairs such as "01-02", and the
                        // loop goes on with the next element.
                        Log.FitsLogger.LogError(string.Format(Resources.FitsStrings.FitsBinTableValueConvertionError, TFORM, BitConverter.ToString(valUnit), e.Message), false);
                    }
                }
                // the elements of a repeated column are joined: characters into one string, values
                // separated by a space
                text += (j == 0 || TFORM == TFORM_BinTable.TYPE.Character) ? res : " " + res;
            }
            
            // Character text loses trailing NULs, so a 10-byte name "M31" padded with zero bytes
            // shows as "M31".
            return TFORM == TFORM_BinTable.TYPE.Character ? text.TrimEnd('\0') : text;
        }
    }
}
