/*
 * Output forms for the response editor: single FITS, multi-order FITS, or zip.
 */
namespace MilaVio.Observation.Process.Step.CalibY.ResponseBuilder
{
	public enum EResponseEditorTargetType
	{
		SimpleFits,
		MultiOrderFits,
		MultiOrderZip
	}
}
