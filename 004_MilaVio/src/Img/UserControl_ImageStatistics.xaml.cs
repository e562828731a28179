/*
 * Shows pixel statistics of a sub-area of an acquired image in a set of value labels, and colors
 * the maximum label by saturation. The constructor fills the caption labels from localized
 * strings, and SetWTColor switches all labels to a white-and-aquamarine palette. ComputeFromImage
 * builds a RallazoImageStats<int> over the image and area, asks it for saturation flags, and
 * writes the formatted results through the string properties. Nothing is shown until
 * ComputeFromImage is called, and that call does nothing while the control is not yet initialized.
 */
using MilaVio.Common.Log;
using MilaVio.Common.Units;
using MilaVio.Resources.Localization;
using System.Windows.Media;

namespace MilaVio.Img
{
    /// <summary>
    /// Interaction logic for UserControl_ImageStatistics.xaml
    /// </summary>
    public partial class UserControl_ImageStatistics
    {
        /// <summary>
        /// Construction. Nothing particular.
        /// </summary>
        public UserControl_ImageStatistics()
        {
            InitializeComponent();
            // LoadStrings uses the labels that InitializeComponent creates, so it has to run after
            // it.
            LoadStrings();
        }

        private void LoadStrings()
        {
            label_max     .Content = RallazoStrings.UCWTStats_max;
            label_min     .Content = RallazoStrings.UCWTStats_min;
            label_average .Content = RallazoStrings.UCWTStats_average;
            label_mean    .Content = RallazoStrings.UCWTStats_mean;
            label_total   .Content = RallazoStrings.UCWTStats_total;
        }

        /// <summary>
        /// Caption labels turn white and value labels aquamarine; nothing here restores the earlier
        /// colors.
        /// </summary>
        public void SetWTColor()
        {
            label_max      .Foreground = label_min      .Foreground = label_average      .Foreground = label_mean      .Foreground = label_total      .Foreground = Brushes.White;
            label_statPixelMax.Foreground = label_statPixelMin.Foreground = label_statPixelAverage.Foreground = label_statPixelMean.Foreground = label_statPixelTotalCount.Foreground = Brushes.Aquamarine;
        }

        /// <summary>
        /// Get/set the value of the label Max.
        /// </summary>
        public string ValueMax
        {
            get { return label_statPixelMax.Content.ToString(); }
            set { label_statPixelMax.Content = value; }
        }

        /// <summary>
        /// Get/set the value of the label Min.
        /// </summary>
        public string ValueMin
        {
            get { return label_statPixelMin.Content.ToString(); }
            set { label_statPixelMin.Content = value; }
        }

        /// <summary>
        /// Get/set the value of the label Average.
        /// </summary>
        public string ValueAverage
        {
            get { return label_statPixelAverage.Content.ToString(); }
            set { label_statPixelAverage.Content = value; }
        }

        /// <summary>
        /// Get/set the value of the label Mean.
        /// </summary>
        public string ValueMean
        {
            get { return label_statPixelMean.Content.ToString(); }
            set { label_statPixelMean.Content = value; }
        }

        /// <summary>
        /// Get/set the value of the label Total Count.
        /// </summary>
        public string ValueTotalCount
        {
            get { return label_statPixelTotalCount.Content.ToString(); }
            set { label_statPixelTotalCount.Content = value; }
        }

        /// <summary>
        /// Compute statistics from the stacked image.
        /// </summary>
        /// <param name="p_inImage">Image to compute.</param>
        /// <param name="p_inSubArea">Work area.</param>
        public void ComputeFromImage(RallazoImageAcq p_inImage, RallazoAreaInt p_inSubArea)
		{
            // Returns without touching any label until WPF has finished initializing the control.
            if (this.IsInitialized)
            {
                RallazoImageStats<int> l_stats = new RallazoImageStats<int>(p_inImage, p_inSubArea);

                bool l_satFull, l_satMost;
                double l_per, l_perTrigger;
                // The two flags decide the background of the maximum label below; full saturation
                // is checked before mostly saturated.
                l_stats.ComputeSaturation(out l_satFull, out l_satMost, out l_per, out l_perTrigger);

                ValueMax           = l_stats.Max        .ToString();
                ValueMin           = l_stats.Min        .ToString();
                // Format ".00" gives two decimals with no leading zero, e.g. 0.5 shows as ".50";
                // "0." below rounds the sum to a whole number, e.g. 1234.6 shows as "1235".
                ValueAverage       = l_stats.Average    .ToString(".00");
                ValueMean          = l_stats.Mean       .ToString(".00");
                ValueTotalCount    = l_stats.Sum        .ToString("0.");

                // Red marks full saturation, and orange marks the weaker case only when the first
                // is false.
                if(l_satFull)
                {
                    label_statPixelMax.Background = Brushes.Red;
                }
                else if(l_satMost)
                {
                    label_statPixelMax.Background = Brushes.Orange;
                }
                else
                {
                    // Copies the average label's background so the maximum label matches the
                    // others again, clearing a red or orange left by an earlier call.
                    label_statPixelMax.Background = label_statPixelAverage.Background;
                }
            }
        }
    }
}
