/*
 * Converts device status between the enum and wire text. Output keeps mixed case such as "Busy",
 * and parsing lower-cases the text first, so values round-trip.
 */
using System;


namespace USIS.Property.Base
{
	public class  USIS_Status
	{
		public static string ToString( EUSIS_Status status )
		{
			switch( status ) {
				case EUSIS_Status.Ok: return "OK" ;
				case EUSIS_Status.Busy: return "Busy" ;
				case EUSIS_Status.Alert: return "Alert" ;
				case EUSIS_Status.Idle: return "Idle" ;
				case EUSIS_Status.NA: return "NotApplicable" ;
				default: return "" ;
			}
		}
		public static EUSIS_Status Parse( string status )
		{
			switch( status.ToLower() )
			{
				case "ok": return EUSIS_Status.Ok ;
				case "busy": return EUSIS_Status.Busy ;
				case "alert": return EUSIS_Status.Alert ;
				case "idle": return EUSIS_Status.Idle ;
				case "notapplicable": return EUSIS_Status.NA ;
				// Unlike the attribute and command parsers, unknown text throws, which aborts the
				// caller's decode.
				default: throw new Exception( "Invalid EUSIS_Status "+status ) ;
			}
		}
	}
}
