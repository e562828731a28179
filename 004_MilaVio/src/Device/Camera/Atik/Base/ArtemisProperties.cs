/*
 * Camera properties as a struct with default sequential layout so native code can fill it, with
 * sizes in pixels and microns.
 */
using System;
using System.Runtime.InteropServices;

namespace MilaVio.Device.Camera.Atik.Base
{
	public struct ARTEMISPROPERTIES
	{
		public Int32 Protocol;
		public Int32 nPixelsX;
		public Int32 nPixelsY;
		public float PixelMicronsX;
		public float PixelMicronsY;
		public Int32 ccdflags;
		public Int32 cameraflags;
		/// <summary>
		/// Both text fields are inline buffers of 40 characters, terminating null included.
		/// </summary>
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 40 )]
		public String Description;
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 40 )]
		public String Manufacturer;
	}
}
