/*
 * Shows an acquisition image on a canvas that can be panned and zoomed through a render transform,
 * and passes other mouse input to a tool manager. Setting CurrentImage re-initialises the tool
 * manager with the image size and raises ImageChanged, which the display tool subscribed in the
 * constructor receives. The pan offset is kept unscaled in ImageTranslationWithoutZoom;
 * ImageTranslation is that offset times Zoom, and every pan or zoom path rewrites it and raises
 * OnMoved, while SetZoom also raises OnZoomChanged. A drag with Left Ctrl, Left Shift or the right
 * button held sets Tool to Display for panning, and releasing the button sets Tool to Free.
 */
using MilaVio.Common.Units;
using MilaVio.Img.GraphicalInterface;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MilaVio.Common.Tools;
using System.Windows.Media.Imaging;

namespace MilaVio.Img
{
    /// <summary>
    /// Interaction logic for UserControl_DisplayImage.xaml
    /// </summary>
    public partial class UserControl_DisplayImage : UserControl
    {
        /// <summary>
        /// Raised by the CurrentImage setter with the new value; the constructor subscribes
        /// m_toolImage to it.
        /// </summary>
        public RallazoImageEventHandler ImageChanged;
        /// <summary>
        /// Property to access accurately acquisition image with good values, should not be changed.
        /// </summary>
        public RallazoImageAcq CurrentImage
        {
            get
            {
                return m_CurrentImage;
            }
            set
            {
                m_CurrentImage = value;
                // A null image leaves the size at 0 x 0, and a NaN width or height becomes 0, so
                // Init always gets finite values.
                Size l_imageSize = new Size(0, 0);
                if (null != m_CurrentImage)
                {
                    l_imageSize = new Size(m_CurrentImage.Width, m_CurrentImage.Height);
                    if (double.IsNaN(m_CurrentImage.Width)) { l_imageSize.Width = 0; }
                    if (double.IsNaN(m_CurrentImage.Height)) { l_imageSize.Height = 0; }
                }
                // Runs on every assignment, including null, before listeners hear of the change.
                m_imgToolMgr.Init(this.canvas_image, l_imageSize);
                if (this.ImageChanged != null)
                {
                    this.ImageChanged(this, new RallazoImageEventArgs(value));
                }
            }
        }
        /// <summary>
        /// Starts as a new instance set directly, so it skips the setter: no ImageChanged is raised
        /// for it and the tool manager keeps the empty size given in the constructor.
        /// </summary>
        private RallazoImageAcq m_CurrentImage = new RallazoImageAcq();
        public WriteableBitmap Image
        {
            get { return m_toolImage.BitmapImage; }
            set { m_toolImage.BitmapImage = value; }
        }

        /// <summary>
        /// Built over ImageTransformGroup, so it shares the same scale and translation as the
        /// canvas.
        /// </summary>
        public RallazoUCImage_Image m_toolImage;
        private RallazoUCImage_ToolsMgr m_imgToolMgr = new RallazoUCImage_ToolsMgr();
        /// <summary>
        /// Refilled on each IsChildFocused call, not kept between calls.
        /// </summary>
        List<Control> m_lstChildControl = new List<Control>();
        /// <summary>
        /// Display while a pan drag is active; the mouse handlers read Tool.Value to choose between
        /// panning and the tool manager.
        /// </summary>
        public RallazoImageTools Tool { get; set; }
        /// <summary>
        /// Position in the coordinates of the display tool's element, set on each mouse move;
        /// ZoomImg and GetReversedMousePosition read it.
        /// </summary>
        public Point MousePosition { get; set; }
        public double Zoom { get; set; }

