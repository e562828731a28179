/*
 * Result codes where 0 is success and every other named code is a distinct kind of failure.
 */
namespace MilaVio.Device.Camera.Atik.Base
{
	public enum ARTEMISERROR
	{
		ARTEMIS_OK = 0,
		ARTEMIS_INVALID_PARAMETER = 1,
		ARTEMIS_NOT_CONNECTED = 2,
		ARTEMIS_NOT_IMPLEMENTED = 3,
		ARTEMIS_NO_RESPONSE = 4,
		ARTEMIS_INVALID_FUNCTION = 5,
		ARTEMIS_NOT_INITIALIZED = 6,
		ARTEMIS_OPERATION_FAILED = 7,
	}
}
