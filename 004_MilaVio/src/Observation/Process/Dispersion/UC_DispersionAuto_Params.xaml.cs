/*
 * Edits the parameters of the automatic dispersion step in a WPF control. SetSource loads a
 * duplicate of the caller's parameters into text boxes and into a combo box of reference line
 * sets. The OK button handler then parses every field back into that private copy. Each
 * TextChanged handler colours its own box when the text does not parse and switches the OK button
 * on or off, so the button follows whether a new, valid value has been typed. ParamsChanged is
 * raised only when every field parsed, and GetParams hands out a duplicate of whatever the copy
 * holds at that moment.
 */
using System;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MilaVio.Spectrum;
using MilaVio.Observation.Process.Params;

namespace MilaVio.Observation.Process.Dispersion
{
    /// <summary>
    /// Logique d'interaction pour UC_DispersionAuto_Params.xaml
    /// </summary>
    public partial class UC_DispersionAuto_Params : UserControl
    {

        #region Event
        /// <summary>
        /// Raised by the OK button handler only when all seven text fields parse and a reference
        /// line set is selected and accepted. It carries no data, so subscribers read the values
        /// through GetParams.
        /// </summary>
        public event EventHandler ParamsChanged;
        #endregion

        #region Propriétés publiques
        /// <summary>
        /// The control's working copy. SetSource replaces it and the OK click writes into it field
        /// by field; the private setter means outside code swaps it only through SetSource.
        /// </summary>
        public ProcessStepParams_DispersionAuto PARAMS_DISPERSION_AUTO
        {
            get;
            private set;
        }
        #endregion

        #region Attributs
        /// <summary>
        /// Background that restores a box after it was coloured for an invalid entry. The
        /// constructor takes it from textbox_backRate, and every text box then uses it.
        /// </summary>
        private Brush m_default_background = Brushes.Transparent;
        #endregion

        /// <summary>
        /// Constructeur de controle permettant le réglage des paramètres de l'étape "Dispersion auto"
        /// </summary>
        public UC_DispersionAuto_Params()
        {
            // Created before InitializeComponent so that any TextChanged or SelectionChanged
            // handler running while the XAML loads finds a non-null object to compare with.
            PARAMS_DISPERSION_AUTO = new ProcessStepParams_DispersionAuto();
            InitializeComponent();
            // Read only after InitializeComponent, when the text box exists; until then the field
            // keeps Transparent.
            m_default_background = textbox_backRate.Background;
            LoadString();
        }

        #region Methodes
        /// <summary>
        /// Initialisation des textes en fonction de la langue
        /// </summary>
        void LoadString()
        {
            label_header.Content = RallazoStrings.UC_DispersionParamsHeader;
            label_spectrumCalibRefLines.Content = RallazoStrings.UC_DispersionParamsHeaderRefLines;
        }

        private void NotifyParamsChanged()
        {
            // Checks for subscribers so that raising the event with none attached does not throw;
            // the sender is this control.
            if (ParamsChanged != null)
                ParamsChanged(this, new EventArgs());
        }

