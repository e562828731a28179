/*
 * Message codes in three numbered blocks: 0 to 1, guiding 10 to 14, and wheel 20 to 21.
 */
namespace MilaVio.Device.Camera.Atik.Base
{
	public enum ARTEMISSENDMSG
	{
		ARTEMIS_LE_LOW = 0,
		ARTEMIS_LE_HIGH,
		ARTEMIS_GUIDE_NORTH = 10,
		ARTEMIS_GUIDE_SOUTH,
		ARTEMIS_GUIDE_EAST,
		ARTEMIS_GUIDE_WEST,
		ARTEMIS_GUIDE_STOP,
		ARTEMIS_WHEEL_INFO = 20,
		ARTEMIS_WHEEL_GOTO
	}
}
