using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MilaVio.Img.GraphicalInterface
{
    /// <summary>
    /// Defines a curve.
    /// </summary>
    public class RallazoUCImage_Curve : RallazoUCImage_Tool
    {
        /// <summary>
        /// Displayed path
        /// </summary>
        public System.Windows.Shapes.Path WinPath = new System.Windows.Shapes.Path();

        /// <summary>
        /// Init object.
        /// </summary>
        /// <param name="p_brush">Stroke color of the curve</param>
        public RallazoUCImage_Curve(Brush p_brush)
        {
            // Fill stays DarkCyan whatever stroke brush is given; the stroke is 2 units wide.
            WinPath.Stroke = p_brush;
            WinPath.StrokeThickness = 2;
            WinPath.Fill = Brushes.DarkCyan;
            WinPath.Opacity = 1;
        }

        /// <summary>
        /// See parent documentation
        /// </summary>
        public override void Show() { base.Show(); this.WinPath.Visibility = Visibility.Visible; }
        /// <summary>
        /// See parent documentation
        /// </summary>
        public override void Hide() { base.Hide(); this.WinPath.Visibility = Visibility.Collapsed; }
        /// <summary>
        /// See parent documentation
        /// </summary>
        public override UIElement GetUIElement() { return WinPath; }

        /// <summary>
        /// Adds nothing beyond the base; the curve's shape comes only from SetGeometry.
        /// </summary>
        public override void Init(System.Windows.Size p_maxSize)
        {
            base.Init(p_maxSize);
        }


        /// <summary>
        /// Replaces the drawn shape. With null geometry the Path draws nothing.
        /// </summary>
        public void SetGeometry(Geometry data)
        {
            WinPath.Data = data;
        }
    }
}
