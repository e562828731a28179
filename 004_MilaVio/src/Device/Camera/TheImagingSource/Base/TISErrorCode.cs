/*
 * Wraps a single 32-bit error code in a struct.
 */
using System;

namespace MilaVio.Device.Camera.TheImagingSource.Base
{
	public struct TISERRORCODE
	{
		public Int32 errorCode;
	}
}
