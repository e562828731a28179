/*
 * Acts as the device end of a USIS link: lists a device's properties in server mode, connects over
 * TCP to a loopback port, and answers each incoming order frame from the device's properties.
 * SetSource must come first: it fills the property list, sends orders made in the UI straight to
 * the device through RequestUpdate, and calls TcpConnect, which starts ListenerFunction on a pool
 * thread. The listener joins leftover bytes with each read, parses whole frames, applies set and
 * calib orders to the device and writes an answer frame back on the same stream. Received and sent
 * text goes to a list box capped at 150 entries, always on the UI thread. The listener and UI
 * threads share the Listen flag, whose lock is static.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using USIS;
using USIS.Message;
using USIS.Property;
using USIS.Property.Base;

namespace UsisControl
{
    /// <summary>
    /// Logique d'interaction pour UC_USIS_Device.xaml
    /// </summary>
    public partial class UC_USIS_Device : UserControl
    {
        private System.IO.Stream _stream;
        private Task _listener;
        /// <summary>
        /// Static, so the Listen flag of every instance of this control is guarded by the same
        /// lock.
        /// </summary>
        private static object locker_listen = new object();

        private bool _listen;

        private int Port { get; set; }
        private USIS_Device Device { get; set; }

        public bool Listen
        {
            get
            {
                lock (locker_listen)
                {
                    return _listen;
                }
            }

            set
            {
                lock (locker_listen)
                {
                    _listen = value;
                }
            }
        }

        public UC_USIS_Device()
        {
            InitializeComponent();
            // Both events are private and handled here; the listener calls OnDataReceived directly
            // instead of raising ReceivedData.
            ReceivedData += OnDataReceived;
            SentData += OnDataSent;
        }

        public void SetSource(USIS_Device device, int listening_port)
        {
            Device = device;
            Port = listening_port;
            foreach (var prop in device.Properties.Values)
            {
                // True makes each row a server-mode editor, so its choosing controls show even for
                // read-only properties.
                ucUsisProperties.AddProperty(prop, true);
            }
            // Orders made in the UI update the device's property in place and are not sent over
            // the network.
            ucUsisProperties.OrderRequest += RequestUpdate;

            textbox_port.Text = Port.ToString();
            TcpConnect();
        }

        private void ListenerFunction()
        {
            try
            {
                // A 1024-byte read buffer; pending holds the tail of the previous reads that did
                // not yet form a whole frame.
                byte[] bytes = new byte[1024];
                byte[] pending = new byte[0];

                while (Listen)
                {
                    try
                    {
                        int length = _stream.Read(bytes, 0, bytes.Length);

                        // A read of zero bytes is treated as nothing yet and retried after about
                        // 50 ms.
                        if(length <= 0)
                        {
                            System.Threading.Thread.CurrentThread.Join(50);
                            continue;
                        }

                        // Bytes left after the last whole frame of the previous read come first.
                        byte[] instant_bytes = new byte[pending.Length + length];
                        Buffer.BlockCopy(pending, 0, instant_bytes, 0, pending.Length);
                        Buffer.BlockCopy(bytes, 0, instant_bytes, pending.Length, length);
                        var hex = BitConverter.ToString(bytes, 0, length);
                        // Only the bytes of this read are logged, decoded as ASCII, not the joined
                        // buffer.
                        OnDataReceived(this, Encoding.ASCII.GetString(bytes, 0, length));

                        int index = 0;
                        int frame_end = 0;

                        USIS_Frame frame;
                        bool complete;

                        // Every whole frame is answered in turn; the bytes after the last one are
                        // kept for the next read, so a frame split across two reads is joined.
                        while (USIS_Frame.Read(instant_bytes, instant_bytes.Length, ref index, out frame, out complete))
                        {
                            // frame_end follows index after each frame Read returns, so the kept
                            // tail starts where the last parsed frame ended.
                            frame_end = index;
                            if (!complete)
                            {
                                continue;
                            }

                            var message = new USIS_OrderMessage();
                            // Frames whose segments do not form an order are not answered.
                            if (message.FromFrameSegments(frame.Segments))
                            {
                                USIS_Property prop;
                                if (!Device.FindProperty(message.Property, out prop))
                                {
                                    var error_code = "KeyNotFound";
                                    // An unknown property name is answered with the "KeyNotFound"
                                    // code, built from an empty USIS_Value, with status Ok.
                                    OnDataToSend(new USIS_Value(), message.Command, message.Attribute, error_code, EUSIS_Status.Ok);
                                    continue;
                                }

                                // A set or calib is applied first, so the answer carries the
                                // value it set.
                                if (message.Command == EUSIS_Command.Set || message.Command == EUSIS_Command.Calib)
                                {
                                    Device.Update(message);
                                }

                                // Every found property is answered with code "C00"; other commands
                                // answer with the property as it stands.
                                OnDataToSend(prop, message.Command, message.Attribute, "C00", EUSIS_Status.Ok);
                            }

                        }

                        // E.g. 30 joined bytes with the last frame ending at 24 keep 6 bytes for
                        // the next read; if no frame is read, frame_end stays 0 and all 30 are
                        // kept.
                        pending = new byte[instant_bytes.Length - frame_end];
                        Buffer.BlockCopy(instant_bytes, frame_end, pending, 0, pending.Length);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Listen is raised only once connected; after a failed connection the listener starts
        /// and ends at once.
        /// </summary>
        private void TcpConnect()
        {
            // Logged before connecting, so it shows even when the connection fails.
            SentData?.Invoke(this, $"Listening tcp packet on port {Port}");

            try
            {
                // The connection always goes to the local machine, on the port given to SetSource.
                var endpoint = new IPEndPoint(IPAddress.Loopback, Port);
                TcpClient client = new TcpClient();
                client.Connect(endpoint);
                _stream = client.GetStream();
                Listen = true;
            }
            catch (Exception ex)
            {
                // A failed connection leaves Listen false and the stream as it was.
                Console.WriteLine("UC_USIS_Device::TcpConnect " + ex.Message);
            }
            // Started in every case, so the connect button can tell from IsCompleted whether a
            // listener is still running.
            _listener = Task.Run(ListenerFunction);
        }

        private void OnDataReceived(object sender, string text)
        {
            LogLabel("Rec: " + text, Brushes.DarkBlue);
        }

        private void OnDataSent(object sender, string text)
        {
            LogLabel("Sen: " + text, Brushes.DarkOrange);
        }

        private void LogLabel(string text, Brush brush)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Calls from other threads are queued to the UI thread with BeginInvoke and run
                // there later.
                Dispatcher.BeginInvoke((Action)(() => { LogLabel(text, brush); }), DispatcherPriority.Normal, null);
                return;
            }

            lock (this)
            {
                // A WPF label takes one underscore as an access-key marker; doubling the first one
                // shows it, e.g. "Rec: A_B" becomes "Rec: A__B".
                if (text.Contains('_'))
                {
                    text = text.Insert(text.IndexOf('_'), "_");
                }
                var message_label = new Label()
                {
                    Content = text,
                };
                message_label.Foreground = brush;

                // Below 150 entries the label is just added; at 150 the list is rebuilt without
                // its oldest entry and the new one appended, so it stays at 150.
                int display_items = 150;
                if (listbox_com.Items.Count < display_items)
                {
                    listbox_com.Items.Add(message_label);
                    return;
                }

                List<object> kept_items = new List<object>(listbox_com.Items.Count);
                for (int i = 1; i < listbox_com.Items.Count; i++)
                {
                    kept_items.Add(listbox_com.Items[i]);
                }
                listbox_com.Items.Clear();
                foreach (object item in kept_items)
                {
                    listbox_com.Items.Add(item);
                }
                listbox_com.Items.Add(message_label);
            }
        }

        private void OnDataToSend(USIS_Property usis_property, EUSIS_Command command, EUSIS_Attribute attribute, string error_code, EUSIS_Status status)
        {
            // Answers are dropped while no connection has ever been made.
            if(_stream == null)
            {
                return;
            }
            var data_to_send = usis_property.GetAnswerFrameBytes(command, attribute, error_code, status);
            _stream.Write(data_to_send, 0, data_to_send.Length);
            // The sent bytes are logged decoded as UTF-8, and the property is the sender.
            var text = Encoding.UTF8.GetString(data_to_send);
            SentData?.Invoke(usis_property, text);
        }

        private event EventHandler<string> ReceivedData;
        private event EventHandler<string> SentData;

        private void RequestUpdate(object sender, USIS_OrderMessage message)
        {
            USIS_Property prop;
            // Orders for a property name the device does not know are ignored.
            if(Device.FindProperty(message.Property, out prop))
            {
                prop.Update(message);
            }
        }

        /// <summary>
        /// Clearing Listen only ends the listener loop after its current read returns; the
        /// connection itself stays open, and no new one is made until that listener has ended.
        /// </summary>
        private void button_connexion_Click(object sender, RoutedEventArgs e)
        {
            if(Listen)
            {
                Listen = false;
                return;
            }
            else if (_listener == null || _listener.IsCompleted)
            {
                TcpConnect();
            }
        }

        private void menu_clear_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the log, not the connection or the properties.
            listbox_com.Items.Clear();
        }
    }
}
