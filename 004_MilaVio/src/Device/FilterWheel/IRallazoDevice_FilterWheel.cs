/*
 * Filter wheel contract with current filter, filter count and a settings control.
 */
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Device.FilterWheel
{
	internal interface IRallazoDevice_FilterWheel : IRallazoDevice
	{
		UserControl GetUserControl( );
		int FILTER { get; }
		int FILTER_COUNT { get; }
	}
}
