/*
 * Edits the line correlation settings, which are a residual tolerance, a minimum identified line
 * count, a polynomial degree and a filter flag. SetSource copies a parameter set into the text
 * boxes with notifications turned off. Each edit colours a box coral when its text does not parse,
 * then raises ParametersChanged. GetParameters reads the boxes back into the held Parameters
 * object on demand; typing alone does not update it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using MilaVio.Algorithms.AutomaticCalibration.Parameters;

namespace MilaVio.Algorithms.AutomaticCalibration.UI {
    /// <summary>
    /// Logique d'interaction pour UC_LinesCorrelationParameters.xaml
    /// </summary>
    public partial class UC_LinesCorrelationParameters : UserControl {
        public LinesCorrelationParameters Parameters {
            get;
            private set;
        }

        /// <summary>
        /// Background of the text boxes as loaded from XAML, restored when a box goes back to valid
        /// text.
        /// </summary>
        private Brush m_default_background;
        /// <summary>
        /// Stays false until construction finishes and during SetSource, so programmatic text
        /// changes do not raise ParametersChanged.
        /// </summary>
        private bool m_allow_event;
        /// <summary>
        /// Evénement déclenché lorsque les paramètres ont changé
        /// </summary>
        public event EventHandler ParametersChanged;

        /// <summary>
        /// Constructeur
        /// </summary>
        public UC_LinesCorrelationParameters() {
            // Created before InitializeComponent so Parameters is never null, even if handlers run
            // while the XAML loads.
            this.Parameters = new LinesCorrelationParameters();
            this.InitializeComponent();
            // Captured only after InitializeComponent, when the XAML background has been applied.
            this.m_default_background = this.textbox_minIdLines.Background;
            this.LoadString();
            m_allow_event = true;
        }
        /// <summary>
        /// Write-only switch; the polynomial degree row stays visible in both modes.
        /// </summary>
        public bool ShowMinimalInterface {
            set {
                this.label_residualTolerance.Visibility = this.textbox_residualTolerance.Visibility = this.label_MinIdentifiedLines.Visibility =
                    this.textbox_minIdLines.Visibility = checkbox_filterBadLines.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        /// <summary>
        /// Renvoit la paramétrisation
        /// </summary>
        /// <returns> Paramètres retournés </returns>
        public LinesCorrelationParameters GetParameters() {
            // Text that does not parse leaves the previous value in place rather than failing.
            this.Parameters.FilterPoorLines = checkbox_filterBadLines.IsChecked.Value;
            int value;
            double tolerance;
            if(RallazoConvert.TryParse(this.textbox_residualTolerance.Text, out tolerance)) {
                // The tolerance is rounded to a whole number before it is stored, e.g. 2.6 is
                // stored as 3.
                this.Parameters.ResidualTolerance_nm = (int)Math.Round(tolerance);
            }
            if(int.TryParse(this.textbox_minIdLines.Text, out value)) {
                this.Parameters.MinimalIdendifiedLineCount = value;
            }
            if(int.TryParse(this.textbox_polyDegree.Text, out value)) {
                this.Parameters.CalibXPolynomialDegree = value;
            }
            return this.Parameters;
        }

        /// <summary>
        /// Charge les chaînes de caractères à afficher
        /// </summary>
        private void LoadString() {
            this.label_residualTolerance.Content = RallazoStrings.UcCalibXeShelParam_ResidualTolerance;
            this.label_residualTolerance.ToolTip = RallazoStrings.UcLinesCorrelationParameters_ResidualToleranceTooltip;

            this.label_MinIdentifiedLines.Content = RallazoStrings.UcCalibXeShelParam_MinLines;
            this.label_MinIdentifiedLines.ToolTip = RallazoStrings.UcLinesCorrelationParameters_MinIdentifiedLinesTooltip;

            label_polyDegree.Content = RallazoStrings.UcCalibXeShelParam_PolynomialDegree;

            this.label_filterBadLines.Content = RallazoStrings.UcCalibFilterPoorLines;
            this.label_filterBadLines.ToolTip = RallazoStrings.UcCalibFilterPoorLines_tooltip;
        }

        public void SetTextBrush(System.Windows.Media.Brush label_brush, System.Windows.Media.Brush text_brush) {
            textbox_minIdLines.Foreground = textbox_polyDegree.Foreground = textbox_residualTolerance.Foreground = text_brush;
            label_MinIdentifiedLines.Foreground = label_polyDegree.Foreground = label_residualTolerance.Foreground = label_brush;
        }
        private void NotifyParamsChanged() {
            // IsInitialized guards against TextChanged events raised while the XAML is still
            // loading.
            if(m_allow_event == false || this.IsInitialized == false) {
                return;
            }
            if(this.ParametersChanged != null) {
                this.ParametersChanged(this, new EventArgs());
            }
        }
        public void SetSource(LinesCorrelationParameters paramDispAuto) {
            m_allow_event = false;
            // The control keeps its own duplicate, so edits made here do not touch the caller's
            // instance until GetParameters is read.
            this.Parameters = paramDispAuto.Duplicate();

            // These assignments still fire the TextChanged handlers, which recolour the boxes, but
            // NotifyParamsChanged returns early while m_allow_event is false.
            this.textbox_residualTolerance.Text = this.Parameters.ResidualTolerance_nm.ToString("0.###");
            this.textbox_minIdLines.Text = this.Parameters.MinimalIdendifiedLineCount.ToString();
            this.textbox_polyDegree.Text = this.Parameters.CalibXPolynomialDegree.ToString();
            this.checkbox_filterBadLines.IsChecked = this.Parameters.FilterPoorLines;
            m_allow_event = true;
        }
        #region EVENTS
        private void textbox_int_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            int val;
            // Each typed chunk must parse as an int on its own, so digits pass but a letter or a
            // lone "-" is blocked; pasted text does not go through this check.
            e.Handled = int.TryParse(e.Text, out val) == false;
        }
        private void textbox_double_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            double val;
            e.Handled = RallazoConvert.TryParse(e.Text, out val) == false;
        }
        private void Textbox_residualTolerance_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            double value;
            // Empty text fails to parse and turns the box coral too; ParametersChanged is raised
            // whether or not the text is valid.
            if(!RallazoConvert.TryParse(this.textbox_residualTolerance.Text, out value)) {
                this.textbox_residualTolerance.Background = Brushes.Coral;
            } else {
                this.textbox_residualTolerance.Background = this.m_default_background;
            }
            this.NotifyParamsChanged();
        }

        private void Textbox_minIdLines_TextChanged(object sender, TextChangedEventArgs e) {
            int value;
            if(!int.TryParse(this.textbox_minIdLines.Text, out value)) {
                this.textbox_minIdLines.Background = Brushes.Coral;
            } else {
                this.textbox_minIdLines.Background = this.m_default_background;
            }
            this.NotifyParamsChanged();
        }
        private void Textbox_polyDegree_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            int value;
            if(!int.TryParse(this.textbox_polyDegree.Text, out value)) {
                this.textbox_polyDegree.Background = Brushes.Coral;
            } else {
                this.textbox_polyDegree.Background = this.m_default_background;
            }
            this.NotifyParamsChanged();
        }

        private void checkbox_filterBadLines_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The background is reset as well, which keeps the checkbox in its default look after
            // it is clicked.
            this.checkbox_filterBadLines.Background = this.m_default_background;
            this.NotifyParamsChanged();
        }
        #endregion
    }
}
