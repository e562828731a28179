/*
 * Handler signature for processed image events carrying RallazoImageProcessEventArgs.
 */
namespace MilaVio.Img
{
	public delegate void RallazoImageProcessEventHandler( object sender, RallazoImageProcessEventArgs args );
}
