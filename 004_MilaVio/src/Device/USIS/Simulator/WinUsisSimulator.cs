/*
 * Plays the part of a USIS device over TCP in a WPF window. Start opens a listener on a port
 * chosen by the system. The accept callback then reads frames on a worker thread, answers each
 * order from the properties of the device given to SetSource, and applies Set and Calib orders to
 * that device. Both directions are logged into a capped list on the UI thread.
 * UsisSimulatorManager keeps one window per device name. A caller that gets false back holds a
 * fresh window and must call SetSource before a client sends frames, since the receive loop reads
 * DEVICE.
 */
using MilaVio.Common.Tools;
using USIS.Message;
using USIS.Property;
using USIS.Property.Base;
using UsisControl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using USIS;
using MilaVio.Device.USIS.Com;

namespace MilaVio.Device.USIS.Simulator
{
    /// <summary>
    /// Static registry of simulator windows keyed by device name, shared by every caller in the
    /// process.
    /// </summary>
    internal class UsisSimulatorManager
    {
        public static Dictionary<string, WinUsisSimulator> Simulators { get; set; } = new Dictionary<string, WinUsisSimulator>();

        /// <summary>
        /// Returns true with the registered window when the name is known. Otherwise it creates and
        /// registers a new window with no device source and returns false, so the caller knows
        /// SetSource and Start are still to be done.
        /// </summary>
        public static bool GetSimulator(string device_name, out WinUsisSimulator window)
        {
            if (Simulators.ContainsKey(device_name))
            {
                window = Simulators[device_name];
                return true;
            }
            window = new WinUsisSimulator();
            Simulators.Add(device_name, window);
            return false;
        }

        /// <summary>
        /// Unknown names are ignored, and errors from Close are swallowed so the entry is removed
        /// even if closing throws.
        /// </summary>
        public static void Remove(string device_name)
        {
            if (!Simulators.ContainsKey(device_name))
                return;
            try { Simulators[device_name].Close(); } catch { }
            Simulators.Remove(device_name);
        }
    }

    public partial class WinUsisSimulator : Window
    {
        /// <summary>
        /// Written by the UI thread (connect button, closing) and polled by the receive loop;
        /// volatile lets the loop see the change to false and leave.
        /// </summary>
        volatile bool m_listening = false;
        public int Port { get; set; }

        /// <summary>
        /// Set by the accept callback once a client connects. Until then it is null, and
        /// OnDataToSend uses that to skip writing.
        /// </summary>
        private NetworkStream STREAM { get; set; } = null;

        /// <summary>
        /// Device whose properties answer incoming orders and receive Set and Calib updates.
        /// </summary>
        private RallazoDevice_USIS DEVICE { get; set; }

        // ------------------------------------------------
        /// <summary>
        /// CTOR
        /// </summary>
        public WinUsisSimulator()
        {
            InitializeComponent();
        }

        // ------------------------------------------------
        public void SetSource(RallazoDevice_USIS device)
        {
            // Lists each device property in the property control and routes its OrderRequest
            // orders to RequestUpdate, which changes the property locally with no network traffic.
            DEVICE = device;

            Title = device.Device.Name;

            foreach (var p in device.Device.Properties.Values)
                ucUsisProperties.AddProperty(p, true);

            ucUsisProperties.OrderRequest += RequestUpdate;
        }

