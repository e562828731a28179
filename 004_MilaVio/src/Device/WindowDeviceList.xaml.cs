/*
 * Dialog that lets the user split devices between an available list and a selected list. The
 * constructor receives the current selection. Window_Initialized fills the selected list from that
 * selection and the available list from the context's full device list minus those entries. The
 * add and remove buttons move ListViewItem objects between the two lists, each carrying its
 * DeviceIdentifier in DataContext. GetSelectedList reads them back after OK or Cancel has set
 * DialogResult.
 */
using MilaVio.Common.Context;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Device
{
    /// <summary>
    /// Logique d'interaction pour Window_deviceList.xaml
    /// </summary>
    public partial class Window_deviceList : Window
    {
        // Selected devices must be given to this constructor.
        public Window_deviceList(List<DeviceIdentifier> devices_used)
        {
            // Assigned before InitializeComponent so the list is already in place when
            // Window_Initialized reads it.
            m_devices_used = devices_used;
            InitializeComponent();
            LoadString();

        }

        private void LoadString()
        {
            Title = RallazoStrings.Wnd_DeviceList_Title;
            button_cancel.Content = RallazoStrings.WndSeqEditor_Cancel;
            button_ok.Content = RallazoStrings.WndSeqEditor_Ok;
        }

        List<DeviceIdentifier> m_devices_used; // Selected devices for usage

        private void Window_Initialized(object sender, EventArgs e)
        {
            listview_available.Items.Clear();
            listview_selected.Items.Clear();
            // Selected devices are removed from this list by equality, one match per entry. A
            // selected device absent from the full list still shows as selected, and a device
            // listed twice keeps one copy in the available list.
            List<DeviceIdentifier> complete_device_list = RallazoRunningContext.Instance.CONTEXT_DEVICES.GetFullList();
            foreach (DeviceIdentifier sel_device in m_devices_used)
            {
                string name = sel_device.Name();
                ListViewItem lw_item = new ListViewItem
                {
                    Content = name,
                    DataContext = sel_device
                };
                listview_selected.Items.Add(lw_item);
                complete_device_list.Remove(sel_device);
            }
            foreach (DeviceIdentifier device in complete_device_list)
            {
                string name = device.Name();
                ListViewItem lw_item = new ListViewItem
                {
                    Content = name,
                    DataContext = device
                };
                listview_available.Items.Add(lw_item);
            }
        }

        private void button_add_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because removing items from the list view changes
            // SelectedItems, which would break an enumeration over it.
            List<ListViewItem> devices_to_move = new List<ListViewItem>(listview_available.SelectedItems.Count);
            foreach (ListViewItem item in listview_available.SelectedItems)
            {
                devices_to_move.Add(item);
            }
            // Each item is removed before it is added elsewhere, since a ListViewItem can belong
            // to only one items control at a time. Moved items go to the end of the other list.
            foreach (ListViewItem item in devices_to_move)
            {
                listview_available.Items.Remove(item);
            }
            foreach (ListViewItem item in devices_to_move)
            {
                listview_selected.Items.Add(item);
            }
        }

        private void button_remove_Click(object sender, RoutedEventArgs e)
        {
            // Same three-step move as button_add_Click, in the opposite direction.
            List<ListViewItem> devices_to_move = new List<ListViewItem>(listview_selected.SelectedItems.Count);
            foreach (ListViewItem item in listview_selected.SelectedItems)
            {
                devices_to_move.Add(item);
            }
            foreach (ListViewItem item in devices_to_move)
            {
                listview_selected.Items.Remove(item);
            }
            foreach (ListViewItem item in devices_to_move)
            {
                listview_available.Items.Add(item);
            }
        }

        public List<DeviceIdentifier> GetSelectedList()
        {
            List<DeviceIdentifier> outval = new List<DeviceIdentifier>();
            // Before initialization, an empty list is returned; otherwise the order follows the
            // selected list view, starting with the initial selection and followed by added items.
            if (IsInitialized)
                foreach (ListViewItem item in listview_selected.Items)
                {
                    outval.Add((DeviceIdentifier)item.DataContext);
                }
            return outval;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and becomes that call's
            // return value.
            DialogResult = true;
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
