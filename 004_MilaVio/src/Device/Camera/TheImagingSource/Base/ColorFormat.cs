/*
 * Pixel color formats, with NONE last standing for no format.
 */
namespace MilaVio.Device.Camera.TheImagingSource.Base
{
	public enum COLORFORMAT
	{
		Y800,
		RGB24,
		RGB32,
		UYVY,
		NONE
	};
}
