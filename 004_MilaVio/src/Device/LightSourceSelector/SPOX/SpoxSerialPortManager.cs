/*
 * Owns the serial link to the SPOX unit and keeps it open only while replies are awaited.
 * SendCommand opens the port if needed, counts the replies the command will produce, and writes
 * it. The receive handler splits incoming text into lines, parses each as a SpoxComFrame, lowers
 * the count, closes the port once no reply is pending, and raises OnFrameReceived. A lock keeps
 * the count and the port's open state consistent between the sending thread and the receive
 * thread.
 */
using System;
using System.IO.Ports;
using MilaVio.Common;
using MilaVio.Common.Log;

namespace MilaVio.Device.LightSourceSelector.SPOX
{
    public class SpoxSerialPortManager
    {

        private SerialPort m_serialPort = new SerialPort();
        /// <summary>
        /// Text received but not yet ended by '\n'; a partial line stays here until the rest
        /// arrives.
        /// </summary>
        private string m_buffer = "";
        /// <summary>
        /// Replies still expected: one per command, two for a command starting with '0', which
        /// addresses both lamps.
        /// </summary>
        private int m_NbFrameToReceive;
        private readonly object m_lock = new object();
        

        /// <summary>
        /// When the port is closed this opens and immediately closes it, so it reports whether the
        /// port is usable rather than whether it is open right now.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                if (m_serialPort.IsOpen)
                    return true;

                if (OpenPort())
                {
                    ClosePort();
                    return true;
                }
                return false;

            }
        }

        /// <summary>
        /// Sets the port name and 9600 baud, subscribes the receive handler and opens the port; a
        /// failure is logged and returns false.
        /// </summary>
        public bool Open(String port)
        {
            m_serialPort.PortName = port;
            m_serialPort.BaudRate = 9600;
           
            try
            {
                // Add the event handler 
                m_serialPort.DataReceived += new SerialDataReceivedEventHandler(OnDataReceived);
                m_serialPort.Open();
                return true;
            }
            catch (Exception exc)
            {
                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.SPOX_PortOpeningFailure, exc.Message));
                return false;
            }

        }

        public event EventHandler<SpoxComFrame> OnFrameReceived;
        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Appended rather than assigned because one line can arrive split across several
            // DataReceived calls.
            m_buffer += m_serialPort.ReadExisting();

            int indexEnd = m_buffer.IndexOf('\n');
            // The test is ">= 0", so a '\n' at index 0 is handled as an empty line and removed
            // from the buffer.
            while (indexEnd >= 0)
            {
                // The frame keeps its CR LF; e.g. buffer "11\r\n2" gives frame "11\r\n" and leaves
                // "2" waiting.
                String frame = m_buffer.Substring(0, indexEnd + 1);

                RallazoLogger.LogInfo("SPOX frame received: " + frame.Replace("\r", @"\r").Replace("\n", @"\n"), LogLevel.Expert, false);

                SpoxComFrame comframe;
                // Lines that fail to parse raise no event and leave the count unchanged, but are
                // still removed from the buffer below.
                if (SpoxComFrame.Read(frame, out comframe))
                {
                    RallazoLogger.LogInfo("    SPOX frame managed: " + comframe.ToString(), LogLevel.Expert, false);

                    lock (m_lock)
                    {
                        if (m_NbFrameToReceive > 0)
                            m_NbFrameToReceive--;
                        // Closing once the count reaches zero means the replies to every sent
                        // command are read first; the next SendCommand reopens the port.
                        if (m_NbFrameToReceive <= 0)
                            m_serialPort.Close();
                    }

                    OnFrameReceived?.Invoke(this, comframe);
                }


                // move buffer on
                m_buffer = m_buffer.Substring(indexEnd + 1);
                indexEnd = m_buffer.IndexOf('\n');
            }


        }



        public void ClosePort()
        {
            if (m_serialPort.IsOpen)
                m_serialPort.Close();
        }

        private bool OpenPort()
        {
            try
            {
                m_serialPort.Open();
            }
            catch (Exception exc)
            {
                RallazoLogger.LogError(string.Format(Resources.Localization.RallazoStrings.SPOX_PortOpeningFailure, exc.Message ?? ""));
                return false;
            }
            return true;
        }

        public bool SendCommand(String text)
        {
            lock (m_lock)
            {
                if (!m_serialPort.IsOpen)
                {
                    if (!OpenPort())
                    {
                        return false;
                    }

                }

                // Counting before the write, inside the lock, means a quick reply cannot be
                // handled before it is expected.
                m_NbFrameToReceive++;
                if (text[0] == '0')
                    m_NbFrameToReceive++;

                m_serialPort.Write(text);
            }

            // The level check avoids building the escaped text when only basic logging is on.
            if (RallazoLogger.INSTANCE.Level > LogLevel.Basic)
                RallazoLogger.LogInfo("SPOX command: " + text.Replace("\r", @"\r").Replace("\n", @"\n"), LogLevel.Expert, false);

            return true;
        }
    }

}
