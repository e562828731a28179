// Stand-in for OxyPlot.Wpf's RectangleAnnotation, the XAML element wrapping
// OxyPlot.Annotations.RectangleAnnotation. The program only creates one.
using System.Windows;

namespace OxyPlot.Wpf
{
    public class RectangleAnnotation : FrameworkElement
    {
    }
}
