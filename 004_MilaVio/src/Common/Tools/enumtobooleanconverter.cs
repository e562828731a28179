using System;
using System.Windows.Data;
using System.Globalization;

namespace MilaVio.Common.Tools
{
	/// <summary>
	/// Enum to boolean converter (for WPF binding)
	/// </summary>
	public class EnumToBooleanConverter : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// Convert Enum to boolean 
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// This is true only for the enum value given as the ConverterParameter. It is used to
			// drive radio buttons.
			return value.Equals(parameter);
		}

		/// <summary>
		/// Convert boolean to Enum
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Unchecking a button leaves the source unchanged, so only the button that becomes
			// checked writes its value.
			if (!value.Equals(true))
				return Binding.DoNothing;
			return parameter;
		}
	}
}
