namespace MilaVio.Observation.Common
{
	/// <summary>
	/// NotApplicable is the default value.
	/// </summary>
	public enum ERallazoStatus
	{
		NotApplicable,
		Complete,
		Incomplete,
		Unknown,
		Missing
	}
}
