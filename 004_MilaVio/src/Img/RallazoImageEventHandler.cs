/*
 * Handler signature for image events carrying RallazoImageEventArgs.
 */
namespace MilaVio.Img
{
	public delegate void RallazoImageEventHandler( object sender, RallazoImageEventArgs args );
}