        /// <summary>
        /// Start tcp listening on the next available port
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool Start(out int port)
        {
            // The caller gets port 0 when the listener cannot be started.
            port = 0;
            try
            {
                // Port 0 asks the system for any free port; the real one is read back from
                // LocalEndpoint after Start.
                var listener = new TcpListener(IPAddress.Any, 0);
                listener.Start();
                // Only one accept is begun, so a single client is served per Start; the callback
                // runs on a thread-pool thread.
                listener.BeginAcceptTcpClient(DoAcceptTcpClientCallback, listener);
                var listenerEndpoint = (listener.LocalEndpoint as IPEndPoint);
                port = listenerEndpoint.Port;
                m_listening = true;
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Other thread
        /// </summary>
        /// <param name="ar"></param>
        public void DoAcceptTcpClientCallback(IAsyncResult ar)
        {
            // Runs the whole session on the callback thread, reading until m_listening turns false
            // or a failed read finds the client gone, then closes the client.
            TcpListener listener = (TcpListener)ar.AsyncState;
            TcpClient client = listener.EndAcceptTcpClient(ar);
            STREAM = client.GetStream();

            Console.WriteLine("Client connected");

            byte[] rc_buffer = new byte[1024];
            // Keeps the bytes of a frame split over two reads until the rest arrives.
            var frames_buffer = new USIS_BufferMgr();

            while (m_listening)
            {
                try
                {
                    // Blocks until data arrives; a chunk of up to 1024 bytes may hold part of a
                    // frame or several frames.
                    int read_count = STREAM.Read(rc_buffer, 0, rc_buffer.Length);
                    // Zero bytes read does not end the loop: it waits about 50 ms and reads again.
                    if (read_count <= 0)
                    {
                        System.Threading.Thread.CurrentThread.Join(50);
                        continue;
                    }

                    frames_buffer.Add(rc_buffer, read_count);

                    // Only this read's bytes are logged, decoded as ASCII, whether or not they
                    // form a whole frame.
                    OnDataReceived(Encoding.ASCII.GetString(rc_buffer, 0, read_count));

                    // Every whole, valid frame received so far is answered in turn.
                    frames_buffer.ExtractUSIS_Frame(out USIS_Frame[] frames);
                    foreach (USIS_Frame frame in frames)
                    {
                        var message = new USIS_OrderMessage();
                        // Frames that do not parse as an order are dropped with no answer.
                        if (message.FromFrameSegments(frame.Segments) == true)
                        {
                            // An unknown property is answered through an empty USIS_Value with
                            // error code KeyNotFound and Alert status.
                            if (DEVICE.Device.FindProperty(message.Property, out USIS_Property property) == false)
                                OnDataToSend(new USIS_Value(), message.Command, message.Attribute, "KeyNotFound", EUSIS_Status.Alert);
                            else
                            {
                                // Set and Calib get a Busy answer and only then update the
                                // device; other commands get an Ok answer with no change.
                                var status = message.Command == EUSIS_Command.Set || message.Command == EUSIS_Command.Calib ? EUSIS_Status.Busy : EUSIS_Status.Ok;

                                OnDataToSend(property, message.Command, message.Attribute, "C00", status);
                                // The answer is built and sent before the update, so it carries
                                // the property state from before the order.
                                if (message.Command == EUSIS_Command.Set || message.Command == EUSIS_Command.Calib)
                                    DEVICE.Device.Update(message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors while reading or answering are ignored as long as the client is still
                    // connected, and the loop goes on.
                    if (!client.Connected)
                        break;
                }
            }

            client.Close();
        }


        private void OnDataReceived(string text)
        {
            LogLabel("Rec: " + text, Brushes.DarkBlue);
        }

        private void OnDataSent(string text)
        {
            LogLabel("Sen: " + text, Brushes.DarkOrange);
        }

        private void LogLabel(string text, Brush brush)
        {
            // Called from the receive thread, so the call is posted to the UI thread and run there
            // again.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                            new Action(() => LogLabel(text, brush)));
                return;
            }

            lock (this)
            {
                // WPF Label treats an underscore as an access-key marker, and doubling it shows it
                // as text: Prop_Name becomes Prop__Name. Only the first underscore is doubled.
                if (text.Contains('_'))
                    text = text.Insert(text.IndexOf('_'), "_");

                Label lb = new Label() { Content = text, Foreground = brush };
                // Once 150 entries are listed, the oldest (index 0) is dropped by copying the
                // rest, clearing and re-adding them, so the list stays at 150 lines.
                int max_count = 150;
                if (listbox_com.Items.Count < max_count)
                {
                    listbox_com.Items.Add(lb);
                }
                else
                {
                    List<object> liste = new List<object>(listbox_com.Items.Count);
                    for (int index = 1; index < listbox_com.Items.Count; index++)
                        liste.Add(listbox_com.Items[index]);

                    listbox_com.Items.Clear();

                    foreach (var item in liste)
                        listbox_com.Items.Add(item);

                    listbox_com.Items.Add(lb);
                }
            }
        }

        private void OnDataToSend(USIS_Property usis_property, EUSIS_Command command, EUSIS_Attribute attribute, string error_code, EUSIS_Status status)
        {
            // Nothing is sent or logged before a client has connected.
            if (STREAM == null) return;

            byte[] b_ret = usis_property.GetAnswerFrameBytes(command, attribute, error_code, status);
            STREAM.Write(b_ret, 0, b_ret.Length);

            // Sent bytes are logged decoded as UTF-8, while received bytes are decoded as ASCII.
            string ret = Encoding.UTF8.GetString(b_ret);
            OnDataSent(ret);
        }

        private void RequestUpdate(object sender, USIS_OrderMessage message)
        {
            // Orders naming a property the device does not have are ignored.
            if (DEVICE.Device.FindProperty(message.Property, out USIS_Property p))
                p.Update(message);
        }

        #region UI Events

        private void button_connexion_Click(object sender, RoutedEventArgs e)
        {
            // The same button stops and starts. Stopping only clears the flag, and the receive
            // loop ends once its current read returns.
            if (m_listening)
            {
                m_listening = false;
                return;
            }

            if (Start(out int port))
                textbox_port.Text = port.ToString();
        }

        private void menu_clear_Click(object sender, RoutedEventArgs e)
        {
            listbox_com.Items.Clear();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Clearing the flag lets the receive loop end after its pending read; the close itself
            // goes ahead.
            m_listening = false;
        }

        #endregion UI Events

    }
}
