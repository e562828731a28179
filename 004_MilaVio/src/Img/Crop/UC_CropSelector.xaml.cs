/*
 * Shows which saved crop set in the application inventory equals the current crop, and lets the
 * user load or save named sets through dialogs. SetCrop looks the crop up by value and shows its
 * name, or "-" when no set matches. Loading records the chosen name as the inventory's LastUsed,
 * fetches that entry and raises CroppingValuesChanged with it. Saving passes the current crop to
 * the save dialog, then refreshes the label.
 */
using System;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;

using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using MilaVio.Resources.Localization;

namespace MilaVio.Img.Crop
{
    /// <summary>
    /// Class for cropping image
    /// </summary>
    public partial class UC_CropSelector : UserControl
    {
        #region Event

        public event EventHandler<ImageCroppingParameters> CroppingValuesChanged;
        #endregion



        #region Properties

        /// <summary>
        /// Replaced by SetCrop and by a successful load; the save dialog receives this instance.
        /// </summary>
        public ImageCroppingParameters Crop { get; set; } = new ImageCroppingParameters();

        #endregion

        #region Constructor

        /// <summary>
        /// "Constructor"
        /// </summary>
        public UC_CropSelector()
        {
            InitializeComponent();
            // The labels and buttons set in LoadStrings exist only after InitializeComponent.
            LoadStrings();
        }
        
        private void LoadStrings()
        {
            label_current.Content = RallazoStrings.WinCropManager_Current;
            button_load.Content = RallazoStrings.PageAcquisition_button_loadFile;
            button_save.Content = RallazoStrings.PageAcquisition_button_saveFile;
        }

        #endregion
        public void SetCrop(ImageCroppingParameters crop)
        {
            Crop = crop;
            string values_name;
            // Matches by value and takes the first equal set found in the inventory.
            if (RallazoRunningContext.Instance.CroppingInventory.LookFor(crop, out values_name))
            {

                label_current_crop.Content = values_name;
            }
            else
            {
                label_current_crop.Content = "-";
            }
        }
        #region event
        private void button_load_Click(object sender, RoutedEventArgs e)
        {
            var win = new WinCrop_Load();
            // ShowDialog returns bool?, so a false result returns here, while true or null carries
            // on.
            if (!win.ShowDialog() == true)
                return;
            // LastUsed changes before the lookup, so it stays set even when Get fails. It reaches
            // the file only at the inventory's next Save.
            RallazoRunningContext.Instance.CroppingInventory.LastUsed = win.CropValuesName;
            if(!RallazoRunningContext.Instance.CroppingInventory.Get(RallazoRunningContext.Instance.CroppingInventory.LastUsed, out ImageCroppingParameters crop))
            {
                return;
            }
            label_current_crop.Content = RallazoUiTools.TxtToLabel(RallazoRunningContext.Instance.CroppingInventory.LastUsed);
            // This is the inventory's stored instance, so receivers of the event that edit it
            // change the library entry in memory.
            Crop = crop;
            CroppingValuesChanged?.Invoke(this, crop);
        }

        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            var win = new WinCrop_Save();
            win.SetCrop(Crop);
            if (!win.ShowDialog() == true)
                return;
            // Runs the lookup again so the label reflects what the inventory now holds for the
            // current crop.
            SetCrop( Crop);
        }
        
        #endregion
    }
}
