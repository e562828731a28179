/*
 * Lists the order commands; unrecognised command text parses to Unknow.
 */
namespace USIS.Property.Base
{
	public enum EUSIS_Command { Unknow, Get, Set, Stop, Info, Calib, FactoryReset, System } ;
}
