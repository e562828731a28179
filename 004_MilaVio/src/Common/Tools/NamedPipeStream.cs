/*
 * Exposes the server end of a named pipe as a Stream. Create turns the mode into a pipe direction
 * and opens an asynchronous pipe in message mode. Listen is polled: its first call while
 * unconnected starts the wait for a client, and later calls check whether that wait has connected.
 * m_connecting carries that wait from one call to the next. Reads go straight to the pipe, and
 * writes go to the pipe and are then flushed.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace MilaVio.Common.Tools
{
    /// <summary>
    /// Server end of a named pipe: Create makes the pipe, Listen tells (without waiting) whether a
    /// client has connected, then the stream reads and writes the client's bytes.
    /// </summary>
    public class NamedPipeStream : Stream
    {
        public enum ServerMode
        {
            InboundOnly,
            OutboundOnly,
            Bidirectional
        }

        private readonly NamedPipeServerStream m_pipe;
        /// <summary>
        /// The pending connection wait. It is started by the first unconnected Listen call and kept
        /// for later calls.
        /// </summary>
        private Task m_connecting;

        private NamedPipeStream(NamedPipeServerStream pipe)
        {
            m_pipe = pipe;
        }

        public static NamedPipeStream Create(string p_pipeName, ServerMode p_mode)
        {
            // Bidirectional fails both tests and gets InOut.
            PipeDirection direction = p_mode == ServerMode.InboundOnly ? PipeDirection.In
                                    : p_mode == ServerMode.OutboundOnly ? PipeDirection.Out
                                    : PipeDirection.InOut;
            return new NamedPipeStream(new NamedPipeServerStream(p_pipeName, direction, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Message, PipeOptions.Asynchronous));
        }

        /// <summary>
        /// Starts waiting for a client on the first call; true once one is connected.
        /// </summary>
        public bool Listen()
        {
            if (m_pipe.IsConnected)
                return true;
            if (m_connecting == null)
                m_connecting = m_pipe.WaitForConnectionAsync();
            // Rethrows the wait's own exception instead of the AggregateException that wraps it.
            if (m_connecting.IsFaulted)
                throw m_connecting.Exception.InnerException;
            // The wait may still be pending, so this can be false until a later poll.
            return m_pipe.IsConnected;
        }

        public bool IsConnected { get { return m_pipe.IsConnected; } }

        /// <summary>
        /// Because the pipe uses message mode, this tells whether the last Read reached the end of
        /// the client's message.
        /// </summary>
        public bool IsMessageComplete { get { return m_pipe.IsMessageComplete; } }

        public void Disconnect()
        {
            if (m_pipe.IsConnected)
                m_pipe.Disconnect();
        }

        public override bool CanRead { get { return m_pipe.CanRead; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return m_pipe.CanWrite; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { m_pipe.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { return m_pipe.Read(buffer, offset, count); }
        /// <summary>
        /// The flush sends each write on at once, with no separate Flush call needed.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count) { m_pipe.Write(buffer, offset, count); m_pipe.Flush(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_pipe.Dispose();
            base.Dispose(disposing);
        }
    }
}
