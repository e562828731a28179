/*
 * Draws a ring as one stroked ellipse on its own canvas, at an opacity chosen at construction.
 * SetRing_AxisWork takes a centre whose Y counts up from the bottom of the image, flips it to a
 * top-down screen Y using the size stored by Init, and passes it to SetRing_Screen. SetRing_Screen
 * sizes and places the ellipse. Init must run before any placement, because the flip and the
 * canvas size both use m_maxToolSize. Mouse-up raises the base class's values-changed event.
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
    class RallazoUCImage_Ring : RallazoUCImage_Tool
    {
        #region public properties

        public double radiusInternal;
        public double radiusExternal;

        #endregion public properties

        #region private members

        private Point m_startPoint;
	    private Canvas m_canvas = new Canvas();
	    private Ellipse m_ellipse = new Ellipse();

        public PointD CENTER = new PointD();

        #endregion private members


        #region constructor

        /// <summary>
        /// Construit un réticule avec une opacité prédéfinie (0.7)
        /// </summary>
        /// <param name="p_brush">Couleur du trait du réticule</param>
        public RallazoUCImage_Ring(Brush p_brush)
            : this(p_brush, 0.7)
        { }

        /// <summary>
        /// Construit un réticule avec une opacité au choix
        /// </summary>
        /// <param name="p_brush">Couleur du trait du réticule</param>
        /// <param name="opacity">Opacité (entre 0 et 1)</param>
        public RallazoUCImage_Ring(Brush p_brush, double opacity)
        {
            // The ellipse is the canvas's only child, so hiding the canvas hides the whole ring.
            m_canvas.Children.Add(m_ellipse);

	        m_ellipse.Stroke           = p_brush;
	        m_ellipse.Fill             = Brushes.Transparent;
            m_ellipse.StrokeThickness  = 2;

            // Opacity is set on the canvas, so it applies to the ellipse as a whole.
            m_canvas.Opacity           = opacity;
        }

        #endregion constructor



        #region RallazoUCImage_Tool MEMBERS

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
            // When a new maximum size is smaller than the current ellipse, the ellipse becomes a
            // square with the smaller side. For example, 600 by 600 in a 640 by 480 area becomes
            // 480 by 480.
            if (m_ellipse.Height > m_maxToolSize.Height || m_ellipse.Width > m_maxToolSize.Width)
                m_ellipse.Height = m_ellipse.Width = Math.Min(m_maxToolSize.Height, m_maxToolSize.Width);
        }

        /// <summary>
        /// Keeps the clamped click position and returns true.
        /// </summary>
        public override bool OnMouseLeftButtonDown(object sender, Point pos)
        {
            m_startPoint = KeepInArea(pos);
            UpdateUI();
            return true;
        }

        public override bool OnMouseMove(object sender, Point pos)
        {
            pos = KeepInArea(pos);
            PointD p   = new PointD();
            p.X        = pos.X;
            p.Y        = pos.Y;
	        return true;
        }

        /// <summary>
        /// Raises the values-changed event on release and returns false, unlike the other mouse
        /// handlers here.
        /// </summary>
        public override bool OnMouseLeftButtonUp(object sender, Point pos)
        {
            NotifyValuesCHanged();
            return false;
        }

        public void Deselect()
        { }

        /// <summary>
        /// Example: centre (100, 80) with inner radius 10 and outer radius 20 gives stroke
        /// thickness 20 - 10 + 1 = 11, diameter 40, left 100 - 20 - 1 = 79 and top 80 - 20 + 1 =
        /// 61.
        /// </summary>
        private void SetRing_Screen(PointD center, double radiusInternal, double radiusExternal, bool p_Notify = false)
        {
            bool notifiy = false;

	        double profondeur = ( radiusInternal + radiusExternal )/2  ;

	        // épaisseur de toute façon
	        m_ellipse.StrokeThickness  = radiusExternal - radiusInternal +1;


	        // The ellipse's bounding box is sized from the outer radius alone. The inner radius
	        // only affects the stroke thickness.
	        m_ellipse.Height = m_ellipse.Width = radiusExternal*2;

	        Canvas.SetLeft(m_canvas, 0);
            Canvas.SetTop( m_canvas, 0);

            Canvas.SetLeft(m_ellipse, center.X - radiusExternal -1);
	        Canvas.SetTop( m_ellipse, center.Y - radiusExternal +1);

            // The canvas covers the whole tool area, so ellipse offsets are measured from the
            // image's top-left corner.
            m_canvas.Width = m_maxToolSize.Width;
            m_canvas.Height = m_maxToolSize.Height;

            if( notifiy && p_Notify)
                NotifyValuesCHanged();
        }
        
        /// <summary>
        /// The work axis counts Y up from the bottom of the image. With height 480, a centre Y of
        /// 100 becomes screen Y 380, while X is unchanged.
        /// </summary>
        public void SetRing_AxisWork(PointD center, double radiusInternal, double radiusExternal, bool p_Notify = false)
        {
            PointD newCenter = new PointD { X = center.X, Y = center.Y };
            newCenter.Y = m_maxToolSize.Height  - center.Y;

            SetRing_Screen(newCenter, radiusInternal, radiusExternal, p_Notify);
        }
       
        /// <summary>
        /// Passes the single radius as both inner and outer, which gives a stroke thickness of 1.
        /// </summary>
        public void SetRing_AxisWork(PointD center, double radius, bool p_Notify = false)
        {
            PointD newCenter = new PointD { X = center.X, Y = center.Y };
            newCenter.Y = m_maxToolSize.Height - center.Y;

            SetRing_Screen(newCenter, radius, radius, p_Notify);
        }

        public void UpdateUI()
        {    }
        #endregion RallazoUCImage_Tool MEMBERS
    }

}