        /// <summary>
        /// On précharge les valeurs proposées par défaut
        /// </summary>
        /// <param name="paramDispAuto"></param>
        public void SetSource(ProcessStepParams_DispersionAuto paramDispAuto)
        {
            // Work on a copy so edits never touch the caller's object. This must come before the
            // text assignments below: each one fires its TextChanged handler, which compares
            // against these values, so the loaded values match and leave the OK button as it is.
            PARAMS_DISPERSION_AUTO = (paramDispAuto.Duplicate() as ProcessStepParams_DispersionAuto);
            // "0.###" keeps at most three decimals, so a stored 2.5 is shown as "2.5" and 0.12345
            // as "0.123".
            textbox_backRate.Text = PARAMS_DISPERSION_AUTO.BackgndRate.ToString("0.###");
            textbox_minIdLines.Text = PARAMS_DISPERSION_AUTO.MinimalIdendifiedLine.ToString();
            textbox_polyDegree.Text = PARAMS_DISPERSION_AUTO.DispersionPolynomialDegree.ToString();
            textbox_residualTolerance.Text = PARAMS_DISPERSION_AUTO.ResidualTolerance_nm.ToString("0.###");
            textbox_section.Text = PARAMS_DISPERSION_AUTO.TailleTroncon.ToString();
            textbox_thresholdSigmaCoref.Text = PARAMS_DISPERSION_AUTO.ThresholdSigmaCoef.ToString();
            textbox_MinNbPixelInLine.Text = PARAMS_DISPERSION_AUTO.MinPixelInLine.ToString();
            // If an item was selected, clearing drops that selection, so SelectionChanged runs
            // with no selected item and returns at once. The list is rebuilt from the keys of
            // DIC_LINES on every call.
            combobox_spectrumAutocalibRefLines.Items.Clear();
            foreach (string name in AutoCalibrationParams.INSTANCE.Lines.DIC_LINES.Keys)
            {
                int index = combobox_spectrumAutocalibRefLines.Items.Add(
                     new ComboBoxItem() { DataContext = name, Content = name }
                    );
                // Selecting the entry whose key equals the stored set's NAME fires
                // SelectionChanged, which sees the same name and so leaves the OK button alone.
                // When no key matches, nothing is selected and OK fails on the combo box until the
                // user picks one.
                if (name == PARAMS_DISPERSION_AUTO.ReferencesLines.NAME)
                {
                    combobox_spectrumAutocalibRefLines.SelectedIndex = index;
                }
            }

        }

        /// <summary>
        /// Affiche, ou non, les paramètres spécifiques de la dispersion
        /// </summary>
        public void SHOW_DETAILS(bool show)
        {
            // Collapsed, unlike Hidden, also frees the space the grid took in the layout.
            grid_details.Visibility = (show ? Visibility.Visible : Visibility.Collapsed);
        }

        #endregion

        #region Events
        /// <summary>
        /// Validation des paramètres globaux
        /// </summary>
        private void button_set_Click(object sender, RoutedEventArgs e)
        {
            // Each field that parses is written into the working copy at once, even when a later
            // field fails. A failed validation can therefore leave the copy partly updated while
            // ParamsChanged is not raised.
            bool paramsAreOk = true;
            {
                int temp_int; double temp_double;

                // Doubles go through RallazoConvert.TryParse and integers through int.TryParse;
                // temp_int and temp_double are reused for every field.
                if (RallazoConvert.TryParse(textbox_backRate.Text, out temp_double))
                    PARAMS_DISPERSION_AUTO.BackgndRate = temp_double;
                else paramsAreOk = false;

                if (int.TryParse(textbox_minIdLines.Text, out temp_int))
                    PARAMS_DISPERSION_AUTO.MinimalIdendifiedLine = temp_int;
                else paramsAreOk = false;

                if (int.TryParse(textbox_polyDegree.Text, out temp_int))
                    PARAMS_DISPERSION_AUTO.DispersionPolynomialDegree = temp_int;
                else paramsAreOk = false;

                if (RallazoConvert.TryParse(textbox_residualTolerance.Text, out temp_double))
                    PARAMS_DISPERSION_AUTO.ResidualTolerance_nm = temp_double;
                else paramsAreOk = false;

                if (int.TryParse(textbox_section.Text, out temp_int))
                    PARAMS_DISPERSION_AUTO.TailleTroncon = temp_int;
                else paramsAreOk = false;

                if (int.TryParse(textbox_thresholdSigmaCoref.Text, out temp_int))
                    PARAMS_DISPERSION_AUTO.ThresholdSigmaCoef = temp_int;
                else paramsAreOk = false;

                if (int.TryParse(textbox_MinNbPixelInLine.Text, out temp_int))
                    PARAMS_DISPERSION_AUTO.MinPixelInLine = temp_int;
                else paramsAreOk = false;


                // A null selected item counts as invalid; otherwise the item's DataContext holds
                // the key it was added with in SetSource.
                ComboBoxItem cbItem = combobox_spectrumAutocalibRefLines.SelectedItem as ComboBoxItem;
                if (cbItem == null) paramsAreOk = false;
                else
                {
                    string name = cbItem.DataContext as string;
                    if (name != PARAMS_DISPERSION_AUTO.ReferencesLines.NAME &&
                        !AutoCalibrationParams.INSTANCE.Lines.DIC_LINES.ContainsKey(name))
                        paramsAreOk = false;
                    else PARAMS_DISPERSION_AUTO.ReferencesLines = AutoCalibrationParams.INSTANCE.Lines.DIC_LINES[name].ReferencesLines.Duplicate();
                }

                // Only raising the event depends on the outcome; the values already written stay
                // either way.
                if (paramsAreOk) NotifyParamsChanged();
            }
            // The button is disabled whether or not the fields passed. After a failed attempt it
            // comes back only when a TextChanged or SelectionChanged handler enables it again.
            button_set.IsEnabled = false;
        }

