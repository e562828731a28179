/*
 * A working-tool panel for polarimetry that edits the positions of two spots, A and B, with their
 * photometry radii, draws markers for them on the image and publishes the result to the running
 * context. Link registers the panel and eight overlay tools on the display, a sight, ring,
 * aperture circle and label for each spot, red for A and blue for B; Unlink removes them by the
 * same names. The parameters live in one ProcessParams_Polarimetry object shared with the child
 * uc_photometry control. Edits from the set buttons or the child redraw the overlays and turn the
 * validate button light coral until validate stores the parameters in RallazoRunningContext and
 * raises DataUpdated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools.Isis;
using MilaVio.Common.Units;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Observation.Process.Params;
using MilaVio.Img;
using MilaVio.Resources.Localization;

namespace MilaVio.Img.WorkingTools
{
    /// <summary>
    /// Logique d'interaction pour UserControlWT_Polarimetry.xaml
    /// </summary>
    public partial class UserControlWT_Polarimetry : UserControl, IRallazoWorkingTools
    {
        #region Events

        public Boolean RequestMouseMoveEvent { get { return false; } }
        public void OnMouseMove(Point pt, MouseEventArgs e) { }

        /// <summary>
        /// Raised only from button_validate_Click, after the parameters have been stored in the
        /// running context.
        /// </summary>
        public event EventHandler DataUpdated;

        RallazoImageEventHandler m_eventHandlerImage;
        EventHandler m_ehReflect1Changed;
        EventHandler m_ehReflect2Changed;
        #endregion //Events

        #region Properties

        /// <summary>
        /// The overlays are created once in the constructor and reused for every Link, Unlink and
        /// image change.
        /// </summary>
        RallazoUCImage_Sight m_toolSpotA;
        RallazoUCImage_Sight m_toolSpotB;
        RallazoUCImage_Ring m_toolRing1;
        RallazoUCImage_Ring m_toolRing2;
        RallazoUCImage_Ring m_toolCircle1;
        RallazoUCImage_Ring m_toolCircle2;
        RallazoUCImage_Text m_toolText1;
        RallazoUCImage_Text m_toolText2;

        RallazoAreaInt WorkingArea { get; set; }
        UserControl_DisplayImage Display { get; set; }

        MenuItem m_menuItem = null;
        ToggleButton m_menuButton = null;
        #endregion //Properties

        #region Init
        public UserControlWT_Polarimetry()
        {
            // menu items
            m_menuItem = new MenuItem();
            {
                m_menuItem.Header = GetToolName();
                m_menuItem.IsCheckable = true;
            }
            m_menuButton = new ToggleButton();
            {
                m_menuButton.Content = GetToolName();
            }

            // The same cross value of 0.5 is passed to all eight overlays.
            Double cross = 0.5;
            m_toolSpotA = new RallazoUCImage_Sight(Brushes.Red, cross);
            m_toolSpotB = new RallazoUCImage_Sight(Brushes.Blue, cross);
            m_toolRing1 = new RallazoUCImage_Ring(Brushes.Red, cross);
            m_toolRing2 = new RallazoUCImage_Ring(Brushes.Blue, cross);
            m_toolCircle1 = new RallazoUCImage_Ring(Brushes.Red, cross);
            m_toolCircle2 = new RallazoUCImage_Ring(Brushes.Blue, cross);
            m_toolText1 = new RallazoUCImage_Text(Brushes.Red, cross);
            m_toolText2 = new RallazoUCImage_Text(Brushes.Blue, cross);

            m_eventHandlerImage = new RallazoImageEventHandler(OnImageChanged);
            m_ehReflect1Changed = new EventHandler(OnReflect1Changed);
            m_ehReflect2Changed = new EventHandler(OnReflect2Changed);
            InitializeComponent();

            LoadStrings();

            this.Visibility = Visibility.Collapsed;

            uc_photometry.SetColor(true);

            // Edits made in the child photometry control go through DataUpdatedFromChild, which
            // marks validation as pending and redraws.
            uc_photometry.DataUpdated += new EventHandler(DataUpdatedFromChild);
        }

        private void LoadStrings()
        {
            label_title.Content = RallazoStrings.UCWT_Polarimetry_title;
            label_display.Content = RallazoStrings.UCWT_Polarimetry_display;
            button_validate.Content = RallazoStrings.UCWT_Polarimetry_validate;
        }

        #region IRallazoWorkingTools
        public Boolean UseToggleButton()
        {
            return true;
        }

        public String GetToolName()
        {
            return ToolName;
        }
        public static String ToolName
        {
            get { return RallazoStrings.UCWT_POLARIMETRY_ToolName; }
        }

        /// <summary>
        /// Set the UI components when the parent modify the parameters of a process
        /// </summary>
        /// <param name="data">a ProcessParams_Polarimetry</param>
        public void SetDataContext(Object data)
        {
            // Anything other than a ProcessParams_Polarimetry, null included, is ignored and
            // leaves the current parameters in place.
            ProcessParams_Polarimetry value = data as ProcessParams_Polarimetry;
            if (value == null) return;
            // The SPOTS setter redraws only when the new value is not Equals to the current one.
            SPOTS = value;
            uc_photometry.SetDataContext(value);
            if (IsInitialized)
            {
            // The parameters now come from the parent, so the pending-edit highlight is cleared.
            button_validate.Background = Brushes.Transparent;
            }
        }
        #endregion IRallazoWorkingTools

        public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
        {
            WorkingArea = p_WorkingArea;
            Display = p_inDisplay;
            p_inDisplay.RegisterWorkingTool(this, true);
            // The image handler is attached here as well as in OnActivated, which removes it
            // before adding it again so it is never attached twice.
            Display.ImageChanged += m_eventHandlerImage;


            // Each overlay name is a tool-name constant plus a suffix, and Unlink must use the
            // identical strings to remove them.
            Display.RegisterImageTool(m_toolSpotA, RallazoUCImage_ToolNames.SIGHT + "1");
            Display.RegisterImageTool(m_toolSpotB, RallazoUCImage_ToolNames.SIGHT + "2");
            Display.RegisterImageTool(m_toolRing1, RallazoUCImage_ToolNames.RING + "1");
            Display.RegisterImageTool(m_toolRing2, RallazoUCImage_ToolNames.RING + "2");
            Display.RegisterImageTool(m_toolCircle1, RallazoUCImage_ToolNames.RING + "Circle1");
            Display.RegisterImageTool(m_toolCircle2, RallazoUCImage_ToolNames.RING + "Circle2");
            Display.RegisterImageTool(m_toolText1, RallazoUCImage_ToolNames.TEXT + "1");
            Display.RegisterImageTool(m_toolText2, RallazoUCImage_ToolNames.TEXT + "2");
        }
        public void Unlink(UserControl_DisplayImage p_inDisplay)
        {
            p_inDisplay.UnregisterTool(this);
            // Uses the Display field set by Link rather than the argument, so Unlink assumes Link
            // was called first.
            Display.ImageChanged -= m_eventHandlerImage;

            Display.UnregisterTool(RallazoUCImage_ToolNames.SIGHT + "1");
            Display.UnregisterTool(RallazoUCImage_ToolNames.SIGHT + "2");
            Display.UnregisterTool(RallazoUCImage_ToolNames.RING + "1");
            Display.UnregisterTool(RallazoUCImage_ToolNames.RING + "2");
            Display.UnregisterTool(RallazoUCImage_ToolNames.RING + "Circle1");
            Display.UnregisterTool(RallazoUCImage_ToolNames.RING + "Circle2");
            Display.UnregisterTool(RallazoUCImage_ToolNames.TEXT + "1");
            Display.UnregisterTool(RallazoUCImage_ToolNames.TEXT + "2");
        }

        public void OnWorkingAreaChanged(object sender, EventArgs args)
        {
        }
        public void OnActivated(object sender, RoutedEventArgs args)
        {
            // Removing before adding keeps a single subscription even after Link or an earlier
            // activation; removing a handler that is not attached has no effect.
            Display.ImageChanged -= m_eventHandlerImage;
            Display.ImageChanged += m_eventHandlerImage;

            // Spot A overlays and both labels report through the first handler, and the spot B
            // sight, ring and circle through the second.
            m_toolSpotA.OnValuesChanged += m_ehReflect1Changed;
            m_toolSpotB.OnValuesChanged += m_ehReflect2Changed;
            m_toolRing1.OnValuesChanged += m_ehReflect1Changed;
            m_toolRing2.OnValuesChanged += m_ehReflect2Changed;
            m_toolCircle1.OnValuesChanged += m_ehReflect1Changed;
            m_toolCircle2.OnValuesChanged += m_ehReflect2Changed;
            m_toolText1.OnValuesChanged += m_ehReflect1Changed;
            m_toolText2.OnValuesChanged += m_ehReflect1Changed;

            this.Visibility = Visibility.Visible;

            m_menuButton.IsChecked = m_menuItem.IsChecked = this.Visibility == Visibility.Visible;
        }
        public void OnDesactivated(object sender, RoutedEventArgs args)
        {
            // The panel is hidden first, so the menu state computed at the end becomes unchecked.
            this.Visibility = Visibility.Collapsed;

            Display.ImageChanged -= m_eventHandlerImage;
            m_toolSpotA.OnValuesChanged -= m_ehReflect1Changed;
            m_toolSpotB.OnValuesChanged -= m_ehReflect2Changed;
            m_toolRing1.OnValuesChanged -= m_ehReflect1Changed;
            m_toolRing2.OnValuesChanged -= m_ehReflect2Changed;
            m_toolCircle1.OnValuesChanged -= m_ehReflect1Changed;
            m_toolCircle2.OnValuesChanged -= m_ehReflect2Changed;
            m_toolText1.OnValuesChanged -= m_ehReflect1Changed;
            m_toolText2.OnValuesChanged -= m_ehReflect1Changed;

            m_menuButton.IsChecked = m_menuItem.IsChecked = this.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Every overlay is re-initialised with the new image size before Draw places it from the
        /// current parameters.
        /// </summary>
        public void OnImageChanged(object sender, RallazoImageEventArgs args)
        {
            {
                Size size = new Size(args.Image.Width, args.Image.Height);
                m_toolSpotA.Init(size);
                m_toolSpotB.Init(size);
                m_toolRing1.Init(size);
                m_toolRing2.Init(size);
                m_toolCircle1.Init(size);
                m_toolCircle2.Init(size);
                m_toolText1.Init(size);
                m_toolText2.Init(size);
                Draw();
            }
        }


        /// <summary>
        /// Places all overlays from m_reflectsParams, and is called after a new image, a changed
        /// SPOTS value or any edit.
        /// </summary>
        private void Draw()
        {
            m_toolSpotA.SetPoint_AxisWork(m_reflectsParams.SpotA);
            m_toolSpotB.SetPoint_AxisWork(m_reflectsParams.SpotB);
            // The ring radii are half of RingInner and RingOuter; for example, 10 and 20 give
            // radii 5 and 10 around the spot.
            m_toolRing1.SetRing_AxisWork(m_reflectsParams.SpotA, m_reflectsParams.PHOTOMETRY.RingInner / 2, m_reflectsParams.PHOTOMETRY.RingOuter / 2);
            m_toolRing2.SetRing_AxisWork(m_reflectsParams.SpotB, m_reflectsParams.PHOTOMETRY.RingInner / 2, m_reflectsParams.PHOTOMETRY.RingOuter / 2);
            // The aperture circle takes half of Circle as its single radius.
            m_toolCircle1.SetRing_AxisWork(m_reflectsParams.SpotA, m_reflectsParams.PHOTOMETRY.Circle / 2);
            m_toolCircle2.SetRing_AxisWork(m_reflectsParams.SpotB, m_reflectsParams.PHOTOMETRY.Circle / 2);
            // The two label values come from RingOuter; for example, 20 gives 2 and 10.
            m_toolText1.SetText(m_reflectsParams.SpotA, "A", m_reflectsParams.PHOTOMETRY.RingOuter / 10, m_reflectsParams.PHOTOMETRY.RingOuter * 0.5);
            m_toolText2.SetText(m_reflectsParams.SpotB, "B", m_reflectsParams.PHOTOMETRY.RingOuter / 10, m_reflectsParams.PHOTOMETRY.RingOuter * 0.5);
        }

        public void OnReflect1Changed(object sender, EventArgs args)
        {
        }
        public void OnReflect2Changed(object sender, EventArgs args)
        {
        }

        #endregion //Init

        #region Events
        private void DataUpdatedFromChild(object sender, EventArgs e)
        {
            // Light coral marks edits that are not yet validated, until validate or SetDataContext
            // resets it.
            button_validate.Background = Brushes.LightCoral;
            Draw();
        }
        #endregion //Events

        #region UI Events
        private void button_validate_Click(object sender, RoutedEventArgs e)
        {
            // Publishes the current parameters to the shared running context before notifying
            // subscribers.
            RallazoRunningContext.Instance.PARAMS_POLARIMETRY = m_reflectsParams;
            // The null check skips raising the event when there are no subscribers.
            if (DataUpdated != null)
                DataUpdated(this, new EventArgs());

            button_validate.Background = Brushes.Transparent;
        }
        #endregion //UI Events

        #region Sub UI Events
        /// <summary>
        /// The display checkbox shows or hides all eight overlays together.
        /// </summary>
        private void checkbox_display_Checked(object sender, RoutedEventArgs e)
        {
            m_toolSpotA.Show();
            m_toolSpotB.Show();

            m_toolRing1.Show();
            m_toolRing2.Show();
            m_toolCircle1.Show();
            m_toolCircle2.Show();
            m_toolText1.Show();
            m_toolText2.Show();
        }

        private void checkbox_display_Unchecked(object sender, RoutedEventArgs e)
        {
            m_toolSpotA.Hide();
            m_toolSpotB.Hide();

            m_toolRing1.Hide();
            m_toolRing2.Hide();
            m_toolCircle1.Hide();
            m_toolCircle2.Hide();
            m_toolText1.Hide();
            m_toolText2.Hide();
        }
        #endregion //Sub UI Events
        #region PROPERTIES

        /// <summary>
        /// Starts with default parameters, so Draw has values to use before SetDataContext is
        /// called.
        /// </summary>
        private ProcessParams_Polarimetry m_reflectsParams = new ProcessParams_Polarimetry();
        public ProcessParams_Polarimetry SPOTS
        {
            get { return m_reflectsParams; }
            private set
            {
                // Equal values skip the assignment and the redraw.
                if (!m_reflectsParams.Equals(value))
                {
                    m_reflectsParams = value;
                    Draw();
                }
            }
        }
        #endregion //PROPERTIES



        public MenuItem GetMenuItem()
        {
            return m_menuItem;
        }
        public ButtonBase GetMenuButton()
        {
            return m_menuButton;
        }



        /// <summary>
        /// Places spot A at the centre of the current free-area selection; it returns at once if
        /// the display has no such tool. SpotA is changed in place, so the SPOTS setter does not
        /// run and the redraw must be triggered by hand.
        /// </summary>
        private void button_setA_Click(object sender, RoutedEventArgs e)
        {

            RallazoUCImage_Tool tag = null;

            if (!Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out tag)) { return; }
            RallazoUCImage_Area tool = (RallazoUCImage_Area)tag;

            RallazoFWHM fwhm = new RallazoFWHM();
            fwhm.Compute(Display.CurrentImage, tool.GetReversedSelectionArea());

            SPOTS.SpotA.X = tool.GetReversedSelectionArea().GetCenter_X();
            SPOTS.SpotA.Y = tool.GetReversedSelectionArea().GetCenter_Y();

            // Pushes the changed parameters back to the child so its fields show the new position,
            // then redraws and flags validation as pending.
            uc_photometry.SetDataContext(this.SPOTS);
            DataUpdatedFromChild(this, new EventArgs());
        }

        /// <summary>
        /// Same as the spot A button, but sets SpotB from the selection centre.
        /// </summary>
        private void button_setB_Click(object sender, RoutedEventArgs e)
        {

            RallazoUCImage_Tool tag = null;

            if (!Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out tag)) { return; }
            RallazoUCImage_Area tool = (RallazoUCImage_Area)tag;

            RallazoFWHM fwhm = new RallazoFWHM();
            fwhm.Compute(Display.CurrentImage, tool.GetReversedSelectionArea());

            SPOTS.SpotB.X = tool.GetReversedSelectionArea().GetCenter_X();
            SPOTS.SpotB.Y = tool.GetReversedSelectionArea().GetCenter_Y();

            uc_photometry.SetDataContext(this.SPOTS);
            DataUpdatedFromChild(this, new EventArgs());
        }

        /// <summary>
        /// Places spot A at the centroid found by the FWHM computation inside the selection,
        /// rounded to two decimals: 12.3456 becomes 1234.56, rounds to 1235 and gives 12.35.
        /// </summary>
        private void button_setA_FWHM_Click(object sender, RoutedEventArgs e)
        {

            RallazoUCImage_Tool tag = null;

            if (!Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out tag)) { return; }
            RallazoUCImage_Area tool = (RallazoUCImage_Area)tag;

            RallazoFWHM fwhm = new RallazoFWHM();
            fwhm.Compute(Display.CurrentImage, tool.GetReversedSelectionArea());

            SPOTS.SpotA.X = Math.Round(fwhm.PosX * 100.0) / 100.0;
            SPOTS.SpotA.Y = Math.Round(fwhm.PosY * 100.0) / 100.0;

            uc_photometry.SetDataContext(this.SPOTS);
            DataUpdatedFromChild(this, new EventArgs());
        }

        /// <summary>
        /// Same as the spot A FWHM button, but writes SpotB.
        /// </summary>
        private void button_setB_FWHM_Click(object sender, RoutedEventArgs e)
        {

            RallazoUCImage_Tool tag = null;

            if (!Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out tag)) { return; }
            RallazoUCImage_Area tool = (RallazoUCImage_Area)tag;

            RallazoFWHM fwhm = new RallazoFWHM();
            fwhm.Compute(Display.CurrentImage, tool.GetReversedSelectionArea());

            SPOTS.SpotB.X = Math.Round(fwhm.PosX * 100.0) / 100.0;
            SPOTS.SpotB.Y = Math.Round(fwhm.PosY * 100.0) / 100.0;

            uc_photometry.SetDataContext(this.SPOTS);
            DataUpdatedFromChild(this, new EventArgs());
        }
    }
}
