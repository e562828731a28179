/*
 * Hosts the settings window for the calibration unit kept in the shared device context. The user
 * can pick and connect a unit through a selection dialog, or disconnect the current one, and the
 * window shows that unit's detail panel and command controls. Whatever the context holds decides
 * the window's state, so every connect or disconnect path ends in UpdateAcquisitionDevice, which
 * enables or disables the controls. Acquisition status events may arrive on other threads, so they
 * are forwarded to the UI thread, and they lock the connect button whenever the status is not
 * Available. Closing only hides the window unless CanClose has been set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using MilaVio.Common;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Capteur;
using System.Windows.Forms;
using MilaVio.Common.Config;
using MilaVio.Common.Tools;

namespace MilaVio.Device.eShelCalibration
{
    /// <summary>
    /// Logique d'interaction pour Device.eShelCalibration.Window_eShelCalibration.xaml
    /// </summary>
    public partial class Window_eShelCalibration : Window
    {
        /// <summary>
        /// Always reads the shared singleton, so this window and any other user of RallazoDeviceContext
        /// see the same calibration unit.
        /// </summary>
        private RallazoDeviceContext DeviceContext
        {
            get
            {
                return RallazoDeviceContext.Instance;
            }
        }
        /// <summary>
        /// When false, Window_Closing cancels the close and hides the window, so the same instance
        /// can be shown again later.
        /// </summary>
        public bool CanClose { get; set; }

        public Window_eShelCalibration()
        {
            CanClose = false;
            // InitializeComponent must run before LoadStrings and ConnectDevice, because both
            // write to the named controls it creates.
            InitializeComponent();
            LoadStrings();

            // update device info
            ConnectDevice(DeviceContext.eShelCalibration);

            Acquisition.AcquisitionEvent.Instance.StatusChanged += OnAcquisitionStatusChanged;
            UpdateAcquisitionDevice();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateAcquisitionDevice();
        }

        private void LoadStrings()
        {
            Title = RallazoStrings.UC_eShelCalib_Title;
            groupbox_device.Header = RallazoStrings.UC_eShelCalib_Device;
            label_current.Content = RallazoStrings.WinCamConf_labelCurrent;
            button_connexion.Content = RallazoStrings.WinCamConf_buttonChooseDevice_choose;
            groupbox_control.Header = RallazoStrings.UC_eShelCalib_Control;
            groupbox_details.Header = RallazoStrings.UCSessionContext_deviceDetails;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!CanClose)
            {
                e.Cancel = true;
                Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// Stores the device in the context even when it is null or not connected. The button label
        /// and details panel change only for a connected device; otherwise they keep their current
        /// content.
        /// </summary>
        private void ConnectDevice(RallazoDevice_eShelCalibration eShelCalibration)
        {
            // Update device
            DeviceContext.eShelCalibration = eShelCalibration;

            // Update button
            if (eShelCalibration != null && eShelCalibration.Connected)
            {
                button_connexion.Content = RallazoStrings.WinCamConf_buttonChooseDevice_disconnect;

                // Update details
                uc_details.Content = eShelCalibration.GetUserControl();

                // Update send of commands
                UpdateAcquisitionDevice();
            }

        }

        #region Event handlers

        // called back when Acquisition changes status.
        public void OnAcquisitionStatusChanged(Object source, Acquisition.AcqStatusEventArgs e)
        {
            // Events may be raised off the UI thread. The call is re-queued on the dispatcher and
            // this invocation returns, so the button is only touched on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => this.OnAcquisitionStatusChanged(source, e));
                return;
            }

            // allow to connect only when no acquisition
            button_connexion.IsEnabled = e.m_status == Acquisition.AcquisitionStatus.Available;
        }

        // Update the device on which the user can send commands
        public void UpdateAcquisitionDevice()
        {
            // With no device, the controls are disabled and given a null source, and the
            // detected-device panel shows the DetectedInfo of a newly created base device.
            if (DeviceContext.eShelCalibration != null)
            {
                uc_controls.IsEnabled = true;
                uc_controls.SetSource(DeviceContext.eShelCalibration);
                // update detected device info
                ucDetectedDevice.SetDevice(DeviceContext.eShelCalibration.DetectedInfo);
            }
            else
            {
                uc_controls.IsEnabled = false;
                uc_controls.SetSource(null);
                // update detected device info
                ucDetectedDevice.SetDevice(new RallazoDevice_eShelCalibration().DetectedInfo);
            }
        }

        // Connect/disconnect button
        private void Button_connexion_Click(object sender, RoutedEventArgs e)
        {
            // A device that is present but not connected takes the same path as no device. The
            // device chosen in the selection dialog is connected and saved only when the dialog
            // returns true.
            if (DeviceContext.eShelCalibration == null || !DeviceContext.eShelCalibration.Connected)
            {
                Window_eShelCalibrationSelection wind = new Window_eShelCalibrationSelection();
                if (wind.ShowDialog().Value)
                {
                    RallazoDevice_eShelCalibration eShelCalibration = wind.Device;
                    ConnectDevice(eShelCalibration);
                    DeviceContext.eShelCalibration.SaveXml(); // already done on many setting changes, but still save here to be safe in case user forgot that step
                }
            }
            else
            {
                // Deconnect device
                DeviceContext.eShelCalibration.Disconnect();
                // Clearing the context before UpdateAcquisitionDevice makes that call take its
                // no-device branch.
                DeviceContext.eShelCalibration = null;

                uc_details.Content = null;
                button_connexion.Content = RallazoStrings.WinCamConf_buttonChooseDevice_choose;
                UpdateAcquisitionDevice();
            }
        }
        #endregion

    }
}
