/*
 * Rotator contract with current position, positioning check, abort capability and a settings
 * control.
 */
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Device.Rotator
{
	public interface IRallazoDevice_Rotator : IRallazoDevice
	{
		UserControl GetUserControl( );
		bool CanAbortRotation { get; }
		decimal POSITION { get; }
		bool IsPositioned( );
	}
}
