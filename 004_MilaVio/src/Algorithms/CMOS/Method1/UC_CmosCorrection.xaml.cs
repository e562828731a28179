/*
 * Lets the user pick a kernel size and run ImageSigmaResults.ComputeSigmaLevels on the current
 * image. It then lists the non-empty levels from highest to lowest and passes the level map to the
 * pixel overlay tool.
 */
using MilaVio.Algorithms.CMOS.Method1;
using MilaVio.Common.Log;
using MilaVio.Img;
using MilaVio.Img.WorkingTools;
using MilaVio.Resources.Localization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Algorithms.CMOS.Method1
{
    /// <summary>
    /// Description du composant d&#233;fini.
    /// </summary>
    public partial class UC_CmosCorrection : UserControl
    {
        RallazoImageAcq ImageSource { get; set; } = new RallazoImageAcq();
        UCWT_CmosCorrections uc_show_pixels = new UCWT_CmosCorrections();
        int max_level;
        Dictionary<int, ImageSigmaResults> m_sigma_level_map = new Dictionary<int, ImageSigmaResults>();
        public UC_CmosCorrection()
        {
            this.InitializeComponent();
            uc_image.AddTools(uc_show_pixels, false, false, true);
        }

        public void SetImage(RallazoImageAcq image)
        {
            ImageSource = image;
            uc_image.SetCurrentImage(image);            
        }


        private void button_sigma_level_Click(object sender, RoutedEventArgs e)
        {
            // The kernel size is parsed from the selected item's DataContext, so an item must be
            // selected.
            int kernelSize = int.Parse((combobox_kernelsize.SelectedItem as ComboBoxItem).DataContext.ToString());
            max_level = ImageSigmaResults.ComputeSigmaLevels(ImageSource.DATA, ImageSource.Width, kernelSize, out m_sigma_level_map);

            listview_results.Items.Clear();
            // Levels need not be contiguous; ContainsKey skips gaps such as a missing level 4
            // between levels 3 and 5.
            for (int i = max_level; i >= 0; i--)
            {
                if (m_sigma_level_map.ContainsKey(i))
                {
                    listview_results.Items.Add(m_sigma_level_map[i]);
                }
            }

            uc_show_pixels.SetDataContext(m_sigma_level_map);
        }
    }
}
