/*
 * Runs a background thread that reads a stream and feeds the bytes to the subclass's frame buffer.
 * After each read it raises FramesReceived with the batch of frames parsed from the buffer. A read
 * failure raises CommunicationFailure and ends the thread. Send writes to the stream stored by
 * Listen and does nothing before Listen is called. Both events are raised on the reading thread,
 * and IsAlive tells whether the last read succeeded.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;
using System.Threading;

using MilaVio.Common.Log;

namespace MilaVio.Common.Com
{
    public abstract class ComManager
    {
        object _lock = new object();

        Thread _thread_read = null ;
        bool _stop_requested = false;

        protected abstract ComBufferManager BufferMgr { get; }
        public event EventHandler<IComFrame[]> FramesReceived;

        public event EventHandler CommunicationFailure;

        public bool IsAlive { get; set; } = false;

        Stream STREAM = null;

        /// <summary>
        /// Keeps the stream for Send and hands it to a new thread, which disposes of it when its
        /// loop ends.
        /// </summary>
        public void Listen(Stream stream)
        {
            STREAM = stream;
            _stop_requested = false;
            _thread_read = new Thread(ReadThread);
            _thread_read.Name = "Privito generic communication listener";
            _thread_read.Start(stream);
        }

        public void StopListen()
        {
            // The flag is only checked between reads, so the thread stops after the current Read
            // returns.
            _stop_requested = true;
        }

        void ReadThread(object stream_object)
        {
            Stream stream = stream_object as Stream;
            if (stream == null) return;

            try
            {
                using (stream)
                {
                    IsAlive = true;
                    byte[] buffer = new byte[256];
                    while (!_stop_requested)
                    {
                        try
                        {
                            int readen_len = stream.Read(buffer, 0, buffer.Length);
                            // A read of zero bytes means the other end has closed. The exception
                            // goes to the catch below and ends the loop with a failure event.
                            if (readen_len == 0)
                                throw new EndOfStreamException("Stream closed by remote end");
                            IsAlive = true;

                            // Hex dump of the bytes, built only above Basic level; for example,
                            // bytes 0x01 0xAB are logged as 01-AB.
                            if (RallazoLogger.INSTANCE.Level > LogLevel.Basic)
                            {
                                string str = BitConverter.ToString(buffer, 0, readen_len);
                                RallazoLogger.LogInfo("recv bytes: " + str);
                            }

                            BufferMgr.Add(buffer, readen_len);

                            List<IComFrame> frames;
                            if (BufferMgr.ExtractFrames(out frames))
                            {
                                // Exceptions thrown by event handlers are logged and swallowed, so
                                // a throwing subscriber does not stop the reading.
                                try
                                {
                                    FramesReceived?.Invoke(this, frames.ToArray());
                                }
                                catch (Exception ex)
                                {
                                    RallazoLogger.LogError("ComManager received frames management error: " + ex.Message);
                                    // continue frame processing
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            IsAlive = false;

                            // don't log timeout exceptions
                            if (ex.HResult != -2147023901) // ERROR_SEM_TIMEOUT : The semaphore timeout period has expired.
                            {
                                RallazoLogger.LogError("Generic communication read thread error: " + ex.Message);
                                IsAlive = false;
                                CommunicationFailure?.Invoke(this, new EventArgs());
                                break;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("Generic communication read thread error: " + ex.Message);
                IsAlive = false;
                CommunicationFailure?.Invoke(this, new EventArgs());
            }

            IsAlive = false;
        }

        public void Send(byte[] data)
        {
            if (this.STREAM == null)
                return;

            STREAM.Write(data, 0, data.Length);

            if (RallazoLogger.INSTANCE.Level > LogLevel.Basic)
            {
                string str = BitConverter.ToString(data);
                RallazoLogger.LogInfo("Send bytes: " + str);
            }
        }

    }
}
