/*
 * Translates commands between the enum and wire text: parsing ignores case, while output is upper
 * case.
 */
using System;

namespace USIS.Property.Base
{
	public class  USIS_Command
	{
		public static EUSIS_Command Parse( string text )
		{
			switch( text.ToLower() ) {
				case "get": return EUSIS_Command.Get;
				case "set": return EUSIS_Command.Set;
				case "stop": return EUSIS_Command.Stop;
				case "info": return EUSIS_Command.Info;
				case "calib": return EUSIS_Command.Calib;
				// The wire form uses an underscore, so "FactoryReset" without it parses as Unknow.
				case "factory_reset": return EUSIS_Command.FactoryReset;
				case "system": return EUSIS_Command.System;
				default: return EUSIS_Command.Unknow;
			}
		}
		public static string ToString( EUSIS_Command command ) 
		{
			switch( command ) {
				case EUSIS_Command.Get: return "GET";
				case EUSIS_Command.Set: return "SET";
				case EUSIS_Command.Calib: return "CALIB";
				case EUSIS_Command.Info: return "INFO";
				case EUSIS_Command.Stop: return "STOP";
				case EUSIS_Command.FactoryReset: return "FACTORY_RESET";
				case EUSIS_Command.System: return "SYSTEM";
				// Unknow and any undeclared value both print as "UNKNOW", which Parse maps back to
				// Unknow.
				default: return "UNKNOW";
			}
		}
	}
}
