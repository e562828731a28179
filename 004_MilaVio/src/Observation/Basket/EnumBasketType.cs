/*
 * Basket kinds, with Generic as the default value 0.
 */
namespace MilaVio.Observation.Basket
{
	public enum EnumBasketType
	{
		Generic,
		Polarimetry,
	}
}
