/*
 * Binding converter that gives each tab an equal share of the TabControl's current width, less 2
 * and never below 0; values[0] must be the TabControl. For example, a width of 600 with 3 tabs
 * gives 198.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace MilaVio.Resources.Style
{
    public class TabSizeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var tab = values[0] as TabControl;

            var width = tab.ActualWidth / tab.Items.Count;

            return Math.Max(0, width - 2);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
