/*
 * Overlays the calibration results of an echelle spectrum on the image shown by a linked display.
 * For each order that has a dispersion solution and a detected trace, it draws a cross labelled
 * with the order number. Along that order it draws one ring labelled with the wavelength for each
 * identified reference line. SetDataContext stores a duplicate of an eShel process, and the
 * results are read from it on demand. Link must run before anything draws, because every overlay
 * is registered with the stored display. Overlays live in four dictionaries keyed by generated
 * ids, and text labels are registered under their id plus "txt".
 */
using MilaVio.Common.Units;
using MilaVio.Config;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Observation.Process;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Observation.Process.Results;
using MilaVio.Resources.Localization;

namespace MilaVio.Img.WorkingTools
{
    /// <summary>
    /// User control used to display the calibration reference lines of the echelle spectra
    /// </summary>
    public partial class UCWT_CalibX_Display : UserControl, IRallazoWorkingTools
    {
        // Members
        private RallazoImageEventHandler m_eventHandlerImage;
        /// <summary>
        /// Both controls are built in the constructor, and OnActivated and OnDesactivated keep
        /// their checked state equal to this control's visibility.
        /// </summary>
        private MenuItem m_menuItem;
        private ToggleButton m_menuButton;

        // to implement the interface IRallazoWorkingTools
        public bool RequestMouseMoveEvent { get { return false; } }
        /// <summary>
        /// Empty handler: none of the drawing here depends on the mouse position.
        /// </summary>
        public void OnMouseMove(Point pt, MouseEventArgs e) { }
        public event EventHandler DataUpdated;


        // Private properties
        private RallazoAreaInt WorkingArea { get; set; }
        private UserControl_DisplayImage Display { get; set; }
        private ObsProcess_eShel ProcessEshel { get; set; }
        /// <summary>
        /// Null when no process has been set or when its results are not of echelle type; Draw
        /// stops early in that case.
        /// </summary>
        private ProcessResults_Echelle ResultsEshel { get { return ProcessEshel?.Results as ProcessResults_Echelle; } }
        private ProcessStepResults_Orders ResultsOrdersDetection { get { return ResultsEshel?.Orders; } }
        private ProcessStepResults_EchelleCalibrationDetection ResultsCalibX_Reference { get { return ResultsEshel?.CalibrationDetection; } }

        // Sights on display
        private Dictionary<string, RallazoUCImage_Text> m_toolsLineLambda = new Dictionary<string, RallazoUCImage_Text>();
        private Dictionary<string, RallazoUCImage_Ring> m_toolsLineRing = new Dictionary<string, RallazoUCImage_Ring>();
        private Dictionary<string, RallazoUCImage_Text> m_toolsOrderNum = new Dictionary<string, RallazoUCImage_Text>();
        private Dictionary<string, RallazoUCImage_Sight> m_toolsOrderSight = new Dictionary<string, RallazoUCImage_Sight>();

        private RallazoImageProcess m_imgSrc = new RallazoImageProcess();
        
        /// <summary>
        /// Constructor
        /// </summary>
        public UCWT_CalibX_Display()
        {
            // Init menu item
            m_menuItem = new MenuItem() { Header = GetToolName(), IsCheckable = true };
            m_menuButton = new ToggleButton() { Content = GetToolName() };
            // The delegate is held in a field so that the same instance can later be removed with
            // -=.
            m_eventHandlerImage = new RallazoImageEventHandler(OnImageChanged);
            // Default window init
            InitializeComponent();
            // Runs after InitializeComponent, because the labels it fills are created there.
            LoadStrings();
            // The control stays hidden until OnActivated is called.
            this.Visibility = Visibility.Collapsed;
        }

        private void LoadStrings()
        {
            this.label_title.Content = RallazoStrings.UCWT_CalibX_Display_ToolName;
            this.label_line_text_size.Content = RallazoStrings.UCWT_CalibX_LineSize;
        }

