/*
 * Displays statistics of the current image over the area selected with the display's free-area
 * tool, through the same activate, recompute and deactivate cycle as the other working tools.
 * OnActivated reads the free-area tool straight into m_toolArea and subscribes to image changes
 * whether or not the tool was found. OnDesactivated unsubscribes from the area tool without
 * checking it. Compute does nothing while the control is not initialized or the image holds no
 * data, so the previous statistics stay on screen.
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
    public partial class UserControlWT_Stats : UserControl, IRallazoWorkingTools
    {
        /// <summary>
        /// Kept so the same delegate instances can be removed in OnDesactivated.
        /// </summary>
        private RallazoImageEventHandler m_eventHandlerImage;
        private EventHandler m_eventHandlerSelectedAreaChanged;
        private RallazoUCImage_Area m_toolArea;

        private MenuItem m_menuItem;
        private ToggleButton m_menuButton;
        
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

        public UserControlWT_Stats()
        {
            m_eventHandlerImage = new RallazoImageEventHandler(OnImageChanged);
            m_eventHandlerSelectedAreaChanged = new EventHandler(OnWorkingAreaChanged);
            InitializeComponent();
            // These are created after InitializeComponent; GetToolName only reads a string
            // resource.
            m_menuItem = new MenuItem() { Header = GetToolName(), IsCheckable = true };
            m_menuButton = new ToggleButton() { Content = GetToolName() };
            LoadStrings();
            Visibility = Visibility.Collapsed;
            
            ucStats.SetWTColor();
        }

        private void LoadStrings()
        {
            label_title.Content = RallazoStrings.UCWTStats_title ;
        }

        #region interface IRallazoImageTool

        public bool UseToggleButton()
        {
            return true;
        }

        public string GetToolName()
        {
            return RallazoStrings.UCWTStats_toolName;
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
            // The out argument goes straight into the field. When the tool is not found, no area
            // subscription is made and WorkingArea stays as given to Link.
            if (Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out m_toolArea))
            {
                WorkingArea = m_toolArea.GetReversedSelectionArea();
                m_toolArea.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
            }
            // Subscribed even when the free-area tool was not found.
            Display.ImageChanged += m_eventHandlerImage;

            Visibility = Visibility.Visible;
            Compute();
            m_menuItem.IsChecked = (bool)(m_menuButton.IsChecked = (Visibility == Visibility.Visible));
        }

        public void OnDesactivated(object sender, RoutedEventArgs args)
        {
            Visibility = Visibility.Collapsed;

            Display.ImageChanged -= m_eventHandlerImage;
            // m_toolArea is used without a check, so deactivating requires an earlier activation
            // that found the area tool; otherwise this throws NullReferenceException.
            m_toolArea.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;
            m_menuItem.IsChecked = (bool)(m_menuButton.IsChecked = (Visibility == Visibility.Visible));
        }
        public void OnImageChanged(object sender, RallazoImageEventArgs args)
        {
            Compute();
        }
        public void OnWorkingAreaChanged(object sender, EventArgs args)
        {
            WorkingArea = m_toolArea.GetReversedSelectionArea();
            Compute();
        }
        public void Compute() 
        {
            // CurrentImage and its DATA must be non-null. A zero-length DATA skips the computation
            // instead of clearing the displayed values.
            if (IsInitialized && Display.CurrentImage.DATA.Length != 0)
            {
                ucStats.ComputeFromImage(Display.CurrentImage, WorkingArea);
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

        #endregion interface IRallazoImageTool
    }
}