        /// <summary>
        /// Retourne une copie des paramètres validés
        /// </summary>
        public bool GetParams(out ProcessStepParams_DispersionAuto p_outParams)
        {
            // Returns a duplicate rather than the working copy itself. The result is always true,
            // and nothing here checks that OK was clicked.
            p_outParams = (PARAMS_DISPERSION_AUTO.Duplicate() as ProcessStepParams_DispersionAuto);
            return true;
        }

        private void combobox_spectrumAutocalibRefLines_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem cbItem = combobox_spectrumAutocalibRefLines.SelectedItem as ComboBoxItem;
            if (cbItem == null) return;
            string name = cbItem.DataContext as string;
            // Only a name that differs from the stored set enables OK; choosing the stored name
            // again does not disable it.
            if (AutoCalibrationParams.INSTANCE.Lines.DIC_LINES.ContainsKey(name))
            {
                if (name != PARAMS_DISPERSION_AUTO.ReferencesLines.NAME)
                {
                    button_set.IsEnabled = true;
                }
                // The tooltip shows the set's ToString text; a name missing from DIC_LINES clears
                // the tooltip instead.
                LinesReference lr = AutoCalibrationParams.INSTANCE.Lines.DIC_LINES[name];
                combobox_spectrumAutocalibRefLines.ToolTip = lr.ToString();
            }
            else combobox_spectrumAutocalibRefLines.ToolTip = "";
        }
        #endregion

