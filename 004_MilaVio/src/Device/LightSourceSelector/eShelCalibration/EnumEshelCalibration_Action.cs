/*
 * Actions of the calibration unit, numbered 0 to 3 in declaration order.
 */
namespace MilaVio.Device.LightSourceSelector.eShelCalibration
{
	public enum EnumEshelCalibration_Action
	{
    Mirror, Led, Thorium, Tungsten
	}
}
