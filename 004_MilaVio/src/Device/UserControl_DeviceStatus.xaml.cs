/*
 * Shows one status item per device service reported by the acquisition source. UpdateUI adds items
 * for new identifiers, removes items whose identifier is gone, and then swaps the first camera
 * item to the top of the list. SetSource stores the source and refreshes; later changes appear
 * only when UpdateUI is called again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MilaVio.Acquisition;

namespace MilaVio.Device
{
    /// <summary>
    /// Logique d'interaction pour UserControl_DeviceStatus.xaml
    /// </summary>
    public partial class UserControl_DeviceStatus : UserControl
    {
        private IAcqSource m_acqSource;
        /// <summary>
        /// Null when no source is set. UpdateUI then uses an empty list and removes every item.
        /// </summary>
        private List<DeviceIdentifier> DEVICE_SERVICES { get { if (m_acqSource == null) return null; else return m_acqSource.GetDeviceServiceList(); } }
        /// <summary>
        /// Each identifier's status item, which is also an item of listview_devices.
        /// </summary>
        private Dictionary<DeviceIdentifier, UserControl> m_dicCtrl = new Dictionary<DeviceIdentifier, UserControl>();
   
        // Constructor
        public UserControl_DeviceStatus()
        {
            InitializeComponent();
        }

        public void SetSource(IAcqSource source)
        {
            m_acqSource = source;
            UpdateUI();
        }

        public void UpdateUI()
        {
            List<DeviceIdentifier> services = DEVICE_SERVICES ?? new List<DeviceIdentifier>();
            // Ajoute les devices qui ne sont pas encore affichés
            foreach (DeviceIdentifier id in services)
            {
                if (!m_dicCtrl.ContainsKey(id))
                {
                    UserControl_DeviceStatusItem newItem = new UserControl_DeviceStatusItem() { Margin = new Thickness(0.0, 1.0, 0, 0) };
                    // Each item gets its identifier here. The camera ordering below reads it back
                    // through DeviceId.
                    newItem.SetSource(id);

                    m_dicCtrl.Add(id, newItem);
                    listview_devices.Items.Add(newItem);
                }
            }

            // Supprime les devices qui n'existent plus
            List<DeviceIdentifier> delete_id_list = new List<DeviceIdentifier>();
            // Identifiers are collected first and removed afterwards, so m_dicCtrl is not changed
            // while its keys are enumerated.
            foreach (DeviceIdentifier id in m_dicCtrl.Keys)
                if (!services.Contains(id))
                    delete_id_list.Add(id);

            foreach (DeviceIdentifier id in delete_id_list)
            {
                listview_devices.Items.Remove(m_dicCtrl[id]);
                m_dicCtrl.Remove(id);
            }

            // Place la caméra en premier
            int cameraIndex = 0;
            // Every item was added as a UserControl_DeviceStatusItem above, so the cast holds. The
            // loop stops at the first camera, so only that one is moved.
            while (cameraIndex < listview_devices.Items.Count &&
                    (listview_devices.Items[cameraIndex] as UserControl_DeviceStatusItem).DeviceId.DeviceType != ERallazoDeviceType.Camera)
                cameraIndex++;
            // A camera already at index 0, or no camera at all, leaves the order alone. For
            // example, [FilterWheel, Rotator, Camera] gives cameraIndex 2. Both items are removed,
            // leaving [Rotator]; the camera goes in at 0 and FilterWheel at 2, giving [Camera,
            // Rotator, FilterWheel]. The result is a swap of the two items.
            if (cameraIndex > 0 && cameraIndex < listview_devices.Items.Count)
            {
                object cameraItem = listview_devices.Items[cameraIndex];
                object firstItem = listview_devices.Items[0];
                listview_devices.Items.Remove(cameraItem);
                listview_devices.Items.Remove(firstItem);
                listview_devices.Items.Insert(0, cameraItem);
                listview_devices.Items.Insert(cameraIndex, firstItem);
            }
        }
    }
}
