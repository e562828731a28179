/*
 * Collects received bytes in a fixed 1024-byte buffer and cuts complete frames off its front. Add
 * appends a chunk, and ExtractFrames keeps asking ReadFrame to parse a frame at offset 0, then
 * shifts the remaining bytes down. Subclasses override ReadFrame to choose the frame type.
 */
using System;
using System.Collections.Generic;

namespace MilaVio.Common.Com
{
    public class ComBufferManager
    {
        byte[] m_buffer = new byte[1024];
        int m_buffer_valid_bytes_count = 0;

        /// <summary>
        /// Appends the whole chunk or nothing. A chunk that would push the content past 1024 bytes
        /// is refused with false, and the buffer stays as it was.
        /// </summary>
        public bool Add(byte[] buffer, int length)
        {
            if (length == 0)
                return true; // nothing appended

            if (length + m_buffer_valid_bytes_count > m_buffer.Length)
                return false;

            Buffer.BlockCopy(buffer, 0, m_buffer, m_buffer_valid_bytes_count, length);
            m_buffer_valid_bytes_count += length;
            return true;
        }

        public bool ExtractFrames(out List<IComFrame> frames)
        {
            frames = new List<IComFrame>();

            while (true)
            {
                int end_index;
                IComFrame frame;
                if (!ReadFrame(m_buffer, m_buffer_valid_bytes_count, out end_index, out frame))
                    break;
                frames.Add(frame);

                // end_index is the position of the frame's last byte. For example, 10 valid bytes
                // with end_index 3 leave 6 bytes, which move from 4..9 down to 0..5.
                int new_count = m_buffer_valid_bytes_count - (end_index + 1);
                Buffer.BlockCopy(m_buffer, end_index + 1, m_buffer, 0, new_count);
                m_buffer_valid_bytes_count = new_count;

            }

            return frames.Count > 0;
        }

        public virtual bool ReadFrame(byte[] m_buffer, int m_buffer_valid_bytes_count, out int end_index, out IComFrame frame)
        {
            frame = new GenericComFrame();
            return frame.Read(m_buffer, m_buffer_valid_bytes_count, out end_index);
        }


    }
}
