/*
 * Plot axis units, either pixel index or wavelength.
 */
namespace MilaVio.Img.OxyTools
{
	public enum OxyplotAxisUnit
	{
		Pixel,
		Wavelength,
	}
}
