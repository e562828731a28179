/*
 * Precharge modes numbered 0 to 2, with 0 meaning no precharge.
 */
namespace MilaVio.Device.Camera.Atik.Base
{
	public enum ARTEMISPRECHARGEMODE
	{
		PRECHARGE_NONE = 0,
		PRECHARGE_ICPS = 1,
		PRECHARGE_FULL = 2
	}
}
