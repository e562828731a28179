/*
 * Displays full width at half maximum values for the area selected with the image display's
 * free-area tool. Link stores the area and display and registers the tool, and it must come before
 * OnActivated, which uses Display. OnActivated finds the free-area tool, takes its reversed
 * selection area and subscribes to image and selection changes, so each new image or moved
 * selection triggers Compute. OnDesactivated hides the control and removes those subscriptions.
 * The menu item and toggle button follow the visibility.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MilaVio.Common.Units;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Resources.Localization;

namespace MilaVio.Img.WorkingTools
{
    public partial class UserControlWT_FWHM : UserControl, IRallazoWorkingTools
    {
        /// <summary>
        /// Both handler delegates are created once and kept so that OnDesactivated can remove the
        /// same instances with -=.
        /// </summary>
        private RallazoImageEventHandler m_eventHandlerImage;
        private EventHandler m_eventHandlerSelectedAreaChanged;
        /// <summary>
        /// Stays null until an activation finds the free-area tool.
        /// </summary>
        private RallazoUCImage_Area m_toolArea;

        private MenuItem m_menuItem;
        private ToggleButton m_menuButton;
        
        /// <summary>
        /// False, so the display need not forward mouse moves; OnMouseMove does nothing.
        /// </summary>
        public bool RequestMouseMoveEvent
        {
            get
            {
                return false;
            }
        }
        public void OnMouseMove(Point pt, MouseEventArgs e)
        {

        }

        private RallazoAreaInt WorkingArea { get; set; }
        private UserControl_DisplayImage Display { get; set; }
        
        public UserControlWT_FWHM()
        {
            m_menuItem = new MenuItem() { Header = GetToolName(), IsCheckable = true};
            m_menuButton = new ToggleButton() { Content = GetToolName()};
            m_eventHandlerImage = new RallazoImageEventHandler(OnImageChanged);
            m_eventHandlerSelectedAreaChanged = new EventHandler(OnWorkingAreaChanged);
            InitializeComponent();
            LoadStrings();
            // The tool stays hidden until OnActivated.
            Visibility = Visibility.Collapsed;
            ucFWHM.SetWTColor();
        }

        private void LoadStrings()
        {
            label_title.Content = RallazoStrings.UCWTFwhm_title ;
        }

        #region interface IRallazoImageTool

        public bool UseToggleButton()
        {
            return true;
        }

        public string GetToolName()
        {
            return RallazoStrings.UCWTFwhm_ToolName;
        }
       

        public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
        {
            WorkingArea = p_WorkingArea;
            Display = p_inDisplay;
            p_inDisplay.RegisterWorkingTool(this);
        }
        public void Unlink(UserControl_DisplayImage p_inDisplay)
        {
            p_inDisplay.UnregisterTool(this);
        }

        public void OnActivated(object sender, RoutedEventArgs args)
        {

            RallazoUCImage_Tool areaSelectionTool;
            // If no free-area tool is found, nothing is subscribed, WorkingArea keeps the value
            // from Link and Compute still runs once. A found tool that is not a
            // RallazoUCImage_Area makes the cast throw InvalidCastException.
            if (Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out areaSelectionTool))
            {
                m_toolArea = (RallazoUCImage_Area)areaSelectionTool;
                WorkingArea = m_toolArea.GetReversedSelectionArea();
                Display.ImageChanged += m_eventHandlerImage;
                m_toolArea.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
            }




            Visibility = Visibility.Visible;
            Compute();
            // The button's IsChecked is set from visibility, and that same value, cast to bool,
            // becomes the menu item's state, so both are true here.
            m_menuItem.IsChecked = (bool)(m_menuButton.IsChecked = (Visibility == Visibility.Visible));
        }

        public void OnDesactivated(object sender, RoutedEventArgs args)
        {
            Visibility = Visibility.Collapsed;

            // Removed even when activation did not add it, because no free-area tool was found.
            Display.ImageChanged -= m_eventHandlerImage;
            // The null check covers a deactivation where no activation ever found the area tool.
            if (m_toolArea != null)
                m_toolArea.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;
            m_menuItem.IsChecked = (bool)(m_menuButton.IsChecked = (Visibility == Visibility.Visible));
        }
        public void OnImageChanged(object sender, RallazoImageEventArgs args)
        {
            Compute();
        }
        public void OnWorkingAreaChanged(object sender, EventArgs args)
        {
            // Only called through the subscription made in OnActivated, so m_toolArea is set here.
            WorkingArea = m_toolArea.GetReversedSelectionArea();
            Compute();
        }
        private void Compute() 
        {
            // A new RallazoFWHM is made on each call. When Compute reports failure, the displayed
            // values are cleared instead of keeping those of the previous area.
            var fwhm = new RallazoFWHM();
            // Display.CurrentImage and WorkingArea are passed without checks, so failures or empty
            // input are left to RallazoFWHM.Compute.
            if (fwhm.Compute(Display.CurrentImage, WorkingArea))
            {
                ucFWHM.SetFWHMValues(fwhm);
                return;
            }
            ucFWHM.RazFWHMValues();
        }
        /// <summary>
        /// Returns the same instance on every call, so every caller sees one shared checked state.
        /// </summary>
        public MenuItem GetMenuItem()
        {
            return m_menuItem;
        }
        public ButtonBase GetMenuButton()
        {
            return m_menuButton;
        }

        #endregion interface IRallazoImageTool
    }
}
