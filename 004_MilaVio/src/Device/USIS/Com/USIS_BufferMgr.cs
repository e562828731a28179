using System;
using System.Collections.Generic;
using USIS.Log;

namespace MilaVio.Device.USIS.Com
{
    /// <summary>
    /// Accumulates received bytes across reads and cuts them into USIS frames; consumed bytes are
    /// moved to the front of the buffer.
    /// </summary>
    public class USIS_BufferMgr
    {
        byte[] m_buffer = new byte[1024];// contains incoming bytes precessing
        int m_buffer_valid_bytes_count = 0; // count of valid bytes in the buffer

        public void Clear()
        {
            m_buffer_valid_bytes_count = 0;
        }

        /// <summary>
        /// Returns false and keeps nothing when the chunk does not fit; e.g. 1000 bytes held plus a
        /// 30-byte chunk exceeds 1024 and the chunk is dropped.
        /// </summary>
        public bool Add(byte[] buffer, int length)
        {
            if (length == 0)
            {
                return true; // nothing to do
            }

            if (length + m_buffer_valid_bytes_count > m_buffer.Length)
            {
                USIS_Log.LogError("USIS communication buffer manager full !", false);
                return false;
            }

            Buffer.BlockCopy(buffer, 0, m_buffer, m_buffer_valid_bytes_count, length);
            m_buffer_valid_bytes_count += length;
            return true;
        }

        public bool ExtractUSIS_Frame(out global::USIS.USIS_Frame[] frames)
        {
            // reads until an USIS frame is found, or buffer end
            // a false answer does not mean no frame in buffer, it might be incomplet

            List<global::USIS.USIS_Frame> frame_list = new List<global::USIS.USIS_Frame>();

            global::USIS.USIS_Frame newFrame;

            int index = 0;
            // Each parsed frame is removed and the scan restarts at 0; the loop exits only when
            // the buffer is emptied.
            while (index < m_buffer_valid_bytes_count)
            {
                if (global::USIS.USIS_Frame.Read(m_buffer, m_buffer_valid_bytes_count, ref index, out newFrame, out bool isFrameForMe))
                {
                    // Frames for another addressee are still consumed so they do not block later
                    // ones.
                    if (isFrameForMe)
                    {
                        frame_list.Add(newFrame);
                    }

                    // Move remaining data to the beginning of the buffer
                    int moveBytesCount = index;
                    // Shifts the unparsed tail left; e.g. with 40 bytes held and a frame ending at
                    // index 25, bytes 25..39 move to 0..14 and the count becomes 15.
                    for (int i = 0; i < m_buffer_valid_bytes_count - moveBytesCount; i++)
                    {
                        m_buffer[i] = m_buffer[index + i];
                    }
                    m_buffer_valid_bytes_count = m_buffer_valid_bytes_count - moveBytesCount;
                    index = 0;
                }
            }

            frames = frame_list.ToArray();
            return frames.Length > 0;
        }
    }
}
