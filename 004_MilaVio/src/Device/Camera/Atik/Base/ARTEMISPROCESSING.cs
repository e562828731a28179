/*
 * Processing option values are distinct powers of two, so they can be combined bitwise.
 */
namespace MilaVio.Device.Camera.Atik.Base
{
	public enum ARTEMISPROCESSING
	{
		ARTEMIS_PROCESS_LINEARISE = 0x00000001,
		ARTEMIS_PROCESS_VBE = 0x00000002,
	}
}
