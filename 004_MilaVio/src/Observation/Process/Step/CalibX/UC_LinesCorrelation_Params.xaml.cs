/*
 * Edits a LinesCorrelationParameters object through three text boxes: residual tolerance, minimum
 * identified line count and polynomial degree. SetSource stores a duplicate of the given
 * parameters, or a new default when null, fills the boxes and suppresses events while doing so.
 * GetParameters parses the boxes back into that same stored object and returns it. Each edit
 * colours a box that does not parse coral and raises ParamsChanged once the control is
 * initialized, and the preview handlers reject typed text that does not parse on its own.
 */
using MilaVio.Algorithms.AutomaticCalibration.Parameters;
using MilaVio.Common.Tools;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MilaVio.Observation.Process.Step.CalibX
{
    /// <summary>
    /// Logique d'interaction pour UC_LinesCorrelation_Params.xaml
    /// </summary>
    public partial class UC_LinesCorrelation_Params : UserControl
    {
        public event EventHandler ParamsChanged;

        /// <summary>
        /// The setter is private: only SetSource replaces the object, and GetParameters writes
        /// parsed values into it.
        /// </summary>
        public LinesCorrelationParameters Parameters { get; private set; }

        public UC_LinesCorrelation_Params()
        {
            // Created before InitializeComponent so the TextChanged handlers always find a
            // non-null Parameters to compare against.
            Parameters = new LinesCorrelationParameters();

            InitializeComponent();

            m_default_background = textbox_minIdLines.Background;

            LoadString();
            // m_allow_event is false until this line, so no ParamsChanged is raised while the XAML
            // fills the text boxes.
            m_allow_event = true;
        }
        #region UI Interface

        public bool ShowMinimalInterface
        {
            set
            {
                // The minimal interface hides the tolerance and minimum-line fields and leaves
                // only the polynomial degree visible.
                Visibility vis = value ? Visibility.Collapsed : Visibility.Visible;

                label_residualTolerance.Visibility = label_MinIdentifiedLines.Visibility =
                textbox_residualTolerance.Visibility = textbox_minIdLines.Visibility = vis;
            }
        }

        private Brush m_default_background;

        /// <summary>
        /// Get UI parameters
        /// </summary>
        /// <returns></returns>
        public LinesCorrelationParameters GetParameters()
        {
            int value_int;
            double value_dbl;

            // The tolerance is parsed as a number and rounded, the other fields as integers. Text
            // that does not parse leaves the previous parameter value in place.
            if (RallazoConvert.TryParse(textbox_residualTolerance.Text, out value_dbl))
                Parameters.ResidualTolerance_nm = (int)Math.Round(value_dbl);

            // Both integer fields are parsed with Int32.TryParse, whereas the tolerance box is
            // parsed with RallazoConvert.
            if (Int32.TryParse(textbox_minIdLines.Text, out value_int))
                Parameters.MinimalIdendifiedLineCount = value_int;

            if (Int32.TryParse(textbox_polyDegree.Text, out value_int))
                Parameters.CalibXPolynomialDegree = value_int;

            return Parameters;
        }
        #endregion

        #region tools

        private void LoadString()
        {
            label_residualTolerance.Content = RallazoStrings.UcCalibXeShelParam_ResidualTolerance;
            label_MinIdentifiedLines.Content = RallazoStrings.UcCalibXeShelParam_MinLines;
            label_polyDegree.Content = RallazoStrings.UcCalibXeShelParam_PolynomialDegree;
        }

        /// <summary>
        /// Labels and text boxes are coloured separately, all three of each at once.
        /// </summary>
        public void SetTextBrush(Brush label_brush, Brush text_brush)
        {
            textbox_residualTolerance.Foreground = textbox_minIdLines.Foreground = textbox_polyDegree.Foreground = text_brush;
            label_residualTolerance.Foreground = label_MinIdentifiedLines.Foreground = label_polyDegree.Foreground = label_brush;
        }

        private void NotifyParamsChanged()
        {
            // Events are dropped while SetSource fills the boxes and before the XAML is
            // initialized.
            if (m_allow_event == false) return;
            if (!IsInitialized) return;
            
            if (ParamsChanged != null) ParamsChanged(this, new EventArgs());
        }
        #endregion
        private bool m_allow_event;

        public void SetSource(LinesCorrelationParameters paramDispAuto)
        {
            m_allow_event = false;
            // Work is done on the copy, so the object the caller passed in does not receive edits
            // made later through GetParameters.
            Parameters = paramDispAuto?.Duplicate() ?? new LinesCorrelationParameters();

            // The tolerance is stored as an integer, so "0.###" prints a whole number such as "5".
            textbox_residualTolerance.Text = Parameters.ResidualTolerance_nm.ToString("0.###");
            textbox_minIdLines.Text = Parameters.MinimalIdendifiedLineCount.ToString();
            textbox_polyDegree.Text = Parameters.CalibXPolynomialDegree.ToString();

            // Turned back on only after all three boxes are filled, so the TextChanged events from
            // this fill raise no ParamsChanged.
            m_allow_event = true;
        }

        /// <summary>
        /// Checks only the newly typed text: "7" passes, while "a" or a lone "-" fails
        /// Int32.TryParse and is blocked.
        /// </summary>
        private void textbox_int_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int value_int;
            e.Handled = !Int32.TryParse(e.Text, out value_int);
        }
        private void textbox_double_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            double value_dbl;
            e.Handled = !RallazoConvert.TryParse(e.Text, out value_dbl);
        }

        /// <summary>
        /// A tolerance that does not parse turns the box coral; ParamsChanged is raised after every
        /// edit, whether the text parses or not.
        /// </summary>
        private void Textbox_residualTolerance_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool b_change = true;
            double value_dbl;
            
            if (!RallazoConvert.TryParse(textbox_residualTolerance.Text, out value_dbl))
            {
                textbox_residualTolerance.Background = Brushes.Coral;
                b_change = false;
            }
            else textbox_residualTolerance.Background = m_default_background;
            
            if (b_change && value_dbl == Parameters.ResidualTolerance_nm)
                b_change = false;

            NotifyParamsChanged();
        }

        /// <summary>
        /// Same handling as the tolerance box, using integer parsing for the minimum number of
        /// identified lines.
        /// </summary>
        private void Textbox_minIdLines_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool b_change = true;
            int value_int;

            if (!Int32.TryParse(textbox_minIdLines.Text, out value_int))
            {
                textbox_minIdLines.Background = Brushes.Coral;
                b_change = false;
            }
            else textbox_minIdLines.Background = m_default_background;

            if (b_change && value_int == Parameters.MinimalIdendifiedLineCount)
                b_change = false;

            NotifyParamsChanged();
        }

        /// <summary>
        /// Same handling for the polynomial degree, also parsed as an integer.
        /// </summary>
        private void Textbox_polyDegree_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool b_change = true;
            int value_int;

            if (!Int32.TryParse(textbox_polyDegree.Text, out value_int))
            {
                textbox_polyDegree.Background = Brushes.Coral;
                b_change = false;
            }
            else textbox_polyDegree.Background = m_default_background;

            if (b_change && value_int == Parameters.CalibXPolynomialDegree)
                b_change = false;

            NotifyParamsChanged();
        }

    }
}
