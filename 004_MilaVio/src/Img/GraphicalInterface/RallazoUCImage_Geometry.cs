/*
 * Wraps a WPF Path as a drawing tool. The stroke brush and the opacity are passed straight to the
 * Path, Show and Hide switch its visibility, and GetUIElement hands the Path itself to the host.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MilaVio.Img.GraphicalInterface
{
    public class RallazoUCImage_Geometry : RallazoUCImage_Tool
    {
        #region RallazoUCImage_Tool
        public double Opacity
        {
            get { return WinPath.Opacity; }
            set { WinPath.Opacity = value; }
        }
        public Brush Brush
        {
            get { return WinPath.Stroke; }
            set
            {
                WinPath.Stroke = value;
            }
        }

        public System.Windows.Shapes.Path WinPath = new System.Windows.Shapes.Path();

        /// <summary>
        /// The stroke starts 3 units thick, but each SetGeometry call replaces that thickness.
        /// </summary>
        public RallazoUCImage_Geometry(Brush p_brush, double opacity)
        {
            Brush = p_brush;
            WinPath.StrokeThickness = 3;
            Opacity = opacity;
        }

        public override void Show()
        {
            base.Show();
            WinPath.Visibility = Visibility.Visible;
        }

        public override void Hide()
        {
            base.Hide();
            WinPath.Visibility = Visibility.Collapsed;
        }

        public override UIElement GetUIElement()
        {
            return WinPath;
        }

        public override void Init(Size p_maxSize)
        {
            base.Init(p_maxSize);
        }
        #endregion

        /// <summary>
        /// The height argument becomes the stroke thickness, and the geometry is shown exactly as
        /// given, without any scaling.
        /// </summary>
        public void SetGeometry(PathGeometry data, int height)
        {

            WinPath.StrokeThickness = height;
            WinPath.Data = data;
        }
    }
}
