/*
 * Provides two selection tools, one for a horizontal band and one for a free rectangle. Each turns
 * clamped mouse positions into a stored Rect and mirrors it onto WPF shapes. Mouse-down sets a
 * start point, mouse-move redraws from it, and mouse-up raises the base class's values-changed
 * event. Getters convert the stored Rect to integer bounds, either in screen order (origin
 * top-left) or in work-axis order (origin bottom-left), using the height that Init stored. Init
 * must run before any drag, because clamping and full-size defaults read m_maxToolSize.
 */
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Resources;
using MilaVio.Resources.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MilaVio.Img.GraphicalInterface
{
    /// <summary>
    /// Zone rectangle de sélection d'une partie de l'affichage
    /// </summary>
    public class RallazoUCImage_HorizontalArea : RallazoUCImage_Tool
    {
        #region public properties
        /// <summary>
        /// Holds the band in screen coordinates. X is always 0 and Width is the full tool width, so
        /// only Y and Height carry the selection.
        /// </summary>
        public Rect RectSelCoordinates;
        #endregion public properties

        #region private members
        private Point m_startPoint;
        /// <summary>
        /// Read by the getters to choose between the stored band and the full image height. It is
        /// changed only through IsAreaSelected.
        /// </summary>
        private bool  m_bIsAreaSelected;


        /// <summary>
        /// Holds the fill rectangle and the boundary lines. The tool shows and hides this whole
        /// canvas.
        /// </summary>
        private Canvas m_canvas = new Canvas();

        public  Rectangle WinRect = new Rectangle();
        public  Line WinLineTop = new Line();
        public  Line WinLineBottom = new Line();
        public  Line WinLineCenter = new Line();

        #endregion private members

        #region Getter/setter

        /// <summary>
        /// Setting true also calls Show and setting false calls Hide, so the canvas visibility
        /// follows this flag.
        /// </summary>
        public bool IsAreaSelected
        {
            get
            {
                return m_bIsAreaSelected;
            }

            set
            {
                m_bIsAreaSelected = value;
                if (value)
                    Show();
                else
                    Hide();
            }
        }
        #endregion getter/setter

        #region constructor
        /// <summary>
        /// The fill is drawn at a fifth of the given opacity and the two boundary lines at 0.7 of
        /// it. With opacity 1 that is 0.2 for the fill and 0.7 for the lines.
        /// </summary>
        public RallazoUCImage_HorizontalArea(Brush p_brush, double opacity, bool showMiddle = false)
        {
            m_canvas.Children.Add(WinRect);
            m_canvas.Children.Add(WinLineTop);
            m_canvas.Children.Add(WinLineBottom);
            // The centre line is always configured, but it is drawn only when it is added to the
            // canvas here.
            if(showMiddle)
                m_canvas.Children.Add(WinLineCenter);

            WinRect.Fill = p_brush;
            WinRect.Opacity = 0.2 * opacity;

            WinLineTop.Stroke = WinLineBottom.Stroke = WinLineCenter.Stroke = p_brush;
            WinLineBottom.StrokeThickness = WinLineTop.StrokeThickness = 2;
            WinLineBottom.Opacity = WinLineTop.Opacity = 0.7 * opacity;

            // A dash array of 2 and 2 makes the centre line alternate 2-unit dashes and gaps,
            // scaled by its thickness of 1.
            WinLineCenter.StrokeThickness = 1;
            WinLineCenter.StrokeDashArray.Add(2);
            WinLineCenter.StrokeDashArray.Add(2);

            //ajout des actions
            WinRect.MouseEnter += new MouseEventHandler(OnMouseEnter);
            WinRect.MouseLeave += new MouseEventHandler(OnMouseLeave);
            WinRect.MouseDown += new MouseButtonEventHandler(OnMouseDown);
            WinRect.MouseUp += new MouseButtonEventHandler(OnMouseUp);
            WinRect.MouseMove += new MouseEventHandler(OnMouseMove);
            WinRect.PreviewMouseMove += new MouseEventHandler(OnPreviewMouseMove);

            WinLineTop.MouseEnter += new MouseEventHandler(OnMouseEnter);
            WinLineTop.MouseLeave += new MouseEventHandler(OnMouseLeave);

            WinLineBottom.MouseEnter += new MouseEventHandler(OnMouseEnter);
            WinLineBottom.MouseLeave += new MouseEventHandler(OnMouseLeave);

        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {

        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
        }


        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
        }

        #endregion constructor





        #region RallazoUCImage_Tool
        public override void Show()
        {
            base.Show();
            m_canvas.Visibility = Visibility.Visible;
        }
        
        public override void Hide()
        {
            base.Hide();
            m_canvas.Visibility = Visibility.Hidden;
        }

        public override System.Windows.UIElement GetUIElement() {   return m_canvas;    }

        public override void Init(Size p_maxSize)
        {
            base.Init(p_maxSize);
            // Only a stored band larger than the new size is reset. The reset band spans the full
            // new height and listeners are notified.
            if (RectSelCoordinates.Width > m_maxToolSize.Width || RectSelCoordinates.Height > m_maxToolSize.Height)
            {
                InitSelectedArea();
                NotifyValuesCHanged();
            }
        }

        public override bool OnMouseLeftButtonDown(object sender, Point pos)
        {
            // Returning false when suggestions are disabled leaves the click unhandled and the
            // selection untouched.
            if (!CAN_SUGGEST_TOOL)
                return false;

            m_startPoint = KeepInArea( pos);
            // A new drag first resets the band to the full height. Mouse-move then narrows it from
            // the start point.
            InitSelectedArea();
           
            return true;
        }

        public override bool OnMouseMove(object sender, Point pos)
        {
            pos = KeepInArea(pos);
            // Min and max order the bounds so that dragging upward works too. A start Y of 100 and
            // a cursor Y of 40 give top 40 and bottom 100.
            double top = Math.Min(pos.Y, m_startPoint.Y);
            double bottom = Math.Max(pos.Y, m_startPoint.Y);
            RallazoHorizontalArea<double> area = new RallazoHorizontalArea<double>(); 
            area.Top = top;
            area.Bottom = bottom;
            // Passing false keeps each move from notifying. Listeners hear about the change once,
            // on button release.
            SetSelectionArea_Screen(area, false);
            return true;
        }

        public override bool OnMouseLeftButtonUp(object sender, Point pos)
        {
            NotifyValuesCHanged();
            return true;
        }

        #endregion

        public void Deselect()
        { IsAreaSelected = false; }

        #region INTERNAL METHODS

        /// <summary>
        /// Example: top 10 and bottom 30 give height 20 and Y 10. The fill spans 10 to 30. The top
        /// line is drawn at 10. The bottom and centre lines are drawn at 20 and 10 inside their own
        /// offset of 10, which places them at 30 and 20.
        /// </summary>
        private void SetSelectionArea_Screen(RallazoHorizontalArea<double> area, bool p_Notify = false)
        {
            m_canvas.Width = m_maxToolSize.Width;
            m_canvas.Height = area.Height;

	        // Abs and Min make the result the same whichever of Top and Bottom is larger.
	        double height       = Math.Abs(area.Top - area.Bottom);
	
            RectSelCoordinates.X      = 0;
            RectSelCoordinates.Y      = Math.Min(area.Bottom, area.Top) ;
            RectSelCoordinates.Width  = m_maxToolSize.Width;
            RectSelCoordinates.Height = height;

	        Canvas.SetLeft(   WinRect,             0); 
	        Canvas.SetTop(    WinRect, RectSelCoordinates.Y); 
	        WinRect.Width  = m_maxToolSize.Width; 
	        WinRect.Height = height;


	        // All three lines run the full tool width at a constant Y, so each is horizontal.
	        WinLineBottom.X1 = WinLineTop.X1   = WinLineCenter.X1 = 0; 
	        WinLineBottom.X2 = WinLineTop.X2   = WinLineCenter.X2 = m_maxToolSize.Width;
	        // The bottom and centre lines take Y values relative to the band. Each is then moved
	        // down by the band's Y, whereas the top line already uses the absolute Y.
	        WinLineBottom.Y1 = WinLineBottom.Y2 = height; 
	        WinLineTop.Y1    = WinLineTop.Y2    = RectSelCoordinates.Top; 
	        WinLineCenter.Y1 = WinLineCenter.Y2 = height /2;
	        Canvas.SetTop(WinLineBottom, RectSelCoordinates.Y);
            Canvas.SetTop(WinLineCenter, RectSelCoordinates.Y);
            
        }

        /// <summary>
        /// Copies integer bounds into a double area and delegates, so both overloads share the same
        /// conversion.
        /// </summary>
        public void SetSelectionArea_AxisWork(RallazoHorizontalArea<int> area, bool p_Notify = false)
        {
            RallazoHorizontalArea<double> temp = new RallazoHorizontalArea<double>();
            temp.Top = area.Top;
            temp.Bottom = area.Bottom;
            SetSelectionArea_AxisWork(temp, p_Notify);
        }

        /// <summary>
        /// The work-axis area is converted with the tool height before drawing. Init must therefore
        /// have stored that height, or the conversion uses zero.
        /// </summary>
        public void SetSelectionArea_AxisWork(RallazoHorizontalArea<double> area, bool p_Notify = false)
        {
            // il faut changer les bornes haute et basse entre les axes
            // en effet l'axe de travail part de en bas à gauche de l'image, mais pour l'affichage l'origine est en haut à gauche
            RallazoHorizontalArea<double> screenReferential = area.GetReversedArea(  m_maxToolSize.Height);
                                   
            SetSelectionArea_Screen( screenReferential, p_Notify);
        }

        /// <summary>
        /// Puts the band over the whole height without notifying. The height is truncated, so 480.7
        /// gives a bottom of 480.
        /// </summary>
        public void InitSelectedArea()
        {
            RallazoHorizontalArea<double> temp = new RallazoHorizontalArea<double>();
            temp.Top = 0;
            temp.Bottom = (int)m_maxToolSize.Height;
            SetSelectionArea_Screen(temp, false);
        }

        /// <summary>
        /// Rounds outward in screen order. A top of 10.3 becomes 10 and a bottom of 29.2 becomes
        /// 30, so a partly covered row is kept.
        /// </summary>
        private RallazoHorizontalArea<int> GetSelectionArea_Screen()
        {
            // on recupere les dimensions en réels
            RallazoHorizontalArea<double> temp = GetSelectionArea_ScreenDbl();

            // on prend les valeurs entieres
            return new RallazoHorizontalArea<int>
            {
                Top = (int)Math.Floor(temp.Top),
                Bottom = (int)Math.Ceiling(temp.Bottom)
            };
        }

        /// <summary>
        /// Both branches return bounds in screen order, with the origin at the top-left.
        /// </summary>
        private RallazoHorizontalArea<double> GetSelectionArea_ScreenDbl()
        {
            RallazoHorizontalArea<double> temp = new RallazoHorizontalArea<double>();

            // With no selection the full height is returned, with bounds in screen order (Top at 0,
            // Bottom at the height).
            if (!m_bIsAreaSelected)     // si la selection est invalide
            {
                temp.Bottom = m_maxToolSize.Height;
                temp.Top = 0;
            }
            else
            {
                temp.Top    = RectSelCoordinates.Top;
                temp.Bottom = RectSelCoordinates.Bottom;
            }
            return temp;
        }

        /// <summary>
        /// Retourne les données de l'écran
        /// </summary>
        /// <returns>Rectangle de sélection</returns>
        public RallazoHorizontalArea<int> GetSelectionArea_AxisWork()
        {
            // on récupere les dimensions en réels
            RallazoHorizontalArea<double> dblSelArea = GetSelectionArea_AxisWorkDbl();

            // on prend les valeurs entieres
            return new RallazoHorizontalArea<int>{
                Top     = (int)Math.Ceiling(dblSelArea.Top),
                Bottom  = (int)Math.Floor(dblSelArea.Bottom),
             };
        }

        /// <summary>
        /// The result may list its bounds with Top numerically above Bottom, because the values are
        /// measured from the bottom edge.
        /// </summary>
        public RallazoHorizontalArea<double> GetSelectionArea_AxisWorkDbl()
        {
            // on recupere les dimensions en réels
            RallazoHorizontalArea<double> temp = GetSelectionArea_ScreenDbl();

            
            // il faut changer les bornes haute et basse entre les axes
            // en effet l'axe de travail part de en bas à gauche de l'image, mais pour l'affichage l'origine est en haut à gauche
            return  temp.GetReversedArea(m_maxToolSize.Height);    
        }
        #endregion internal method
    }


    /// <summary>
    /// Zone rectangle de sélection d'une partie de l'affichage
    /// </summary>
    public class RallazoUCImage_Area : RallazoUCImage_Tool
    {

        #region public properties
        /// <summary>
        /// Stored in screen coordinates relative to the image's top-left corner.
        /// </summary>
        public Rect RectSelCoordinates;
        #endregion public properties

        #region private members
        /// <summary>
        /// Both coordinates are NaN, which marks "no drag started". Point.Equals compares the
        /// doubles with Equals, which treats NaN as equal to NaN, so the checks against this value
        /// work where == would not.
        /// </summary>
        private static readonly Point s_nullPoint = new Point(double.NaN, double.NaN);

        private Point m_startPoint = s_nullPoint;
        /// <summary>
        /// When true, a finished selection stays fixed. Mouse presses and drags are ignored until a
        /// left double-click deselects it.
        /// </summary>
        private bool m_persist = false;
        private bool  m_bIsAreaSelected;

        public Rectangle WinRect = new Rectangle();

        #endregion private members

        #region Getter/setter

        /// <summary>
        /// Unlike the band tool, setting this flag does not change visibility. Visibility follows
        /// StartPoint instead.
        /// </summary>
        public bool IsAreaSelected
        {
            get
            {
                return m_bIsAreaSelected;
            }

            set
            {
                m_bIsAreaSelected = value;
            }
        }
        #endregion getter/setter

        #region constructors
        /// <summary>
        /// Only the border is set here, so a rectangle built with this constructor has no fill.
        /// </summary>
        public RallazoUCImage_Area(Brush p_brush, bool p_persist)
        {
            m_persist = p_persist;
            WinRect.Stroke = p_brush;
            WinRect.StrokeThickness = 2;
            WinRect.Opacity = 0.7;
        }

        /// <summary>
        /// Runs the border constructor first and then replaces its 0.7 opacity with the given
        /// value.
        /// </summary>
        public RallazoUCImage_Area(Brush p_brushBorder, Brush p_brushFill, double p_opacity, bool p_persist)
            : this(p_brushBorder, p_persist)
        {
            WinRect.Fill     = p_brushFill;
            WinRect.Opacity  = p_opacity;
        }
        #endregion constructors 

        #region things with the context menu
        /// <summary>
        /// ajoute un sépareteur au menu elements du menu contextuel, si il y en 
        /// </summary>
        public void AddContextMenuSeparator()
        {
            // A separator is added only when a menu already exists. It never creates one.
            if (WinRect.IsInitialized && WinRect.ContextMenu != null)
                WinRect.ContextMenu.Items.Add(new Separator());
        }

        /// <summary>
        /// Supprime un item du menu contextuel, avec un Check
        /// </summary>
        /// <param name="mi">le MenuItem</param>
        public void RemoveContextMenuCheckbox(MenuItem mi)
        {
            if ( WinRect.IsInitialized && WinRect.ContextMenu != null)
                WinRect.ContextMenu.Items.Remove(mi);
        }


        /// <summary>
        /// ajoute un item du menu contextuel, avec un Check
        /// </summary>
        /// <param name="mi">le MenuItem</param>
        /// <param name="revChecked">la fonction a executer en cas de Check ON ou de clic</param>
        /// <param name="revUnchecked">la fonction a executer en cas de Check OFF</param>
        public void AddContextMenuItem(MenuItem mi, RoutedEventHandler revChecked, RoutedEventHandler revUnchecked)
        {
            // A checkable item calls revChecked on check and revUnchecked on uncheck. Any other
            // item calls revChecked on click and never uses revUnchecked.
            if (mi.IsCheckable)
            {
                mi.Checked += revChecked;
                mi.Unchecked += new RoutedEventHandler(revUnchecked);
            }
            else
                mi.Click += new RoutedEventHandler(revChecked);

            // The menu is created on first use, but only once WinRect is initialized. Before that
            // the handlers are still attached, yet the item is not added to any menu.
            if ( WinRect.IsInitialized)
            {
                if ( WinRect.ContextMenu == null)
                    WinRect.ContextMenu = new ContextMenu();
                WinRect.ContextMenu.Items.Add(mi);
            }
        }

        #endregion things with the context menu        

        #region RallazoUCImage_Tool
        /// <summary>
        /// The rectangle itself is the tool's element. Its Canvas.Left and Canvas.Top take effect
        /// only if the host places it in a Canvas.
        /// </summary>
        public override UIElement GetUIElement() { return WinRect; }

        /// <summary>
        /// POint de départ du rectangle
        /// </summary>
        private Point StartPoint
        {
            get
            { return m_startPoint; }
            // Setting the sentinel hides the rectangle, and any real point shows it. Deselect and
            // the first mouse-down use this setter to toggle visibility.
            set
            {
                m_startPoint = value;
                if (value.Equals( s_nullPoint))
                    WinRect.Visibility = Visibility.Hidden;
                else
                    WinRect.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Same rule as the band tool: a stored rectangle larger than the new size on either side
        /// is reset to the full area, and listeners are notified.
        /// </summary>
        public override void Init(Size p_maxSize)
        {
            base.Init(p_maxSize);
            if (RectSelCoordinates.Width > m_maxToolSize.Width || RectSelCoordinates.Height > m_maxToolSize.Height)
            {
                InitSelectedArea();
                NotifyValuesCHanged();
            }
        }

        /// <summary>
        /// Clic sur un item du menu
        /// </summary>
        /// <param name="menu_name">le titre de l'item</param>
        private void ClickMenu(String menu_name)
        {
            // Does nothing when no context menu has been built yet.
            if (WinRect.ContextMenu == null)
                return;

            foreach (Object o in WinRect.ContextMenu.Items)
            {
                MenuItem menu_item = o as MenuItem;
                // Each item whose header string equals the given text is passed to
                // RallazoUiTools.CheckElement, so duplicate headers are all affected.
                if (menu_item != null && (string)menu_item.Header == menu_name)
                    RallazoUiTools.CheckElement(menu_item);
            }
        }

        public override bool OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) 
        {
            // A left double-click clears a persistent, already chosen selection. In other cases
            // the left double-click has no effect here.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                if (m_persist && IsAreaSelected)
                    Deselect();
            }
            else
            {
                // A double-click with any other button acts on the menu item with this localized
                // header and marks the event as handled.
                ClickMenu(RallazoStrings.UCImgWS_display_threshold);
                e.Handled = true;
            }
            return true; 
        }

        /// <summary>
        /// The initial 1 by 1 rectangle makes the box visible at the press point before any
        /// movement.
        /// </summary>
        public override bool OnMouseLeftButtonDown(object sender, Point pos)
        {
            if (m_persist && IsAreaSelected)
                return true;
            StartPoint = KeepInArea(pos);
            SetSelectedArea(StartPoint.X, StartPoint.Y, 1, 1, true);
            return true;
        }

        public override bool OnMouseMove(object sender, Point pos)
        {
            if (m_persist && IsAreaSelected)
                return true;

            // A move without a prior press, or after Deselect, is ignored.
            if (StartPoint.Equals(s_nullPoint))
                return true;

            pos = KeepInArea(pos);
            // Example: start (50, 80) and cursor (20, 120) give left 20, top 80, width 30 and
            // height 40, so a drag in any direction gives positive sizes.
            double left = Math.Min(pos.X, StartPoint.X);
            double top = Math.Min(pos.Y, StartPoint.Y);
            double w = Math.Max(pos.X, StartPoint.X) - left;
            double h = Math.Max(pos.Y, StartPoint.Y) - top;
            SetSelectedArea(left, top, w, h, true);
            return true;
        }

        public override bool OnMouseLeftButtonUp(object sender, Point pos)
        {
            if (StartPoint.Equals(s_nullPoint))
                return true;

            if (m_persist && IsAreaSelected)
                return true;

            // A rectangle under 5 units wide or tall is treated as a stray click. A 3 by 40 drag
            // is discarded, and Deselect notifies listeners.
            if (RectSelCoordinates.Width < 5 || RectSelCoordinates.Height < 5)
            {
                Deselect();
                return true;
            }

            // Listeners are notified on every accepted release, not only when the flag changes.
            if (!IsAreaSelected)
                IsAreaSelected = true;
            NotifyValuesCHanged();
            return true;
        }
        #endregion


        /// <summary>
        /// Clears the flag, hides the rectangle through StartPoint, and always notifies, even when
        /// nothing was selected.
        /// </summary>
        public void Deselect()
        {
            IsAreaSelected = false;
            StartPoint = s_nullPoint;
            NotifyValuesCHanged();
        }

        /// <summary>
        /// set the area selected
        /// </summary>
        public void SetSelectedArea(double x, double y, double w, double h, bool bUiOnly = false)
        {
            // With bUiOnly true, no notification is raised. Otherwise one is raised only if one of
            // the four values differs from the stored Rect.
            bool notify = false;
            if (!bUiOnly)
            {
                if (x != RectSelCoordinates.X || y != RectSelCoordinates.Y ||
                    w != RectSelCoordinates.Width || h != RectSelCoordinates.Height)
                    notify = true;
            }


            RectSelCoordinates.X = x;
            RectSelCoordinates.Y = y;
            RectSelCoordinates.Width = w;
            RectSelCoordinates.Height = h;

            Canvas.SetLeft(this.WinRect, x);
            Canvas.SetTop(this.WinRect, y);
            WinRect.Width = w;
            WinRect.Height = h;

            if (notify)
                NotifyValuesCHanged();
        }

        public void InitSelectedArea()
        {
            // Passes false, so listeners are notified whenever the full area differs from the
            // stored rectangle.
            SetSelectedArea(0, 0, m_maxToolSize.Width, m_maxToolSize.Height,false);
        }

        /// <summary>
        /// return the coordinate of the selection
        /// if selection not relevant, then return the coordinate of the whole zoom image
        /// </summary>
        /// <returns></returns>
        public RallazoAreaInt GetSelectionArea()
        {
            // The fallback returns the whole tool area. Its sizes are truncated, so a width of
            // 640.9 gives a right edge of 640.
            RallazoAreaInt newArea = new RallazoAreaInt();
            if (StartPoint.Equals(s_nullPoint) || !IsAreaSelected)
            {                
                newArea.Left = 0;
                newArea.Right = (int)m_maxToolSize.Width;
                newArea.Bottom = (int)m_maxToolSize.Height;
                newArea.Top = 0;
                return newArea;
            }
            else
            {
                // Rounds outward. A left of 10.2 and a right of 50.7 give 10 and 51, so partly
                // covered pixels are included.
                newArea.Left = (int)Math.Floor(RectSelCoordinates.Left);  
                newArea.Right = (int)Math.Ceiling(RectSelCoordinates.Right);  
                newArea.Top = (int)Math.Floor(RectSelCoordinates.Top);
                newArea.Bottom = (int)Math.Ceiling(RectSelCoordinates.Bottom);
            }
            return newArea;
        }

        /// <summary>
        /// Example: height 480, top 100 and bottom 300 give top 380 and bottom 180. Results below
        /// zero are clamped to 0.
        /// </summary>
        public RallazoAreaInt GetReversedSelectionArea()
        {
            // on recupere les dimensions en réels
            RallazoAreaInt temp = GetSelectionArea();

            // il faut changer les bornes haute et basse entre les axes
            // en effet l'axe de travail part de en bas à gauche de l'image, mais pour l'affichage l'origine est en haut à gauche
            if (!Double.IsNaN(m_maxToolSize.Height))
            {
                temp.Top = Math.Max((int)m_maxToolSize.Height - temp.Top, 0);
                temp.Bottom = Math.Max((int)m_maxToolSize.Height - temp.Bottom, 0);
            }
            return temp;
        }
    }
}