        public event EventHandler OnZoomChanged;
        public event EventHandler OnMoved;
        /// <summary>
        /// The scale child is added before the translation, so the translation acts in screen
        /// units; that is why it equals the unscaled offset times Zoom.
        /// </summary>
        public TransformGroup ImageTransformGroup = new TransformGroup();
        private TranslateTransform ImageTranslation = new TranslateTransform();
        /// <summary>
        /// Unscaled pan offset and the value every zoom change rebuilds ImageTranslation from; e.g.
        /// offset (-400, -100) at zoom 0.5 gives (-200, -50).
        /// </summary>
        private TranslateTransform ImageTranslationWithoutZoom = new TranslateTransform();
        private ScaleTransform ImageScale = new ScaleTransform();

        /// <summary>
        /// Translation at the start of a drag; a drag sets the new translation to this minus the
        /// mouse travel.
        /// </summary>
        private Point origin;
        /// <summary>
        /// Drag start in scroll viewer coordinates; reset to (0, 0) on release, which the move
        /// handler reads as no drag.
        /// </summary>
        private Point m_start;
        /// <summary>
        /// Ascending steps walked by non-smooth zoom; 100 is the highest step zoom-in can reach.
        /// </summary>
        private static readonly double[] ZoomValues = { 0.125, 0.25, 0.50, 1, 2, 3, 4, 6, 8, 10, 15, 20, 30, 40, 60, 80, 100 };
        /// <summary>
        /// Tool name and tool restored by DeSelectTool; stay at these values until SetDefaultTool
        /// is called.
        /// </summary>
        private string m_defaultToolId = "";
        private RallazoImageTools m_defaultTool = ESRLIMAGETOOLS.None;

