using System;
using System.Net.NetworkInformation;
using System.IO.Ports;
using MilaVio.Common.Log;

namespace MilaVio.Common.Com.TCP
{
    public class TcpTools
    {
        /// <summary>
        /// Checks only the connection snapshot taken when the single instance was built, so ports
        /// opened later are not seen.
        /// </summary>
        public bool CheckForAvailablePort(int port)
        {
            bool isAvailable = true;

            // Evaluate current system tcp connections. This is the same information provided
            // by the netstat command line application, just in .Net strongly-typed object
            // form.  We will look through the list, and if our port we would like to use
            // in our TcpClient is occupied, we will set isAvailable to false.
            foreach (TcpConnectionInformation tcpi in m_tcpConnInfoArray)
            {
                if (tcpi.LocalEndPoint.Port == port) { isAvailable = false; break; }
            }
            return isAvailable;
        }
        /// <summary>
        /// https://stackoverflow.com/questions/570098/in-c-how-to-check-if-a-tcp-port-is-available
        /// </summary>
        public static bool GetAvailablePort(out int port)
        {
            port = -1;

            try
            {
                // Searches upward from the last port returned. Because m_port is not advanced
                // after a hit, two calls with no new snapshot give the same port.
                while(!m_instance.CheckForAvailablePort(m_instance.m_port)) { m_instance.m_port++; }
                port = m_instance.m_port;
                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(ex.Message);
            }

            return false;
        }

        public static bool IsPortAvailable(int port) { return m_instance.CheckForAvailablePort(port); }

        /// <summary>
        /// Taken once, when the static instance is first created, and never refreshed.
        /// </summary>
        private TcpConnectionInformation[] m_tcpConnInfoArray = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections();

        /// <summary>
        /// Starting point of the search; it only grows over the life of the process.
        /// </summary>
        private int m_port = 50000;

        private static TcpTools m_instance = new TcpTools();



    }
}
