// Plain stand-in for a USIS instrument (no USIS hardware can be had here). It listens on
// 127.0.0.1 and answers the orders it receives with 002's own device model: GET returns the
// property's answer frame, SET and CALIB update the property first, STOP (of a property or of
// ALL) is acknowledged; an order naming an unknown property gets the two-segment error reply.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using USIS;
using USIS.Message;
using USIS.Property;
using USIS.Property.Base;

namespace UsisDevice
{
    public class UsisDeviceServer : IDisposable
    {
        readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);

        public USIS_Device Device { get; }

        /// <summary>Port the device listens on (chosen free when started).</summary>
        public int Port { get; private set; }

        /// <summary>Orders received, in order.</summary>
        public List<USIS_OrderMessage> Orders { get; } = new List<USIS_OrderMessage>();

        public UsisDeviceServer(USIS_Device device)
        {
            Device = device;
        }

        public void Start()
        {
            m_listener.Start();
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            new Thread(AcceptClients) { IsBackground = true, Name = "UsisDeviceServer" }.Start();
        }

        void AcceptClients()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is InvalidOperationException)
            {
                // listener stopped
            }
        }

        /// <summary>Frames end with '\n'; bytes are gathered until a whole frame is there.</summary>
        void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                List<byte> pending = new List<byte>();
                byte[] buffer = new byte[256];
                int count;
                try
                {
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            pending.Add(buffer[i]);
                            if (buffer[i] != (byte)'\n')
                                continue;
                            byte[] frame_bytes = pending.ToArray();
                            pending.Clear();
                            byte[] answer = Answer(frame_bytes);
                            if (answer != null)
                                stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // client gone
                }
            }
        }

        byte[] Answer(byte[] frame_bytes)
        {
            int index = 0;
            if (!USIS_Frame.Read(frame_bytes, frame_bytes.Length, ref index, out USIS_Frame frame, out bool valid) || !valid)
                return null;
            USIS_OrderMessage order = new USIS_OrderMessage();
            if (!order.FromFrameSegments(frame.Segments))
                return null;

            lock (Device)
            {
                Orders.Add(order);
                if (order.Command == EUSIS_Command.Stop && order.Property == "ALL")
                    return USIS_ReplyMessage.Create(order.Command, order.Property, order.Attribute, "C00", EUSIS_Status.Ok).GetFrameBytes();
                if (!Device.FindProperty(order.Property, out USIS_Property property))
                    return USIS_Frame.GetBytes(new List<byte[]> { Encoding.ASCII.GetBytes("KeyNotFound"), Encoding.ASCII.GetBytes("Unknown property " + order.Property) });
                if (order.Command == EUSIS_Command.Set || order.Command == EUSIS_Command.Calib)
                    Device.Update(order);
                return property.GetAnswerFrameBytes(order.Command, order.Attribute, "C00", EUSIS_Status.Ok);
            }
        }

        public void Dispose()
        {
            m_listener.Stop();
        }
    }
}
