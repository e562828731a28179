/*
 * Edits one observation site through a form: SetSource copies a RallazoSite into the text boxes,
 * and each box's change handler writes its value back into the shared Site object and raises
 * OnDataUpdated. The m_is_site_set flag is cleared while SetSource fills the boxes, so the
 * handlers that filling triggers update Site without notifying anyone. Notifications start only
 * once SetSource has finished. Coordinates and altitude are written back only when their text
 * parses; otherwise Site keeps its last valid value.
 */
using Microsoft.Win32;
using MilaVio.Common.Context;
using MilaVio.Common.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MilaVio.Observation.Definition.Context
{
    /// <summary>
    /// Logique d'interaction pour UC_Site.xaml
    /// </summary>
    public partial class UC_Site : UserControl
    {
        public RallazoSite Site { get; set; }
        public UC_Site()
        {
            // An empty site is created before InitializeComponent so the change handlers, which
            // dereference Site, have an object to write into even before SetSource is called.
            Site = new RallazoSite();
            InitializeComponent();
            LoadStrings();
        }

        public event EventHandler OnDataUpdated;
        private void NotifyDataUpdated()
        {
            // Until SetSource has completed at least once, edits still change Site but raise no
            // event.
            if (!m_is_site_set) return;
            if (OnDataUpdated != null) OnDataUpdated.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Kept so UserControl_Loaded can collapse the name row again if HideNameRow was set before
        /// the control loaded.
        /// </summary>
        private bool HideName = false;
        private bool m_is_site_set = false;
        public void SetSource(RallazoSite site)
        {
            // Cleared first because each assignment below fires a TextChanged handler; with the
            // flag false, those handlers copy the values back into the new site silently.
            m_is_site_set = false;
            Site = site;
            ucSiteName.Text = site.Name;
            textbox_siteDescription.Text = site.Description;
            textbox_siteLatDeg.Text = site.Latitude.DegreesString;
            textbox_siteLongDeg.Text = site.Longitude.DegreesString;
            textbox_siteAltM.Text = site.Altitude.ToString();
            textbox_UAICode.Text = site.UAICode;
            // Once the control is initialized, the name is written again and the site becomes the
            // DataContext for any bindings in the markup.
            if (IsInitialized)
            {
                ucSiteName.Text = Site.Name;
                DataContext = Site;
            }
            m_is_site_set = true;
        }

        private void LoadStrings()
        {
            label_name.Content = MilaVio.Resources.Localization.RallazoStrings.UCSite_Name;
            label_description.Content = MilaVio.Resources.Localization.RallazoStrings.UCSite_Description;
            label_longitude.Content = MilaVio.Resources.Localization.RallazoStrings.UCSite_Longitude;
            label_longitudeUnit.Content = MilaVio.Resources.Localization.RallazoStrings.UCSite_LongitudeUnit;
            label_latitude.Content = MilaVio.Resources.Localization.RallazoStrings.UCSite_Latitude;
            label_latitudeUnit.Content = MilaVio.Resources.Localization.RallazoStrings.UCSite_LatitudeUnit;
            label_altitude.Content = MilaVio.Resources.Localization.RallazoStrings.UCSite_Altitude;
            label_altitudeUnit.Content = MilaVio.Resources.Localization.RallazoStrings.UCSite_AltitudeUnit;
            label_uaiCode.Content = MilaVio.Resources.Localization.RallazoStrings.UCSite_UAICode;
        }

        #region Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Refreshes the name box from Site, which may have been replaced by SetSource before
            // loading.
            ucSiteName.Text = Site.Name;
            if(HideName){
                row_name.Height = new GridLength(0);
            }
        }

        private void ucSiteName_TextChanged(object sender, EventArgs e)
        {
            Site.Name = ucSiteName.Text;
            NotifyDataUpdated();
        }

        #endregion

        #region Custom inward properties and methods

        public bool HideNameRow
        {
            set
            {
                // The setter collapses the row immediately and records the choice; there is no
                // getter.
                row_name.Height = new GridLength(0);
                HideName = true;
            }
        }

        #endregion

        private void textbox_siteDescription_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A triple click selects the whole description.
            if (e.ClickCount == 3)
            {
                textbox_siteDescription.SelectAll();
            }
        }

        private void ucSiteName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // When the helper returns true for the typed text, the input is marked handled and
            // never reaches the name box.
            e.Handled = MilaVio.Common.Tools.RallazoUiTools.IsAscii32_126(e.Text);
        }

        private void textbox_siteDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            Site.Description = textbox_siteDescription.Text;
            NotifyDataUpdated();
        }

        private void textbox_siteLongDeg_TextChanged(object sender, TextChangedEventArgs e)
        {
            RallazoGeoCoordinate longitude = new RallazoGeoCoordinate();
            double val = 0;
            // A plain number is taken as decimal degrees, for example "2.35" gives Degrees 2.35.
            // Other text is offered to FromString. If both fail, the method returns early, so
            // Site.Longitude and listeners stay unchanged.
            if (RallazoConvert.TryParse(textbox_siteLongDeg.Text, out val)){
                longitude.Degrees = val;
            }
            else{
                if (!longitude.FromString(textbox_siteLongDeg.Text)){
                    return;
                }
            }
            Site.Longitude = longitude;
            NotifyDataUpdated();
        }

        private void textbox_siteLatDeg_TextChanged(object sender, TextChangedEventArgs e)
        {
            RallazoGeoCoordinate latitude = new RallazoGeoCoordinate();
            double val = 0;
            // Same parsing rule as longitude: a number first, then FromString, and no update if
            // both fail.
            if (RallazoConvert.TryParse(textbox_siteLatDeg.Text, out val)){
                latitude.Degrees = val;
            }
            else{
                if (!latitude.FromString(textbox_siteLatDeg.Text)){
                    return;
                }
            }
            Site.Latitude = latitude;
            NotifyDataUpdated();
        }

        private void textbox_siteAltM_TextChanged(object sender, TextChangedEventArgs e)
        {
            double val = 0;
            if (RallazoConvert.TryParse(textbox_siteAltM.Text, out val)){
                // The parsed value is truncated toward zero, so "12.9" stores 12. Changing "12" to
                // "12.0" leaves the integer the same and raises no event; unparseable text is
                // ignored.
                if ((int)val != Site.Altitude){
                    Site.Altitude = (int)val;
                    NotifyDataUpdated();
                }
            }
        }

        private void textbox_UAICode_TextChanged(object sender, TextChangedEventArgs e)
        {
            Site.UAICode = textbox_UAICode.Text;
            NotifyDataUpdated();
        }
    }
}
