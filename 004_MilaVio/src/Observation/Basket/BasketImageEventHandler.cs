/*
 * Handler signature for basket image events carrying BasketImageEventArgs.
 */
namespace MilaVio.Observation.Basket
{
	public delegate void BasketImageEventHandler( object sender, BasketImageEventArgs args );
}
