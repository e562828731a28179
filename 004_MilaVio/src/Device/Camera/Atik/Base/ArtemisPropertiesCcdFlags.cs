/*
 * CCD flag values, where the lowest bit marks an interlaced sensor.
 */
namespace MilaVio.Device.Camera.Atik.Base
{
	public enum ARTEMISPROPERTIESCCDFLAGS
	{
		ARTEMIS_PROPERTIES_CCDFLAGS_INTERLACED = 0x00000001,
		ARTEMIS_PROPERTIES_CCDFLAGS_DUMMY = 0x7fffffff,
	}
}
