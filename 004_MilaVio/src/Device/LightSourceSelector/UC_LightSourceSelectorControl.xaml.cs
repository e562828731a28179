/*
 * Shows four buttons, one per selectable source, and highlights the one matching the device's
 * current source. Device changes arrive through the shared context's OnDeviceUpdated event. Each
 * change is moved onto the UI thread, compared with the last seen source and turned into a
 * highlight through SelectButton and EnableButton. Button clicks go the other way, calling the
 * device's SelectLightSource directly; the highlight changes only when a later update reports the
 * new source. SetSource supplies the device, and updates are ignored until it is set.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MilaVio.Resources.Localization;

// -----------------------------------------------
// Implementation of the look with respect to the device behaviour
// -----------------------------------------------
namespace MilaVio.Device.LightSourceSelector
{
    /// <summary>
    /// Logique d'interaction pour UC_LightSourceSelectorControl.xaml
    /// </summary>
    public partial class UC_LightSourceSelectorControl : UserControl
    {
        Brush m_button_background_disabled;
        Brush m_button_background_enabled = Brushes.LightGreen;

        RallazoDevice_LightSourceSelector Device { get; set; }
        /// <summary>
        /// Last source seen from the device; a click on it is ignored, and an update repeating it
        /// does not redraw.
        /// </summary>
        ELightSource _last_light_source;

        public UC_LightSourceSelectorControl()
        {
            InitializeComponent();
            LoadStrings();
            // Taken from the calibration button once the XAML has loaded, so unselected buttons
            // keep their default background.
            m_button_background_disabled = button_calibration.Background;
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            RallazoDeviceContext.Instance.OnDeviceUpdated += new EventHandler<DeviceIdentifier>(OnDeviceUpdated);
        }

        void LoadStrings()
        {
            button_object.Content = RallazoStrings.ERallazoImageClass_Object;
            button_dark.Content = RallazoStrings.ERallazoImageClass_Dark;
            button_flat.Content = RallazoStrings.ERallazoImageClass_Flat;
            button_calibration.Content = RallazoStrings.ERallazoImageClass_Calibration;
        }
        public void SetSource(RallazoDevice_LightSourceSelector source)
        {
            Device = source;
        }

        void OnDeviceUpdated(object sender, DeviceIdentifier e)
        {
            if (e == null || e.DeviceType != ERallazoDeviceType.LightSource || Device == null) { return; }
            // Calls from other threads are re-queued on the UI dispatcher, and the re-entered call
            // repeats the filter checks before touching the buttons.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(() => OnDeviceUpdated(sender, e));
                return;
            }

            if (Device.LightSource != _last_light_source)
            {
                _last_light_source = Device.LightSource;
                EnableButton(SelectButton(Device.LightSource));
            }
        }

        /// <summary>
        /// Exactly one button gets the highlight brush. Passing null, as SelectButton does for
        /// Unknown, gives all four the unselected brush.
        /// </summary>
        void EnableButton(Button button)
        {
            button_flat.Background = (button_flat == button) ? m_button_background_enabled : m_button_background_disabled;
            button_calibration.Background = (button_calibration == button) ? m_button_background_enabled : m_button_background_disabled;
            button_dark.Background = (button_dark == button) ? m_button_background_enabled : m_button_background_disabled;
            button_object.Background = (button_object == button) ? m_button_background_enabled : m_button_background_disabled;
        }

        Button SelectButton(ELightSource light_source)
        {
            // Returns null only when there is neither a device nor a finished initialization.
            if (Device == null && !this.IsInitialized) { return null; }
            Button current_button;
            switch (light_source)
            {
                case ELightSource.Object:
                    current_button = button_object;
                    break;
                case ELightSource.Calibration:
                    current_button = button_calibration;
                    break;
                case ELightSource.Dark:
                    current_button = button_dark;
                    break;
                case ELightSource.Flat:
                    current_button = button_flat;
                    break;
                default:
                    current_button = null;
                    break;
            }
            return current_button;
        }


        /// <summary>
        /// Calls SelectLightSource directly, so no results object is produced, and
        /// _last_light_source is left for the next device update to change.
        /// </summary>
        private void ClickButton(ELightSource light_source)
        {
            if (light_source == _last_light_source) { return; }
            Device.SelectLightSource(new LightSourceSelectorParams(light_source));
        }

        private void Button_object_Click(object sender, RoutedEventArgs e)
        {
            ClickButton(ELightSource.Object);
        }

        private void Button_dark_Click(object sender, RoutedEventArgs e)
        {
            ClickButton(ELightSource.Dark);
        }
        private void Button_flat_Click(object sender, RoutedEventArgs e)
        {
            ClickButton(ELightSource.Flat);
        }

        private void Button_calibration_Click(object sender, RoutedEventArgs e)
        {
            ClickButton(ELightSource.Calibration);
        }
    }
}
