/*
 * WPF panel for an eShel calibration unit. Eight buttons show and toggle the unit's channels. A
 * settings grid assigns the mirror, LED, thorium and tungsten actions each to a channel, and marks
 * which actions apply to each light source (object, dark, flat, calibration). SetSource attaches
 * the device and copies its channel states and configuration into the controls, and device events
 * and clicks read Device, which is unset until then. Channel colours follow device updates through
 * the ButtonStatus cache, while settings edits stay in the controls until Set writes them back and
 * saves.
 */
namespace MilaVio.Device.LightSourceSelector.eShelCalibration.eShelPF0012
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using Resources.Localization;

    /// <summary>
    ///   Logique d'interaction pour UserControl_eShelCalibration.xaml
    /// </summary>
    public partial class UserControl_eShelCalibration : UserControl
    {
        /// <summary>
        /// Assigned only by SetSource; every method here except the constructor and LoadStrings
        /// reads it and assumes that call has already happened.
        /// </summary>
        private RallazoDevice_eShelCalibration_PF0012 Device { get; set; }

        /// <summary>
        /// Taken from button_channel_1 right after InitializeComponent, so it is whatever
        /// background the XAML gives that button; ButtonChannel also compares against it by
        /// reference to tell an off button.
        /// </summary>
        private Brush m_button_background_disabled;
        private Brush m_button_background_enabled = Brushes.LightGreen;

        /// <summary>
        /// Channel states last painted by EnableButton, index 0 for channel 1; OnDeviceUpdated
        /// compares against it so it repaints only on a change.
        /// </summary>
        private bool[] ButtonStatus = new bool[8];

        public UserControl_eShelCalibration()
        {
            InitializeComponent();
            LoadStrings();
            // Must follow InitializeComponent, since the buttons exist only after it.
            m_button_background_disabled = button_channel_1.Background;

            combobox_channel_mirror.Items.Clear();
            combobox_channel_Led.Items.Clear();
            combobox_channel_Thorium.Items.Clear();
            combobox_channel_Tungsten.Items.Clear();
            // Items are the channel numbers 1 to 8, so a combo's SelectedIndex is always the
            // channel minus one.
            for (int i = 1; i < 9; i++)
            {
                combobox_channel_mirror.Items.Add(i);
                combobox_channel_Led.Items.Add(i);
                combobox_channel_Thorium.Items.Add(i);
                combobox_channel_Tungsten.Items.Add(i);
            }
            // Initial picks are channels 1 to 4 until Refresh loads the configured values.
            combobox_channel_mirror.SelectedIndex = 0;
            combobox_channel_Led.SelectedIndex = 1;
            combobox_channel_Thorium.SelectedIndex = 2;
            combobox_channel_Tungsten.SelectedIndex = 3;
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // Receives updates for every device from the shared context; the handler keeps only
            // light sources.
            RallazoDeviceContext.Instance.OnDeviceUpdated += OnDeviceUpdated;
        }

        private void LoadStrings()
        {
            groupbox_channel.Header = RallazoStrings.UC_eShelCalib_ChannelsStatus;
            groupbox_settings.Header = RallazoStrings.WndMain_menuitem_configSoftware;

            label_settings_channel.Content = RallazoStrings.UC_eShelCalib_Channels;
            label_settings_object.Content = RallazoStrings.ERallazoImageClass_Object;
            label_settings_dark.Content = RallazoStrings.ERallazoImageClass_Dark;
            label_settings_flat.Content = RallazoStrings.ERallazoImageClass_Flat;
            label_settings_calibration.Content = RallazoStrings.ERallazoImageClass_Calibration;
            label_settings_mirror.Content = RallazoStrings.UC_eShelCalib_Mirror;

            button_set.Content = RallazoStrings.Camera_UCSettings_buttonSet;
        }

        public void SetSource(RallazoDevice_eShelCalibration_PF0012 source)
        {
            Device = source;
            Refresh();
        }

        /// <summary>
        /// Repaints the channel buttons and loads every setting from Device.Configuration; channels
        /// are 1-based, so channel 3 becomes SelectedIndex 2.
        /// </summary>
        private void Refresh()
        {
            EnableButton(Device.ChannelsState);

            combobox_channel_mirror.SelectedIndex = Device.Configuration.Action_Channel[EnumEshelCalibration_Action.Mirror]-1;
            combobox_channel_Led.SelectedIndex = Device.Configuration.Action_Channel[EnumEshelCalibration_Action.Led] - 1;
            combobox_channel_Thorium.SelectedIndex = Device.Configuration.Action_Channel[EnumEshelCalibration_Action.Thorium] - 1;
            combobox_channel_Tungsten.SelectedIndex = Device.Configuration.Action_Channel[EnumEshelCalibration_Action.Tungsten] - 1;

            // Each checkbox row is one action and each column one light source, read from
            // LightSource_Actions[source][action].
            checkbox_mirror_object.IsChecked = Device.Configuration.LightSource_Actions[ELightSource.Object][EnumEshelCalibration_Action.Mirror];
            checkbox_mirror_dark.IsChecked = Device.Configuration.LightSource_Actions[ELightSource.Dark][EnumEshelCalibration_Action.Mirror];
            checkbox_mirror_flat.IsChecked = Device.Configuration.LightSource_Actions[ELightSource.Flat][EnumEshelCalibration_Action.Mirror];
            checkbox_mirror_calibration.IsChecked = Device.Configuration.LightSource_Actions[ELightSource.Calibration][EnumEshelCalibration_Action.Mirror];

            checkbox_led_object.IsChecked = Device.Configuration.LightSource_Actions[ELightSource.Object][EnumEshelCalibration_Action.Led];
            checkbox_led_dark.IsChecked = Device.Configuration.LightSource_Actions[ELightSource.Dark][EnumEshelCalibration_Action.Led];
            checkbox_led_flat.IsChecked = Device.Configuration.LightSource_Actions[ELightSource.Flat][EnumEshelCalibration_Action.Led];
            checkbox_led_calibration.IsChecked = Device.Configuration.LightSource_Actions[ELightSource.Calibration][EnumEshelCalibration_Action.Led];

            checkbox_thorium_object.IsChecked = Device.Configuration.LightSource_Actions[ELightSource.Object][EnumEshelCalibration_Action.Thorium];
            checkbox_thorium_dark.IsChecked = Device.Configuration.LightSource_Actions[ELightSource.Dark][EnumEshelCalibration_Action.Thorium];
            checkbox_thorium_flat.IsChecked = Device.Configuration.LightSource_Actions[ELightSource.Flat][EnumEshelCalibration_Action.Thorium];
            checkbox_thorium_calibration.IsChecked = Device.Configuration.LightSource_Actions[ELightSource.Calibration][EnumEshelCalibration_Action.Thorium];

            checkbox_Tungsten_object.IsChecked = Device.Configuration.LightSource_Actions[ELightSource.Object][EnumEshelCalibration_Action.Tungsten];
            checkbox_Tungsten_dark.IsChecked = Device.Configuration.LightSource_Actions[ELightSource.Dark][EnumEshelCalibration_Action.Tungsten];
            checkbox_Tungsten_flat.IsChecked = Device.Configuration.LightSource_Actions[ELightSource.Flat][EnumEshelCalibration_Action.Tungsten];
            checkbox_Tungsten_calibration.IsChecked = Device.Configuration.LightSource_Actions[ELightSource.Calibration][EnumEshelCalibration_Action.Tungsten];
        }

        private void OnDeviceUpdated(object sender, DeviceIdentifier e)
        {
            // Updates for any other device type are ignored.
            if (e.DeviceType != ERallazoDeviceType.LightSource) return;
            // Repaints only if one of the eight states differs from the cache; with the cache all
            // off and channel 2 on in the device, the mismatch at i = 1 repaints every button.
            for(int i = 0; i < 8; ++i)
                if (ButtonStatus[i] != Device.ChannelsState[i])
                {
                    EnableButton(Device.ChannelsState);
                    return;
                }

        }

        /// <summary>
        /// Expects exactly eight entries: the indexing needs at least eight, and CopyTo into the
        /// eight-slot cache throws on more. Copying first keeps the cache equal to what is painted.
        /// </summary>
        private void EnableButton(bool[] buttons)
        {
            buttons.CopyTo(ButtonStatus, 0);
            button_channel_1.Background = buttons[0] ? m_button_background_enabled : m_button_background_disabled;
            button_channel_2.Background = buttons[1] ? m_button_background_enabled : m_button_background_disabled;
            button_channel_3.Background = buttons[2] ? m_button_background_enabled : m_button_background_disabled;
            button_channel_4.Background = buttons[3] ? m_button_background_enabled : m_button_background_disabled;
            button_channel_5.Background = buttons[4] ? m_button_background_enabled : m_button_background_disabled;
            button_channel_6.Background = buttons[5] ? m_button_background_enabled : m_button_background_disabled;
            button_channel_7.Background = buttons[6] ? m_button_background_enabled : m_button_background_disabled;
            button_channel_8.Background = buttons[7] ? m_button_background_enabled : m_button_background_disabled;
        }

        private void ButtonChannel(Button button, int channel)
        {
            // The current state is read from the brush: the off brush means the click asks to
            // switch on, and any other brush means switch off.
            bool bNewButtonValue = button.Background == m_button_background_disabled;
            // The channel number is 1-based, and the colour changes only if the device accepts the
            // change. ButtonStatus is not updated here, so the next light-source update sees the
            // new state differ from the cache and repaints all buttons from the device.
            if (!Device.SetChannel(channel, bNewButtonValue))
                return;
            
            button.Background = bNewButtonValue ? m_button_background_enabled : m_button_background_disabled;
        }
        /// <summary>
        /// Each handler passes its own button and its 1-based channel number.
        /// </summary>
        private void Button_channel_1_Click(object sender, RoutedEventArgs e) { ButtonChannel(button_channel_1, 1); }

        private void Button_channel_2_Click(object sender, RoutedEventArgs e) { ButtonChannel(button_channel_2, 2); }

        private void Button_channel_3_Click(object sender, RoutedEventArgs e) { ButtonChannel(button_channel_3, 3); }

        private void Button_channel_4_Click(object sender, RoutedEventArgs e) { ButtonChannel(button_channel_4, 4); }

        private void Button_channel_5_Click(object sender, RoutedEventArgs e) { ButtonChannel(button_channel_5, 5); }

        private void Button_channel_6_Click(object sender, RoutedEventArgs e) { ButtonChannel(button_channel_6, 6); }

        private void Button_channel_7_Click(object sender, RoutedEventArgs e) { ButtonChannel(button_channel_7, 7); }

        private void Button_channel_8_Click(object sender, RoutedEventArgs e) { ButtonChannel(button_channel_8, 8); }


        private void Combobox_channel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change raised while IsInitialized is false leaves Set disabled.
            if(IsInitialized)
                button_set.IsEnabled = true;
        }

        private void Checkbox_settings_Click(object sender, RoutedEventArgs e)
        {
            // Any checkbox click enables Set, even if the value is later clicked back to what it
            // was.
            button_set.IsEnabled = true;
        }

        /// <summary>
        /// Writes every control back into Device.Configuration, turning SelectedIndex back into a
        /// 1-based channel, then disables Set and saves.
        /// </summary>
        private void Button_set_Click(object sender, RoutedEventArgs e)
        {
            Device.Configuration.Action_Channel[EnumEshelCalibration_Action.Mirror] = combobox_channel_mirror.SelectedIndex + 1;
            Device.Configuration.Action_Channel[EnumEshelCalibration_Action.Led] = combobox_channel_Led.SelectedIndex + 1;
            Device.Configuration.Action_Channel[EnumEshelCalibration_Action.Thorium] = combobox_channel_Thorium.SelectedIndex + 1;
            Device.Configuration.Action_Channel[EnumEshelCalibration_Action.Tungsten] = combobox_channel_Tungsten.SelectedIndex + 1;

            // IsChecked.Value throws if a checkbox is in the indeterminate (null) state.
            Device.Configuration.LightSource_Actions[ELightSource.Object][EnumEshelCalibration_Action.Mirror] = checkbox_mirror_object.IsChecked.Value;
            Device.Configuration.LightSource_Actions[ELightSource.Dark][EnumEshelCalibration_Action.Mirror] = checkbox_mirror_dark.IsChecked.Value;
            Device.Configuration.LightSource_Actions[ELightSource.Flat][EnumEshelCalibration_Action.Mirror] = checkbox_mirror_flat.IsChecked.Value;
            Device.Configuration.LightSource_Actions[ELightSource.Calibration][EnumEshelCalibration_Action.Mirror] = checkbox_mirror_calibration.IsChecked.Value;

            Device.Configuration.LightSource_Actions[ELightSource.Object][EnumEshelCalibration_Action.Led] = checkbox_led_object.IsChecked.Value;
            Device.Configuration.LightSource_Actions[ELightSource.Dark][EnumEshelCalibration_Action.Led] = checkbox_led_dark.IsChecked.Value;
            Device.Configuration.LightSource_Actions[ELightSource.Flat][EnumEshelCalibration_Action.Led] = checkbox_led_flat.IsChecked.Value;
            Device.Configuration.LightSource_Actions[ELightSource.Calibration][EnumEshelCalibration_Action.Led] = checkbox_led_calibration.IsChecked.Value;

            Device.Configuration.LightSource_Actions[ELightSource.Object][EnumEshelCalibration_Action.Thorium] = checkbox_thorium_object.IsChecked.Value;
            Device.Configuration.LightSource_Actions[ELightSource.Dark][EnumEshelCalibration_Action.Thorium] = checkbox_thorium_dark.IsChecked.Value;
            Device.Configuration.LightSource_Actions[ELightSource.Flat][EnumEshelCalibration_Action.Thorium] = checkbox_thorium_flat.IsChecked.Value;
            Device.Configuration.LightSource_Actions[ELightSource.Calibration][EnumEshelCalibration_Action.Thorium] = checkbox_thorium_calibration.IsChecked.Value;

            Device.Configuration.LightSource_Actions[ELightSource.Object][EnumEshelCalibration_Action.Tungsten] = checkbox_Tungsten_object.IsChecked.Value;
            Device.Configuration.LightSource_Actions[ELightSource.Dark][EnumEshelCalibration_Action.Tungsten] = checkbox_Tungsten_dark.IsChecked.Value;
            Device.Configuration.LightSource_Actions[ELightSource.Flat][EnumEshelCalibration_Action.Tungsten] = checkbox_Tungsten_flat.IsChecked.Value;
            Device.Configuration.LightSource_Actions[ELightSource.Calibration][EnumEshelCalibration_Action.Tungsten] = checkbox_Tungsten_calibration.IsChecked.Value;

            // Set stays disabled until the next combo or checkbox edit.
            button_set.IsEnabled = false;
            Device.SaveXml(1);
        }
    }
}
