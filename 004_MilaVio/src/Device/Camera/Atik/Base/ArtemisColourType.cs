/*
 * Sensor colour layout codes, where 0 means unknown and 2 an RGGB pattern.
 */
namespace MilaVio.Device.Camera.Atik.Base
{
	public enum ARTEMISCOLOURTYPE
	{
		ARTEMIS_COLOUR_UNKNOWN = 0,
		ARTEMIS_COLOUR_NONE = 1,
		ARTEMIS_COLOUR_RGGB = 2,
	}
}
