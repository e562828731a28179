namespace MilaVio.Observation.Process.Step.CalibX
{
	/// <summary>
	/// AbsoluteThreshold is the default value.
	/// </summary>
	public enum CalibrationMethodType
	{
		AbsoluteThreshold,
    RelativeThreshold,
    // Calibration on a grid of lines: calibration images are then not divided by the flat.
    GridCalibration
	}
}
