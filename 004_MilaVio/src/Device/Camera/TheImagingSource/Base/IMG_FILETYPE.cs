/*
 * File formats for saving an image, BMP or JPEG.
 */
namespace MilaVio.Device.Camera.TheImagingSource.Base
{
	public enum IMG_FILETYPE
	{
		FILETYPE_BMP,
		FILETYPE_JPEG
	}
}
