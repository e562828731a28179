/*
 * Lists the attributes a property can be asked for in an order.
 */
namespace USIS.Property.Base
{
	public enum EUSIS_Attribute { Value, Min, Max, Unit, Prec, Nb, Addr, Size, Type } ;
}
