/*
 * Light source kinds for a frame, with Unknown as the default value 0.
 */
using System;

namespace MilaVio.Device.LightSourceSelector
{
	public enum ELightSource
	{
		Unknown,
		Object,
		Dark,
		Flat,
		Calibration,
	}
}
