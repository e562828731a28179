using MilaVio.Resources.Localization;
using System.Windows;
using System.Windows.Media;

namespace MilaVio.Img
{
    /// <summary>
    /// Interaction logic for UserControl_ImageFWHM.xaml
    /// </summary>
    public partial class UserControl_ImageFWHM
    {
        /// <summary>
        /// Construction. Nothing particular.
        /// </summary>
        public UserControl_ImageFWHM()
        {
            InitializeComponent();
            LoadStrings();
        }

        private void LoadStrings()
        {
            label_lblFwhmX.Content = RallazoStrings.UCWTFwhm_fwhmX;
            label_lblFwhmY.Content = RallazoStrings.UCWTFwhm_fwhmY;
            label_lblPosX .Content = RallazoStrings.UCWTFwhm_posX;
            label_lblPosY .Content = RallazoStrings.UCWTFwhm_posY;
        }

        public void SetWTColor()
        {
            // Colours for the dark theme: white captions, aquamarine values.
            label_lblFwhmX.Foreground = label_lblFwhmY.Foreground = label_lblPosX.Foreground = label_lblPosY.Foreground = Brushes.White;
            label_fwhmX   .Foreground = label_fwhmY   .Foreground = label_fwhmPosX   .Foreground = label_fwhmPosY   .Foreground = Brushes.Aquamarine;
        }

        #region properties

        /// <summary>
        /// Get/set the value of the label X.
        /// </summary>
        public string FWHM_X
        {
            // Content is never null here since labels start at "-" and only strings are assigned.
            get { return label_fwhmX.Content.ToString(); }
            set { label_fwhmX.Content = value; }
        }

        /// <summary>
        /// Get/set the value of the label Y.
        /// </summary>
        public string FWHM_Y
        {
            get { return label_fwhmY.Content.ToString(); }
            set { label_fwhmY.Content = value; }
        }

        /// <summary>
        /// Get/set the value of the label Pos X.
        /// </summary>
        public string FWHM_POSX
        {
            get { return label_fwhmPosX.Content.ToString(); }
            set { label_fwhmPosX.Content = value; }
        }

        /// <summary>
        /// Get/set the value of the label Pos Y.
        /// </summary>
        public string FWHM_POSY
        {
            get { return label_fwhmPosY.Content.ToString(); }
            set { label_fwhmPosY.Content = value; }
        }

        #endregion

        /// <summary>
        /// Set the content of the widget using a structure of values.
        /// </summary>
        /// <param name="p_inValues">The structure of values.</param>
        public void SetFWHMValues(RallazoFWHM p_inValues)
        {
            // Before initialization the labels are skipped and the values are dropped.
            if (this.IsInitialized)
            {
                // Two decimals for widths and positions, e.g. 3.456 shows as "3.46".
                FWHM_X    = p_inValues.X    .ToString("0.00");
                FWHM_Y    = p_inValues.Y    .ToString("0.00");
                FWHM_POSX = p_inValues.PosX .ToString("0.00");
                FWHM_POSY = p_inValues.PosY .ToString("0.00");
            }
        }

        /// <summary>
        /// Clear the content of the widget.
        /// </summary>
        public void RazFWHMValues()
        {
            // "-" matches the XAML default and means no value.
            FWHM_X    = "-";
            FWHM_Y    = "-";
            FWHM_POSX = "-";
            FWHM_POSY = "-";
        }
    }
}
