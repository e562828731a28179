/*
 * Connects to an INDI server on a background thread and passes each chunk read from the socket,
 * decoded as UTF-8, to an ITextReceived handler. A chunk may hold part of a message or several
 * messages. Start records the address, port and timeout and launches the thread. The thread
 * connects, raises StartCommunicationStatusUpdate with the result, then reads until the socket
 * closes, the server sends zero bytes or Stop sets StopRequested. Send writes text on the same
 * stream from other threads. If the loop ends without Stop, Error is raised.
 * CommunicationThreadEnded follows both the failed-connect exit and the read-loop exit.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DradaBex.IndiCom
{
    /// <summary>
    /// IsConnected false comes with the exception from a failed Connect, or with one that
    /// IndiManager builds for a timeout or a lost server.
    /// </summary>
    public class IndiTcpStartStatus
    {
        public bool IsConnected { get; set; }
        public Exception ErrorInfo { get; set; }

        public IndiTcpStartStatus(bool connected, Exception connexion_error = null)
        {
            IsConnected = connected;
            ErrorInfo = connexion_error;
        }
    }

    public class IndiTcpManager
    {
        /// <summary>
        /// This client is closed when the read thread ends, so one instance serves a single
        /// connection. IndiManager creates a new IndiTcpManager for each Start.
        /// </summary>
        private TcpClient TcpClient = new TcpClient();

        private string Address = "127.0.0.1";
        private int Port = 7624;
        private int ConnectionTimeout_sec = 5;

        /// <summary>
        /// Written by the read thread before StartCommunicationStatusUpdate is raised, and read by
        /// IndiManager once its wait is signalled.
        /// </summary>
        public IndiTcpStartStatus LastConnexionStartStatus;

        // Manage IsActive and StopRequested to avoid the message processor from appearing in debugger (often) when stopping the connection manager
        public volatile bool IsActive = false;
        /// <summary>
        /// Null until the read thread connects. Send checks it together with TcpClient.Connected
        /// before writing.
        /// </summary>
        private volatile NetworkStream m_stream;
        // Async reception
        private byte[] _buffer = new Byte[1048576]; // INDI xml messages sent can sometimes be quite voluminous!!
        private EventWaitHandle m_waitEndReadHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

        private TextWriter _text_writer;

        public event EventHandler<string> Error;
        public event EventHandler<IndiTcpStartStatus> StartCommunicationStatusUpdate;
        public event EventHandler CommunicationThreadEnded;

        public IndiTraceLevel TraceLevel;

        private bool StopRequested = false;

        /// <summary>
        /// A non-empty log_filename creates or overwrites that file. An empty one closes any
        /// earlier log. If the log cannot be opened, the error is printed and the connection still
        /// starts.
        /// </summary>
        public void Start(string address, int port, int connexion_timeout_sec, ITextReceived received_text_manager, string log_filename = "")
        {
            try
            {
                if ( log_filename.Length > 0 )
                {
                    _text_writer = File.CreateText(log_filename);
                }
                else
                {
                    if (_text_writer != null)
                        _text_writer.Close();
                    _text_writer = null;
                }
            }
            catch (Exception ex)
            {
                _text_writer = null;
                Console.WriteLine("TextWriter error: " + ex.Message);
                Console.WriteLine("TextWriter stack: " + ex.StackTrace);
            }

            Address = address;
            Port = port;
            ConnectionTimeout_sec = connexion_timeout_sec;
            StopRequested = false;

            Thread readthread = new Thread(_readThread);
            readthread.Start(received_text_manager);
        }

        /// <summary>
        /// Closes the log and sets StopRequested. The read thread sees the flag only when Read
        /// returns or times out, so it ends a little later, without handing on what it read.
        /// </summary>
        public void Stop()
        {
            
            if (_text_writer != null)
            {
                _text_writer.Close();
                _text_writer = null;
            }

            StopRequested = true;
        }

        public void SendText(object sender, string text)
        {
            Send(text);
        }

        public bool Send(string text)
        {
            // Returns false before the connection is up or after it is lost. WriteAsync is started
            // without waiting, so true means the write was begun, not that it was delivered.
            if ((m_stream == null) || (!TcpClient.Connected))
                return false;

            if (TraceLevel != IndiTraceLevel.None)
                Console.WriteLine(">>> " + text);

            // Save log file if requested
            _text_writer?.WriteLine(">>> " + text);

            byte[] buff = Encoding.UTF8.GetBytes(text);
            m_stream.WriteAsync(buff, 0, buff.Length);

            return true;
        }

        private void _readThread(object text_manager)
        {
            var manager = text_manager as ITextReceived;

            try
            {
                // The seconds are converted to milliseconds: 5 becomes 5000. Connect blocks this
                // thread, not the caller of Start.
                TcpClient.SendTimeout = ConnectionTimeout_sec * 1000;
                TcpClient.Connect(Address, Port);
                LastConnexionStartStatus = new IndiTcpStartStatus(true);
            }
            catch (Exception ex)
            {
                // Error fetching Connection.
                LastConnexionStartStatus = new IndiTcpStartStatus(false, ex);
                // A failure is reported through the same event as a success, so IndiManager's
                // start wait is released either way.
                if (StartCommunicationStatusUpdate != null)
                    StartCommunicationStatusUpdate.Invoke(this, LastConnexionStartStatus);
                if (CommunicationThreadEnded != null)
                    CommunicationThreadEnded.Invoke(this, EventArgs.Empty);
                return;
            }

            // The local m_stream and the field refer to the same stream, which lets Send write
            // from other threads while this loop reads.
            using (var m_stream = this.m_stream = TcpClient.GetStream())
            {
                // Asynchronous read does not use this value, but the sync one does.
                m_stream.ReadTimeout = 250; // INDI default

                // Becomes true only after a successful connect. It is reset to false after the
                // socket is closed.
                IsActive = true; // Used to manage further sends...

                LastConnexionStartStatus = new IndiTcpStartStatus(true);
                if (StartCommunicationStatusUpdate != null)
                    StartCommunicationStatusUpdate.Invoke(this, LastConnexionStartStatus);

                // If the server stays silent, the 250 ms read timeout throws inside the inner try
                // and is swallowed. The loop then tests StopRequested and Connected again, about
                // four times a second.
                while (TcpClient.Connected && !StopRequested)
                {
                    try
                    {
                        try
                        {
                            // A single Read returns at most 1,048,576 bytes. A larger message
                            // therefore reaches the handler over several calls.
                            int n = m_stream.Read(_buffer, 0, _buffer.Length);
                            // Zero bytes means the server closed the connection, which ends the
                            // loop.
                            if (n == 0)
                                break;
                            // Text read after Stop is dropped: the manager has cleared its devices.
                            if (StopRequested)
                                break;
                            // Only the n bytes read are decoded; the rest of the buffer is left
                            // over from earlier reads.
                            string text = Encoding.UTF8.GetString(_buffer, 0, n);
                            manager.TextReceived(text);
                        }
                        catch (Exception)
                        {}

                    }
                    catch (Exception ex)
                    {
                        NotifyError("IndiListener readthread exception: " + ex.Message);
                    }
                }
                
                m_stream.Close();
            }

            TcpClient.Close();
            IsActive = false;
            // The loop ended without Stop: the server closed or lost the connection.
            if (!StopRequested)
                NotifyError("INDI server connection lost");
            if (CommunicationThreadEnded != null)
                CommunicationThreadEnded.Invoke(this, EventArgs.Empty);
        }

        // For asynch read functions only
        private void ProcessReceivedData(IAsyncResult ar)
        {
            var manager = ar.AsyncState as ITextReceived;

            int n = m_stream.EndRead(ar);
            string text = Encoding.UTF8.GetString(_buffer, 0, n);

            manager.TextReceived(text);
            m_waitEndReadHandle.Set();
        }

        /// <summary>
        /// Prints the message and then raises Error. IndiManager handles Error by removing its
        /// devices and reporting the link as down.
        /// </summary>
        private void NotifyError(string message)
        {
            Console.WriteLine("Error: " + message);
            if (Error != null)
                Error(this, message);
        }
    }
}
