/*
 * Edits an instrument made of a telescope, a spectroscope and a camera. Each part is picked in a
 * combo box filled from the device inventory and edited in a child control. SetInstrument must be
 * called to fill the combos. It loads all inventory entries first, then selects the entries
 * matching the instrument, appending the instrument's own parts when no match exists. Choosing
 * another entry replaces that part in Instrument, and a part missing from the inventory triggers a
 * dialog offering to save it there. Edits in the child controls mark the matching "set" button as
 * pending. Clicking that button copies edited values back where applicable and raises
 * OnDataUpdated.
 */
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Observation.Definition.Context;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MilaVio.Device.Software
{
    /// <summary>
    /// Logique d'interaction pour UserControl_instrument.xaml
    /// </summary>
    public partial class UserControl_instrument : UserControl
    {
        /// <summary>
        /// Holds the reference given to SetInstrument. Part changes made here are therefore made on
        /// the caller's object itself.
        /// </summary>
        public RallazoInstrument Instrument { get; set; }
        public UserControl_instrument()
        {
            // A default instrument exists before InitializeComponent, so handlers have a non-null
            // object to compare against until SetInstrument is called.
            Instrument = new RallazoInstrument();
            InitializeComponent();
            ucSpectro.OnChanged += OnSpectroscopeUpdated;
            ucTelescope.Updated += OnTelescopeUpdated;
            ucCamera.Updated += OnCameraUpdated;
            LoadStrings();
            // Captured after InitializeComponent, so this is the button's brush from the XAML,
            // replacing the LightGray initializer. The set handlers use it to clear the pending
            // colour.
            m_default_background = button_instrument_set.Background;
        }

        /// <summary>
        /// Raised only by the three set buttons, not by selection changes or add/delete.
        /// </summary>
        public event EventHandler OnDataUpdated;

        private void NotifyDataUpdated()
        {
            OnDataUpdated?.Invoke(this, new EventArgs());
        }

        private void InitializeFromLibrary()
        {
            combo_telescope.Items.Clear();
            combo_instrument.Items.Clear();
            combo_camera.Items.Clear();
            // The combos are cleared before this check, so when no inventory exists they stay
            // empty.
            if (RallazoRunningContext.Instance?.DeviceInventory == null)
            {
                return;
            }
            foreach (RallazoTelescope scope in RallazoRunningContext.Instance.DeviceInventory.DicTelescope.Values)
            {
                combo_telescope.Items.Add(scope);
            }
            foreach (RallazoSpectroscope spectro in RallazoRunningContext.Instance.DeviceInventory.DicSpectroscope.Values)
            {
                combo_instrument.Items.Add(spectro);
            }
            foreach (RallazoCamera cameraEntry in RallazoRunningContext.Instance.DeviceInventory.DicCamera.Values)
            {
                combo_camera.Items.Add(cameraEntry);
            }
        }

        private void InitializeFromInstrument()
        {
            bool found = false;
            for(int i=0; i<combo_telescope.Items.Count; i++)
            {
                RallazoTelescope telescope = combo_telescope.Items[i] as RallazoTelescope;
                // Telescopes must match both by name and by Equals. Spectroscopes and cameras
                // below are matched by Equals alone.
                if(telescope.Name == this.Instrument.Telescope.Name && telescope.Equals(this.Instrument.Telescope))
                {
                    combo_telescope.SelectedIndex = i;
                    found = true;
                    break;
                }
            }
            if(!found)
            {
                // Items.Add returns the new index, so an unmatched part is appended and selected
                // in one step. The resulting SelectionChanged returns early because the item
                // equals the current part.
                combo_telescope.SelectedIndex = combo_telescope.Items.Add(this.Instrument.Telescope);
            }
            this.ucTelescope.SetTelescope(this.Instrument.Telescope);
            found = false;

            for (int i = 0; i < combo_instrument.Items.Count; i++)
            {
                RallazoSpectroscope spectro = combo_instrument.Items[i] as RallazoSpectroscope;
                if (spectro.Equals(this.Instrument.Spectroscope))
                {
                    combo_instrument.SelectedIndex = i;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                // A spectroscope with an empty name is not added. The combo then keeps no
                // selection, while the child control still receives the part.
                if (Instrument.Spectroscope.Name.Length > 0)
                {
                    combo_instrument.SelectedIndex = combo_instrument.Items.Add(this.Instrument.Spectroscope);
                }
            }
            ucSpectro.SetSpectroscope(Instrument.Spectroscope);
            found = false;
            for (int i = 0; i < combo_camera.Items.Count; i++)
            {
                RallazoCamera cameraItem = combo_camera.Items[i] as RallazoCamera;
                if (cameraItem.Equals(this.Instrument.Camera))
                {
                    combo_camera.SelectedIndex = i;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                combo_camera.SelectedIndex = combo_camera.Items.Add(this.Instrument.Camera);
            }
            ucCamera.SetContext(Instrument.Camera);
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            if (RallazoRunningContext.Instance.DeviceInventory == null)
            {
                return;
            }
            Refresh();
        }
        private Brush m_default_background = Brushes.LightGray;
        private void Refresh()
        {
        }

        private void LoadStrings()
        {
            label_instrument.Content = RallazoStrings.UCInstrument_instrument;
            label_telescope.Content = RallazoStrings.UCInstrument_telescope;
            label_camera.Content = RallazoStrings.UCInstrument_Camera;

            button_camera_set.Content = RallazoStrings.Camera_UCSettings_buttonSet;
            button_telescope_set.Content = RallazoStrings.Camera_UCSettings_buttonSet;
            button_instrument_set.Content = RallazoStrings.Camera_UCSettings_buttonSet;
        }

        /// <summary>
        /// The order matters: the library must be loaded before InitializeFromInstrument, because
        /// matching searches the items it adds.
        /// </summary>
        public void SetInstrument(RallazoInstrument p_instrument)
        {
            Instrument = p_instrument;

            InitializeFromLibrary();
            InitializeFromInstrument();
        }
        #region callbacks

        private void combo_instrument_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RallazoSpectroscope newInstru = (RallazoSpectroscope)this.combo_instrument.SelectedItem;
            // Reselecting the current part, including selections made by code in
            // InitializeFromInstrument, changes nothing.
            if (newInstru == null || newInstru.Equals(Instrument.Spectroscope))
            {
                return;
            }
            // The current part is looked up in the inventory by name only. If it is absent,
            // replacing it would drop it, so the user is asked first.
            if (!RallazoRunningContext.Instance.DeviceInventory.DicSpectroscope.ContainsKey(Instrument.Spectroscope.Name))
            {
                Window_KeepContextItem win_keep = new Window_KeepContextItem();
                win_keep.Init(Instrument.Spectroscope.Name, RallazoStrings.Win_KeepSpectroscope_WarningMessage, RallazoStrings.Win_KeepSpectroscope_SaveOld);
                // On cancel, the old part is reselected. That re-enters this handler, which
                // returns at the equality check above.
                if (!win_keep.ShowDialog().Value)
                {
                    this.combo_instrument.SelectedItem = Instrument.Spectroscope;
                    return;
                }
                if (win_keep.checkbox_save_old_user.IsChecked.Value)
                {
                    // The key cannot already exist, since the ContainsKey check above failed for
                    // this same name.
                    RallazoRunningContext.Instance.DeviceInventory.DicSpectroscope.Add(Instrument.Spectroscope.Name, Instrument.Spectroscope);
                }
            }
            Instrument.Spectroscope = newInstru;
            ucSpectro.SetSpectroscope(Instrument.Spectroscope);
            // Marks the spectroscope button as pending after the swap, as a child edit would.
            OnSpectroscopeUpdated(sender, e);
            Refresh();
        }

        private void combo_telescope_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RallazoTelescope newTelescope = (RallazoTelescope)this.combo_telescope.SelectedItem;
            // Telescope selection follows the same keep-or-discard flow as the spectroscope
            // handler, using the telescope inventory and its own dialog strings.
            if (combo_telescope.SelectedItem == null || newTelescope.Equals(Instrument.Telescope))
            {
                return;
            }
            if (!RallazoRunningContext.Instance.DeviceInventory.DicTelescope.ContainsKey(Instrument.Telescope.Name))
            {
                Window_KeepContextItem win_keep = new Window_KeepContextItem();
                win_keep.Init(Instrument.Telescope.Name, RallazoStrings.Win_KeepTelescope_WarningMessage, RallazoStrings.Win_KeepTelescope_SaveOld);
                if (!win_keep.ShowDialog().Value)
                {
                    this.combo_telescope.SelectedItem = Instrument.Telescope;
                    return;
                }
                if (win_keep.checkbox_save_old_user.IsChecked.Value)
                {
                    RallazoRunningContext.Instance.DeviceInventory.DicTelescope.Add(Instrument.Telescope.Name, Instrument.Telescope);
                }
            }
            Instrument.Telescope = newTelescope;
            ucTelescope.SetTelescope(Instrument.Telescope);
            OnTelescopeUpdated(sender, e);
            Refresh();
        }

        private void combo_camera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RallazoCamera newCamera = (RallazoCamera)this.combo_camera.SelectedItem;
            if (combo_camera.SelectedItem == null || newCamera.Equals(Instrument.Camera))
            {
                return;
            }
            // Camera selection follows the same flow against the camera inventory. Cancelling
            // restores the old camera through a handler call that returns early.
            if (!RallazoRunningContext.Instance.DeviceInventory.DicCamera.ContainsKey(Instrument.Camera.Name))
            {
                Window_KeepContextItem win_keep = new Window_KeepContextItem();
                win_keep.Init(Instrument.Camera.Name, RallazoStrings.Win_KeepCamera_WarningMessage, RallazoStrings.Win_KeepCamera_SaveOld);
                if (!win_keep.ShowDialog().Value)
                {
                    this.combo_camera.SelectedItem = Instrument.Camera;
                    return;
                }
                if (win_keep.checkbox_save_old_user.IsChecked.Value)
                {
                    RallazoRunningContext.Instance.DeviceInventory.DicCamera.Add(Instrument.Camera.Name, Instrument.Camera);
                }
            }
            Instrument.Camera = newCamera;
            ucCamera.SetContext(Instrument.Camera);
            OnCameraUpdated(sender, e);
            Refresh();
        }

        private void button_TelescopeAdd_Click(object sender, RoutedEventArgs e)
        {
            // A fresh telescope is edited in a modal dialog with its name field hidden. On
            // confirm, the name comes from the dialog text, the telescope is stored in the
            // inventory, and it is appended and selected. Selecting it then runs the selection
            // handler, which makes it the instrument's telescope.
            RallazoTelescope telescope = new RallazoTelescope();
            UserControl_telescope userControl = new UserControl_telescope();
            userControl.SetTelescope(telescope);
            userControl.ShowName = false;
            Window_NewDevice newDeviceWindow = new Window_NewDevice(userControl, RallazoStrings.WinNewDevice_NewTelescope);
            if (newDeviceWindow.ShowDialog().Value)
            {
                telescope = userControl.GetTelescope();
                telescope.Name = newDeviceWindow.Text;
                RallazoRunningContext.Instance.DeviceInventory.SetTelescope(telescope);
                combo_telescope.SelectedIndex = combo_telescope.Items.Add(telescope);
            }
        }

        private void button_InstrumentAdd_Click(object sender, RoutedEventArgs e)
        {
            RallazoSpectroscope spectro = new RallazoSpectroscope();
            UserControl_spectroscope userControl = new UserControl_spectroscope();
            userControl.SetSpectroscope(spectro);
            userControl.ShowName = false;
            Window_NewDevice newDeviceWindow = new Window_NewDevice(userControl, RallazoStrings.WinNewDevice_NewSpectro);
            if (newDeviceWindow.ShowDialog().Value)
            {
                // Unlike the telescope and camera, the result is the same spectro object handed to
                // the child control, not a value read back from it.
                spectro.Name = newDeviceWindow.Text;
                RallazoRunningContext.Instance.DeviceInventory.SetSpectroscope(spectro);
                combo_instrument.SelectedIndex = combo_instrument.Items.Add(spectro);
            }
        }

        private void button_CameraAdd_Click(object sender, RoutedEventArgs e)
        {
            RallazoCamera newCamera = new RallazoCamera();
            UserControl_Camera userControl = new UserControl_Camera();
            userControl.SetContext(newCamera);
            userControl.ShowName = false;
            Window_NewDevice newDeviceWindow = new Window_NewDevice(userControl, RallazoStrings.WinNewDevice_NewCamera);
            if (newDeviceWindow.ShowDialog().Value)
            {
                // The camera is read back from the child control before naming it, so the stored
                // object is whatever the control holds.
                newCamera = userControl.Camera;
                newCamera.Name = newDeviceWindow.Text;
                RallazoRunningContext.Instance.DeviceInventory.SetCamera(newCamera);
                combo_camera.SelectedIndex = combo_camera.Items.Add(newCamera);
            }
        }
        private void button_TelescopeDel_Click(object sender, RoutedEventArgs e)
        {
            RallazoTelescope scope = (RallazoTelescope)combo_telescope.SelectedItem;
            // Only entries present in the inventory by name are deleted. A part shown only because
            // it belongs to the instrument stays in the combo, and the instrument itself is never
            // changed here.
            if (scope != null && RallazoRunningContext.Instance.DeviceInventory.DicTelescope.ContainsKey(scope.Name))
            {
                RallazoRunningContext.Instance.DeviceInventory.Remove(scope);
                combo_telescope.Items.Remove(scope);
            }
        }

        private void button_InstrumentDel_Click(object sender, RoutedEventArgs e)
        {
            RallazoSpectroscope instru = (RallazoSpectroscope)combo_instrument.SelectedItem;
            if (instru != null && RallazoRunningContext.Instance.DeviceInventory.DicSpectroscope.ContainsKey(instru.Name))
            {
                RallazoRunningContext.Instance.DeviceInventory.Remove(instru);
                combo_instrument.Items.Remove(instru);
            }
        }
        private void button_CameraDel_Click(object sender, RoutedEventArgs e)
        {
            RallazoCamera camera = (RallazoCamera)combo_camera.SelectedItem;
            if (camera != null && RallazoRunningContext.Instance.DeviceInventory.DicCamera.ContainsKey(camera.Name))
            {
                RallazoRunningContext.Instance.DeviceInventory.Remove(camera);
                combo_camera.Items.Remove(camera);
            }
        }


        /// <summary>
        /// A pending edit is shown by enabling the set button and colouring it LightCoral until
        /// that button is clicked.
        /// </summary>
        private void OnSpectroscopeUpdated(object sender, EventArgs e)
        {
            button_instrument_set.IsEnabled = true;
            button_instrument_set.Background = Brushes.LightCoral;
        }

        private void OnTelescopeUpdated(object sender, EventArgs e)
        {
            button_telescope_set.IsEnabled = true;
            button_telescope_set.Background = Brushes.LightCoral;
        }

        private void OnCameraUpdated(object sender, EventArgs e)
        {
            button_camera_set.IsEnabled = true;
            button_camera_set.Background = Brushes.LightCoral;
        }
        private void button_InstrumentSet_Click(object sender, RoutedEventArgs e)
        {
            button_instrument_set.IsEnabled = false;
            button_instrument_set.Background = m_default_background;
            // Clears the pending look and notifies listeners without reassigning the spectroscope
            // part.
            NotifyDataUpdated();
        }

        private void button_telescopeSet_Click(object sender, RoutedEventArgs e)
        {
            button_telescope_set.IsEnabled = false;
            button_telescope_set.Background = m_default_background;
            // The edited telescope is copied from the child control into Instrument before
            // notifying, so listeners see the new values.
            Instrument.Telescope = ucTelescope.GetTelescope();
            NotifyDataUpdated();
        }

        private void button_cameraSet_Click(object sender, RoutedEventArgs e)
        {
            button_camera_set.IsEnabled = false;
            button_camera_set.Background = m_default_background;
            // Same order for the camera: take the value from the child control, then raise
            // OnDataUpdated.
            Instrument.Camera = ucCamera.Camera;
            NotifyDataUpdated();
        }
        #endregion
    }
}
