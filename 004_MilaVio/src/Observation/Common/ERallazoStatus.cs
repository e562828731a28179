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
		Missing,
		// A step that failed: the worst status, so it wins in RallazoStatus.Evolve.
		Error,
		failureFinished = Error,
		StatusFailure = Error,
		Ko = Error,
		NotComputed = Error,
		Ok = Complete
	}
}
