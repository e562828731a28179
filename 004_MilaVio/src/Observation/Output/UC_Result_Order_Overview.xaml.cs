/*
 * Plots one spectral order as a small graph and turns mouse actions on it into the control's own
 * events. SetSource clears the OxyPlot model, adds the spectrum as a single curve labelled with
 * its order number, fits the axes and colours the horizontal axis across the spectrum's wavelength
 * range. The model is the control's DataContext, so the XAML plot binds to it.
 */
using OxyPlot.Wpf;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MilaVio.Observation.Output
{   
    public partial class UC_Result_Order_Overview : UserControl
    {
        public PlotModel_eShel OxyplotModel { get; set; }
        public event EventHandler Click;
        public event EventHandler MouseLeftButtonDoubleClick;
        public event EventHandler MouseRightButtonDoubleClick;
        public event EventHandler Select;
        /// <summary>
        /// Stays at -1 until SetSource assigns an order.
        /// </summary>
        public int Order { get; set; } = -1;
        private bool IsHorizontalAxisColorized = false;
        public event EventHandler RangeSelection;
        public Img.RallazoImageProcess Spectrum { get; set; }     
        public UC_Result_Order_Overview()
        {
            OxyplotModel = new PlotModel_eShel();
            InitializeComponent();
            // The data context is set after InitializeComponent, so the XAML bindings resolve
            // against this model.
            this.DataContext = OxyplotModel;
        }
        public void SetSource(int order, Img.RallazoImageProcess spectrum)
        {
            IsHorizontalAxisColorized = false;
            Order = order;
            label_order.Content = string.Format("{0} {1}", RallazoStrings.UC_ToolCalibX_labelOrder, Order);
            OxyplotModel.Clear();
            Spectrum = spectrum;         
            OxyplotModel.AddCurve(1, Spectrum, System.Windows.Media.Brushes.SeaGreen.ToOxyColor(), $"{Order}", true);
            OxyplotModel.ShowAxisLegend(false);
            OxyplotModel.Fit(true, true, false);
            OxyplotModel.SetHorizontalAxisVisibleSpectralColor(Spectrum.PixelLambdaStart_Angstrom, Spectrum.PixelLambdaEnd_Angstrom, 10);
        }
        public void Refresh()
        {
        }

        private void uc_plot_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click with either Ctrl key raises Select instead of Click.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                Select?.Invoke(this, e);
                return;
            }
            else Click?.Invoke(this, e);           
        }

        private void uc_plot_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Any double click other than the left button, middle included, raises
            // MouseRightButtonDoubleClick.
            if (e.ChangedButton == MouseButton.Left)
            {
                MouseLeftButtonDoubleClick?.Invoke(this, e);
            }
            else
            {
                MouseRightButtonDoubleClick?.Invoke(this, e);
            }
        }
    }
}
