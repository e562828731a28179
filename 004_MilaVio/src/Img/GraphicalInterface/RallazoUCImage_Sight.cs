/*
 * Draws a crosshair as two lines on a canvas at a chosen opacity and remembers the aimed point in
 * SIGHT_POINT. SetSightPos_Screen places the canvas's top edge at the bottom of the tool area and
 * draws at negative Y, so a point whose Y counts up from the bottom is placed without an explicit
 * flip. Angle_deg rotates both lines, and CrossSize sets their lengths, with null meaning lines
 * that reach past the image. Init must have stored the area size first, because placement and
 * default lengths depend on it.
 */
using MilaVio.Common.Units;
using MilaVio.Resources;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MilaVio.Img.GraphicalInterface
{
    class RallazoUCImage_Sight : RallazoUCImage_Tool
    {
	    private Point     m_startPoint;
	    private Canvas    m_canvas = new Canvas();
	    private Line      m_lineHorizontal = new Line();
	    private Line      m_lineVertical = new Line();

        /// <summary>
        /// Updated on mouse-down and mouse-move. UpdateUI redraws from this value.
        /// </summary>
        public PointD SIGHT_POINT = new PointD();
        /// <summary>
        /// Null selects the default lengths, which are derived from the tool area in
        /// SetSightPos_Screen.
        /// </summary>
        public PointD CrossSize { get; set; }
	    public double Angle_deg { get; set; }

        /// <summary>
        /// Construit un réticule avec une opacité prédéfinie (0.7)
        /// </summary>
        /// <param name="p_brush">Couleur du trait du réticule</param>
        public RallazoUCImage_Sight(Brush p_brush)
            :this(p_brush, 0.7)
        { }

        /// <summary>
        /// Construit un réticule avec une opacité au choix
        /// </summary>
        /// <param name="p_brush">Couleur du trait du réticule</param>
        /// <param name="opacity">Opacité (entre 0 et 1)</param>
        public RallazoUCImage_Sight(Brush p_brush, double opacity)
        {
            // Starts with the default, full-extent cross.
            CrossSize = null;

            m_canvas.Children.Add(m_lineVertical);
            m_canvas.Children.Add(m_lineHorizontal);

	        m_lineVertical.Stroke   = p_brush;
	        m_lineHorizontal.Stroke = p_brush;

            m_lineVertical.StrokeThickness   = 1;
            m_lineHorizontal.StrokeThickness = 1;

            m_canvas.Opacity = opacity;
        }

        #region RallazoUCImage_Tool members
        public override UIElement GetUIElement() { return m_canvas; }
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
        public override void Init(Size p_maxSize)
        {
	        base.Init(p_maxSize);
	        // Clamps each stored endpoint of the horizontal line that lies past the new width or
	        // height.
	        if (m_lineHorizontal.X1 > m_maxToolSize.Width)
                m_lineHorizontal.X1 =  m_maxToolSize.Width;
	        if (m_lineHorizontal.X2 > m_maxToolSize.Width)
                m_lineHorizontal.X2 =  m_maxToolSize.Width;
	        if (m_lineHorizontal.Y1 > m_maxToolSize.Height)
                m_lineHorizontal.Y1 = m_maxToolSize.Height;
            if (m_lineHorizontal.Y2 > m_maxToolSize.Height)
                m_lineHorizontal.Y2 = m_maxToolSize.Height;
        }
        /// <summary>
        /// Stores the clamped click as the sight point and redraws the cross there through
        /// UpdateUI.
        /// </summary>
        public override bool OnMouseLeftButtonDown(object sender, Point pos)
        {
            m_startPoint = KeepInArea(pos);
            SIGHT_POINT = new PointD { X = m_startPoint.X, Y = m_startPoint.Y };
            UpdateUI();
            return true;
        }

        /// <summary>
        /// Passes false, so dragging redraws without notifying. Listeners hear about the change
        /// once, on release.
        /// </summary>
        public override bool OnMouseMove(object sender, Point pos)
        {
            pos = KeepInArea(pos);
            PointD p = new PointD { X = pos.X, Y = pos.Y };
            SIGHT_POINT = p;

            SetSightPos_Screen(p, false);

            return true;
        }

        public override bool OnMouseLeftButtonUp(object sender, Point pos)
        {
            NotifyValuesCHanged();
            return true;
        }

        public void Deselect()
        {}
        #endregion RallazoUCImage_Tool members


        private void SetSightPos_Screen(PointD point, bool p_Notify = false)
        {
	        bool notify = true;

            Canvas.SetLeft(m_canvas, 0);
            // With the canvas top at the area height, a child Y of -n lies n units above the
            // bottom edge. The negated point.Y below relies on this.
            Canvas.SetTop( m_canvas, m_maxToolSize.Height);
            m_canvas.Width  = m_maxToolSize.Width;
            m_canvas.Height = m_maxToolSize.Height;
	

	        // With no CrossSize, the full size is 4 times the area. After halving, each arm is
	        // twice the area's side, so the lines run past the edges. With width 640 the
	        // horizontal arm is 1280.
	        PointD CenterToEdgeV = (CrossSize == null)? new PointD(m_maxToolSize.Width *4, m_maxToolSize.Height *4) : CrossSize.Duplicate();
	        CenterToEdgeV.X /= 2;
	        CenterToEdgeV.Y /= 2;
	        
	        double   angle_rad = Angle_deg * Math.PI / 180.0 ;

	        // Example at angle 0: point (100, 50), width 640 and height 480 give X1 -1180, X2
	        // 1380, and Y1 = Y2 = -49, which is 431 below the top edge.
	        m_lineHorizontal.X1 = point.X   - Math.Cos(angle_rad) * CenterToEdgeV.X;
	        m_lineHorizontal.X2 = point.X  + Math.Cos(angle_rad)  * CenterToEdgeV.X;
	        m_lineHorizontal.Y1 = -point.Y  + 1 +  Math.Sin(angle_rad) * CenterToEdgeV.X;
            m_lineHorizontal.Y2 = -point.Y+1 - Math.Sin(angle_rad)* CenterToEdgeV.X;

            // With no CrossSize, the vertical line runs from 0 to -height, covering the whole
            // area. Otherwise it uses the Y half-length around the point, tilted by the angle.
            m_lineVertical.Y1 = CrossSize==null ? 0 : -(point.Y - Math.Cos(angle_rad+  Math.PI) * CenterToEdgeV.Y);
	        m_lineVertical.Y2 = CrossSize == null ? -m_maxToolSize.Height : -(point.Y + Math.Cos(angle_rad + Math.PI)* CenterToEdgeV.Y);

               m_lineVertical.X1 =  point.X -1 + Math.Sin(angle_rad +Math.PI)  * CenterToEdgeV.X;
	        m_lineVertical.X2 = point.X -1- Math.Sin(angle_rad+ Math.PI)  * CenterToEdgeV.X;
	


            // Notifies only when the caller asks for it through p_Notify.
            if ( notify && p_Notify)
                NotifyValuesCHanged();
        }

        /// <summary>
        /// The point goes through unchanged, because the drawing step already measures Y upward
        /// from the bottom.
        /// </summary>
        public void SetPoint_AxisWork(PointD point, bool p_Notify = false)
        { 
            SetSightPos_Screen(point, p_Notify);
        }
        public void UpdateUI()
        { SetSightPos_Screen(SIGHT_POINT, false); }
    }
}
