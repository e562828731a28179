/*
 * Edits the parameters of the automatic "set line" X calibration: the source basket, the
 * polynomial name, the reference line wavelength, the pixel search range and the emission flag.
 * SetSource stores a duplicate of the given parameters and fills the controls from it. Each
 * handler then writes into that copy and raises ParamsChanged, but only when the parsed value
 * really differs from the stored one. The null guard in each handler makes input before SetSource
 * do nothing. The equality checks keep SetSource's own control updates from raising ParamsChanged
 * whenever the control yields the stored value.
 */
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using MilaVio.Spectrum.Calibration;
using System;

namespace MilaVio.Observation.Process.Step.CalibX.SetLine
{
    /// <summary>
    /// Logique d'interaction pour UC_CalibXAuto_SetLine.xaml
    /// </summary>
    public partial class UC_CalibXAuto_SetLine : System.Windows.Controls.UserControl
    {
        #region attributes

        /// <summary>
        /// A copy owned by this control. Caller objects change only if the caller reads this
        /// property back or applies it after ParamsChanged.
        /// </summary>
        public ProcessStepParams_CalibrationX_SetLine   PARAMETERS_CALIBX_SETLINE { get; private set; }

        #endregion
        #region event methods
        public event EventHandler                       ParamsChanged;

        #endregion        
        #region constructors

        public UC_CalibXAuto_SetLine()
        {
            InitializeComponent();
            LoadStrings();
            // Only these two baskets can be chosen as the line source. Each item carries its
            // BasketId in DataContext, and the selection handler reads it from there.
            this.combobox_source_spectrum.Items.Add(new ComboBoxItem { DataContext = BasketId.Calibration1, Content = BasketId.Calibration1.ToString() });
            this.combobox_source_spectrum.Items.Add(new ComboBoxItem { DataContext = BasketId.Object1, Content = BasketId.Object1.ToString() });
        }

        #endregion

        private void LoadStrings()
        {
            label_polynomial_name.Content           = RallazoStrings.Polynomial;
            label_reference_line.Content            = RallazoStrings.Wavelength;
            label_detection_range.Content           = RallazoStrings.SetLineDetectionRange;
            // The checkbox is labelled with the emission string, so checked means IsEmitive is
            // true.
            this.checkbox_line_type.Content         = RallazoStrings.UC_CalibX_RefPoint_buttonEmission;
        }

        #region public methods

        public void SetSource(ProcessStepParams_CalibrationX_SetLine set_line_calibration_parameters)
        {
            // A null argument leaves the previous copy and controls untouched.
            if (set_line_calibration_parameters == null)
                return;

            this.PARAMETERS_CALIBX_SETLINE  = set_line_calibration_parameters.Duplicate() as ProcessStepParams_CalibrationX_SetLine; 
            // Clearing first makes the combo show nothing when the stored source matches neither
            // item. The null selection this causes is ignored by the selection handler.
            this.combobox_source_spectrum.SelectedItem                  = null;
            foreach(ComboBoxItem item in this.combobox_source_spectrum.Items)
            {
                // Matching uses BasketId.Equals, so equality decides the match, not object
                // identity.
                if( (item.DataContext as BasketId).Equals(this.PARAMETERS_CALIBX_SETLINE.SourceSpectrum))
                {
                    this.combobox_source_spectrum.SelectedItem          = item;
                    break;
                }
            }
            this.textbox_wavelength.Text    = this.PARAMETERS_CALIBX_SETLINE.ReferenceLineWavelength.ToString();
            this.textbox_search_area_x1.Text= this.PARAMETERS_CALIBX_SETLINE.SearchAreaStart.ToString();
            this.textbox_search_area_x2.Text= this.PARAMETERS_CALIBX_SETLINE.SearchAreaEnd.ToString();
            this.checkbox_line_type.IsChecked = this.PARAMETERS_CALIBX_SETLINE.IsEmitive;

            // The list is rebuilt from the polynomial dictionary on every call, and the entry
            // whose name matches PolynomialId is selected. If no entry matches, nothing is
            // selected.
            this.combobox_polynomial_name.Items.Clear();
            foreach (string nameOfPoly in PolynomialDictionary.INSTANCE.Keys)
            {
                double[] tabPoly    = PolynomialDictionary.INSTANCE[nameOfPoly];
                int index           = this.combobox_polynomial_name.Items.Add(new ComboBoxItem { DataContext = tabPoly, Content = nameOfPoly});
                if (nameOfPoly == this.PARAMETERS_CALIBX_SETLINE.PolynomialId)
                    this.combobox_polynomial_name.SelectedIndex = index;
            }
        }
        #endregion

