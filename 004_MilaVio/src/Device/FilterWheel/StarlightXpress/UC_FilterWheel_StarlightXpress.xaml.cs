/*
 * Detail panel for a Starlight Xpress wheel. It shows the slot count and current slot, read live
 * from the driver passed to SetSource, and moves the wheel to a typed slot number. The text box
 * keeps m_slotToGo parsed and keeps the Go button enabled only while the text is an integer. The
 * shared device context's update event triggers Refresh on the UI thread.
 */
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using MilaVio.Resources.Localization;
using MilaVio.Common;

namespace MilaVio.Device.FilterWheel.StarlightXpress
{
    /// <summary>
    /// Logique d'interaction pour UC_FilterWheel_StarlightXpress.xaml
    /// </summary>
    public partial class UC_FilterWheel_StarlightXpress : System.Windows.Controls.UserControl
    {
        private FilterWheel_StarlightXpress m_device;
        /// <summary>
        /// Last successfully parsed slot; when parsing fails, TryParse sets it to 0, but the
        /// disabled button keeps that value from being sent.
        /// </summary>
        private int m_slotToGo = 0;

        public UC_FilterWheel_StarlightXpress()
        {
            InitializeComponent();
            LoadStrings();
            RallazoDeviceContext.Instance.OnDeviceUpdated += OnDeviceUpdated;
        }

        void LoadStrings()
        {
            label_filterCount.Content = RallazoStrings.UC_Filter_Count;
            label_currentFilter.Content = RallazoStrings.UC_Filter_Current;
            label_goToSlot.Content = RallazoStrings.UC_Filter_GoToFilter;
            button_goToSlot.Content = RallazoStrings.UC_Filter_Go;
        }

        public void SetSource(FilterWheel_StarlightXpress device)
        {
            m_device = device;
            this.Refresh();
        }

        private void textbox_slotNum_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (!int.TryParse(this.textbox_slotNum.Text, out m_slotToGo))
            {
                this.textbox_slotNum.Background = System.Windows.Media.Brushes.LightCoral;
                this.button_goToSlot.IsEnabled = false;
            }
            else
            {
                this.textbox_slotNum.Background = System.Windows.Media.Brushes.Transparent;
                this.button_goToSlot.IsEnabled = true;
            }
        }

        private void OnDeviceUpdated(object sender, DeviceIdentifier e)
        {
            if (e.DeviceType == ERallazoDeviceType.FilterWheel)
            {
                // Device events may arrive off the UI thread; the call is re-queued on the
                // dispatcher and re-enters this method there.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.InvokeAsync(() => { OnDeviceUpdated(sender, e); });
                    return;
                }
                this.Refresh();
            }
        }

        public void Refresh()
        {
            if (m_device != null)
            {
                // Both reads are HID round trips. A -1 count from a failed request shows the
                // rotating text, and so does a current slot of 0 (moving) or -1 (error).
                int filterCount = m_device.FILTER_COUNT;
                this.label_filterCountValue.Content = (filterCount < 0) ? RallazoStrings.UC_ButtonAcquire_Rotating : filterCount.ToString();

                int filterCurr = m_device.FILTER;
                this.label_currentFilterValue.Content = (filterCurr <= 0) ? RallazoStrings.UC_ButtonAcquire_Rotating : filterCurr.ToString();
            }
            else
            {
                this.label_filterCountValue.Content = "-";
                this.label_currentFilterValue.Content = "-";
            }
        }

        private void button_goToSlot_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Rotate blocks this UI thread while SelectFilter polls, for up to about 10 seconds;
            // nothing runs if no device was set.
            m_device?.Rotate(new FilterWheelParams() { FILTER = this.m_slotToGo });
        }
    }
}
