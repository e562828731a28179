/*
 * Compact status strip for one USIS device. It turns red and shows a no-device label when the
 * device is missing or disconnected. Otherwise it shows the device name, serial number and one
 * monitor item for each monitoring property. It rebuilds itself whenever a USIS device is added,
 * and asks for fresh monitoring values whenever its own device is updated.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MilaVio.Device.USIS
{
  /// <summary>
  /// Logique d'interaction pour UC_UsisShortStatus.xaml
  /// </summary>
  public partial class UC_UsisShortStatus : UserControl
  {
    public RallazoDevice_USIS Device
    {
      // Null when the context holds no device under DeviceId or it is not a RallazoDevice_USIS.
      get {  return RallazoDeviceContext.Instance.DEVICES.ContainsKey(DeviceId) ? RallazoDeviceContext.Instance.DEVICES[DeviceId] as RallazoDevice_USIS : null; }
    }

    public DeviceIdentifier DeviceId = DeviceIdentifier.Null;

    public UC_UsisShortStatus(DeviceIdentifier device_Id)
    {
      DeviceId = device_Id;

      InitializeComponent();

      RallazoDeviceContext.Instance.OnNewDevice += OnDeviceChanged;
      RallazoDeviceContext.Instance.OnDeviceUpdated += OnDeviceUpdated;


      UpdateConnectedDevice();
    }

    private void OnDeviceChanged(object sender, DeviceIdentifier e)
    {
      // Any USIS device triggers a rebuild, not only the one under DeviceId.
      if (e.DeviceType != ERallazoDeviceType.Usis) return;
      UpdateConnectedDevice();
    }

    private void OnDeviceUpdated(object sender, DeviceIdentifier e)
    {
      if (DeviceId.Equals(e) == false) return;
      // The delegate is invoked directly, so the reads run on the thread that raised the event.
      new UpdateLiveInformationDelegate(UpdateLiveInformations).Invoke();
    }

    delegate void UpdateLiveInformationDelegate();

    private void UpdateLiveInformations()
    {
      foreach (var prop in Device.Device.Properties.Values)
      {
        if (prop.ParameterUsage.Usages.Contains(global::USIS.Property.EUSIS_Usage.monitoring) == false)
          continue;
        // With optional=true, a read made while another request is running is skipped and returns
        // at once instead of counting as a failure.
        Device.RequestOrder(global::USIS.Message.USIS_OrderMessage.Create(global::USIS.Property.Base.EUSIS_Command.Get, prop.UsisName), true);
      }
    }

    public void UpdateConnectedDevice()
    {
      if (Device == null || Device.Connected == false)
      {
        Background = Brushes.Red;
        if (Device != null)
          label_device_name.Content = RallazoUiTools.TxtToLabel(string.Format(RallazoStrings.Usis_NoDevice, Device.Device.Name));
        label_device_reference.Content = "";
        // Height 0 hides the reference label; NaN below restores automatic height.
        label_device_reference.Height = 0;
      }
      else
      {
        Background = Brushes.Transparent;

        label_device_name.Content = RallazoUiTools.TxtToLabel(Device.Device.Name);
        label_device_reference.Content = RallazoUiTools.TxtToLabel(Device.SerialNumber);
        label_device_reference.Height = Double.NaN;
        // Monitor items are cleared before being rebuilt, so repeated updates do not add
        // duplicates.
        wrappanel_properties.Children.Clear();

        foreach (global::USIS.Property.USIS_Property prop in Device.Device.Properties.Values)
        {
          if (prop.ParameterUsage.Contains(global::USIS.Property.EUSIS_Usage.monitoring) == false)
            continue;

          var ctrl = new UC_UsisMonitorItem();
          ctrl.SetSource(prop);
          wrappanel_properties.Children.Add(ctrl);
        }

        new UpdateLiveInformationDelegate(UpdateLiveInformations).Invoke();
      }
      
    }

    private void Button_change_device_Click(object sender, RoutedEventArgs e)
    {
      RallazoRunningContext.NotifySelectDevice(DeviceId);
    }
  }
}
