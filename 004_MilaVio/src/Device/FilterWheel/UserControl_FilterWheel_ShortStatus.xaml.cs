/*
 * Compact status tile for whichever filter wheel the shared device context currently holds. It
 * reads the device from the context on every access. When a new device is announced it rebuilds
 * the name, serial and image, and on device updates it refreshes only the slot text. A null wheel,
 * or an instance of the bare RallazoDevice_FilterWheel type, counts as no device and turns the
 * tile red.
 */
#region using directives
using MilaVio.Common;
#endregion

namespace MilaVio.Device.FilterWheel
{
    /// <summary>
    /// Interaction logic for UserControl_FilterWheel_ShortStatus.xaml
    /// </summary>
    public partial class UserControl_FilterWheel_ShortStatus : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Not stored: each access asks the singleton, so a wheel swapped in the context is picked
        /// up by the next call.
        /// </summary>
        public RallazoDevice_FilterWheel FilterWheel
        {
            get { return RallazoDeviceContext.Instance.Filterwheel; }
        }

        public UserControl_FilterWheel_ShortStatus()
        {
            this.InitializeComponent();

            LoadStrings();

            RallazoDeviceContext.Instance.OnNewDevice += OnDeviceChanged;
            RallazoDeviceContext.Instance.OnDeviceUpdated += OnDeviceUpdated;

            this.Refresh();
        }

        void LoadStrings()
        {
            this.label_name.Content = MilaVio.Resources.Localization.RallazoStrings.DeviceCamera_Overview_Nodevice;
            this.label_ref.Content = MilaVio.Resources.Localization.RallazoStrings.DeviceCamera_Overview_NoRef;
        }

        private void OnDeviceUpdated(object sender, DeviceIdentifier e)
        {
            if (e.DeviceType != ERallazoDeviceType.FilterWheel)
                return;

            // Marshals to the UI thread before any label is touched.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.InvokeAsync(() => { OnDeviceUpdated(sender, e); });
                return;
            }

            UpdateFilterInfo();
        }

        private void OnDeviceChanged(object sender, DeviceIdentifier e)
        {
            if (e.DeviceType != ERallazoDeviceType.FilterWheel)
                return;

            // Unlike the update handler, this has no dispatcher check, so Refresh runs on
            // whichever thread raises OnNewDevice.
            this.Refresh();
        }

        private void UpdateFilterInfo()
        {
            int filterCurr = FilterWheel.FILTER;
            string curFWPosStr = (filterCurr <= 0) ? MilaVio.Resources.Localization.RallazoStrings.UC_ButtonAcquire_Rotating : filterCurr.ToString();
            // Formats current/total, so slot 3 of 5 gives 3/5, and a 0 or -1 position shows the
            // rotating text before the slash; for the Starlight Xpress driver each property read
            // is a live device request.
            this.label_actualFilterValue.Content = curFWPosStr + "/" + FilterWheel.FILTER_COUNT.ToString();
        }

        private void button_changeFW_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MilaVio.Common.Context.RallazoRunningContext.NotifySelectDevice(DeviceIdentifier.FilterWheel1);
        }

        public void Refresh()
        {
            // Exact type comparison: only subclasses count as real drivers, and the bare base type
            // is treated as no device.
            if (this.FilterWheel == null || this.FilterWheel.GetType() == typeof(RallazoDevice_FilterWheel))
            {
                this.Background = System.Windows.Media.Brushes.Red;
                this.label_name.Content = MilaVio.Resources.Localization.RallazoStrings.DeviceCamera_Overview_Nodevice;
                this.label_ref.Content = "";
                this.label_ref.Height = 0;
                this.label_actualFilter.Content = "";
                this.image_device.Source = null;
                return;
            }

            this.Background = System.Windows.Media.Brushes.Transparent;
            this.label_name.Content = this.FilterWheel.Model;
            this.label_ref.Content = this.FilterWheel.SerialNumber;
            // NaN is WPF's automatic height, which undoes the zero height set in the no-device
            // branch.
            this.label_ref.Height = double.NaN;
            // An empty image name clears the picture instead of loading a resource.
            if (this.FilterWheel.DeviceImageSourceName.Length > 0)
                image_device.Source = MilaVio.Resources.RallazoResourcesAccess.GetBitmapImage(ERallazoDeviceType.FilterWheel, this.FilterWheel.DeviceImageSourceName);
            else
                image_device.Source = null;

            UpdateFilterInfo();
        }
    }
}
