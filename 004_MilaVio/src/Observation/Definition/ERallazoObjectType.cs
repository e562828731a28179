/*
 * Target shape, either point-like or extended.
 */
namespace MilaVio.Observation.Definition
{
	public enum ERallazoObjectType
	{
		PointLike,
		Extended
	}
}
