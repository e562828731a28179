/*
 * Encodes and decodes line-based frames made of segments separated by ';', then '*', a two-digit
 * hex XOR checksum and '\n'. The static Read scans a receive buffer for '\n', copies out one frame
 * and hands it to the instance Read. The instance Read splits the segments and checks the checksum
 * against all bytes before '*'. GetBytes builds the same layout from a list of segments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace USIS
{
    public class USIS_Frame
    {
        const byte FRAME_END_CHAR = (byte)'\n';           // delimiter for a frame
        const byte FRAME_SEGMENT_SEPARATOR = (byte)';';   // segment can take two forms "name=value" or "name"
        const byte FRAME_CHECKSUM_SEPARATOR = (byte)'*';  // delimiter between the frame and the checksum (computed on the trame content w/o side FRAME_END_CHAR)

        /// <summary>
        /// Each segment holds its raw bytes without separators, and the bytes just before '*' count
        /// as the last segment.
        /// </summary>
        public List<byte[]> Segments = new List<byte[]>();
        public byte Checksum;

        /// <summary>
        /// Returns true once a '\n' has been consumed, with index moved just past it, and
        /// is_frame_valid then holds the parse result. Returns false when no '\n' is found, but
        /// index has still been advanced to buffer_end_index.
        /// </summary>
        public static bool Read(byte[] buffer, int buffer_end_index, ref int index, out USIS_Frame frame, out bool is_frame_valid)
        {
            is_frame_valid = false;
            frame = new USIS_Frame();
            int _frame_start = index;
            while (index < buffer_end_index)
            {
                if (buffer[index++] == FRAME_END_CHAR)
                {
                    // The frame bytes are copied out so that parsing starts at the frame's first
                    // byte.
                    byte[] _frame_bytes = new byte[index - _frame_start];
                    Buffer.BlockCopy(buffer, _frame_start, _frame_bytes, 0, _frame_bytes.Length);
                    is_frame_valid = frame.Read(_frame_bytes, _frame_bytes.Length);
                    return true;
                }
            }
            return false;
        }

        public bool Read(byte[] buffer, int end_index)
        {
            int _index = 0;
            int _start_index = 0;

            // For example, "A=1;B*hh\n" gives the segments "A=1" and "B".
            while (_index < end_index)
            {
                byte _b = buffer[_index++];

                if ((_b == FRAME_CHECKSUM_SEPARATOR) || (_b == FRAME_SEGMENT_SEPARATOR))
                {
                    // The separator byte itself is excluded from the segment.
                    int _length = _index - _start_index - 1;
                    byte[] _segment = new byte[_length];
                    Buffer.BlockCopy(buffer, _start_index, _segment, 0, _length);
                    Segments.Add(_segment);
                    _start_index = _index;
                }
                if (_b == FRAME_CHECKSUM_SEPARATOR)
                {
                    // Compute internal message checksum
                    byte _computed_checksum = ComputeChecksum(buffer, 0, _index - 2);

                    // Convert string hex checksum to value
                    if ((_index + 2 > end_index) || (_index + 2 > buffer.Length))
                    {
                        // Fails when fewer than two bytes follow '*'.
                        return false;
                    }
                    string _checksum_string = Encoding.ASCII.GetString(buffer, _index, 2);
                    // Reads the two hex characters, so "4F" gives 0x4F. The field keeps this value
                    // even when validation fails.
                    if (!byte.TryParse(_checksum_string, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out Checksum))
                    {
                        return false;
                    }

                    // Validate received checksum with computed
                    bool valid = (Checksum == _computed_checksum);

                    if (!valid)
                    {
                        Console.WriteLine("Invalid checksum");
                    }
                    return valid;
                }
            }
            // A frame with no '*' is invalid, but any segments already split stay in the list.
            return false;
        }

        /// <summary>
        /// Gives the number of bytes from start_index up to, but not including, the next ';' or
        /// '*'. Returns false when neither appears before the end of data.
        /// </summary>
        private static bool FindSegmentLength(byte[] data, int start_index, out int length)
        {
            length = 0;
            for(int i=start_index;i<data.Length;i++)
            {
                if (data[i] == FRAME_SEGMENT_SEPARATOR || data[i] == FRAME_CHECKSUM_SEPARATOR)
                {
                    length = (i - start_index);
                    return true;
                }
            }
            return false;
        }

        public static byte[] GetBytes(List<byte[]> segments)
        {
            // Adds count-1 ';' separators plus four bytes for '*', two hex digits and '\n'. For
            // example, segments "A" and "BC" give 1+4+3 = 8 bytes, "A;BC*hh\n".
            int _frame_length = (segments.Count - 1) + 4; // add separators and end of line + checksum
            foreach (byte[] _segment in segments)
            {
                _frame_length += _segment.Length;
            }

            byte[] _buffer = new byte[_frame_length];
            int _index = 0;
            foreach (byte[] _segment in segments)
            {
                if(_index > 0)
                {
                    _buffer[_index++] = FRAME_SEGMENT_SEPARATOR;
                }
                Buffer.BlockCopy(_segment, 0, _buffer, _index, _segment.Length);
                _index += _segment.Length;
            }

            _buffer[_index++] = FRAME_CHECKSUM_SEPARATOR;
            // Uses the same range as the reader: every byte before '*'.
            byte _cksum = ComputeChecksum(_buffer, 0, _index - 2);

            // Splits the checksum into nibbles, so 0x4F gives h=4 and l=15, written as '4' and
            // 'F'.
            byte h = (byte)(_cksum / 16);
            byte l = (byte)(_cksum - (h * 16));


            _buffer[_index++] = dtohex(h);
            _buffer[_index++] = dtohex(l);

            _buffer[_index++] = FRAME_END_CHAR;

            return _buffer;
        }

        private static byte dtohex(byte v)
        {
            // Maps 0-9 to '0'-'9' and 10-15 to uppercase 'A'-'F', which the hex parse in Read
            // accepts.
            return (v > 9) ? (byte)('A' + (v - 10)) : (byte)('0' + v);
        }

        /// <summary>
        /// XOR over an inclusive range, so byte order does not change the result and an empty range
        /// gives 0.
        /// </summary>
        private static byte ComputeChecksum(byte[] data, int start_index, int end_index)
        {
            byte cksum = 0;
            for (int i = start_index; i <= end_index; i++)
            {
                cksum ^= data[i];
            }
            return cksum;
        }
    }
}
