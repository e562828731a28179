/*
 * Overlays echelle spectrum orders on a displayed image and shows the central wavelength of a
 * chosen reference order. SetSource supplies the processing parameters and results. Link registers
 * six overlay items with the display (a curve and a number label for each of the reference, first
 * and last orders) and subscribes to image changes, which resize the overlays and redraw them. The
 * order buttons step Order, redraw, then raise DataUpdated. Draw and RefreshLambda read
 * Display.CurrentImage, so Link has to run before SetSource is called on an initialized control.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MilaVio.Common.Units;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Resources.Localization;

namespace MilaVio.Img.WorkingTools
{
    /// <summary>
    /// Logique d'interaction pour UCWT_eShel.xaml
    /// </summary>
    public partial class UCWT_eShel : UserControl, IRallazoWorkingTools
    {
        #region Interface IRallazoWorkingTools

        /// <summary>
        /// The mouse-move handler below is empty, so mouse movement isn't requested.
        /// </summary>
        public bool RequestMouseMoveEvent => false;
        public void OnMouseMove(Point pt, MouseEventArgs e) { }
        public event EventHandler DataUpdated;

        #endregion

        #region Constructeur

        public UCWT_eShel()
        {
            // The menu item and the toggle button show the same tool name, and OnActivated and
            // OnDesactivated keep their checked states equal.
            m_menuItem = new MenuItem() { Header = GetToolName(), IsCheckable = true };
            m_menuButton = new ToggleButton() { Content = GetToolName() };
            // The handlers are stored in fields so that the same delegate instances can be removed
            // again, as Unlink does for the image handler.
            m_eventHandlerImage = OnImageChanged;
            m_eventHandlerSelectedAreaChanged = OnWorkingAreaChanged;
            InitializeComponent();
            // The control stays hidden until OnActivated makes it visible.
            Visibility = Visibility.Hidden;
            LoadStrings();
        }

        private void LoadStrings()
        {
            label_title.Content = RallazoStrings.UCWT_ESHEL_ToolName;
            label_header_order.Content = RallazoStrings.UCWT_eShel_Order;
            label_header_lambda.Content = RallazoStrings.UCWT_eShel_Lambda;
            label_selection.Content = RallazoStrings.UCWT_eShel_Selection;
        }

        #endregion

        #region Membres

        private RallazoImageEventHandler m_eventHandlerImage;
        private EventHandler m_eventHandlerSelectedAreaChanged;

        /// <summary>
        /// Set by OnActivated from the display's free-area tool; OnWorkingAreaChanged dereferences
        /// it, so it only works after a successful activation.
        /// </summary>
        private RallazoUCImage_Area m_toolArea;
        private MenuItem m_menuItem;
        private ToggleButton m_menuButton;

        #endregion

        #region Methodes non heritees

        public bool UseToggleButton()
        {
            return true;
        }

        public string GetToolName()
        {
            return ToolName;
        }

        public static string ToolName
        {
            get { return RallazoStrings.UCWT_ESHEL_ToolName; }
        }

        /// <summary>
        /// The parameters and results are stored even when the parameters are null; with null
        /// parameters the method stops before touching Order or the controls. Results may be null,
        /// because RefreshLambda and DrawOrder both check them.
        /// </summary>
        public void SetSource(ProcessParams_Echelle params_eShel, ProcessResults_Echelle results_eShel)
        {
            ParamsEshel = params_eShel;
            ResultsEshel = results_eShel;
            if (ParamsEshel == null)
                return;
            if (ParamsEshel is ProcessParams_Whoppshel)
            {
                label_title.Content = RallazoStrings.UCWT_WHOPPSHEL_ToolName;
            }
            else
            {
                label_title.Content = RallazoStrings.UCWT_ESHEL_ToolName;
            }
            // A value of -1 means no order has been chosen yet. An order outside the configured
            // range falls back to the primary calibration order: with a range of 30..50, an Order
            // of 60 is replaced.
            if (Order == -1 || Order < ParamsEshel.Orders.Min || Order > ParamsEshel.Orders.Max)
                Order = ParamsEshel.CalibrationDetection.Primary.Order;
            label_order.Content = Order;
            // The "Down" button increments Order, so it stays enabled while Order is below Max,
            // and "Up" stays enabled while Order is above Min.
            button_selectPhysicalOrderDown.IsEnabled = (Order < ParamsEshel.Orders.Max);
            button_selectPhysicalOrderUp.IsEnabled = (Order > ParamsEshel.Orders.Min);
            if (IsInitialized)
            {
                Draw();
                RefreshLambda();
            }
        }

        /// <summary>
        /// Each overlay is registered under a CURVE-prefixed key, and Unlink removes the same six
        /// keys, so the names must stay identical in both methods.
        /// </summary>
        public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
        {
            WorkingArea = p_WorkingArea;
            Display = p_inDisplay;
            p_inDisplay.RegisterWorkingTool(this, true);
            Display.ImageChanged += m_eventHandlerImage;
            Display.RegisterImageTool(m_text_reference_order, RallazoUCImage_ToolNames.CURVE + "eShel_text_ref");
            Display.RegisterImageTool(m_text_first_order, RallazoUCImage_ToolNames.CURVE + "eShel_text_first");
            Display.RegisterImageTool(m_text_last_order, RallazoUCImage_ToolNames.CURVE + "eShel_text_last");
            Display.RegisterImageTool(m_geo_reference_order, RallazoUCImage_ToolNames.CURVE + "eShel_ref");
            Display.RegisterImageTool(m_geo_first_order, RallazoUCImage_ToolNames.CURVE + "eShel_first");
            Display.RegisterImageTool(m_geo_last_order, RallazoUCImage_ToolNames.CURVE + "eShel_last");
        }

        public void Unlink(UserControl_DisplayImage p_inDisplay)
        {
            p_inDisplay.UnregisterTool(this);
            Display.ImageChanged -= m_eventHandlerImage;
            Display.UnregisterTool(RallazoUCImage_ToolNames.CURVE + "eShel_text_ref");
            Display.UnregisterTool(RallazoUCImage_ToolNames.CURVE + "eShel_text_first");
            Display.UnregisterTool(RallazoUCImage_ToolNames.CURVE + "eShel_text_last");
            Display.UnregisterTool(RallazoUCImage_ToolNames.CURVE + "eShel_ref");
            Display.UnregisterTool(RallazoUCImage_ToolNames.CURVE + "eShel_first");
            Display.UnregisterTool(RallazoUCImage_ToolNames.CURVE + "eShel_last");
        }

        /// <summary>
        /// Keeps WorkingArea in step with the free-area selection every time its values change.
        /// </summary>
        public void OnWorkingAreaChanged(object sender, EventArgs args)
        {
            WorkingArea = m_toolArea.GetReversedSelectionArea();
        }

        public void OnActivated(object sender, RoutedEventArgs args)
        {
            // If the display has no free-area tool, WorkingArea keeps its old value, but the
            // control is still shown.
            if (Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out m_toolArea))
            {
                WorkingArea = m_toolArea.GetReversedSelectionArea();
                m_toolArea.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
            }
            Visibility = Visibility.Visible;
            // The inner assignment sets the toggle button's IsChecked, and the same bool is copied
            // to the menu item; here it is always true.
            m_menuItem.IsChecked = (m_menuButton.IsChecked = (Visibility == Visibility.Visible)).Value;
        }

        public void OnDesactivated(object sender, RoutedEventArgs args)
        {
            Visibility = Visibility.Hidden;
            m_menuItem.IsChecked = (m_menuButton.IsChecked = (Visibility == Visibility.Visible)).Value;
        }

        /// <summary>
        /// Resizes all six overlays to the new image size first, so the curves drawn afterwards
        /// match the image dimensions.
        /// </summary>
        public void OnImageChanged(object sender, RallazoImageEventArgs args)
        {
            var size = new Size(args.Image.Width, args.Image.Height);
            m_geo_reference_order.Init(size);
            m_geo_first_order.Init(size);
            m_geo_last_order.Init(size);
            m_text_reference_order.Init(size);
            m_text_first_order.Init(size);
            m_text_last_order.Init(size);
            if (ParamsEshel != null)
                Draw();
        }

        /// <summary>
        /// When the results hold a pixel-to-wavelength calibration for Order, the polynomial is
        /// evaluated at the image's middle column (integer division, so width 2001 gives x = 1000).
        /// Otherwise it uses the wavelength predicted by the primary calibration parameters. The
        /// "#" format shows no decimals, so 6562.8 is displayed as 6563.
        /// </summary>
        private void RefreshLambda()
        {
            double central_lambda;
            if (ResultsEshel?.CalibrationX != null && ResultsEshel.CalibrationX.ContainsKey(Order))
            {
                central_lambda = MilaVio.Observation.Process.Step.CalibX.CalibX_auto.polynome(Display.CurrentImage.Width / 2, ResultsEshel.CalibrationX[Order].PixelToLambdaCoefficients);
            }
            else
            {
                central_lambda = ParamsEshel.CalibrationDetection.Primary.OrderCentralLambda_ang(Order);
            }
            label_lambda.Content = central_lambda.ToString("#");
        }

        /// <summary>
        /// Redraws the reference order and the two boundary orders (Min and Max) of the configured
        /// range.
        /// </summary>
        private void Draw()
        {
            RefreshLambda();
            DrawOrder(Order, m_geo_reference_order, m_text_reference_order);
            DrawOrder(ParamsEshel.Orders.Min, m_geo_first_order, m_text_first_order);
            DrawOrder(ParamsEshel.Orders.Max, m_geo_last_order, m_text_last_order);
        }

        /// <summary>
        /// Dessine l'ordre, sa rectiligne et son epaisseur, mais pas sa raie centrale
        /// </summary>
        private void DrawOrder(int order, RallazoUCImage_Geometry display_order, RallazoUCImage_Text display_text)
        {
            RallazoArea area;
            // If there are no results or no area for this order, nothing is changed, and the
            // overlay keeps whatever it showed before.
            if (ResultsEshel == null || !(ResultsEshel.Orders.GetOrderArea(order, out area)))
                return;
            PolyBezierSegment dashedLine = new PolyBezierSegment();
            var height = Display.CurrentImage.Height;
            // One point per pixel column, from Left to Right inclusive. The polynomial y is
            // flipped against the image height because WPF's y axis points down: with height 1000,
            // y = 200 becomes 800.
            for (int x = area.Left; x <= area.Right; ++x)
            {
                var y = area.Polynomials(x);
                dashedLine.Points.Add(new Point(x, height - y));
            }
            // An area whose Left is greater than Right produces no points and is skipped.
            if (dashedLine.Points.Count > 0)
            {
                PathFigure centerLineFigure = new PathFigure();
                centerLineFigure.StartPoint = dashedLine.Points[0];
                centerLineFigure.Segments.Add(dashedLine);
                PathGeometry geometry = new PathGeometry();
                geometry.Figures.Clear();
                geometry.Figures.Add(centerLineFigure);
                // The height of the order area is passed along with the geometry.
                display_order.SetGeometry(geometry, area.Height);
                int fontSize = 12;
                // The label sits 5 px right of the area's left edge. Its y is the unflipped
                // polynomial value plus the font size.
                var text_point = new PointD(area.Left + 5, area.Polynomials(area.Left + 5) + fontSize);
                display_text.SetText(text_point, order.ToString(), fontSize, 0, false);
            }
        }

        #endregion

        #region Acces publique

        private UserControl_DisplayImage Display { get; set; }
        /// <summary>
        /// -1 marks that no order has been chosen; SetSource replaces it.
        /// </summary>
        public int Order { get; private set; } = -1;

        private RallazoAreaInt WorkingArea { get; set; }
        private RallazoUCImage_Geometry m_geo_reference_order = new RallazoUCImage_Geometry(Brushes.Blue, 0.5);
        private RallazoUCImage_Geometry m_geo_first_order = new RallazoUCImage_Geometry(Brushes.Wheat, 0.35);
        private RallazoUCImage_Geometry m_geo_last_order = new RallazoUCImage_Geometry(Brushes.Wheat, 0.35);

        private RallazoUCImage_Text m_text_reference_order = new RallazoUCImage_Text(Brushes.Black, 1);
        private RallazoUCImage_Text m_text_first_order = new RallazoUCImage_Text(Brushes.Black, 1);
        private RallazoUCImage_Text m_text_last_order = new RallazoUCImage_Text(Brushes.Black, 1);

        private ProcessParams_Echelle ParamsEshel { get; set; }
        /// <summary>
        /// Starts as an empty results object rather than null.
        /// </summary>
        private ProcessResults_Echelle ResultsEshel { get; set; } = new ProcessResults_Echelle();

        #endregion

        #region Gestion GUI

        /// <summary>
        /// The display checkbox shows or hides all six overlays together.
        /// </summary>
        private void checkbox_display_Checked(object sender, RoutedEventArgs e)
        {
            m_geo_reference_order.Show();
            m_geo_first_order.Show();
            m_geo_last_order.Show();
            m_text_reference_order.Show();
            m_text_first_order.Show();
            m_text_last_order.Show();
        }

        private void checkbox_display_Unchecked(object sender, RoutedEventArgs e)
        {
            m_geo_reference_order.Hide();
            m_geo_first_order.Hide();
            m_geo_last_order.Hide();
            m_text_reference_order.Hide();
            m_text_first_order.Hide();
            m_text_last_order.Hide();
        }

        #endregion

        #region Methodes GUI

        private void NotifyDataUpdated(object sender, EventArgs e)
        {
            // Copying the delegate to a local keeps it from changing between the null check and
            // the call.
            EventHandler handler = DataUpdated;
            // Event will be null if there are no subscribers
            if (handler != null)
            {
                // Use the () operator to raise the event.
                handler(sender, e);
            }
        }

        public MenuItem GetMenuItem()
        {
            return m_menuItem;
        }

        public ButtonBase GetMenuButton()
        {
            return m_menuButton;
        }

        #endregion

        /// <summary>
        /// Repeats the label and button updates of SetSource, then redraws; ParamsEshel must
        /// already be set.
        /// </summary>
        private void Refresh()
        {
            label_order.Content = Order;
            button_selectPhysicalOrderDown.IsEnabled = (Order < ParamsEshel.Orders.Max);
            button_selectPhysicalOrderUp.IsEnabled = (Order > ParamsEshel.Orders.Min);
            Draw();
        }

        /// <summary>
        /// No bound check here: the order stays in range only because SetSource and Refresh disable
        /// the button at Min. The boxed value false is passed as the event sender.
        /// </summary>
        private void button_selectPhysicalOrderUp_Click(object sender, RoutedEventArgs e)
        {
            Order--;
            Refresh();
            NotifyDataUpdated(false, e);
        }

        /// <summary>
        /// Raises the order number by one, relying on the button being disabled at Max.
        /// </summary>
        private void button_selectPhysicalOrderDown_Click(object sender, RoutedEventArgs e)
        {
            Order++;
            Refresh();
            NotifyDataUpdated(false, e);
        }
    }
}
