/*
 * Shows a short status control for one device inside border_device. SetSource picks the control
 * from the identifier's device type through CreateDeviceCtrl. It skips rebuilding when the same
 * identifier is set again while a control is shown, and a null identifier clears the area.
 */
using System.Windows.Controls;
using MilaVio.Device.Rotator;
using MilaVio.Device.Camera;
using MilaVio.Device.FilterWheel;
using MilaVio.Device.LightSourceSelector;
using MilaVio.Device.USIS;

namespace MilaVio.Device
{
    /// <summary>
    /// Interaction logic for UserControl_DeviceStatusItem.xaml
    /// </summary>
    public partial class UserControl_DeviceStatusItem : UserControl
    {
        /// <summary>
        /// Identifier of the device whose control is currently shown; SetSource compares it with ==
        /// against each new source.
        /// </summary>
        private DeviceIdentifier m_lastDeviceType = DeviceIdentifier.Null;

        public DeviceIdentifier DeviceId { get; set; } = null;
       
        public UserControl_DeviceStatusItem()
        {
            InitializeComponent();
        }

        public void SetSource(DeviceIdentifier source)
        {
            DeviceId = source;
            if (DeviceId == null)
            {
                border_device.Children.Clear();
                return;
            }
            // Keeping the existing control avoids recreating it each time the same device is set
            // again.
            if (border_device.Children.Count > 0 && m_lastDeviceType == DeviceId)
                return;
            // For an unsupported type the previous control stays shown, while DeviceId already
            // refers to the new source.
            if (CreateDeviceCtrl(DeviceId, out UserControl device))
            {
                border_device.Children.Clear();
                border_device.Children.Add(device);
                m_lastDeviceType = DeviceId;
            }
        }

        /// <summary>
        /// Only the Usis status control receives the identifier; the others are created without
        /// arguments. The default case returns false with an empty control, so SetSource keeps what
        /// it already shows.
        /// </summary>
        static bool CreateDeviceCtrl(DeviceIdentifier device_type, out UserControl out_user_control)
        {
            switch (device_type.DeviceType)
            {
                case ERallazoDeviceType.Camera:
                    out_user_control = new UserControl_CameraShortStatus();
                    return true;
                case ERallazoDeviceType.Rotator:
                    out_user_control = new UserControl_RotatorShortStatus();
                    return true;
                case ERallazoDeviceType.FilterWheel:
                    out_user_control = new UserControl_FilterWheel_ShortStatus();
                    return true;
                case ERallazoDeviceType.LightSource:
                    out_user_control = new UC_LightSourceSelectorShortStatus();
                    return true;
                case ERallazoDeviceType.Usis:
                    out_user_control = new UC_UsisShortStatus(device_type);
                    return true;
                default:
                    out_user_control = new UserControl();
                    return false;
            }
        }
    }
}