        #region event methods

        private void combobox_polynomial_name_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.PARAMETERS_CALIBX_SETLINE == null)
                return;
            string selectedPoly   = (this.combobox_polynomial_name.SelectedItem as ComboBoxItem)?.Content as string;
            // Both a missing selection and a reselection of the current name are ignored.
            if (selectedPoly == null || this.PARAMETERS_CALIBX_SETLINE.PolynomialId == selectedPoly )
                return;

            this.PARAMETERS_CALIBX_SETLINE.PolynomialId     = selectedPoly;
            // The name and the dictionary's coefficient array are stored together, so
            // PolynomialBackup stays tied to PolynomialId.
            this.PARAMETERS_CALIBX_SETLINE.PolynomialBackup = PolynomialDictionary.INSTANCE[selectedPoly];

            ParamsChanged?.Invoke(sender, e);
        }

        private void textbox_wavelength_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.PARAMETERS_CALIBX_SETLINE == null )
                return;
            // Text that doesn't parse is ignored, and the last valid wavelength stays in the
            // parameters.
            if (!RallazoConvert.TryParse(textbox_wavelength.Text, out double wavelength))
                return;
            if ( this.PARAMETERS_CALIBX_SETLINE.ReferenceLineWavelength == wavelength)
                return;

            this.PARAMETERS_CALIBX_SETLINE.ReferenceLineWavelength  = wavelength;
            ParamsChanged?.Invoke(sender, e);
        }

        private void textbox_search_area_x1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.PARAMETERS_CALIBX_SETLINE == null)
                return;
            // Only whole numbers are accepted. For example, "120.5" leaves SearchAreaStart
            // unchanged.
            if (!int.TryParse(textbox_search_area_x1.Text, out int x1))
                return;
            if (this.PARAMETERS_CALIBX_SETLINE.SearchAreaStart == x1)
                return;

            this.PARAMETERS_CALIBX_SETLINE.SearchAreaStart  = x1;
            ParamsChanged?.Invoke(sender, e);
        }

        private void textbox_search_area_x2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.PARAMETERS_CALIBX_SETLINE == null)
                return;
            // Parsed and stored the same way as the start, on its own.
            if (!int.TryParse(textbox_search_area_x2.Text, out int x2))
                return;
            if (this.PARAMETERS_CALIBX_SETLINE.SearchAreaEnd == x2)
                return;

            this.PARAMETERS_CALIBX_SETLINE.SearchAreaEnd = x2;
            ParamsChanged?.Invoke(sender, e);
        }

        private void checkbox_line_type_Click(object sender, RoutedEventArgs e)
        {
            if (this.PARAMETERS_CALIBX_SETLINE == null)
                return;

            // The checkbox's state decides IsEmitive directly.
            bool isemitive  = this.checkbox_line_type.IsChecked.Value;
            if (this.PARAMETERS_CALIBX_SETLINE.IsEmitive == isemitive)
                return;

            this.PARAMETERS_CALIBX_SETLINE.IsEmitive    = isemitive;
            ParamsChanged?.Invoke(sender, e);
        }

        private void combobox_source_spectrum_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.PARAMETERS_CALIBX_SETLINE == null)
                return;
            BasketId basketId   = (this.combobox_source_spectrum.SelectedItem as ComboBoxItem)?.DataContext as BasketId;
            // A null selection, such as the one caused by SetSource clearing the combo, is
            // ignored, and so is selecting the source that is already stored.
            if (basketId == null || this.PARAMETERS_CALIBX_SETLINE.SourceSpectrum.Equals(basketId))
                return;

            this.PARAMETERS_CALIBX_SETLINE.SourceSpectrum   = basketId;
            ParamsChanged?.Invoke(sender, e);
        }
        #endregion
    }
}
