/*
 * Processing pipeline kinds, with Unknown as the default value 0.
 */
namespace MilaVio.Observation.Process
{
	public enum ERallazoProcessType
	{
		Unknown, Image, ImageColor, Alpy600, Lisa, Polarimetry, eShel, Whoppshel, Uvex
	}
}
