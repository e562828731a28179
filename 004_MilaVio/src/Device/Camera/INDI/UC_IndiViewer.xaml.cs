/*
 * Shows one INDI device in a user control: a details list of its properties, plus capped,
 * newest-first lists of device messages, server messages and outgoing text. SetSource moves the
 * event handlers from the previous manager and device to the new ones and fills the details at
 * once. Property-vector events do not redraw directly. They turn on a one-shot 500 ms timer, whose
 * handler rebuilds the details list. Handlers raised off the UI thread re-post themselves to the
 * Dispatcher before touching any list box.
 */
using MilaVio.Common.Log;
using DradaBex.Device;
using DradaBex.IndiCom;
using DradaBex.IProperties;
using System;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Device.Camera.INDI
{
    /// <summary>
    /// Interaction logic for UC_IndiViewer.xaml
    /// </summary>
    public partial class UC_IndiViewer : UserControl
    {
        #region attributes
        private static readonly object _lock = new object();
        public UC_IndiViewer()
        {
            // With AutoReset false, each enabling gives a single Elapsed call. Starting disabled
            // means no refresh runs before a vector event arrives.
            m_refresh_timer.AutoReset = false;
            m_refresh_timer.Enabled = false;
            m_refresh_timer.Elapsed += OnRefreshDeviceData;
            InitializeComponent();
        }
        #endregion

        #region public method

        /// <summary>
        /// Both arguments are dereferenced, so neither may be null. Detaching from the previous
        /// pair before attaching keeps handlers from stacking when the selection changes
        /// repeatedly.
        /// </summary>
        public void SetSource(IndiManager manager, IndiDeviceBase device)
        {
            listbox_device_messages.Items.Clear();
            listbox_server_messages.Items.Clear();
            listbox_device_details.Items.Clear();

            // On the first call both fields are still null, so there is nothing to detach.
            if (IndiManager != null)
            {
                IndiManager.ServerMessageReceived -= OnIndiServerMessageReceived;
                IndiManager.TextToSend -= OnIndiServerMessageSent;
            }

            if (Device != null)
            {
                Device.MessageReceived -= OnNewDeviceMessage;
                Device.BLOBVectorReceived -= OnDeviceBlobsReceived;
                Device.LightsVectorReceived -= OnDeviceLightsReceived;
                Device.TextVectorReceived -= OnTextsReceived;
                Device.NumberVectorReceived -= OnNumbersReceived;
                Device.SwitchVectorReceived -= OnSwitchesReceived;
            }

            // Update event
            IndiManager = manager;
            IndiManager.ServerMessageReceived += OnIndiServerMessageReceived;
            IndiManager.TextToSend += OnIndiServerMessageSent;

            Device = device;
            Device.MessageReceived += OnNewDeviceMessage;
            Device.BLOBVectorReceived += OnDeviceBlobsReceived;
            Device.LightsVectorReceived += OnDeviceLightsReceived;
            Device.TextVectorReceived += OnTextsReceived;
            Device.NumberVectorReceived += OnNumbersReceived;
            Device.SwitchVectorReceived += OnSwitchesReceived;

            // Fills the details right away instead of waiting for the first vector event to start
            // the timer.
            RefreshDeviceProperties();
        }

        #endregion

        #region private attributes
        private IndiManager IndiManager;
        private IndiDeviceBase Device;
        /// <summary>
        /// The 500 ms interval sets the delay between a vector event and the details refresh.
        /// Elapsed runs on a thread-pool thread, which is why RefreshDeviceProperties checks
        /// Dispatcher access.
        /// </summary>
        System.Timers.Timer m_refresh_timer = new System.Timers.Timer(500);
        #endregion

        #region event
        private void OnRefreshDeviceData(object sender, ElapsedEventArgs e)
        {
            RefreshDeviceProperties();
        }

        /// <summary>
        /// Updates the list in place rather than clearing it. Existing rows are overwritten by
        /// index, extra details are appended and leftover rows are removed. Example: with 3 rows
        /// shown and 5 details, rows 0–2 are replaced and 2 rows are added; with 5 rows and 2
        /// details, index 2 is removed three times.
        /// </summary>
        private void RefreshDeviceProperties()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => RefreshDeviceProperties());
                return;
            }
            // Device is always set here, because the timer is only enabled by handlers that
            // SetSource attaches after assigning it.
            var Details = Device.FullDetails();
            int i = 0;
            for (; i < Details.Length; i++)
            {
                if (i < listbox_device_details.Items.Count)
                {
                    listbox_device_details.Items[i] = Details[i];
                }
                else
                {
                    listbox_device_details.Items.Add(Details[i]);
                }
            }
            // Removing at the same index works because each RemoveAt shifts the later rows down to
            // i.
            while (i < listbox_device_details.Items.Count)
            {
                // remove last items
                listbox_device_details.Items.RemoveAt(i);
            }
        }

        private void OnNewDeviceMessage(object sender, string message)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => OnNewDeviceMessage(sender, message));
                return;
            }

            // only keep N messages
            int N = 50;
            // Items are inserted at index 0, so the first 50 are the newest. Once the count
            // exceeds 50, only those are kept and the new message is added on top. Example: 51
            // rows become 50, then 51 again, so the list never holds more than 51.
            if (listbox_device_messages.Items.Count > N)
            {
                string[] items = new string[N];
                for (int i = 0; i < N; i++)
                {
                    items[i] = listbox_device_messages.Items[i] as string;
                }
                listbox_device_messages.Items.Clear();
                foreach (var item in items)
                {
                    listbox_device_messages.Items.Add(item);
                }

            }

            // Newest entries go at the top, prefixed with local time.
            listbox_device_messages.Items.Insert(0, DateTime.Now.ToString("HH:mm:ss") + " " + message);
        }

        private void OnDeviceBlobsReceived(object sender, IBLOBVectorProperty e)
        {
            // Turns on the one-shot timer so the details refresh 500 ms later; the other vector
            // handlers below do the same.
            m_refresh_timer.Enabled = true;
        }

        private void OnDeviceLightsReceived(object sender, ILightsVectorProperty e)
        {
            m_refresh_timer.Enabled = true;
        }

        private void OnTextsReceived(object sender, ITextVectorProperty e)
        {
            m_refresh_timer.Enabled = true;
        }

        private void OnNumbersReceived(object sender, INumberVectorProperty e)
        {
            m_refresh_timer.Enabled = true;
        }

        private void OnSwitchesReceived(object sender, ISwitchVectorProperty e)
        {
            m_refresh_timer.Enabled = true;
        }

        /// <summary>
        /// Hiding sets both the splitter row and the sent-data row to zero height. Showing gives
        /// the splitter its natural height and the sent row a one-star share of the remaining
        /// space.
        /// </summary>
        public void DisplayDataSent(bool show)
        {
            if(show)
            {
                row_splitter_2.Height = GridLength.Auto;
                row_data_sent.Height = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                row_splitter_2.Height = new GridLength(0);
                row_data_sent.Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Uses the same trim-to-50-then-insert rule as the device message list, applied to the
        /// server message list.
        /// </summary>
        private void OnIndiServerMessageReceived(object sender, string message)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => OnIndiServerMessageReceived(sender, message));
                return;
            }

            // only keep N messages
            int N = 50;
            if (listbox_server_messages.Items.Count > N)
            {
                string[] items = new string[N];
                for (int i = 0; i < N; i++)
                {
                    items[i] = listbox_server_messages.Items[i] as string;
                }
                listbox_server_messages.Items.Clear();
                foreach (var item in items)
                {
                    listbox_server_messages.Items.Add(item);
                }

            }

            listbox_server_messages.Items.Insert(0, DateTime.Now.ToString("HH:mm:ss")+" "+ message);
        }

        /// <summary>
        /// Text the manager is about to send goes to the sent list, using the same 51-row cap.
        /// </summary>
        private void OnIndiServerMessageSent(object sender, string message)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => OnIndiServerMessageSent(sender, message));
                return;
            }

            // only keep N messages
            int N = 50;
            if (listbox_device_sent.Items.Count > N)
            {
                string[] items = new string[N];
                for (int i = 0; i < N; i++)
                {
                    items[i] = listbox_device_sent.Items[i] as string;
                }
                listbox_device_sent.Items.Clear();
                foreach (var item in items)
                {
                    listbox_device_sent.Items.Add(item);
                }

            }

            listbox_device_sent.Items.Insert(0, DateTime.Now.ToString("HH:mm:ss") + " " + message);
        }
        #endregion
    }
}
