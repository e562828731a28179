/*
 * Default frame parser whose Read never finds a frame, so ComBufferManager extracts nothing unless
 * ReadFrame is overridden.
 */
namespace MilaVio.Common.Com
{
    public class GenericComFrame : IComFrame
    {
        public byte START_BYTE = (byte)'$';
        public byte END_BYTE   = (byte)'*';

        public bool Read(byte[] buffer, int buffer_len, out int frame_len)
        {
            frame_len = 0;
            return false;
        }
    }
}
