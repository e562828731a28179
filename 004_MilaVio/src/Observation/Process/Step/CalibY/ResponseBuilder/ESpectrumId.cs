namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
	/// <summary>
	/// Explicit ids from 1 to 8, so 0 matches no spectrum.
	/// </summary>
	internal enum ESpectrumId
	{
		Source = 1,
		Reference = 2,
		Response = 3,
		Response_smooth = 4,
		source_result = 5, // spectre obtenu après application de la réponse
		balmer = 6,
		telluric = 7,
		order =8
	}

}
