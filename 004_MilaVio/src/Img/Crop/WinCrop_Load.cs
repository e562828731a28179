/*
 * Lets the user pick a saved crop entry from the shared cropping library, preview it in the crop
 * control, and either load it or delete it. The combo box is rebuilt from the library keys, and
 * each item carries its parameters in DataContext. A selection stores the name in CropValuesName
 * for the caller to read after a true result, and hands the control the result of Duplicate()
 * rather than the library object.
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
    /// Logique d'interaction pour WinCrop_Load.xaml
    /// </summary>
    public partial class WinCrop_Load : Window
    {
        public string CropValuesName { get; set; } = "";

        public WinCrop_Load()
        {
            InitializeComponent();

            LoadStrings();

            LoadCropValues();

            // LoadCropValues already selects this name while filling; if the name is missing,
            // nothing is selected.
            SelectCrop(RallazoRunningContext.Instance.CroppingInventory.LastUsed);
        }

        private void LoadStrings()
        {
            Title = RallazoStrings.CropLibrary_Load;

            label_name.Content = RallazoStrings.WinNewObserver_name;
            button_load.Content = RallazoStrings.Wnd_FitViewer_buttonLoad;
            button_remove.Content = RallazoStrings.Menu_Remove;
        }

        public void LoadCropValues()
        {
            // Clearing raises SelectionChanged with no item, which resets CropValuesName to empty.
            combobox_crop.Items.Clear();

            Int32 cropIndex = -1;
            foreach (String cropName in RallazoRunningContext.Instance.CroppingInventory.CroppingLibrary.Keys)
            {
                // Items.Add returns the new item's position, which is used to select the last-used
                // entry.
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
            // Exact, case-sensitive string match; with no match the selection is left unchanged.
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

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                DialogResult = false;
            else if (e.Key == Key.Return && combobox_crop.SelectedItem != null)
                DialogResult = true;
        }

        private void button_load_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void combobox_crop_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = combobox_crop.SelectedItem as ComboBoxItem;

            if (item == null)
            {
                CropValuesName = "";
                return;
            }

            CropValuesName = item.Content as String;
            ImageCroppingParameters crop = item.DataContext as ImageCroppingParameters;

            ucCrop.SetCrop(crop.Duplicate());
        }

        private void button_remove_Click(object sender, RoutedEventArgs e)
        {
            if (combobox_crop.SelectedItem == null)
                return;

            // Taken before removal so the entry above the removed one is selected after the
            // rebuild. Removing position 2 selects position 1, while removing the first entry
            // gives -1 and leaves nothing selected.
            Int32 index = combobox_crop.SelectedIndex - 1;

            String name = (combobox_crop.SelectedItem as ComboBoxItem).Content as String;
            if (MessageBox.Show(String.Format(RallazoStrings.CropValuesRemoveWarning, name),
                RallazoStrings.Warning, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            RallazoRunningContext.Instance.CroppingInventory.Remove(name);
            // Cleared so the rebuild selects nothing by itself, leaving the choice to the index
            // above.
            RallazoRunningContext.Instance.CroppingInventory.LastUsed = "";

            LoadCropValues();

            if (index >= 0)
                combobox_crop.SelectedIndex = index;
        }
    }
}
