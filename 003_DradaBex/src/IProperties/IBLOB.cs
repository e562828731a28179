using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;

namespace DradaBex.IProperties
{
    /* INDI BLOB class
	 * <defBLOB
	    name='CCD1'
	    label='Image'
	    format=''/>
	*/
    public class IBLOB : IProperty
    {
        public int Size;
        public string Format = "";
        public byte[] BLOB = new Byte[0];

        public IBLOB() : base(IProperyType.BLOB) { }

        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// The size attribute sets the expected length after decompression; an unreadable one
        /// becomes 0. The element text is base64 with newlines removed. If decoding fails, the
        /// result is false and the previous BLOB is kept.
        /// </summary>
        public override bool Parse(XmlReader reader)
        {
            bool ret = base.Parse(reader);
            Format = reader.GetAttribute("format") ?? Format;
            Int32.TryParse(reader.GetAttribute("size"), out Size);

            reader.Read(); // Read normally set with BLOB
            try {
                BLOB = Convert.FromBase64String(reader.Value.Replace("\n", ""));
            }
            catch (Exception) {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Only formats containing ".z" are inflated as zlib, and output is capped at Size bytes. The
        /// result is true when it is empty or exactly Size bytes: Size 1000 with 1000 bytes read
        /// gives true, 800 gives false. Other formats return BLOB unchanged.
        /// </summary>
        public bool DecompressBLOB(out byte[] blob_buffer)
        {
            if ( Format.Contains(".z") )
            {
                if ( Size < 0 )
                {
                    blob_buffer = new byte[0];
                    return false;
                }

                using (MemoryStream compressedStream = new MemoryStream(BLOB))
                using (ZLibStream decompressionStream = new ZLibStream(compressedStream, CompressionMode.Decompress))
                using (MemoryStream output = new MemoryStream())
                {
                    byte[] chunk = new byte[81920];
                    int n;
                    while ( (output.Length < Size) &&
                            ((n = decompressionStream.Read(chunk, 0, (int)Math.Min(chunk.Length, Size - output.Length))) > 0) )
                    {
                        output.Write(chunk, 0, n);
                    }
                    blob_buffer = output.ToArray();
                }

                if ( (blob_buffer.Length == 0) || (blob_buffer.Length == Size) )
                    return true;
                return false;
            }
            else
            {
                blob_buffer = BLOB;
                return true;
            }
        }
    }
}
