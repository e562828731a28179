/*
 * A WPF panel for a calibration device with eight switchable channels. It shows the on/off state
 * of each channel as a button colour, and lets the user map four actions (mirror, LED, thorium,
 * tungsten) to channels and choose which light-source types each action is used for. SetSource
 * hands over the device: Refresh fills every control from the device's ChannelsState and
 * Configuration. OnDeviceUpdated repaints the buttons when the device reports new channel states,
 * using ButtonStatus as a cache. Editing a combo box or checkbox enables the Set button, whose
 * handler writes the controls back into Configuration and calls SaveXml.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Resources.Localization;
using System.Windows.Media;
using System.Windows.Threading;

namespace MilaVio.Device.eShelCalibration.eShelPF0012
{
    /// <summary>
    /// UserControl_eShelCalibration.xaml 的交互逻辑
    /// </summary>
    public partial class UserControl_eShelCalibration : UserControl
    {
        #region 设备
        /// <summary>
        /// Assigned only in SetSource; Refresh, the device-update handler and every click handler
        /// dereference it, so SetSource is expected to run before they fire.
        /// </summary>
        private RallazoDevice_eShelCalibration_PF0012 Device { get; set; }
        #endregion
        /// <summary>
        /// Holds the button's look-and-feel default, used as the "off" colour. ButtonChannel
        /// compares a button's Background by reference against this brush to decide whether the
        /// channel is currently off, so the background doubles as channel state.
        /// </summary>
        private Brush m_button_background_disabled;
        private Brush m_button_background_enabled = Brushes.LightGreen;
        /// <summary>
        /// The eight channel states last painted onto the buttons, index 0 being channel 1;
        /// OnDeviceUpdated compares against it to skip repaints when nothing changed.
        /// </summary>
        private Boolean[] ButtonStatus = new Boolean[8];

        #region Constructor
        public UserControl_eShelCalibration()
        {
            InitializeComponent();
            LoadStrings();
            // Must come after InitializeComponent, which creates button_channel_1, and before any
            // repaint, so the captured brush is the unmodified default.
            m_button_background_disabled = button_channel_1.Background;

            combobox_channel_mirror.Items.Clear();
            combobox_channel_Led.Items.Clear();
            combobox_channel_Thorium.Items.Clear();
            combobox_channel_Tungsten.Items.Clear();
            // Items are the integers 1 to 8, so a combo box's SelectedIndex is always its channel
            // number minus one; index 2 means channel 3.
            for(int i = 1;i < 9; i++)
            {
                combobox_channel_mirror.Items.Add(i);
                combobox_channel_Led.Items.Add(i);
                combobox_channel_Thorium.Items.Add(i);
                combobox_channel_Tungsten.Items.Add(i);
            }
            // Placeholder mapping (mirror 1, LED 2, thorium 3, tungsten 4) shown until SetSource
            // calls Refresh and loads the device's stored mapping.
            combobox_channel_mirror.SelectedIndex = 0;
            combobox_channel_Led.SelectedIndex = 1;
            combobox_channel_Thorium.SelectedIndex = 2;
            combobox_channel_Tungsten.SelectedIndex = 3;
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // Subscribes to an application-wide event that fires for every device; OnDeviceUpdated
            // filters out other device types.
            RallazoDeviceContext.Instance.OnDeviceUpdated += new DeviceEventHandler(OnDeviceUpdated);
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
        #endregion

        #region 设备
        /// <summary>
        /// Stores the device and immediately loads its channel states and configuration into the
        /// controls.
        /// </summary>
        public void SetSource(RallazoDevice_eShelCalibration_PF0012 source)
        {
            this.Device = source;
            Refresh();
        }

        private void Refresh()
        {
            EnableButton(this.Device.ChannelsState);
            // Action_Channel holds 1-based channel numbers, so 1 is subtracted to get the combo
            // box index; a stored 4 selects the fourth item.
            combobox_channel_mirror.SelectedIndex = this.Device.Configuration.Action_Channel[EnumEshelCalibration_Action.Mirror] - 1;
            combobox_channel_Led.SelectedIndex = this.Device.Configuration.Action_Channel[EnumEshelCalibration_Action.Led] - 1;
            combobox_channel_Thorium.SelectedIndex = this.Device.Configuration.Action_Channel[EnumEshelCalibration_Action.Thorium] - 1;
            combobox_channel_Tungsten.SelectedIndex = this.Device.Configuration.Action_Channel[EnumEshelCalibration_Action.Tungsten] - 1;

            // LightSource_Actions is indexed by light source first, then action; each group of
            // four lines fills one action's row across the Object, Dark, Flat and Calibration
            // columns.
            checkbox_mirror_object.IsChecked = this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Object][EnumEshelCalibration_Action.Mirror];
            checkbox_mirror_dark.IsChecked = this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Dark][EnumEshelCalibration_Action.Mirror];
            checkbox_mirror_flat.IsChecked = this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Flat][EnumEshelCalibration_Action.Mirror];
            checkbox_mirror_calibration.IsChecked = this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Calibration][EnumEshelCalibration_Action.Mirror];

            checkbox_led_object.IsChecked = this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Object][EnumEshelCalibration_Action.Led];
            checkbox_led_dark.IsChecked = this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Dark][EnumEshelCalibration_Action.Led];
            checkbox_led_flat.IsChecked = this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Flat][EnumEshelCalibration_Action.Led];
            checkbox_led_calibration.IsChecked = this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Calibration][EnumEshelCalibration_Action.Led];

            checkbox_thorium_object.IsChecked = this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Object][EnumEshelCalibration_Action.Thorium];
            checkbox_thorium_dark.IsChecked = this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Dark][EnumEshelCalibration_Action.Thorium];
            checkbox_thorium_flat.IsChecked = this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Flat][EnumEshelCalibration_Action.Thorium];
            checkbox_thorium_calibration.IsChecked = this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Calibration][EnumEshelCalibration_Action.Thorium];

            checkbox_Tungsten_object.IsChecked = this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Object][EnumEshelCalibration_Action.Tungsten];
            checkbox_Tungsten_dark.IsChecked = this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Dark][EnumEshelCalibration_Action.Tungsten];
            checkbox_Tungsten_flat.IsChecked = this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Flat][EnumEshelCalibration_Action.Tungsten];
            checkbox_Tungsten_calibration.IsChecked = this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Calibration][EnumEshelCalibration_Action.Tungsten];
        }

        private void OnDeviceUpdated(object sender, DeviceEventArgs e)
        {
            // The event is shared by all device types, so anything other than this calibration
            // device is ignored.
            if (e.DEVICE_TYPE != ERallazoDeviceType.eShelCalibration)
                return;

            // Scans the eight cached states against the device's current ones and repaints all
            // buttons at the first difference, then stops; for a cache of [on, off, …] and a
            // device state of [on, on, …] the repaint happens at i = 1, once per event.
            for (int i = 0; i < 8; i++)
            {
                if (ButtonStatus[i] != this.Device.ChannelsState[i])
                {
                    EnableButton(this.Device.ChannelsState);
                    break;
                }
            }
        }

        private void EnableButton(Boolean[] buttons)
        {
            // Copies into the cache before painting, so the next OnDeviceUpdated compares against
            // what is on screen. The copy needs at most eight entries and the reads below need at
            // least eight, so the array must hold exactly eight.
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
            // A button showing the "off" brush is treated as off, so the click requests on, and
            // vice versa.
            bool value = button.Background == this.m_button_background_disabled;
            // The channel number passed to the device is 1-based. If the device refuses the
            // change, the button keeps its colour.
            if (!this.Device.SetChannel(channel, value))
                return;
            // Only the button is repainted here; ButtonStatus is not touched, so the next
            // OnDeviceUpdated repaints from ChannelsState if it differs from the cache.
            button.Background = value ? m_button_background_enabled : m_button_background_disabled;
        }

        /// <summary>
        /// Each channel button handler passes its own button and its 1-based channel number to
        /// ButtonChannel.
        /// </summary>
        private void Button_channel_1_Click(object sender, RoutedEventArgs e)
        {
            ButtonChannel(this.button_channel_1, 1);
        }

        private void Button_channel_2_Click(object sender, RoutedEventArgs e)
        {
            ButtonChannel(this.button_channel_2, 2);
        }

        private void Button_channel_3_Click(object sender, RoutedEventArgs e)
        {
            ButtonChannel(this.button_channel_3, 3);
        }

        private void Button_channel_4_Click(object sender, RoutedEventArgs e)
        {
            ButtonChannel(this.button_channel_4, 4);
        }

        private void Button_channel_5_Click(object sender, RoutedEventArgs e)
        {
            ButtonChannel(this.button_channel_5, 5);
        }

        private void Button_channel_6_Click(object sender, RoutedEventArgs e)
        {
            ButtonChannel(this.button_channel_6, 6);
        }

        private void Button_channel_7_Click(object sender, RoutedEventArgs e)
        {
            ButtonChannel(this.button_channel_7, 7);
        }

        private void Button_channel_8_Click(object sender, RoutedEventArgs e)
        {
            ButtonChannel(this.button_channel_8, 8);
        }

        private void Combobox_channel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised before the control reports IsInitialized, such as while its
            // XAML loads, are ignored so they do not count as user edits.
            if (!IsInitialized)
                return;

            // Any later selection change marks the settings as edited by enabling Set.
            button_set.IsEnabled = true;

        }

        private void Checkbox_settings_Click(object sender, RoutedEventArgs e)
        {
            // Any click on a settings checkbox marks the settings as edited, whether it checks or
            // unchecks the box.
            button_set.IsEnabled = true;
        }

        private void Button_set_Click(object sender, RoutedEventArgs e)
        {
            // Reverses the mapping used in Refresh: combo box index plus one gives the stored
            // channel, so index 0 is saved as channel 1.
            this.Device.Configuration.Action_Channel[EnumEshelCalibration_Action.Mirror] = combobox_channel_mirror.SelectedIndex + 1;
            this.Device.Configuration.Action_Channel[EnumEshelCalibration_Action.Led] = combobox_channel_Led.SelectedIndex + 1;
            this.Device.Configuration.Action_Channel[EnumEshelCalibration_Action.Thorium] = combobox_channel_Thorium.SelectedIndex + 1;
            this.Device.Configuration.Action_Channel[EnumEshelCalibration_Action.Tungsten] = combobox_channel_Tungsten.SelectedIndex + 1;

            // IsChecked.Value throws InvalidOperationException if a checkbox is in the
            // indeterminate (null) state, so these checkboxes are expected to stay two-state.
            this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Object][EnumEshelCalibration_Action.Mirror] = checkbox_mirror_object.IsChecked.Value;
            this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Dark][EnumEshelCalibration_Action.Mirror] = checkbox_mirror_dark.IsChecked.Value;
            this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Flat][EnumEshelCalibration_Action.Mirror] = checkbox_mirror_flat.IsChecked.Value;
            this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Calibration][EnumEshelCalibration_Action.Mirror] = checkbox_mirror_calibration.IsChecked.Value;

            this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Object][EnumEshelCalibration_Action.Led] = checkbox_led_object.IsChecked.Value;
            this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Dark][EnumEshelCalibration_Action.Led] = checkbox_led_dark.IsChecked.Value;
            this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Flat][EnumEshelCalibration_Action.Led] = checkbox_led_flat.IsChecked.Value;
            this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Calibration][EnumEshelCalibration_Action.Led] = checkbox_led_calibration.IsChecked.Value;

            this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Object][EnumEshelCalibration_Action.Thorium] = checkbox_thorium_object.IsChecked.Value;
            this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Dark][EnumEshelCalibration_Action.Thorium] = checkbox_thorium_dark.IsChecked.Value;
            this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Flat][EnumEshelCalibration_Action.Thorium] = checkbox_thorium_flat.IsChecked.Value;
            this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Calibration][EnumEshelCalibration_Action.Thorium] = checkbox_thorium_calibration.IsChecked.Value;

            this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Object][EnumEshelCalibration_Action.Tungsten] = checkbox_Tungsten_object.IsChecked.Value;
            this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Dark][EnumEshelCalibration_Action.Tungsten] = checkbox_Tungsten_dark.IsChecked.Value;
            this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Flat][EnumEshelCalibration_Action.Tungsten] = checkbox_Tungsten_flat.IsChecked.Value;
            this.Device.Configuration.LightSource_Actions[eShelCalibration_LightSource.Calibration][EnumEshelCalibration_Action.Tungsten] = checkbox_Tungsten_calibration.IsChecked.Value;

            // Set stays disabled until the next combo box or checkbox edit enables it again.
            button_set.IsEnabled = false;

            // Saving comes last, after every field of Configuration has been written, so the saved
            // file holds the complete new mapping.
            this.Device.SaveXml();
        }
        #endregion
    }
}