        #region interface IRallazoWorkingTools
        /// <summary>
        /// Returns false if needs a normal button
        /// </summary>
        /// <returns></returns>
        public bool UseToggleButton() { return true; }

        /// <summary>
        /// Used to know whech function the tool does
        /// </summary>
        /// <returns></returns>
        public string GetToolName() { return ToolName; }
        public static string ToolName
        {
            get
            {
                return RallazoStrings.UCWT_CalibX_Display_ToolName;
            }
        }

        /// <summary>
        /// Called to set the datacontext with a copy of the eShel process
        /// </summary>
        /// <param name="data"></param>
        public void SetDataContext(object data)
        {
            // Data that is not an eShel process is ignored, and any process set earlier is kept.
            // Nothing is redrawn here; drawing waits for the show button or an image change.
            ObsProcess_eShel eshel_data = data as ObsProcess_eShel;
            if (eshel_data == null)
                return;
            ProcessEshel = eshel_data.Duplicate(true, true) as ObsProcess_eShel;
        }

        /// <summary>
        /// Function used to link the tool to UCImageDisplay
        /// </summary>
        public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
        {
            // Overlays already built by an earlier Draw are registered again under the same keys
            // Draw used, so relinking brings them back.
            WorkingArea = p_WorkingArea;
            Display = p_inDisplay;

            // register tool
            p_inDisplay.RegisterWorkingTool(this, true);
            // register tools
            Display.ImageChanged += m_eventHandlerImage;
            // Labels use the "txt" suffix, matching AddLineSight and AddOrderSight.
            foreach (string key in m_toolsLineLambda.Keys)
            {
                Display.RegisterImageTool(m_toolsLineLambda[key], key + "txt");
            }
            foreach (string key in m_toolsLineRing.Keys)
            {
                Display.RegisterImageTool(m_toolsLineRing[key], key);
            }
            foreach (string key in m_toolsOrderNum.Keys)
            {
                Display.RegisterImageTool(m_toolsOrderNum[key], key + "txt");
            }
            foreach (string key in m_toolsOrderSight.Keys)
            {
                Display.RegisterImageTool(m_toolsOrderSight[key], key);
            }
        }

        /// <summary>
        /// Called to remove the working tool from the UCImageDisplay
        /// </summary>
        /// <param name="p_inDisplay"></param>
        public void Unlink(UserControl_DisplayImage p_inDisplay)
        {
            // unregister tool
            p_inDisplay.UnregisterTool(this);
            // unregister tools
            Display.ImageChanged -= m_eventHandlerImage;
            // The tool itself is unregistered from the parameter, but the image handler and
            // overlays are removed from the display stored by Link.
            foreach (string key in m_toolsLineLambda.Keys)
            {
                Display.UnregisterTool(key + "txt");
            }
            foreach (string key in m_toolsLineRing.Keys)
            {
                Display.UnregisterTool(key);
            }
            foreach (string key in m_toolsOrderNum.Keys)
            {
                Display.UnregisterTool(key + "txt");
            }
            foreach (string key in m_toolsOrderSight.Keys)
            {
                Display.UnregisterTool(key);
            }
        }

