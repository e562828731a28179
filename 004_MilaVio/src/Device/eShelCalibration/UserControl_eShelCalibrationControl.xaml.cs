/*
 * Offers four buttons, Object, Dark, Flat and Calibration, that switch the light source of the
 * device given by SetSource and highlight the active one. A click calls ManageButton, which asks
 * the device to select that source, remembers it in _last_light_source and recolors the buttons.
 * Device updates from RallazoDeviceContext are moved onto the UI thread. When the device reports a
 * source that differs from the remembered one, ManageButton runs again and calls SelectLightSource
 * for that source. The subscription is made in UserControl_Initialized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MilaVio.Resources.Localization;

namespace MilaVio.Device.eShelCalibration
{
    /// <summary>
    /// Light source select addin for the main window.
    /// </summary>
    public partial class UserControl_eShelCalibrationControl : UserControl
    {
        RallazoDevice_eShelCalibration Device { get; set; }

        //Color of non selected buttons
        private Brush m_button_background_disabled;

        //Color of selected buttons
        private Brush m_button_background_enabled = Brushes.LightGreen;
        /// <summary>
        /// This starts at the enum's default value and is updated both by clicks and by device
        /// updates, so an update that repeats the current source does nothing.
        /// </summary>
        private eShelCalibration_LightSource _last_light_source;

        /// <summary>
        /// Constructor
        /// </summary>
        public UserControl_eShelCalibrationControl()
        {
            InitializeComponent();
            LoadStrings();
            // The unselected brush is captured from one button after InitializeComponent, so it
            // matches the XAML styling, and every button returns to it when deselected.
            m_button_background_disabled = button_calibration.Background;
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            RallazoDeviceContext.Instance.OnDeviceUpdated += OnDeviceUpdated;
        }

        private void LoadStrings()
        {
            button_object.Content = RallazoStrings.ERallazoImageClass_Object;
            button_dark.Content = RallazoStrings.ERallazoImageClass_Dark;
            button_flat.Content = RallazoStrings.ERallazoImageClass_Flat;
            button_calibration.Content = RallazoStrings.ERallazoImageClass_Calibration;
        }

        /// <summary>
        /// Set the eSHEL lamp device component to use.
        /// </summary>
        /// <param name="source">The lamp device or an emulator</param>
        public void SetSource(RallazoDevice_eShelCalibration source)
        {
            Device = source;
        }

        private void OnDeviceUpdated(object sender, DeviceEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // BeginInvoke re-runs this handler on the UI thread and returns, because the
                // buttons may only be changed there.
                Dispatcher.BeginInvoke(new Action(() => OnDeviceUpdated(sender, e)));
                return;
            }
            if (e == null || e.DEVICE_TYPE != ERallazoDeviceType.eShelCalibration || Device == null)
                return;
            // For example, if the device reports Flat while Object was last shown, Flat is stored,
            // the Flat button is highlighted, and SelectLightSource(Flat) is issued to the device.
            if (Device.LightSource != _last_light_source)
            {
                _last_light_source = Device.LightSource;
                ManageButton(Device.LightSource);
            }
        }

        /// <summary>
        /// Change the active button color
        /// </summary>
        /// <param name="button"></param>
        private void EnableButton(Button button)
        {
            // With a null button, every button gets the unselected brush.
            button_flat.Background = (button_flat == button) ? m_button_background_enabled : m_button_background_disabled;
            button_calibration.Background = (button_calibration == button) ? m_button_background_enabled : m_button_background_disabled;
            button_dark.Background = (button_dark == button) ? m_button_background_enabled : m_button_background_disabled;
            button_object.Background = (button_object == button) ? m_button_background_enabled : m_button_background_disabled;
        }

        /// <summary>
        /// Send light source request to camera
        /// </summary>
        /// <param name="light_source"></param>
        private void ManageButton(eShelCalibration_LightSource light_source)
        {
            //No device or not
            if (Device == null || !IsInitialized) return;

            // Without a device, or before the control is initialized, nothing changes above, not
            // even the highlight.
            Button newButton;

            //Light source found
            switch (light_source)
            {
                case eShelCalibration_LightSource.Object: newButton = button_object; break;
                case eShelCalibration_LightSource.Calibration: newButton = button_calibration; break;
                case eShelCalibration_LightSource.Dark: newButton = button_dark; break;
                case eShelCalibration_LightSource.Flat: newButton = button_flat; break;
                default:
                    newButton = null;
                    break;
            }

            // Unknown and any unlisted value send nothing to the device and leave
            // _last_light_source unchanged, but they still clear all highlights through a null
            // button.
            if (light_source != eShelCalibration_LightSource.Unknown)
            {
                // The highlight and _last_light_source follow the request whatever boolean
                // SelectLightSource returns.
                Device.SelectLightSource(new eShelCalibrationParams(light_source));
                _last_light_source = light_source;
            }

            EnableButton(newButton);
        }

        /// <summary>
        /// Each click handler passes its fixed source to ManageButton, so clicking the already
        /// active button sends the request to the device again.
        /// </summary>
        private void Button_object_Click(object sender, RoutedEventArgs e)
        {
            ManageButton(eShelCalibration_LightSource.Object);
        }

        private void Button_dark_Click(object sender, RoutedEventArgs e)
        {
            ManageButton(eShelCalibration_LightSource.Dark);
        }

        private void Button_flat_Click(object sender, RoutedEventArgs e)
        {
            ManageButton(eShelCalibration_LightSource.Flat);
        }

        private void Button_calibration_Click(object sender, RoutedEventArgs e)
        {
            ManageButton(eShelCalibration_LightSource.Calibration);
        }
    }
}
