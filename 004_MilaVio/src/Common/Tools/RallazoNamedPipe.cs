/*
 * Runs the server side of a bidirectional named pipe and can launch the client program that
 * connects to it. Start must come first: it creates the pipe stream that StartClient,
 * WaitForClientConnexion, SendMessage, ReadMessage and IsClientConnected all rely on, and each of
 * these returns false while that stream is null. StartClient passes the full pipe name to the
 * client as its command-line argument, then polls for a connection for up to five seconds. Stop
 * tears down the pipe, and Dispose also kills the client process if it is still running. Failures
 * in these methods are logged through RallazoLogger and reported by a false return.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using MilaVio.Common.Log;

namespace MilaVio.Common.Tools
{
    class RallazoNamedPipe : IDisposable
    {
        public string PipeName { get; set; }
        public readonly string PipeRoot = @"\\.\pipe\";
        /// <summary>
        /// For example, a PipeName of "abc" gives "\\.\pipe\abc", the local pipe namespace form
        /// that is handed to the client.
        /// </summary>
        public string PipeFullName { get { return PipeRoot + PipeName; } }

        private NamedPipeStream m_pipeStream;
        private Process m_processClient;

        #region IDisposable Membres

        public void Dispose()
        {
            this.Stop();

            if (m_processClient != null)
            {
                if (!m_processClient.HasExited)
                    m_processClient.Kill();
                m_processClient = null;
            }
        }

        #endregion
        

        public bool Start(string p_inPipeName)
        {
            try
            {
                // PipeName is set before the stream is created, so if creation throws, the error
                // log still shows the full name that was tried.
                this.PipeName = p_inPipeName;
                m_pipeStream = NamedPipeStream.Create(p_inPipeName, NamedPipeStream.ServerMode.Bidirectional);
                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("Starting pipe '" + this.PipeFullName + "' failure : " + ex.Message, LogLevel.Basic, true);
            }
            return false;
        }

        public bool StartClient(string p_inClientProcessName)
        {
            // Returns false without launching anything if the executable path doesn't exist.
            FileInfo fi = new FileInfo(p_inClientProcessName);
            if (!fi.Exists)
                return false;

            m_processClient = new Process();
            m_processClient.StartInfo.FileName = p_inClientProcessName;
            m_processClient.StartInfo.Arguments = this.PipeFullName;

            // Process.Start returns false when no new process was started, and in that case the
            // connection wait is skipped.
            if (!m_processClient.Start())
                return false;

            return WaitForClientConnexion(new TimeSpan(0, 0, 5));
        }


        /// <summary>
        /// Polls Listen about every 100 ms until it reports a connection or the wall-clock timeout
        /// runs out. A five-second timeout gives roughly 50 attempts. An exception, including one
        /// raised when Start was never called, ends the wait with false.
        /// </summary>
        public bool WaitForClientConnexion(TimeSpan p_inTimeout)
        {
            DateTime start = DateTime.Now;

            try
            {
                while (DateTime.Now - start < p_inTimeout)
                {
                    if (m_pipeStream.Listen())
                        return true;
                    
                    // Joining the current thread with a timeout blocks it for that time, much like
                    // a sleep, before the next poll.
                    Thread.CurrentThread.Join(100);
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError("Wait for client connexion failed : " + ex.Message, LogLevel.Basic, false);
            }
            return false;
        }

        /// <summary>
        /// Safe to call more than once: after the first call the stream is null and nothing further
        /// happens. It always returns true.
        /// </summary>
        public bool Stop()
        {
            if (m_pipeStream != null)
            {
                m_pipeStream.Disconnect();
                m_pipeStream.Close();
                m_pipeStream.Dispose();
                m_pipeStream = null;
            }
            return true;
        }

        public bool IsClientConnected()
        {
            if (m_pipeStream != null)
            {
                try
                {
                    return m_pipeStream.IsConnected;
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogError("Pipe checking for client connexion failed : " + ex.Message, LogLevel.Basic, false);
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the whole array in one call. On failure it looks for a Win32 native error code on
        /// the exception itself or on its inner exception, and logs -1 when neither carries one.
        /// </summary>
        public bool SendMessage(byte[] p_inData)
        {
            if (m_pipeStream != null)
            {
                try
                {
                    m_pipeStream.Write(p_inData, 0, p_inData.Length);
                    return true;
                }
                catch (Exception ex)
                {
                    int win32ErrorCode = -1;
                    System.ComponentModel.Win32Exception win32Ex = ex as System.ComponentModel.Win32Exception;
                    if (win32Ex == null)
                        win32Ex = ex.InnerException as System.ComponentModel.Win32Exception;
                    if (win32Ex != null)
                        win32ErrorCode = win32Ex.NativeErrorCode;
                    RallazoLogger.LogError("Pipe send message failed : " + ex.Message + " " + win32ErrorCode.ToString(), LogLevel.Basic, false);
                }
            }
            return false;
        }

        /// <summary>
        /// Reads 256 bytes at a time and appends each chunk until the stream reports the message
        /// complete. For example, a 600-byte message read as 256, 256 and 88 bytes grows the output
        /// to 256, 512 and then 600 bytes. On an exception the output keeps whatever was assembled
        /// so far, but the method returns false.
        /// </summary>
        public bool ReadMessage(out byte[] p_outData)
        {
            p_outData = new Byte[0];

            if (m_pipeStream != null)
            {
                try
                {
                    byte[] buffer = new Byte[256];
                    int bytesRead;
                    
                    do
                    {
                        bytesRead = m_pipeStream.Read(buffer, 0, buffer.Length);

                        // Append the data onto return value.
                        if (bytesRead > 0)
                        {
                            Byte[] tempData = p_outData;
                            p_outData = new Byte[p_outData.Length + bytesRead];
                            if (tempData.Length > 0)
                            {
                                Buffer.BlockCopy(tempData, 0, p_outData, 0, tempData.Length);
                            }
                            Buffer.BlockCopy(buffer, 0, p_outData, tempData.Length, bytesRead);
                        }

                        // Loop until the whole message is read.
                    } while (!m_pipeStream.IsMessageComplete);

                    return true;
                }
                catch (Exception ex)
                {
                    RallazoLogger.LogError("Pipe read message failed : " + ex.Message, LogLevel.Basic, false);
                }
            }
            return false;
        }
    }
}
