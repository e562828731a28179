/*
 * WPF panel for the USIS device found in RallazoDeviceContext under DEVICE_IDENTIFIER. It connects
 * or disconnects the device, lists its properties, and sends property orders, a stop-all order and
 * a firmware reboot. Orders run on background tasks because RequestOrder blocks while it waits for
 * replies. SetSource binds the panel and fills its controls. Button states follow the connection:
 * connexion settings can be edited only while disconnected, and properties, stop and firmware can
 * be used only while connected.
 */
using MilaVio.Config;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using USIS;

namespace MilaVio.Device.USIS
{
  public partial class UC_USIS_Device : UserControl
  {
    private global::USIS.USIS_Device UsisDevice => Device.Device;

    /// <summary>
    /// Looked up on every access; null when the context has no device under this identifier or it
    /// is not a RallazoDevice_USIS.
    /// </summary>
    public RallazoDevice_USIS Device
    {
      get { return RallazoDeviceContext.Instance.DEVICES.ContainsKey(DEVICE_IDENTIFIER) ? RallazoDeviceContext.Instance.DEVICES[DEVICE_IDENTIFIER] as RallazoDevice_USIS : null; }
    }

    /// <summary>
    /// USIS device number 1 until SetSource changes it.
    /// </summary>
    public DeviceIdentifier DEVICE_IDENTIFIER { get; set; } = new DeviceIdentifier(ERallazoDeviceType.Usis, 1);

    public UC_USIS_Device()
    {
      InitializeComponent();
      // Firmware controls are shown only at the Expert log level.
      grid_firmware.Visibility = RallazoConfig.INSTANCE.LogLevel == LogLevel.Expert ? Visibility.Visible : Visibility.Collapsed;
      RallazoDeviceContext.Instance.OnNewDevice += OnNewDevice;
      RallazoDeviceContext.Instance.OnDeviceTargetParametersChanged += OnDeviceTargetParametersChanged;
      ucProperties.OrderRequest += OnOrderRequest;
      ucProperties.TargetParameterChanged += OnTargetParameterChanged;

      LoadStrings();
    }

    private void LoadStrings()
    { // load string and button name from resource language
      label_device.Content        = RallazoStrings.Device;
      button_connexion.Content    = RallazoStrings.WinCamSel_buttonConnect;
      label_stop_all.Content      = RallazoStrings.StopAllMotors;
      button_stop.Content         = RallazoStrings.StopMotors;
      label_reboot.Content        = RallazoStrings.Firmware;
      button_firmware.Content     = RallazoStrings.Windows_AssignLinesList_Update;
    }

    private void OnNewDevice(object sender, DeviceIdentifier e)
    {
      // Only this panel's device is handled; its configuration is saved under its device number
      // before the button text is updated.
      if (e != DEVICE_IDENTIFIER)
        return;

      Device.SaveXml(e.DeviceNumber);

      // When the event arrives off the UI thread, the button text is set through the dispatcher.
      if (Dispatcher.CheckAccess() == false)
      {
        Dispatcher.InvokeAsync(() =>
        {
          button_connexion.Content = Device.Connected ? RallazoStrings.WinCamConf_buttonChooseDevice_disconnect : RallazoStrings.WinCamSel_buttonConnect;
        });
      }
      else
      {
        button_connexion.Content = Device.Connected ? RallazoStrings.WinCamConf_buttonChooseDevice_disconnect : RallazoStrings.WinCamSel_buttonConnect;
      }
    }

    private void OnDeviceTargetParametersChanged(object sender, IDeviceParams e)
    {
      UsisParams usis_params = e as UsisParams;
      // Only USIS parameters for this panel's device are passed on to the property list.
      if (usis_params == null || usis_params.DEVICE_ID.Equals(DEVICE_IDENTIFIER) == false)
        return;

      foreach (var property in usis_params.Properties.Values)
      {
        ucProperties.UpdatePropertyTargetParameters(property);
      }

    }

