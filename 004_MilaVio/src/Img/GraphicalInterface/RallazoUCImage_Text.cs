/*
 * Places one text label on a transparent canvas that covers the whole tool area. SetText takes a
 * point whose Y runs upward from the bottom and turns it into screen coordinates. It then hands
 * the point to SetText_Screen, which sets the font size, the content and the position. On mouse-up
 * the tool reports a change through NotifyValuesCHanged.
 */
using MilaVio.Common.Units;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MilaVio.Img.GraphicalInterface
{
    class RallazoUCImage_Text : RallazoUCImage_Tool
    {
        #region RallazoUCImage_Tool
        /// <summary>
        /// Holds the mouse-down position after KeepInArea has clamped it.
        /// </summary>
        private Point m_startPoint;

        /// <summary>
        /// Uses an opacity of 0.7.
        /// </summary>
        public RallazoUCImage_Text(Brush p_brush)
            : this(p_brush, 0.7)
        {
        }
        private System.Windows.Controls.Canvas m_canvas = new Canvas();
        private System.Windows.Controls.Label m_label = new Label();
        /// <summary>
        /// This label is never added to the canvas. SetText_Screen only reads its FontSize as the
        /// fallback when no positive size is given.
        /// </summary>
        private System.Windows.Controls.Label m_defaultLabel = new Label();

        public PointD CENTER = new PointD();
        public double m_fontSize = -1;
        /// <summary>
        /// Only m_label goes on the canvas. The opacity is set on the canvas, so it dims the label
        /// as a whole.
        /// </summary>
        public RallazoUCImage_Text(Brush p_brush, double opacity)
        {
            m_canvas.Children.Add(m_label);
            m_label.Foreground = p_brush;
            m_label.Background = Brushes.Transparent;
            m_canvas.Opacity = opacity;
        }

        public override UIElement GetUIElement()
        {
            return m_canvas;
        }

        public override void Show()
        {
            base.Show();
            m_canvas.Visibility = Visibility.Visible;
        }

        public override void Hide()
        {
            base.Hide();
            m_canvas.Visibility = Visibility.Collapsed;
        }

        public override void Init(Size p_maxSize)
        {
            base.Init(p_maxSize);
        }
        #endregion
        public override bool OnMouseLeftButtonDown(object sender, Point pos)
        {
            m_startPoint = KeepInArea(pos);
            UpdateUI();
            return true;
        }
        public override bool OnMouseMove(object sender, Point pos)
        {
            pos = KeepInArea(pos);
            PointD p = new PointD();
            p.X = pos.X;
            p.Y = pos.Y;
            return true;
        }
        /// <summary>
        /// Returns false, unlike the down and move handlers, which return true.
        /// </summary>
        public override bool OnMouseLeftButtonUp(object sender, Point pos)
        {

            NotifyValuesCHanged();
            return false;
        }

        public void Deselect()
        {
        }
        /// <summary>
        /// The canvas is pinned at 0,0 and sized to m_maxToolSize, so the label is placed in
        /// tool-area coordinates. The label's left and top edges go at center, so center marks its
        /// top-left corner, not its middle.
        /// </summary>
        private void SetText_Screen(PointD center, string text, double fontSize, bool p_Notify = false)
        {
            bool removed = false;
            if (fontSize > 0)
                m_label.FontSize = fontSize;
            else
                m_label.FontSize = m_defaultLabel.FontSize;

            m_label.Content = text;

            Canvas.SetLeft(m_canvas, 0);
            Canvas.SetTop(m_canvas, 0);

            Canvas.SetLeft(m_label, center.X);
            Canvas.SetTop(m_label, center.Y);
            m_canvas.Width = m_maxToolSize.Width;
            m_canvas.Height = m_maxToolSize.Height;

            if (removed && p_Notify)
                NotifyValuesCHanged();
        }

        public void SetText(PointD center, string text, double fontSize, double offset_y, bool p_Notify = false)
        {
            PointD p = new PointD();
            p.X = center.X;
            // Flips Y from bottom-up to screen order. For example, with a height of 600, center.Y
            // of 100 and offset_y of 10, the label's top goes at 510.
            p.Y = m_maxToolSize.Height - center.Y + offset_y;
            SetText_Screen(p, text, fontSize, p_Notify);
        }

        public void UpdateUI()
        {
        }
    }
}
