using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MilaVio.Img.WorkingTools
{
    public partial class UserControlWT_Slant : UserControl, IRallazoWorkingTools
    {
        #region members

        RallazoImageEventHandler m_eventHandlerImage;
        EventHandler m_eventHandlerSelectedAreaChanged;
        RallazoUCImage_Area m_toolArea;

        MenuItem m_menuItem;
        ToggleButton m_menuButton;

        #endregion 

        #region interface IRallazoWorkingTools

        public bool RequestMouseMoveEvent { get { return false; } }

        public void OnMouseMove(Point pt, MouseEventArgs e)
        {
            // nothing to do
        }

        #endregion

        #region interface to other objects

        /// <summary>
        /// Working area defined in image coordonates
        /// </summary>
        private RallazoAreaInt WorkingArea { get; set; }

        /// <summary>
        /// Link to image display to have image during computation
        /// </summary>
        private UserControl_DisplayImage Display { get; set; }

        #endregion

        #region Slant angle

        /// <summary>
        /// Exposes the angle text box contents directly: "-" before any result, otherwise the
        /// formatted number of degrees.
        /// </summary>
        public string SlantAngle_deg
        {
            get { return textbox_angle.Text; }
            set { textbox_angle.Text = value; }
        }
        #endregion Slant angle

        #region Ctor

        public UserControlWT_Slant()
        {
            m_menuItem = new MenuItem { Header = GetToolName(), IsCheckable = true };
            m_menuButton = new ToggleButton { Content = GetToolName() };
            m_eventHandlerImage = new RallazoImageEventHandler(OnImageChanged);
            m_eventHandlerSelectedAreaChanged = new EventHandler(OnWorkingAreaChanged);

            InitializeComponent();
            LoadStrings();

            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Update UI with string for french or english version
        /// </summary>
        private void LoadStrings()
        {
            label_title.Content = RallazoStrings.UCWTFwhm_title;
        }

        #endregion Ctor



        /// <summary>
        /// the tool is showing background and should be integrate in workingtool window
        /// false if not, for example a menuitem to have the window only when wante.
        /// </summary>
        /// <returns></returns>
        public bool UseToggleButton()
        { return true; }

        /// <summary>
        /// return the name of the tool
        /// </summary>
        /// <returns></returns>
        public string GetToolName()
        { return "SlantTool"; }


        /// <summary>
        /// Link tool with display image to rubber band area.
        /// </summary>
        /// <param name="p_WorkingArea"></param>
        public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
        {
            WorkingArea = p_WorkingArea;
            Display = p_inDisplay;

            p_inDisplay.RegisterWorkingTool(this, true);
        }

        /// <summary>
        /// Unlink tool from system
        /// </summary>
        /// <param name="p_inDisplay"></param>
        public void Unlink(UserControl_DisplayImage p_inDisplay)
        {
            p_inDisplay.UnregisterTool(this);
        }

        /// <summary>
        /// Action when tool is started
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnActivated(object sender, RoutedEventArgs args)
        {
            // search for area tool
            RallazoUCImage_Tool l_tool;

            if (Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out l_tool))
            {
                m_toolArea = (RallazoUCImage_Area)l_tool;
                // Reuses the existing free-area selection; a missing area tool is not created
                // here.
                WorkingArea = m_toolArea.GetReversedSelectionArea(); // keep old area selection
                m_toolArea.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
                // don't create if not exists, because it's a pin that cancel the usage !
            }

            Display.ImageChanged += m_eventHandlerImage;

            Visibility = Visibility.Visible;

            // Computes once on activation so the panel shows a value as soon as it appears.
            Compute();
            m_menuItem.IsChecked = (m_menuButton.IsChecked = Visibility == Visibility.Visible).Value;
        }

        /// <summary>
        /// Action when tool is shut down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnDesactivated(object sender, RoutedEventArgs args)
        {
            Visibility = Visibility.Collapsed;

            // Removing both handlers stops recomputation while the panel is hidden.
            Display.ImageChanged -= m_eventHandlerImage;
            // m_toolArea is null if no free-area tool was found when the panel was activated.
            if (m_toolArea != null)
                m_toolArea.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;

            m_menuItem.IsChecked = (m_menuButton.IsChecked = Visibility == Visibility.Visible).Value;
        }

        /// <summary>
        /// Action to image changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnImageChanged(object sender, RallazoImageEventArgs args)
        {
            Compute();
        }

        /// <summary>
        /// Action to working area changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnWorkingAreaChanged(object sender, EventArgs args)
        {
            // Runs only while subscribed, so m_toolArea is set. The working area is refreshed
            // before computing.
            WorkingArea = m_toolArea.GetReversedSelectionArea(); // keep old area selection
            Compute();
        }

        private void Compute()
        {
            // Compute slant angle
            double l_slanted = 0.0;

            // The angle is always 0.0, so the box shows "0.00".
            SetAngle(l_slanted);
        }

        /// <summary>
        /// Set slant angle in degrees
        /// </summary>
        /// <param name="p_inAngle_deg"></param>
        public void SetAngle( double p_inAngle_deg)
        {
            // Before InitializeComponent has run, textbox_angle does not exist yet, so the value
            // is dropped.
            if (IsInitialized)
                SlantAngle_deg = p_inAngle_deg.ToString("0.00");
        }

        /// <summary>
        /// reset every result
        /// </summary>
        public void RazFWHMValues()
        {
            // "-" matches the text box's initial XAML text and marks that no value is available.
            SlantAngle_deg = "-";
        }

        private void button_detect_Click(object sender, RoutedEventArgs e)
        {
            Compute();            
        }

        public MenuItem GetMenuItem()
        {
            return m_menuItem;
        }

        public ButtonBase GetMenuButton()
        {
            return m_menuButton;
        }
    }
}
