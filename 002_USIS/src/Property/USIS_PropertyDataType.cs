/*
 * Names the four property data kinds, one for each class the reader can create.
 */
namespace USIS.Property
{
	public enum USIS_PropertyDataType { Value, Enumerator, Switch, Text } ;
}
