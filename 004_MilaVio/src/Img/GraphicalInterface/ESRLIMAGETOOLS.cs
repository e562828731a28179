/*
 * Image tool modes, with None as the default value 0.
 */
namespace MilaVio.Img.GraphicalInterface
{
	public enum ESRLIMAGETOOLS
	{
		None,
		Display,
		Area,
		Free
	}
}
