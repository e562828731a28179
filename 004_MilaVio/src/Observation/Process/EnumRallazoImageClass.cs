/*
 * Image classes, with Unknown as the default value 0.
 */
using System;
using MilaVio.Common.Units;
using MilaVio.Img;


namespace MilaVio.Observation.Process
{
	public enum EnumRallazoImageClass
	{
		Unknown,
		Free,
		Object, Calibration, Flat, Dark, Offset
	}
}
