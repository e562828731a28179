/*
 * Where acquisitions come from: manual, basket or sequence.
 */
namespace MilaVio.Sequence
{
	public enum EnumAcqSourceType
	{
		Manual, Basket, Sequence
	}
}
