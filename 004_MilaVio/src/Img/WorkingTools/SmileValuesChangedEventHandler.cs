/*
 * Handler signature for smile value changes carrying SmileValuesChangedEventArgs.
 */
namespace MilaVio.Img.WorkingTools
{
	public delegate void SmileValuesChangedEventHandler( object sender, SmileValuesChangedEventArgs args );
}
