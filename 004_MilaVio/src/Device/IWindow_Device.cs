/*
 * Window that shows a device, with its icon, closability and device identifier.
 */
using System.Windows;
using System.Windows.Media;

namespace MilaVio.Device
{
	public interface IWindow_Device
	{
		ImageSource Icon { get; set; }
		bool CanClose { get; set; }
		DeviceIdentifier DEVICE_IDENTIFIER { get; set; }
	}
}
