/*
 * Maps each EUSIS_Attribute to its upper-case wire name and back.
 */
using System;

namespace USIS.Property.Base
{
	public class  USIS_Attribute
	{
		public static string ToString( EUSIS_Attribute attribute )
		{
			switch( attribute ) {
				case EUSIS_Attribute.Value: return "VALUE" ;
				case EUSIS_Attribute.Min: return "MIN" ;
				case EUSIS_Attribute.Max: return "MAX" ;
				case EUSIS_Attribute.Unit: return "UNIT" ;
				case EUSIS_Attribute.Prec: return "PREC" ;
				case EUSIS_Attribute.Nb: return "NB" ;
				case EUSIS_Attribute.Addr: return "ADDR" ;
				case EUSIS_Attribute.Size: return "SIZE" ;
				case EUSIS_Attribute.Type: return "TYPE" ;
				// Only reached for an integer outside the declared members.
				default: return "" ;
			}
		}
		/// <summary>
		/// Matching is case-sensitive, and any unknown text, including lower-case "min", falls back
		/// to Value instead of failing. A misspelt attribute is therefore read as a value request.
		/// </summary>
		public static EUSIS_Attribute Parse( string attribute )
		{
			switch( attribute )
			{
				case "VALUE": return EUSIS_Attribute.Value ;
				case "MIN": return EUSIS_Attribute.Min ;
				case "MAX": return EUSIS_Attribute.Max ;
				case "UNIT": return EUSIS_Attribute.Unit ;
				case "PREC": return EUSIS_Attribute.Prec ;
				case "NB": return EUSIS_Attribute.Nb ;
				case "ADDR": return EUSIS_Attribute.Addr ;
				case "SIZE": return EUSIS_Attribute.Size ;
				case "TYPE": return EUSIS_Attribute.Type ;
				default: return EUSIS_Attribute.Value ;
			}
		}
	}
}
