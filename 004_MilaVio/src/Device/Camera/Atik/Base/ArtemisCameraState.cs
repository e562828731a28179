/*
 * Camera state codes: -1 marks an error, 0 idle, 1 to 5 the waiting through flushing states.
 */
namespace MilaVio.Device.Camera.Atik.Base
{
	public enum ARTEMISCAMERASTATE
	{
		CAMERA_ERROR = -1,
		CAMERA_IDLE = 0,
		CAMERA_WAITING = 1,
		CAMERA_EXPOSING = 2,
		CAMERA_READING = 3,
		CAMERA_DOWNLOADING = 4,
		CAMERA_FLUSHING = 5,
	}
}