        public UserControl_DisplayImage()
        {
            // Needs ImageTransformGroup, which field initialisers have already created.
            m_toolImage = new RallazoUCImage_Image(ImageTransformGroup);
            Tool = ESRLIMAGETOOLS.Display;
            this.MousePosition = new Point();
            Zoom = 1;
            InitializeComponent();
            // canvas_image exists only after InitializeComponent, so Init has to follow it; the
            // size is empty until an image is assigned.
            m_imgToolMgr.Init(this.canvas_image, new Size());
            this.ImageChanged += m_toolImage.OnImageChanged;
            // Registered under IMAGE_DISPLAY2D so the tool manager treats it like any other tool.
            RegisterImageTool(m_toolImage, RallazoUCImage_ToolNames.IMAGE_DISPLAY2D);
            this.ImageTransformGroup.Children.Add(ImageScale);
            this.ImageTransformGroup.Children.Add(ImageTranslation);
            this.canvas_image.RenderTransform = ImageTransformGroup;
        }
        public bool GetTool(string name, out RallazoUCImage_Tool p_outTool)
        {
            return m_imgToolMgr.Get(name, out p_outTool);
        }
        /// <summary>
        /// The found tool is cast with an explicit cast, so a tool of another type throws
        /// InvalidCastException; a miss returns false plus a new Wheat area rather than null.
        /// </summary>
        public bool GetTool(string name, out RallazoUCImage_Area toolArea)
        {
            if (this.GetTool(name, out RallazoUCImage_Tool l_tool))
            {
                toolArea = (RallazoUCImage_Area)l_tool;
                return true;
            }
            toolArea = new RallazoUCImage_Area(System.Windows.Media.Brushes.Wheat, false);
            return false;
        }
        /// <summary>
        /// Works like the area overload: cast on a hit, a new Wheat placeholder on a miss.
        /// </summary>
        public bool GetTool(string name, out RallazoUCImage_HorizontalArea tool)
        {
            if (this.GetTool(name, out RallazoUCImage_Tool l_tool))
            {
                tool = (RallazoUCImage_HorizontalArea)l_tool;
                return true;
            }
            tool = new RallazoUCImage_HorizontalArea(System.Windows.Media.Brushes.Wheat, 1, false);
            return false;
        }
        public void RegisterImageTool(RallazoUCImage_Tool p_tool, string p_name)
        {
            m_imgToolMgr.Add(p_name, p_tool);
        }
        public void UnregisterTool(string p_name)
        {
            m_imgToolMgr.Remove(p_name);
        }
        private void UpdateChildList()
        {
            m_lstChildControl.Clear();
            RallazoUiTools.GetChildList(this, ref m_lstChildControl);
        }
        /// <summary>
        /// Only stores the pair; nothing changes until DeSelectTool applies it.
        /// </summary>
        public void SetDefaultTool(string p_name, ESRLIMAGETOOLS p_tool)
        {
            m_defaultToolId = p_name;
            m_defaultTool = p_tool;
        }
        public void SelectTool(string p_name)
        {
            m_imgToolMgr.SetActiveTool(p_name);
        }
        public string GetSelectedTool()
        {
            return m_imgToolMgr.GetActiveTool();
        }
        public void DeSelectTool()
        {
            m_imgToolMgr.SetActiveTool(m_defaultToolId);
            this.Tool = m_defaultTool;
        }
        /// <summary>
        /// Left-side tools stack in stackpanel_maskLeft; the first right-side tool takes the place
        /// of stackpanel_dockmain in the dock panel.
        /// </summary>
        public void RegisterWorkingTool(UIElement p_tool, bool p_inPosLeft = true)
        {
            if (p_inPosLeft)
            {
                stackpanel_maskLeft.Children.Add(p_tool);
                return;
            }
            if (dockpanel_maskTools.Children.Contains(this.stackpanel_dockmain))
            {
                dockpanel_maskTools.Children.Remove(this.stackpanel_dockmain);
            }
            dockpanel_maskTools.Children.Add(p_tool);
        }
        /// <summary>
        /// Checks the dock panel before the left stack and removes only the first match; an element
        /// found in neither is ignored.
        /// </summary>
        public void UnregisterTool(UIElement p_tool)
        {
            for (int i = 0; i < this.dockpanel_maskTools.Children.Count; i++)
            {
                if (dockpanel_maskTools.Children[i] == p_tool)
                {
                    dockpanel_maskTools.Children.RemoveAt(i); return;
                }
            }
            for (int i = 0; i < this.stackpanel_maskLeft.Children.Count; i++)
            {
                if (stackpanel_maskLeft.Children[i] == p_tool)
                {
                    stackpanel_maskLeft.Children.RemoveAt(i); return;
                }
            }
        }
        /// <summary>
        /// Flips Y to count from the image bottom, e.g. height 100 and mouse Y 30 give 70; with no
        /// image Y is returned as is.
        /// </summary>
        public Point GetReversedMousePosition()
        {
            if (null == this.CurrentImage)
            {
                return new Point(this.MousePosition.X, this.MousePosition.Y);
            }

            return new Point(this.MousePosition.X, this.CurrentImage.Height - this.MousePosition.Y);
        }

