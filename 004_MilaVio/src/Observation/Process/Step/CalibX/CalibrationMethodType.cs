namespace MilaVio.Observation.Process.Step.CalibX
{
	/// <summary>
	/// AbsoluteThreshold is the default value.
	/// </summary>
	public enum CalibrationMethodType
	{
		AbsoluteThreshold,
    RelativeThreshold
	}
}