        #region Textbox
        /// <summary>
        /// Restriction de la saisie pour valeur entière
        /// </summary>
        private void textbox_int_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int num;
            // e.Text holds only the typed characters, so "7" passes while "-" or "," fails
            // int.TryParse and is blocked; a minus sign cannot be typed this way.
            e.Handled = !int.TryParse(e.Text, out num);
        }
        /// <summary>
        /// Restriction de la saisie pour valeur double à la virgule
        /// </summary>
        private void textbox_double_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            double num;
            // Only the inserted characters are checked. Whether a separator is accepted depends on
            // RallazoConvert.TryParse.
            e.Handled = !RallazoConvert.TryParse(e.Text, out num);
        }

        private void textbox_minIdLines_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each handler checks its own box alone. An invalid entry disables the OK button and a
            // new value enables it.
            bool paramsChanged = true;
            int newValue;
            // Empty text fails int.TryParse too, so clearing a box colours it and disables OK.
            if (!int.TryParse(textbox_minIdLines.Text, out newValue))
            {
                textbox_minIdLines.Background = Brushes.Coral;
                paramsChanged = false;
            }
            else
            {
                textbox_minIdLines.Background = m_default_background;
            }
            // A value equal to the stored one is not a change, so it leaves the OK button as it is.
            if (paramsChanged && newValue == PARAMS_DISPERSION_AUTO.MinimalIdendifiedLine)
                paramsChanged = button_set.IsEnabled;
            // Example with a stored value of 3: typing 4 enables OK, and changing back to 3 keeps
            // it enabled. Any text that does not parse disables OK, even if another box holds a
            // valid change.
            button_set.IsEnabled = paramsChanged;
        }
        /// <summary>
        /// Same rule as the box above, compared with DispersionPolynomialDegree.
        /// </summary>
        private void textbox_polyDegree_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool paramsChanged = true;
            int newValue;
            if (!int.TryParse(textbox_polyDegree.Text, out newValue))
            {
                textbox_polyDegree.Background = Brushes.Coral;
                paramsChanged = false;
            }
            else
            {
                textbox_polyDegree.Background = m_default_background;
            }
            if (paramsChanged && newValue == PARAMS_DISPERSION_AUTO.DispersionPolynomialDegree)
                paramsChanged = button_set.IsEnabled;
            button_set.IsEnabled = paramsChanged;
        }
        /// <summary>
        /// Same rule, compared with MinPixelInLine.
        /// </summary>
        private void textbox_MinNbPixelInLine_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool paramsChanged = true;
            int newValue;
            if (!int.TryParse(textbox_MinNbPixelInLine.Text, out newValue))
            {
                textbox_MinNbPixelInLine.Background = Brushes.Coral;
                paramsChanged = false;
            }
            else
            {
                textbox_MinNbPixelInLine.Background = m_default_background;
            }
            if (paramsChanged && newValue == PARAMS_DISPERSION_AUTO.MinPixelInLine)
                paramsChanged = button_set.IsEnabled;
            button_set.IsEnabled = paramsChanged;
        }
        /// <summary>
        /// Same rule, compared with TailleTroncon.
        /// </summary>
        private void textbox_section_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool paramsChanged = true;
            int newValue;
            if (!int.TryParse(textbox_section.Text, out newValue))
            {
                textbox_section.Background = Brushes.Coral;
                paramsChanged = false;
            }
            else
            {
                textbox_section.Background = m_default_background;
            }
            if (paramsChanged && newValue == PARAMS_DISPERSION_AUTO.TailleTroncon)
                paramsChanged = button_set.IsEnabled;
            button_set.IsEnabled = paramsChanged;
        }
        /// <summary>
        /// The double fields compare with exact equality. Typing 1.50 when 1.5 is stored parses to
        /// the same double and leaves OK as it is, while any other value enables it.
        /// </summary>
        private void textbox_backRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool paramsChanged = true;
            double newValue;
            if (!RallazoConvert.TryParse(textbox_backRate.Text, out newValue))
            {
                textbox_backRate.Background = Brushes.Coral;
                paramsChanged = false;
            }
            else
            {
                textbox_backRate.Background = m_default_background;
            }
            if (paramsChanged && newValue == PARAMS_DISPERSION_AUTO.BackgndRate)
                paramsChanged = button_set.IsEnabled;
            button_set.IsEnabled = paramsChanged;
        }
        /// <summary>
        /// This coefficient is read as an integer here and in the OK handler, so typing a decimal
        /// value is refused.
        /// </summary>
        private void textbox_thresholdSigmaCoref_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool paramsChanged = true;
            int newValue;
            if (!int.TryParse(textbox_thresholdSigmaCoref.Text, out newValue))
            {
                textbox_thresholdSigmaCoref.Background = Brushes.Coral;
                paramsChanged = false;
            }
            else
            {
                textbox_thresholdSigmaCoref.Background = m_default_background;
            }
            if (paramsChanged && newValue == PARAMS_DISPERSION_AUTO.ThresholdSigmaCoef)
                paramsChanged = button_set.IsEnabled;
            button_set.IsEnabled = paramsChanged;
        }
        /// <summary>
        /// Same check as the background rate, compared with ResidualTolerance_nm.
        /// </summary>
        private void textbox_residualTolerance_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool paramsChanged = true;
            double newValue;
            if (!RallazoConvert.TryParse(textbox_residualTolerance.Text, out newValue))
            {
                textbox_residualTolerance.Background = Brushes.Coral;
                paramsChanged = false;
            }
            else
            {
                textbox_residualTolerance.Background = m_default_background;
            }
            if (paramsChanged && newValue == PARAMS_DISPERSION_AUTO.ResidualTolerance_nm)
                paramsChanged = button_set.IsEnabled;
            button_set.IsEnabled = paramsChanged;
        }
        #endregion

    }
}
