/*
 * Edits the light source of an eShelCalibrationParams held as the control's DataContext. The
 * constructor fills the combo box with one item per light source except Unknown; each item carries
 * its enum value in DataContext and its localized name as content. SetSource binds the params,
 * copies the defined flag to the checkbox and selects the matching item. A user change in the
 * combo box writes the new source back into the params and raises OnParamChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MilaVio.Resources.Localization;

namespace MilaVio.Device.eShelCalibration
{
    /// <summary>
    /// Interaction logic for UC_eShelCalibrationParams.xaml
    /// </summary>
    public partial class UC_eShelCalibrationParams : UserControl, IUserControl_DeviceParams
    {
        public event EventHandler OnParamChanged;

        private bool m_isSequenceDefinition;
        /// <summary>
        /// This is null whenever the DataContext is missing or is another params type, and
        /// SetSource and the selection handler check for that before using it.
        /// </summary>
        private eShelCalibrationParams PARAMS
        {
            get
            {
                return DataContext as eShelCalibrationParams;
            }
        }

        public UC_eShelCalibrationParams()
        {
            InitializeComponent();
            label_deviceName.Content = RallazoStrings.UCWT_ESHEL_ToolName;
            label_lightSource.Content = RallazoStrings.DeviceEshelCalibration_LightSource;

            combobox_lightsource.Items.Clear();

            foreach (eShelCalibration_LightSource source in Enum.GetValues(typeof(eShelCalibration_LightSource)))
            {
                // Unknown is left out, so it can never be picked from the list.
                if (source == eShelCalibration_LightSource.Unknown) continue;
                combobox_lightsource.Items.Add(new ComboBoxItem() { Content = new RallazoEshelCalibration_LightSource(source).Name(), DataContext = source });
            }
        }

        /// <summary>
        /// DataContext is replaced before the null check, so a params object of another type still
        /// replaces the previous binding while the checkbox and combo selection keep their old
        /// state.
        /// </summary>
        public void SetSource(IDeviceParams deviceParams, bool isSequenceDefinition)
        {
            DataContext = deviceParams;
            m_isSequenceDefinition = isSequenceDefinition;
            if (PARAMS == null) return;

            checkbox_isDefinedLightSource.IsChecked = PARAMS.IsDefined_LightSource;

            foreach (ComboBoxItem item in combobox_lightsource.Items)
            {
                eShelCalibration_LightSource source = (eShelCalibration_LightSource)item.DataContext;
                // If no item matches, as with Unknown, the previous selection stays. If the
                // selection handler runs for this change, it finds the params already holding this
                // source and raises no OnParamChanged.
                if (PARAMS.LightSource == source)
                {
                    combobox_lightsource.SelectedItem = item;
                    break;
                }
            }
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        private void NotifyParamChanged(object sender, EventArgs e)
        {
            if (OnParamChanged != null)
            {
                OnParamChanged.Invoke(sender, e);
            }
        }

        public bool DisplayDeviceName
        {
            get
            {
                return label_deviceName.Visibility != Visibility.Collapsed;
            }
            set
            {
                // One setter drives both the name label and its separator, while the getter reads
                // only the label.
                label_deviceName.Visibility = separator_label.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool DisplayDefineCheckBox
        {
            get { return checkbox_isDefinedLightSource.Visibility != Visibility.Collapsed; }
            set { checkbox_isDefinedLightSource.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool PreviewMode
        {
            set
            {
            }
        }

        private void textbox_angle_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private void Combobox_lightsource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PARAMS == null) return;
            eShelCalibration_LightSource source = eShelCalibration_LightSource.Unknown;
            // A cleared selection leaves the params untouched, and a new selection notifies
            // listeners only when the value actually differs from the stored one.
            if (combobox_lightsource.SelectedItem != null)
            {
                source = (eShelCalibration_LightSource)((ComboBoxItem)combobox_lightsource.SelectedItem).DataContext;

                if (PARAMS.LightSource != source)
                {
                    PARAMS.LightSource = source;
                    NotifyParamChanged(this, new EventArgs());
                }
            }
        }

        private void Checkbox_isDefinedLightSource_Click(object sender, RoutedEventArgs e)
        {
            eShelCalibrationParams device = PARAMS;
        }
    }
}
