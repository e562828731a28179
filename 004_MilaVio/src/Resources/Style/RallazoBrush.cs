/*
 * Builds WPF brushes that fade a header colour into transparency.
 */
using System.Windows;
using System.Windows.Media;

namespace MilaVio.Resources.Style
{
    internal class RallazoBrush
    {
        public static LinearGradientBrush CreateGradientBrushRight(Color p_inHeaderColor, bool p_rightOrientedBrush)
        {
            // This is the input RGB with alpha 0, the transparent end of each linear fade.
            Color c = new Color() { A = 0, B = p_inHeaderColor.B, R = p_inHeaderColor.R, G = p_inHeaderColor.G };

            if (p_rightOrientedBrush == false)
            {
                // This is a vertical fade. The stop at offset 2.0 lies past the end point, so the
                // bottom edge gets only (1.0 − 0.3) / 1.7 ≈ 41% of the full colour.
                return new System.Windows.Media.LinearGradientBrush(new GradientStopCollection(2) { new GradientStop(c, 0.3), new GradientStop(p_inHeaderColor, 2.0) }, new Point(1, 0), new Point(1, 1)) { Opacity = 1 };
            }

            return new System.Windows.Media.LinearGradientBrush(new GradientStopCollection(2) { new GradientStop(c, 0.4), new GradientStop(p_inHeaderColor, 1.0) }, new Point(0, 0), new Point(1, 1)) { Opacity = 1 };
        }

        public static RadialGradientBrush CreateRadialGradientBrush(Color p_inHeaderColor)
        {
            GradientStopCollection gradCollection = new GradientStopCollection(2);
            gradCollection.Add(new GradientStop(Colors.Transparent, 1.0));
            // The offsets, not the insertion order, place the stops. The full colour sits at the
            // origin and fades to transparent at the rim of a wide, flat ellipse in the lower
            // part.
            gradCollection.Add(new GradientStop(p_inHeaderColor, 0));

            return new RadialGradientBrush(gradCollection)
            {
                Opacity = 1.0,
                RadiusX = 0.6,
                RadiusY = 0.1,
                GradientOrigin = new Point(0.5, 0.8),
                Center = new Point(0.5, 0.8)
            };
        }
    }
}
