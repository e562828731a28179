// Stand-in for CSharpFITS (nom.tam.fits, the C# port of the Java FITS library), which is not
// served here. It reads and writes FITS files of image HDUs (primary image followed by IMAGE
// extensions) with the members the program calls; the data arrays are the raw stored values
// (BSCALE/BZERO are not applied), 1-D as T[] and 2-D as T[rows][columns].
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace nom.tam.fits
{
    public class ImageData
    {
        /// <summary>T[] or T[][] (or deeper) of byte, short, int, long, float or double.</summary>
        public object DataArray { get; private set; }

        public ImageData() { }

        public ImageData(object array)
        {
            DataArray = array;
        }

        internal Type ElementType
        {
            get
            {
                Type t = DataArray == null ? typeof(byte) : DataArray.GetType();
                while (t.IsArray) t = t.GetElementType();
                return t;
            }
        }

        internal int BitPix
        {
            get { return Fits.BitPixOf(ElementType); }
        }

        /// <summary>Axis lengths, slowest-varying first.</summary>
        internal int[] Axes
        {
            get
            {
                List<int> axes = new List<int>();
                object a = DataArray;
                while (a is Array arr)
                {
                    axes.Add(arr.Length);
                    a = arr.Length > 0 ? arr.GetValue(0) : null;
                }
                return axes.ToArray();
            }
        }
    }

    public class BasicHDU
    {
        public Header Header { get; internal set; }
        /// <summary>The data array (raw bytes for an HDU that is not an image).</summary>
        public object Kernel { get; internal set; }
        /// <summary>Axis lengths, slowest-varying first (NAXISn ... NAXIS1).</summary>
        public int[] Axes { get; internal set; }
        public int BitPix { get; internal set; }
    }

    public class ImageHDU : BasicHDU
    {
    }

    public static class FitsFactory
    {
        public static BasicHDU HDUFactory(Header header, ImageData data)
        {
            return new ImageHDU { Header = header, Kernel = data.DataArray, Axes = data.Axes, BitPix = data.BitPix };
        }
    }

    public class Fits
    {
        const int Block = 2880;
        static readonly string[] Structural = { "SIMPLE", "XTENSION", "BITPIX", "NAXIS", "EXTEND", "PCOUNT", "GCOUNT", "END" };

        readonly List<BasicHDU> m_hdus = new List<BasicHDU>();
        Stream m_stream;

        public Fits() { }

        public Fits(string filename)
        {
            m_stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public void AddHDU(BasicHDU hdu)
        {
            m_hdus.Add(hdu);
        }

        public void Close()
        {
            if (m_stream != null) m_stream.Dispose();
            m_stream = null;
        }

        internal static int BitPixOf(Type t)
        {
            if (t == typeof(byte)) return 8;
            if (t == typeof(short)) return 16;
            if (t == typeof(int)) return 32;
            if (t == typeof(long)) return 64;
            if (t == typeof(float)) return -32;
            if (t == typeof(double)) return -64;
            throw new FitsException("No FITS type for " + t.Name);
        }

        #region write

        /// <summary>
        /// Writes the HDUs: the first as the primary HDU, the others as IMAGE extensions. The
        /// structural cards are made from the data; the header's other cards follow them.
        /// </summary>
        public void Write(Stream stream)
        {
            for (int h = 0; h < m_hdus.Count; h++)
            {
                BasicHDU hdu = m_hdus[h];
                Header cards = new Header();
                if (h == 0) cards.AddValue("SIMPLE", true, "");
                else cards.AddValue("XTENSION", "IMAGE", "");
                cards.AddValue("BITPIX", hdu.BitPix, "");
                cards.AddValue("NAXIS", hdu.Axes.Length, "");
                for (int i = 0; i < hdu.Axes.Length; i++)
                    cards.AddValue("NAXIS" + (i + 1), hdu.Axes[hdu.Axes.Length - 1 - i], "");
                if (h == 0) cards.AddValue("EXTEND", true, "");
                else { cards.AddValue("PCOUNT", 0, ""); cards.AddValue("GCOUNT", 1, ""); }

                StringBuilder sb = new StringBuilder();
                foreach (HeaderCard c in cards.Cards) sb.Append(c.ToCardImage());
                foreach (HeaderCard c in hdu.Header.Cards)
                {
                    if (Array.IndexOf(Structural, c.Key) >= 0 || c.Key.StartsWith("NAXIS")) continue;
                    sb.Append(c.ToCardImage());
                }
                sb.Append(new HeaderCard("END", null, null, false).ToCardImage());
                WritePadded(stream, Encoding.ASCII.GetBytes(sb.ToString()), (byte)' ');

                MemoryStream data = new MemoryStream();
                WriteArray(data, hdu.Kernel);
                WritePadded(stream, data.ToArray(), 0);
            }
            stream.Flush();
        }

        static void WritePadded(Stream stream, byte[] bytes, byte pad)
        {
            stream.Write(bytes, 0, bytes.Length);
            int rest = (Block - bytes.Length % Block) % Block;
            for (int i = 0; i < rest; i++) stream.WriteByte(pad);
        }

        static void WriteArray(Stream s, object a)
        {
            if (a == null) return;
            switch (a)
            {
                case byte[] b: s.Write(b, 0, b.Length); return;
                case short[] v: foreach (short x in v) WriteBigEndian(s, BitConverter.GetBytes(x)); return;
                case int[] v: foreach (int x in v) WriteBigEndian(s, BitConverter.GetBytes(x)); return;
                case long[] v: foreach (long x in v) WriteBigEndian(s, BitConverter.GetBytes(x)); return;
                case float[] v: foreach (float x in v) WriteBigEndian(s, BitConverter.GetBytes(x)); return;
                case double[] v: foreach (double x in v) WriteBigEndian(s, BitConverter.GetBytes(x)); return;
                case Array arr: foreach (object sub in arr) WriteArray(s, sub); return;
            }
            throw new FitsException("Cannot write data of type " + a.GetType().Name);
        }

        static void WriteBigEndian(Stream s, byte[] b)
        {
            if (BitConverter.IsLittleEndian) Array.Reverse(b);
            s.Write(b, 0, b.Length);
        }

        #endregion

        #region read

        /// <summary>
        /// Reads the next HDU of the file, or null at its end. An image HDU comes back as an
        /// ImageHDU; any other extension as a BasicHDU holding its raw bytes.
        /// </summary>
        public BasicHDU ReadHDU()
        {
            Header header = new Header();
            byte[] block = new byte[Block];
            bool end = false;
            bool first = true;
            while (!end)
            {
                int n = ReadFully(block);
                if (n == 0 && first) return null;
                if (n < Block) throw new FitsException("Truncated FITS header");
                first = false;
                for (int i = 0; i < Block / 80 && !end; i++)
                {
                    HeaderCard card = HeaderCard.Parse(Encoding.ASCII.GetString(block, i * 80, 80));
                    if (card.Key == "END") end = true;
                    else if (card.Key.Length > 0) header.Cards.Add(card);
                }
            }

            int bitpix = header.GetIntValue("BITPIX", 0);
            int naxis = header.GetIntValue("NAXIS", 0);
            int[] axes = new int[naxis];
            long count = naxis > 0 ? 1 : 0;
            for (int i = 0; i < naxis; i++)
            {
                axes[naxis - 1 - i] = header.GetIntValue("NAXIS" + (i + 1), 0);
                count *= axes[naxis - 1 - i];
            }
            if (naxis > 0)
                count = header.GetIntValue("GCOUNT", 1) * (header.GetIntValue("PCOUNT", 0) + count);
            long bytes = count * Math.Abs(bitpix) / 8;
            byte[] raw = new byte[bytes];
            if (ReadFully(raw) < bytes) throw new FitsException("Truncated FITS data");
            long pad = (Block - bytes % Block) % Block;
            if (pad > 0) ReadFully(new byte[pad]);

            HeaderCard xt = header.FindCard("XTENSION");
            bool image = xt == null || xt.Value == "IMAGE";
            // The real library gives table extensions back as BinaryTableHDU or AsciiTableHDU
            // objects with parsed columns, not as raw bytes.
            BasicHDU hdu = image ? new ImageHDU() : new BasicHDU();
            hdu.Header = header;
            hdu.Axes = axes;
            hdu.BitPix = bitpix;
            if (!image) hdu.Kernel = raw;
            else if (naxis > 0)
            {
                int offset = 0;
                hdu.Kernel = BuildArray(raw, ref offset, axes, 0, bitpix);
            }
            return hdu;
        }

        int ReadFully(byte[] buffer)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                int n = m_stream.Read(buffer, total, buffer.Length - total);
                if (n <= 0) break;
                total += n;
            }
            return total;
        }

        static object BuildArray(byte[] raw, ref int offset, int[] axes, int level, int bitpix)
        {
            int len = axes[level];
            if (level < axes.Length - 1)
            {
                Array rows = null;
                for (int i = 0; i < len; i++)
                {
                    object row = BuildArray(raw, ref offset, axes, level + 1, bitpix);
                    if (rows == null) rows = Array.CreateInstance(row.GetType(), len);
                    rows.SetValue(row, i);
                }
                return rows ?? Array.CreateInstance(typeof(object), 0);
            }
            int size = Math.Abs(bitpix) / 8;
            byte[] b = new byte[size];
            Array values;
            switch (bitpix)
            {
                case 8: values = new byte[len]; break;
                case 16: values = new short[len]; break;
                case 32: values = new int[len]; break;
                case 64: values = new long[len]; break;
                case -32: values = new float[len]; break;
                case -64: values = new double[len]; break;
                default: throw new FitsException("Bad BITPIX " + bitpix);
            }
            for (int i = 0; i < len; i++)
            {
                Array.Copy(raw, offset, b, 0, size);
                offset += size;
                if (BitConverter.IsLittleEndian && size > 1) Array.Reverse(b);
                switch (bitpix)
                {
                    case 8: values.SetValue(b[0], i); break;
                    case 16: values.SetValue(BitConverter.ToInt16(b, 0), i); break;
                    case 32: values.SetValue(BitConverter.ToInt32(b, 0), i); break;
                    case 64: values.SetValue(BitConverter.ToInt64(b, 0), i); break;
                    case -32: values.SetValue(BitConverter.ToSingle(b, 0), i); break;
                    case -64: values.SetValue(BitConverter.ToDouble(b, 0), i); break;
                }
            }
            return values;
        }

        #endregion
    }

    public class FitsException : Exception
    {
        public FitsException(string message) : base(message) { }
    }
}
