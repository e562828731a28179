/*
 * Edits the light source held in a LightSourceSelectorParams that is bound as the control's
 * DataContext. The constructor fills the combo box once with every light source except Unknown,
 * and each item keeps its enum value in its own DataContext. SetSource then binds new parameters
 * and selects the matching item. When the user picks another entry, the value is written back into
 * the parameters and OnParamChanged is raised so listeners see the edit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MilaVio.Device.LightSourceSelector
{
    public partial class UC_LightSourceSelectorParams : UserControl, IUserControl_DeviceParams
    {
        public event EventHandler<IDeviceParams> OnParamChanged;

        /// <summary>
        /// This is null when no source is set or when the DataContext holds another type, so each
        /// handler checks it before touching the parameters.
        /// </summary>
        private LightSourceSelectorParams PARAMS
        {
            get { return DataContext as LightSourceSelectorParams; }
        }

        private bool m_isSequenceDefinition;

        public UC_LightSourceSelectorParams()
        {
            this.InitializeComponent();

            label_deviceName.Content = MilaVio.Resources.Localization.RallazoStrings.UCWT_ESHEL_ToolName;

            label_lightSource.Content = MilaVio.Resources.Localization.RallazoStrings.DeviceEshelCalibration_LightSource;

            combobox_lightsource.Items.Clear();
            // Unknown is skipped so it cannot be selected. The enum value travels in DataContext
            // because Content holds only the display name.
            foreach (ELightSource source in Enum.GetValues(typeof(ELightSource)))
            {
                if (source == ELightSource.Unknown)
                    continue;

                combobox_lightsource.Items.Add(new ComboBoxItem() { Content = new LightSource(source).Name(), DataContext = source });
            }
        }

        public void SetSource(IDeviceParams deviceParams, bool isSequenceDefinition = false)
        {
            DataContext = deviceParams;
            m_isSequenceDefinition = isSequenceDefinition;

            if (PARAMS == null)
                return;

            checkbox_isDefinedLightSource.IsChecked = PARAMS.IsDefined_LightSource;

            // Only the first matching item is selected. If none matches, for example when the
            // parameters hold Unknown, which has no item, the combo box keeps its previous
            // selection.
            foreach (ComboBoxItem item in combobox_lightsource.Items)
            {
                ELightSource source = (ELightSource)item.DataContext;
                if (PARAMS.LightSource == source)
                {
                    combobox_lightsource.SelectedItem = item;
                    break;
                }
            }
        }

        public void SetTarget(IDeviceParams param)
        {
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        private void NotifyParamChanged(object sender, IDeviceParams e)
        {
            if (OnParamChanged != null)
                OnParamChanged(sender, e);
        }

        public bool DisplayDeviceName
        {
            set
            {
                // The separator is hidden together with the name label, while the getter reads
                // only the label.
                label_deviceName.Visibility = separator_label.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
            get { return (label_deviceName.Visibility != Visibility.Collapsed); }
        }

        public bool DisplayDefineCheckBox
        {
            set { checkbox_isDefinedLightSource.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
            get { return (checkbox_isDefinedLightSource.Visibility != Visibility.Collapsed); }
        }

        public bool PreviewMode { set { } }

        private void textbox_angle_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private void Combobox_lightsource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PARAMS == null)
                return;

            ELightSource selsource = ELightSource.Unknown;
            if (combobox_lightsource.SelectedItem != null)
            {
                selsource = (ELightSource)((ComboBoxItem)combobox_lightsource.SelectedItem).DataContext;
                // Comparing first means that the SelectionChanged event raised when SetSource
                // assigns SelectedItem finds the value already equal and reports no change.
                if (PARAMS.LightSource != selsource)
                {
                    PARAMS.LightSource = selsource;
                    NotifyParamChanged(this, PARAMS);
                }
            }
        }

        private void Checkbox_isDefinedLightSource_Click(object sender, RoutedEventArgs e)
        {
            if (PARAMS == null)
                return;
        }
    }
}
