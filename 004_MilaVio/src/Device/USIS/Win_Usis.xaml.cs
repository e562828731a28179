/*
 * Shows one USIS device in a window that looks the device up in the global context by identifier
 * on each access. Unless CanClose is set, closing only hides the window. Setting DEVICE_IDENTIFIER
 * hands the identifier to the embedded device control and retitles the window.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using USIS.Property;
using MilaVio.Config;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;

// ===========================================================================================
// ---------------------------------------- USIS WINDOW --------------------------------------
// ===========================================================================================

namespace MilaVio.Device.USIS
{
    public partial class Win_Usis : Window, IWindow_Device
    {
        /// <summary>
        /// Defaults to the first Usis device until DEVICE_IDENTIFIER is set.
        /// </summary>
        private DeviceIdentifier m_dev_id = new DeviceIdentifier(ERallazoDeviceType.Usis, 1);
        /// <summary>
        /// While false, Window_Closing cancels the close and only hides the window.
        /// </summary>
        public bool CanClose { get; set; }

        // ------------------------------------------------
        public DeviceIdentifier DEVICE_IDENTIFIER
        {
            get { return m_dev_id; }
            // The title becomes null when no USIS device is registered under the identifier.
            set { m_dev_id = value; uc_usis_device.SetSource(m_dev_id); Title = this.Device?.Device?.Name; }
        }

        // ------------------------------------------------
        public RallazoDevice_USIS Device
        {
            get
            {
                // Null when the identifier is not registered or maps to a device of another class.
                if (RallazoDeviceContext.Instance.DEVICES.ContainsKey(DEVICE_IDENTIFIER))
                    return RallazoDeviceContext.Instance.DEVICES[DEVICE_IDENTIFIER] as RallazoDevice_USIS;
                return null;
            }
        }

        // ------------------------------------------------
        public Win_Usis()
        {
            InitializeComponent();
            // Subscribes to the global context; the handler does nothing.
            RallazoDeviceContext.Instance.OnNewDevice += OnNewDevice;
        }

        // ------------------------------------------------
        private void OnNewDevice(object sender, DeviceIdentifier device_id)
        {
        }

        #region UI Events

        // ------------------------------------------------
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!CanClose)
            {
                // Cancelling keeps the window object alive so it can be shown again.
                e.Cancel = true;
                Visibility = Visibility.Hidden;
            }
            else
            {
                // Disconnect is called on Device only if the device is still registered when the
                // window really closes.
                Device?.Disconnect();
            }
        }

        #endregion UI Events
    }
}
