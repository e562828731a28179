namespace MilaVio.Device.FilterWheel
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using MilaVio.Resources.Localization;

    /// <summary>
    /// Interaction logic for UC_FilterWheelParams.xaml
    /// </summary>
    public partial class UC_FilterWheelParams : UserControl, IUserControl_DeviceParams
    {
        /// <summary>
        /// Incoming param is containing sequence defined parameter
        /// </summary>            
        private bool m_isSequenceDefinition = false;

        /// <summary>
        /// Current parameter
        /// </summary>
        private FilterWheelParams PARAMS { get { return this.DataContext as FilterWheelParams; } }

        /// <summary>
        /// Trigger this class to use given information
        /// </summary>
        public void SetSource(IDeviceParams deviceParams, bool isSequenceDefinition = false)
        {
            // The data context is set first, because PARAMS reads it back from there.
            DataContext = deviceParams;
            m_isSequenceDefinition = isSequenceDefinition;

            if (PARAMS == null) return;

            textbox_filter.Text = PARAMS.FILTER.ToString();
            checkbox_isDefinedFilter.IsChecked = PARAMS.IsDefined_Filter;

            // The text box can only be edited while the slot is marked defined.
            textbox_filter.IsEnabled = PARAMS.IsDefined_Filter;
        }

        /// <summary>
        /// Get current source. Do nothing in this case, all change in this UC provoke direct modification of current object
        /// </summary>
        public void SetTarget(IDeviceParams param)
        {
        }

        /// <summary>
        /// Notify parameter changed
        /// </summary>
        public event EventHandler<IDeviceParams> OnParamChanged;

        /// <summary>
        /// Default constructor
        /// </summary>
        public UC_FilterWheelParams()
        {
            InitializeComponent();
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        private void NotifyParamChanged(object sender, IDeviceParams e)
        {
            OnParamChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Show or hide the device name label
        /// </summary>
        public bool DisplayDeviceName
        {
            get
            {
                return !(label_deviceName.Visibility == Visibility.Collapsed);
            }
            set
            {
                label_deviceName.Visibility = separator_label.Visibility =
                  value == true ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Show or hide the 'defined' check box
        /// </summary>
        public bool DisplayDefineCheckBox
        {
            get
            {
                return !(checkbox_isDefinedFilter.Visibility == Visibility.Collapsed);
            }
            set
            {
                checkbox_isDefinedFilter.Visibility = value == true ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// set or not preview mode parameters
        /// </summary>
        public bool PreviewMode { set { } }

        private void textbox_filter_KeyUp(object sender, KeyEventArgs e)
        {
            var newValue = textbox_filter.Text;
            // The handler runs on every key release; an unchanged value returns early so nothing
            // is notified.
            if (PARAMS.FILTER.ToString() == newValue)
                return;

            int value;
            if (int.TryParse(newValue, out value))
            {
                // Invalid text is shown in red and the stored slot keeps its previous value.
                textbox_filter.Foreground = Brushes.Black;
                PARAMS.FILTER = value;
                NotifyParamChanged(this, PARAMS);
            }
            else
            {
                textbox_filter.Foreground = Brushes.Red;
            }
        }

        private void checkbox_isDefinedFilter_Checked(object sender, RoutedEventArgs e)
        {
            // condition to avoid useless modification of current object
            if (PARAMS == null) return;
            // Reading .Value assumes the check box is never in the indeterminate state.
            if (PARAMS.IsDefined_Filter == checkbox_isDefinedFilter.IsChecked.Value) return;

            PARAMS.IsDefined_Filter = checkbox_isDefinedFilter.IsChecked.Value;
            textbox_filter.IsEnabled = PARAMS.IsDefined_Filter;
            // This change is notified with null as the argument, unlike the slot edit, which
            // passes PARAMS.
            NotifyParamChanged(this, null);
        }
    }
}