    public void SetSource(DeviceIdentifier device_identifier)
		{
			DEVICE_IDENTIFIER = device_identifier;

			// The detected info takes the model's name and an empty serial number before
			// ucDetectedDevice shows it below.
			Device.DetectedInfo.Name = Device.Device.Name;
			Device.DetectedInfo.DeviceType = ERallazoDeviceType.Usis;
			Device.DetectedInfo.SerialNumber = "";

			button_connexion.Content = Device.Connected ? RallazoStrings.WinCamConf_buttonChooseDevice_disconnect : RallazoStrings.WinCamSel_buttonConnect;
      // user Cannot change connexion when connected
			uc_connexion.IsEnabled = Device.Connected == false;
      // user canot use property when disconnected
      ucProperties.IsEnabled = Device.Connected;
      button_stop.IsEnabled = Device.Connected;
      grid_firmware.IsEnabled = Device.Connected;

      // Update information from Device
      uc_connexion.SetSource(Device.DetectedInfo.ConnexionParameters);

			ucDetectedDevice.SetDevice(Device.DetectedInfo);

			// The property list is rebuilt from the device model; a property that fails to add is
			// logged, and the others are still added.
			ucProperties.Clear();
			foreach (global::USIS.Property.USIS_Property prop in UsisDevice.Properties.Values)
			{
        try
        {
          ucProperties.AddProperty(prop, false);
        }
        catch (Exception error)
        {
          RallazoLogger.LogError($"USIS device:{Device.Device.Name} Property:{prop.UiName} error: {error.Message}");
        }
      }
		}

    private void button_connexion_Click(object sender, RoutedEventArgs e)
    {
      if (Device.Connected)
      { // disconnect
        Device.Disconnect();
        button_connexion.Content = RallazoStrings.WinCamSel_buttonConnect;
        // Other listeners are notified after a disconnect and after a successful connect.
        RallazoDeviceContext.Instance.NotifyDeviceChangedEvent(DEVICE_IDENTIFIER);

        /// User can change device configuration when disconnected
        uc_connexion.IsEnabled = true;
        /// Stop using properties
        ucProperties.IsEnabled = false;
        button_stop.IsEnabled = false;
        grid_firmware.IsEnabled = false;
      }
      else
      { // connect
        // The parameters entered in the connexion control are stored in DetectedInfo, and
        // DetectedInfo is what Connect receives, so ConnectToDevice sees them.
        var connexion = uc_connexion.GetConnexionParameters();
        Device.SetConnexionInfo(connexion);

        if (Device.Connect(Device.DetectedInfo) == true)
        {
          button_connexion.Content = RallazoStrings.WinCamConf_buttonChooseDevice_disconnect;
          RallazoDeviceContext.Instance.NotifyDeviceChangedEvent(DEVICE_IDENTIFIER);

          /// Enabled properties Ui
          ucProperties.IsEnabled = true;
          button_stop.IsEnabled = true;
          grid_firmware.IsEnabled = true;

          // Disable ability to change device configuration
          uc_connexion.IsEnabled = false;
        }
        else
        {
          // Disable usis properties
          ucProperties.IsEnabled = false;
          button_stop.IsEnabled = false;
          grid_firmware.IsEnabled = false;

          // user Cannot change connexion
          uc_connexion.IsEnabled = true; 
        }
      }
    }




    private void OnOrderRequest(object sender, global::USIS.Message.USIS_OrderMessage usis_message)
    {
      // RequestOrder blocks while it waits, so it runs on a task. Its result is ignored, including
      // false when another request is busy.
      var thread = new System.Threading.Tasks.Task(() => Device.RequestOrder(usis_message));
      thread.Start();
    }

    private void OnTargetParameterChanged(object sender, global::USIS.Property.USIS_Property property)
    {
      // The changed property is wrapped alone in a UsisParams for this device and broadcast
      // through the context.
      UsisParams usis_param = new UsisParams(DEVICE_IDENTIFIER);
      usis_param.Properties.Add(property.Name, property);
      RallazoDeviceContext.Instance.NotifyDeviceTargetParametersChanged(sender, usis_param);
    }

    private void button_stop_Click(object sender, RoutedEventArgs e)
    {
      // While another request is running, this Stop for ALL sets StopRequest and ends that
      // request; otherwise it is sent as an ordinary order.
      var thread = new System.Threading.Tasks.Task(() => Device.RequestOrder(global::USIS.Message.USIS_OrderMessage.Create(global::USIS.Property.Base.EUSIS_Command.Stop, "ALL")));
      thread.Start();
    }

    private void button_firmware_Click(object sender, RoutedEventArgs e)
    {
      if (MessageBox.Show( RallazoStrings.Usis_UpdateFirmwareConfirmation, RallazoStrings.Warning, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
      {
        var thread = new System.Threading.Tasks.Task(() =>
        {
          // The REBOOT order returns as soon as it is sent; the task then waits 500 ms and
          // disconnects.
          Device.RequestOrder(global::USIS.Message.USIS_OrderMessage.Create(global::USIS.Property.Base.EUSIS_Command.System, "REBOOT"));
          System.Threading.Thread.CurrentThread.Join(500); // wait reboot
          Device.Disconnect();
        });
        thread.Start();
      }
    }
  }
}
