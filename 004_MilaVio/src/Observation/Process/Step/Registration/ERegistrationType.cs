/*
 * Image registration methods, with Unknown as the default value 0.
 */
namespace MilaVio.Observation.Process.Step.Registration
{
	public enum ERegistrationType
	{
		Unknown,
		Box,
		Automatic,
		Affine,
		LesserSquare,
		Wcs,
		Intercorrelation,
	}
}