        public void NotifyZoomChanged()
        {
            if (OnZoomChanged != null)
                OnZoomChanged(this, new EventArgs());
        }
        public void NotifyMoved()
        {
            if (OnMoved != null)
                OnMoved(this, new EventArgs());
        }
        /// <summary>
        /// Needs a non-null image. Example: canvas 800 x 600 and image 1600 x 800 give ratios 0.5
        /// and 0.75, so zoom 0.5; the unscaled offset becomes (-400, -100), which SetZoom turns
        /// into (-200, -50).
        /// </summary>
        public void FitToScreen()
        {
            double widthRatio = canvas_image.ActualWidth / CurrentImage.Width;
            double heightRatio = canvas_image.ActualHeight / CurrentImage.Height;
            double fitRatio = Math.Min(widthRatio, heightRatio);
            ImageTranslationWithoutZoom.X = (canvas_image.ActualWidth - CurrentImage.Width) / 2.0;
            ImageTranslationWithoutZoom.Y = (canvas_image.ActualHeight - CurrentImage.Height) / 2.0;
            SetZoom(fitRatio);
        }
        /// <summary>
        /// Sets only the X offset; the Y offset is kept and rescaled by SetZoom.
        /// </summary>
        public void FitToWidth()
        {
            SetCenterPositionX(this.CurrentImage.Width / 2);
            double widthRatio = canvas_image.ActualWidth / CurrentImage.Width;
            SetZoom(widthRatio);
        }
        /// <summary>
        /// A zero-sized side gives an infinite ratio, so Math.Min takes the other one; if both are
        /// zero the zoom becomes infinite.
        /// </summary>
        public void FitToArea(RallazoAreaInt area)
        {
            SetCenterPosition(area.GetCenter_X(), area.GetCenter_Y());
            double widthRatio = canvas_image.ActualWidth / area.Width;
            double heightRatio = canvas_image.ActualHeight / area.Height;
            double fitRatio = Math.Min(widthRatio, heightRatio);
            SetZoom(fitRatio);
        }
        public void scrollviewer_image_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse input meant for a focused child control is left alone.
            if (IsChildFocused())
            {
                return;
            }

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.LeftShift) || Mouse.RightButton == MouseButtonState.Pressed)
            {

                // Capture keeps move and button-up events coming to the canvas while the pointer
                // is outside it.
                this.canvas_image.CaptureMouse();

                this.m_start = e.GetPosition(scrollviewer_image);
                this.origin = new Point(ImageTranslation.X, ImageTranslation.Y);
                Tool = ESRLIMAGETOOLS.Display;
            }
            else
            {
                // Without a pan modifier the press goes to the active tool.
                this.m_imgToolMgr.scrollviewer_image_PreviewMouseLeftButtonDown(sender, e);
            }
        }
        public void scrollviewer_image_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsChildFocused())
            {
                return;
            }

            // Double-click goes to the tool manager only when neither Left Ctrl nor Left Shift is
            // held, so it stays out of the way of panning.
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.LeftShift))
            {
                this.m_imgToolMgr.canvas_image_DoubleClick(sender, e);
            }
        }
        private void scrollviewer_image_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Acts only when the left button is also down; the left handler then sees the right
            // button pressed and starts a pan.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                scrollviewer_image_PreviewMouseLeftButtonDown(sender, e);
            }
        }
        public void scrollviewer_image_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A right release ends a pan the same way a left release does.
            this.canvas_image_MouseLeftButtonUp(sender, e);
        }
        public void canvas_image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // In Display mode this ends the pan: it clears the start point and releases capture,
            // and Tool becomes Free, not the default tool.
            if (Tool.Value == ESRLIMAGETOOLS.Display)
            {
                this.m_start.X = 0;
                this.m_start.Y = 0;
                Tool = ESRLIMAGETOOLS.Free;
                this.canvas_image.ReleaseMouseCapture();
            }
            else
            {
                this.m_imgToolMgr.canvas_image_MouseLeftButtonUp(sender, e);
            }
        }
        public void canvas_image_MouseMove(object sender, MouseEventArgs e)
        {
            // Updated before anything else, so the zoom anchor always uses the latest pointer
            // position.
            this.MousePosition = e.GetPosition(m_toolImage.GetUIElement());

            if (Tool.Value == ESRLIMAGETOOLS.Display)
            {
                // A button released without a button-up event arriving, for example outside the
                // window, still ends the pan through a synthetic left-button-up event.
                if (e.LeftButton == MouseButtonState.Released)
                {
                    this.canvas_image_MouseLeftButtonUp(sender, new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left));
                }
                else if (m_start.X != 0 && m_start.Y != 0)
                {
                    // Example: origin (10, 20), start (100, 100), pointer (130, 90) give change
                    // (-30, 10) and translation (40, 10); at Zoom 2 the unscaled offset is (20,
                    // 5).
                    Vector change = this.m_start - e.GetPosition(scrollviewer_image);

                    // Movement along only one axis leaves the translation as it was.
                    if (change.X != 0 && change.Y != 0)
                    {
                        ImageTranslation.X = origin.X - change.X;
                        ImageTranslation.Y = origin.Y - change.Y;

                        ImageTranslationWithoutZoom.X = ImageTranslation.X / Zoom;
                        ImageTranslationWithoutZoom.Y = ImageTranslation.Y / Zoom;
                        NotifyMoved();
                    }
                    e.Handled = true;
                }
            }
            else if (e.LeftButton != MouseButtonState.Released)
            {
                this.m_imgToolMgr.canvas_image_MouseMove(sender, e);
            }

        }
        /// <summary>
        /// The value is not clamped. The translation is rebuilt from the unscaled offset, and both
        /// events fire so listeners see the new scale and position.
        /// </summary>
        public void SetZoom(double p_inZoomValue)
        {
            this.Zoom = p_inZoomValue;
            this.ImageScale.ScaleX = this.Zoom;
            this.ImageScale.ScaleY = this.Zoom;
            this.ImageTranslation.X = this.ImageTranslationWithoutZoom.X * this.Zoom;
            this.ImageTranslation.Y = this.ImageTranslationWithoutZoom.Y * this.Zoom;
            NotifyZoomChanged();
            NotifyMoved();
        }

        /// <summary>
        /// Puts x at the canvas middle in unscaled units, e.g. width 800 and x 300 give 100;
        /// ImageTranslation is not touched, so callers run SetZoom afterwards.
        /// </summary>
        public void SetCenterPositionX(double x)
        {
            this.ImageTranslationWithoutZoom.X = canvas_image.ActualWidth / 2.0 - x ;
        }
        public void SetCenterPositionY(double y)
        {
            this.ImageTranslationWithoutZoom.Y = canvas_image.ActualHeight / 2.0 - y ;
        }
        public void SetCenterPosition(double x,double y)
        {
            SetCenterPositionX(x);
            SetCenterPositionY(y);
        }

        public void canvas_image_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Ctrl or the right button turns the wheel into zoom, made smooth by Shift; otherwise
            // the wheel scrolls vertically.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Mouse.RightButton == MouseButtonState.Pressed)
            {
                ZoomImg(e.Delta > 0, Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
            }
            else
            {
                // Delta / 3 is integer division, so 120 gives 40; at Zoom 2 that is 20 unscaled
                // and 40 pixels on screen.
                double newy = e.Delta / 3 / Zoom;
                ImageTranslationWithoutZoom.Y = ImageTranslationWithoutZoom.Y + newy;
                ImageTranslation.Y = ImageTranslationWithoutZoom.Y * Zoom;
                NotifyMoved();
            }
        }

        private void ZoomImg(bool zoomIn, bool smooth)
        {
            double newZoom = Zoom;
            if (smooth)
            {
                // Smooth zoom adds or subtracts 0.1 above 1 and multiplies or divides by 1.05 at
                // or below 1, e.g. 0.5 becomes 0.525 when zooming in.
                if (Zoom > 1)
                {
                    newZoom = Zoom + (zoomIn ? 0.1 : -0.1);
                }
                else
                {
                    newZoom = zoomIn ? Zoom * 1.05 : Zoom / 1.05;
                }
            }
            else
            {
                // Finds the first step at or above Zoom, or the last step. Zoom 2.5 stops at 3, so
                // zooming in gives 3 and zooming out gives 2; Zoom 2 stops on 2, giving 3 or 1.
                int i = 0;
                for (; i < ZoomValues.Length - 1; i++)
                {
                    if (Zoom == ZoomValues[i]) { break; }
                    if (Zoom < ZoomValues[i]) { break; }
                }
                if (zoomIn)
                {
                    if (Zoom == ZoomValues[i] && i < ZoomValues.Length - 1)
                    {
                        newZoom = ZoomValues[i + 1];
                    }
                    else
                    {
                        newZoom = ZoomValues[i];
                    }
                }
                else
                {
                    if (Zoom == ZoomValues[i] && i > 0)
                    {
                        newZoom = ZoomValues[i - 1];
                    }
                    else if (i > 0)
                    {
                        newZoom = ZoomValues[i - 1];
                    }
                    else
                    {
                        newZoom = ZoomValues[i];
                    }
                }
            }
            // Anchors the zoom on the pointer using only the pointer positions and the new zoom.
            // Example: pointer (500, 300), center (400, 300), image point (250, 150) and new zoom
            // 2 give zoomDiff (50, 0) and offset (200, 150), which SetZoom scales to (400, 300).
            Point mousePoint = Mouse.GetPosition(this);
            Vector mouseVector = new Vector(mousePoint.X, mousePoint.Y);
            Vector centerVector = new Vector(canvas_image.ActualWidth / 2, canvas_image.ActualHeight / 2);
            Vector mouseWorldVector = new Vector(this.MousePosition.X, this.MousePosition.Y);
            Vector zoomDiff = ((mouseVector - centerVector) * (newZoom - 1)) / newZoom;
            Vector translation = mouseVector - mouseWorldVector - zoomDiff;
            ImageTranslationWithoutZoom.X = translation.X;
            ImageTranslationWithoutZoom.Y = translation.Y;
            SetZoom(newZoom);
        }

        /// <summary>
        /// Returns to zero offset at zoom 1 and raises both events.
        /// </summary>
        public void ResetDisplay()
        {
            ImageTranslationWithoutZoom.X = 0;
            ImageTranslationWithoutZoom.Y = 0;
            SetZoom(1);
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            var pos = e.MouseDevice.GetPosition(this);
            // A leave reported at a point still inside the bounds (left and top edges excluded,
            // right and bottom included) is ignored.
            if ((pos.X <= this.ActualWidth && pos.X > 0) && (pos.Y <= this.ActualHeight && pos.Y > 0))
                return;
            // Passes null args, which reach the tool manager when Tool is not Display.
            this.canvas_image_MouseLeftButtonUp(this, null);
        }

        private bool IsChildFocused()
        {
            // The child list is rebuilt on every check, so controls added later are included.
            UpdateChildList();
            return RallazoUiTools.IsChildFocused(m_lstChildControl);
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (IsChildFocused())
            {
                return;
            }

            // Shift makes keyboard zoom smooth, as it does for the wheel; actions run on key
            // release.
            bool smooth = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            switch (e.Key)
            {
                case Key.Left:
                    MoveImg(new TranslateTransform(-1, 0));
                    break;
                case Key.Right:
                    MoveImg(new TranslateTransform(1, 0));
                    break;
                case Key.Up:
                    MoveImg(new TranslateTransform(0, -1));
                    break;
                case Key.Down:
                    MoveImg(new TranslateTransform(0, 1));
                    break;
                case Key.Add:
                case Key.OemPlus:
                    ZoomImg(true, smooth);
                    break;
                case Key.Subtract:
                // D6 zooms out alongside Subtract, and OemPlus zooms in alongside Add.
                case Key.D6:
                    ZoomImg(false, smooth);
                    break;
            }
        }
        /// <summary>
        /// Used only as a direction pair. Dividing by Zoom keeps each step at 30 screen pixels: at
        /// Zoom 2 the offset moves by 15 unscaled units, shown as 30.
        /// </summary>
        private void MoveImg(TranslateTransform vector)
        {
            vector.X = vector.X * 30 / Zoom;
            vector.Y = vector.Y * 30 / Zoom;
            ImageTranslationWithoutZoom.X += vector.X;
            ImageTranslationWithoutZoom.Y += vector.Y;
            ImageTranslation.X = ImageTranslationWithoutZoom.X * Zoom;
            ImageTranslation.Y = ImageTranslationWithoutZoom.Y * Zoom;
            NotifyMoved();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
