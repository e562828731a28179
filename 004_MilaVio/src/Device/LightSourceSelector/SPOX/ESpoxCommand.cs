/*
 * Command kinds for this light source unit, starting with On and Off.
 */
namespace MilaVio.Device.LightSourceSelector.SPOX
{
	public enum ESpoxCommand
	{
		On,
		Off,
		Status,
		Alarm,
		Threshold
	}
}
