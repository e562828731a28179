
/*
 * Processing step identifiers, implicitly numbered from 0, so inserting a member shifts later
 * values. The trailing aliases share values with existing steps, so a switch may use only one name
 * per value.
 */
namespace MilaVio.Observation.Process.Common
{
	public enum ERallazoProcessStep
	{
		unknown ,
		global ,
		flat ,
		master,
		preprocess ,
		CMOS,
		registration ,
		colorization,
		geometry ,
		ordersDetection,
		ordersSeparation ,
		geometryEchelle ,
		sky ,
		stack ,
		extraction ,
		calibX,
		calibIR,
		echelleCalibIR,
		photometry ,
		polarimetry,
		Crop,
		Scale,
		hotPixel,
    echelleCalibDetection,
    echelleCalibX,
    blaze,
		Final,
		echelleFinal,
		// Older names of the same steps.
		crop = Crop, calibWavelength = calibX, calibY = calibIR, stacked = stack,
		none = unknown
	}
}