        /// <summary>
        /// Called from DisplayImage if a modification took placed in the visible
        /// area
        /// </summary>
        public void OnWorkingAreaChanged(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Called when display the window
        /// </summary>
        public void OnActivated(object sender, RoutedEventArgs args)
        {
            // register tools
            Display.ImageChanged -= m_eventHandlerImage;
            // Removing before adding leaves exactly one subscription even if OnActivated runs
            // several times. Removing a delegate that is not subscribed does nothing.
            Display.ImageChanged += m_eventHandlerImage;

            // Show user control
            this.Visibility = Visibility.Visible;
            // The inner assignment sets the toggle button to true (a bool?), and its Value is
            // copied to the menu item so both show the same state.
            m_menuItem.IsChecked = (m_menuButton.IsChecked = (this.Visibility == Visibility.Visible)).Value;
        }

        /// <summary>
        /// Called when hide the window
        /// </summary>
        public void OnDesactivated(object sender, RoutedEventArgs args)
        {
            // Hide
            this.Visibility = Visibility.Collapsed;
            // Unsubscribing stops redraws while hidden; the overlays already on the image are not
            // hidden here.
            Display.ImageChanged -= m_eventHandlerImage;
            m_menuItem.IsChecked = (m_menuButton.IsChecked = (this.Visibility == Visibility.Visible)).Value;
        }

        /// <summary>
        /// Called each time a modification happends on the displayed image
        /// </summary>
        public void OnImageChanged(object sender, RallazoImageEventArgs args)
        {
            // Each existing overlay is first resized to the new image. Draw then discards them all
            // and rebuilds them from the results.
            Size size = new Size(args.Image.Width, args.Image.Height);
            foreach (RallazoUCImage_Text tool in m_toolsLineLambda.Values)
            {
                tool.Init(size);
            }
            foreach (RallazoUCImage_Ring tool in m_toolsLineRing.Values)
            {
                tool.Init(size);
            }
            foreach (RallazoUCImage_Text tool in m_toolsOrderNum.Values)
            {
                tool.Init(size);
            }
            foreach (RallazoUCImage_Sight tool in m_toolsOrderSight.Values)
            {
                tool.Init(size);
            }
            Draw();
        }

        /// <summary>
        /// Draw the frame with calibration result, reference lines
        /// </summary>
        private void Draw()
        {
            // reset sight list
            ResetSights();

            // ResetSights has already run, so stale overlays are removed even when there are no
            // results to draw.
            if (ResultsEshel == null) return;

            // Initialise tools
            Size imgSize = new Size(Display.CurrentImage.Width, Display.CurrentImage.Height);

            // Display all known lines
            // Loop: all orders with dispersion solved
            foreach (int id_order in ResultsEshel.CalibrationX.Keys)
            {
                // Get solution for this order
                string orderId = MilaVio.Observation.Process.Common.OrderIdentifier.Generate(id_order);
                // Orders with a solution but no entry in Orders get no cross and no rings.
                ProcessStepResults_CalibrationX_SingleOrder resultItem = ResultsEshel.CalibrationX[id_order];
                // Find order
                if (ResultsEshel.Orders.ContainsKey(id_order))
                {
                    // get
                    ProcessStepResults_OrderDetection orderResult = ResultsEshel.Orders[id_order];
                    // The cross sits at the order's vertical position and is labelled with its
                    // order number.
                    AddOrderSight(imgSize, orderId, orderResult.VerticalPosition, Brushes.BlueViolet, orderResult.Order.ToString());

                    // Loop: all reference lines
                    for (int i = 0; i < resultItem.ReferenceLine_lambda_found.Length && i < resultItem.ReferenceLine_Identified_Pixel.Length; i++)
                    {
                        // Id: order + ref line
                        string refId = "o" + orderId + "_l" + i;
                        // calc horizontal position
                        double posX = resultItem.ReferenceLine_Identified_Pixel[i] + orderResult.MinX;
                        // Identified pixels are relative to the order's MinX. For example, pixel
                        // 120.5 with MinX 40 gives posX 160.5. The y position comes from
                        // evaluating the order's trace polynomial at that x. The loop stops at the
                        // shorter of the two arrays, so 12 wavelengths and 10 pixels give 10
                        // rings.
                        double posY = CalibX_auto.polynome(posX, orderResult.Polynomial);
                        // display ring
                        PointD posRef = new PointD(posX, posY + 1);
                        // The ring is drawn one pixel below the trace, and its label shows the
                        // wavelength with three decimals, so 6562.8 becomes "6562.800". Ids of the
                        // form "o<order>_l<i>" are unique within one order.
                        AddLineSight(imgSize, refId, posRef, Brushes.Goldenrod, resultItem.ReferenceLine_lambda_found[i].ToString("0.000"));
                    }

                }
            }

        }


        /// <summary>
        /// Reset the sights
        /// </summary>
        private void ResetSights()
        {
            // hide/unregister lines
            foreach (string key in m_toolsLineLambda.Keys)
            {
                // All four dictionaries are unregistered from the display and cleared, so every
                // Draw starts from an empty set. The create branch in the Add methods then runs
                // for each id seen in that pass.
                Display.UnregisterTool(key + "txt");
            }
            foreach (string key in m_toolsLineRing.Keys)
            {
                Display.UnregisterTool(key);
            }
            // clear lists
            m_toolsLineLambda.Clear();
            m_toolsLineRing.Clear();

            // Order crosses and numbers are unregistered and cleared in the same way as the line
            // tools above.
            foreach (string key in m_toolsOrderNum.Keys)
            {
                Display.UnregisterTool(key + "txt");
            }
            foreach (string key in m_toolsOrderSight.Keys)
            {
                Display.UnregisterTool(key);
            }
            m_toolsOrderNum.Clear();
            m_toolsOrderSight.Clear();
        }

        // Add new order sight on image
        private void AddOrderSight(Size size, string sId, PointD pos, Brush brush, string txt)
        {
            // A cross and its label are always created and registered together, which keeps the
            // two dictionaries on the same keys. A repeated id updates the existing pair instead.
            if (!m_toolsOrderSight.ContainsKey(sId))
            {
                // Create tool
                RallazoUCImage_Sight sight = new RallazoUCImage_Sight(brush, 1);
                sight.CrossSize = new PointD(15, 0);
                m_toolsOrderSight.Add(sId, sight);
                Display.RegisterImageTool(m_toolsOrderSight[sId], sId);

                RallazoUCImage_Text label = new RallazoUCImage_Text(brush, 1);
                m_toolsOrderNum.Add(sId, label);
                Display.RegisterImageTool(m_toolsOrderNum[sId], sId + "txt");
            }
            // update sight
            m_toolsOrderSight[sId].Init(size);
            // The cross is moved to pos and shown on every call, whether it is new or reused.
            m_toolsOrderSight[sId].SetPoint_AxisWork(pos, false);
            m_toolsOrderSight[sId].Show();

            // update text
            int textsize = RallazoConfig.INSTANCE.CalibrationDisplayTextSize * 2;
            // The configured size (doubled) is used only when no image is loaded. Otherwise the
            // size is the image width divided by 150 in integer division, so a 3000-pixel-wide
            // image gives 20.
            if (Display.CurrentImage != null) textsize = Display.CurrentImage.Width / 150;
            // The label sits right of the cross by one text size and lower by a quarter of it.
            // With size 20 at (100, 500), it lands at (120, 505).
            PointD txtpos = new PointD(pos.X + textsize, pos.Y + textsize / 4.0);
            m_toolsOrderNum[sId].SetText(txtpos, txt, textsize, -textsize, false);
            m_toolsOrderNum[sId].Init(size);
            m_toolsOrderNum[sId].Show();
        }

        // Add new line sight on image
        private void AddLineSight(Size size, string sId, PointD pos, Brush brush, string txt)
        {
            // Rings and wavelength labels are created in pairs on first use of an id, like the
            // order overlays.
            if (!m_toolsLineRing.ContainsKey(sId))
            {
                // Create tool
                RallazoUCImage_Ring ring = new RallazoUCImage_Ring(brush, 0.8);
                m_toolsLineRing.Add(sId, ring);
                Display.RegisterImageTool(m_toolsLineRing[sId], sId);

                RallazoUCImage_Text label = new RallazoUCImage_Text(Brushes.MediumAquamarine, 1);
                m_toolsLineLambda.Add(sId, label);
                Display.RegisterImageTool(m_toolsLineLambda[sId], sId + "txt");
            }
            // update ring
            double ringWidth = 6;
            m_toolsLineRing[sId].Init(size);
            // The ring is centred on the reference position with a fixed width of 6.
            m_toolsLineRing[sId].SetRing_AxisWork(pos, ringWidth, false);
            m_toolsLineRing[sId].Show();

            // update label
            m_toolsLineLambda[sId].Init(size);
            int textsize = RallazoConfig.INSTANCE.CalibrationDisplayTextSize;
            // Same rule as for order labels, but with a divisor of 320: a 3200-pixel-wide image
            // gives size 10.
            if (Display.CurrentImage != null) textsize = Display.CurrentImage.Width / 320;
            // The label is shifted left by twice the ring width and down by the text size minus
            // the ring width. At (500, 200) with size 10, it lands at (488, 204).
            PointD txtpos = new PointD(pos.X - ringWidth * 2, pos.Y + (textsize - ringWidth));
            m_toolsLineLambda[sId].SetText(txtpos, txt, textsize, 0, false);
            m_toolsLineLambda[sId].Show();
        }


        /// <summary>
        /// UI Event: called when display box is displayed
        /// </summary>
        private void checkbox_display_Checked(object sender, RoutedEventArgs e)
        {
            // unhide every tool if exists
            foreach (RallazoUCImage_Text tool in m_toolsLineLambda.Values)
            {
                // Only overlays that exist now are shown. The Add methods call Show again on every
                // Draw, so a redraw makes overlays visible even while the box is unchecked.
                tool.Show();
            }
            foreach (RallazoUCImage_Ring tool in m_toolsLineRing.Values)
            {
                tool.Show();
            }
            foreach (RallazoUCImage_Text tool in m_toolsOrderNum.Values)
            {
                tool.Show();
            }
            foreach (RallazoUCImage_Sight tool in m_toolsOrderSight.Values)
            {
                tool.Show();
            }
        }

        /// <summary>
        /// UI Event: called when display box is unchecked
        /// </summary>
        private void checkbox_display_Unchecked(object sender, RoutedEventArgs e)
        {
            // hide every tool if exists
            foreach (RallazoUCImage_Text tool in m_toolsLineLambda.Values)
            {
                // Hidden overlays stay registered and in the dictionaries, so checking the box
                // again shows them without a redraw.
                tool.Hide();
            }
            foreach (RallazoUCImage_Ring tool in m_toolsLineRing.Values)
            {
                tool.Hide();
            }
            foreach (RallazoUCImage_Text tool in m_toolsOrderNum.Values)
            {
                tool.Hide();
            }
            foreach (RallazoUCImage_Sight tool in m_toolsOrderSight.Values)
            {
                tool.Hide();
            }
        }

        /// <summary>
        /// return the working tool menu item
        /// </summary>
        /// <returns></returns>
        public MenuItem GetMenuItem()
        {
            // The same instance is returned on every call, and its checked state follows
            // activation.
            return m_menuItem;
        }

        public ButtonBase GetMenuButton()
        {
            return m_menuButton;
        }


        #endregion


        #region UI Xaml.cs


        /// <summary>
        /// UI Event: display the calibration reference lines
        /// </summary>
        private void Button_show_Click(object sender, RoutedEventArgs e)
        {
            // Without a process nothing is reset or drawn, and any overlays on the image are left
            // as they are.
            if (ProcessEshel == null) return;
            Draw();
        }


        #endregion

        private void button_enlarge_text_Click(object sender, RoutedEventArgs e)
        {
            // update text size
            RallazoConfig.INSTANCE.CalibrationDisplayTextSize = RallazoConfig.INSTANCE.CalibrationDisplayTextSize + 1;
            Draw();
        }

        private void button_shrink_text_Click(object sender, RoutedEventArgs e)
        {
            // update text size
            RallazoConfig.INSTANCE.CalibrationDisplayTextSize = RallazoConfig.INSTANCE.CalibrationDisplayTextSize - 1;
            Draw();
        }

    }
}
