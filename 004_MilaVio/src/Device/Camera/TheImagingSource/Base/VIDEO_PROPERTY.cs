/*
 * Video property identifiers, implicitly numbered 0 to 9 in declaration order; inserting a member
 * shifts every later value.
 */
namespace MilaVio.Device.Camera.TheImagingSource.Base
{
	public enum VIDEO_PROPERTY
	{
		PROP_VID_BRIGHTNESS,
		PROP_VID_CONTRAST,
		PROP_VID_HUE,
		PROP_VID_SATURATION,
		PROP_VID_SHARPNESS,
		PROP_VID_GAMMA,
		PROP_VID_COLORENABLE,
		PROP_VID_WHITEBALANCE,
		PROP_VID_BLACKLIGHTCOMPENSATION,
		PROP_VID_GAIN
	}
}
