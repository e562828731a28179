/*
 * Handler signature for area change notifications carrying AreaChangedEventArgs.
 */
namespace MilaVio.Img
{
	public delegate void AreaChangedEventHandler( object sender, AreaChangedEventArgs args );
}
