/*
 * Image value units, with Unknown as the default value 0.
 */
namespace MilaVio.Img
{
	public enum RallazoImageUnit
	{
		Unknown,
		Raw,
		Relative
	}
}
