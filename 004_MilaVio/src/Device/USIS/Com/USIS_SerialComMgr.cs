/*
 * Exchanges USIS frames over a serial port. Connect opens the port and starts a thread that polls
 * for pending bytes every 10 ms and hands them to OnDataReceived. OnDataReceived logs the bytes,
 * raises TextReceived, appends them to the buffer manager and raises FramesReceived when complete
 * frames come out. Requests and answers are turned into frame bytes and written through SendData.
 * The polling thread runs until Disconnect closes the port and clears the field.
 */
using System;
using System.IO.Ports;
using System.Threading;
using MilaVio.Common;
using MilaVio.Common.Com;
using MilaVio.Common.Log;
using USIS.Message;
using MilaVio.Config;

namespace MilaVio.Device.USIS.Com
{
    public class USIS_SerialComMgr : IUSIS_ComMgr
    {
        USIS_BufferMgr _bufferMgr = new USIS_BufferMgr();
        private SerialPort _serialPort;
        public event EventHandler<global::USIS.USIS_Frame[]> FramesReceived;
        public event EventHandler<string> TextSent;
        public event EventHandler<string> TextReceived;

        public void Disconnect()
        {
            if(_serialPort != null)
            {
                _serialPort.Close();
            }
            _serialPort = null;
        }
        public bool Connect(IConnexionParameters parameters)
        {
            var parameterSerialPort = parameters as ConnexionParameters_SerialPort;
            if (parameterSerialPort == null)
            {
                return false;
            }

            Disconnect();

            // Drops bytes left from an earlier connection so a partial frame is not joined to new
            // data.
            _bufferMgr.Clear();

            _serialPort = new SerialPort();
            _serialPort.PortName = parameterSerialPort.Port;
            _serialPort.BaudRate = parameterSerialPort.Baudrate;
            // RTS and DTR are raised on open, and reads give up after 1000 ms.
            _serialPort.RtsEnable = true;
            _serialPort.DtrEnable = true;
            _serialPort.ReadTimeout = 1000;
            try
            {
                _serialPort.Open();

                Thread t = new Thread(new ParameterizedThreadStart(Listen));
                t.Start();
            } catch (Exception e)
            {
                RallazoLogger.LogError("USIS_SerialComMgr::Connect " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Join on the current thread with a timeout just waits 10 ms, so the loop checks the port
        /// about a hundred times a second. An exception is logged and ends the thread.
        /// </summary>
        private void Listen(object param)
        {
            try
            {
                while (_serialPort != null && _serialPort.IsOpen)
                {
                    if (_serialPort.BytesToRead > 0)
                    {
                        // OnDataReceived is called directly with null arguments rather than from a
                        // port event.
                        this.OnDataReceived(null, null);
                    }
                    Thread.CurrentThread.Join(10);
                }
            }
            catch (Exception e)
            {
                RallazoLogger.LogError("USIS_SerialComMgr::Listen " + e.Message);
            }
        }

        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // The buffer is sized to the bytes pending at this moment, e.g. 5. Read can return
            // fewer, so only numberOfBytesRead bytes are used afterwards.
            byte[] buffer = new byte[_serialPort.BytesToRead];
            int numberOfBytesRead = _serialPort.Read(buffer, 0, buffer.Length);


            var str = BitConverter.ToString(buffer, 0, numberOfBytesRead);
            var strTxt = System.Text.Encoding.ASCII.GetString(buffer, 0, numberOfBytesRead);

            Console.Write(DateTime.Now.ToString("HH:mm:ss.fff") + " USIS recv: " + strTxt);

            // Listeners receive every chunk as ASCII text, even when it holds only part of a
            // frame.
            TextReceived?.Invoke(this, strTxt);

            if (numberOfBytesRead > 0 && RallazoConfig.INSTANCE.USIS_LogCommunication)
            {
                // Newlines become spaces so each chunk stays on one log line.
                RallazoLogger.LogInfo("USIS recv: " + strTxt.Replace('\n', ' '));
            }

            _bufferMgr.Add(buffer, numberOfBytesRead);
            if(_bufferMgr.ExtractUSIS_Frame(out var uSIS_Frames))
            {
                FramesReceived?.Invoke(this, uSIS_Frames);
            }
        }

        private void OnErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            Console.WriteLine("COM error: "+e.ToString());
            RallazoLogger.LogError("COM error: " + e.ToString());
        }

        public void SendData(byte[] data)
        {
            // A closed or missing port is logged and the data is dropped.
            if (_serialPort == null || !_serialPort.IsOpen)
            {
                RallazoLogger.LogError("Cannot send data on closed COM port.");
                return;
            }

            var str = BitConverter.ToString(data, 0, data.Length);
            var strTxt = System.Text.Encoding.ASCII.GetString(data, 0, data.Length);
            Console.Write(DateTime.Now.ToString("HH:mm:ss.fff") + " USIS send: " + strTxt);

            if (strTxt.Length > 0 && RallazoConfig.INSTANCE.USIS_LogCommunication)
            {
                RallazoLogger.LogInfo("USIS send: " + strTxt.Replace('\n', ' '));
            }

            // TextSent fires before the write, so listeners see the text even if the write then
            // fails; write errors are logged, not thrown.
            TextSent?.Invoke(this, strTxt);

            try
            {
                _serialPort.Write(data, 0, data.Length);
            }catch(Exception ex)
            {
                RallazoLogger.LogError("Com port write error: " + ex.Message);
            }
        }

        public void SendRequest(USIS_OrderMessage order_message)
        {
            byte[] data = order_message.GetFrameBytes();
            SendData(data);
        }
        public void SendAnswer(USIS_ReplyMessage reply_message)
        {
            byte[] data = reply_message.GetFrameBytes();
            SendData(data);
        }
    }
}
