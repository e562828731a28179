/*
 * Turns the area selected with the display's free-area tool into a camera crop. Link stores the
 * display and registers this panel with it. OnActivated looks up the free-area tool, copies its
 * reversed selection into WorkingArea and subscribes to its changes, so WorkingArea follows the
 * selection until OnDesactivated unsubscribes. The Set crop button scales that area by the camera
 * binning and writes it into the camera's crop settings. The menu item and toggle button built in
 * the constructor are checked whenever the panel is shown and unchecked when it is hidden.
 */
using System.Windows;
using System.Windows.Controls;
using MilaVio.Common.Context;
using MilaVio.Common.Units;
using MilaVio.Device;
using MilaVio.Device.Camera;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Resources.Localization;

namespace MilaVio.Img.WorkingTools
{
    public partial class UserControlWT_CameraTools : UserControl, IRallazoWorkingTools
    {
        /// <summary>
        /// Built once in the constructor, so OnActivated adds and OnDesactivated removes the same
        /// handler.
        /// </summary>
        private System.EventHandler m_eventHandlerSelectedAreaChanged;
        /// <summary>
        /// Set only when OnActivated finds the free-area tool. It stays null otherwise, which is
        /// why OnDesactivated checks it.
        /// </summary>
        private RallazoUCImage_Area m_toolArea;
        private MenuItem m_menuItem;
        private System.Windows.Controls.Primitives.ToggleButton m_menuButton;

        public bool RequestMouseMoveEvent { get { return false; } }
        public void OnMouseMove(Point pt, System.Windows.Input.MouseEventArgs e) { }
        /// <summary>
        /// Area the crop is built from. Link replaces it, OnActivated replaces it, and each change
        /// of the free-area selection replaces it again.
        /// </summary>
        private RallazoAreaInt WorkingArea { get; set; }
        private UserControl_DisplayImage Display { get; set; }

        /// <summary>
        /// Read from the shared device context on every access rather than cached, so it always
        /// reflects the current camera.
        /// </summary>
        private RallazoDevice_Camera Camera { get { return RallazoDeviceContext.Instance.Camera; } }
        private CameraParams CAMERA_PARAMS { get {return RallazoRunningContext.Instance.PARAMS_CAMERA; }}

        public UserControlWT_CameraTools()
            : base()
        {
            this.m_menuItem = new MenuItem();
            this.m_menuItem.Header = this.GetToolName();
            this.m_menuItem.IsCheckable = true;
            this.m_menuButton = new System.Windows.Controls.Primitives.ToggleButton();
            this.m_menuButton.Content = this.GetToolName(); 
            this.m_eventHandlerSelectedAreaChanged = new System.EventHandler(this.OnWorkingAreaChanged);

            InitializeComponent();
            this.LoadStrings();
            // The panel starts hidden; only OnActivated makes it visible.
            this.Visibility = Visibility.Hidden;

        }

        private void LoadStrings()
        {
            label_title.Content = RallazoStrings.UCWTFCameraTools_toolName;
            button_setCrop.Content = RallazoStrings.UCWTFCameraTools_SetCropArea;
        }

        public bool UseToggleButton()
        {
           return true;
        }

        public string GetToolName()
        {
            return RallazoStrings.UCWTFCameraTools_toolName;
        }

        public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
        {
            WorkingArea = p_WorkingArea;
            Display = p_inDisplay;
            Display.RegisterWorkingTool(this, true);
        }

        public void Unlink(UserControl_DisplayImage p_inDisplay)
        {
            p_inDisplay.UnregisterTool(this);
        }

        public void OnActivated(object sender, RoutedEventArgs args)
        {
            RallazoUCImage_Tool toolArea;
            if (Display.GetTool(RallazoUCImage_ToolNames.FREE_AREA, out toolArea))
            {
                m_toolArea = (RallazoUCImage_Area)toolArea;
                WorkingArea = m_toolArea.GetReversedSelectionArea();
                m_toolArea.OnValuesChanged += m_eventHandlerSelectedAreaChanged;
            }

            Visibility = System.Windows.Visibility.Visible;
            // The chained assignment gives both menu controls the same checked state. Here that
            // state is true, because the panel was just made visible.
            m_menuButton.IsChecked = m_menuItem.IsChecked = (Visibility == System.Windows.Visibility.Visible);
        }

        public void OnDesactivated(object sender, RoutedEventArgs args)
        {
            Visibility = System.Windows.Visibility.Hidden;
            // Activation may not have found the free-area tool, so there may be nothing to
            // unsubscribe from.
            if (m_toolArea != null)
                m_toolArea.OnValuesChanged -= m_eventHandlerSelectedAreaChanged;

            m_menuButton.IsChecked = m_menuItem.IsChecked = (Visibility == System.Windows.Visibility.Visible);
        }

        public void OnImageChanged(object sender, RallazoImageEventArgs args)
        {
        }

        public void OnWorkingAreaChanged(object sender, System.EventArgs args)
        {
            // Runs only while subscribed, and the subscription is made only after m_toolArea has
            // been assigned.
            WorkingArea = m_toolArea.GetReversedSelectionArea();
        }

        private void SetCrop()
        {
            // Does nothing when there is no camera or the camera cannot crop.
            if (Camera != null && Camera.CanCameraCrop)
            {
                // Each edge is multiplied by the binning to turn binned image coordinates into
                // unbinned sensor coordinates. For example, with column and row binning of 2, Left
                // 100, Right 300, Top 50, Bottom 150 become 200, 600, 100, 300.
                RallazoAreaInt newArea = WorkingArea;
                newArea.Left *= CAMERA_PARAMS.Binning_Col;
                newArea.Right *= CAMERA_PARAMS.Binning_Col;
                newArea.Top *= CAMERA_PARAMS.Binning_Row;
                newArea.Bottom *= CAMERA_PARAMS.Binning_Row;
                // The start point and the size are both taken from the scaled area.
                Camera.Crop.StartX = newArea.Left;
                Camera.Crop.StartY = newArea.Top;
                Camera.Crop.Width = newArea.Width;
                Camera.Crop.Height = newArea.Height;
            }
        }

        private void button_setCrop_Click(object sender, RoutedEventArgs e)
        {
            SetCrop();
        }


        public MenuItem GetMenuItem()
        {
            return m_menuItem;
        }

        public System.Windows.Controls.Primitives.ButtonBase GetMenuButton()
        {
            return m_menuButton;
        }
    }
}
