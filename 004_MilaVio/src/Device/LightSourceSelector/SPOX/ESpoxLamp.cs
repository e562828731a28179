/*
 * Lamp selections, with Both as the default value 0.
 */
namespace MilaVio.Device.LightSourceSelector.SPOX
{
	public enum ESpoxLamp
	{
		Both,
		Calib,
		Flat,
		Alarm
	}
}
