/*
 * Exchanges USIS frames over a TCP connection. Connect opens the socket and starts a chain of
 * asynchronous reads. Each ReadBuffer callback ends the pending read, logs the bytes, appends them
 * to the buffer manager, raises FramesReceived for any complete frames and then starts the next
 * read. Only one read is pending at a time, so the shared 256-byte receive buffer is not refilled
 * while a callback still uses it. Partial frames stay in the buffer manager until later bytes
 * complete them. Sending writes a message's frame bytes synchronously on the same stream.
 */
using System;
using System.Net.Sockets;
using MilaVio.Common;
using MilaVio.Common.Com;
using MilaVio.Common.Log;
using USIS.Log;
using USIS.Message;

namespace MilaVio.Device.USIS.Com
{
    public class USIS_IpComMgr : IUSIS_ComMgr
    {
        USIS_BufferMgr m_bufferMgr = new USIS_BufferMgr();
        byte[] m_buffer = new byte[256];
        /// <summary>
        /// The delegate is created once and passed to every BeginRead, with this instance as state
        /// so the static callback can find it.
        /// </summary>
        AsyncCallback m_readCallBack = new AsyncCallback(ReadBuffer);
        private TcpClient _tcpClient;
        public event EventHandler<global::USIS.USIS_Frame[]> FramesReceived;
        public event EventHandler<string> TextSent;
        public event EventHandler<string> TextReceived;

        public void Disconnect()
        {
            if (_tcpClient != null)
            {
                _tcpClient.Close();
            }
            _tcpClient = null;
        }

        public bool Connect(IConnexionParameters parameters)
        {
            var parameterIP = parameters as ConnexionParameters_IP;
            if (parameterIP == null)
            {
                return false;
            }

            // Disconnect leaves _tcpClient null, so a new client is built for every connection.
            Disconnect(); // Ensure disconnect before connecting

            try
            {
                if (_tcpClient == null)
                {
                    _tcpClient = new TcpClient();
                }

                _tcpClient.Connect(parameterIP.IpAddress, parameterIP.Port);
                // Starts the read loop; the callback is not awaited, so Connect returns as soon as
                // the socket is open.
                _tcpClient.GetStream().BeginRead(m_buffer, 0, m_buffer.Length, m_readCallBack, this);
                return true;
            }
            catch (Exception e)
            {
                RallazoLogger.LogError("Opening IP connexion failed: " + e.Message);
                return false;
            }
        }

        private static void ReadBuffer(IAsyncResult result)
        {
            USIS_IpComMgr us_mgr = result.AsyncState as USIS_IpComMgr;
            try
            {
                // A client cleared by Disconnect ends the loop quietly instead of reading a closed
                // stream.
                if (us_mgr._tcpClient == null || !us_mgr._tcpClient.Connected)
                {
                    return;
                }

                NetworkStream nwStream = us_mgr._tcpClient.GetStream();
                int numberOfBytesRead = nwStream.EndRead(result);

                // A zero-byte read means the peer closed the stream, so the loop ends here
                // until Connect is called again.
                if (numberOfBytesRead == 0)
                {
                    return;
                }

                if (numberOfBytesRead > 0)
                {
                    // BitConverter writes the bytes as hex pairs, e.g. 0x55 0x0D gives "55-0D".
                    string str = BitConverter.ToString(us_mgr.m_buffer, 0, numberOfBytesRead);
                    Console.WriteLine("USIS received bytes: " + str);

                    var messageReceived = System.Text.Encoding.ASCII.GetString(us_mgr.m_buffer, 0, numberOfBytesRead);
                    Console.WriteLine("USIS received str  : " + messageReceived);

                    if (numberOfBytesRead > 0)
                    {
                        if (RallazoLogger.INSTANCE.Level > LogLevel.Basic)
                        {
                            RallazoLogger.LogInfo(messageReceived);
                        }
                    }

                    us_mgr.m_bufferMgr.Add(us_mgr.m_buffer, numberOfBytesRead);

                    if (us_mgr.m_bufferMgr.ExtractUSIS_Frame(out var uSIS_Frames))
                    {
                        us_mgr.FramesReceived?.Invoke(us_mgr, uSIS_Frames);
                    }
                }

                // Reissuing the read only after processing keeps the loop going. An exception
                // before this point is logged and no further read is started, so reception stops
                // until Connect is called again.
                nwStream.BeginRead(us_mgr.m_buffer, 0, us_mgr.m_buffer.Length, us_mgr.m_readCallBack, us_mgr);
            }
            catch (Exception e)
            {
                USIS_Log.LogError("USIS communication manager error: " + e.Message, false);
            }
        }

        public void SendRequest(USIS_OrderMessage order_message)
        {
            if (_tcpClient == null || !_tcpClient.Connected)
            {
                return;
            }

            NetworkStream nwStream = _tcpClient.GetStream();
            var data = order_message.GetFrameBytes();

            var str = BitConverter.ToString(data, 0, data.Length);
            Console.WriteLine("USIS send bytes: " + str);
            Console.WriteLine("USIS send request : " + System.Text.Encoding.ASCII.GetString(data, 0, data.Length));

            try
            {
                nwStream.Write(data, 0, data.Length);
            }
            catch (Exception e)
            {
                USIS_Log.LogError("USIS SendRequest error: " + e.Message, false);
            }

            // The request is logged as UTF-8 text above basic log level, whether or not the write
            // succeeded.
            if (RallazoLogger.INSTANCE.Level > LogLevel.Basic)
            {
                RallazoLogger.LogInfo(System.Text.Encoding.UTF8.GetString(data));
            }
        }
        public void SendAnswer(USIS_ReplyMessage reply_message)
        {
            if (_tcpClient == null || !_tcpClient.Connected)
            {
                return;
            }

            var data = reply_message.GetFrameBytes();
            NetworkStream nwStream = _tcpClient.GetStream();
            nwStream.Write(data, 0, data.Length);

            if (RallazoLogger.INSTANCE.Level > LogLevel.Basic)
            {
                RallazoLogger.LogInfo(System.Text.Encoding.UTF8.GetString(data));
            }
        }
    }
}
