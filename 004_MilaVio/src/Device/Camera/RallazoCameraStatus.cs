/*
 * Device-independent camera status, with -1 reserved for a camera that is not connected.
 */
namespace MilaVio.Device.Camera
{
	public enum RallazoCameraStatus
	{
		NotConnected = -1,
		Idle = 0,
		Exposing = 1,
		ReadingCCD = 2,
		Error = 3
	}
}
