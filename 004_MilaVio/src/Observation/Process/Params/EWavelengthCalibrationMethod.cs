
/*
 * Members start at 1, so the default value 0 names no method.
 */
namespace MilaVio.Observation.Process.Params
{
	public enum EWavelengthCalibrationMethod
	{
		manual = 1,
		automatic,
		automatic_two_pass,
		set_line
	}
}
