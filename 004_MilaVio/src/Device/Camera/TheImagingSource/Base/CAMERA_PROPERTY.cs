/*
 * Camera control property identifiers, implicitly numbered from 0 in declaration order.
 */
namespace MilaVio.Device.Camera.TheImagingSource.Base
{
	public enum CAMERA_PROPERTY
	{
		PROP_CAM_PAN,
		PROP_CAM_TILT,
		PROP_CAM_ROLL,
		PROP_CAM_ZOOM,
		PROP_CAM_EXPOSURE,
		PROP_CAM_IRIS,
		PROP_CAM_FOCUS
	}
}
