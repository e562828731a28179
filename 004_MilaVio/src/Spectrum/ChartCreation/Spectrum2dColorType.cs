/*
 * Color schemes for drawing a 2D spectrum chart.
 */
namespace MilaVio.Spectrum.ChartCreation
{
	public enum Spectrum2dColorType
	{
		BlackAndWhite,
		HumanVision,
		HumanVision_model_2,
		HumanvisionWithoutAttenuation
	}
}
