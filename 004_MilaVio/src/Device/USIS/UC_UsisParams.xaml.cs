/*
 * Edits the acquisition parameters of one USIS device. SetSource stores the UsisParams as
 * DataContext and builds one editor per writable acquisition property. SetTarget then pushes
 * target values into those editors by property name. Edits coming back from the editors go through
 * NotifyParamChanged to OnParamChanged listeners and to the global device context. RefreshUI
 * rebuilds every editor from scratch, and it runs again whenever DisplayDefineCheckBox is set.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Device.Common;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using USIS;
using USIS.Property;
using UsisControl;

namespace MilaVio.Device.USIS
{
    public partial class UC_UsisParams : UserControl, IUserControl_DeviceParams
    {
        /// <summary>
        /// Backs DisplayDefineCheckBox; while false, properties already defined in the acquisition
        /// sequence get disabled editors.
        /// </summary>
        private bool _display_define_checkbox = false;

        /// <summary>
        /// Null when DataContext is not a UsisParams, which makes RefreshUI and SetTarget return at
        /// once.
        /// </summary>
        public UsisParams USIS_PARAMS { get { return DataContext as UsisParams; } }

        // Result dictionary - which property is represented by wich control
        private Dictionary<string, UserControl> m_dicUcProperties
            = new Dictionary<string, UserControl>();

        #region CTOR, INIT, LOAD STRINGS, ...

        public UC_UsisParams()
        {
            InitializeComponent();
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            LoadStrings();
        }

        private void LoadStrings()
        {
        }

        #endregion CTOR, INIT, LOAD STRINGS, ...

        public void SetSource(IDeviceParams deviceParams, bool p_sequenceDef = false)
        {
            DataContext = deviceParams;

            RallazoDevice_USIS current_device = null;
            // When the device is not in the global context, the label falls back to the name of
            // its device type.
            if (RallazoDeviceContext.Instance.DEVICES.ContainsKey(USIS_PARAMS.DEVICE_ID))
                current_device = RallazoDeviceContext.Instance.DEVICES[USIS_PARAMS.DEVICE_ID] as RallazoDevice_USIS;

            label_deviceName.Content = current_device == null ? RallazoEnum<ERallazoDeviceType>.GetEnumName(USIS_PARAMS.DEVICE_ID.DeviceType) : current_device.Device.Name;
            RefreshUI();
        }

        public void SetTarget(IDeviceParams param)
        {
            // Targets for another device, or params that are not UsisParams, are ignored.
            UsisParams p = param as UsisParams;
            if (USIS_PARAMS == null || p == null) return;
            if (!USIS_PARAMS.DEVICE_ID.Equals(param.DEVICE_ID)) return;

            // Keys with no editor (properties that were not shown) are skipped, and only Value and
            // Enumerator types are forwarded.
            foreach (string key in p.Properties.Keys)
            {
                USIS_Property prop = p.Properties[key];
                if (m_dicUcProperties.ContainsKey(key))
                {
                    UserControl ucProp = m_dicUcProperties[key];
                    switch (prop.DataType)
                    {
                        case USIS_PropertyDataType.Value:
                            (ucProp as UC_DeviceParamDouble).SetTarget(prop);
                            break;

                        case USIS_PropertyDataType.Enumerator:
                            (ucProp as UC_DeviceParamCombo).SetTarget(prop);
                            break;
                    }
                }
            }
        }

        #region Events

        /// <summary>
        /// Forwards the parameter set as received.
        /// </summary>
        private void OnPropertyChanged(object sender, IDeviceParams e)
        {
            NotifyParamChanged(sender, e);
        }

        /// <summary>
        /// When the sender is an enumerator, its selected index is written back before the whole
        /// parameter set is reported. RefreshUI passes the control itself as sender, which only
        /// reports.
        /// </summary>
        private void OnComboSelectionChanged(object sender, int e)
        {
            if (sender is USIS_Enumerator)
                (sender as USIS_Enumerator).SelectedIndex = e;
            NotifyParamChanged(sender, USIS_PARAMS);
        }

        /// <summary>
        /// The sequence flag is written and reported only when it really changes, and the report
        /// carries null in place of the parameter set.
        /// </summary>
        private void OnDefineChanged(object sender, bool e)
        {
            if (sender is USIS_Enumerator)
            {
                var prop = sender as USIS_Enumerator;
                if (prop.IsDefinedInAcqusitionSequence != e)
                {
                    prop.IsDefinedInAcqusitionSequence = e;
                    NotifyParamChanged(sender, null);
                }
            }
            else if (sender is USIS_Value)
            {
                var prop = sender as USIS_Value;
                if (prop.IsDefinedInAcqusitionSequence != e)
                {
                    prop.IsDefinedInAcqusitionSequence = e;
                    NotifyParamChanged(sender, null);
                }
            }
        }

        /// <summary>
        /// Reports the whole UsisParams in place of the single property that changed.
        /// </summary>
        private void OnPropertyChanged(object sender, USIS_Property value)
        {
            NotifyParamChanged(sender, USIS_PARAMS);
        }

        #endregion Events

        #region Public access

        private void RefreshUI()
        {
            if (USIS_PARAMS == null)
                return;

            // Clears the map and the children before rebuilding; index gives each added editor its
            // own grid row.
            int index = 0;
            m_dicUcProperties.Clear();
            grid_properties.Children.Clear();

            foreach (USIS_Property p in USIS_PARAMS.Properties.Values)
            {
                // Just show writable property
                if (p.ParameterUsage.Contains(EUSIS_Usage.acquisition) && p.Writable)
                {
                    UserControl ctrl = null;
                    switch (p.DataType)
                    {
                        case USIS_PropertyDataType.Value:
                            {
                                USIS_Value val = p as USIS_Value;

                                // The define checkbox starts hidden and is set to the current flag
                                // only after the source and handlers are attached.
                                UC_DeviceParamDouble ucp_d = new UC_DeviceParamDouble()
                                {
                                    DisplayDefineCheckBox = false,
                                };
                                ucp_d.SetStrings(val.UiName, val.Unit);
                                ucp_d.SetSource(val);
                                ucp_d.ParamChanged += OnPropertyChanged;
                                ucp_d.SequenceDefineChanged += OnDefineChanged;
                                ucp_d.DisplayDefineCheckBox = DisplayDefineCheckBox;
                                ctrl = ucp_d;
                            }
                            break;

                        case USIS_PropertyDataType.Enumerator:
                            {
                                var enumerator = p as USIS_Enumerator;
                                var ucEnum = new UC_DeviceParamCombo();
                                ucEnum.SetSource(enumerator);
                                ucEnum.SelectionChanged += OnComboSelectionChanged;
                                ucEnum.SequenceDefineChanged += OnDefineChanged;
                                ucEnum.DisplayDefineCheckBox = DisplayDefineCheckBox;
                                ctrl = ucEnum;
                                // Reporting the current selection here means every refresh raises
                                // one change notification per enumerator.
                                OnComboSelectionChanged(this, enumerator.SelectedIndex);
                            }
                            break;
                    }

                    if (ctrl != null)
                    {
                        // A property defined in the sequence gets a disabled editor while the
                        // checkbox is hidden; once the checkbox is shown, every editor is enabled.
                        if (p.IsDefinedInAcqusitionSequence && !_display_define_checkbox)
                            ctrl.IsEnabled = false;
                        else
                            ctrl.IsEnabled = true;

                        grid_properties.RowDefinitions.Add(new RowDefinition());
                        Grid.SetRow(ctrl, index++);

                        // Keyed by property name; Dictionary.Add throws if two properties share a
                        // name.
                        m_dicUcProperties.Add(p.Name, ctrl);
                        grid_properties.Children.Add(ctrl);
                    }
                }
            }
        }

        public bool DisplayDeviceName
        {
            get { return label_deviceName.Visibility != Visibility.Collapsed; }
            set
            {
                // The label and its separator are shown or collapsed together, and the getter
                // reads the label alone.
                label_deviceName.Visibility = separator_label.Visibility = (value ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        public bool DisplayDefineCheckBox
        {
            get
            {
                return _display_define_checkbox;
            }
            set
            {
                // RefreshUI already applies the new flag to the rebuilt editors; the loop then
                // sets it again on each one.
                _display_define_checkbox = value;
                RefreshUI();

                foreach (var item in grid_properties.Children)
                {
                    if (item is UC_DeviceParamCombo)
                        (item as UC_DeviceParamCombo).DisplayDefineCheckBox = _display_define_checkbox;
                    else if (item is UC_DeviceParamDouble)
                        (item as UC_DeviceParamDouble).DisplayDefineCheckBox = _display_define_checkbox;
                }
            }
        }

        public bool PreviewMode
        {
            set
            {
            }
        }

        #endregion Public access

        public event EventHandler<IDeviceParams> OnParamChanged;

        private void NotifyParamChanged(object sender, IDeviceParams e)
        {
            // Local listeners are raised first, and then the global context is always told, even
            // when e is null.
            if (OnParamChanged != null)
                OnParamChanged(sender, e);

            RallazoDeviceContext.Instance.NotifyDeviceTargetParametersChanged(this, e);
        }
    }
}
