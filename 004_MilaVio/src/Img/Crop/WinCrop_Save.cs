/*
 * Stores the crop values handed in through SetCrop in the shared cropping library, either over an
 * existing entry or under a new name. The combo box lists the library entries with their
 * parameters in DataContext. Choosing one shows a Duplicate() of it in the crop control and
 * enables Update only while the name is still a library key. Update and Create store Duplicate()
 * of Crop, not Crop itself, and Create gets its name from a WinCrop_Create dialog. SetCrop must
 * run before either, or a freshly constructed parameters object is stored.
 */
using MilaVio.Common.Context;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MilaVio.Img.Crop
{
    /// <summary>
    /// Logique d'interaction pour WinCrop_Save.xaml
    /// </summary>
    public partial class WinCrop_Save : Window
    {
        public event EventHandler<String> CropValuesSaved;

        public String CropName { get; set; } = "";

        /// <summary>
        /// Values to be saved; a new default object until SetCrop replaces it.
        /// </summary>
        private ImageCroppingParameters Crop { get; set; } = new ImageCroppingParameters();

        public WinCrop_Save()
        {
            InitializeComponent();

            LoadStrings();

            LoadCropValues();
        }

        private void LoadStrings()
        {
            Title = RallazoStrings.NewCropLibraryItem;

            label_name.Content = RallazoStrings.WinNewObserver_name;
            button_update.Content = RallazoStrings.Windows_AssignLinesList_Update;
            button_create.Content = RallazoStrings.WinNewObserver_create;
            button_remove.Content = RallazoStrings.Menu_Remove;
        }

        public void SetCrop(ImageCroppingParameters crop)
        {
            // Only stored; the crop control keeps showing the selected library entry, not these
            // values.
            Crop = crop;
        }

        /// <summary>
        /// Copies Crop into the selected entry's own object, then rebuilds the whole library from
        /// the combo box items in list order. It marks the selected name as last used, saves, and
        /// refills the list. Library entries missing from the list are dropped by the Clear.
        /// </summary>
        public void UpdateCropLibrary()
        {
            if (combobox_crop.SelectedItem == null)
                return;

            String name = (combobox_crop.SelectedItem as ComboBoxItem).Content as String;
            ImageCroppingParameters value = (combobox_crop.SelectedItem as ComboBoxItem).DataContext as ImageCroppingParameters;
            value.CopyFrom(Crop);

            RallazoRunningContext.Instance.CroppingInventory.CroppingLibrary.Clear();
            RallazoRunningContext.Instance.CroppingInventory.LastUsed = name;
            foreach (ComboBoxItem cbi in combobox_crop.Items)
            {
                name = cbi.Content as String;
                value = (ImageCroppingParameters)cbi.DataContext;
                RallazoRunningContext.Instance.CroppingInventory.Set(name, value);
            }

            RallazoRunningContext.Instance.CroppingInventory.Save();

            LoadCropValues();
        }

        public void LoadCropValues()
        {
            combobox_crop.Items.Clear();

            Int32 cropIndex = -1;
            foreach (String cropName in RallazoRunningContext.Instance.CroppingInventory.CroppingLibrary.Keys)
            {
                cropIndex = combobox_crop.Items.Add(new ComboBoxItem()
                    {
                        Content = cropName,
                        DataContext = RallazoRunningContext.Instance.CroppingInventory.CroppingLibrary[cropName]
                    });

                if (cropName == RallazoRunningContext.Instance.CroppingInventory.LastUsed)
                {
                    combobox_crop.SelectedIndex = cropIndex;
                }
            }
        }

        public void SelectCrop(String name)
        {
            for (Int32 i = 0; i < combobox_crop.Items.Count; i++)
            {
                ComboBoxItem cbi = combobox_crop.Items[i] as ComboBoxItem;
                if (name == (String)cbi.Content)
                {
                    combobox_crop.SelectedIndex = i;
                    return;
                }
            }
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    // Enter goes through Update only when the selection names a library entry;
                    // otherwise it does nothing.
                    if (button_update.IsEnabled)
                        button_update_Click(this, null);
                    break;

                case Key.Escape:
                    DialogResult = false;
                    break;
            }
        }

        /// <summary>
        /// The entry is replaced by a copy of Crop. The dialog returns false when the name
        /// is no longer in the library or saving fails.
        /// </summary>
        private void button_update_Click(object sender, RoutedEventArgs e)
        {
            if (!RallazoRunningContext.Instance.CroppingInventory.CroppingLibrary.ContainsKey(CropName))
            {
                DialogResult = false;
                return;
            }

            // The entry is replaced in memory before saving, so the new values stay in the library
            // even when Save reports failure.
            RallazoRunningContext.Instance.CroppingInventory.CroppingLibrary[CropName] = Crop.Duplicate();

            if (!RallazoRunningContext.Instance.CroppingInventory.Save())
            {
                DialogResult = false;
                return;
            }

            DialogResult = true;
        }

        private void combobox_crop_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_crop.SelectedItem == null)
            {
                CropName = "";
                return;
            }

            ComboBoxItem item = combobox_crop.SelectedItem as ComboBoxItem;

            CropName = item.Content as String;

            // The list can be out of step with the library, so the name is checked again before
            // its values are shown.
            if (RallazoRunningContext.Instance.CroppingInventory.CroppingLibrary.ContainsKey(CropName))
            {
                button_update.IsEnabled = true;
                ucCrop.SetCrop(RallazoRunningContext.Instance.CroppingInventory.CroppingLibrary[CropName].Duplicate());
            }
            else
            {
                button_update.IsEnabled = false;
                ucCrop.SetCrop(null);
            }
        }

        private void button_create_Click(object sender, RoutedEventArgs e)
        {
            WinCrop_Create win = new WinCrop_Create();
            // ShowDialog returns false when the name dialog is cancelled.
            if (!win.ShowDialog().Value)
                return;

            // The name dialog accepts only names the library does not already hold.
            RallazoRunningContext.Instance.CroppingInventory.Set(win.CropName, Crop.Duplicate());

            LoadCropValues();
            // Selecting the new name raises SelectionChanged, which enables Update and shows the
            // stored values.
            SelectCrop(win.CropName);
        }

        private void button_remove_Click(object sender, RoutedEventArgs e)
        {
            if (combobox_crop.SelectedItem == null)
                return;

            String name = (combobox_crop.SelectedItem as ComboBoxItem).Content as String;
            if (MessageBox.Show(String.Format(RallazoStrings.CropValuesRemoveWarning, name),
                RallazoStrings.Warning, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            // Position above the removed entry, reselected after the rebuild; removing the first
            // entry gives -1 and leaves nothing selected.
            Int32 index = combobox_crop.SelectedIndex - 1;

            RallazoRunningContext.Instance.CroppingInventory.Remove(name);
            RallazoRunningContext.Instance.CroppingInventory.LastUsed = "";

            LoadCropValues();

            if (index >= 0)
                combobox_crop.SelectedIndex = index;
        }
    }
}
