/*
 * Edits one SequenceItem taken from DataContext by handing its device parameter dictionary to the
 * nested ucDevicesSettings control. Parameter and device change events from that control are
 * raised again to this control's subscribers, and target parameter changes from the device context
 * are passed into it. The Show properties only pass display flags through to the nested control or
 * toggle the add/remove button.
 */
using System;
using System.Windows.Controls;
using MilaVio.Device;

namespace MilaVio.Sequence
{
    /// <summary>
    ///   Logique d'interaction pour UserControl_SequenceItem.xaml
    /// </summary>
    public partial class UserControl_SequenceItem : UserControl
    {
        public event EventHandler<IDeviceParams> OnParamChanged;

        public event EventHandler OnDeviceChanged;


        /// <summary>
        /// Null when DataContext is not a SequenceItem; the handlers below treat that as having no
        /// item.
        /// </summary>
        private SequenceItem SEQUENCE_ITEM
        {
            get
            {
                return DataContext as SequenceItem;
            }
        }

        public UserControl_SequenceItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When the control is initialized, it wires the nested control's events to the relays and
        /// subscribes to the shared device context.
        /// </summary>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            ucDevicesSettings.OnDeviceChanged += NotifyDeviceChanged;
            ucDevicesSettings.OnParamChanged += NotifyParamChanged;
            RallazoDeviceContext.Instance.OnDeviceTargetParametersChanged += OnDeviceTargetParametersChanged;

        }

        /// <summary>
        /// Each DataContext change rebinds the nested control to the new item's DicDeviceParams, or
        /// to null.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {

            if (SEQUENCE_ITEM != null)
            {
                ucDevicesSettings.DataContext = SEQUENCE_ITEM.DicDeviceParams; 
            }
            else
            {
                ucDevicesSettings.DataContext = null;
            }

            UpdateUI();

        }

        public bool ShowDeviceLabel
        {
            get
            {
                return ucDevicesSettings.ShowDeviceLabel;

            }
            set
            {
                ucDevicesSettings.ShowDeviceLabel = value;
            }
        }

        public bool ShowDefineCheckBox
        {
            get
            {
                return ucDevicesSettings.ShowDefineCheckBox;

            }
            set
            {
                ucDevicesSettings.ShowDefineCheckBox = value;
            }
        }

        public bool ShowDeviceSelection
        {
            get
            {
                // Reports true only for Visible; Hidden and Collapsed both read as false.
                return button_AddRemoveDevice.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                button_AddRemoveDevice.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }


        public void UpdateUI()
        {
        }

        /// <summary>
        /// Raised again with the nested control as the source, not this control.
        /// </summary>
        private void NotifyParamChanged(object source, IDeviceParams e)
        {
            if (OnParamChanged != null)
                OnParamChanged(source, e);
        }
        private void NotifyDeviceChanged(object source, EventArgs e)
        {
            if (OnDeviceChanged != null)
                OnDeviceChanged(source, e);
        }
        #region sur changement

        private void button_AddRemoveDevice_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ucDevicesSettings.AddRemoveDevice();

        }



        #endregion
        #region association device - ui
        private void OnDeviceTargetParametersChanged(object sender, IDeviceParams device_parameters)
        {
            // Observation items ignore target parameter changes, and so does a control without an
            // item.
            if (SEQUENCE_ITEM == null || SEQUENCE_ITEM.PILOT_TYPE == EnumAcqSourceUserType.Observation) return;

            ucDevicesSettings.UpdateTargetParameters(device_parameters);
        }
        #endregion
    }
}
