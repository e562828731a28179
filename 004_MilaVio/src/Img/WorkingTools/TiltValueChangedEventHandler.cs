/*
 * Handler signature for tilt value changes carrying TiltValueChangedEventArgs.
 */
namespace MilaVio.Img.WorkingTools
{
	public delegate void TiltValueChangedEventHandler( object sender, TiltValueChangedEventArgs args );
}
