/*
 * WPF panel that shows one parameter editor per device for the DevicesParametersDictionary set as
 * its DataContext. When the DataContext changes, the OnChanged subscription moves to the new
 * dictionary and SyncUI runs. SyncUI adds an editor for each new identifier, pushes the current
 * parameters into every editor, and removes editors whose identifier is gone. DeviceUC and the
 * list box items are kept in step. Parameter edits in child editors are forwarded as
 * OnParamChanged, and device-list changes, from the dictionary or from the add/remove dialog,
 * raise OnDeviceChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using MilaVio.Common.Log;
using MilaVio.Device.Camera;
using MilaVio.Device.FilterWheel;
using MilaVio.Device.LightSourceSelector;
using MilaVio.Device.Rotator;
using MilaVio.Device.USIS;
using MilaVio.Resources.Localization;

namespace MilaVio.Device
{
    /// <summary>
    /// Logique d'interaction pour UserControl_DeviceSettings.xaml
    /// </summary>
    public partial class UserControl_DeviceSettings : UserControl
    {
        /// <summary>
        /// The dictionary whose OnChanged currently has this control's handler, remembered so the
        /// handler can be detached when the DataContext changes.
        /// </summary>
        private DevicesParametersDictionary OldDeviceParameters = null;
        /// <summary>
        /// One delegate stored in a field and used for both += and -=.
        /// </summary>
        private EventHandler _ehDeviceChanged;
        public event EventHandler OnDeviceChanged;                          // Déclenché si la configuration des appareils a changé
        public event EventHandler<IDeviceParams> OnParamChanged;            // Déclenché si la configution de la camera a changé

        /// <summary>
        /// A direct cast, so a DataContext of any other type throws InvalidCastException here.
        /// </summary>
        private DevicesParametersDictionary DeviceParameters
        {
            get { return (DevicesParametersDictionary)DataContext; }
        }

        /// <summary>
        /// Maps each identifier to its editor, which is also an item of listbox_settings.
        /// </summary>
        Dictionary<DeviceIdentifier, IUserControl_DeviceParams> DeviceUC = new Dictionary<DeviceIdentifier, IUserControl_DeviceParams>();

        private bool m_showDeviceLabel = true;
        private bool m_showDefineCheckBox;


        public UserControl_DeviceSettings()
        {
            _ehDeviceChanged = new EventHandler(OnDeviceListChanged);

            InitializeComponent();

            // Starts with an empty dictionary, so SyncUI creates no editors until a populated
            // dictionary is assigned.
            DataContext = new DevicesParametersDictionary();
            listbox_settings.Items.Clear();
            SyncUI();
        }

        #region ShowDeviceLabels
        public bool ShowDeviceLabel
        {
            get
            {
                return m_showDeviceLabel;
            }
            set
            {
                m_showDeviceLabel = value;
                // Before initialisation only the flag is stored. SyncUI applies it to each editor
                // it creates later.
                if (IsInitialized)
                    foreach (object item in listbox_settings.Items)
                        (item as IUserControl_DeviceParams).DisplayDeviceName = value;
            }
        }
        #endregion

        #region ShowDefineCheckBox
        public bool ShowDefineCheckBox
        {
            get
            {
                return m_showDefineCheckBox;
            }
            set
            {
                m_showDefineCheckBox = value;
                if (IsInitialized)
                    foreach (object item in listbox_settings.Items)
                        (item as IUserControl_DeviceParams).DisplayDefineCheckBox = value;
            }
        }
        #endregion

        #region Mode RUN
        public bool PreviewMode
        {
            set
            {
                if (!IsInitialized || DeviceParameters == null)
                    return;

                // The loop runs over an array copy of the items. Items that do not implement the
                // editor interface are skipped.
                object[] devices = new object[listbox_settings.Items.Count];
                listbox_settings.Items.CopyTo(devices, 0);
                foreach (object obj in devices)
                {
                    IUserControl_DeviceParams device_param = obj as IUserControl_DeviceParams;
                    if (device_param != null)
                        device_param.PreviewMode = value;
                }
            }
        }
        #endregion

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detach from the previous dictionary before attaching to the new one, so the old
            // dictionary's changes no longer reach this control.
            if (OldDeviceParameters != null)
                OldDeviceParameters.OnChanged -= _ehDeviceChanged;

            if (DeviceParameters != null)
            {
                DeviceParameters.OnChanged += _ehDeviceChanged;
                OldDeviceParameters = DeviceParameters;
            }
            // A null DataContext leaves no new subscription, and SyncUI then returns at once.
            SyncUI();
        }

        private void OnDeviceListChanged(object source, EventArgs e)
        {
            SyncUI();
            // Runs after the list box matches the new device set, so OnDeviceChanged listeners see
            // the updated editors.
            NotifyDeviceChanged(this, new EventArgs());
        }

        public void NotifyDeviceChanged(Object sender, EventArgs e)
        {
            if (OnDeviceChanged != null)
                OnDeviceChanged(sender, e);
        }

        private void NotifyParamChanged(Object sender, IDeviceParams e)
        {
            if (OnParamChanged != null)
                OnParamChanged(sender, e);
        }

        public void SyncUI()
        {
            // Does nothing until InitializeComponent has run and a dictionary is set.
            if (!this.IsInitialized || this.DeviceParameters == null)
                return;

            //  Les devices dont on a une représnétation UI ( list DeviceUC), mais qui ne sont plus dans les définis pour cette séquence ==> delete
            //  Les deviuces qui sont dans les paramètres ( Dictionary DicDeviceParams) mais dont on a pas de représnétation UI ==> add
            //  Met à jout UI des autres

            //  Ajoute les nouveaux devices
            foreach (DeviceIdentifier id in DeviceParameters.Keys)
            {
                UserControl uci;
                // Only identifiers without an editor get one. New editors take the current label
                // and checkbox flags and forward their parameter changes.
                if (!DeviceUC.ContainsKey(id))
                    if (CreateParamCtrl(id, out uci))
                    {
                        (uci as IUserControl_DeviceParams).DisplayDeviceName = m_showDeviceLabel;
                        (uci as IUserControl_DeviceParams).DisplayDefineCheckBox = m_showDefineCheckBox;
                        (uci as IUserControl_DeviceParams).OnParamChanged += new EventHandler<IDeviceParams>(NotifyParamChanged);
                        DeviceUC.Add(id, uci as IUserControl_DeviceParams);
                        listbox_settings.Items.Add(uci);
                    }

                // Reached for device types CreateParamCtrl cannot handle. The error is logged on
                // every SyncUI call while such a device stays in the dictionary.
                if (!DeviceUC.ContainsKey(id))
                    RallazoLogger.LogError(RallazoStrings.UC_DeviceSettings_UnknowDevice, LogLevel.Basic);
                else
                {
                    IUserControl_DeviceParams damuc_dp = DeviceUC[id];
                    IDeviceParams dp = DeviceParameters[id];
                    if (damuc_dp == null)
                        damuc_dp = null;

                    // Every editor gets the dictionary's current object, so a replaced entry
                    // reaches the UI. A newly created editor gets SetSource a second time, after
                    // the call in CreateParamCtrl.
                    damuc_dp.SetSource(dp);
                }
            }

            // Supprime les devices qui n'existent plus
            foreach (DeviceIdentifier id in DeviceUC.Keys.ToList<DeviceIdentifier>() )
            {
                // Editors are removed from both the list box and DeviceUC. The keys are copied
                // with ToList so DeviceUC can change during the loop.
                if (!DeviceParameters.ContainsKey(id))
                {
                    listbox_settings.Items.Remove(DeviceUC[id]);
                    DeviceUC.Remove(id);
                }
            }
        }

        /// <summary>
        /// Each handled type gets its own editor, already bound to its parameters. Other types
        /// return false with an empty UserControl, which SyncUI discards.
        /// </summary>
        public bool CreateParamCtrl(DeviceIdentifier device_id, out UserControl p_outCtrl)
        {
            switch (device_id.DeviceType)
            {
                case ERallazoDeviceType.Camera:
                    p_outCtrl = new UserControl_CameraParams();
                    (p_outCtrl as UserControl_CameraParams).SetSource(DeviceParameters[device_id]);
                    return true;
                case ERallazoDeviceType.Rotator:
                    p_outCtrl = new UserControl_RotatorParams();
                    (p_outCtrl as UserControl_RotatorParams).SetSource(DeviceParameters[device_id]);
                    return true;
                case ERallazoDeviceType.FilterWheel:
                    p_outCtrl = new UC_FilterWheelParams();
                    (p_outCtrl as UC_FilterWheelParams).SetSource(DeviceParameters[device_id]);
                    return true;
                case ERallazoDeviceType.LightSource:
                    p_outCtrl = new UC_LightSourceSelectorParams();
                    (p_outCtrl as UC_LightSourceSelectorParams).SetSource(DeviceParameters[device_id]);
                    return true;
                case ERallazoDeviceType.Usis:
                    p_outCtrl = new UC_UsisParams();
                    (p_outCtrl as UC_UsisParams).SetSource(DeviceParameters[device_id]);
                    return true;

            }

            p_outCtrl = new UserControl();
            return false;
        }

        public void AddRemoveDevice()
        {
            // The dialog opens with the current identifiers. The dictionary changes only when the
            // dialog result is true.
            Window_deviceList dialog = new Window_deviceList(DeviceParameters.Keys.ToList<DeviceIdentifier>());
            if (dialog.ShowDialog().Value)
            {
                List<DeviceIdentifier> lst_selected = dialog.GetSelectedList();
                // While this dictionary is the subscribed DataContext, UpdateDeviceIds also raises
                // OnChanged into OnDeviceListChanged, so SyncUI and OnDeviceChanged run once for
                // that event and once for this direct call.
                if (DeviceParameters.UpdateDeviceIds(lst_selected))
                    OnDeviceListChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Passes target values to the editor of the device whose identifier Equals the one in
        /// device_parameters. With no matching key or editor, nothing happens.
        /// </summary>
        public void UpdateTargetParameters(IDeviceParams device_parameters)
        {
            foreach (DeviceIdentifier id in DeviceParameters.Keys)
            {
                if (device_parameters.DEVICE_ID.Equals(id))
                    if (DeviceUC.ContainsKey(id))
                        DeviceUC[id].SetTarget(device_parameters);
            }
        }
    }
}
