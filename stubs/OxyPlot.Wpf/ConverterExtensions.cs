// Stand-in for OxyPlot.Wpf's colour conversions between WPF brushes and OxyColor.
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public static class ConverterExtensions
    {
        /// <summary>
        /// The colour of a solid brush; other brushes have no single colour and give Undefined.
        /// </summary>
        public static OxyColor ToOxyColor(this Brush brush)
        {
            SolidColorBrush solid = brush as SolidColorBrush;
            if (solid == null)
                return OxyColors.Undefined;
            Color c = solid.Color;
            return OxyColor.FromArgb(c.A, c.R, c.G, c.B);
        }

        public static Brush ToBrush(this OxyColor color)
        {
            if (color.IsUndefined())
                return null;
            return new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
        }
    }
}
