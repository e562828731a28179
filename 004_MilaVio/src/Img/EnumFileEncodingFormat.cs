/*
 * Image file encodings, with FIT first as the default value 0.
 */
namespace MilaVio.Img
{
	public enum EnumFileEncodingFormat
	{
		FIT,
		BMP,
		JPG,
		PNG,
		TIFF,
		GIF,
		WMP
	}
}
